/*
 * Tests of the trainer bot and of named random-opponent bots, run through a Session that sends
 * commands such as "tap Class.Method", "wait n" and "look", then reads the screen text that comes
 * back. Start signs a guest in, opens a game against the chosen kind of opponent, and sets the
 * bot's rack through reflection so that the bot has a word to play. Pass gives up the user's turn
 * and polls until the screen shows a given text. Each test then checks the screen, fields read
 * with F on the current game, and the server files the game wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Tests.Reflect;

namespace Tests
{
    public class BotTests
    {
        /// <summary>
        /// opponentClick is the name of an MpGameList handler: SoloPlayClick opens a game against
        /// the Trainer, and RandomOpponentClick opens one against a named random opponent.
        /// </summary>
        static Session Start(string opponentClick)
        {
            // Each call signs up a fresh guest named Ann, so every test starts from a new player.
            var s = Session.Guest("Ann");
            s.Run("tap MpGameList." + opponentClick, "wait 3");
            // Worden, one of the random opponents, plays at once on the device like the trainer.
            while (opponentClick == "RandomOpponentClick" && s.Look().Contains("opponentTxt: Worden"))
                s.Run("tap GameController.BackButtonClicked", "wait 3", "tap MpGameList.RandomOpponentClick", "wait 3");
            // The rack is set after the opponent loop, on the game the loop ends on, so the rack
            // goes to the game the test actually plays.
            SetF(Current(s), "BotRack", "RETAINS");   // a random rack may hold no word (no vowel): the bot would pass
            return s;
        }

        // The user passes their turn (Pass, then YES); the game runs on until the screen shows
        // `until` (bot moves are computed on a worker thread, in real time).
        static string Pass(Session s, string until)
        {
            // The pass only takes effect once the confirm dialog is tapped, so both taps go
            // together.
            s.Run("tap GameController.PassButtonClicked", "tap GameController.ConfirmDialog");
            // Pass returns whatever WaitFor returns, and its callers match on that text as the
            // screen at the moment `until` appeared.
            return s.WaitFor(() => s.Look().Contains(until));
        }

        /// <summary>
        /// currentGame is read on GameController, so a SetF on the returned object changes the game
        /// that is being played, not a copy.
        /// </summary>
        static object Current(Session s) => s.Get("GameController", "currentGame");

        /// <summary>
        /// Data/words.txt is read again on every call, and the first space-separated token of each
        /// line is compared with the lower-cased word, so "CAT" matches a line that starts with
        /// "cat".
        /// </summary>
        static bool InWordList(string word) =>
            File.ReadLines(Path.Combine(AppContext.BaseDirectory, "Data", "words.txt")).Any(l => l.Split(' ')[0] == word.ToLowerInvariant());

        [Fact]
        public void TrainerBotRepliesToAPassWithAWordFromTheWordList()
        {
            using var s = Start("SoloPlayClick");
            string look = Pass(s, "Trainer played");
            // Group 1 captures the word and group 2 the points, which the next asserts check
            // against the word list and the shown score.
            Match m = Regex.Match(look, @"LastWordPlayed: Trainer played (\w+) for (\d+) points");
            Assert.True(m.Success, look);
            Assert.True(InWordList(m.Groups[1].Value), m.Groups[1].Value);
            // The points equal the opponent's whole score because this is the trainer's first
            // move.
            Assert.Contains("opponentScore: " + m.Groups[2].Value, look);
            // The board is read as slot numbers, so slot 112 is the centre square.
            Assert.Contains("Slot112/BoardTile(Clone)/Letter", look);   // the first word covers the centre
            Assert.Contains("\"wl\":\"-1\"", s.File("server-games.json"));
        }

        [Fact]
        public void NamedBotMoveIsStoredAndPlayedWhenDueOnResume()
        {
            using var s = Start("RandomOpponentClick");
            string opponent = Regex.Match(s.Look(), @"opponentTxt: (\w+)").Groups[1].Value;
            Assert.Contains("LastWordPlayed: You Passed your turn", Pass(s, "You Passed"));
            s.WaitFor(() => s.Notifs().Any(n => n.Value.Contains("BOT_MOVE_NOTIF")));
            var notif = Assert.Single(s.Notifs(), n => n.Value.Contains("BOT_MOVE_NOTIF"));
            long delay = long.Parse(notif.Key) - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // The notification key holds unix seconds, so a key 300 seconds ahead gives a delay of
            // 300.
            Assert.InRange(delay, 100, 361);   // 2 to 6 minutes (the game rounds the clock to the nearest second)

            // A KeyValuePair cannot be changed in place, so the entry at the same index is
            // replaced with a new pair whose key is "0", a time already past.
            int at = s.Notifs().IndexOf(notif);
            s.Notifs()[at] = new KeyValuePair<string, string>("0", notif.Value);   // its time has come
            // Pausing and then resuming is what makes the game look for due bot moves.
            string look = s.Run("pause", "resume", "wait 3", "look");
            Match m = Regex.Match(look, "LastWordPlayed: " + opponent + @" played (\w+) for \d+ points");
            Assert.True(m.Success, look);
            Assert.True(InWordList(m.Groups[1].Value));
            // Once the stored move has been played, its notification is gone.
            Assert.DoesNotContain(s.Notifs(), n => n.Value.Contains("BOT_MOVE_NOTIF"));
        }

        [Fact]
        public void PassesEndTheGameTheResultCountsAsALossAndRematchStartsANewGame()
        {
            using var s = Start("SoloPlayClick");
            Pass(s, "Trainer played");                      // the trainer plays a word
            SetF(Current(s), "BotRack", "");                // and then has no move left: it passes
            // The test waits for "Status:" because the game-over panel shows it once the trainer's
            // pass ends the game.
            string look = Pass(s, "Status:");
            Assert.Contains("gameOverScreen/Panel/Status: YOU LOST", look);
            // P1Score stays 0 because the user only ever passed.
            Assert.Contains("gameOverScreen/Panel/P1Score: 0", look);

            // Back on the list, the finished game's row offers SEE WHO WON, and clicking it opens
            // GameOverScreen.
            look = s.Run("tap GameController.BackButtonClicked", "wait 3", "look");
            Assert.Contains("PlayerRow(Clone)/Status: SEE WHO WON", look);
            look = s.Run("click PlayerRow(Clone)", "wait 3", "look");
            Assert.Contains("screens: GameOverScreen", look);
            Assert.Contains("GameOverScreen/Status: YOU LOST", look);
            Assert.Equal(1, s.Get("Game", "LossValue"));
            Assert.Equal(0, s.Get("Game", "WinValue"));

            // The old id is kept so the test can show that the Main button starts a new game
            // against the Trainer, not the same one.
            string oldId = (string)F(Current(s), "GameId");
            look = s.Run("click GameOverScreen/Main", "wait 5", "look");
            Assert.Contains("screens: GameController", look);
            Assert.Contains("opponentTxt: Trainer", look);
            Assert.NotEqual(oldId, F(Current(s), "GameId"));
        }

        [Fact]
        public void EmptyBagAndNoMoveForTheBotEndsTheGameAtOnce()
        {
            using var s = Start("SoloPlayClick");
            Pass(s, "Trainer played");
            SetF(Current(s), "BotRack", "");
            // The bag is emptied through the IList interface, so the test does not need the
            // element type of LettersFeed.
            object alphabet = s.Get("Alphabet", "data");   // the bag: the letters still to draw
            ((System.Collections.IList)F(alphabet, "LettersFeed")).Clear();
            string look = s.Run("tap GameController.PassButtonClicked", "tap GameController.ConfirmDialog", "wait 1", "look");
            Assert.Contains("gameOverScreen/Panel/Status: YOU LOST", look);
            Assert.DoesNotContain("screens: GameController, BotAnim", look);
        }

        [Fact]
        public void NextGameFromAFinishedGameOpensTheGameWaitingOnTheUser()
        {
            using var s = Start("SoloPlayClick");
            // After the trainer's reply the trainer game is the user's turn, which is what
            // NextGame should find once the random game is resigned.
            Pass(s, "Trainer played");                      // the trainer game waits on the user
            s.Run("tap GameController.BackButtonClicked", "wait 3", "tap MpGameList.RandomOpponentClick", "wait 3",
                "tap GameController.MoreButtonClicked", "tap GameController.ResignButtonClicked", "tap GameController.ConfirmDialog", "wait 1");
            Assert.Contains("gameOverScreen/Panel/Status: YOU RESIGNED", s.Look());
            string look = s.Run("tap GameController.NextGameButtonClicked", "wait 3", "look");
            Assert.Contains("opponentTxt: Trainer", look);
            Assert.Contains("LastWordPlayed: Trainer played", look);
        }

        [Fact]
        public void WinningWordOnAnEmptyBagEndsTheGameAndCountsInTheProfile()
        {
            using var b = new Board();
            b.SetRack("CATSDOG");
            SetF(b.Gc.CurrentGame, "BotRack", "");          // the trainer has no move left
            b.BagLetters().Clear();                         // and the bag is empty
            // Each entry is a letter and a slot, so CAT runs from the centre slot, 112, to 114.
            b.Place("C112 A113 T114");
            string look = b.S.Run("tap GameController.ShowApplyConfirmDialog", "wait 1", "look");
            Assert.Contains("gameOverScreen/Panel/Status: YOU WON", look);
            // The asserts expect CAT to score 10, and that score is reused as the profile's
            // highest score and the best word's score.
            Assert.Contains("gameOverScreen/Panel/P1Score: 10", look);
            // the win counts once its result is seen from the list (SEE WHO WON)
            look = b.S.Run("tap GameController.BackButtonClicked", "wait 3", "click PlayerRow(Clone)", "wait 3", "tap UIController.ProfileButtonClicked", "wait 2", "look");
            Assert.Contains("ProfileScreen/winValue: 1\n", look);
            Assert.Contains("ProfileScreen/highestScore: 10\n", look);
            Assert.Equal("CAT", string.Concat(Regex.Matches(look, @"wordContainer/TileImage\(Clone\)/Letter: (\w)").Select(m => m.Groups[1].Value)));
            // Pausing makes the game send its user data, so server-users.json holds the high
            // score, the one win, and the best word as a word id and its score.
            b.S.Run("pause");
            Assert.Contains("\"hs\":10,\"dgc\":0,\"lgc\":0,\"wgc\":1,\"bw\":" + b.WordId("cat") + ",\"bws\":10", b.S.File("server-users.json"));
        }
    }
}
