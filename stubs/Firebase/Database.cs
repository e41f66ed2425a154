// Stand-in for the Firebase Realtime Database (Firebase.Database): a small working replacement.
// The database is one JSON tree in StandIns.Settings.ServersDir/firebase-db.json, re-read when the
// file changed (so players run one after the other share it). Writes apply at once and save the
// file; {".sv":"timestamp"} is stored as the current Unix time in milliseconds. Listeners are
// served from EngineHost.FrameStarted (main thread): ValueChanged gets the current value on the
// first frame after subscribing and again after each change of the node or below; ChildAdded gets
// each matching child (OrderByChild/StartAt) once. The file is polled about once per game second.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Database
{
    public sealed class FirebaseDatabase
    {
        public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();
        public DatabaseReference RootReference => new DatabaseReference(new string[0]);
        public DatabaseReference GetReference(string path) => RootReference.Child(path);
    }

    public class Query
    {
        internal readonly string[] Keys;
        internal readonly string OrderBy;
        internal readonly double? Start;

        internal Query(string[] keys, string orderBy, double? start)
        {
            Keys = keys;
            OrderBy = orderBy;
            Start = start;
        }

        public Query OrderByChild(string path) => new Query(Keys, path, Start);
        public Query StartAt(double value) => new Query(Keys, OrderBy, value);
        /// <summary>
        /// Does nothing in this stub. In Firebase it keeps the data at this location downloaded and
        /// in sync even while no listener is attached.
        /// </summary>
        public void KeepSynced(bool keepSynced) { }

        public event EventHandler<ChildChangedEventArgs> ChildAdded
        {
            add { DbTree.Listen(this, value, false); }
            remove { DbTree.Unlisten(this, value, false); }
        }

        public event EventHandler<ValueChangedEventArgs> ValueChanged
        {
            add { DbTree.Listen(this, value, true); }
            remove { DbTree.Unlisten(this, value, true); }
        }
    }

    public sealed class DatabaseReference : Query
    {
        internal DatabaseReference(string[] keys) : base(keys, null, null) { }

        public DatabaseReference Child(string pathString) =>
            new DatabaseReference(Keys.Concat(DbTree.Split(pathString)).ToArray());

        public DatabaseReference Push() => Child(DbTree.PushKey());

        public Task SetRawJsonValueAsync(string jsonValue)
        {
            object value;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(jsonValue))
                    value = DbTree.FromJson(doc.RootElement);
            }
            catch (JsonException e)
            {
                return Task.FromException(e);
            }
            DbTree.Write(() => DbTree.Set(Keys, value));
            // The returned task is already complete once the local tree and its file are written.
            // In Firebase the task completes only after the server has committed the write. The
            // same holds for UpdateChildrenAsync and RemoveValueAsync.
            return Task.CompletedTask;
        }

        public Task UpdateChildrenAsync(IDictionary<string, object> update)
        {
            DbTree.Write(() =>
            {
                foreach (KeyValuePair<string, object> entry in update)
                    DbTree.Set(Keys.Concat(DbTree.Split(entry.Key)).ToArray(), entry.Value);
            });
            return Task.CompletedTask;
        }

        public Task RemoveValueAsync()
        {
            DbTree.Write(() => DbTree.Set(Keys, null));
            return Task.CompletedTask;
        }
    }

    public sealed class DataSnapshot
    {
        public object Value { get; }
        internal DataSnapshot(object value) { Value = value; }
    }

    public sealed class DatabaseError
    {
        /// <summary>
        /// Nothing in this stub sets this, so it is always null and the event args never carry an
        /// error. In Firebase it describes a failure, such as a listener that security rules
        /// cancelled.
        /// </summary>
        public string Message { get; }
    }

    public sealed class ChildChangedEventArgs : EventArgs
    {
        public DatabaseError DatabaseError { get; }
        public DataSnapshot Snapshot { get; }
        internal ChildChangedEventArgs(DataSnapshot snapshot) { Snapshot = snapshot; }
    }

    public sealed class ValueChangedEventArgs : EventArgs
    {
        public DatabaseError DatabaseError { get; }
        public DataSnapshot Snapshot { get; }
        internal ValueChangedEventArgs(DataSnapshot snapshot) { Snapshot = snapshot; }
    }

    public static class ServerValue
    {
        public static readonly object Timestamp = new Dictionary<string, object> { { ".sv", "timestamp" } };
    }

    // The shared tree, its file and the listeners.
    internal static class DbTree
    {
        sealed class Listener
        {
            public Query Query;
            public Delegate Handler;
            public bool Value;                                   // ValueChanged, else ChildAdded
            public string LastJson;                              // ValueChanged: last value raised
            public HashSet<string> Seen = new HashSet<string>(); // ChildAdded: children raised
        }

        const string PushChars = "-0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz";
        static readonly System.Random random = new System.Random();
        static readonly int[] lastPushRandom = new int[12];
        static long lastPushTime = -1;

        static readonly List<Listener> listeners = new List<Listener>();
        static Dictionary<string, object> root = new Dictionary<string, object>();
        static string loadedPath;
        static DateTime loadedTime;
        static long loadedLength;
        static bool dirty;
        static float sincePoll;

        static string FilePath => Path.Combine(StandIns.Settings.ServersDir, "firebase-db.json");

        internal static string[] Split(string path) =>
            path.Split('/', StringSplitOptions.RemoveEmptyEntries);

        internal static void Listen(Query query, Delegate handler, bool value)
        {
            Refresh();
            listeners.Add(new Listener { Query = query, Handler = handler, Value = value });
            dirty = true;
            Hook();
        }

        internal static void Unlisten(Query query, Delegate handler, bool value)
        {
            Listener found = listeners.LastOrDefault(l => l.Value == value && Equals(l.Handler, handler)
                && l.Query.Keys.SequenceEqual(query.Keys) && l.Query.OrderBy == query.OrderBy && l.Query.Start == query.Start);
            if (found != null)
                listeners.Remove(found);
        }

        static void Hook()
        {
            EngineHost.FrameStarted -= OnFrame;
            EngineHost.FrameStarted += OnFrame;
        }

        // Re-reads the file when it is not the one last read or written.
        static void Refresh()
        {
            string path = FilePath;
            var info = new FileInfo(path);
            if (path == loadedPath && (info.Exists ? info.LastWriteTimeUtc : DateTime.MinValue) == loadedTime
                && (info.Exists ? info.Length : -1) == loadedLength)
                return;
            root = new Dictionary<string, object>();
            if (info.Exists)
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
                    root = FromJson(doc.RootElement) as Dictionary<string, object> ?? root;
            Remember(path);
            dirty = true;
        }

        static void Remember(string path)
        {
            var info = new FileInfo(path);
            loadedPath = path;
            loadedTime = info.Exists ? info.LastWriteTimeUtc : DateTime.MinValue;
            loadedLength = info.Exists ? info.Length : -1;
        }

        internal static void Write(Action change)
        {
            Refresh();
            change();
            string path = FilePath;
            File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(root));
            File.Move(path + ".tmp", path, true);
            Remember(path);
            dirty = true;
            Hook();
        }

        // Sets (or with null removes) the value at keys; empty objects are not kept.
        internal static void Set(string[] keys, object value)
        {
            // Server timestamps are filled in here from this machine's clock, in milliseconds,
            // when the write is applied. In Firebase the server fills in its own time.
            value = Normalize(value, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            var node = root;
            var path = new List<Dictionary<string, object>> { root };
            for (int i = 0; i < keys.Length - 1; i++)
            {
                if (!(node.TryGetValue(keys[i], out object child) && child is Dictionary<string, object> next))
                {
                    if (value == null)
                        return;
                    next = new Dictionary<string, object>();
                    node[keys[i]] = next;
                }
                node = next;
                path.Add(node);
            }
            if (value == null)
                node.Remove(keys[keys.Length - 1]);
            else
                node[keys[keys.Length - 1]] = value;
            for (int i = path.Count - 1; i > 0 && path[i].Count == 0; i--)
                path[i - 1].Remove(keys[i - 1]);
        }

        static object Get(string[] keys)
        {
            object node = root;
            foreach (string key in keys)
                if (!(node is Dictionary<string, object> dict && dict.TryGetValue(key, out node)))
                    return null;
            return node;
        }

        // Plain values as the database holds them: objects as Dictionary<string, object>,
        // whole numbers as long, other numbers as double, strings, bools; null for nothing.
        static object Normalize(object value, long now)
        {
            switch (value)
            {
                case null: return null;
                case string s: return s;
                case bool b: return b;
                case IDictionary<string, object> dict:
                    if (dict.Count == 1 && dict.TryGetValue(".sv", out object sv) && "timestamp".Equals(sv))
                        return now;
                    var copy = new Dictionary<string, object>();
                    foreach (KeyValuePair<string, object> entry in dict)
                    {
                        object v = Normalize(entry.Value, now);
                        if (v != null)
                            copy[entry.Key] = v;
                    }
                    return copy.Count == 0 ? null : copy;
                case double d:
                    return d == Math.Floor(d) && Math.Abs(d) < 9e15 ? (object)(long)d : d;
                default: return Convert.ToInt64(value);
            }
        }

        internal static object FromJson(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    return e.EnumerateObject().ToDictionary(p => p.Name, p => FromJson(p.Value));
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        static object Copy(object value) => value is Dictionary<string, object> dict
            ? dict.ToDictionary(p => p.Key, p => Copy(p.Value)) : value;

        // Firebase's ordering of values: null, false/true, numbers, strings, objects.
        static int Rank(object v) => v == null ? 0 : v is bool ? 1 : v is long || v is double ? 2 : v is string ? 3 : 4;

        static List<string> Matching(Query query, Dictionary<string, object> children)
        {
            var keys = new List<string>();
            if (children == null)
                return keys;
            string[] orderKeys = query.OrderBy == null ? null : Split(query.OrderBy);
            Func<string, object> order = key => orderKeys == null ? null
                : orderKeys.Aggregate(children[key], (n, k) => n is Dictionary<string, object> d && d.TryGetValue(k, out object c) ? c : null);
            return children.Keys
                .Where(k => query.Start == null || Rank(order(k)) > 2 || (Rank(order(k)) == 2 && Convert.ToDouble(order(k)) >= query.Start))
                .OrderBy(k => Rank(order(k)))
                .ThenBy(k => Rank(order(k)) == 2 ? Convert.ToDouble(order(k)) : 0)
                .ThenBy(k => order(k) as string, StringComparer.Ordinal)
                .ThenBy(k => k, StringComparer.Ordinal)
                .ToList();
        }

        static void OnFrame()
        {
            sincePoll += EngineHost.FrameStep;
            if (sincePoll >= 1f)
            {
                sincePoll = 0;
                Refresh();
            }
            if (!dirty)
                return;
            dirty = false;
            foreach (Listener l in listeners.ToArray())
            {
                if (!listeners.Contains(l))
                    continue;
                object value = Get(l.Query.Keys);
                if (l.Value)
                {
                    string json = JsonSerializer.Serialize(value);
                    if (json == l.LastJson)
                        continue;
                    l.LastJson = json;
                    ((EventHandler<ValueChangedEventArgs>)l.Handler)(l.Query, new ValueChangedEventArgs(new DataSnapshot(Copy(value))));
                    continue;
                }
                var children = value as Dictionary<string, object>;
                List<string> matching = Matching(l.Query, children);
                l.Seen.IntersectWith(matching);
                foreach (string key in matching)
                {
                    if (!l.Seen.Add(key) || !listeners.Contains(l))
                        continue;
                    object child = Get(l.Query.Keys.Append(key).ToArray());
                    if (child != null)
                        ((EventHandler<ChildChangedEventArgs>)l.Handler)(l.Query, new ChildChangedEventArgs(new DataSnapshot(Copy(child))));
                }
            }
        }

        // A 20-character key: 8 characters of millisecond time, then 12 random ones that count up
        // within the same millisecond, so keys sort in the order they were made.
        internal static string PushKey()
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            if (now == lastPushTime)
            {
                int i = 11;
                for (; lastPushRandom[i] == 63; i--)
                    lastPushRandom[i] = 0;
                lastPushRandom[i]++;
            }
            else
            {
                lastPushTime = now;
                for (int i = 0; i < 12; i++)
                    lastPushRandom[i] = random.Next(64);
            }
            var key = new char[20];
            for (int i = 7; i >= 0; i--, now /= 64)
                key[i] = PushChars[(int)(now % 64)];
            for (int i = 0; i < 12; i++)
                key[8 + i] = PushChars[lastPushRandom[i]];
            return new string(key);
        }
    }
}
