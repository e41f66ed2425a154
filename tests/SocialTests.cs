// Two Facebook players (Ann, Bob) sharing one servers folder: a friend who joins, the opponent's
// move, chat, nudge, friends, invites and shares.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class SocialTests
    {
        // Ann signs in with Facebook and puts the phone down; her friend Bob signs in for the first
        // time, which tells Ann that he has joined: when she comes back (`screen`: a second later),
        // a game with him opens, on her turn. Returns Ann's session.
        static Session AnnMeetsBob(string servers, string annDir, string bobDir, out string screen)
        {
            var ann = Session.FbPlayer("Ann", servers, annDir);
            // Ann is paused before Bob's session is built, because building a session overwrites
            // the process-wide environment variables that name the player's folders and Facebook
            // id. Her app keeps its state in statics in her own load context and waits for her
            // return.
            ann.Run("pause");
            // Bob's session is disposed at once: his first Facebook login is all that is needed to
            // reach Ann, and disposing it runs "pause" on his app.
            using (Session.FbPlayer("Bob", servers, bobDir)) { }
            // Back puts Ann's folders and Facebook id back into the environment, since Bob's
            // session replaced them; every session set aside and used again needs this first.
            ann.Back();
            // The screen is captured one second after resuming, so it shows the join notice and
            // the game start screen before the extra wait below moves on.
            screen = ann.Run("wait 5", "resume", "wait 1", "look");   // the push waits while paused
            // Seven more seconds of game time run before the session is handed back, so callers
            // start from the state that follows the join rather than from the notice.
            ann.Run("wait 7");
            return ann;
        }

        /// <summary>
        /// This overload drops the resume screen; it is internal because ProfileTests also builds
        /// on it.
        /// </summary>
        internal static Session AnnMeetsBob(string servers, string annDir, string bobDir) => AnnMeetsBob(servers, annDir, bobDir, out _);

        [Fact]
        public void AFriendsFirstFacebookLoginReachesAFriendWhoResumes()
        {
            // Fresh servers and player folders keep this test apart from the others; only Ann's
            // session is kept, as Bob's was already disposed inside AnnMeetsBob.
            using var ann = AnnMeetsBob(Session.Servers(), Session.NewDir(), Session.NewDir(), out string screen);
            Assert.Contains("NotifCanvas/Text: New friend has joined", screen);
            Assert.Contains("GameStartScreen/p2Name: Bob", screen);
        }

        // Plays a word from the rack across the centre, through the rack tiles' own drop code
        // and the Play confirmation; returns the word.
        internal static string PlayWord(Session s)
        {
            // Rack lines look like "Rack/Tile3/letterString: E"; their letters are joined in tile
            // order and lower-cased, and a blank shows as "*". For example, tiles A, B, * give
            // "ab*".
            string rack = string.Concat(Regex.Matches(s.Look(), @"Rack/Tile\d/letterString: (\S)").Select(m => m.Groups[1].Value)).ToLowerInvariant();
            int jokers = rack.Count(c => c == '*');
            // Missing counts, for each distinct letter of a word, the copies beyond what the rack
            // holds. With rack "ab*", the word "baa" needs two a's but the rack has one, so
            // Missing is 1, which the one blank can cover.
            int Missing(string w) => w.GroupBy(c => c).Sum(g => Math.Max(0, g.Count() - rack.Count(c => c == g.Key)));
            // Only the first space-separated field of each words.txt line is taken as the word.
            // Words of 2 to 7 letters that the blanks can complete are ordered by fewest blanks
            // needed, then by shortest, so plain tiles are used when they suffice; First throws if
            // no word fits the rack.
            string word = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "Data", "words.txt"))
                .Select(l => l.Split(' ')[0].ToLowerInvariant())
                .Where(w => w.Length >= 2 && w.Length <= 7 && Missing(w) <= jokers)
                .OrderBy(Missing).ThenBy(w => w.Length).First();
            // Letter i goes to slot 112 + i, so the word runs over consecutive slots from 112.
            // OpponentsWordReachesTheOtherPlayer checks that Slot112 holds the first letter.
            for (int i = 0; i < word.Length; i++)
            {
                // Letters are upper-cased because the rack lines show them that way.
                string letter = word[i].ToString().ToUpperInvariant();
                // The look is read again for each letter because every drag removes a tile from
                // the rack. The "$" with Multiline makes the letter the whole value at the end of
                // a line. When no plain tile shows the letter, the blank is dragged and the letter
                // is chosen with ApplyJokerTile.
                if (Regex.IsMatch(s.Look(), "Rack/Tile\\d/letterString: " + letter + "$", RegexOptions.Multiline)) s.Drag(letter, 112 + i);
                else { s.Drag("*", 112 + i); s.Run("tap GameController.ApplyJokerTile " + letter); }   // the blank's letter picker
            }
            // Confirming the play sends the move; the three-second wait lets the game show the
            // "You played … for … points" line that callers read.
            s.Run("tap GameController.ShowApplyConfirmDialog", "wait 3");
            // The word is returned in upper case so it matches the game's own text in "You played"
            // and "LastWordPlayed".
            return word.ToUpperInvariant();
        }

        [Fact]
        public void OpponentsWordReachesTheOtherPlayer()
        {
            string servers = Session.Servers(), annDir = Session.NewDir(), bobDir = Session.NewDir();
            string word, score;
            using (var ann = AnnMeetsBob(servers, annDir, bobDir))
            {
                // AnnMeetsBob leaves Ann on her own turn in the new game, so she can play at once.
                word = PlayWord(ann);
                string look = ann.Look();
                Assert.Contains("You played " + word + " for ", look);
                // The points are taken from Ann's own screen so they can be compared with what
                // Bob's side shows.
                score = Regex.Match(look, "You played \\w+ for (\\d+) points").Groups[1].Value;
            }
            // Bob's session is built only after Ann's is disposed. The name "Bob" gives the same
            // Facebook id as his first login, so the same player returns.
            using var bob = new Session(servers, bobDir, "Bob");
            string home = bob.Run("wait 8", "look");
            Assert.Contains("PlayerRow(Clone)/Name: Ann", home);
            // The row lists Bob's score first: "0 vs 25" would mean Bob has 0 and Ann 25.
            Assert.Contains("PlayerRow(Clone)/Score: 0 vs " + score, home);
            Assert.Contains("New Challenger", bob.Run("click PlayerRow(Clone)", "wait 3", "look"));
            string board = bob.Run("tap GameStartScreen.Accept", "wait 5", "look");
            Assert.Matches("screens: .*GameController", board);
            Assert.Contains("LastWordPlayed: Ann played " + word + " for " + score + " points", board);
            Assert.Contains("opponentScore: " + score, board);
            // Slot112 is the first slot PlayWord fills, so it holds the word's first letter.
            Assert.Contains("Slot112/BoardTile(Clone)/Letter: " + word[0], board);
        }

        [Fact]
        public void ChatMessageReachesTheOtherPlayerAndIsKept()
        {
            string servers = Session.Servers(), annDir = Session.NewDir(), bobDir = Session.NewDir();
            using (var ann = AnnMeetsBob(servers, annDir, bobDir))
            {
                PlayWord(ann);
                // Ann's move comes first, so the chat belongs to a game Bob already has.
                ann.Run("tap GameController.ShowChatScreen", "wait 1", "type chatInputfield Hello Bob",
                    "tap ChatScreen.SendChatMessage", "wait 2");
                // The second message is sent in the same session, well within the ten-minute
                // window the comment below relies on.
                string chat = ann.Run("type chatInputfield Your turn", "tap ChatScreen.SendChatMessage", "wait 2", "look");
                Assert.Contains("chatPanelContainer/ChatBubble(Clone)/Message: Hello Bob", chat);
                Assert.Contains("chatPanelContainer/ChatBubble(Clone)/Message: Your turn", chat);
                // One push per opponent in ten minutes: the second message sends none.
                Assert.Single(Regex.Matches(ann.File("server-pushes.json"), "Ann : "));
            }
            // The database file is read straight from the shared servers folder, after Ann's
            // session has paused.
            string db = File.ReadAllText(Path.Combine(servers, "firebase-db.json"));
            Assert.Equal(2, Regex.Matches(db, "%Hello Bob%").Count);   // chats/chat_st/<each player>
            // Ann's new session shows the message again after a restart, which is what "is kept"
            // in the test name refers to.
            using (var ann = new Session(servers, annDir, "Ann"))
                Assert.Contains("ChatBubble(Clone)/Message: Hello Bob",
                    ann.Run("wait 5", "click PlayerRow(Clone)", "wait 5", "tap GameController.ShowChatScreen", "wait 1", "look"));
            using var bob = new Session(servers, bobDir, "Bob");
            // The message's notice comes first; the push of Ann's move follows within a second.
            Assert.Contains("NotifCanvas/Text: Ann messaged you", bob.Run("wait 0.5", "look"));
            // Bob accepts the challenge before opening the chat, because the game reaches him as a
            // new challenge.
            string bobChat = bob.Run("wait 5", "click PlayerRow(Clone)", "wait 3", "tap GameStartScreen.Accept", "wait 5",
                "tap GameController.ShowChatScreen", "wait 1", "look");
            Assert.Contains("chatOpponentName: Ann", bobChat);
            Assert.Contains("ChatBubble(Clone)/Message: Hello Bob", bobChat);
            Assert.Contains("ChatBubble(Clone)/Message: Your turn", bobChat);   // both came in one loop
        }

        [Fact]
        public void NudgeReachesTheOtherPlayerOncePerHalfMinute()
        {
            string servers = Session.Servers(), annDir = Session.NewDir(), bobDir = Session.NewDir();
            using (var ann = AnnMeetsBob(servers, annDir, bobDir))
            {
                PlayWord(ann);
            }
            using (var ann = new Session(servers, annDir, "Ann"))
            {
                // The first nudge after Ann's move is accepted and shows no refusal.
                Assert.DoesNotContain("recently sent", ann.Run("wait 5", "click PlayerRow(Clone)/Nudge", "wait 1", "look"));
                // Six seconds later a second nudge is refused, which falls inside the half-minute
                // limit the test name states.
                Assert.Contains("NotifCanvas/Text: A nudge was recently sent, please try after some time",
                    ann.Run("wait 5", "click PlayerRow(Clone)/Nudge", "wait 1", "look"));
                // Only one nudge push is stored: the refused nudge sends nothing.
                Assert.Single(Regex.Matches(ann.File("server-pushes.json"), "nudgeData"));
            }
            using var bob = new Session(servers, bobDir, "Bob");
            Assert.Contains("NotifCanvas/Text: Ann nudged you! Play your turn", bob.Run("wait 2", "look"));
        }

        // The row goes back to "their move" in the same session: its Nudge still sends one nudge.
        [Fact]
        public void NudgeAfterTheSecondMoveSendsOneNudge()
        {
            string servers = Session.Servers(), bobDir = Session.NewDir();
            // Ann's session stays open through Bob's turn, the same session the test's opening
            // comment describes.
            using var ann = AnnMeetsBob(servers, Session.NewDir(), bobDir);
            PlayWord(ann);
            using (var bob = new Session(servers, bobDir, "Bob"))
            {
                bob.Run("wait 8", "click PlayerRow(Clone)", "wait 3", "tap GameStartScreen.Accept", "wait 5");
                PlayWord(bob);
            }
            // Bob's session replaced the environment variables, so Ann's are restored before her
            // app runs again.
            ann.Back();
            // Five seconds of game time let Bob's move reach Ann, so her turn comes back.
            ann.Run("wait 5");
            PlayWord(ann);
            // After Ann's second word the row is back to their move, and its Nudge is pressed
            // once.
            string home = ann.Run("tap GameController.BackButtonClicked", "wait 3", "click PlayerRow(Clone)/Nudge", "wait 1", "look");
            Assert.DoesNotContain("recently sent", home);
            // A second nudgeData push here would mean one tap sent the nudge twice.
            Assert.Single(Regex.Matches(ann.File("server-pushes.json"), "nudgeData"));
        }

        [Fact]
        public void FriendsListInvitesAndShare()
        {
            string servers = Session.Servers(), annDir = Session.NewDir();
            // The servers folder's facebook-invitable.json lists friends who can be invited, by id
            // and name; here that is Cara as 9001.
            File.WriteAllText(Path.Combine(servers, "facebook-invitable.json"), "{ \"9001\": \"Cara\" }");
            // Bob signs in first, so he already plays and appears as a friend with Play rather
            // than as someone to invite.
            using (Session.FbPlayer("Bob", servers)) { }
            using var ann = Session.FbPlayer("Ann", servers, annDir);
            string friends = ann.Run("tap UIController.FriendsButtonClicked", "wait 3", "look");
            Assert.Matches("screens: .*FbFriendList", friends);
            Assert.Contains("FriendRow(Clone)/Name: Bob", friends);
            Assert.Contains("FriendRow(Clone)/Play: Play", friends);

            string mfs = ann.Run("tap UIController.ShowMFSScreen", "wait 1", "look");
            Assert.Matches("screens: .*MFS", mfs);
            Assert.Contains("InviteRow(Clone)/Name: Cara", mfs);
            // Printed captures console output, where the request the send makes is written.
            string sent = ann.Printed("tap MFS.SendButtonClicked", "wait 1");
            Assert.Contains("AppRequest \"Word Wars\": \"I just challenged you", sent);
            // The request goes to the checked invite row, Cara's id 9001.
            Assert.Contains("to [9001]", sent);
            string after = ann.Look();
            Assert.Contains("NotifCanvas/Text: Message Sent", after);
            Assert.Contains("sendButtonText: Send More", after);
            Assert.DoesNotContain("Cara", after);   // invited today: off the list
            // The invite button sends a separate "install" app request.
            Assert.Contains("AppRequest \"Word Wars\": \"install\"", ann.Printed("tap FaceBookInitializer.InviteButtonClicked", "wait 1"));

            ann.Run("tap MFS.Back", "wait 1", "tap UIController.ProfileButtonClicked", "wait 2");
            // The share from the profile screen is also checked through what it prints.
            string shared = ann.Printed("tap ProfileScreen.ShareScoreButtonClicked", "wait 1");
            Assert.Contains("ShareLink https://share.example/", shared);
            Assert.Contains("\"Let's Play\"", shared);
        }

        // A refresh of the friends (an operator's push) keeps each friend once.
        [Fact]
        public void AFriendsRefreshKeepsEachFriendOnce()
        {
            string servers = Session.Servers();
            using (Session.FbPlayer("Bob", servers)) { }
            using var ann = Session.FbPlayer("Ann", servers);
            // NotificationTests.Push stores an operator push for Ann's refId that asks for a
            // friends refresh.
            NotificationTests.Push(servers, NotificationTests.RefId(ann), "forcePsFriendRefresh", "1");
            ann.Run("wait 3");
            // Get reads the static Friends.psFriends through reflection in Ann's load context. Bob
            // was already in the list before the refresh, so one entry means he was not added
            // again.
            Assert.Single((System.Collections.IList)ann.Get("Friends", "psFriends"));
        }

        // Fifty invitable friends who arrive after the invite screen was shown empty fill it and
        // turn Send on.
        [Fact]
        public void InvitableFriendsWhoArriveLaterTurnSendOn()
        {
            string servers = Session.Servers();
            using var ann = Session.FbPlayer("Ann", servers);
            // No invitable file exists yet, so the invite screen opens empty with Send disabled.
            Assert.Contains("MFS/SendButton [disabled]", ann.Run("tap UIController.FriendsButtonClicked", "wait 3", "tap UIController.ShowMFSScreen", "wait 1", "look"));
            // Fifty-one invitable friends are written, with ids 9001 to 9051, one more than the
            // screen shows.
            File.WriteAllText(Path.Combine(servers, "facebook-invitable.json"), "{" + string.Join(",", Enumerable.Range(9001, 51).Select(i => $"\"{i}\": \"F{i}\"")) + "}");
            NotificationTests.Push(servers, NotificationTests.RefId(ann), "forcePsFriendRefresh", "1");
            // The screen is left and opened again after the refresh so it is rebuilt from the new
            // list.
            string mfs = ann.Run("wait 3", "tap MFS.Back", "wait 1", "tap UIController.ShowMFSScreen", "wait 1", "look");
            // The check needs exactly 50 rows from the 51 available friends.
            Assert.Equal(50, Regex.Matches(mfs, @"InviteRow\(Clone\)/Name: ").Count);
            Assert.DoesNotContain("SendButton [disabled]", mfs);
        }

        // Friends invited today stay off the invite screen after a restart, and the later sync of
        // the invitable friends adds none of them twice.
        [Fact]
        public void InvitedFriendsStayOffTheInviteScreenAfterARestart()
        {
            string servers = Session.Servers(), annDir = Session.NewDir();
            File.WriteAllText(Path.Combine(servers, "facebook-invitable.json"), "{ \"9001\": \"Cara\", \"9002\": \"Dora\", \"9003\": \"Eve\" }");
            using (var ann = Session.FbPlayer("Ann", servers, annDir))
                ann.Run("tap UIController.FriendsButtonClicked", "wait 3", "tap UIController.ShowMFSScreen", "wait 1",
                    "click InviteRow(Clone)#1/CheckBox", "tap MFS.SendButtonClicked", "wait 1");   // Dora and Eve
            // RunLater starts the game in its own process with the clock ten minutes on, so this
            // is a real restart reading Ann's saved files.
            string later = Session.RunLater(servers, annDir, "+10m", "wait 5", "tap UIController.FriendsButtonClicked", "wait 3",
                "tap UIController.ShowMFSScreen", "wait 1", "look");
            // The output shows the invitable-friends request, so the later sync did run before the
            // screen was read.
            Assert.Contains("/me/invitable_friends", later);
            // Only the friend who was not invited is listed, once, even after that sync.
            Assert.Single(Regex.Matches(later, @"InviteRow\(Clone\)/Name: "));
            Assert.Contains("InviteRow(Clone)/Name: Cara", later);
        }

        // A friend's name with a semicolon is saved whole and read back at the next start.
        [Fact]
        public void AFriendsNameWithASemicolonIsReadBackAfterARestart()
        {
            string servers = Session.Servers(), annDir = Session.NewDir();
            // The semicolon in the name is the character the test checks survives being saved and
            // read back.
            File.WriteAllText(Path.Combine(servers, "facebook-invitable.json"), "{ \"9001\": \"Cara;Lee\" }");
            using (Session.FbPlayer("Ann", servers, annDir)) { }
            // A second session on the same folder is the restart; the name "Ann" keeps her
            // Facebook id.
            using var ann = new Session(servers, annDir, "Ann");
            string mfs = ann.Run("wait 5", "tap UIController.FriendsButtonClicked", "wait 3", "tap UIController.ShowMFSScreen", "wait 1", "look");
            Assert.Contains("InviteRow(Clone)/Name: Cara;Lee", mfs);
        }

        [Fact]
        public void OpponentsWordReachesAPlayerWhoResumes()
        {
            string servers = Session.Servers(), annDir = Session.NewDir(), bobDir = Session.NewDir();
            using (AnnMeetsBob(servers, annDir, bobDir)) { }
            using var bob = new Session(servers, bobDir, "Bob");
            // Bob reads his home list and pauses within one Run, so his app is paused while Ann
            // moves.
            Assert.Contains("PlayerRow(Clone)/Score: 0 vs 0", bob.Run("wait 5", "look", "pause"));
            string word, score;
            // Ann's session is built while Bob's is set aside and resets the environment to her
            // folders.
            using (var ann = new Session(servers, annDir, "Ann"))
            {
                ann.Run("wait 5", "click PlayerRow(Clone)", "wait 5");
                word = PlayWord(ann);
                score = Regex.Match(ann.Look(), "You played \\w+ for (\\d+) points").Groups[1].Value;
            }
            // Bob's folders are restored before his paused app runs again.
            bob.Back();
            string home = bob.Run("resume", "wait 5", "look");
            Assert.Contains("PlayerRow(Clone)/Score: 0 vs " + score, home);
            // The row's word tiles show the first letter of Ann's word once Bob resumes, without
            // restarting.
            Assert.Contains("PlayerRow(Clone)/Words/TileImage(Clone)/Letter: " + word[0], home);
        }

        [Fact]
        public void ChatMessageShowsInTheOpenChat()
        {
            string servers = Session.Servers(), annDir = Session.NewDir(), bobDir = Session.NewDir();
            using (var ann = AnnMeetsBob(servers, annDir, bobDir))
            {
                PlayWord(ann);
            }
            using var bob = new Session(servers, bobDir, "Bob");
            // Bob is left on the open chat screen and paused, so Ann's message arrives while the
            // chat is showing.
            bob.Run("wait 5", "click PlayerRow(Clone)", "wait 3", "tap GameStartScreen.Accept", "wait 5", "tap GameController.ShowChatScreen", "wait 1", "pause");
            using (var ann = new Session(servers, annDir, "Ann"))
                ann.Run("wait 5", "click PlayerRow(Clone)", "wait 5", "tap GameController.ShowChatScreen", "wait 1", "type chatInputfield Hi there, 100% ready", "tap ChatScreen.SendChatMessage", "wait 2");
            bob.Back();
            string chat = bob.Run("resume", "wait 2", "look");
            // The bubble must appear exactly once.
            Assert.Single(Regex.Matches(chat, "ChatBubble\\(Clone\\)/Message: Hi there, 100% ready"));
            // While the chat is open, no "messaged you" notice should appear.
            Assert.DoesNotContain("messaged you", chat);
        }

        [Fact]
        public void ChatShowsBothPlayersMessagesInTheOrderSent()
        {
            string servers = Session.Servers(), annDir = Session.NewDir(), bobDir = Session.NewDir();
            using (var ann = AnnMeetsBob(servers, annDir, bobDir))
            {
                PlayWord(ann);
            }
            // The same command string opens the chat for both players below.
            string chat = "tap GameController.ShowChatScreen";
            using (var bob = new Session(servers, bobDir, "Bob"))
                bob.Run("wait 5", "click PlayerRow(Clone)", "wait 3", "tap GameStartScreen.Accept", "wait 5", chat, "wait 1",
                    "type chatInputfield Hi Ann", "tap ChatScreen.SendChatMessage", "wait 2");
            // A real-time pause of over a second separates Bob's message from Ann's, so the order
            // the test checks does not rest on two sends landing in the same second.
            System.Threading.Thread.Sleep(1100);
            using (var ann = new Session(servers, annDir, "Ann"))
                ann.Run("wait 5", "click PlayerRow(Clone)", "wait 5", chat, "wait 1", "type chatInputfield Hi Bob", "tap ChatScreen.SendChatMessage", "wait 2");
            // A new session for Bob loads both messages afresh before the order is checked.
            using (var bob = new Session(servers, bobDir, "Bob"))
            {
                string shown = bob.Run("wait 5", "click PlayerRow(Clone)", "wait 5", chat, "wait 1", "look");
                Assert.Contains("Message: Hi Bob", shown);
                Assert.True(shown.IndexOf("Message: Hi Ann") < shown.IndexOf("Message: Hi Bob"));   // oldest first
            }
        }
    }
}
