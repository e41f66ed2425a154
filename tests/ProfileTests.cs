// The profile screen, the opponents' profiles (profile.dat) and players' pictures.
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class ProfileTests
    {
        // Bob has won a game against Ann: she challenged him and passed, he accepted and played a
        // word, and she resigned. Returns Bob's folder, Ann's refId and Bob's score. The win counts
        // once Bob has seen the result (click PlayerRow(Clone)).
        static (string bobDir, string annId, string score) BobBeatAnn(string servers)
        {
            string bobDir = Session.NewDir(), annDir = Session.NewDir();
            using (Session.Guest("Bob", servers, bobDir)) { }
            string annId = NotificationTests.AnnPassesAgainstBob(servers, annDir);
            string score;
            using (var bob = new Session(servers, bobDir))
            {
                bob.Run("wait 5", "click PlayerRow(Clone)", "wait 3", "tap GameStartScreen.Accept", "wait 5");
                SocialTests.PlayWord(bob);
                score = Regex.Match(bob.Look(), "You played \\w+ for (\\d+) points").Groups[1].Value;
            }
            using (var ann = new Session(servers, annDir))
                ann.Run("wait 5", "click PlayerRow(Clone)", "wait 5", "tap GameController.MoreButtonClicked",
                    "tap GameController.ResignButtonClicked", "tap GameController.ConfirmDialog", "wait 2");
            return (bobDir, annId, score);
        }

        [Fact]
        public void ProfileShowsResultsFromCompletedGamesAndOpponentsAreSynced()
        {
            string servers = Session.Servers();
            var (bobDir, annId, score) = BobBeatAnn(servers);
            using var s = new Session(servers, bobDir);
            string screen = s.Run("wait 2", "click PlayerRow(Clone)", "wait 3", "tap UIController.ProfileButtonClicked", "look");
            Assert.Contains("screens: ProfileScreen", screen);
            Assert.Contains("ProfileScreen/playerName: Bob", screen);
            Assert.Contains("ProfileScreen/winValue: 1", screen);
            Assert.Contains("ProfileScreen/winPercentage: 100<size=60>%</size>", screen);
            Assert.Contains("ProfileScreen/lossValue: 0", screen);
            Assert.Contains("ProfileScreen/drawPercentage: 0<size=60>%</size>", screen);
            Assert.Contains("ProfileScreen/avgWordScore: " + score, screen);   // one word
            Assert.Contains(annId, File.ReadAllText(Path.Combine(bobDir, "profile.dat")));
        }

        // A launch long after the last forfeits Ann's game with Bob (his turn) and her game with the
        // Trainer (her turn); the profile counts both, though the launch sends two saves together.
        [Fact]
        public void ALaunchThatForfeitsGamesCountsTheirWinAndLoss()
        {
            string servers = Session.Servers(), annDir = Session.NewDir();
            using (var ann = SocialTests.AnnMeetsBob(servers, annDir, Session.NewDir()))
            {
                SocialTests.PlayWord(ann);
                ann.Run("tap GameController.BackButtonClicked", "wait 3", "tap MpGameList.SoloPlayClick", "wait 3");
            }
            string profile = Session.RunLater(servers, annDir, "+15d", "wait 8", "tap UIController.ProfileButtonClicked", "wait 1", "look");
            Assert.Contains("ProfileScreen/winValue: 1", profile);
            Assert.Contains("ProfileScreen/lossValue: 1", profile);
        }

        [Fact]
        public void AFriendsPictureIsFetchedCachedAndShown()
        {
            string servers = Session.Servers();
            // Facebook ids are numbers; an id with letters would be taken for a bot's sprite name.
            using (var cat = new Session(servers, Session.NewDir(), "Cat"))
            {
                Environment.SetEnvironmentVariable("FB_USER_ID", "1001");
                cat.Run("wait 5", "tap FbLogin.FbConnect", "wait 5");
            }
            string danDir = Session.NewDir();
            using var s = new Session(servers, danDir, "Dan");
            Environment.SetEnvironmentVariable("FB_USER_ID", "1002");
            string screen = s.Run("wait 5", "tap FbLogin.FbConnect", "wait 5", "look");
            Assert.Contains("BestMatchPanel(Clone)/Name: Cat", screen);
            Assert.DoesNotContain("BestMatchPanel(Clone)/Picture/Frame/Initial: C", screen);
            Assert.Contains("1001", File.ReadAllText(Path.Combine(danDir, "dummyPic.dat")));
        }

        // A picture saved twice is stored once.
        [Fact]
        public void APictureSavedTwiceIsKeptOnce()
        {
            using var s = Session.Guest("Ann");
            s.Run("tap FacebookPictures.SaveFbImages 1001", "wait 1", "tap FacebookPictures.SaveFbImages 1001", "wait 1");
            Assert.Single(Regex.Matches(File.ReadAllText(Path.Combine(s.PlayerDir, "FbPictures.dat"), System.Text.Encoding.Latin1), "1001"));
        }
    }
}
