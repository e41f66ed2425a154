// Stand-in for Firebase Analytics (Firebase.Analytics): logs the events it is asked to send.
namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public static string EventLogin => "login";

        public static void LogEvent(string name)
        {
            UnityEngine.Debug.Log("[Firebase Analytics] LogEvent " + name);
        }
    }
}
