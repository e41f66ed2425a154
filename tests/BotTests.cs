using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class BotTests
    {
        static readonly string[] Guest = { "wait 5", "tap FbLogin.GuestLogin", "wait 2", "type inputfield Ann", "tap AnonymousLogin.Login", "wait 5" };

        static Session Start(string opponentClick)
        {
            var s = new Session();
            s.Run(Guest);
            s.Run("tap MpGameList." + opponentClick, "wait 3");
            return s;
        }

        // The user passes their turn (Pass, then YES); the game runs on until the screen shows
        // `until` (bot moves are computed on a worker thread, in real time).
        static string Pass(Session s, string until)
        {
            s.Run("tap GameController.PassButtonClicked", "tap GameController.ConfirmDialog");
            return WaitFor(s, () => s.Look().Contains(until));
        }

        static string WaitFor(Session s, Func<bool> done)
        {
            for (int i = 0; i < 60 && !done(); i++) { System.Threading.Thread.Sleep(50); s.Run("wait 1"); }
            return s.Look();
        }

        static object Current(Session s) => s.Get("GameController", "currentGame");

        static void SetMember(object o, string name, object value) =>
            o.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance).SetValue(o, value);

        static List<KeyValuePair<string, string>> StoredNotifs(Session s)
        {
            object handler = s.Get("LocalNotifHandler", "instance");
            return (List<KeyValuePair<string, string>>)handler.GetType().GetProperty("LocalNotifInfo").GetValue(handler);
        }

        static bool InWordList(string word) =>
            File.ReadLines(Path.Combine(AppContext.BaseDirectory, "Data", "words.txt")).Any(l => l.Split(' ')[0] == word.ToLowerInvariant());

        [Fact]
        public void TrainerBotRepliesToAPassWithAWordFromTheWordList()
        {
            using var s = Start("SoloPlayClick");
            string look = Pass(s, "Trainer played");
            Match m = Regex.Match(look, @"LastWordPlayed: Trainer played (\w+) for (\d+) points");
            Assert.True(m.Success, look);
            Assert.True(InWordList(m.Groups[1].Value), m.Groups[1].Value);
            Assert.Contains("opponentScore: " + m.Groups[2].Value, look);
            Assert.Contains("Slot112/BoardTile(Clone)/Letter", look);   // the first word covers the centre
            Assert.Contains("\"wl\":\"-1\"", s.File("server-games.json"));
        }

        [Fact]
        public void NamedBotMoveIsStoredAndPlayedWhenDueOnResume()
        {
            using var s = Start("RandomOpponentClick");
            string opponent = Regex.Match(s.Look(), @"opponentTxt: (\w+)").Groups[1].Value;
            Assert.Contains("LastWordPlayed: You Passed your turn", Pass(s, "You Passed"));
            WaitFor(s, () => StoredNotifs(s).Any(n => n.Value.Contains("BOT_MOVE_NOTIF")));
            var notif = Assert.Single(StoredNotifs(s), n => n.Value.Contains("BOT_MOVE_NOTIF"));
            long delay = long.Parse(notif.Key) - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            Assert.InRange(delay, 100, 360);   // 2 to 6 minutes

            int at = StoredNotifs(s).IndexOf(notif);
            StoredNotifs(s)[at] = new KeyValuePair<string, string>("0", notif.Value);   // its time has come
            string look = s.Run("pause", "resume", "wait 3", "look");
            Match m = Regex.Match(look, "LastWordPlayed: " + opponent + @" played (\w+) for \d+ points");
            Assert.True(m.Success, look);
            Assert.True(InWordList(m.Groups[1].Value));
            Assert.DoesNotContain(StoredNotifs(s), n => n.Value.Contains("BOT_MOVE_NOTIF"));
        }

        [Fact]
        public void PassesEndTheGameTheResultCountsAsALossAndRematchStartsANewGame()
        {
            using var s = Start("SoloPlayClick");
            Pass(s, "Trainer played");                      // the trainer plays a word
            SetMember(Current(s), "BotRack", "");           // and then has no move left: it passes
            string look = Pass(s, "Status:");
            Assert.Contains("gameOverScreen/Panel/Status: YOU LOST", look);
            Assert.Contains("gameOverScreen/Panel/P1Score: 0", look);

            look = s.Run("tap GameController.BackButtonClicked", "wait 3", "look");
            Assert.Contains("PlayerRow(Clone)/Status: SEE WHO WON", look);
            look = s.Run("click PlayerRow(Clone)", "wait 3", "look");
            Assert.Contains("screens: GameOverScreen", look);
            Assert.Contains("GameOverScreen/Status: YOU LOST", look);
            Assert.Equal(1, s.Get("Game", "LossValue"));
            Assert.Equal(0, s.Get("Game", "WinValue"));

            string oldId = (string)Current(s).GetType().GetProperty("GameId").GetValue(Current(s));
            look = s.Run("click GameOverScreen/Main", "wait 5", "look");
            Assert.Contains("screens: GameController", look);
            Assert.Contains("opponentTxt: Trainer", look);
            Assert.NotEqual(oldId, Current(s).GetType().GetProperty("GameId").GetValue(Current(s)));
        }

        [Fact]
        public void EmptyBagAndNoMoveForTheBotEndsTheGameAtOnce()
        {
            using var s = Start("SoloPlayClick");
            Pass(s, "Trainer played");
            SetMember(Current(s), "BotRack", "");
            object alphabet = s.Get("Alphabet", "data");   // the bag: the letters still to draw
            ((System.Collections.IList)alphabet.GetType().GetField("LettersFeed").GetValue(alphabet)).Clear();
            string look = s.Run("tap GameController.PassButtonClicked", "tap GameController.ConfirmDialog", "wait 1", "look");
            Assert.Contains("gameOverScreen/Panel/Status: YOU LOST", look);
            Assert.DoesNotContain("screens: GameController, BotAnim", look);
        }
    }
}
