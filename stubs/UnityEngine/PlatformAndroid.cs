// Stand-in for Unity's AndroidJavaObject / AndroidJavaClass (calls into the phone's Java side).
// The phone answers what the game asks of it: the activity (UnityPlayer.currentActivity), its
// package name and package info (versionCode 1), the device's android_id (Settings$Secure.getString:
// a stable id per player, from StandIns.Settings.PlayerDataDir) and the country
// (unitynotification.Util.GetCountry: the machine's region, or "us" when it sets none). Calls into
// the plugins (e.g. the local-notification plugin) are logged as "[android] <class>.<method>".
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        readonly string className;

        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        public void Call(string methodName, params object[] args) { }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            switch (methodName)
            {
                case "getContentResolver": return (ReturnType)(object)new AndroidJavaObject("android.content.ContentResolver");
                case "getPackageManager": return (ReturnType)(object)new AndroidJavaObject("android.content.pm.PackageManager");
                case "getPackageName": return (ReturnType)(object)Application.identifier;
                case "getPackageInfo": return (ReturnType)(object)new AndroidJavaObject("android.content.pm.PackageInfo");
                default: return default;
            }
        }

        public FieldType Get<FieldType>(string fieldName) =>
            className == "android.content.pm.PackageInfo" && fieldName == "versionCode" ? (FieldType)(object)1 : default;

        public FieldType GetStatic<FieldType>(string fieldName) =>
            fieldName == "currentActivity" ? (FieldType)(object)new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity") : default;

        public void CallStatic(string methodName, params object[] args)
        {
            Debug.Log("[android] " + className + "." + methodName);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            if (className == "android.provider.Settings$Secure" && methodName == "getString" && (string)args[1] == "android_id")
                return (ReturnType)(object)AndroidId();
            if (className == "unitynotification.Util" && methodName == "GetCountry")
                return (ReturnType)(object)(CultureInfo.CurrentCulture.Name == "" ? "us" : RegionInfo.CurrentRegion.TwoLetterISORegionName.ToLowerInvariant());
            Debug.Log("[android] " + className + "." + methodName);
            return default;
        }

        // 64 bits in hex, as Android's android_id.
        static string AndroidId() =>
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(StandIns.Settings.PlayerDataDir))).Substring(0, 16).ToLowerInvariant();
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
