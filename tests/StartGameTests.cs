// Starting games from the start program (solo bot, random opponent, best match, Facebook friend, a
// challenge from another player) and the board's extras (Facebook-connect popup, sound toggle).
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using static Tests.Reflect;

namespace Tests
{
    public class StartGameTests
    {
        // Presses Play on the best-match panel that shows this player.
        internal static void PlayBestMatch(Session s, string name)
        {
            // Only the first panel whose Info name equals the given name is pressed, because the
            // loop returns right after invoking its button, so a later panel with the same name is
            // never reached. The Play button is looked up on the panel's third child (index 2), so
            // reordering the panel's children breaks this helper.
            foreach (object panel in (IEnumerable)F(s.Get("MpGameList", "instance"), "bestMatchPanels"))
            {
                object info = F(s.Comp(panel, "BestMatchPanel"), "Info");
                if ((string)F(info, "name") != name) continue;
                object button = s.Comp(Child(panel, 2), "UnityEngine.UI.Button");
                ((dynamic)F(button, "onClick")).Invoke();
                return;
            }
            // Reached when no panel matches, including an empty panel list, so a test fails here
            // rather than going on with no game started.
            throw new InvalidOperationException("no best-match panel for " + name);
        }

        /// <summary>
        /// JsonElement.ToString gives a string's value, a number's raw text and "True" or "False"
        /// for booleans, which is why the tests compare against strings such as "0", "-2" and
        /// "True". A missing key throws KeyNotFoundException.
        /// </summary>
        static string G(System.Text.Json.JsonElement game, string key) => game.GetProperty(key).ToString();

        /// <summary>
        /// Counts only rack tiles whose letterString has a non-space character after the colon, so
        /// empty rack slots are not counted. \d matches a single digit, so only Tile0 to Tile9 can
        /// be counted.
        /// </summary>
        static int RackTiles(string screen) => Regex.Matches(screen, @"Board/Rack/Tile\d/letterString: \S").Count;

        // ---- solo game against the trainer bot ----

        [Theory]
        [InlineData("tap UIController.CreateScreenButtonClicked", "tap CreateScreen.SoloBotClicked")]
        [InlineData("look", "tap MpGameList.SoloPlayClick")]
        public void SoloGameShowsVersusScreenThenBoardWithSevenTiles(string open, string solo)
        {
            // Both data rows must reach the same versus screen, one through the create screen's
            // solo-bot button and one through the game list's solo-play button.
            using var s = Session.Guest("Ann");
            string versus = s.Run(open, solo, "look");
            Assert.Contains("screens: GameStartScreen", versus);
            Assert.Contains("p1Name: Ann", versus);
            Assert.Contains("p2Name: Trainer", versus);

            // "wait 3" lets the versus screen give way to the board before it is inspected.
            string board = s.Run("wait 3", "look");
            Assert.Contains("screens: GameController", board);
            Assert.Equal(7, RackTiles(board));
            var game = s.Games().GetProperty("g1");
            // The trainer game is stored with the bare "%BOT%" opponent id and no name after it.
            Assert.Equal("%BOT%", G(game, "oid"));
            Assert.Equal("g1", F(s.Get("GameController", "currentGame"), "GameId"));
        }
        // ---- random opponent ----

        [Fact]
        public void RandomGameForANewUserIsABotGame()
        {
            using var s = Session.Guest("Ann");
            string versus = s.Run("tap UIController.CreateScreenButtonClicked", "tap CreateScreen.RandomGameClicked", "look");
            // The bot's name is taken from the versus screen, so the later checks compare against
            // whichever bot was drawn rather than a fixed name.
            string bot = Regex.Match(versus, @"p2Name: (\w+)").Groups[1].Value;
            Assert.Contains("screens: GameStartScreen", versus);

            string board = s.Run("wait 3", "look");
            Assert.Contains("opponentTxt: " + bot, board);
            var game = s.Games().GetProperty("g1");
            // StartsWith rather than Equal, because a named bot's id carries its name after the
            // "%BOT%" prefix.
            Assert.StartsWith("%BOT%", G(game, "oid"));
            Assert.Equal(bot, G(game.GetProperty("opm"), "nm"));
            Assert.Equal("True", G(game, "b"));
        }

        // While the user has fewer than two named-bot games ("%BOT%<name>"; Worden and the trainer play
        // locally as "%BOT%" and don't count) the random opponent is a bot; then a server player the
        // user has no open game with. mpgame/start gives the local game the server's id.
        [Fact]
        public void RandomGamesGoToServerPlayersWithoutOpenGamesAfterTwoNamedBotGames()
        {
            string servers = Session.Servers();
            // Ann and Bob are created and closed first so they exist on the shared servers. As the
            // assertions below expect, they are u1 and u2, and Cy is u3.
            using (Session.Guest("Ann", servers)) { }
            using (Session.Guest("Bob", servers)) { }
            using var s = Session.Guest("Cy", servers);
            System.Collections.Generic.List<System.Text.Json.JsonElement> mine = null;
            // At most 12 rounds. The loop stops early once Cy has two games whose "b" is "False",
            // the games the assertions below expect against u1 and u2.
            for (int i = 0; i < 12 && (mine == null || mine.Count(g => G(g, "b") == "False") < 2); i++)
            {
                // Each round starts a random game, dismisses the Facebook popup and goes back to
                // the list, so the next tap starts a fresh game.
                s.Run("tap MpGameList.RandomOpponentClick", "wait 3", "tap FbLoginPopup.dismissFbPopup", "tap GameController.BackButtonClicked", "wait 2");
                // Ids are sorted by their number after the first character, so "g10" comes after
                // "g9". A plain string sort would place "g10" before "g2".
                mine = s.Games().EnumerateObject().Select(p => p.Value).Where(g => G(g, "pid") == "u3").OrderBy(g => int.Parse(G(g, "id").Substring(1))).ToList();
            }

            int namedBots = 0;
            foreach (var g in mine)
            {
                string oid = G(g, "oid");
                // Until two named bots have been counted, every game must be a bot game. After
                // that, each opponent must be one of the two server players. A bare "%BOT%" game
                // is a bot game but does not add to the count.
                if (namedBots < 2) Assert.StartsWith("%BOT%", oid);
                else Assert.Contains(oid, new[] { "u1", "u2" });
                if (oid.StartsWith("%BOT%") && oid != "%BOT%") namedBots++;
            }
            // Exactly one game each against u1 and u2, so neither player was drawn twice while a
            // game with them was open.
            Assert.Equal(new[] { "u1", "u2" }, mine.Where(g => G(g, "b") == "False").Select(g => G(g, "oid")).OrderBy(o => o));
            // The game started last is the current one, and its id is the server's id, not only a
            // local one.
            Assert.Equal(G(mine.Last(), "id"), F(s.Get("GameController", "currentGame"), "GameId"));
        }

        // ---- best match and Facebook friend ----

        [Fact]
        public void BestMatchPanelStartsGameWithThatPlayer()
        {
            string servers = Session.Servers();
            // Ann must exist on the servers before Bob logs in, so that she appears among his
            // best-match panels.
            using (Session.Guest("Ann", servers)) { }
            using var bob = Session.Guest("Bob", servers);
            PlayBestMatch(bob, "Ann");
            Assert.Contains("p2Name: Ann", bob.Look());

            string board = bob.Run("wait 3", "look");
            Assert.Contains("opponentTxt: Ann", board);
            Assert.Equal(7, RackTiles(board));
            var game = bob.Games().GetProperty("g1");
            Assert.Equal("u2", G(game, "pid"));
            Assert.Equal("u1", G(game, "oid"));
            Assert.Equal("0", G(game, "gs"));
            // After going back, the new game shows up as a player row named after the opponent.
            Assert.Contains("PlayerRow(Clone)/Name: Ann", bob.Run("tap GameController.BackButtonClicked", "wait 2", "look"));
        }

        [Fact]
        public void FacebookFriendsPlayButtonStartsGameWithThatFriend()
        {
            string servers = Session.Servers();
            // Same flow as the best-match test, but through the Facebook friends list, so both
            // players are created as Facebook players.
            using (Session.FbPlayer("Ann", servers)) { }
            using var bob = Session.FbPlayer("Bob", servers);
            string friends = bob.Run("tap UIController.FriendsButtonClicked", "wait 3", "look");
            Assert.Contains("FriendRow(Clone)/Name: Ann", friends);

            // "click" presses the Play object inside the friend row, which leads to the versus
            // screen without a "wait".
            string versus = bob.Run("click FriendRow(Clone)/Play", "look");
            Assert.Contains("p2Name: Ann", versus);
            string board = bob.Run("wait 3", "look");
            Assert.Contains("opponentTxt: Ann", board);
            Assert.Equal("u1", G(bob.Games().GetProperty("g1"), "oid"));
        }

        // ---- a challenge from another player ----

        [Theory]
        [InlineData("Accept", "screens: GameController", "3", "False")]
        [InlineData("Decline", "Status: YOU DECLINED", "-2", "True")]
        public void ChallengeIsAcceptedOrDeclined(string answer, string seen, string status, string over)
        {
            // Ann's player folder is kept so that the same player can be reopened later, after Bob
            // has challenged her.
            string servers = Session.Servers(), annDir = Session.NewDir();
            using (Session.Guest("Ann", servers, annDir)) { }
            using (var bob = Session.Guest("Bob", servers))
            {
                PlayBestMatch(bob, "Ann");
                // "wait 3" before Bob's session closes lets the new game reach the servers.
                bob.Run("wait 3");
            }

            using var ann = new Session(servers, annDir);
            // "wait 8" gives Ann's reopened session time to sync Bob's game, and clicking its
            // player row opens the challenge screen.
            string challenge = ann.Run("wait 8", "click PlayerRow(Clone)", "wait 1", "look");
            Assert.Contains("headingStartGameScreen: New Challenger", challenge);
            Assert.Contains("p2Name: Bob", challenge);

            string after = ann.Run("tap GameStartScreen." + answer, "wait 3", "look");
            // Accepting moves on to the board, and declining shows a declined status. With either
            // answer, the start screen must be closed.
            Assert.Contains(seen, after);
            Assert.DoesNotContain("GameStartScreen", after);
            var game = ann.Games().GetProperty("g1");
            Assert.Equal(status, G(game, "gs"));
            Assert.Equal(over, G(game, "go"));
        }

        // ---- board extras ----

        [Theory]
        [InlineData(null, true)]
        [InlineData("Ann", false)]
        public void FacebookPopupOnFirstGameOnlyWhenNotConnected(string fbUser, bool shown)
        {
            // A null fbUser gives a guest who is not connected to Facebook. Any name gives a
            // connected Facebook player.
            using var s = fbUser == null ? Session.Guest("Ann") : Session.FbPlayer(fbUser);
            string board = s.Run("tap MpGameList.SoloPlayClick", "wait 3", "look");
            Assert.Contains("screens: GameController", board);
            Assert.Equal(shown, board.Contains("FbLoginPopup"));
            // The popup and the paused flag must agree, so the game stays paused only while the
            // popup is up.
            Assert.Equal(shown, F(s.Get("GameController", "data"), "paused"));
            if (!shown) return;

            s.Run("tap FbLoginPopup.dismissFbPopup");
            Assert.DoesNotContain("FbLoginPopup", s.Look());
            Assert.Equal(false, F(s.Get("GameController", "data"), "paused"));
        }

        // The popup comes back after fbPopupMoves moves once fbPopupHours have passed since the last one.
        [Fact]
        public void FacebookPopupReturnsAfterTheRuntimeMoveCount()
        {
            string servers = Session.Servers();
            string settings = Path.Combine(servers, "server-settings.json");
            // The replacement text must match the settings file exactly. Otherwise Replace changes
            // nothing, the defaults of 20 moves and 48 hours stay, and the popup check below
            // fails. With 1 move and 0 hours, the popup is due again after a single move.
            File.WriteAllText(settings, File.ReadAllText(settings).Replace(@"""fbPopupMoves"": ""20"", ""fbPopupHours"": ""48""", @"""fbPopupMoves"": ""1"", ""fbPopupHours"": ""0"""));
            using var s = Session.Guest("Ann", servers);
            // The first game shows the popup once, and it is dismissed here, which starts the move
            // and time count for the next showing.
            Assert.DoesNotContain("FbLoginPopup", s.Run("tap MpGameList.SoloPlayClick", "wait 3", "tap FbLoginPopup.dismissFbPopup", "look"));
            Thread.Sleep(1100);   // the hours are counted on the wall clock

            // A confirmed pass counts as a move, which is enough under the edited settings.
            string after = s.Run("tap GameController.PassButtonClicked", "tap GameController.ConfirmDialog", "wait 1", "look");
            Assert.Contains("FbLoginPopup", after);
            // 2 counts the popup shown on the first game and the one shown after the pass.
            Assert.Equal(2, s.Get("Game", "FbPopupCount"));
        }

        [Fact]
        public void SoundToggleSwitchesVolumeAndSavedSetting()
        {
            using var s = Session.Guest("Ann");
            s.Run("tap MpGameList.SoloPlayClick", "wait 3", "tap FbLoginPopup.dismissFbPopup");
            // The volume is read from the static AudioListener property in the stub assembly, so
            // the tests see what the game set.
            PropertyInfo volume = s.Load("Stubs").GetType("UnityEngine.AudioListener", true).GetProperty("volume");

            s.Run("tap GameController.switchSound");
            // One toggle mutes the sound in three places: the listener volume, the saved "sound"
            // preference and the on-screen toggle.
            Assert.Equal(0f, volume.GetValue(null));
            Assert.Contains("\"sound\":0", File.ReadAllText(Path.Combine(s.PlayerDir, "playerprefs.json")));
            Assert.Equal(false, F(F(s.Get("GameController", "data"), "soundToggle"), "isOn"));

            // A second toggle restores a volume of 1 and the saved "sound" value of 1.
            s.Run("tap GameController.switchSound");
            Assert.Equal(1f, volume.GetValue(null));
            Assert.Contains("\"sound\":1", File.ReadAllText(Path.Combine(s.PlayerDir, "playerprefs.json")));
        }
    }
}
