// Stand-in for Unity's Application, RuntimePlatform, SystemInfo, DeviceType and Screen: the
// player on an Android phone (platform Android, a handheld) with a portrait 1080x1920 screen;
// SystemInfo's names and memory are the machine's; persistentDataPath is the player's folder
// (StandIns.Settings.PlayerDataDir).
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11, WebGLPlayer = 17 }

    public enum DeviceType { Handheld }

    public static class Application
    {
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static string persistentDataPath => StandIns.Settings.PlayerDataDir;
        public static string version => "1.0";
        public static string identifier => "com.example.wordgame";
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
        public static void Quit() { Debug.Log("Application.Quit"); }
    }

    public static class SystemInfo
    {
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static string deviceName => Environment.MachineName;
        public static string deviceModel => "PC " + RuntimeInformation.OSArchitecture;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static DeviceType deviceType => DeviceType.Handheld;

        public static string deviceUniqueIdentifier
        {
            get
            {
                string id = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
                return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(id))).ToLowerInvariant();
            }
        }
    }

    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
    }
}
