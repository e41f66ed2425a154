// Stand-in for Firebase Authentication (Firebase.Auth): the game only stores the default instance
// and builds a UserProfile; no sign-in call is made.
namespace Firebase.Auth
{
    public sealed class FirebaseAuth
    {
        public static FirebaseAuth DefaultInstance { get; } = new FirebaseAuth();
    }

    public sealed class FirebaseUser { }

    public sealed class UserProfile
    {
        public string DisplayName { get; set; }
    }
}
