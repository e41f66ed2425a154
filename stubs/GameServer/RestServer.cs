// Plain stand-in for the game's REST server (every host's "/rest" address, and the quest files).
// Requests are "data=<form-encoded JSON>" bodies; replies are
// {"s":true,"c":...,"a":...,"d":{...}} with the fields the client's handlers read. Everything comes
// from what clients sent, kept in JSON files under StandIns.Settings.ServersDir (re-read on every
// request), or from ServersDir/server-settings.json (experiments, runtime values, quest version).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using D = System.Collections.Generic.Dictionary<string, object>;

namespace GameServer
{
    public static partial class RestServer
    {
        static readonly object Gate = new object();
        static readonly string[] StatKeys = { "tws", "twp", "hs", "dgc", "lgc", "wgc", "bw", "bws", "avg" };

        public static string Handle(string method, string url, string body)
        {
            bool rest = url.Contains("/rest");
            bool questFile = url.Contains("/quests/") && (url.EndsWith("cur_quests.json") || url.EndsWith("all_quests.json"));
            if (!rest && !questFile) return null;
            lock (Gate)
            {
                if (!rest) return QuestFile(url.EndsWith("cur_quests.json") ? "cur_quests" : "all_quests");
                D req = Json.Parse(RequestData(body)) as D;
                string c = S(req, "c"), a = S(req, "a");
                D d = (req != null && req.TryGetValue("d", out object dv) ? dv as D : null) ?? new D();
                string reply = Route(c + "/" + a, d);
                return reply ?? Json.Write(new D { { "s", false }, { "c", c }, { "a", a }, { "d", new D() } });
            }
        }

        public static List<Dictionary<string, string>> TakePushes(string pushToken)
        {
            var taken = new List<Dictionary<string, string>>();
            lock (Gate)
            {
                D pushes = Load("pushes");
                if (string.IsNullOrEmpty(pushToken) || !(pushes.TryGetValue(pushToken, out object q) && q is List<object> list))
                    return taken;
                foreach (D push in list.OfType<D>())
                    taken.Add(push.ToDictionary(kv => kv.Key, kv => S(push, kv.Key)));
                pushes.Remove(pushToken);
                Save("pushes", pushes);
            }
            return taken;
        }

        static string RequestData(string body)
        {
            foreach (string part in (body ?? "").Split('&'))
                if (part.StartsWith("data=")) return WebUtility.UrlDecode(part.Substring(5));
            return null;
        }

        static string Route(string action, D d)
        {
            switch (action)
            {
                case "user/login": return Login(d);
                case "game/save": return SaveGame(d);
                case "game/randomPlayers": return RandomPlayers(d);
                case "game/uniqueId": return UniqueId();
                case "game/pushNotif": return Push(d, "pushNotif");
                case "game/nudge": return Push(d, "nudge");
                case "game/notifyFriends": return Push(d, "notifyFriends");
                case "game/getPlayerStatus": return PlayerStatus(d);
                case "game/getGamesObj": return GamesObj(d);
                case "mpgame/start": return StartGame(d);
                case "mpgame/updateGame": return UpdateGame(d, "updategame");
                case "mpgame/completeGame": return UpdateGame(d, "completeGame");
                case "mpgame/fetchGame": return FetchGame(d);
                case "mpgame/openGames": return ListGames(d, false);
                case "mpgame/completedGames": return ListGames(d, true);
                case "exp/fetch": return FetchExperiments(d);
                case "exp/update": return UpdateExperiments(d);
                case "psfriends/sync2": return PsFriends(d);
                case "runtime/getRuntime": return RuntimeValues();
                case "track/sync": return TrackSync(d);
                case "quests/checkVersion": return Ok("quests", "checkVersion", new D { { "v", L(Settings(), "questsVersion") } });
                default: return null;
            }
        }

        // user/login: a Facebook user is found by fbId, a guest by refId or deviceHash; a new one
        // gets its RefId here. A guest that logs in with Facebook becomes that Facebook user, a new
        // account: its game loses its last save, so the next save is the account's first.
        static string Login(D d)
        {
            D users = Load("users");
            string fbId = S(d, "fbId"), refId = S(d, "refId"), deviceHash = S(d, "deviceHash");
            D u = fbId == "" ? null : users.Values.OfType<D>().FirstOrDefault(x => S(x, "Fbid") == fbId);
            if (u == null && users.TryGetValue(refId, out object known) && (fbId == "" || S(known, "Fbid") == "")) u = (D)known;
            if (u == null && deviceHash != "")
                u = users.Values.OfType<D>().FirstOrDefault(x => S(x, "deviceHash") == deviceHash && S(x, "Fbid") == "");
            if (u == null)
            {
                string id = "u" + (users.Count + 1);
                u = new D
                {
                    { "RefId", id }, { "Name", "" }, { "Email", "" }, { "Gender", "" }, { "Fbid", "" }, { "ad", "" },
                    { "Created", Now() }, { "deviceHash", Hash("device:" + id + ":" + S(d, "curDevice")) },
                };
                users[id] = u;
            }
            if (fbId != "" && S(u, "Fbid") == "" && u.TryGetValue("game", out object ug) && ug is D game)
                game.Remove("ls");
            if (fbId != "") u["Fbid"] = fbId;
            // The Facebook name is the one the Facebook stand-in signs in with.
            string fbName = fbId != "" && fbId == StandIns.Settings.FbUserId ? StandIns.Settings.FbUserName : null;
            if (!string.IsNullOrEmpty(fbName)) u["Name"] = fbName;
            else if (S(u, "Name") == "") u["Name"] = S(d, "name");
            if (S(d, "email") != "") u["Email"] = S(d, "email");
            if (S(d, "gender") != "") u["Gender"] = S(d, "gender");
            if (S(d, "advertiserId") != "") u["ad"] = S(d, "advertiserId");
            u["curDevice"] = S(d, "curDevice");
            u["infoHash"] = Hash(string.Join(":", S(u, "RefId"), S(u, "Name"), S(u, "Email"), S(u, "Gender"), S(u, "Fbid")));
            Save("users", users);

            var profile = new D
            {
                { "RefId", S(u, "RefId") }, { "Name", S(u, "Name") }, { "Email", S(u, "Email") }, { "Gender", S(u, "Gender") },
                { "Fbid", S(u, "Fbid") }, { "ad", S(u, "ad") }, { "Created", L(u, "Created") },
            };
            return Ok("user", "save", new D
            {
                { "user", Json.Write(profile) }, { "additionalInfoHash", "" },
                { "deviceHash", S(u, "deviceHash") }, { "infoHash", S(u, "infoHash") },
            });
        }

        // game/save: stores pushid, name and statistics. The server's statistics win (syncAhead)
        // when the client's lastsync is older than the server's last save, e.g. after a new login or
        // on a second phone, but not when that save came from the same device with the same
        // lastsync: the saves one client sends together (at launch) all keep their statistics.
        // The account's first save answers ls == c (a first login: the client notifies its friends).
        static string SaveGame(D d)
        {
            D users = Load("users");
            if (!(users.TryGetValue(S(d, "refid"), out object found) && found is D u)) return null;
            long now = Now();
            if (S(d, "pushid") != "") u["pushid"] = S(d, "pushid");
            if (S(d, "pname") != "") u["Name"] = S(d, "pname");
            if (S(d, "co") != "") u["co"] = S(d, "co");
            D g = u.TryGetValue("game", out object go) ? go as D : null;
            string by = S(u, "curDevice") + ":" + L(d, "lastsync");
            bool ahead = g != null && L(d, "lastsync") < L(g, "ls") && S(g, "by") != by;
            if (g == null)
                u["game"] = g = new D { { "c", now } };
            g["ls"] = g.ContainsKey("ls") ? Math.Max(now, L(g, "c") + 1) : L(g, "c");
            g["by"] = by;
            if (!ahead)
                foreach (string k in StatKeys) g[k] = L(d, k);
            Save("users", users);

            var game = new D { { "refid", S(u, "RefId") }, { "c", L(g, "c") }, { "ls", L(g, "ls") } };
            foreach (string k in StatKeys) game[k] = L(g, k);
            return Ok("game", "sync", new D { { "syncAhead", ahead ? "True" : "False" }, { "game", Json.Write(game) } });
        }

        static string RandomPlayers(D d)
        {
            string me = S(d, "refid");
            var players = Load("users").Values.OfType<D>()
                .Where(u => S(u, "RefId") != me && S(u, "Name") != "")
                .Select(u => (object)new D { { "n", S(u, "Name") }, { "fb", S(u, "Fbid") }, { "r", S(u, "RefId") } })
                .ToList();
            return Ok("game", "randomPlayers", new D { { "plArr", Json.Write(players) } });
        }

        static string UniqueId()
        {
            D counters = Load("counters");
            long n = L(counters, "guest") + 1;
            counters["guest"] = n;
            Save("counters", counters);
            return Ok("game", "uniqueId", new D { { "user", "Guest" + n } });
        }

        // pushNotif (chat), nudge and notifyFriends queue an FCM data push for each recipient that
        // has sent a pushid with game/save.
        static string Push(D d, string action)
        {
            D users = Load("users");
            D pushes = Load("pushes");
            if (action == "notifyFriends")
            {
                string name = users.TryGetValue(S(d, "refid"), out object sender) && S(sender, "Name") != "" ? S(sender, "Name") : S(d, "name");
                var notify = new D { { "name", name }, { "fbid", S(d, "fbid") }, { "refid", S(d, "refid") } };
                foreach (string r in S(d, "refIds").Split(',', StringSplitOptions.RemoveEmptyEntries))
                    Queue(users, pushes, r, new D { { "notifyData", Json.Write(notify) } });
            }
            else if (action == "nudge")
                Queue(users, pushes, S(d, "push_refid"), new D { { "nudgeData", S(d, "data") } });
            else // The client has no data key for a plain message: it goes to the local-notification handler.
                Queue(users, pushes, S(d, "push_refid"), new D { { "notifType", "chat" }, { "message", S(d, "message") }, { "refId", S(d, "refid") } });
            Save("pushes", pushes);
            return Ok("game", action, new D());
        }

        static void Queue(D users, D pushes, string refId, D data)
        {
            string token = users.TryGetValue(refId, out object u) ? S(u, "pushid") : "";
            if (token == "") return;
            if (!(pushes.TryGetValue(token, out object q) && q is List<object> list)) pushes[token] = list = new List<object>();
            list.Add(data);
        }

        static string PlayerStatus(D d)
        {
            D users = Load("users");
            var arr = S(d, "refids").Split(',').Where(users.ContainsKey)
                .Select(r => (object)new D { { "r", r }, { "lp", L(users[r], "lp") } }).ToList();
            return Ok("game", "getPlayerStatus", new D { { "plArr", Json.Write(arr) } });
        }

        static string GamesObj(D d)
        {
            D users = Load("users");
            var arr = new List<object>();
            foreach (string r in S(d, "rids").Split(',').Where(users.ContainsKey))
            {
                D u = (D)users[r];
                D g = u.TryGetValue("game", out object go) ? go as D : null;
                var p = new D { { "refid", r }, { "fbid", S(u, "Fbid") } };
                foreach (string k in StatKeys) p[k] = L(g, k);
                arr.Add(p);
            }
            return Ok("game", "getGamesObj", new D { { "games", Json.Write(arr) } });
        }

        // exp/fetch: the experiments from the settings file, as
        // "name:version:gaDim:androidSwitch:iosSwitch:[p0,p1,...]" joined by ';', plus the user's
        // stored allocations.
        static string FetchExperiments(D d)
        {
            D settings = Settings();
            var exps = new List<string>();
            foreach (D e in (settings.TryGetValue("experiments", out object list) ? list as List<object> : null)?.OfType<D>() ?? Enumerable.Empty<D>())
            {
                var probs = ((e.TryGetValue("variants", out object v) ? v as List<object> : null) ?? new List<object>())
                    .Select(p => Convert.ToDouble(p).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture));
                exps.Add(string.Join(":", S(e, "name"), L(e, "version"), L(e, "gaDim"), L(e, "androidSwitch"), L(e, "iosSwitch"), "[" + string.Join(",", probs) + "]"));
            }
            string me = S(d, "refid");
            D users = Load("users");
            string allocations = users.TryGetValue(me, out object u) ? S(u, "exp") : "";
            long lastUpdate = new DateTimeOffset(File.GetLastWriteTimeUtc(SettingsPath)).ToUnixTimeSeconds();
            return Ok("exp", "sync", new D
            {
                { "refid", me }, { "lastUpdate", lastUpdate.ToString() },
                { "userExp", Json.Write(new D { { "RefId", me }, { "Experiment", allocations } }) },
                { "exp", string.Join(";", exps) },
            });
        }

        static string UpdateExperiments(D d)
        {
            D users = Load("users");
            if (users.TryGetValue(S(d, "refid"), out object u))
            {
                ((D)u)["exp"] = S(d, "userExp");
                Save("users", users);
            }
            return Ok("exp", "update", new D());
        }

        // psfriends/sync2: every other user who has logged in with Facebook, "name,refId,fbId;...".
        static string PsFriends(D d)
        {
            string me = S(d, "refId");
            var friends = Load("users").Values.OfType<D>()
                .Where(u => S(u, "Fbid") != "" && S(u, "RefId") != me)
                .Select(u => S(u, "Name").Replace(',', ' ').Replace(';', ' ') + "," + S(u, "RefId") + "," + S(u, "Fbid"));
            return Ok("psfriends", "sync", new D { { "psfriends", Json.Write(new D { { "Friends", string.Join(";", friends) } }) } });
        }

        static string RuntimeValues()
        {
            D values = Settings().TryGetValue("runtime", out object r) ? r as D : null;
            string list = string.Join(";", (values ?? new D()).Select(kv => kv.Key + "," + S(values, kv.Key)));
            return Ok("runtime", "sync", new D { { "runtime", Json.Write(new D { { "r", list } }) } });
        }

        // track/sync: the entries are appended to server-tracking.log; savedCount is how many arrived.
        static string TrackSync(D d)
        {
            string[] entries = S(d, "tr").Split('^', StringSplitOptions.RemoveEmptyEntries);
            File.AppendAllLines(Path.Combine(StandIns.Settings.ServersDir, "server-tracking.log"), entries);
            string tid = S(d, "tid") == "" ? "0" : S(d, "tid");
            return Ok("track", "sync", new D { { "lastSync", Now() }, { "trackId", tid }, { "savedCount", S(d, "tr").Count(ch => ch == '^').ToString() } });
        }

        // The quest files the client downloads (Quests.cs); kept as ServersDir/server-<name>.json.
        static string QuestFile(string name)
        {
            string path = Path.Combine(StandIns.Settings.ServersDir, "server-" + name + ".json");
            if (!File.Exists(path)) File.WriteAllText(path, "{\"quests\":[]}");
            return File.ReadAllText(path);
        }

        // ---- settings and state ----

        static string SettingsPath => Path.Combine(StandIns.Settings.ServersDir, "server-settings.json");

        static D Settings()
        {
            if (!File.Exists(SettingsPath)) File.WriteAllText(SettingsPath, DefaultSettings);
            return Json.Parse(File.ReadAllText(SettingsPath)) as D ?? new D();
        }

        const string DefaultSettings = @"{
  ""experiments"": [
    { ""name"": ""ftue"", ""version"": 1, ""gaDim"": 1, ""androidSwitch"": 1, ""iosSwitch"": 1, ""variants"": [0.2, 0.4, 0.4] },
    { ""name"": ""ym_order"", ""version"": 1, ""gaDim"": 2, ""androidSwitch"": 1, ""iosSwitch"": 1, ""variants"": [0.5, 0.5] }
  ],
  ""runtime"": {
    ""dtf"": ""14"", ""nbgri"": ""48"", ""nbgrc"": ""3"", ""minBotRange"": ""20"", ""maxBotRange"": ""20"",
    ""botRange"": ""20"", ""bwqb"": ""3:5:7"", ""bwqc"": ""30:35:20:15"", ""ftueMaxMoves"": ""5"",
    ""botAnimCountToShow"": ""4"", ""fbPopupMoves"": ""20"", ""fbPopupHours"": ""48""
  },
  ""questsVersion"": 1
}
";

        static D Load(string name)
        {
            string path = Path.Combine(StandIns.Settings.ServersDir, "server-" + name + ".json");
            return File.Exists(path) ? Json.Parse(File.ReadAllText(path)) as D ?? new D() : new D();
        }

        static void Save(string name, D state)
        {
            File.WriteAllText(Path.Combine(StandIns.Settings.ServersDir, "server-" + name + ".json"), Json.Write(state));
        }

        // ---- helpers ----

        static string Ok(string c, string a, D d)
        {
            return Json.Write(new D { { "s", true }, { "c", c }, { "a", a }, { "d", d } });
        }

        static string S(object obj, string key)
        {
            object v = obj is D d && d.TryGetValue(key, out object x) ? x : null;
            if (v == null) return "";
            if (v is bool b) return b ? "True" : "False";
            return Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
        }

        static long L(object obj, string key)
        {
            object v = obj is D d && d.TryGetValue(key, out object x) ? x : null;
            if (v is long n) return n;
            if (v is double f) return (long)f;
            return long.TryParse(v as string, out long p) ? p : 0;
        }

        static bool B(object obj, string key)
        {
            object v = obj is D d && d.TryGetValue(key, out object x) ? x : null;
            return v is bool b ? b : string.Equals(v as string, "true", StringComparison.OrdinalIgnoreCase);
        }

        static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        static string Hash(string text)
        {
            byte[] h = System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(text));
            return Convert.ToHexString(h).Substring(0, 16).ToLowerInvariant();
        }
    }
}
