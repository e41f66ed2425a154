// Test harness: one run of the start program, in its own load context (the game keeps its state
// in statics), with its own PLAYER_DATA_DIR and a SERVERS_DIR that several players may share.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public sealed class Session : IDisposable
    {
        readonly AssemblyLoadContext context;
        readonly MethodInfo run;
        readonly IDisposable reflectionScope;
        public readonly string PlayerDir, ServersDir;
        readonly string fbUser;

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
            this.fbUser = fbUser;
            Back();
            context = new Context();
            reflectionScope = context.EnterContextualReflection();
            Type commands = Load("Player").GetType("StartProgram.Commands", true);
            run = commands.GetMethod("Run");
            commands.GetMethod("Boot").Invoke(null, null);
        }

        /// <summary>A new player who signs in as a guest with this name and reaches the home list.</summary>
        public static Session Guest(string name, string serversDir = null, string playerDir = null)
        {
            var s = new Session(serversDir, playerDir);
            s.Run("wait 5", "tap FbLogin.GuestLogin", "wait 2", "type inputfield " + name, "tap AnonymousLogin.Login", "wait 5");
            return s;
        }

        /// <summary>A Facebook user's first start: sign in with Facebook and reach the home list.</summary>
        public static Session FbPlayer(string name, string serversDir = null, string playerDir = null)
        {
            var s = new Session(serversDir, playerDir, name);
            s.Run("wait 5", "tap FbLogin.FbConnect", "wait 8");
            return s;
        }

        /// <summary>The numeric Facebook id the session gives a user name.</summary>
        public static string FbId(string user) => string.Concat(user.Select(c => (int)c));

        public Assembly Load(string name) => context.LoadFromAssemblyName(new AssemblyName(name));

        /// <summary>Runs start-program commands, one a line, and returns what they print.</summary>
        public string Run(params string[] lines) =>
            string.Join("\n", lines.Select(l => (string)run.Invoke(null, new object[] { l })));

        public string Look() => Run("look");

        /// <summary>Drags the first rack tile showing this letter onto board slot `slot` with the start
        /// program's drag; with no slot, presses it in place (picks it in swap mode).</summary>
        public string Drag(string letter, int slot = -1)
        {
            string tile = "Tile" + System.Text.RegularExpressions.Regex.Match(Look(), "Rack/Tile(\\d)/letterString: " + (letter == "*" ? "\\*" : letter) + "$",
                System.Text.RegularExpressions.RegexOptions.Multiline).Groups[1].Value;
            return Run("drag " + tile + " " + (slot < 0 ? tile : "Slots/Slot" + slot));
        }

        /// <summary>What the game and the stand-ins print while these commands run.</summary>
        public string Printed(params string[] lines)
        {
            TextWriter old = Console.Out;
            var w = new StringWriter();
            Console.SetOut(w);
            try { Run(lines); } finally { Console.SetOut(old); }
            return w.ToString();
        }

        /// <summary>A static field or property of a game type, e.g. Get("Game", "Name").</summary>
        public object Get(string type, string member)
        {
            Type t = Load("Game").GetType(type, true);
            const BindingFlags all = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            FieldInfo f = t.GetField(member, all);
            return f != null ? f.GetValue(null) : t.GetProperty(member, all).GetValue(null);
        }

        /// <summary>The start program run as the user runs it, in its own process, with the clock moved on
        /// by Debian's libfaketime (FAKETIME_LIB, else the system's; .ci/run fetches it), e.g. "+5h";
        /// returns what it printed, errors included.</summary>
        public static string RunLater(string serversDir, string playerDir, string clock, params string[] lines)
        {
            string lib = Environment.GetEnvironmentVariable("FAKETIME_LIB");
            if (string.IsNullOrEmpty(lib))
                lib = Directory.GetDirectories("/usr/lib").Select(d => Path.Combine(d, "faketime", "libfaketime.so.1")).FirstOrDefault(System.IO.File.Exists);
            Xunit.Assert.True(lib != null, "needs Debian's libfaketime (set FAKETIME_LIB)");
            var start = new System.Diagnostics.ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Player.dll"))
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            start.Environment["SERVERS_DIR"] = serversDir;
            start.Environment["PLAYER_DATA_DIR"] = playerDir;
            start.Environment["LD_PRELOAD"] = lib;
            start.Environment["FAKETIME"] = clock;
            using var player = System.Diagnostics.Process.Start(start);
            var errors = player.StandardError.ReadToEndAsync();
            player.StandardInput.Write(string.Join("\n", lines) + "\n");
            player.StandardInput.Close();
            string output = player.StandardOutput.ReadToEnd() + errors.Result;
            player.WaitForExit();
            return output;
        }

        public string File(string name) => System.IO.File.ReadAllText(Path.Combine(ServersDir, name));

        /// <summary>The server's games (id → game), as the server stand-in stored them.</summary>
        public JsonElement Games() => JsonDocument.Parse(File("server-games.json")).RootElement;

        /// <summary>The local notifications the game has stored (time, data).</summary>
        public List<KeyValuePair<string, string>> Notifs() =>
            (List<KeyValuePair<string, string>>)Reflect.F(Get("LocalNotifHandler", "instance"), "LocalNotifInfo");

        /// <summary>A GameObject's component of a game or engine type, e.g. Comp(go, "UITile").</summary>
        public dynamic Comp(object go, string type) =>
            go.GetType().GetMethod("GetComponent", Type.EmptyTypes)
                .MakeGenericMethod(Load("Game").GetType(type) ?? Load("Stubs").GetType(type, true)).Invoke(go, null);

        /// <summary>Runs the game on a second at a time until `done` holds (bot moves are computed on a
        /// worker thread, in real time); returns the screen.</summary>
        public string WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++) { System.Threading.Thread.Sleep(50); Run("wait 1"); }
            return Look();
        }

        /// <summary>Makes this session's player the one the settings name again (the phone in hand).</summary>
        public void Back()
        {
            Environment.SetEnvironmentVariable("SERVERS_DIR", ServersDir);
            Environment.SetEnvironmentVariable("PLAYER_DATA_DIR", PlayerDir);
            Environment.SetEnvironmentVariable("FB_USER_ID", fbUser == null ? null : FbId(fbUser));
            Environment.SetEnvironmentVariable("FB_USER_NAME", fbUser);
        }

        /// <summary>The player leaves the app, and the phone pauses it.</summary>
        public void Dispose()
        {
            Back();
            Run("pause");
            reflectionScope.Dispose();
        }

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

    /// <summary>Reflection on the game's objects: members of any visibility, looked up the type chain.</summary>
    public static class Reflect
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>A field or property of an object.</summary>
        public static object F(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, All | BindingFlags.DeclaredOnly);
                if (f != null) return f.GetValue(o);
                PropertyInfo p = t.GetProperty(name, All | BindingFlags.DeclaredOnly);
                if (p != null) return p.GetValue(o);
            }
            throw new MissingMemberException(o.GetType().Name, name);
        }

        /// <summary>Sets a field or property of an object.</summary>
        public static void SetF(object o, string name, object value)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, All | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(o, value); return; }
                PropertyInfo p = t.GetProperty(name, All | BindingFlags.DeclaredOnly);
                if (p != null) { p.SetValue(o, value); return; }
            }
            throw new MissingMemberException(o.GetType().Name, name);
        }

        /// <summary>Calls the object's method of that name that takes that many arguments.</summary>
        public static object Call(object o, string method, params object[] args) =>
            o.GetType().GetMethods(All).First(m => m.Name == method && m.GetParameters().Length == args.Length && !m.IsGenericMethod).Invoke(o, args);

        /// <summary>A GameObject's child at that index.</summary>
        public static object Child(object go, int i) => F(Call(F(go, "transform"), "GetChild", i), "gameObject");
    }
}
