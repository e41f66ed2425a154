// Stand-in for Unity's player loop (UnityEngine): scenes, frames, lifecycle messages (Awake,
// OnEnable, Start, Update, OnDisable, OnApplicationPause, and whether the app is paused),
// coroutines, Invoke, BroadcastMessage, deferred Destroy, Instantiate, blank scene objects on
// demand, Resources, Time, Input, Debug.
// EngineHost is what the start program and the tests drive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static float FrameStep = 0.05f;
        public static event Action FrameStarted;

        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, List<Object>> resources = new Dictionary<string, List<Object>>();
        internal static int frame;
        static bool building;
        static readonly HashSet<KeyCode> keysNext = new HashSet<KeyCode>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<Component> live = new List<Component>();   // OnEnable sent, OnDisable not yet
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<GameObject> doomed = new List<GameObject>();
        static readonly List<Blank> blanks = new List<Blank>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly MainThread mainThread = new MainThread();

        class Invocation { public MonoBehaviour target; public string method; public float due, repeat; public int frame; public bool cancelled; }
        class Blank { public Component owner; public FieldInfo field; public object value; public GameObject go; }

        // Like Unity's main-thread context: work posted from other threads (BackgroundWorker
        // completion, task continuations) runs on the next frame.
        class MainThread : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) { lock (queue) queue.Enqueue((d, state)); }
            public void Run()
            {
                while (true)
                {
                    (SendOrPostCallback, object) item;
                    lock (queue) { if (queue.Count == 0) return; item = queue.Dequeue(); }
                    try { item.Item1(item.Item2); } catch (Exception e) { Debug.LogException(e); }
                }
            }
            public void Clear() { lock (queue) queue.Clear(); }
        }

        // ---- host API ----

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        public static void LoadScene(string name)
        {
            SynchronizationContext.SetSynchronizationContext(mainThread);
            Action build = scenes[name];
            foreach (GameObject go in roots.ToArray()) if (!go.keepOnLoad) DestroyNow(go);
            building = true;
            try { build(); } finally { building = false; }
            DropUnusedBlanks();
            List<GameObject> all = new List<GameObject>();
            foreach (GameObject go in AllObjects) if (go.activeInHierarchy) all.Add(go);
            Wake(all);
        }

        public static void Frame()
        {
            SynchronizationContext.SetSynchronizationContext(mainThread);
            frame++;
            // Each frame advances time by the fixed FrameStep times timeScale, whatever real time
            // has passed, unlike Unity, which measures the real duration of each frame.
            Time.deltaTime = FrameStep * Time.timeScale;
            Time.time += Time.deltaTime;
            keysDown.Clear();
            keysDown.UnionWith(keysNext);
            keysNext.Clear();
            DropUnusedBlanks();
            if (FrameStarted != null)
                foreach (Action a in FrameStarted.GetInvocationList())
                    try { a(); } catch (Exception e) { Debug.LogException(e); }
            foreach (Component c in live.ToArray()) if (c.live && !c.started) { c.started = true; Call(c, "Start"); }
            foreach (Component c in live.ToArray()) if (c.live && c.started) Call(c, "Update");
            mainThread.Run();
            foreach (Coroutine co in coroutines.ToArray()) if (co.Ready()) co.Step();
            coroutines.RemoveAll(co => co.done || co.stopped);
            foreach (Invocation iv in invokes.ToArray())
            {
                if (iv.cancelled || iv.target.destroyed) { iv.cancelled = true; continue; }
                if (iv.frame >= frame || Time.time < iv.due - 1e-4f) continue;
                if (iv.repeat < 0f) iv.cancelled = true; else iv.due += iv.repeat;
                if (!Call(iv.target, iv.method)) Debug.LogError("Trying to Invoke method: " + iv.target.GetType().Name + "." + iv.method + " couldn't be called.");
            }
            invokes.RemoveAll(iv => iv.cancelled);
            while (doomed.Count > 0)
            {
                GameObject[] now = doomed.ToArray();
                doomed.Clear();
                foreach (GameObject go in now) DestroyNow(go);
            }
            keysDown.Clear();
        }

        public static void Run(float seconds)
        {
            int n = (int)Math.Ceiling(seconds / FrameStep - 1e-4);
            for (int i = 0; i < n; i++) Frame();
        }

        public static void PressKey(KeyCode key) => keysNext.Add(key);

        // The pointer messages (OnMouseDown, OnMouseDrag, OnMouseUp) that Unity sends to the scripts
        // on the object under the pointer.
        public static void SendMouse(GameObject go, string message)
        {
            foreach (Component c in go.components.ToArray()) if (c.live) Call(c, message);
        }

        // The OS has paused the app (sent OnApplicationPause(true)) and not yet resumed it.
        public static bool Paused { get; private set; }

        public static void SendApplicationPause(bool paused)
        {
            Paused = paused;
            foreach (Component c in live.ToArray()) if (c.live) Call(c, "OnApplicationPause", paused);
        }

        public static IEnumerable<GameObject> AllObjects
        {
            get
            {
                List<GameObject> all = new List<GameObject>();
                foreach (GameObject go in roots.ToArray()) Tree(go, all);
                return all;
            }
        }

        // go is new (Scenes.Prefab): no component of it is enabled yet.
        public static void MakePrefab(GameObject go)
        {
            go.transform.Detach();
            go.asset = true;
        }

        public static void AddResource(string path, Object asset)
        {
            if (!resources.TryGetValue(path, out List<Object> list)) resources[path] = list = new List<Object>();
            list.Add(asset);
        }

        public static void Reset()
        {
            roots.Clear(); live.Clear(); coroutines.Clear(); invokes.Clear(); doomed.Clear(); blanks.Clear();
            scenes.Clear(); resources.Clear(); keysDown.Clear(); keysNext.Clear(); mainThread.Clear();
            FrameStarted = null;
            building = false;
            Paused = false;
            frame = 0;
            Time.time = 0f; Time.deltaTime = 0f; Time.timeScale = 1f;
            Debug.unityLogger.logEnabled = true;
            EventSystems.EventSystem.current = null;
        }

        // ---- hierarchy helpers ----

        static void Tree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform t in go.transform.children.ToArray()) Tree(t.gameObject, into);
        }

        // Components of type T on go (always), then on its active descendants, depth-first.
        internal static void Collect<T>(GameObject go, List<T> found, bool firstOnly)
        {
            foreach (Component c in go.components) if (c is T t) { found.Add(t); if (firstOnly) return; }
            foreach (Transform child in go.transform.children)
            {
                if (!child.gameObject.activeSelf) continue;
                Collect(child.gameObject, found, firstOnly);
                if (firstOnly && found.Count > 0) return;
            }
        }

        static bool IsEngine(Type t) => t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
        internal static bool IsEngineComponent(Type t) => IsEngine(t) && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract;

        // ---- lifecycle ----

        internal static Component AddComponent(GameObject go, Type type, bool fillBlanks)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = go;
            go.components.Add(c);
            if (!fillBlanks) return c;
            FillBlanks(c);
            if (go.activeInHierarchy) Wake(new List<GameObject> { go });
            return c;
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (was == now) return;
            if (now)
            {
                List<GameObject> list = new List<GameObject>();
                foreach (GameObject o in AllUnder(go)) if (o.activeInHierarchy) list.Add(o);
                Wake(list);
            }
            else Deactivate(go);
        }

        static List<GameObject> AllUnder(GameObject go)
        {
            List<GameObject> all = new List<GameObject>();
            Tree(go, all);
            return all;
        }

        // Awake for every component not yet awake, then OnEnable for every enabled one.
        static void Wake(List<GameObject> objects)
        {
            if (building) return;
            foreach (GameObject go in objects)
                foreach (Component c in go.components.ToArray())
                    if (!c.awoken && !c.destroyed && go.activeInHierarchy) { c.awoken = true; Call(c, "Awake"); }
            foreach (GameObject go in objects)
                foreach (Component c in go.components.ToArray()) Enable(c);
        }

        internal static void Enable(Component c)
        {
            if (building || c.live || c.destroyed || !(c is Behaviour b) || !b.isEnabled || !c.gameObject.activeInHierarchy) return;
            if (!c.awoken) { c.awoken = true; Call(c, "Awake"); }
            c.live = true;
            live.Add(c);
            Call(c, "OnEnable");
        }

        internal static void Disable(Component c)
        {
            if (!c.live) return;
            c.live = false;
            live.Remove(c);
            Call(c, "OnDisable");
        }

        static void Deactivate(GameObject go)
        {
            HashSet<object> owners = new HashSet<object>(ReferenceEqualityComparer.Instance);
            foreach (GameObject o in AllUnder(go))
                foreach (Component c in o.components.ToArray()) { Disable(c); owners.Add(c); }
            foreach (Coroutine co in coroutines) if (owners.Contains(co.owner)) co.stopped = true;
        }

        // ---- destroy ----

        // The game only destroys GameObjects.
        internal static void Destroy(GameObject go)
        {
            if (!(go is null) && !doomed.Exists(o => ReferenceEquals(o, go))) doomed.Add(go);
        }

        static void DestroyNow(GameObject go)
        {
            if (go.destroyed) return;
            Deactivate(go);
            go.transform.Detach();
            foreach (GameObject o in AllUnder(go))
            {
                o.destroyed = true;
                foreach (Component c in o.components) c.destroyed = true;
            }
        }

        // ---- messages ----

        static MethodInfo Method(Type type, string name, int argc)
        {
            if (methods.TryGetValue((type, name, argc), out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == argc) { found = m; break; }
            methods[(type, name, argc)] = found;
            return found;
        }

        // Calls a method by name (private ones too); an exception is logged and the loop goes on.
        static bool Call(Component target, string name, params object[] args)
        {
            MethodInfo m = Method(target.GetType(), name, args.Length);
            if (m == null) return false;
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return true;
        }

        /// <summary>
        /// A method that no component has is skipped silently here, unlike Unity's
        /// BroadcastMessage, whose default RequireReceiver option logs an error when nothing
        /// receives the message.
        /// </summary>
        internal static void Broadcast(GameObject go, string name, object arg)
        {
            foreach (GameObject o in AllUnder(go))
            {
                if (!o.activeInHierarchy) continue;
                foreach (Component c in o.components.ToArray())
                    if (c is MonoBehaviour) Call(c, name, arg);
            }
        }

        // ---- coroutines and invokes ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy && !building)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(owner, routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in coroutines) if (ReferenceEquals(co.owner, owner) && co.routine == routine) co.stopped = true;
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat)
        {
            invokes.Add(new Invocation { target = target, method = method, due = Time.time + delay, repeat = repeat, frame = frame });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            foreach (Invocation iv in invokes) if (ReferenceEquals(iv.target, target) && iv.method == method) iv.cancelled = true;
        }

        // ---- blanks: what a scene would have held ----

        static bool Serialized(FieldInfo f) => f.IsPublic && !f.IsNotSerialized;

        // Null public fields of a game component that hold an engine object get a blank child
        // named after the field (with that component on it).
        static void FillBlanks(Component c)
        {
            for (Type t = c.GetType(); t != null && !IsEngine(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type ft = f.FieldType;
                    if (!Serialized(f) || !(ft == typeof(GameObject) || IsEngineComponent(ft)) || !(f.GetValue(c) is null)) continue;
                    GameObject child = new GameObject(f.Name);
                    child.transform.SetParent(c.transform, false);
                    object value = ft == typeof(GameObject) ? child : typeof(Transform).IsAssignableFrom(ft) ? child.transform : child.AddComponent(ft);
                    f.SetValue(c, value);
                    blanks.Add(new Blank { owner = c, field = f, value = value, go = child });
                }
        }

        // A blank that the start program replaced by its own object is removed again.
        static void DropUnusedBlanks()
        {
            foreach (Blank b in blanks.ToArray())
                if (!ReferenceEquals(b.field.GetValue(b.owner), b.value)) DestroyNow(b.go);
            blanks.Clear();
        }

        // ---- Instantiate ----

        // The game only instantiates GameObjects.
        internal static GameObject Clone(GameObject source, Transform parent, bool place, Vector3 position)
        {
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(source, map);
            copy.objName = source.name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in map)
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            if (parent is null) roots.Add(copy); else copy.transform.Attach(parent);
            if (place) copy.transform.position = position;
            ActiveChanged(copy, false);
            return copy;
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(source.name, false) { activeSelf = source.activeSelf, tag = source.tag, layer = source.layer };
            map[source] = go;
            map[source.transform] = go.transform;
            RectTransform from = (RectTransform)source.transform, to = (RectTransform)go.transform;
            to.localPosition = from.localPosition; to.localScale = from.localScale;
            to.sizeDelta = from.sizeDelta; to.offsetMin = from.offsetMin; to.offsetMax = from.offsetMax;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                Component nc = AddComponent(go, c.GetType(), false);
                if (c is Behaviour b) ((Behaviour)nc).isEnabled = b.isEnabled;
                map[c] = nc;
            }
            foreach (Transform child in source.transform.children) CopyTree(child.gameObject, map).transform.Attach(go.transform);
            return go;
        }

        // Engine components copy all their state; game components copy what Unity serializes
        // (public fields: on the game's prefabs, plain values and object references), with
        // references into the copied tree remapped and events copied.
        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engine = IsEngine(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!engine && !Serialized(f)) continue;
                    object value = f.GetValue(from);
                    if (!(value is null) && map.TryGetValue(value, out object mapped)) value = mapped;
                    else if (value is Events.UnityEventBase ev) value = ev.Copy();
                    f.SetValue(to, value);
                }
            }
        }
    }

    public class YieldInstruction
    {
        public virtual bool keepWaiting => false;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public override bool keepWaiting => !isDone;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done, stopped;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object wait;
        int waitFrame;
        float resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }

        public override bool keepWaiting => !done;

        internal bool Ready()
        {
            if (done || stopped || waitFrame >= EngineHost.frame) return false;
            if (wait is WaitForSeconds) return Time.time >= resumeAt - 1e-4f;
            if (wait is YieldInstruction y) return !y.keepWaiting;
            return true;
        }

        // Runs to the next yield; a yielded IEnumerator runs nested, to its own first yield.
        internal void Step()
        {
            while (true)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (stopped) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { done = true; return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                wait = y;
                waitFrame = EngineHost.frame;
                if (y is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public struct Touch
    {
        public int fingerId { get; set; }
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => EngineHost.keysDown.Contains(key);
        /// <summary>
        /// touchCount is always 0 and GetTouch always gives a default Touch in this stub, unlike
        /// Unity, which reports the touches on the screen.
        /// </summary>
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => default;
        /// <summary>
        /// Always false in this stub, unlike Unity, which returns true in the frame a mouse button
        /// is released.
        /// </summary>
        public static bool GetMouseButtonUp(int button) => false;
        /// <summary>
        /// Unity's Input.mousePosition is read-only and follows the real pointer; here it changes
        /// only when something sets it.
        /// </summary>
        public static Vector3 mousePosition { get; set; }   // the pointer; set by whoever stands in for touch
    }

    /// <summary>
    /// Only Escape exists here, unlike Unity's KeyCode with every key; a key given to PressKey
    /// reads as down only during the next Frame.
    /// </summary>
    public enum KeyCode { Escape }

    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    public static class Debug
    {
        class UnityLogger : ILogger { public bool logEnabled { get; set; } = true; }

        public static ILogger unityLogger { get; } = new UnityLogger();
        public static void Log(object message) { if (unityLogger.logEnabled) Console.Out.WriteLine(Text(message)); }
        public static void LogWarning(object message) { if (unityLogger.logEnabled) Console.Out.WriteLine(Text(message)); }
        /// <summary>
        /// LogError and LogException write to standard error even when unityLogger.logEnabled is
        /// false, unlike Unity, where turning logEnabled off silences every log call.
        /// </summary>
        public static void LogError(object message) => Console.Error.WriteLine(Text(message));
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
        static string Text(object message) => message is null ? "Null" : message.ToString();
    }

    public static class Resources
    {
        /// <summary>
        /// Load and LoadAll find only assets registered under the exact path through
        /// EngineHost.AddResource; unlike Unity, nothing is read from a Resources folder.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (EngineHost.resources.TryGetValue(path, out List<Object> list))
                foreach (Object o in list) if (systemTypeInstance.IsInstanceOfType(o)) return o;
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> found = new List<T>();
            if (EngineHost.resources.TryGetValue(path, out List<Object> list))
                foreach (Object o in list) if (o is T t) found.Add(t);
            return found.ToArray();
        }
    }
}
