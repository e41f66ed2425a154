// The profile screen, the opponents' profiles (profile.dat) and players' pictures.
using System;
using System.IO;
using Xunit;

namespace Tests
{
    public class ProfileTests
    {
        // Bob has a finished game that he won against Ann (31 points in 3 turns), received as a push.
        static (string bobDir, string annId) BobBeatAnn(string servers)
        {
            var (bobDir, annId, bobId) = NotificationTests.AnnMovesAgainstBob(servers);
            using (var s = new Session(servers, bobDir)) s.Run("wait 2");
            NotificationTests.Push(servers, bobDir, "gameData", NotificationTests.Game("g2", annId, bobId, over: true));
            return (bobDir, annId);
        }

        [Fact]
        public void ProfileShowsResultsFromCompletedGamesAndOpponentsAreSynced()
        {
            string servers = Session.Servers();
            var (bobDir, annId) = BobBeatAnn(servers);
            using var s = new Session(servers, bobDir);
            string screen = s.Run("wait 2", "tap UIController.ProfileButtonClicked", "look");
            Assert.Contains("screens: ProfileScreen", screen);
            Assert.Contains("ProfileScreen/playerName: Bob", screen);
            Assert.Contains("ProfileScreen/winValue: 1", screen);
            Assert.Contains("ProfileScreen/winPercentage: 100<size=60>%</size>", screen);
            Assert.Contains("ProfileScreen/lossValue: 0", screen);
            Assert.Contains("ProfileScreen/drawPercentage: 0<size=60>%</size>", screen);
            Assert.Contains("ProfileScreen/avgWordScore: 11", screen);   // ceil(31 / 3)
            Assert.Contains("ProfileScreen/highestScore: 0", screen);
            Assert.Contains(annId, File.ReadAllText(Path.Combine(bobDir, "profile.dat")));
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
    }
}
