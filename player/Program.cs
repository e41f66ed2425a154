// Stand-in for Unity's player on the phone: starts the game at the splash scene, runs frames, and
// turns one command a line from stdin into what touch, keys and the OS would do (see Commands).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace StartProgram
{
    public static class Program
    {
        public static int Main()
        {
            Commands.RealTime = true;
            Commands.Boot();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string output = Commands.Run(line);
                if (output.Length > 0) Console.WriteLine(output);
                Commands.Pass(1f);   // the game moves on between commands
            }
            EngineHost.SendApplicationPause(true);   // the user leaves the app
            return 0;
        }
    }

    public static class Commands
    {
        static readonly string[] Screens = { "FbLogin", "AnonymousLogin", "MpGameList", "CreateScreen", "GameStartScreen",
            "GameOverScreen", "ProfileScreen", "FbFriendList", "MFS", "QuitScreen", "RatePopup", "ReturningPlayer",
            "GameController", "ChatScreen", "FbLoginPopup", "BotAnim", "BotWaitAnim" };

        // On the phone, frames run with the clock, and the game mixes game time with the clock's
        // time (a bot's delayed move: Timer counts Time.deltaTime to a time set from the clock).
        // Tests run frames as fast as they can.
        public static bool RealTime;

        public static void Pass(float seconds)
        {
            if (!RealTime) { EngineHost.Run(seconds); return; }
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (float t = 0; t < seconds; t += EngineHost.FrameStep)
            {
                EngineHost.Frame();
                int ahead = (int)(t * 1000 - clock.ElapsedMilliseconds);
                if (ahead > 0) Thread.Sleep(ahead);
            }
        }

        // The phone starts the app: the splash scene, which loads LoginScene within a few frames.
        public static void Boot()
        {
            EngineHost.Reset();
            Scenes.Register();
            EngineHost.LoadScene("Splash");
            for (int i = 0; i < 10; i++) EngineHost.Frame();
        }

        // Runs one command and returns what it prints ("" if nothing).
        public static string Run(string line)
        {
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) return "";
            string rest = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "tap": return Tap(rest);
                case "click":
                {
                    GameObject go = Find(rest);
                    if (go == null) return "no object " + rest;
                    Button button = go.GetComponent<Button>();
                    if (!button.enabled) return "disabled " + rest;   // a touch on a disabled button does nothing
                    button.onClick.Invoke();
                    return "";
                }
                case "drag": return Drag(rest);
                case "type":
                {
                    string[] parts = rest.Split(' ', 2);
                    GameObject go = Find(parts[0]);
                    if (go == null) return "no object " + parts[0];
                    go.GetComponent<InputField>().text = parts.Length > 1 ? parts[1] : "";
                    return "";
                }
                case "key":
                    EngineHost.PressKey(Enum.Parse<KeyCode>(rest, true));
                    EngineHost.Frame();
                    return "";
                case "pause": EngineHost.SendApplicationPause(true); return "";
                case "resume": EngineHost.SendApplicationPause(false); return "";
                case "wait": Pass(float.Parse(rest, CultureInfo.InvariantCulture)); return "";
                case "look": return Look();
                default: return "unknown command: " + words[0];
            }
        }

        // tap Class.Method [arg]: calls the public method on the first active component of that
        // class, as a scene button's persistent listener does.
        static string Tap(string rest)
        {
            string[] parts = rest.Split(' ', 2);
            int dot = parts[0].LastIndexOf('.');
            if (dot < 0) return "usage: tap Class.Method [arg]";
            string typeName = parts[0].Substring(0, dot), methodName = parts[0].Substring(dot + 1);
            Type type = new[] { typeof(UIController).Assembly, typeof(AdNetwork).Assembly }
                .SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t));
            if (type == null) return "no class " + typeName;
            string[] args = parts.Length > 1 ? new[] { parts[1] } : new string[0];
            MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length >= args.Length
                    && m.GetParameters().Skip(args.Length).All(p => p.HasDefaultValue));
            if (method == null) return "no method " + parts[0] + " taking " + args.Length + " argument(s)";
            Component target = method.IsStatic ? null : ActiveComponents().FirstOrDefault(type.IsInstanceOfType);
            if (!method.IsStatic && target == null) return "no active " + typeName;
            ParameterInfo[] ps = method.GetParameters();
            object[] values = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
                values[i] = i >= args.Length ? ps[i].DefaultValue
                    : ps[i].ParameterType == typeof(GameObject) ? Find(args[i])
                    : Convert.ChangeType(args[i], ps[i].ParameterType, CultureInfo.InvariantCulture);
            try
            {
                object result = method.Invoke(target, values);
                return method.ReturnType == typeof(void) || result == null ? "" : result.ToString();
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return "";
            }
        }

        // drag FROM TO: a finger on FROM moves to TO's place and lifts: OnMouseDown, then
        // OnMouseDrag with a frame at each step of the way, then OnMouseUp.
        static string Drag(string rest)
        {
            string[] parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2) return "usage: drag FROM TO";
            GameObject from = Find(parts[0]), to = Find(parts[1]);
            if (from == null || to == null) return "no object " + (from == null ? parts[0] : parts[1]);
            Vector3 a = from.transform.position, b = to.transform.position;
            Input.mousePosition = a;
            EngineHost.SendMouse(from, "OnMouseDown");
            for (int i = 1; i <= 5; i++)
            {
                Input.mousePosition = new Vector3(a.x + (b.x - a.x) * i / 5, a.y + (b.y - a.y) * i / 5, a.z);
                EngineHost.SendMouse(from, "OnMouseDrag");
                EngineHost.Frame();
            }
            EngineHost.SendMouse(from, "OnMouseUp");
            return "";
        }

        // Objects with no text of their own that the screens line names: the loading animation and
        // the tutorial's steps, hints and popup.
        static readonly string[] Marks = { "LoadingAnimation", "ftueBeforeRandom", "ftueAfterRandom", "ftueCreateGame", "ftuePopupScreen" };

        // look: the active screens, then every active text on them (the stand-in for the screen).
        static string Look()
        {
            List<string> screens = new List<string>(), marks = new List<string>(), texts = new List<string>();
            foreach (Component c in ActiveComponents().Where(c => OnScreen(c.gameObject)))
            {
                string path = PathOf(c.gameObject);
                if (Array.IndexOf(Screens, c.GetType().Name) >= 0) screens.Add(c.GetType().Name);
                bool step = path.StartsWith("FTUE/Screen");
                if (c is Transform && (step || Array.IndexOf(Marks, c.name) >= 0)) marks.Add(step ? path : c.name);
                if (c is Button button && !button.enabled) texts.Add(path + " [disabled]");
                string text = c is Text t ? t.text : c is TextMesh m ? m.text : c is InputField f ? f.text : null;
                if (!string.IsNullOrEmpty(text)) texts.Add(path + ": " + text.Replace("\n", "\\n").Replace("\r", "\\r"));
            }
            texts.Insert(0, "screens: " + string.Join(", ", screens.Concat(marks)));
            return string.Join("\n", texts);
        }

        // Components on active objects, in hierarchy order.
        static IEnumerable<Component> ActiveComponents() =>
            EngineHost.AllObjects.Where(go => go.transform.parent == null && go.activeInHierarchy)
                .SelectMany(go => go.GetComponentsInChildren<Component>());

        // Clones the code left at the root (rows not yet placed in a list) are not on screen.
        static bool OnScreen(GameObject go) => go.activeInHierarchy && !PathOf(go).Split('/')[0].EndsWith("(Clone)");

        public static string PathOf(GameObject go) =>
            go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;

        // An object by its path from the root ('/'-separated names) or a unique end of it (e.g.
        // its own name); active objects first. "Name#n" is the n-th of that name on screen
        // (PlayerRow(Clone)#2/Nudge: the second row's nudge button).
        public static GameObject Find(string path) => Find(null, path);

        // Among root's descendants (all objects when root is null).
        static GameObject Find(GameObject root, string path)
        {
            string prefix = root == null ? "" : PathOf(root) + "/";
            int hash = path.IndexOf('#'), slash = hash < 0 ? -1 : path.IndexOf('/', hash);
            string name = hash < 0 ? path : path.Substring(0, hash);
            List<GameObject> found = EngineHost.AllObjects.Select(go => (go, p: PathOf(go)))
                .Where(o => o.p.StartsWith(prefix) && ("/" + o.p.Substring(prefix.Length)).EndsWith("/" + name)).Select(o => o.go).ToList();
            if (hash < 0) return found.FirstOrDefault(go => go.activeInHierarchy) ?? found.FirstOrDefault();
            if (!int.TryParse(path.Substring(hash + 1, (slash < 0 ? path.Length : slash) - hash - 1), out int n)) return null;
            GameObject nth = found.Where(OnScreen).ElementAtOrDefault(n - 1);
            return nth == null || slash < 0 ? nth : Find(nth, path.Substring(slash + 1));
        }
    }
}
