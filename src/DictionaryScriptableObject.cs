using UnityEngine;

/// <summary>
/// The word list asset. It ships as Data/words.txt, one "word score" a line, and the start
/// program reads it into this object.
/// </summary>
public class DictionaryScriptableObject : ScriptableObject {
    // Lower-case words; a word's id is its index + 1.
    public string[] words;
    // How common each word is: above 110 for everyday words (the bots play only those).
    public int[] scores;
}
