/*
 * Plays the guided first game against Worden through its screens, for each variant the server
 * assigns, and checks what happens after a restart in the middle of it. Shown finds a step's mark
 * as a whole entry in the comma-separated screens line. PlayGuidedWords places two five-tile words
 * and returns both screen dumps. The tests then follow each variant to its home hint and check the
 * "Ftue" flag and the FTUE_MID_RESUME preference.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class TutorialTests
    {
        // A tutorial step, hint or popup that the screens line names.
        static bool Shown(Session s, string mark) =>
            Regex.IsMatch(s.Look(), "^screens: (.*, )?" + mark + "(,|$)", RegexOptions.Multiline);

        static bool ScreenShown(Session s, int i) => Shown(s, "FTUE/Screen" + i);

        static string Prefs(Session s) => File.ReadAllText(Path.Combine(s.PlayerDir, "playerprefs.json"));

        /// <summary>
        /// Drags a rack tile by position onto a board slot by number.
        /// </summary>
        static void Place(Session s, int tile, int slot) => s.Run("drag Tile" + tile + " Slots/Slot" + slot);

        // The guided game: FIRST through the centre, Worden's BATTLE, then TRIPLE.
        static string PlayGuidedWords(Session s)
        {
            // Rack tiles 1 to 5 go to slots 112 to 116. The fixed tutorial rack makes this the
            // first word, and "wait 5" leaves time for Worden's reply.
            for (int i = 0; i < 5; i++) Place(s, 1 + i, 112 + i);
            string afterFirst = s.Run("tap GameController.ShowApplyConfirmDialog", "wait 5", "look");
            // After the refill, rack tiles 1 to 5 form the third word in slots 141 to 145.
            for (int i = 0; i < 5; i++) Place(s, 1 + i, 141 + i);
            return afterFirst + "\n" + s.Run("tap GameController.ShowApplyConfirmDialog", "wait 5", "look");
        }

        [Fact]
        public void Variant1GuidesTheGameAgainstWordenThenARandomGame()
        {
            using var s = Session.Guest("Ann", Session.Servers(1));
            Assert.Contains("Board/simplePlayerScorePanel/player2/opponentTxt: Worden", s.Look());
            Assert.Contains("Board/Rack/Tile1/letterString: F", s.Look());
            Assert.True(ScreenShown(s, 1));
            // Spaces are removed because the preferences file may put a space after the colon.
            Assert.Contains("\"FTUE\":1", Prefs(s).Replace(" ", ""));

            string played = PlayGuidedWords(s);
            Assert.Contains("Worden played BATTLE for 8 points", played);
            Assert.Contains("You played TRIPLE for 14 points", played);
            // Variant 1 ends the guided game on screen index 5, and variant 2 ends it on 6.
            Assert.Equal(5, s.Get("FTUE", "ScreenIndex"));
            Assert.Contains("\"FTUE_MID_RESUME\":1", Prefs(s).Replace(" ", ""));

            Assert.Contains("screens: MpGameList", s.Run("tap GameController.BackButtonClicked", "wait 3", "look"));
            Assert.True(Shown(s, "ftueBeforeRandom"));
            string random = s.Run("tap MpGameList.RandomOpponentClick true", "wait 3", "look");
            Assert.Contains("Board/Rack/Tile1/letterString: M", random);   // the fixed rack RMUCSIE
            Assert.True(ScreenShown(s, 7));
            Assert.Contains("$6TRIPLE$10U$10C$10K", s.File("server-games.json"));   // Worden's LUCK, played on the first game
            // Starting the random game removes the mid-tutorial marker.
            Assert.DoesNotContain("FTUE_MID_RESUME", Prefs(s));
        }

        [Fact]
        public void Variant2ShowsThePracticePopupAfterTheMaxMovesThenTheCreateGameHint()
        {
            string servers = Session.Servers(2);
            string settings = Path.Combine(servers, "server-settings.json");
            // Lowering ftueMaxMoves to 3 brings the practice popup within reach after one more
            // skipped turn.
            File.WriteAllText(settings, File.ReadAllText(settings).Replace("\"ftueMaxMoves\": \"5\"", "\"ftueMaxMoves\": \"3\""));
            using var s = Session.Guest("Ann", servers);
            Assert.Contains("Worden played LUCK", PlayGuidedWords(s));
            Assert.Equal(6, s.Get("FTUE", "ScreenIndex"));
            // After the guided words, the popup is not yet due.
            Assert.False(Shown(s, "ftuePopupScreen"));

            s.Run("tap GameController.SkipTurn");   // turn 5, then Worden's turn 6: 6 / 2 >= 3 moves
            s.WaitFor(() => Shown(s, "ftuePopupScreen"));   // the bot thinks on a worker thread
            Assert.True(Shown(s, "ftuePopupScreen"));
            Assert.Contains("screens: MpGameList", s.Run("tap FTUE.StartHomeFtueForVariant2", "wait 3", "look"));
            Assert.True(Shown(s, "ftueCreateGame"));
            s.Run("tap UIController.CreateScreenButtonClicked", "wait 2");
            // Opening the create screen ends the tutorial and hides its hint.
            Assert.False((bool)s.Get("FTUE", "Ftue"));
            Assert.False(Shown(s, "ftueCreateGame"));
        }

        [Theory]
        [InlineData(1, "ftueBeforeRandom", false)]   // variant 1 resumes at the home hint, once
        [InlineData(2, "ftueCreateGame", true)]      // variant 2 resumes at the create-game hint until it is used
        public void ARestartMidTutorialResumesItAtHome(int variant, string hint, bool markerKept)
        {
            string servers = Session.Servers(variant), player = Session.NewDir();
            using (var first = Session.Guest("Ann", servers, player))
            {
                PlayGuidedWords(first);
            }
            // The same player folder is reopened, so the saved tutorial state decides where it
            // resumes.
            using var s = new Session(servers, player);
            Assert.Contains("screens: MpGameList", s.Run("wait 5", "look"));
            Assert.True(Shown(s, hint));
            Assert.True((bool)s.Get("FTUE", "Ftue"));
            Assert.Equal(markerKept, Prefs(s).Contains("FTUE_MID_RESUME"));
        }

        [Fact]
        public void ARestartAfterTheRandomGameStartedSkipsTheTutorial()
        {
            string servers = Session.Servers(1), player = Session.NewDir();
            using (var first = Session.Guest("Ann", servers, player))
            {
                PlayGuidedWords(first);
                // Going back and starting the random game counts as leaving the tutorial. A
                // restart then skips it and shows no hint.
                first.Run("tap GameController.BackButtonClicked", "wait 3", "tap MpGameList.RandomOpponentClick true", "wait 3");
            }
            using var s = new Session(servers, player);
            Assert.Contains("screens: MpGameList", s.Run("wait 5", "look"));
            Assert.False((bool)s.Get("FTUE", "Ftue"));
            Assert.False(Shown(s, "ftueBeforeRandom"));
        }
    }
}
