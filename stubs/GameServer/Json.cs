// Plain stand-in for the game's REST server: a small JSON reader and writer for its requests,
// replies and state files. The reader falls back to a lenient reading, because the client prints
// strings unescaped (see Str).
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using D = System.Collections.Generic.Dictionary<string, object>;

namespace GameServer
{
    internal static class Json
    {
        // Objects become D, arrays List<object>, numbers long or double; null when unreadable.
        // Read strictly first; if that fails (a raw quote inside a value), read again leniently.
        public static object Parse(string s)
        {
            if (string.IsNullOrEmpty(s)) return null;
            foreach (bool lenient in new[] { false, true })
            {
                try
                {
                    int i = 0;
                    object v = Value(s, ref i, lenient);
                    Skip(s, ref i);
                    if (i == s.Length) return v;
                }
                catch (System.Exception)
                {
                }
            }
            return null;
        }

        // Writes without escaping non-ASCII; only '"', '\' and control characters are escaped.
        public static string Write(object v)
        {
            var sb = new StringBuilder();
            Write(sb, v);
            return sb.ToString();
        }

        static object Value(string s, ref int i, bool lenient)
        {
            Skip(s, ref i);
            char c = s[i];
            if (c == '{')
            {
                var d = new D();
                i++;
                Skip(s, ref i);
                if (s[i] == '}') { i++; return d; }
                while (true)
                {
                    Skip(s, ref i);
                    string key = Str(s, ref i, lenient, true);
                    Expect(s, ref i, ':');
                    d[key] = Value(s, ref i, lenient);
                    Skip(s, ref i);
                    if (s[i] == '}') { i++; return d; }
                    Expect(s, ref i, ',');
                }
            }
            if (c == '[')
            {
                var l = new List<object>();
                i++;
                Skip(s, ref i);
                if (s[i] == ']') { i++; return l; }
                while (true)
                {
                    l.Add(Value(s, ref i, lenient));
                    Skip(s, ref i);
                    if (s[i] == ']') { i++; return l; }
                    Expect(s, ref i, ',');
                }
            }
            if (c == '"') return Str(s, ref i, lenient, false);
            int start = i;
            while (i < s.Length && ",}] \t\r\n".IndexOf(s[i]) < 0) i++;
            string t = s.Substring(start, i - start);
            if (t == "true") return true;
            if (t == "false") return false;
            if (t == "null") return null;
            if (long.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out long n)) return n;
            return double.Parse(t, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        static void Expect(string s, ref int i, char c)
        {
            Skip(s, ref i);
            if (s[i] != c) throw new System.FormatException("'" + c + "' expected at " + i);
            i++;
        }

        // Strictly, a raw quote ends the string. Leniently, it ends a key only before ':', and a
        // value only before '}', ']', the end, or ',' and the next key's quote.
        static string Str(string s, ref int i, bool lenient, bool key)
        {
            if (s[i] != '"') throw new System.FormatException("string expected at " + i);
            i++;
            var sb = new StringBuilder();
            while (i < s.Length)
            {
                char c = s[i++];
                if (c == '\\' && i < s.Length)
                {
                    char e = s[i++];
                    switch (e)
                    {
                        case '"': case '\\': case '/': sb.Append(e); break;
                        case 'n': sb.Append('\n'); break;
                        case 't': sb.Append('\t'); break;
                        case 'r': sb.Append('\r'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u' when i + 4 <= s.Length && int.TryParse(s.Substring(i, 4), NumberStyles.HexNumber, null, out int u):
                            sb.Append((char)u);
                            i += 4;
                            break;
                        default: sb.Append('\\').Append(e); break;
                    }
                    continue;
                }
                if (c == '"' && (!lenient || Ends(s, i, key))) return sb.ToString();
                sb.Append(c);
            }
            throw new System.FormatException("unterminated string");
        }

        static bool Ends(string s, int i, bool key)
        {
            Skip(s, ref i);
            if (key) return i < s.Length && s[i] == ':';
            if (i >= s.Length || s[i] == '}' || s[i] == ']') return true;
            if (s[i] != ',') return false;
            i++;
            Skip(s, ref i);
            return i < s.Length && s[i] == '"';
        }

        static void Skip(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
        }

        static void Write(StringBuilder sb, object v)
        {
            switch (v)
            {
                case null: sb.Append("null"); break;
                case bool b: sb.Append(b ? "true" : "false"); break;
                case string s: WriteStr(sb, s); break;
                case D d:
                    sb.Append('{');
                    bool first = true;
                    foreach (var kv in d)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        WriteStr(sb, kv.Key);
                        sb.Append(':');
                        Write(sb, kv.Value);
                    }
                    sb.Append('}');
                    break;
                case IEnumerable<object> l:
                    sb.Append('[');
                    bool firstItem = true;
                    foreach (object x in l)
                    {
                        if (!firstItem) sb.Append(',');
                        firstItem = false;
                        Write(sb, x);
                    }
                    sb.Append(']');
                    break;
                case double x: sb.Append(x.ToString("R", CultureInfo.InvariantCulture)); break;
                default: sb.Append(System.Convert.ToString(v, CultureInfo.InvariantCulture)); break;
            }
        }

        static void WriteStr(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            }
            sb.Append('"');
        }
    }
}
