// Pushes (FirebaseNotificationInitializer) and local notifications (LocalNotifHandler,
// LocalNotification) for two guests, Ann and Bob, sharing one servers folder.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace Tests
{
    public class NotificationTests
    {
        /// <summary>
        /// RefId is the key under which server-users.json stores the player, which Push uses to
        /// find the player's pushid.
        /// </summary>
        internal static string RefId(Session s) => (string)s.Get("User", "RefId");

        // Queues a push for a player as the README tells an operator: under the player's pushid
        // (server-users.json) in server-pushes.json.
        internal static void Push(string servers, string refId, params string[] keysAndValues)
        {
            // A refId that is absent from the file gives null at the first index, and the second
            // index then throws a NullReferenceException.
            string token = (string)JsonNode.Parse(File.ReadAllText(Path.Combine(servers, "server-users.json")))[refId]["pushid"];
            string path = Path.Combine(servers, "server-pushes.json");
            // If no push has been queued yet, the file is created with this one.
            JsonObject pushes = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsObject() : new JsonObject();
            // Pushes for one token go into an array, so several can be queued before the player
            // launches.
            if (pushes[token] == null) pushes[token] = new JsonArray();
            var push = new JsonObject();
            // Arguments are taken in pairs, so ("gameToLaunch", "g1") gives {"gameToLaunch":"g1"};
            // an odd count throws an IndexOutOfRangeException on the last key.
            for (int i = 0; i < keysAndValues.Length; i += 2) push[keysAndValues[i]] = keysAndValues[i + 1];
            pushes[token].AsArray().Add(push);
            // The whole file is written again, so pushes already queued for other players are
            // kept.
            File.WriteAllText(path, pushes.ToJsonString());
        }

        // Ann, a guest, challenges Bob (who has signed in and left) from her best-match panel and
        // passes her first turn: a move, now Bob's turn. Returns Ann's refId.
        internal static string AnnPassesAgainstBob(string servers, string annDir = null)
        {
            using var ann = Session.Guest("Ann", servers, annDir);
            // StartGameTests.PlayBestMatch picks Bob from Ann's best-match panel, which needs Bob
            // to have signed up on the same servers folder.
            StartGameTests.PlayBestMatch(ann, "Bob");
            // Ann's pass is the move that hands the turn to Bob and reaches him through the shared
            // servers.
            ann.Run("wait 3", "tap GameController.PassButtonClicked", "tap GameController.ConfirmDialog", "wait 1");
            return RefId(ann);
        }

        [Fact]
        public void AMoveShowsOnTheOpponentsHomeList()
        {
            string servers = Session.Servers(), bobDir = Session.NewDir();
            using (Session.Guest("Bob", servers, bobDir)) { }
            using var bob = new Session(servers, bobDir);
            // Bob's session is already on the home list before Ann moves, so the move has to reach
            // a running app.
            bob.Run("wait 5");
            AnnPassesAgainstBob(servers);
            // Bob comes back to the list after Ann's move, which should make the list show her
            // move and her row.
            bob.Back();
            string home = bob.Run("wait 2", "look");
            Assert.Contains("NotifCanvas/Text: Ann played their move", home);
            Assert.Contains("PlayerRow(Clone)/Name: Ann", home);
        }

        [Fact]
        public void AGameToLaunchPushOpensThatGame()
        {
            string servers = Session.Servers(), bobDir = Session.NewDir();
            string bobId;
            using (var bob = Session.Guest("Bob", servers, bobDir)) bobId = RefId(bob);
            AnnPassesAgainstBob(servers);
            // This launch lets Bob's app take in Ann's game before the push that names it is
            // queued.
            using (var first = new Session(servers, bobDir)) first.Run("wait 2");
            // g1 is the id the test expects for the first game in a new servers folder, the one
            // Ann started.
            Push(servers, bobId, "gameToLaunch", "g1");
            using var s = new Session(servers, bobDir);
            Assert.Contains("GameStartScreen/p2Name: Ann", s.Run("wait 1", "look"));
        }

        // The click data of a stored local notification (Bob's first pause stores MP_BOT_GAME_START)
        // with a field the stored one lacks is no match.
        [Fact]
        public void ALocalNotificationClickWithAnotherFieldIsNoMatch()
        {
            string servers = Session.Servers(), bobDir = Session.NewDir();
            string bobId;
            using (var bob = Session.Guest("Bob", servers, bobDir)) bobId = RefId(bob);
            Push(servers, bobId, "notifType", "MP_BOT_GAME_START", "title", "WordWars");
            // "+0" is a later launch with no change to the clock, so only the queued push differs
            // from an ordinary start.
            string run = Session.RunLater(servers, bobDir, "+0", "wait 3", "look");
            Assert.Contains("MpGameList", run);
            Assert.DoesNotContain("Exception", run);
        }

        [Fact]
        public void ForfeitRemindersAreStoredExportedOnPauseWithTheDailyAlarmAndReloaded()
        {
            string servers = Session.Servers(), bobDir = Session.NewDir();
            using (Session.Guest("Bob", servers, bobDir)) { }
            AnnPassesAgainstBob(servers);
            // The time is taken before Bob's session starts, so each reminder's offset is measured
            // from a point slightly earlier than the one the game used; the ranges allow 5 seconds
            // early and 60 late.
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            using (var s = new Session(servers, bobDir))
            {
                s.Run("wait 2");
                // Notification keys hold unix seconds, so subtracting now gives the delay of each
                // reminder.
                var reminders = s.Notifs().Where(e => e.Value.Contains("FORFEIT_REMINDER")).Select(e => long.Parse(e.Key) - now).ToList();
                // dtf 14: reminder 1 after 7 days, reminder 2 after 13.
                Assert.Equal(2, reminders.Count);
                Assert.InRange(reminders[0], 7 * 86400 - 5, 7 * 86400 + 60);
                Assert.InRange(reminders[1], 13 * 86400 - 5, 13 * 86400 + 60);
                // Printed returns the output of the pause, where the daily alarm and the Android
                // notification call are logged.
                string paused = s.Printed("pause");
                string export = File.ReadAllText(Path.Combine(bobDir, "botNotifInfo.txt"));
                Assert.Contains("FORFEIT_REMINDER_2", export);
                Assert.Contains("MP_BOT_GAME_START", export);   // scheduled on Bob's first pause
                Assert.Contains("mpbotGames", export);
                Assert.Contains("Scheduling daily alarm", paused);
                Assert.Contains("[android] unitynotification.UnityNotificationManager.SetRepeatingNotification", paused);
            }
            // A new session on the same folder finds both reminders again, which shows they were
            // saved and reloaded.
            using (var s = new Session(servers, bobDir))
                Assert.Equal(2, s.Notifs().Count(e => e.Value.Contains("FORFEIT_REMINDER")));
        }

        [Fact]
        public void DueRemindersAreHandledOnResume()
        {
            // dtf 1: both reminders fall due at once.
            string servers = Session.Servers();
            string settings = Path.Combine(servers, "server-settings.json");
            // Replace needs the exact text "dtf": "14"; with other spacing nothing changes and the
            // game keeps 14 days.
            File.WriteAllText(settings, File.ReadAllText(settings).Replace("\"dtf\": \"14\"", "\"dtf\": \"1\""));
            string bobDir = Session.NewDir();
            using (Session.Guest("Bob", servers, bobDir)) { }
            AnnPassesAgainstBob(servers);
            using var s = new Session(servers, bobDir);
            s.Run("wait 2");
            // Both reminders are still stored before the pause, even though both are already due.
            Assert.Equal(2, s.Notifs().Count(e => e.Value.Contains("FORFEIT_REMINDER")));
            // Handling due reminders on resume removes them from the list.
            s.Run("pause", "resume", "wait 1");
            Assert.DoesNotContain(s.Notifs(), e => e.Value.Contains("FORFEIT_REMINDER"));
        }
    }
}
