/*
 * Queues analytics events in memory, saves the queue to a file and uploads it in batches.
 * TrackCounter and its wrappers build a Tracking entry with sanitized fields and a running index,
 * then append it to the shared static list. Awake loads saved state and merges in anything queued
 * earlier. Start then polls SyncPendingTracking every ten seconds, which sends up to 500 entries
 * as one separator-joined string. RespHandler reads a sync reply, drops acknowledged entries from
 * the head of the list and saves what remains.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;



[System.Serializable]
public class Tracking
{
    string rid;
    string k;
    string p;
    string c;
    string o;
    string f;
    string g;
    string s;
    string b;
    string cc;
    string oid;
    string co;

    int trackId;

    #region GETTER_SETTER
    public string Rid
    {
        get
        {
            return rid;
        }

        set
        {
            rid = value;
        }
    }

    public string K
    {
        get
        {
            return k;
        }

        set
        {
            k = value;
        }
    }

    public string P
    {
        get
        {
            return p;
        }

        set
        {
            p = value;
        }
    }

    public string C
    {
        get
        {
            return c;
        }

        set
        {
            c = value;
        }
    }

    public string O
    {
        get
        {
            return o;
        }

        set
        {
            o = value;
        }
    }

    public string F
    {
        get
        {
            return f;
        }

        set
        {
            f = value;
        }
    }

    public string G
    {
        get
        {
            return g;
        }

        set
        {
            g = value;
        }
    }

    public string S
    {
        get
        {
            return s;
        }

        set
        {
            s = value;
        }
    }

    public string B
    {
        get
        {
            return b;
        }

        set
        {
            b = value;
        }
    }

    public string Cc
    {
        get
        {
            return cc;
        }

        set
        {
            cc = value;
        }
    }

    public string Oid
    {
        get
        {
            return oid;
        }

        set
        {
            oid = value;
        }
    }

    public string Co
    {
        get
        {
            return co;
        }

        set
        {
            co = value;
        }
    }

    public int TrackId
    {
        get
        {
            return trackId;
        }

        set
        {
            trackId = value;
        }
    }
    #endregion

    /// <summary>
    /// Builds the JSON form of the entry; TrackCounter prints it to measure its length against
    /// MAX_TRACKING_LENGTH before queueing.
    /// </summary>
    public JSONObject GetJsonObj()
    {
        JSONObject json = new JSONObject();
        json.AddField("k", k);
        json.AddField("p", p);
        json.AddField("c", c);
        json.AddField("o", o);
        json.AddField("f", f);
        json.AddField("g", g);
        json.AddField("s", s);
        json.AddField("co", co);
        json.AddField("oid", oid);
        json.AddField("cc", cc);
        json.AddField("b", b);
        json.AddField("trackId", trackId);
        json.AddField("rid", rid);

        return json;
    }
}

public class Track : MonoBehaviour
{
    private const string FILENAME = "track.dat";

    /// <summary>
    /// Random.Range on ints excludes the upper bound, so a new origin falls between 1 and 99998.
    /// </summary>
    private const int TRACK_ORIGIN_MAX = 99999;
    //While server only saves mod value of the index anything after this will wrap the around
    private const int TRACK_MOD_VALUE = 10000;

    /// <summary>
    /// Largest length, in characters of printed JSON, that TrackCounter still accepts.
    /// </summary>
    private const int MAX_TRACKING_LENGTH = 600;
    /// <summary>
    /// At most this many queued entries go into one sync request; the rest wait for later syncs.
    /// </summary>
    private const int MAX_TRACKING_ONE_SHOT = 500;

    //! : is a metachatacter to the string.split method. hence this!!
    private const char TRACK_FIELD_SEPERATOR = ':';
    private const char TRACKING_SEPERATOR = '^';

    /// <summary>
    /// Holds -1 until Load assigns it.
    /// </summary>
    static int trackClient = -1;
    static int versionCode;

    //Trackindex w.r.t each install is unique, This origin is sent to the server along with the trackindex
    static int origin;
    static int trackingIndex;

    //local time
    static long localLastSync;
    //server time
    static long lastSync;
    /// <summary>
    /// Local timestamp of the last request sent; another send needs more than 10 to have passed
    /// since it.
    /// </summary>
    static long lastSyncStart;

    /// <summary>
    /// Shared queue of pending entries, oldest first; the head entry's Rid, B and TrackId fill the
    /// request header and the acknowledgement check.
    /// </summary>
    static List<Tracking> trackingData;

    static Track instance;

    /// <summary>
    /// Load runs before instance is set and before Start begins polling, so the queue exists by the
    /// first sync.
    /// </summary>
    private void Awake()
    {
        Load();
        instance = this;
    }

    private void Start()
    {
        // Calls TriggerNormalSync right away and every 10 seconds after; the timing checks inside
        // decide whether a request goes out.
        InvokeRepeating("TriggerNormalSync", 0.0f, 10.0f);
    }

    public void Load()
    {
        object fileData = Util.LoadFromFile(FILENAME);

        trackClient = Util.GetTrackingClient();
        versionCode = Util.GetVersionCode();

        // Without a saved file a fresh origin is drawn, and trackingIndex keeps whatever
        // TrackCounter already advanced it to.
        if (fileData == null)
        {
            origin = UnityEngine.Random.Range(1, TRACK_ORIGIN_MAX);
            // Keeps what TrackCounter queued before Load.
            if (trackingData == null)
            {
                trackingData = new List<Tracking>();
            }
        }
        else
        {
            Dictionary<string, object> dataDict = (Dictionary<string, object>)fileData;
            // Assumes the file holds the dictionary written by Save. Any other shape fails the
            // cast. What TrackCounter queued before Load goes after the saved entries.
            List<Tracking> early = trackingData;
            trackingData = (List<Tracking>)dataDict["data"];
            if (early != null)
            {
                trackingData.AddRange(early);
            }
            lastSync = (long)dataDict["lastSync"];
            localLastSync = (long)dataDict["localLastSync"];

            // A save may lack origin and trackingIndex; origin is then drawn again and
            // trackingIndex is left as is.
            if (dataDict.ContainsKey("origin"))
            {
                origin = (int)dataDict["origin"];
            }
            else
            {
                origin = UnityEngine.Random.Range(1, TRACK_ORIGIN_MAX);
            }

            if (dataDict.ContainsKey("trackingIndex"))
            {
                trackingIndex = (int)dataDict["trackingIndex"];
            }
        }
    }


    /// <summary>
    /// Increments, then wraps: 9999 becomes 10000 % 10000 = 0, so indexes cycle through 0 to 9999
    /// and the first call on a fresh install returns 1.
    /// </summary>
    public static int GetNextTrackingIndex()
    {
        trackingIndex = trackingIndex + 1;
        trackingIndex %= TRACK_MOD_VALUE;
        return trackingIndex;
    }

    /// <summary>
    /// Keys here must match the ones Load reads; Load casts data, lastSync and localLastSync
    /// without checking that they are present.
    /// </summary>
    public static Dictionary<string, object> GetTrackingObj()
    {
        Dictionary<string, object> dataDict = new Dictionary<string, object>();
        dataDict.Add("data", trackingData);
        dataDict.Add("lastSync", lastSync);
        dataDict.Add("localLastSync", localLastSync);
        dataDict.Add("origin", origin);
        dataDict.Add("trackingIndex", trackingIndex);

        return dataDict;
    }


    public static void Save()
    {
        Dictionary<string, object> dataDict = GetTrackingObj();
        Util.WriteToFile(FILENAME, dataDict);
    }

    public void TriggerNormalSync()
    {
        SyncPendingTracking();
    }

    public void SyncPendingTracking(bool fromServerAck = false, bool force = false)
    {
        // Nothing is sent while the user has no RefId, since entries with an empty Rid take it at
        // send time.
        if (User.RefId == string.Empty)
        {
            return;
        }

        // A sync is due when more than 10 has passed since either recorded sync, or the local
        // record is ahead of now, but only if more than 10 has passed since the last send. For
        // example, now 1000 with lastSyncStart 995 holds it back even if lastSync is old.
        // fromServerAck or force bypass all of this.
        long currTimestamp = Util.GetCurrentTimestamp();

        //Add thresholdsync timestamp to avoid multiple calls b.
        bool shouldSync = (currTimestamp - lastSync > 10 || currTimestamp - localLastSync > 10 || localLastSync > currTimestamp) && (currTimestamp - lastSyncStart > 10);

        // With an empty queue nothing is sent and lastSyncStart is left unchanged.
        if (trackingData.Count > 0)
        {
            if (shouldSync || fromServerAck || force)
            {
                // Recorded before sending, so another call within 10 is held back.
                lastSyncStart = currTimestamp;

                int count = trackingData.Count;
                string trackingStr = string.Empty;
                int i;

                // Each entry becomes twelve fields, each followed by ':', then a closing '^';
                // three entries give three '^'-terminated records.
                for (i = 0; i < MAX_TRACKING_ONE_SHOT && i < count; i++)
                {
                    Tracking t = trackingData[i];

                    string rid = t.Rid;

                    // An entry queued before the user had a RefId is sent under the current one.
                    if (rid == string.Empty)
                    {
                        rid = User.RefId;
                    }

                    // Rid, B and Cc were not field-sanitized when queued. SanitizeTrackingData
                    // below turns anything but letters, digits, '_', '.', ':' and '^' into '-', so
                    // the separators survive.
                    trackingStr += (rid + TRACK_FIELD_SEPERATOR + t.K + TRACK_FIELD_SEPERATOR + t.P + TRACK_FIELD_SEPERATOR + t.C + TRACK_FIELD_SEPERATOR + t.O + TRACK_FIELD_SEPERATOR + t.F + TRACK_FIELD_SEPERATOR + t.G + TRACK_FIELD_SEPERATOR + t.S + TRACK_FIELD_SEPERATOR + t.B + TRACK_FIELD_SEPERATOR + t.Cc + TRACK_FIELD_SEPERATOR + t.Oid + TRACK_FIELD_SEPERATOR + t.Co + TRACK_FIELD_SEPERATOR + TRACKING_SEPERATOR);
                }

                //Replace other fields as well if needed. other fields that needSanitization trough the sanitizetracking handlers themselves
                trackingStr = SanitizeTrackingData(trackingStr);

                // The header rid comes from the head entry, with the same empty-Rid fallback the
                // records use.
                string firstRid = string.Empty;

                if (trackingData[0].Rid != string.Empty)
                {
                    firstRid = trackingData[0].Rid;
                }
                else
                {
                    firstRid = User.RefId;
                }

                JSONObject sendData = new JSONObject();

                sendData.AddField("rid", firstRid);
                sendData.AddField("gid", "10");
                sendData.AddField("cli", trackClient.ToString());
                sendData.AddField("ori", origin.ToString());
                sendData.AddField("b", trackingData[0].B);
                sendData.AddField("tr", trackingStr);
                // tid is the head entry's TrackId; RespHandler compares the returned trackId with
                // the head to match the reply to this batch.
                sendData.AddField("tid", trackingData[0].TrackId.ToString());

                // The sent batch stays in the queue; entries leave it only when RespHandler
                // processes the reply.
                Connection.Conn.SendRequest("https://tracking.example:11000/rest", "sync", "track", sendData);
            }
        }


    }

    public static void RespHandler(string dataStr)
    {
        JSONObject jsonData = new JSONObject(dataStr, -2, false, false);

        string action = jsonData.GetField("a").str;
        bool success = jsonData.GetField("s").b;

        if (action == "sync")
        {
            JSONObject data = jsonData.GetField("d");

            // lastSync takes the server's value, which SyncPendingTracking then compares with the
            // local timestamp.
            lastSync = data.GetField("lastSync").i;

            int trackId = System.Convert.ToInt32(data.GetField("trackId").str);
            int savedCount = 0;

            // On failure exactly one entry is dropped, so the queue moves past its head entry.
            if (!success)
            {
                savedCount = 1;
            }
            else
            {
                savedCount = System.Convert.ToInt32(data.GetField("savedCount").str);
            }

            //ignore delayed acknowledgements! kthnxbye
            if (trackingData.Count > 0 && trackId == trackingData[0].TrackId)
            {
                // Removes savedCount entries from the head, which is where the batch sent with
                // that trackId began.
                trackingData.RemoveRange(0, savedCount);
            }
            // Saves even when nothing was removed, which persists the new lastSync.
            Save();

        }
    }



    /// <summary>
    /// Applied to each field when queueing: anything but letters, digits, '_' and '.' becomes '-',
    /// so a value cannot carry ':' or '^'; "a:b c" becomes "a-b-c".
    /// </summary>
    public static string SanitizeTrackingField(string f)
    {
        string pattern = "[^a-zA-Z0-9_.]";
        System.Text.RegularExpressions.Regex reg =
                                new System.Text.RegularExpressions.Regex(pattern);

        return reg.Replace(f, "-");
    }

    /// <summary>
    /// Like SanitizeTrackingField but keeps ':' and '^', so it can run on the joined batch without
    /// breaking its record structure.
    /// </summary>
    public static string SanitizeTrackingData(string f)
    {
        string pattern = "[^a-zA-Z0-9_:^.]";
        System.Text.RegularExpressions.Regex reg =
                                new System.Text.RegularExpressions.Regex(pattern);

        return reg.Replace(f, "-");
    }

    public static void TrackCounter(string k = "", string p = "", string c = "", string o = "", string f = "", string g = "", string s = "", string co = "", string oppId = "")
    {
        if (s == string.Empty)
        {
        }

        // The index is taken first, so even an entry rejected below uses one up.
        int trackingIndex = GetNextTrackingIndex();

        // Covers calls made before Load has set versionCode and the queue.
        if (versionCode == 0)
        {
            versionCode = Util.GetVersionCode();
        }
        if (trackingData == null)
        {
            trackingData = new List<Tracking>();
        }

        Tracking track = new Tracking();
        track.K = SanitizeTrackingField(k);
        track.P = SanitizeTrackingField(p);
        track.C = SanitizeTrackingField(c);
        track.O = SanitizeTrackingField(o);
        track.F = SanitizeTrackingField(f);
        track.G = SanitizeTrackingField(g);
        track.S = SanitizeTrackingField(s);
        track.Co = SanitizeTrackingField(co);
        track.Oid = SanitizeTrackingField(oppId);
        // Cc holds the queue time, B the version code and Rid the RefId at this moment, which may
        // be empty.
        track.Cc = Util.GetCurrentTimestamp().ToString();
        track.Rid = User.RefId;
        track.B = versionCode.ToString();
        track.TrackId = trackingIndex;

        // Oversized entries are logged and dropped, and the index they took is not reused.
        if (track.GetJsonObj().Print().Length < MAX_TRACKING_LENGTH)
        {
            trackingData.Add(track);
        }
        else
        {
            Debug.Log("Tracking rejected coz it's too long");
        }
    }

    /**
     * Used to track some high occurence task which we need to track.
     * 
     **/
    public static void TrackCounterSampled(string k, string p, string c, string o, string f, string g, string s, string co, string oppId)
    {
        // Random.Range(0, 100) on ints yields 0 to 99, so matching 1 queues about one call in a
        // hundred.
        int random = UnityEngine.Random.Range(0, 100);

        if (random == 1)
        {
            TrackCounter(k, p, c, o, f, g, s, co, oppId);
        }
    }

    public static void TrackDialog(string o, string f, string g, string s, string co, string oppId)
    {
        // Sets k to "dialog" and leaves p and c empty.
        Track.TrackCounter("dialog", string.Empty, string.Empty, o, f, g, s, co, oppId);
    }

}
