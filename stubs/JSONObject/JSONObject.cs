// Stand-in for the Unity JSONObject library (JSONObject.cs, global namespace): a small working
// replacement with the real library's semantics: raw strings (no escape decoding on parse, no
// escaping on print), integers kept in i, f returns n, AddField never replaces, SetField removes
// then appends, a new empty object has an empty list. [Serializable] because the game writes JSONObject graphs with BinaryFormatter.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

[Serializable]
public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public Type type = Type.NULL;
    public List<JSONObject> list;
    public List<string> keys;
    public string str;
    public float n;
    public bool useInt;
    public long i;
    public bool b;

    public JSONObject() { list = new List<JSONObject>(); }

    /// <summary>
    /// maxDepth, storeExcessLevels and strict are ignored in this stub, so nesting is parsed to any
    /// depth and input is never rejected as not strict; the library limits parsing at maxDepth.
    /// </summary>
    public JSONObject(string str, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
    {
        if (string.IsNullOrEmpty(str)) return;
        int pos = 0;
        ParseValue(this, str, ref pos);
    }

    public JSONObject(Dictionary<string, string> dic)
    {
        type = Type.OBJECT;
        keys = new List<string>();
        list = new List<JSONObject>();
        foreach (KeyValuePair<string, string> kv in dic)
        {
            keys.Add(kv.Key);
            list.Add(StringObject(kv.Value));
        }
    }

    public JSONObject(JSONObject[] objs)
    {
        type = Type.ARRAY;
        list = new List<JSONObject>(objs);
    }

    public float f { get { return n; } }

    public int Count { get { return list == null ? -1 : list.Count; } }

    public JSONObject this[int index]
    {
        get { return list != null && index >= 0 && index < list.Count ? list[index] : null; }
    }

    public JSONObject this[string index]
    {
        get { return GetField(index); }
    }

    static JSONObject StringObject(string val) { return new JSONObject { type = Type.STRING, str = val }; }
    static JSONObject LongObject(long val) { return new JSONObject { type = Type.NUMBER, i = val, n = val, useInt = true }; }

    public void Add(JSONObject obj)
    {
        if (obj == null) return;
        if (type != Type.ARRAY)
        {
            type = Type.ARRAY;
            if (list == null) list = new List<JSONObject>();
        }
        list.Add(obj);
    }

    public void AddField(string name, JSONObject obj)
    {
        if (obj == null) return;
        if (type != Type.OBJECT)
        {
            if (keys == null) keys = new List<string>();
            if (type == Type.ARRAY) { for (int k = 0; k < list.Count; k++) keys.Add(k + ""); }
            else if (list == null) list = new List<JSONObject>();
            type = Type.OBJECT;
        }
        keys.Add(name);
        list.Add(obj);
    }

    public void AddField(string name, string val) { AddField(name, StringObject(val)); }
    public void AddField(string name, int val) { AddField(name, LongObject(val)); }
    public void AddField(string name, long val) { AddField(name, LongObject(val)); }
    public void AddField(string name, float val) { AddField(name, new JSONObject { type = Type.NUMBER, n = val }); }
    public void AddField(string name, bool val) { AddField(name, new JSONObject { type = Type.BOOL, b = val }); }

    public void SetField(string name, string val) { SetField(name, StringObject(val)); }
    public void SetField(string name, int val) { SetField(name, LongObject(val)); }

    public void SetField(string name, JSONObject obj)
    {
        if (HasField(name))
        {
            list.Remove(GetField(name));
            keys.Remove(name);
        }
        AddField(name, obj);
    }

    public JSONObject GetField(string name)
    {
        if (type == Type.OBJECT)
            for (int k = 0; k < keys.Count; k++)
                if (keys[k] == name) return list[k];
        return null;
    }

    public bool HasField(string name)
    {
        return type == Type.OBJECT && keys.Contains(name);
    }

    public Dictionary<string, string> ToDictionary()
    {
        if (type != Type.OBJECT) return null;
        Dictionary<string, string> result = new Dictionary<string, string>();
        for (int k = 0; k < list.Count; k++)
        {
            JSONObject val = list[k];
            // Nested objects, arrays and nulls are left out silently here; the library logs a
            // warning for each value it omits from the dictionary.
            switch (val.type)
            {
                case Type.STRING: result.Add(keys[k], val.str); break;
                case Type.NUMBER: result.Add(keys[k], val.n.ToString(CultureInfo.InvariantCulture)); break;
                case Type.BOOL: result.Add(keys[k], val.b + ""); break;
            }
        }
        return result;
    }

    // The game never prints pretty.
    public string Print(bool pretty = false)
    {
        StringBuilder sb = new StringBuilder();
        Stringify(sb);
        return sb.ToString();
    }

    public override string ToString() { return Print(); }

    void Stringify(StringBuilder sb)
    {
        switch (type)
        {
            case Type.STRING: sb.Append('"').Append(str).Append('"'); break;
            case Type.NUMBER: sb.Append(useInt ? i.ToString(CultureInfo.InvariantCulture) : n.ToString(CultureInfo.InvariantCulture)); break;
            case Type.BOOL: sb.Append(b ? "true" : "false"); break;
            case Type.NULL: sb.Append("null"); break;
            case Type.OBJECT:
            case Type.ARRAY:
                bool obj = type == Type.OBJECT;
                sb.Append(obj ? '{' : '[');
                for (int k = 0; k < list.Count; k++)
                {
                    if (k > 0) sb.Append(',');
                    if (obj) sb.Append('"').Append(keys[k]).Append("\":");
                    list[k].Stringify(sb);
                }
                sb.Append(obj ? '}' : ']');
                break;
        }
    }

    // Parsing. A string runs from '"' to the next '"' not preceded by a backslash; its contents are kept as they are.
    static bool IsSpace(char c) { return c == ' ' || c == '\r' || c == '\n' || c == '\t' || c == '\uFEFF'; }

    static void SkipSpace(string s, ref int pos) { while (pos < s.Length && IsSpace(s[pos])) pos++; }

    static string ReadString(string s, ref int pos)
    {
        int start = ++pos;
        while (pos < s.Length && !(s[pos] == '"' && s[pos - 1] != '\\')) pos++;
        string result = s.Substring(start, pos - start);
        if (pos < s.Length) pos++;
        return result;
    }

    static void ParseValue(JSONObject o, string s, ref int pos)
    {
        SkipSpace(s, ref pos);
        if (pos >= s.Length) return;
        char c = s[pos];
        if (c == '"')
        {
            o.type = Type.STRING;
            o.str = ReadString(s, ref pos);
        }
        else if (c == '{' || c == '[')
        {
            bool obj = c == '{';
            char close = obj ? '}' : ']';
            o.type = obj ? Type.OBJECT : Type.ARRAY;
            o.list = new List<JSONObject>();
            if (obj) o.keys = new List<string>();
            pos++;
            while (true)
            {
                SkipSpace(s, ref pos);
                if (pos >= s.Length) return;
                if (s[pos] == close) { pos++; return; }
                if (s[pos] == ',') { pos++; continue; }
                if (obj)
                {
                    string key = s[pos] == '"' ? ReadString(s, ref pos) : ReadToken(s, ref pos);
                    SkipSpace(s, ref pos);
                    if (pos < s.Length && s[pos] == ':') pos++;
                    o.keys.Add(key);
                }
                JSONObject child = new JSONObject();
                ParseValue(child, s, ref pos);
                o.list.Add(child);
            }
        }
        else
        {
            string token = ReadToken(s, ref pos);
            if (string.Equals(token, "true", StringComparison.OrdinalIgnoreCase)) { o.type = Type.BOOL; o.b = true; }
            else if (string.Equals(token, "false", StringComparison.OrdinalIgnoreCase)) { o.type = Type.BOOL; o.b = false; }
            else if (float.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out float num))
            {
                o.type = Type.NUMBER;
                o.n = num;
                if (!token.Contains(".") && long.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l))
                {
                    o.i = l;
                    o.useInt = true;
                }
            }
        }
    }

    static string ReadToken(string s, ref int pos)
    {
        int start = pos;
        while (pos < s.Length && s[pos] != ',' && s[pos] != '}' && s[pos] != ']' && s[pos] != ':' && !IsSpace(s[pos])) pos++;
        return s.Substring(start, pos - start);
    }
}
