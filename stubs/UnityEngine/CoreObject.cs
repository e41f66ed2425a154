// Stand-in for Unity's object model (UnityEngine): Object, Component, Behaviour, MonoBehaviour,
// GameObject, Transform, RectTransform, ScriptableObject and the inspector attributes. The
// behaviour behind them (lifecycle, coroutines, Invoke, Destroy, Instantiate, blanks) is in
// CoreHost.cs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal string objName = "";
        internal bool destroyed;

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => objName;
        internal virtual void SetName(string value) => objName = value;

        // As in Unity, a destroyed object compares equal to null.
        static bool Gone(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object x, Object y) => Gone(x) || Gone(y) ? Gone(x) && Gone(y) : ReferenceEquals(x, y);
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !Gone(exists);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        // The game instantiates and destroys GameObjects (and destroys textures, which hold nothing
        // here), and passes a component to DontDestroyOnLoad.
        public static T Instantiate<T>(T original) where T : Object => (T)(Object)EngineHost.Clone(original as GameObject, null, false, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)(Object)EngineHost.Clone(original as GameObject, parent, false, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)(Object)EngineHost.Clone(original as GameObject, null, true, position);
        public static void Destroy(Object obj) => EngineHost.Destroy((GameObject)obj);
        public static void Destroy(Texture obj) { }
        public static void DontDestroyOnLoad(Object target) => ((Component)target).transform.Root.gameObject.keepOnLoad = true;
    }

    public abstract class Component : Object
    {
        internal bool awoken, started, live;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        internal override string GetName() => gameObject.name;
        internal override void SetName(string value) => gameObject.name = value;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public void BroadcastMessage(string methodName, object parameter) => EngineHost.Broadcast(gameObject, methodName, parameter);
    }

    public abstract class Behaviour : Component
    {
        internal bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (value) EngineHost.Enable(this); else EngineHost.Disable(this);
            }
        }
    }

    public abstract class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);
        public void StopCoroutine(IEnumerator routine) => EngineHost.StopCoroutine(this, routine);
        public void Invoke(string methodName, float time) => EngineHost.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineHost.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke(string methodName) => EngineHost.CancelInvoke(this, methodName);
        public static void print(object message) => Debug.Log(message);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool asset, keepOnLoad;
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed) return false;
                for (Transform t = transform; ; t = t.parent)
                {
                    if (!t.gameObject.activeSelf) return false;
                    if (t.parent is null) return !t.gameObject.asset;
                }
            }
        }
        public Transform transform { get; }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool inScene)
        {
            objName = name;
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
            if (inScene) EngineHost.roots.Add(this);
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool was = activeInHierarchy;
            activeSelf = value;
            EngineHost.ActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType) => EngineHost.AddComponent(this, componentType, true);

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t) return t;
            // Unlike Unity, which returns null for a missing component, an engine component type
            // not found here is added and returned.
            return EngineHost.IsEngineComponent(typeof(T)) ? (T)(object)AddComponent(typeof(T)) : default;
        }

        public T GetComponentInChildren<T>()
        {
            List<T> found = new List<T>();
            EngineHost.Collect(this, found, true);
            if (found.Count > 0) return found[0];
            return EngineHost.IsEngineComponent(typeof(T)) ? (T)(object)AddComponent(typeof(T)) : default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            EngineHost.Collect(this, found, false);
            return found.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; !(t is null); t = t.parent)
                foreach (Component c in t.gameObject.components) if (c is T found) return found;
            if (!EngineHost.IsEngineComponent(typeof(T))) return default;
            GameObject host = transform.parent is null ? this : transform.parent.gameObject;
            return (T)(object)host.AddComponent(typeof(T));
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in EngineHost.AllObjects) if (go.activeInHierarchy && go.name == name) return go;
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject go in EngineHost.AllObjects) if (go.activeInHierarchy && go.tag == tag) found.Add(go);
            return found.ToArray();
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentT;

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);
        public Quaternion localRotation { get; set; }
        public Vector3 position
        {
            // Position here is the parent's position plus the local offset; unlike Unity, parent
            // rotation and scale are ignored.
            get => parentT is null ? localPosition : parentT.position + localPosition;
            set => localPosition = parentT is null ? value : value - parentT.position;
        }
        public Transform parent { get => parentT; set => SetParent(value, true); }
        internal Transform Root => parentT is null ? this : parentT.Root;
        public int childCount => children.Count;

        // A child asked for that isn't there is created blank (the scene would have held it).
        public Transform GetChild(int index)
        {
            while (index >= children.Count) new GameObject("GameObject").transform.SetParent(this, false);
            return children[index];
        }

        /// <summary>
        /// A name that matches no child gives a new blank child here, where Unity returns null.
        /// </summary>
        public Transform Find(string n)
        {
            foreach (Transform t in children) if (t.name == n) return t;
            Transform blank = new GameObject(n).transform;
            blank.SetParent(this, false);
            return blank;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentT)) return;
            bool was = gameObject.activeInHierarchy;
            Vector3 world = position;
            Detach();
            parentT = p;
            if (p is null) EngineHost.roots.Add(gameObject);   // (never a prefab)
            else p.children.Add(this);
            if (worldPositionStays) position = world;
            EngineHost.ActiveChanged(gameObject, was);
        }

        internal void Detach()
        {
            if (parentT is null) EngineHost.roots.Remove(gameObject); else parentT.children.Remove(this);
            parentT = null;
        }

        internal void Attach(Transform p)
        {
            parentT = p;
            p.children.Add(this);
        }

        // The game reorders children only, never root objects.
        public void SetAsFirstSibling() => Move(0);
        public void SetAsLastSibling() => Move(-1);
        void Move(int at)
        {
            parentT.children.Remove(this);
            parentT.children.Insert(at < 0 ? parentT.children.Count : at, this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector2 sizeDelta { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        /// <summary>
        /// Unlike Unity, the rect always starts at 0,0 and takes its size from sizeDelta alone,
        /// ignoring anchors and pivot.
        /// </summary>
        public Rect rect => new Rect(0f, 0f, sizeDelta.x, sizeDelta.y);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }
}
