using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Board layout, tile values, bots, colours and texts.
/// </summary>
public static class Constants
{
    /// <summary>
    /// Word multiplier per cell, [row, column]: 3 triple word, 2 double word (the centre 7,7 too).
    /// </summary>
    public static readonly int[,] WORD_FACTORS = new int[15, 15] {
        { 3, 1, 1, 1, 1, 1, 1, 3, 1, 1, 1, 1, 1, 1, 3 },
        { 1, 2, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 2, 1 },
        { 1, 1, 2, 1, 1, 1, 1, 1, 1, 1, 1, 1, 2, 1, 1 },
        { 1, 1, 1, 2, 1, 1, 1, 1, 1, 1, 1, 2, 1, 1, 1 },
        { 1, 1, 1, 1, 2, 1, 1, 1, 1, 1, 2, 1, 1, 1, 1 },
        { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 },
        { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 },
        { 3, 1, 1, 1, 1, 1, 1, 2, 1, 1, 1, 1, 1, 1, 3 },
        { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 },
        { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 },
        { 1, 1, 1, 1, 2, 1, 1, 1, 1, 1, 2, 1, 1, 1, 1 },
        { 1, 1, 1, 2, 1, 1, 1, 1, 1, 1, 1, 2, 1, 1, 1 },
        { 1, 1, 2, 1, 1, 1, 1, 1, 1, 1, 1, 1, 2, 1, 1 },
        { 1, 2, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 2, 1 },
        { 3, 1, 1, 1, 1, 1, 1, 3, 1, 1, 1, 1, 1, 1, 3 }
    };

    /// <summary>
    /// Letter multiplier per cell, [row, column]: 3 triple letter, 2 double letter.
    /// </summary>
    public static readonly int[,] LETTER_FACTORS = new int[15, 15] {
        { 1, 1, 1, 2, 1, 1, 1, 1, 1, 1, 1, 2, 1, 1, 1 },
        { 1, 1, 1, 1, 1, 3, 1, 1, 1, 3, 1, 1, 1, 1, 1 },
        { 1, 1, 1, 1, 1, 1, 2, 1, 2, 1, 1, 1, 1, 1, 1 },
        { 2, 1, 1, 1, 1, 1, 1, 2, 1, 1, 1, 1, 1, 1, 2 },
        { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 },
        { 1, 3, 1, 1, 1, 3, 1, 1, 1, 3, 1, 1, 1, 3, 1 },
        { 1, 1, 2, 1, 1, 1, 2, 1, 2, 1, 1, 1, 2, 1, 1 },
        { 1, 1, 1, 2, 1, 1, 1, 1, 1, 1, 1, 2, 1, 1, 1 },
        { 1, 1, 2, 1, 1, 1, 2, 1, 2, 1, 1, 1, 2, 1, 1 },
        { 1, 3, 1, 1, 1, 3, 1, 1, 1, 3, 1, 1, 1, 3, 1 },
        { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 },
        { 2, 1, 1, 1, 1, 1, 1, 2, 1, 1, 1, 1, 1, 1, 2 },
        { 1, 1, 1, 1, 1, 1, 2, 1, 2, 1, 1, 1, 1, 1, 1 },
        { 1, 1, 1, 1, 1, 3, 1, 1, 1, 3, 1, 1, 1, 1, 1 },
        { 1, 1, 1, 2, 1, 1, 1, 1, 1, 1, 1, 2, 1, 1, 1 }
    };

    /// <summary>
    /// Points per tile, A to Z, then the blank (index 26).
    /// </summary>
    public static readonly int[] LETTER_SCORE = new int[27] {
        1, 3, 3, 2, 1, 4, 2, 4, 1, 8, 5, 1, 3, 1, 1, 3, 10, 1, 1, 1, 1, 4, 4, 8, 4, 10, 0
    };

    /// <summary>
    /// The full 100-tile bag, A to Z, then the two blanks (index 26).
    /// </summary>
    public static readonly int[] DEFAULT_LETTER_BAG = new int[27] {
        9, 2, 2, 4, 12, 2, 3, 2, 9, 1, 1, 4, 2, 6, 8, 2, 1, 6, 4, 6, 4, 2, 2, 1, 2, 1, 2
    };

    // Bots 0 .. TOTAL_MP_BOTS - 1 are the named multiplayer bots ("%BOT%<name>"); Worden, the
    // tutorial's bot, is the last of them but plays locally as "%BOT%", like the practice bot TRAINER_BOT.
    public const int TOTAL_MP_BOTS = 8;
    public const int WORDEN_INDEX = 7;
    public const int TRAINER_BOT = 8;

    private static readonly string[] BOT_NAMES = {
        "Alice", "Ben", "Chloe", "Daniel", "Emma", "Felix", "Grace", "Worden", "Trainer"
    };

    /// <summary>
    /// "refid", "pic" (botProfiles/name, shown from the sprite sprites-name) and "name" of a bot.
    /// </summary>
    public static Dictionary<string, string> GET_BOT_INFO(int index)
    {
        string name = BOT_NAMES[index];
        Dictionary<string, string> info = new Dictionary<string, string>();
        info["refid"] = index == TRAINER_BOT || index == WORDEN_INDEX ? "%BOT%" : "%BOT%" + name.ToLower();
        info["pic"] = "botProfiles/" + name.ToLower();
        info["name"] = name;
        return info;
    }

    public const int BEST_MATCH_PANEL_COUNT = 10;
    public const int BEST_MATCH_MAX_FRIEND_COUNT = 3;

    public static readonly Color COLOR_BUTTON_BLUE = new Color(0.16f, 0.5f, 0.85f, 1f);
    public static readonly Color COLOR_BUTTON_ENABLED = new Color(1f, 1f, 1f, 1f);
    public static readonly Color COLOR_BUTTON_DISABLED = new Color(1f, 1f, 1f, 0.4f);
    public static readonly Color COLOR_CHECKBOX_DISABLED = new Color(0.8f, 0.8f, 0.8f, 1f);
    public static readonly Color COLOR_CHAT_YELLOW_BG = new Color(1f, 0.9f, 0.55f, 1f);
    public static readonly Color COLOR_TEXT_BLACK = new Color(0f, 0f, 0f, 1f);
    public static readonly Color COLOR_TEXT_WHITE = new Color(1f, 1f, 1f, 1f);
    public static readonly Color COLOR_OLD_SCORE_BLOCK = new Color(0.45f, 0.45f, 0.45f, 1f);
    public static readonly Color COLOR_TILE_OUTLINE = new Color(1f, 0.75f, 0.2f, 1f);
    public static readonly Color COLOR_LAST_PLAYED_BOX_VIOLET = new Color(0.5f, 0.3f, 0.7f, 1f);
    public static readonly Color COLOR_LAST_PLAYED_BOX_BROWN = new Color(0.55f, 0.4f, 0.25f, 1f);

    /// <summary>
    /// Guest names refused at sign-up (compared whole, ignoring case).
    /// </summary>
    public static readonly string[] SWEAR_WORDS = {
        "fuck", "shit", "bitch", "bastard", "asshole", "dick", "cunt", "whore", "slut", "piss"
    };

    /// <summary>
    /// Tips shown on the splash screen while the login scene loads.
    /// </summary>
    public static readonly List<string> LOADING_TEXT_LIST = new List<string> {
        "Cover the centre square with your first word",
        "Blank tiles can stand for any letter",
        "Longer words reach more bonus squares",
        "Triple word squares multiply the whole word",
        "Swap tiles when your rack looks hopeless",
        "Challenge your friends to a game"
    };
}
