using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // Playing on the board of a solo game against the trainer bot: words, the blank, recall,
    // shuffle, the tile bag, swap, pass, resign; then the placement, scoring and grid rules.
    public class PlayTests
    {
        /// <summary>
        /// Fifteen row ends and no tiles: an empty board.
        /// </summary>
        const string Empty = "$$$$$$$$$$$$$$$";
        const string Cat = "$$$$$$$7CAT$$$$$$$$";           // CAT across the centre, row 7, columns 7 to 9

        /// <summary>
        /// Slots are numbered row by row, 15 to a row, so 112 = 7 × 15 + 7 is the centre and 113
        /// and 114 lie to its right.
        /// </summary>
        [Fact]
        public void DraggedWordIsPreviewedThenPlayedScoredRefilledAndSynced()
        {
            // Disposing the board pauses the session, so each test ends with the app paused.
            using var b = new Board();
            b.SetRack("CATSDOG");
            b.Drag("C", 112); b.Drag("A", 113); b.Drag("T", 114);
            Assert.Equal("Play<color=#00a004ff> CAT</color> for 10 points", b.Text("letterLeftTxt"));

            b.S.Run("tap GameController.ShowApplyConfirmDialog");
            Assert.Equal("10", b.Text("(currentPlayerScore|flipP1Text)"));
            Assert.Equal("You played CAT for 10 points", b.Text("LastWordPlayed"));
            Assert.Equal(7, b.RackLetters().Length);
            Assert.StartsWith("83 letters left", b.Text("letterLeftTxt"));   // 100 - 7 - 7 - 3 drawn

            b.S.WaitFor(() => b.S.File("server-games.json").Contains("7CAT$"));   // the bot replies, then the game is sent
            string stored = b.S.File("server-games.json");
            Assert.Contains("7CAT$", stored);
            // The stored move's pm object must hold score 10, the word's id as the game computes
            // it, and the score text "10".
            Assert.Matches("\"pm\":\\{[^}]*\"sc\":10,\"wl\":\"" + b.WordId("cat") + "\",\"sl\":\"10\"", stored);
        }

        [Fact]
        public void BlankTakesTheChosenLetterAndScoresNothing()
        {
            using var b = new Board();
            b.SetRack("C*TSDOG");
            b.Drag("C", 112); b.Drag("*", 113);
            // Dropping the blank opens the letter picker before the word can be completed.
            Assert.True(b.Gc.SelectJokerLetter.activeSelf);               // the letter picker
            b.S.Run("tap GameController.ApplyJokerTile A");
            b.Drag("T", 114);
            Assert.Equal("Play<color=#00a004ff> CAT</color> for 8 points", b.Text("letterLeftTxt"));  // (3 + 0 + 1) x 2
            b.S.Run("tap GameController.ShowApplyConfirmDialog");
            // The stored grid marks the blank with '*' before the letter it stands for.
            Assert.Contains("7C*AT$", b.Gc.CurrentGame.Grid);
        }

        [Fact]
        public void RecallBringsThePlacedTilesBack()
        {
            using var b = new Board();
            b.SetRack("CATSDOG");
            b.Drag("C", 112); b.Drag("A", 113);
            b.S.Run("tap GameController.CancelLetters");
            // Sorted so the check holds whatever order the recalled tiles land in.
            Assert.Equal("ACDGOST", string.Concat(b.RackLetters().OrderBy(l => l)));
            Assert.DoesNotContain("BoardTile", b.S.Look());
            // With no tiles left on the board, the hint goes back to the empty-board one.
            Assert.Equal("Your first word must cover the center square", b.Text("letterLeftTxt"));
        }

        [Fact]
        public void ShuffleRearrangesTheRackTiles()
        {
            using var b = new Board();
            b.SetRack("ABCDEFG");
            string before = string.Concat(b.SlotLetters());
            // One shuffle can leave the order unchanged, so it retries up to five times before the
            // assertion.
            for (int i = 0; i < 5 && string.Concat(b.SlotLetters()) == before; i++) b.S.Run("tap GameController.ShuffleUITiles");
            Assert.NotEqual(before, string.Concat(b.SlotLetters()));
            // Comparing the sorted letters with the earlier order works only because the rack
            // starts in alphabetical order.
            Assert.Equal(before, string.Concat(b.SlotLetters().OrderBy(l => l)));
        }

        [Fact]
        public void TileBagShowsWhatIsLeftOfEachLetter()
        {
            using var b = new Board();
            b.S.Run("tap GameController.ViewTileBagClicked");
            // Maps each viewer entry's name to its weight; the blank shows as JokerTile, hence the
            // mapping to "*" when counting the bag.
            var shown = Regex.Matches(b.S.Look(), @"tileBagViewer/(\w+)/Weight: (\d+)").ToDictionary(m => m.Groups[1].Value, m => int.Parse(m.Groups[2].Value));
            List<string> bag = b.BagLetters();
            Assert.Equal(27, shown.Count);
            foreach (var letter in shown)
                Assert.Equal(bag.Count(l => l == (letter.Key == "JokerTile" ? "*" : letter.Key)), letter.Value);
            b.S.Run("tap GameController.CloseTileBag");
            Assert.DoesNotContain("tileBagViewer", b.S.Look());
        }

        [Fact]
        public void SwapTradesThePickedTilesAndPassesTheTurn()
        {
            using var b = new Board();
            b.SetRack("ZQXJKVW");                       // the bag has no Z or Q left
            b.S.Run("tap GameController.EnableSwapMode");
            b.S.Drag("Z"); b.S.Drag("Q");
            // The wait lets the swap take effect before the rack is read.
            b.S.Run("tap GameController.ApplySwap", "wait 1");
            string rack = string.Concat(b.RackLetters());
            Assert.DoesNotContain("Z", rack); Assert.DoesNotContain("Q", rack);
            // The five tiles not picked stay on the rack.
            Assert.All("XJKVW", l => Assert.Contains(l, rack));
            Assert.Equal("You used Swap", b.Text("LastWordPlayed"));
            // A swap is stored with word id -2; a pass uses -1.
            b.S.WaitFor(() => b.S.File("server-games.json").Contains("\"wl\":\"-2\""));
            Assert.Contains("\"wl\":\"-2\"", b.S.File("server-games.json"));
        }

        [Fact]
        public void SwapIsRefusedWhenTheBagHoldsFewerTilesThanPicked()
        {
            using var b = new Board();
            b.SetRack("ABCDEFG");
            List<string> bag = b.BagLetters();
            // BagLetters hands back the game's own list, so this leaves one tile in the real bag,
            // fewer than the two picked.
            bag.RemoveRange(1, bag.Count - 1);
            b.S.Run("tap GameController.EnableSwapMode");
            b.S.Drag("A"); b.S.Drag("B");
            b.S.Run("tap GameController.ApplySwap");
            Assert.Equal("NOT ENOUGH FREE TILES", b.Text("ErrorAlert"));
            // The rack is unchanged and it is still the player's turn.
            Assert.Equal("ABCDEFG", string.Concat(b.RackLetters()));
            Assert.Equal("It's your turn to play", b.Text("LastWordPlayed"));
        }

        [Fact]
        public void PassIsConfirmedThenHandsTheTurnOver()
        {
            using var b = new Board();
            b.S.Run("tap GameController.PassButtonClicked");
            Assert.Equal("Would you like to pass your turn?", b.Text("confirmationDialogTxt"));
            b.S.Run("tap GameController.ConfirmDialog");
            Assert.Equal("You Passed your turn", b.Text("LastWordPlayed"));
            b.S.WaitFor(() => b.S.File("server-games.json").Contains("\"wl\":\"-1\""));
            Assert.Contains("\"wl\":\"-1\"", b.S.File("server-games.json"));
        }

        [Fact]
        public void ResignIsConfirmedThenEndsTheGame()
        {
            using var b = new Board();
            b.S.Run("tap GameController.MoreButtonClicked", "tap GameController.ResignButtonClicked");
            Assert.Equal("Would you like to resign the game?", b.Text("confirmationDialogTxt"));
            b.S.Run("tap GameController.ConfirmDialog", "wait 1");
            Assert.Contains("YOU RESIGNED", b.S.Look());
            string stored = b.S.File("server-games.json");
            Assert.Contains("\"go\":true", stored);
            // A resigned game is stored as over with state -3.
            Assert.Contains("\"gs\":-3", stored);
        }

        // Each placement error's hint under the board, and the alert that Play then shows.
        [Theory]
        [InlineData(Empty, "C112 A113 T140", "New tiles need to touch old tiles", "TILES SHOULD BE CONNECTED!")]
        [InlineData(Empty, "C100 A101", "Center tile needs to be occupied", "FIRST WORD SHOULD INTERSECT CENTER TILE!")]
        [InlineData(Empty, "C112", "One tile word not allowed", "INVALID WORD: 1 LETTER WORD NOT ALLOWED")]
        [InlineData(Empty, "C112 A113 T128", "Tiles need to be in straight line", "TILES SHOULD BE IN 1 LINE!")]
        [InlineData(Empty, "C112 A113 T115 S116", "Tiles should not have spaces", "TILES SHOULD NOT HAVE SPACES!")]
        [InlineData(Cat, "D0 O1 G2", "New tiles need to touch old tiles", "NO CONNECTION WITH OLD TILES!")]
        [InlineData(Empty, "", "Your first word must cover the center square", "YOU NEED TO PLACE TILES FIRST!")]
        [InlineData(Empty, "T112 C113", "<color=#ff3600ff>TC</color> is not a valid word", "INCORRECT WORDS: \\rTC")]
        public void PlacementErrorsAreShownAndPlayIsRefused(string grid, string placements, string hint, string alert)
        {
            // Load replaces the opening game, so each case starts from its own grid with the rack
            // CATSDOG.
            using var b = new Board();
            b.Load(grid, "CATSDOG");
            // An empty placement string drags nothing, which gives the nothing-placed case.
            b.Place(placements);
            Assert.Equal(hint, b.Text("letterLeftTxt"));
            b.S.Run("tap GameController.ShowApplyConfirmDialog");
            // The alert text is trimmed before comparing.
            Assert.Equal(alert, b.Text("ErrorAlert").Trim());
            // A refused play leaves the turn with the player.
            Assert.Equal("It's your turn to play", b.Text("LastWordPlayed"));
        }

        // Only the tiles placed this turn take the square's premium; old tiles count at face value.
        [Theory]
        [InlineData(Empty, "PLAYERS", "P112 L113 A114 Y115 E116 R117 S118", "PLAYERS", 61)]  // (3+1+1+4+1x2+1+1) x2 DW, +35 for all 7 tiles
        [InlineData(Empty, "TABLEXX", "T112 A127 B142 L157 E172", "TABLE", 16)]             // down: (1+1+3+1+1x2) x2
        [InlineData(Cat, "AFEROOO", "A84 F99 E129 R144", "AFTER", 12)]                     // A and R on TL, old T: 3+4+1+1+3
        [InlineData("$$$$$$$7AT$$$$$$$$", "NOXXXXX", "N127 O128", "NO", 8)]                     // NO under AT also makes AN and TO; O's DL counts in NO and TO: 2+3+3
        [InlineData("$$$$$$$7ABS$$$$$$$$", "OLUTEXX", "O115 L116 U117 T118 E119", "ABSOLUTE", 33)]  // (5 old + 1+2+1+1+1) x3 TW
        public void WordsScoreWithThePremiumSquares(string grid, string rack, string placements, string word, int score)
        {
            using var b = new Board();
            b.Load(grid, rack);
            b.Place(placements);
            // The hint shows the main word and the full score before play; the same number must
            // then become the player's score.
            Assert.Equal("Play<color=#00a004ff> " + word + "</color> for " + score + " points", b.Text("letterLeftTxt"));
            b.S.Run("tap GameController.ShowApplyConfirmDialog");
            Assert.Equal(score.ToString(), b.Text("(currentPlayerScore|flipP1Text)"));
        }

        // A stored grid (counts of empty cells, '*' before a blank's letter, '$' ending each row)
        // comes up on the board and goes back out with the new move.
        [Fact]
        public void GridIsDecodedOntoTheBoardAndEncodedWithTheMove()
        {
            using var b = new Board();
            b.Load("$$$$$$$7CAT$12*QI$$$$$$$", "SXXXXXX");
            string look = b.S.Look();
            Assert.Contains("Slot113/BoardTile(Clone)/Letter: A", look);
            Assert.Contains("Slot132/BoardTile(Clone)/Letter: Q", look);
            Assert.Contains("Slot132/BoardTile(Clone)/Score: 0", look);
            Assert.Contains("Slot133/BoardTile(Clone)/Score: 1", look);
            b.Place("S115");
            b.S.Run("tap GameController.ShowApplyConfirmDialog");
            // The new S at 115 extends row 7 to CATS; the rest of the grid comes back encoded as
            // it was loaded.
            Assert.Equal("$$$$$$$7CATS$12*QI$$$$$$$", b.Gc.CurrentGame.Grid);
        }
    }

    // A solo game against the trainer bot, on the board, as a new guest user starts it.
    sealed class Board : IDisposable
    {
        /// <summary>
        /// Each board signs in its own new guest with a fresh player folder and servers folder.
        /// </summary>
        public readonly Session S = Session.Guest("Ann");
        public readonly dynamic Gc;     // GameController.data

        public Board()
        {
            // The waits let solo play open and the Facebook popup appear before it is dismissed.
            S.Run("tap MpGameList.SoloPlayClick", "wait 10", "tap FbLoginPopup.dismissFbPopup", "wait 1");
            // Read after the game has started, so it refers to the running game's controller data.
            Gc = S.Get("GameController", "data");
        }

        /// <summary>
        /// Rack tiles in the controller's order, as their UITile components, including those not on
        /// show.
        /// </summary>
        dynamic[] Rack() => ((IEnumerable)Gc.UITiles).Cast<object>().Select(t => S.Comp(t, "UITile")).ToArray();

        /// <summary>
        /// Skips tiles whose objects are inactive, so the result counts only the letters on the
        /// rack.
        /// </summary>
        public string[] RackLetters() => Rack().Where(t => t.gameObject.activeSelf).Select(t => (string)t.letterString.text).ToArray();

        // The letters in rack order (slot by slot).
        public string[] SlotLetters() => ((IEnumerable)Gc.UITileSlots).Cast<object>()
            .Select(s => (string)S.Comp(S.Comp(s, "UISlot").UITile, "UITile").letterString.text).ToArray();

        /// <summary>
        /// The game's bag list itself, not a copy: adding to or removing from it changes what the
        /// game draws.
        /// </summary>
        public List<string> BagLetters() => (List<string>)Reflect.F(S.Get("Alphabet", "data"), "LettersFeed");

        /// <summary>
        /// GetWordId is invoked as a static method, with no target object.
        /// </summary>
        public int WordId(string word) => (int)S.Load("Game").GetType("GameController").GetMethod("GetWordId").Invoke(null, new object[] { word });

        /// <summary>The text of the active object with this name, as the screen shows it ("" if none).</summary>
        public string Text(string name)
        {
            // The name goes into the pattern unescaped, so callers may pass an alternation such as
            // "(currentPlayerScore|flipP1Text)"; it must match a whole path segment, and the first
            // matching line wins.
            Match m = Regex.Match(S.Look(), "(^|/)(" + name + ")(/[^:\n]*)?: (?<t>[^\n]*)", RegexOptions.Multiline);
            return m.Success ? m.Groups["t"].Value : "";
        }

        /// <summary>Puts these letters on the rack, as drawn from the bag (the rack's letters go back into it).</summary>
        public void SetRack(string letters)
        {
            List<string> bag = BagLetters();
            dynamic[] rack = Rack();
            // Unfinished rack letters go back into the bag first, so the bag's counts stay right
            // once the new letters are taken out.
            foreach (dynamic t in rack) if (!t.finished) bag.Add(t.letterString.text);
            for (int i = 0; i < rack.Length; i++)
            {
                // One copy of each wanted letter leaves the bag; a letter the bag lacks removes
                // nothing, and a string shorter than the rack throws.
                bag.Remove(letters.Substring(i, 1));
                rack[i].LoadLetterFromRackInfo(letters.Substring(i, 1));
            }
        }

        /// <summary>Opens the game again from this stored grid and rack, as a game from the server is opened.</summary>
        public void Load(string grid, string rack)
        {
            dynamic game = Gc.CurrentGame;
            // The grid has to be set before DecodeGrid, which reads it onto the board.
            game.Grid = grid;
            game.DecodeGrid();
            game.Rack = rack;
            // StartGame rebuilds the board and rack from the decoded grid and the new rack.
            Gc.StartGame();
            S.Run("wait 2");
        }

        public void Drag(string letter, int slot) => S.Drag(letter, slot);

        /// <summary>Drags tiles as "C112 A113": letter, then slot.</summary>
        public void Place(string placements)
        {
            // Each item is one letter followed by the slot number, so "T140" drags T to slot 140.
            foreach (string p in placements.Split(' ', StringSplitOptions.RemoveEmptyEntries)) Drag(p.Substring(0, 1), int.Parse(p.Substring(1)));
        }

        public void Dispose() => S.Dispose();
    }
}
