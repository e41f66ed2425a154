using System.Collections.Generic;

/// <summary>
/// The tile bag of the game on the board: a list of letters ("A".."Z", "*" for a blank), rebuilt from the game's letter bag
/// counts (int[27], A-Z then blanks).
/// </summary>
public class Alphabet
{
    public static Alphabet data = new Alphabet();

    public List<string> LettersFeed = new List<string>();
    private int[] letterBag = new int[27];

    public int GetLetterScore(string letter)
    {
        int index = Util.GetLetterBagIndexForCharacter(letter.ToUpper()[0]);
        if (index < 0 || index > 26)
            index = 26;
        return Constants.LETTER_SCORE[index];
    }

    /// <summary>
    /// Draws a random tile out of the bag.
    /// </summary>
    public string GetRandomLetter()
    {
        int index = UnityEngine.Random.Range(0, LettersFeed.Count);
        string letter = LettersFeed[index];
        LettersFeed.RemoveAt(index);
        return letter;
    }

    /// <summary>
    /// Takes this tile out of the bag, if it is there.
    /// </summary>
    public void ConsumeLetter(string letter)
    {
        LettersFeed.Remove(letter);
    }

    /// <summary>
    /// Puts a drawn tile back; an empty string (no tile was drawn) is ignored.
    /// </summary>
    public void ConsumeLetterBack(string letter)
    {
        if (letter != string.Empty)
            LettersFeed.Add(letter);
    }

    public int totalTileLeft()
    {
        return LettersFeed.Count;
    }

    public void UpdateLettersList(int[] bag)
    {
        letterBag = (int[])bag.Clone();
        ResetFeed();
    }

    /// <summary>
    /// Refills the feed from the last letter bag given.
    /// </summary>
    public void ResetFeed()
    {
        LettersFeed = new List<string>();
        for (int i = 0; i < letterBag.Length; i++)
        {
            string letter = i == 26 ? "*" : ((char)('A' + i)).ToString();
            for (int n = 0; n < letterBag[i]; n++)
                LettersFeed.Add(letter);
        }
    }
}
