// Stand-in for the Firebase Unity SDK's app object (Firebase.FirebaseApp) and the editor helper
// Firebase.Unity.Editor.FirebaseEditorExtensions.SetEditorDatabaseUrl (a no-op here: the database
// stand-in keeps its tree under StandIns.Settings.ServersDir).
namespace Firebase
{
    public sealed class FirebaseApp
    {
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();
    }
}

namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        public static void SetEditorDatabaseUrl(this FirebaseApp app, string databaseUrl) { }
    }
}
