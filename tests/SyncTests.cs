/*
 * Checks that data from the servers is sent, stored and reloaded: experiment variants, runtime
 * settings, tracking batches and quest files, plus the splash and loading screens. Most tests
 * start a player against a server folder and then reopen the same player folder after editing
 * server-settings.json. That shows whether a value came from the server or from the player's saved
 * files. Call runs a public static method of a Game-assembly type by reflection. Settings edits
 * the settings text. Active reads whether a component's object is active.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Tests
{
    public class SyncTests
    {
        /// <summary>
        /// GetType with true throws if the type is absent, and only public static methods are
        /// found. A void method gives back null.
        /// </summary>
        static object Call(Session s, string type, string method, params object[] args) =>
            s.Load("Game").GetType(type, true).GetMethod(method, BindingFlags.Static | BindingFlags.Public).Invoke(null, args);

        static void Settings(string servers, string from, string to)
        {
            string path = Path.Combine(servers, "server-settings.json");
            string text = File.ReadAllText(path);
            // Asserting first matters because string.Replace silently changes nothing when the
            // text is absent, which would let a test pass against unedited settings.
            Assert.Contains(from, text);
            File.WriteAllText(path, text.Replace(from, to));
        }

        static bool Active(Session s, string component, string field) =>
            ((dynamic)Reflect.F(s.Get(component, "instance"), field)).activeSelf;

        [Fact]
        public void ExperimentsAreDrawnSentAndReloadedFromTheFile()
        {
            string servers = Session.Servers(1), player = Session.NewDir();
            using (var s = Session.Guest("Ann", servers, player))
            {
                Assert.Equal(1, Call(s, "ExperimentWrapper", "GetChosenVariant", "ftue"));
                // The pattern allows an optional space after the colon and either value for
                // ym_order, so only the ftue variant is fixed.
                Assert.Matches("\"exp\": ?\"ftue:1:1,ym_order:1:[01]\"", s.File("server-users.json"));
            }
            // The experiments list is emptied and the old entries are kept under another key, so
            // the reloaded variant can only come from the player's own files.
            Settings(servers, "\"experiments\": [", "\"experiments\": [], \"old\": [");   // the server no longer lists them
            using var again = new Session(servers, player);
            again.Run("wait 3");
            // The same variant 1 comes back after the restart, with no help from the server.
            Assert.Equal(1, Call(again, "ExperimentWrapper", "GetChosenVariant", "ftue"));
        }

        [Fact]
        public void RuntimeValuesAreStoredReloadedAndReplacedByTheServersNewValue()
        {
            string servers = Session.Servers(), player = Session.NewDir();
            // The default of 5 becomes 7, so a stored 7 can only have come from this server edit.
            Settings(servers, "\"ftueMaxMoves\": \"5\"", "\"ftueMaxMoves\": \"7\"");
            using (var s = Session.Guest("Ann", servers, player))
            {
                Assert.Equal(7, s.Get("Runtime", "FtueMaxMoves"));
                Assert.Equal(14L, s.Get("Runtime", "DaysToForfeit"));
            }
            // The edited text is saved so that it can be restored with a new value after the
            // runtime-less run.
            string withValues = File.ReadAllText(Path.Combine(servers, "server-settings.json"));
            Settings(servers, "\"runtime\": {", "\"runtime\": {}, \"old\": {");
            using (var s = new Session(servers, player))
            {
                s.Run("wait 3");
                Assert.Equal(7, s.Get("Runtime", "FtueMaxMoves"));   // from runtime.dat
            }
            // Restores the full runtime block with ftueMaxMoves set to 9, so that the next login
            // replaces the stored 7.
            File.WriteAllText(Path.Combine(servers, "server-settings.json"), withValues.Replace("\"ftueMaxMoves\": \"7\"", "\"ftueMaxMoves\": \"9\""));
            using var again = new Session(servers, player);
            again.Run("wait 3");
            Assert.Equal(9, again.Get("Runtime", "FtueMaxMoves"));
        }

        [Fact]
        public void TrackingIsSentInBatchesAndWhatTheServerSavedIsDropped()
        {
            using var s = Session.Guest("Ann");   // the first batch goes with the login
            s.Run("tap MpGameList.RandomOpponentClick");
            System.Threading.Thread.Sleep(11500);   // a batch only once more than 10 whole seconds of clock time passed
            // The game's own "wait 11" lets its timer send the second batch after the real-time
            // sleep.
            s.Run("wait 11");
            string[] log = s.File("server-tracking.log").Split('\n');
            // Each event must appear exactly once, so no event was sent in more than one batch.
            Assert.Single(log, l => l.Contains(":home:play_guest:"));
            Assert.Single(log, l => l.Contains(":main:footer:game:random_opponent:"));
            // After the server has saved a batch, the sent entries are removed from the local
            // list.
            Assert.Empty((System.Collections.IList)s.Get("Track", "trackingData"));
        }

        [Fact]
        public void ANewQuestsVersionIsDownloadedIntoTheDataFolder()
        {
            string servers = Session.Servers(), player = Session.NewDir();
            using (Session.Guest("Ann", servers, player)) { }
            // A new quests file on the server stands for a new version, which the reopened player
            // must download.
            File.WriteAllText(Path.Combine(servers, "server-cur_quests.json"), "{\"quests\":[{\"id\":\"q1\",\"name\":\"Play 3 words\"}]}");
            using var again = new Session(servers, player);
            again.Run("wait 3");
            Assert.Contains("Play 3 words", File.ReadAllText(Path.Combine(player, "cur_quests.json")));
            // The full quest list is saved alongside the current quests.
            Assert.True(File.Exists(Path.Combine(player, "all_quests.json")));
        }

        [Fact]
        public void TheSplashRunsItsBarAndTipsThenTheLoadingAnimationShowsOnceUntilTheFirstSync()
        {
            using (var s = new Session())
            {
                Type host = s.Load("Stubs").GetType("UnityEngine.EngineHost");
                // The engine host is reset and the scenes are registered before the Splash scene
                // is loaded by hand, so that three frames of it can be stepped.
                host.GetMethod("Reset").Invoke(null, null);
                s.Load("Player").GetType("StartProgram.Scenes").GetMethod("Register").Invoke(null, null);
                host.GetMethod("LoadScene").Invoke(null, new object[] { "Splash" });
                for (int i = 0; i < 3; i++) host.GetMethod("Frame").Invoke(null, null);
                string splash = s.Look();
                var tips = (System.Collections.IEnumerable)s.Load("Game").GetType("Constants").GetField("LOADING_TEXT_LIST").GetValue(null);
                // Tips may contain newlines, which the screen dump writes as the two characters
                // \n, so each tip is escaped before it is searched for.
                Assert.Contains(tips.Cast<string>(), t => splash.Contains(t.Replace("\n", "\\n")));
                object go = s.Load("Player").GetType("StartProgram.Commands").GetMethod("Find").Invoke(null, new object[] { "Splash" });
                dynamic scene = s.Comp(go, "Scene");
                // Between 0.01 and 0.9 means the bar has moved but has not finished after three
                // frames.
                Assert.InRange((float)scene.bar.value, 0.01f, 0.9f);
            }
            using var fb = new Session(fbUser: "Bo");
            Assert.Contains("screens: FbLogin", fb.Run("wait 5", "look"));
            // The short 0.05 wait catches the loading animation before the first sync completes.
            fb.Run("tap FbLogin.FbConnect", "wait 0.05");
            Assert.True(Active(fb, "UIController", "loadingAnimationPanel"));
            fb.Run("wait 3");
            Assert.False(Active(fb, "UIController", "loadingAnimationPanel"));
            // The "loading" key saved in the preferences is what limits the animation to a single
            // showing.
            Assert.Contains("\"loading\"", File.ReadAllText(Path.Combine(fb.PlayerDir, "playerprefs.json")));
        }
    }
}
