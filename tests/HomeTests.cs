// Start, sign-in and the home list, run through the start program's scene. Time-dependent tests
// age the saved data or the server's games between runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;
using static Tests.Reflect;

namespace Tests
{
    public class HomeTests
    {
        static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        static void SignUp(string servers, params string[] names)
        {
            foreach (string n in names) Session.Guest(n, servers).Dispose();
        }

        static string Screens(string look) => look.Split('\n').First(l => l.StartsWith("screens:"));

        static object Row(Session s, string gameId) =>
            ((System.Collections.IDictionary)F(s.Get("MpGameList", "instance"), "HomePanelMap"))[gameId];

        // The screens that a later launch's looks showed, one look each (Session.RunLater).
        static string[] Looks(string output) => output.Split("\nscreens: ").Skip(1).ToArray();

        // Stores games of player u1 (Ann) on the server: (id, opponent refid, name, seconds since
        // the last move, who moved last, over, results seen).
        static void StoreGames(string servers, params (string id, string oid, string name, long ago, string lpb, bool over, bool seen)[] games)
        {
            string Rec(string nm, int sc, bool seen) => $"{{\"nm\":\"{nm}\",\"fid\":\"\",\"sc\":{sc},\"wl\":\"\",\"sl\":\"\",\"rc\":\"ABCDEFG\",\"rs\":{(seen ? "true" : "false")}}}";
            string json = "{" + string.Join(",", games.Select(g =>
                $"\"{g.id}\":{{\"id\":\"{g.id}\",\"b\":false,\"go\":{(g.over ? "true" : "false")},\"gr\":\"$$$$$$$$$$$$$$$\",\"lp\":{Now - g.ago},\"lpb\":\"{g.lpb}\"," +
                $"\"pid\":\"u1\",\"oid\":\"{g.oid}\",\"pm\":{Rec("Ann", 10, g.seen)},\"opm\":{Rec(g.name, 20, g.seen)}," +
                "\"lb\":\"8,1,2,4,9,1,3,2,7,1,1,3,2,6,8,2,1,5,3,4,4,2,2,0,2,1,2\",\"gs\":3,\"ni\":\"\",\"tc\":2,\"ver\":\"2\"}")) + "}";
            File.WriteAllText(Path.Combine(servers, "server-games.json"), json);
        }

        // Start: the first launch goes from the splash to the login screen; a later launch
        // loads the saved user and game data and shows the home list.
        [Fact]
        public void FirstLaunchShowsLoginAndLaterLaunchLoadsSavedDataToHome()
        {
            string servers = Session.Servers(), player = Session.NewDir();
            using (var first = new Session(servers, player))
            {
                Assert.Equal("screens: FbLogin", Screens(first.Run("wait 5", "look")));
                first.Run("tap FbLogin.GuestLogin", "wait 2", "type inputfield Ann", "tap AnonymousLogin.Login", "wait 5");
            }
            using var later = new Session(servers, player);
            string home = later.Run("wait 5", "look");
            Assert.Contains("screens: MpGameList", home);
            Assert.DoesNotContain("FbLogin", home);
            Assert.Equal("u1", later.Get("User", "RefId"));
            Assert.Equal("Ann", later.Get("Game", "Name"));
        }

        // Play as guest: the field is prefilled with the server's guest id; a good name is
        // stored, the server gives the refid, and the home list shows.
        [Fact]
        public void GuestLoginSetsNameGetsRefidAndShowsHome()
        {
            using var s = new Session();
            Assert.Contains("inputfield: Guest1", s.Run("wait 5", "tap FbLogin.GuestLogin", "wait 2", "look"));
            string home = s.Run("type inputfield Ann", "tap AnonymousLogin.Login", "wait 5", "look");
            Assert.Contains("screens: MpGameList", home);
            Assert.Equal("Ann", s.Get("Game", "Name"));
            Assert.Equal("u1", s.Get("User", "RefId"));
            Assert.Contains("\"FIRST_LAUNCH\":1", File.ReadAllText(Path.Combine(s.PlayerDir, "playerprefs.json")));
            s.Run("pause");   // the name goes to the server with the next save, when the app is left
            Assert.Contains("\"Ann\"", s.File("server-users.json"));
        }

        // An empty name turns the submit button off as it is typed; a swear word is refused.
        [Fact]
        public void GuestLoginRefusesEmptyNameAndSwearWord()
        {
            using var s = new Session();
            string empty = s.Run("wait 5", "tap FbLogin.GuestLogin", "wait 2", "type inputfield ", "look");
            Assert.Contains("warningText: Name cannot be left empty", empty);
            Assert.Contains("AnonymousLogin/submitButton [disabled]", empty);
            string refused = s.Run("type inputfield Shit", "tap AnonymousLogin.Login", "wait 2", "look");
            Assert.Contains("warningText: Invalid Word", refused);
            Assert.Contains("screens: AnonymousLogin", refused);
            Assert.NotEqual("Shit", s.Get("Game", "Name"));
        }

        // Facebook: login, /me, the user sync and the next syncs lead to the home list with
        // the friends button.
        [Fact]
        public void FacebookLoginSyncsUserAndShowsHome()
        {
            using var s = Session.FbPlayer("Carol");
            string home = s.Look();
            Assert.Contains("MpGameList", home);
            Assert.Contains("fbButton: Play With Friends", home);
            Assert.Equal(Session.FbId("Carol"), s.Get("User", "FbId"));
            Assert.Contains("\"Carol\"", s.File("server-users.json"));
        }

        // With no Facebook user the login is cancelled and the login buttons come back on.
        [Fact]
        public void CancelledFacebookLoginTurnsButtonsBackOn()
        {
            using var s = new Session();
            string screen = s.Run("wait 5", "tap FbLogin.FbConnect", "wait 3", "look");
            Assert.Equal("screens: FbLogin", Screens(screen));
            Assert.DoesNotContain("[disabled]", screen);
        }

        // Home list: the sections from the stored games, the best-match row, and a row that
        // opens its game.
        [Fact]
        public void HomeListShowsSectionsAndBestMatchAndOpensGame()
        {
            string servers = Session.Servers(), ann = Session.NewDir();
            using (Session.Guest("Ann", servers, ann)) { }
            StoreGames(servers, ("g1", "u9", "Ian", 600, "u9", false, false), ("g2", "u8", "Hal", 7200, "u1", false, false),
                ("g3", "u7", "Gus", 86400, "u7", true, true), ("g4", "u6", "Fay", 3600, "u6", true, false));
            using var s = new Session(servers, ann);
            string home = s.Run("wait 5", "look");
            Assert.Contains("screens: MpGameList", home);
            object mp = s.Get("MpGameList", "instance");
            foreach (string section in new[] { "gameResultType", "yourMoveType", "theirMoveType", "completedGameType", "bestMatchContainer" })
                Assert.True((bool)F(F(mp, section), "activeSelf"), section);
            string[] names = home.Split('\n').Where(l => l.EndsWith("/Name: Ian") || l.EndsWith("/Name: Hal") || l.EndsWith("/Name: Gus") || l.EndsWith("/Name: Fay"))
                .Select(l => l.Substring(l.LastIndexOf(' ') + 1)).ToArray();
            Assert.Equal(new[] { "Fay", "Ian", "Hal", "Gus" }, names);   // results, your move, their move, completed
            Assert.True((bool)F(Child(Row(s, "g2"), 4), "activeSelf"));   // nudge on their move
            Assert.False((bool)F(Child(Row(s, "g1"), 4), "activeSelf"));
            string game = s.Run("click PlayerRow(Clone)#2", "wait 3", "look");   // Ian's
            Assert.Contains("GameController", game);
            Assert.Contains("opponentTxt: Ian", game);
        }

        // A launch more than four hours after the last asks the server for random players again
        // and goes on starting: Bob, who joined since, is among the best matches.
        [Fact]
        public void ALaunchHoursLaterFetchesNewRandomPlayers()
        {
            string servers = Session.Servers(), ann = Session.NewDir();
            using (Session.Guest("Ann", servers, ann)) { }
            using (Session.Guest("Bob", servers)) { }
            string home = Session.RunLater(servers, ann, "+5h", "wait 5", "look");
            Assert.DoesNotContain("Exception", home);
            Assert.Contains("BestMatchPanel(Clone)/Name: Bob", home);
        }

        // A return to the app more than four hours after the last fetch asks again: Eve, who
        // joined since, takes a place on the row that the launch filled (three players, seven bots).
        [Fact]
        public void AResumeHoursLaterShowsNewRandomPlayersOnAFullRow()
        {
            string servers = Session.Servers(), ann = Session.NewDir();
            SignUp(servers, "Bob", "Cal", "Dan");
            using (Session.Guest("Ann", servers, ann)) { }
            SignUp(servers, "Eve");
            Environment.SetEnvironmentVariable("FAKETIME_START_AFTER_SECONDS", "12");   // the clock moves on while the app is out
            string[] looks;
            try { looks = Looks(Session.RunLater(servers, ann, "+5h", "wait 5", "look", "pause", "wait 8", "resume", "wait 3", "look")); }
            finally { Environment.SetEnvironmentVariable("FAKETIME_START_AFTER_SECONDS", null); }
            Assert.Equal(10, looks[0].Split('\n').Count(l => l.Contains("BestMatchPanel(Clone)/Name: ")));
            Assert.DoesNotContain("Name: Eve", looks[0]);
            Assert.Contains("BestMatchPanel(Clone)/Name: Eve", looks[1]);
        }

        // Automatic forfeit: a game idle past the days-to-forfeit (14 here) is closed when the
        // lists are made, counted as a loss and synced; one idle for 13 days stays open.
        [Fact]
        public void IdleGameIsForfeitedCountedAndSynced()
        {
            string servers = Session.Servers(), ann = Session.NewDir();
            using (Session.Guest("Ann", servers, ann)) { }
            StoreGames(servers, ("g1", "u9", "Ian", 15 * 86400, "u9", false, false), ("g2", "u8", "Hal", 13 * 86400, "u8", false, false));
            using var s = new Session(servers, ann);
            Assert.Contains("Status: YOU TIMED OUT", s.Run("wait 5", "look"));
            Assert.Equal(1, s.Get("Game", "LossValue"));
            s.Run("pause");
            JsonElement games = s.Games();
            Assert.True(games.GetProperty("g1").GetProperty("go").GetBoolean());
            Assert.Equal(-5, games.GetProperty("g1").GetProperty("gs").GetInt32());
            Assert.False(games.GetProperty("g2").GetProperty("go").GetBoolean());
            Assert.Equal(1, JsonDocument.Parse(s.File("server-users.json")).RootElement.GetProperty("u1").GetProperty("game").GetProperty("lgc").GetInt32());
        }

        // Returning player: after four days away the popup offers three of the players the
        // server gave; with one unticked, start opens the first game and starts the other on the server.
        [Fact]
        public void ReturningPlayerPopupStartsChosenGames()
        {
            string servers = Session.Servers(), ann = Session.NewDir();
            SignUp(servers, "Bob", "Cal", "Dan", "Eve");
            using (Session.Guest("Ann", servers, ann)) { }
            string[] looks = Looks(Session.RunLater(servers, ann, "+4d", "wait 5", "look", "click ReturningRow(Clone)#1",   // untick the first
                "tap ReturningPlayer.StartGameButtonClicked", "wait 5", "look"));
            Assert.Contains("ReturningPlayer", Screens("screens: " + looks[0]));
            string[] names = System.Text.RegularExpressions.Regex.Matches(looks[0], @"ReturningRow\(Clone\)/Name: (\S+)").Select(m => m.Groups[1].Value).ToArray();
            Assert.Equal(3, names.Length);
            Assert.DoesNotContain("ReturningPlayer", Screens("screens: " + looks[1]));
            Assert.Contains(names[1], looks[1]);
            string stored = File.ReadAllText(Path.Combine(servers, "server-games.json"));
            Assert.Contains("\"nm\":\"" + names[2] + "\"", stored);
            Assert.DoesNotContain("\"nm\":\"" + names[0] + "\"", stored);
        }

        // With two other players the popup offers both; with both unticked, start is off.
        [Fact]
        public void ReturningPlayerPopupOffersTheTwoPlayersThereAre()
        {
            string servers = Session.Servers(), ann = Session.NewDir();
            SignUp(servers, "Bob", "Cal");
            using (Session.Guest("Ann", servers, ann)) { }
            string[] looks = Looks(Session.RunLater(servers, ann, "+4d", "wait 5", "look",
                "click ReturningRow(Clone)#1", "click ReturningRow(Clone)#2", "look"));
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(looks[0], @"ReturningRow\(Clone\)/Name: ").Count);
            Assert.Contains("ReturningPlayer/startGameButton [disabled]", looks[1]);
        }

        // Rate popup: shown on the second home view of an even session; Later puts it on
        // cool-down, Rate marks the game rated; both close it.
        [Theory]
        [InlineData("LaterButtonPressed", false, true)]
        [InlineData("OpenRateStore", true, false)]
        public void RatePopupShowsOnEvenSessionAndButtonsClose(string button, bool rated, bool coolDown)
        {
            string servers = Session.Servers(), ann = Session.NewDir();
            using (Session.Guest("Ann", servers, ann)) { }
            string[] looks = Looks(Session.RunLater(servers, ann, "+1h", "wait 5", "look", "tap UIController.ProfileButtonClicked", "wait 1",   // a second session
                "tap UIController.GamesButtonClicked", "wait 1", "look", "tap RatePopup." + button, "wait 1", "look"));
            Assert.DoesNotContain("RatePopup", looks[0].Split('\n')[0]);
            Assert.Contains("RatePopup", looks[1].Split('\n')[0]);
            Assert.DoesNotContain("RatePopup", looks[2].Split('\n')[0]);
            using var s = new Session(servers, ann);
            Assert.Equal(rated, s.Get("Game", "Rated"));
            Assert.Equal(coolDown, s.Get("Game", "RateCoolDown"));
        }

        // Quit prompt: Escape on the home list shows it, Back closes it and returns to the
        // home screen, Quit saves the game data.
        [Fact]
        public void EscapeShowsQuitScreenBackClosesQuitSaves()
        {
            using var s = Session.Guest("Ann");
            Assert.Contains("QuitScreen", Screens(s.Run("key Escape", "wait 1", "look")));
            Assert.DoesNotContain("QuitScreen", Screens(s.Run("tap QuitScreen.Back", "wait 1", "look")));
            Assert.Equal(2, s.Get("Util", "curScreen"));
            string saved = Path.Combine(s.PlayerDir, "gameInfo.dat");
            s.Run("key Escape", "wait 1");
            File.Delete(saved);
            s.Run("tap QuitScreen.Quit");
            Assert.True(File.Exists(saved));
        }
    }
}
