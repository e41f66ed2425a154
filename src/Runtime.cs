/*
 * Keeps server-tuned game settings as a JSON object of string values, persisted to runtime.dat
 * together with two timestamps. Load restores the saved state, or starts a server sync when no
 * file exists; until then every property returns its default. respHandler merges a sync reply into
 * the JSON and saves it. Each scalar property parses its key on every read, so a new value takes
 * effect as soon as it arrives. When the key is absent, the property keeps its last parsed value
 * or its default.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class Runtime
{
    /// <summary>
    /// Stored under Application.persistentDataPath through Util.WriteToFile and Util.LoadFromFile.
    /// </summary>
    private const string FILENAME = "runtime.dat";

    // Cells per board side.
    public const int TileCount = 15;

    /// <summary>
    /// Time of the last successful sync reply; it is sent with each request, and Reset clears it.
    /// </summary>
    private static long lastUpdate = 0;
    private static long lastSyncStart = 0;
    /// <summary>
    /// Flat map from setting key to string value, which every property reads.
    /// </summary>
    private static JSONObject runtimeJson = new JSONObject();
    private static List<int> botMoveQualityBuckets = new List<int>();
    private static List<int> botMoveQualityChances = new List<int>();
    private static long daysToForfeit = 14;
    private static int newBotGameRepeatInterval = 48;
    private static int newBotGameRepeatCount = 3;
    private static int randomBotRange = 20;
    private static int minBotRange = 20;
    private static int maxBotRange = 20;

    private static int ftueMaxMoves = 5;

    private static int botAnimToShow = 4;
    private static int fbPopupMoves = 20;
    private static int fbPopupHours = 48;

    public static void Load()
    {
        //load from file
        object obj = Util.LoadFromFile(FILENAME);
        if (obj == null)
        {
            syncToServer();//sync since there is no file
            return;
        }

        // The file holds the dictionary written by Save, keyed json, lastSyncStart and, when
        // present, lastUpdate.
        Dictionary<string, object> runtimeData = (Dictionary<string, object>)obj;
        runtimeJson = (JSONObject)runtimeData["json"];
        lastSyncStart = (long)runtimeData["lastSyncStart"];
        if (runtimeData.ContainsKey("lastUpdate"))
            lastUpdate = (long)runtimeData["lastUpdate"];
    }

    public static void Save()
    {
        Dictionary<string, object> runtimeData = new Dictionary<string, object>();
        runtimeData.Add("json", runtimeJson);
        runtimeData.Add("lastSyncStart", lastSyncStart);
        runtimeData.Add("lastUpdate", lastUpdate);
        Util.WriteToFile(FILENAME, runtimeData);
    }

    public static void syncToServer()
    {
        bool passesLogic = Util.passesBasicSyncChecks(lastSyncStart, 100);

        JSONObject dataObj = new JSONObject();
        User.GetUserInfo(dataObj);
        dataObj.AddField("lastUpdate", lastUpdate + "");
       

        // Request envelope: d carries the user info and lastUpdate, a names the action and c the
        // handler.
        JSONObject runtimeData = new JSONObject();
        runtimeData.AddField("d", dataObj);
        runtimeData.AddField("a", "getRuntime");
        runtimeData.AddField("c", "runtime");

        Connection conn = Connection.Conn;
        // Stamped before the request goes out, so sync intervals are measured from the start of
        // each attempt.
        lastSyncStart = Util.GetCurrentTimestamp();
        Debug.Log("sending runtime request");
        conn.SendRequest("https://game-server.example:13010/rest", runtimeData);
    }

    public static void respHandler(string dataStr)
    {
        JSONObject json = new JSONObject(dataStr);
        string actionStr = json.GetField("a").str;
        bool success = json.GetField("s").b;
        if (actionStr == "sync")
        {
            if (!success)
                return;

            // A failed reply changes nothing; a successful one stamps lastUpdate before merging.
            lastUpdate = Util.GetCurrentTimestamp();
            JSONObject dataJson = json.GetField("d");
            string dataString = dataJson.GetField("runtime").str;
            // The runtime value arrives as escaped JSON text, so backslashes are stripped before
            // it is parsed again; a backslash inside a value is stripped too.
            dataString = dataString.Replace("\\", "");
            dataJson = new JSONObject(dataString);
            dataString = dataJson.GetField("r").str;
            // r holds entries such as "dtf,7;botRange,30", each split at its comma into key and
            // value. An empty piece, as after a trailing semicolon, is skipped. Keys are added or
            // overwritten but never removed.
            string[] runtimeStrings = dataString.Split(';');
            for (int i = 0; i < runtimeStrings.Length; i++)
            {
                if (runtimeStrings[i] == string.Empty || runtimeStrings[i] == null)
                    continue;
                string[] keyValuePair = runtimeStrings[i].Split(',');
                runtimeJson.SetField(keyValuePair[0], keyValuePair[1]);
            }

            Save();
        }
    }

    public static List<int> BotMoveQualityBuckets
    {
        get
        {
            // The list is parsed once and then cached. When bwqb is missing, the default is
            // returned without caching, so later reads try again.
            if (botMoveQualityBuckets.Count == 0)
            {
                if (runtimeJson.HasField("bwqb"))
                {
                    // Colon-separated, e.g. "2:4:6" gives [2, 4, 6].
                    string[] buckets = runtimeJson.GetField("bwqb").str.Split(':');
                    foreach (string bucket in buckets)
                        botMoveQualityBuckets.Add(Convert.ToInt32(bucket));
                }
                else
                {
                    Debug.Log("unable to load bot move quality bucket");
                    return new List<int> { 3, 5, 7 }; //easy, medium, hard
                }
            }

            return botMoveQualityBuckets;
        }
    }

    public static List<int> BotMoveQualityChances
    {
        get
        {
            if (botMoveQualityChances.Count == 0)
            {
                if (runtimeJson.HasField("bwqc"))
                {
                    int val = 0;
                    string[] chances = runtimeJson.GetField("bwqc").str.Split(':');
                    foreach (string chance in chances)
                    {
                        // Kept as running totals, e.g. "20:50:30" gives [20, 70, 100].
                        val += Convert.ToInt32(chance);
                        botMoveQualityChances.Add(val);
                    }

                }
                else
                    return new List<int> { 30, 65, 85, 100 }; //easy,medium,hard,perfect (30, 35, 20, 15), summed as the loaded values are
            }
            return botMoveQualityChances;
        }
    }

    public static long DaysToForfeit
    {
        get
        {
            // Convert.ToInt32 throws on a non-numeric value, so a bad dtf surfaces on this read.
            if (runtimeJson.HasField("dtf"))
                daysToForfeit = Convert.ToInt32(runtimeJson.GetField("dtf").str);
            return daysToForfeit;
        }
    }
    public static int NewBotGameRepeatInterval
    {
        get
        {
            if (runtimeJson.HasField("nbgri"))
                newBotGameRepeatInterval = Convert.ToInt32(runtimeJson.GetField("nbgri").str);
            return newBotGameRepeatInterval;
        }
    }

    public static int NewBotGameRepeatCount
    {
        get
        {
            if (runtimeJson.HasField("nbgrc"))
                newBotGameRepeatCount = Convert.ToInt32(runtimeJson.GetField("nbgrc").str);
            return newBotGameRepeatCount;
        }
    }

    //bot range from runtime
    public static int RandomBotRange
    {
        get
        {
            if (runtimeJson.HasField("botRange"))
            {
                // Re-parsed and logged on every read, not only when the value changes.
                randomBotRange = Convert.ToInt32(runtimeJson.GetField("botRange").str);
                Debug.Log("botRange is: " + randomBotRange);
            }
            return randomBotRange;
        }
    }

    //min bot range from runtime
    public static int MinBotRange
    {
        get
        {
            if (runtimeJson.HasField("minBotRange"))
            {
                minBotRange = Convert.ToInt32(runtimeJson.GetField("minBotRange").str);
                Debug.Log("botRange is: " + minBotRange);
            }
            return minBotRange;
        }
    }

    //max bot range from runtime
    public static int MaxBotRange
    {
        get
        {
            if (runtimeJson.HasField("maxBotRange"))
            {
                maxBotRange = Convert.ToInt32(runtimeJson.GetField("maxBotRange").str);
                Debug.Log("botRange is: " + maxBotRange);
            }
            return maxBotRange;
        }
    }

    //reset time stamps
    public static void Reset()
    {
        // With lastSyncStart at zero, the next interval check passes at once, and the next request
        // sends a lastUpdate of 0.
        lastUpdate = 0;
        lastSyncStart = 0;
    }

    public static int FtueMaxMoves
    {
        get
        {
            if (runtimeJson.HasField("ftueMaxMoves"))
            {
                ftueMaxMoves = Convert.ToInt32(runtimeJson.GetField("ftueMaxMoves").str);
                Debug.Log("FTUE Max moves is: " + ftueMaxMoves);
            }
            return ftueMaxMoves; 
        }
    }

    public static int BotAnimToShow
    {
        get
        {
            if (runtimeJson.HasField("botAnimCountToShow"))
            {
                botAnimToShow = Convert.ToInt32(runtimeJson.GetField("botAnimCountToShow").str);
            }
            return botAnimToShow;
        }
    }

    public static int FbPopupMoves
    {
        get
        {
            if (runtimeJson.HasField("fbPopupMoves"))
            {
                fbPopupMoves = Convert.ToInt32(runtimeJson.GetField("fbPopupMoves").str);
                Debug.Log("FB popup moves is: " + fbPopupMoves);
            }
            return fbPopupMoves;
        }
    }

    public static int FbPopupHours
    {
        get
        {
            if (runtimeJson.HasField("fbPopupHours"))
            {
                fbPopupHours = Convert.ToInt32(runtimeJson.GetField("fbPopupHours").str);
                Debug.Log("FB popup hours is: " + fbPopupHours);
            }
            return fbPopupHours;
        }
    }
}
