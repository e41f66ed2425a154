// Test harness: one run of the start program, in its own load context (the game keeps its state
// in statics), with its own PLAYER_DATA_DIR and a SERVERS_DIR that several players may share.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public sealed class Session : IDisposable
    {
        readonly AssemblyLoadContext context;
        readonly MethodInfo run;
        readonly IDisposable reflectionScope;
        public readonly string PlayerDir, ServersDir;

        public static string NewDir() => Directory.CreateTempSubdirectory("game-test-").FullName;

        /// <summary>A servers folder whose settings put every new player in that tutorial variant (0: none).</summary>
        public static string Servers(int ftueVariant = 0)
        {
            string dir = NewDir();
            string[] p = { "0", "0", "0" };
            p[ftueVariant] = "1";
            System.IO.File.WriteAllText(Path.Combine(dir, "server-settings.json"), @"{ ""experiments"": [
  { ""name"": ""ftue"", ""version"": 1, ""gaDim"": 1, ""androidSwitch"": 1, ""iosSwitch"": 1, ""variants"": [" + string.Join(", ", p) + @"] },
  { ""name"": ""ym_order"", ""version"": 1, ""gaDim"": 2, ""androidSwitch"": 1, ""iosSwitch"": 1, ""variants"": [0.5, 0.5] } ],
  ""runtime"": { ""dtf"": ""14"", ""nbgri"": ""48"", ""nbgrc"": ""3"", ""minBotRange"": ""20"", ""maxBotRange"": ""20"", ""botRange"": ""20"",
    ""bwqb"": ""3:5:7"", ""bwqc"": ""30:35:20:15"", ""ftueMaxMoves"": ""5"", ""botAnimCountToShow"": ""4"", ""fbPopupMoves"": ""20"", ""fbPopupHours"": ""48"" },
  ""questsVersion"": 1 }");
            return dir;
        }

        public Session(string serversDir = null, string playerDir = null, string fbUser = null)
        {
            ServersDir = serversDir ?? Servers();
            PlayerDir = playerDir ?? NewDir();
            Environment.SetEnvironmentVariable("SERVERS_DIR", ServersDir);
            Environment.SetEnvironmentVariable("PLAYER_DATA_DIR", PlayerDir);
            Environment.SetEnvironmentVariable("FB_USER_ID", fbUser == null ? null : FbId(fbUser));
            Environment.SetEnvironmentVariable("FB_USER_NAME", fbUser);
            context = new Context();
            reflectionScope = context.EnterContextualReflection();
            Type commands = Load("Player").GetType("StartProgram.Commands", true);
            run = commands.GetMethod("Run");
            commands.GetMethod("Boot").Invoke(null, null);
        }

        /// <summary>The numeric Facebook id the session gives a user name.</summary>
        public static string FbId(string user) => string.Concat(user.Select(c => (int)c));

        public Assembly Load(string name) => context.LoadFromAssemblyName(new AssemblyName(name));

        /// <summary>Runs start-program commands, one a line, and returns what they print.</summary>
        public string Run(params string[] lines) =>
            string.Join("\n", lines.Select(l => (string)run.Invoke(null, new object[] { l })));

        public string Look() => Run("look");

        /// <summary>A static field or property of a game type, e.g. Get("Game", "Name").</summary>
        public object Get(string type, string member)
        {
            Type t = Load("Game").GetType(type, true);
            const BindingFlags all = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            FieldInfo f = t.GetField(member, all);
            return f != null ? f.GetValue(null) : t.GetProperty(member, all).GetValue(null);
        }

        public string File(string name) => System.IO.File.ReadAllText(Path.Combine(ServersDir, name));

        public void Dispose() => reflectionScope.Dispose();

        sealed class Context : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name)
            {
                string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return name.Name.StartsWith("System.Runtime.Serialization.Formatters") || name.Name is "Game" or "Stubs" or "Player"
                    ? LoadFromAssemblyPath(path) : null;
            }
        }
    }
}
