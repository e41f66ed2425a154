// Stand-in for Facebook's Unity SDK (Facebook.Unity): a sign-in stand-in. Login succeeds as the
// user named by StandIns.Settings.FbUserId / FbUserName (cancelled when unset); the session is kept
// in PlayerDataDir/facebook-session.json (restored by Init, as the SDK restores its token) and the
// user is recorded in ServersDir/facebook-users.json, so "/me/friends" lists the other users who
// have logged in; "/me/invitable_friends" lists those of ServersDir/facebook-invitable.json. App requests, shares and invites answer as sent. Everything asked is logged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine;

namespace Facebook
{
    // Placeholder: src imports the namespace Facebook but uses nothing from it.
    public static class FacebookSdkStandIn { }
}

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET }
    public enum ShareDialogMode { NATIVE }

    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface IGraphResult : IResult { }
    public interface ILoginResult : IResult { }
    public interface IAppRequestResult : IResult { }
    public interface IShareResult : IResult { }
    public interface IAppInviteResult : IResult { }

    internal sealed class FbResult : IGraphResult, ILoginResult, IAppRequestResult, IShareResult, IAppInviteResult
    {
        public string Error { get; set; }
        public string RawResult { get; set; }
        public bool Cancelled { get; set; }
    }

    public sealed class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string UserId { get; }
        public string TokenString { get; }
        internal string UserName { get; }

        internal AccessToken(string userId, string userName)
        {
            UserId = userId;
            UserName = userName;
            TokenString = "fbtoken-" + userId;
        }
    }

    public static class FB
    {
        static readonly JsonSerializerOptions json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        static string SessionFile => Path.Combine(StandIns.Settings.PlayerDataDir, "facebook-session.json");
        static string UsersFile => Path.Combine(StandIns.Settings.ServersDir, "facebook-users.json");
        static string InvitableFile => Path.Combine(StandIns.Settings.ServersDir, "facebook-invitable.json");

        static void Log(string text) => Debug.Log("[Facebook] " + text);

        // Initialized at once; the callback comes after the first frame (after every Start), as
        // the SDK's asynchronous init does.
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            Log("Init");
            IsInitialized = true;
            if (File.Exists(SessionFile))
            {
                var session = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(SessionFile));
                AccessToken.CurrentAccessToken = new AccessToken(session["id"], session["name"]);
            }
            int frames = 0;
            Action callback = null;
            callback = () =>
            {
                if (++frames < 2)
                    return;
                EngineHost.FrameStarted -= callback;
                onInitComplete?.Invoke();
            };
            EngineHost.FrameStarted += callback;
        }

        public static void ActivateApp() => Log("ActivateApp");

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            string id = StandIns.Settings.FbUserId;
            // Permissions are only logged, and every login succeeds without the dialog or
            // permission prompt the SDK shows.
            Log("LogInWithReadPermissions " + string.Join(",", permissions ?? new string[0]) + (string.IsNullOrEmpty(id) ? ": cancelled" : ": as " + id));
            if (string.IsNullOrEmpty(id))
            {
                NextFrame(() => callback?.Invoke(new FbResult { Cancelled = true, RawResult = "{\"cancelled\":true}" }));
                return;
            }
            string name = StandIns.Settings.FbUserName ?? id;
            AccessToken.CurrentAccessToken = new AccessToken(id, name);
            File.WriteAllText(SessionFile, JsonSerializer.Serialize(new Dictionary<string, string> { { "id", id }, { "name", name } }, json));
            Dictionary<string, string> users = Users();
            users[id] = name;
            File.WriteAllText(UsersFile, JsonSerializer.Serialize(users, json));
            string raw = JsonSerializer.Serialize(new Dictionary<string, string> { { "user_id", id }, { "access_token", AccessToken.CurrentAccessToken.TokenString } }, json);
            NextFrame(() => callback?.Invoke(new FbResult { RawResult = raw }));
        }

        // The login dialog answers on a later frame, after the code that follows the login call has run.
        static void NextFrame(Action answer)
        {
            Action once = null;
            once = () => { EngineHost.FrameStarted -= once; answer(); };
            EngineHost.FrameStarted += once;
        }

        static Dictionary<string, string> Users(string file = null) => File.Exists(file ??= UsersFile)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
            : new Dictionary<string, string>();

        public static void LogOut()
        {
            Log("LogOut");
            AccessToken.CurrentAccessToken = null;
            File.Delete(SessionFile);
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Log("API " + method + " " + query);
            AccessToken me = AccessToken.CurrentAccessToken;
            string path = query.TrimStart('/');
            object answer;
            if (me == null)
            {
                callback?.Invoke(new FbResult { Error = "Not logged in" });
                return;
            }
            // Each listed permission reads as granted, whatever the login asked for.
            if (path.StartsWith("me/permissions"))
                answer = new { data = new[] { "public_profile", "email", "user_friends" }.Select(p => new { permission = p, status = "granted" }) };
            else if (path.StartsWith("me/friends"))
                answer = new
                {
                    data = Users().Where(u => u.Key != me.UserId).Select(u => new { name = u.Value, id = u.Key }),
                    paging = new { cursors = new { after = "" } }
                };
            else if (path.StartsWith("me/invitable_friends"))   // friends not in the game: ServersDir/facebook-invitable.json, id -> first name
                answer = new { data = Users(InvitableFile).Select(u => new { first_name = u.Value, id = u.Key, picture = new { data = new { url = "https://graph.facebook.com/" + u.Key + "/picture" } } }) };
            else   // "/me?fields=...", the only other query the game makes
                answer = new { id = me.UserId, name = me.UserName, email = "", gender = "" };
            // The callback runs before API returns, while the SDK answers a Graph request later,
            // once the network reply arrives.
            callback?.Invoke(new FbResult { RawResult = JsonSerializer.Serialize(answer, json) });
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            string[] recipients = (to ?? new string[0]).ToArray();
            Log("AppRequest \"" + title + "\": \"" + message + "\" to [" + string.Join(",", recipients) + "]");
            // No request dialog is shown, and the request id is the current time in milliseconds,
            // not an id issued by Facebook.
            string raw = JsonSerializer.Serialize(new { request = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString(), to = recipients }, json);
            callback?.Invoke(new FbResult { RawResult = raw });
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            Log("ShareLink " + contentURL + " \"" + contentTitle + "\": \"" + contentDescription + "\" " + photoURL);
            // The post id is built from the user id and the current time rather than returned by
            // Facebook.
            string raw = JsonSerializer.Serialize(new { postId = (AccessToken.CurrentAccessToken?.UserId ?? "0") + "_" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }, json);
            callback?.Invoke(new FbResult { RawResult = raw });
        }

        public static class Mobile
        {
            public static ShareDialogMode ShareDialogMode { get; set; }

            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                Log("AppInvite " + appLinkUrl + " " + previewImageUrl);
                // Reports a completed invite at once, without opening the invite dialog the SDK
                // shows.
                callback?.Invoke(new FbResult { RawResult = "{\"didComplete\":true}" });
            }
        }
    }
}
