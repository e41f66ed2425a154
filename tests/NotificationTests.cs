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
        internal static string RefId(Session s) => (string)s.Get("User", "RefId");

        // Queues an FCM data push for the player, as the game server does for a recipient.
        internal static void Push(string servers, string playerDir, string key, string value)
        {
            string token = File.ReadAllText(Path.Combine(playerDir, "fcm-token.txt")).Trim();
            string path = Path.Combine(servers, "server-pushes.json");
            JsonObject pushes = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsObject() : new JsonObject();
            if (pushes[token] == null) pushes[token] = new JsonArray();
            pushes[token].AsArray().Add(new JsonObject { [key] = value });
            File.WriteAllText(path, pushes.ToJsonString());
        }

        // A server game (the gameData format) between Ann (player 1) and Bob: Ann has passed,
        // it is Bob's turn; or, over, Bob won with 31 points in 3 turns.
        internal static string Game(string id, string ann, string bob, bool over = false) =>
            new JsonObject
            {
                ["id"] = id, ["b"] = false, ["go"] = over, ["lp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ["tc"] = over ? 5 : 1, ["lpb"] = over ? bob : ann, ["pid"] = ann, ["oid"] = bob, ["gr"] = "$$$$$$$$$$$$$$$",
                ["gs"] = over ? 2 : 0, ["ni"] = "", ["lb"] = "9,2,2,4,12,2,3,2,9,1,1,4,2,6,8,2,1,6,4,6,4,2,2,1,2,1,2",
                ["pm"] = new JsonObject { ["nm"] = "Ann", ["fid"] = "", ["sc"] = over ? 5 : 0, ["wl"] = over ? "-1,7" : "-1", ["sl"] = over ? "0,5" : "0", ["rc"] = "ABCDEFG", ["rs"] = false },
                ["opm"] = new JsonObject { ["nm"] = "Bob", ["fid"] = "", ["sc"] = over ? 31 : 0, ["wl"] = over ? "101,-1,202" : "", ["sl"] = over ? "20,0,11" : "", ["rc"] = "HIJKLMN", ["rs"] = over },
            }.ToJsonString();

        // Bob and Ann log in; Bob has a game from Ann waiting as a gameData push. Returns (Bob's dir, Ann's refId, Bob's refId).
        internal static (string bob, string ann, string bobId) AnnMovesAgainstBob(string servers)
        {
            string bobDir = Session.NewDir();
            string bobId, annId;
            using (var bob = Session.Guest("Bob", servers, bobDir)) bobId = RefId(bob);
            using (var ann = Session.Guest("Ann", servers)) annId = RefId(ann);
            Push(servers, bobDir, "gameData", Game("g1", annId, bobId));
            return (bobDir, annId, bobId);
        }

        [Fact]
        public void TokenGoesWithSaveAndAMovePushShowsTheMove()
        {
            string servers = Session.Servers();
            var (bobDir, _, bobId) = AnnMovesAgainstBob(servers);
            string token = File.ReadAllText(Path.Combine(bobDir, "fcm-token.txt")).Trim();
            Assert.Equal(token, (string)JsonNode.Parse(File.ReadAllText(Path.Combine(servers, "server-users.json")))[bobId]["pushid"]);

            using var s = new Session(servers, bobDir);
            string screen = s.Run("wait 1", "look");
            Assert.Contains("NotifCanvas/Text: Ann played their move", screen);
            Assert.Contains("PlayerRow(Clone)/Name: Ann", screen);
        }

        [Theory]
        [InlineData("nudgeData", "{\"gameId\":\"g1\",\"refId\":\"%ANN%\",\"oppName\":\"Ann\"}", "NotifCanvas/Text: Ann nudged you! Play your turn")]
        [InlineData("notifyData", "{\"name\":\"Ann\",\"fbid\":\"\",\"refid\":\"%ANN%\"}", "NotifCanvas/Text: New friend has joined|GameStartScreen/p2Name: Ann")]
        [InlineData("gameToLaunch", "g1", "GameStartScreen/p2Name: Ann")]
        public void APushDoesWhatItsHandlerSays(string key, string value, string expected)
        {
            string servers = Session.Servers();
            var (bobDir, annId, _) = AnnMovesAgainstBob(servers);
            using (var first = new Session(servers, bobDir)) first.Run("wait 2");
            Push(servers, bobDir, key, value.Replace("%ANN%", annId));
            using var s = new Session(servers, bobDir);
            string screen = s.Run("wait 1", "look");
            foreach (string seen in expected.Split('|')) Assert.Contains(seen, screen);
        }

        [Fact]
        public void ForfeitRemindersAreStoredReloadedExportedAndBotStartGoesToTheOs()
        {
            string servers = Session.Servers();
            var (bobDir, _, _) = AnnMovesAgainstBob(servers);
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            using (var s = new Session(servers, bobDir))
            {
                s.Run("wait 2");
                var reminders = s.Notifs().Where(e => e.Value.Contains("FORFEIT_REMINDER")).Select(e => long.Parse(e.Key) - now).ToList();
                // dtf 14: reminder 1 after 7 days, reminder 2 after 13.
                Assert.Equal(2, reminders.Count);
                Assert.InRange(reminders[0], 7 * 86400 - 5, 7 * 86400 + 60);
                Assert.InRange(reminders[1], 13 * 86400 - 5, 13 * 86400 + 60);
            }
            using (var s = new Session(servers, bobDir))
            {
                Assert.Equal(2, s.Notifs().Count(e => e.Value.Contains("FORFEIT_REMINDER")));
                s.Run("tap LocalNotifHandler.ExportNotifInfo");   // what the Android pause does
                string export = File.ReadAllText(Path.Combine(bobDir, "botNotifInfo.txt"));
                Assert.Contains("FORFEIT_REMINDER_2", export);
                Assert.Contains("mpbotGames", export);
                var output = new StringWriter();
                TextWriter stdout = Console.Out;
                Console.SetOut(output);
                try { s.Run("pause"); } finally { Console.SetOut(stdout); }
                Assert.Contains(s.Notifs(), e => e.Value.Contains("MP_BOT_GAME_START"));
                Assert.Contains("[android] unitynotification.UnityNotificationManager.SetNotification", output.ToString());
            }
        }

        [Fact]
        public void DueRemindersAreHandledOnResume()
        {
            // dtf 1: both reminders fall due at once.
            string servers = Session.Servers();
            string settings = Path.Combine(servers, "server-settings.json");
            File.WriteAllText(settings, File.ReadAllText(settings).Replace("\"dtf\": \"14\"", "\"dtf\": \"1\""));
            var (bobDir, _, _) = AnnMovesAgainstBob(servers);
            using var s = new Session(servers, bobDir);
            s.Run("wait 2");
            Assert.Equal(2, s.Notifs().Count(e => e.Value.Contains("FORFEIT_REMINDER")));
            s.Run("pause", "resume", "wait 1");
            Assert.DoesNotContain(s.Notifs(), e => e.Value.Contains("FORFEIT_REMINDER"));
        }
    }
}
