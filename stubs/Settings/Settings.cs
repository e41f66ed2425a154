// Stand-in support: the settings that every stand-in reads from the environment.
// PLAYER_DATA_DIR: this player's PlayerPrefs and persistentDataPath (default: player-data).
// SERVERS_DIR: the shared state of the server stand-ins (default: servers).
// FB_USER_ID / FB_USER_NAME: the Facebook user that logs in (unset: login is cancelled).
using System;
using System.IO;

namespace StandIns
{
    public static class Settings
    {
        public static string PlayerDataDir => Dir("PLAYER_DATA_DIR", "player-data");
        public static string ServersDir => Dir("SERVERS_DIR", "servers");
        public static string FbUserId => Environment.GetEnvironmentVariable("FB_USER_ID");
        public static string FbUserName => Environment.GetEnvironmentVariable("FB_USER_NAME");

        static string Dir(string name, string fallback)
        {
            string dir = Path.GetFullPath(Environment.GetEnvironmentVariable(name) ?? fallback);
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
