using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstLaunchGoesFromSplashToLogin()
        {
            using var s = new Session();
            string screen = s.Run("wait 5", "look");
            Assert.Contains("screens: FbLogin", screen);
        }
    }
}
