// Two Facebook players (Ann, Bob) sharing one servers folder: the opponent's move, chat, nudge,
// friends, invites and shares.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class SocialTests
    {
        // Ann challenges her friend Bob from the friends list; the board opens on her turn.
        static void AnnChallengesBob(Session ann)
        {
            ann.Run("tap UIController.FriendsButtonClicked", "wait 3", "click FriendRow(Clone)/Play", "wait 5");
        }

        // Plays a word from the rack across the centre, through the rack tiles' own drop code
        // and the Play confirmation; returns the word.
        static string PlayWord(Session s)
        {
            string rack = string.Concat(Regex.Matches(s.Look(), @"Rack/Tile\d/letterString: (\S)").Select(m => m.Groups[1].Value)).ToLowerInvariant();
            int jokers = rack.Count(c => c == '*');
            int Missing(string w) => w.GroupBy(c => c).Sum(g => Math.Max(0, g.Count() - rack.Count(c => c == g.Key)));
            string word = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "Data", "words.txt"))
                .Select(l => l.Split(' ')[0].ToLowerInvariant())
                .Where(w => w.Length >= 2 && w.Length <= 7 && Missing(w) <= jokers)
                .OrderBy(Missing).ThenBy(w => w.Length).First();
            for (int i = 0; i < word.Length; i++)
            {
                string letter = word[i].ToString().ToUpperInvariant();
                if (Regex.IsMatch(s.Look(), "Rack/Tile\\d/letterString: " + letter + "$", RegexOptions.Multiline)) s.Drag(letter, 112 + i);
                else { s.Drag("*", 112 + i); s.Run("tap GameController.ApplyJokerTile " + letter); }   // the blank's letter picker
            }
            s.Run("tap GameController.ShowApplyConfirmDialog", "wait 3");
            return word.ToUpperInvariant();
        }

        [Fact]
        public void OpponentsWordReachesTheOtherPlayer()
        {
            string servers = Session.Servers(), annDir = Session.NewDir(), bobDir = Session.NewDir();
            using (Session.FbPlayer("Bob", servers, bobDir)) { }
            string word, score;
            using (var ann = Session.FbPlayer("Ann", servers, annDir))
            {
                AnnChallengesBob(ann);
                word = PlayWord(ann);
                string look = ann.Look();
                Assert.Contains("You played " + word + " for ", look);
                score = Regex.Match(look, "You played \\w+ for (\\d+) points").Groups[1].Value;
            }
            using var bob = new Session(servers, bobDir, "Bob");
            string home = bob.Run("wait 8", "look");
            Assert.Contains("PlayerRow(Clone)/Name: Ann", home);
            Assert.Contains("PlayerRow(Clone)/Score: 0 vs " + score, home);
            Assert.Contains("New Challenger", bob.Run("click PlayerRow(Clone)", "wait 3", "look"));
            string board = bob.Run("tap GameStartScreen.Accept", "wait 5", "look");
            Assert.Matches("screens: .*GameController", board);
            Assert.Contains("LastWordPlayed: Ann played " + word + " for " + score + " points", board);
            Assert.Contains("opponentScore: " + score, board);
            Assert.Contains("Slot112/BoardTile(Clone)/Letter: " + word[0], board);
        }

        [Fact]
        public void ChatMessageReachesTheOtherPlayerAndIsKept()
        {
            string servers = Session.Servers(), annDir = Session.NewDir(), bobDir = Session.NewDir();
            using (Session.FbPlayer("Bob", servers, bobDir)) { }
            using (var ann = Session.FbPlayer("Ann", servers, annDir))
            {
                AnnChallengesBob(ann);
                PlayWord(ann);
                ann.Run("tap GameController.ShowChatScreen", "wait 1", "type chatInputfield Hello Bob",
                    "tap ChatScreen.SendChatMessage", "wait 2");
                System.Threading.Thread.Sleep(1100);   // messages are keyed by their time in whole seconds
                string chat = ann.Run("type chatInputfield Your turn", "tap ChatScreen.SendChatMessage", "wait 2", "look");
                Assert.Contains("chatPanelContainer/ChatBubble(Clone)/Message: Hello Bob", chat);
                Assert.Contains("chatPanelContainer/ChatBubble(Clone)/Message: Your turn", chat);
                // One push per opponent in ten minutes: the second message sends none.
                Assert.Single(Regex.Matches(ann.File("server-pushes.json"), "Ann : "));
            }
            string db = File.ReadAllText(Path.Combine(servers, "firebase-db.json"));
            Assert.Equal(2, Regex.Matches(db, "%Hello Bob%").Count);   // chats/chat_st/<each player>
            using (var ann = new Session(servers, annDir, "Ann"))
                Assert.Contains("ChatBubble(Clone)/Message: Hello Bob",
                    ann.Run("wait 5", "click PlayerRow(Clone)", "wait 5", "tap GameController.ShowChatScreen", "wait 1", "look"));
            using var bob = new Session(servers, bobDir, "Bob");
            // Bob's open games and players are not loaded yet when the message comes in: "Someone".
            Assert.Contains("NotifCanvas/Text: Someone messaged you", bob.Run("wait 1", "look"));
            string bobChat = bob.Run("wait 5", "click PlayerRow(Clone)", "wait 3", "tap GameStartScreen.Accept", "wait 5",
                "tap GameController.ShowChatScreen", "wait 1", "look");
            Assert.Contains("chatOpponentName: Ann", bobChat);
            Assert.Contains("ChatBubble(Clone)/Message: Hello Bob", bobChat);
        }

        [Fact]
        public void NudgeReachesTheOtherPlayerOncePerHalfMinute()
        {
            string servers = Session.Servers(), annDir = Session.NewDir(), bobDir = Session.NewDir();
            using (Session.FbPlayer("Bob", servers, bobDir)) { }
            using (var ann = Session.FbPlayer("Ann", servers, annDir))
            {
                AnnChallengesBob(ann);
                PlayWord(ann);
            }
            using (var ann = new Session(servers, annDir, "Ann"))
            {
                Assert.DoesNotContain("recently sent", ann.Run("wait 5", "click PlayerRow(Clone)/Nudge", "wait 1", "look"));
                Assert.Contains("NotifCanvas/Text: A nudge was recently sent, please try after some time",
                    ann.Run("wait 5", "click PlayerRow(Clone)/Nudge", "wait 1", "look"));
                Assert.Single(Regex.Matches(ann.File("server-pushes.json"), "nudgeData"));
            }
            using var bob = new Session(servers, bobDir, "Bob");
            Assert.Contains("NotifCanvas/Text: Ann nudged you! Play your turn", bob.Run("wait 2", "look"));
        }

        // What the game and the stand-ins print while these commands run.
        static string Printed(Session s, params string[] lines)
        {
            TextWriter old = Console.Out;
            var w = new StringWriter();
            Console.SetOut(w);
            try { s.Run(lines); } finally { Console.SetOut(old); }
            return w.ToString();
        }

        [Fact]
        public void FriendsListInvitesAndShare()
        {
            string servers = Session.Servers(), annDir = Session.NewDir();
            File.WriteAllText(Path.Combine(servers, "facebook-invitable.json"), "{ \"9001\": \"Cara\" }");
            using (Session.FbPlayer("Bob", servers)) { }
            using var ann = Session.FbPlayer("Ann", servers, annDir);
            string friends = ann.Run("tap UIController.FriendsButtonClicked", "wait 3", "look");
            Assert.Matches("screens: .*FbFriendList", friends);
            Assert.Contains("FriendRow(Clone)/Name: Bob", friends);
            Assert.Contains("FriendRow(Clone)/Play: Play", friends);

            string mfs = ann.Run("tap UIController.ShowMFSScreen", "wait 1", "look");
            Assert.Matches("screens: .*MFS", mfs);
            Assert.Contains("InviteRow(Clone)/Name: Cara", mfs);
            string sent = Printed(ann, "tap MFS.SendButtonClicked", "wait 1");
            Assert.Contains("AppRequest \"Word Wars\": \"I just challenged you", sent);
            Assert.Contains("to [9001]", sent);
            string after = ann.Look();
            Assert.Contains("NotifCanvas/Text: Message Sent", after);
            Assert.Contains("sendButtonText: Send More", after);
            Assert.DoesNotContain("Cara", after);   // invited today: off the list
            Assert.Contains("AppRequest \"Word Wars\": \"install\"", Printed(ann, "tap FaceBookInitializer.InviteButtonClicked", "wait 1"));

            ann.Run("tap MFS.Back", "wait 1", "tap UIController.ProfileButtonClicked", "wait 2");
            string shared = Printed(ann, "tap ProfileScreen.ShareScoreButtonClicked", "wait 1");
            Assert.Contains("ShareLink https://share.example/", shared);
            Assert.Contains("\"Let's Play\"", shared);
        }

        // Makes a live session's player the one the settings name again (the phone in hand).
        static void Back(Session s, string fbUser)
        {
            Environment.SetEnvironmentVariable("SERVERS_DIR", s.ServersDir);
            Environment.SetEnvironmentVariable("PLAYER_DATA_DIR", s.PlayerDir);
            Environment.SetEnvironmentVariable("FB_USER_ID", Session.FbId(fbUser));
            Environment.SetEnvironmentVariable("FB_USER_NAME", fbUser);
        }

        [Fact]
        public void OpponentsWordReachesAPlayerWhoResumes()
        {
            string servers = Session.Servers(), annDir = Session.NewDir(), bobDir = Session.NewDir();
            using (Session.FbPlayer("Bob", servers, bobDir)) { }
            using (var ann = Session.FbPlayer("Ann", servers, annDir))
                AnnChallengesBob(ann);
            using var bob = new Session(servers, bobDir, "Bob");
            Assert.Contains("PlayerRow(Clone)/Score: 0 vs 0", bob.Run("wait 5", "look", "pause"));
            string word, score;
            using (var ann = new Session(servers, annDir, "Ann"))
            {
                ann.Run("wait 5", "click PlayerRow(Clone)", "wait 5");
                word = PlayWord(ann);
                score = Regex.Match(ann.Look(), "You played \\w+ for (\\d+) points").Groups[1].Value;
            }
            Back(bob, "Bob");
            string home = bob.Run("resume", "wait 5", "look");
            Assert.Contains("PlayerRow(Clone)/Score: 0 vs " + score, home);
            Assert.Contains("PlayerRow(Clone)/Words/TileImage(Clone)/Letter: " + word[0], home);
        }

        [Fact]
        public void ChatMessageShowsInTheOpenChat()
        {
            string servers = Session.Servers(), annDir = Session.NewDir(), bobDir = Session.NewDir();
            using (Session.FbPlayer("Bob", servers, bobDir)) { }
            using (var ann = Session.FbPlayer("Ann", servers, annDir))
            {
                AnnChallengesBob(ann);
                PlayWord(ann);
            }
            using var bob = new Session(servers, bobDir, "Bob");
            bob.Run("wait 5", "click PlayerRow(Clone)", "wait 3", "tap GameStartScreen.Accept", "wait 5", "tap GameController.ShowChatScreen", "wait 1", "pause");
            using (var ann = new Session(servers, annDir, "Ann"))
                ann.Run("wait 5", "click PlayerRow(Clone)", "wait 5", "tap GameController.ShowChatScreen", "wait 1", "type chatInputfield Hi there", "tap ChatScreen.SendChatMessage", "wait 2");
            Back(bob, "Bob");
            string chat = bob.Run("resume", "wait 2", "look");
            Assert.Single(Regex.Matches(chat, "ChatBubble\\(Clone\\)/Message: Hi there"));
            Assert.DoesNotContain("messaged you", chat);
        }

        [Fact]
        public void ChatShowsBothPlayersMessagesInTheOrderSent()
        {
            string servers = Session.Servers(), annDir = Session.NewDir(), bobDir = Session.NewDir();
            using (Session.FbPlayer("Bob", servers, bobDir)) { }
            using (var ann = Session.FbPlayer("Ann", servers, annDir))
            {
                AnnChallengesBob(ann);
                PlayWord(ann);
            }
            string chat = "tap GameController.ShowChatScreen";
            using (var bob = new Session(servers, bobDir, "Bob"))
                bob.Run("wait 5", "click PlayerRow(Clone)", "wait 3", "tap GameStartScreen.Accept", "wait 5", chat, "wait 1",
                    "type chatInputfield Hi Ann", "tap ChatScreen.SendChatMessage", "wait 2");
            System.Threading.Thread.Sleep(1100);
            using (var ann = new Session(servers, annDir, "Ann"))
                ann.Run("wait 5", "click PlayerRow(Clone)", "wait 5", chat, "wait 1", "type chatInputfield Hi Bob", "tap ChatScreen.SendChatMessage", "wait 2");
            using (var bob = new Session(servers, bobDir, "Bob"))
            {
                string shown = bob.Run("wait 5", "click PlayerRow(Clone)", "wait 5", chat, "wait 1", "look");
                Assert.Contains("Message: Hi Bob", shown);
                Assert.True(shown.IndexOf("Message: Hi Ann") < shown.IndexOf("Message: Hi Bob"));   // oldest first
            }
        }
    }
}
