// Plain stand-in for the game's REST server: the multiplayer games (mpgame/*). One record per game
// in server-games.json; pm/opm hold each player's public info plus that player's own rack (rc)
// and results-viewed flag (rs). A reply shows the game from the requester's view: pm is always
// player 1 (pid) as the client reads it, and the other player's rack is blank unless it is a bot.
using System;
using System.Collections.Generic;
using System.Linq;
using D = System.Collections.Generic.Dictionary<string, object>;

namespace GameServer
{
    public static partial class RestServer
    {
        static string StartGame(D d)
        {
            string me = S(d, "refid"), pid = S(d, "pid"), oid = S(d, "oid");
            if (pid == "" || (me != pid && me != oid)) return null;
            D games = Load("games");
            string id = "g" + (games.Count + 1);
            var g = new D
            {
                { "id", id }, { "b", false }, { "go", false }, { "gr", "" }, { "lp", 0L }, { "lpb", "" },
                { "pid", pid }, { "oid", oid }, { "pm", NewRecord() }, { "opm", NewRecord() },
                { "lb", "" }, { "gs", 0L }, { "ni", "" }, { "tc", 0L }, { "ver", "2" },
            };
            Apply(g, d, me, true);
            Own(g, me)["rs"] = TB(S(d, "rs"));
            Moved(g, me);
            games[id] = g;
            Save("games", games);
            return Ok("mpGame", "start", new D { { "mpGame", Json.Write(View(g, me)) } });
        }

        // updateGame / completeGame: the client's state is taken when it is a move (higher tc), the
        // end of the game, or the acceptance of a pending challenge; a move or the end goes to the
        // opponent as a gameData push (Queue skips bots: they are no users). Otherwise the reply
        // carries the server's game (rj true: the client should redraw from it).
        static string UpdateGame(D d, string replyAction)
        {
            string me = S(d, "refid");
            D games = Load("games");
            if (!(games.TryGetValue(S(d, "id"), out object found) && found is D g) || (me != S(g, "pid") && me != S(g, "oid")))
                return null;
            bool move = !B(g, "go") && (L(d, "tc") > L(g, "tc") || TB(S(d, "go")));
            bool take = move || (!B(g, "go") && L(g, "gs") == 0 && L(d, "gs") == 3);
            if (take)
            {
                Apply(g, d, me, false);
                Moved(g, me);
            }
            D own = Own(g, me);
            own["rs"] = B(own, "rs") || TB(S(d, "rs"));
            Save("games", games);
            if (move)
            {
                string other = S(g, "pid") == me ? S(g, "oid") : S(g, "pid");
                D pushes = Load("pushes");
                Queue(Load("users"), pushes, other, new D { { "gameData", Json.Write(View(g, other)) } });
                Save("pushes", pushes);
            }
            D view = View(g, me);
            if (replyAction == "updategame") view["rj"] = !take;
            return Ok("mpGame", replyAction, new D { { "mpGame", Json.Write(view) } });
        }

        static string FetchGame(D d)
        {
            string me = S(d, "refid");
            if (!(Load("games").TryGetValue(S(d, "gameid"), out object found) && found is D g) || (me != S(g, "pid") && me != S(g, "oid")))
                return null;
            return Ok("mpGame", "fetchGame", new D { { "mpGame", Json.Write(View(g, me)) } });
        }

        // openGames: the user's games not over; completedGames: the latest gc games that are over.
        static string ListGames(D d, bool over)
        {
            string rid = S(d, "rid");
            var mine = Load("games").Values.OfType<D>()
                .Where(g => (S(g, "pid") == rid || S(g, "oid") == rid) && B(g, "go") == over)
                .OrderByDescending(g => L(g, "lp"));
            var views = (over ? mine.Take((int)(L(d, "gc") > 0 ? L(d, "gc") : 10)) : mine).Select(g => (object)View(g, rid)).ToList();
            return Ok("mpGame", over ? "completedGames" : "openGames", new D { { "mpGames", views.Count == 0 ? "null" : Json.Write(views) } });
        }

        // Copies the state the client sent (game object fields as text, pm/opm as escaped JSON).
        static void Apply(D g, D d, string me, bool start)
        {
            bool bot = TB(S(d, "b"));
            g["b"] = bot;
            g["go"] = TB(S(d, "go"));
            foreach (string k in new[] { "gr", "lpb", "lb", "ni" }) g[k] = S(d, k);
            g["tc"] = L(d, "tc");
            long gs = L(d, "gs");
            if (start) g["gs"] = gs == 5 && !bot ? 0L : gs;            // a new challenge is pending
            else if (gs != 5 && !(gs == 0 && L(g, "gs") != 0)) g["gs"] = gs; // a stale 0 never undoes an accept
            CopyInfo((D)g["pm"], Json.Parse(S(d, "pm")) as D);
            CopyInfo((D)g["opm"], Json.Parse(S(d, "opm")) as D);
            Own(g, me)["rc"] = S(d, "rc");
            if (bot) Other(g, me)["rc"] = S(d, "br");
            else if (start) Other(g, me)["rc"] = S(d, "orc");
        }

        static void CopyInfo(D record, D sent)
        {
            if (sent == null) return;
            foreach (string k in new[] { "nm", "fid", "wl", "sl" }) record[k] = S(sent, k);
            record["sc"] = L(sent, "sc");
        }

        // A move: lp becomes now (always later than before, so opponents see it as newer), and the
        // mover's last-played time (getPlayerStatus) too.
        static void Moved(D g, string me)
        {
            g["lp"] = Math.Max(Now(), L(g, "lp") + 1);
            D users = Load("users");
            if (users.TryGetValue(me, out object u))
            {
                ((D)u)["lp"] = Now();
                Save("users", users);
            }
        }

        static D View(D g, string me)
        {
            var view = new D(g);
            foreach (string k in new[] { "pm", "opm" })
            {
                var record = new D((D)g[k]);
                if (!B(g, "b") && S(g, k == "pm" ? "pid" : "oid") != me) record["rc"] = "";
                view[k] = record;
            }
            return view;
        }

        static D NewRecord()
        {
            return new D { { "nm", "" }, { "fid", "" }, { "sc", 0L }, { "wl", "" }, { "sl", "" }, { "rc", "" }, { "rs", false } };
        }

        static D Own(D g, string me) => (D)g[S(g, "pid") == me ? "pm" : "opm"];
        static D Other(D g, string me) => (D)g[S(g, "pid") == me ? "opm" : "pm"];
        static bool TB(string text) => string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
    }
}
