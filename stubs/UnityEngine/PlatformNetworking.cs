// Stand-in for Unity's web access: UnityEngine.Networking (UnityWebRequest with the legacy Send(),
// upload and download handlers) and UnityEngine.WWW. Requests complete at once, in-process:
// picture addresses answer a blank image, the connectivity probe (google.com) answers "ok",
// every other address goes to the game-server stand-in (GameServer.RestServer.Handle), whose null
// answer is a network error.
using System.Text;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        readonly string url;
        readonly string method;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        }

        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isNetworkError { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }

        /// <summary>
        /// Headers are dropped here, while Unity sends them with the request.
        /// </summary>
        public void SetRequestHeader(string name, string value) { }

        /// <summary>
        /// Completes before returning, with progress 1 and done already set; in Unity the operation
        /// finishes later.
        /// </summary>
        public AsyncOperation Send()
        {
            string body = uploadHandler != null ? Encoding.UTF8.GetString(uploadHandler.data) : "";
            byte[] reply = WebRoute.Fetch(method, url, body, out _);
            if (reply == null)
            {
                isNetworkError = true;
                error = WebRoute.NoConnection;
            }
            else
            {
                responseCode = 200;
                downloadHandler.data = reply;
            }
            return new AsyncOperation { progress = 1f, isDone = true };
        }

        public void Dispose() { }
    }

    public class UploadHandler
    {
        public byte[] data { get; protected set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    // Where a request goes (see the file comment).
    internal static class WebRoute
    {
        internal const string NoConnection = "Cannot connect to destination host";

        internal static byte[] Fetch(string method, string url, string body, out bool image)
        {
            image = url.Contains("graph.facebook.com") || url.Contains("picture");
            if (image) return ImageConversion.BlankImage();
            if (url.Contains("google.com")) return Encoding.UTF8.GetBytes("ok");
            string text = GameServer.RestServer.Handle(method, url, body);
            return text == null ? null : Encoding.UTF8.GetBytes(text);
        }
    }
}

namespace UnityEngine
{
    public class WWW : YieldInstruction
    {
        readonly bool image;
        readonly byte[] bytes;

        public WWW(string url)
        {
            bytes = Networking.WebRoute.Fetch("GET", url, "", out image);
            if (bytes == null) error = Networking.WebRoute.NoConnection;
        }

        public string error { get; }

        public Texture2D texture
        {
            get
            {
                if (!image || bytes == null) return null;
                Texture2D tex = new Texture2D(128, 128, TextureFormat.RGB565, false);
                tex.LoadImage(bytes);
                return tex;
            }
        }

        public void LoadImageIntoTexture(Texture2D texture)
        {
            if (image && bytes != null) texture.LoadImage(bytes);
        }

        public void Dispose() { }

        public static string EscapeURL(string s)
        {
            return System.Net.WebUtility.UrlEncode(s);
        }
    }
}
