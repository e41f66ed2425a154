namespace Library
{
    /// <summary>
    /// Sends the game's funnel events (splash, login, first moves, ...) to Firebase Analytics.
    /// </summary>
    public class FirebaseEvents
    {
        public static void FireFirebaseEvent(string eventName)
        {
            Firebase.Analytics.FirebaseAnalytics.LogEvent(eventName);
        }
    }
}
