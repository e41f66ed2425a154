/*
 * Keeps one shared quest state that checks the server's quest version, downloads the current and
 * all-quests JSON files when either cached version differs, and uploads encoded cross-game
 * progress. syncToServer throttles checkQuestsVersion. The static respHandler then routes each
 * reply by its action name to the downloads or to the progress steps, and works through the single
 * instance created by Get. Download callbacks record the new version, keep the parsed JSON and
 * write it to disk.
 */
using UnityEngine;

// long running quests are slightly harder to manage and there is a need
// to maintain state across games

public class Quests
{
  /// <summary>
  /// respHandler compares a reply's "a" field against these strings, so a reply is handled only
  /// when its action matches one of them exactly.
  /// </summary>
  private const string ACTION_CHECK_VERSION = "checkVersion";
  private const string CONTROLLER_NAME = "quests";
  private const string ACTION_GET_CROSS_GAME_PROGRESS = "getCrossGameProgress";
  private const string ACTION_UPDATE_CROSS_GAME_PROGRESS = "updateCrossGameProgress";

  /// <summary>
  /// These stay at zero until the matching reply arrives, so the first throttle check in
  /// syncToServer compares the current timestamp against zero.
  /// </summary>
  long lastVersionFetch = 0;
  long lastCrossGameFetch = 0;
  long lastCrossGameUpdate = 0;
  /// <summary>
  /// respHandler compares this with lastCrossGameUpdate and sends a progress upload only when this
  /// value is greater.
  /// </summary>
  int crossGameLastLocalUpdate = 0;

  /// <summary>
  /// Minimum gap between version checks, in the units of Util.GetCurrentTimestamp; the constructor
  /// lowers it to 15.
  /// </summary>
  int VERSION_CHECK_INTERVAL = 600;

  /// <summary>
  /// Both start at zero, so the first version reply with a nonzero version starts both downloads.
  /// </summary>
  int currentQuestVersion = 0;
  int allQuestsVersion = 0;

  /// <summary>
  /// Prefix for the versioned file URLs built by the download methods; the constructor overwrites
  /// this default.
  /// </summary>
  string QUESTS_BASE_URL = "https://obsario.co/misc_web_server/quests/";

  long CROSS_GAME_SYNC_INTERVAL = 60;

  string CUR_QUESTS_FILE = "cur_quests.json";
  string ALL_QUESTS_FILE = "all_quests.json";

  /// <summary>
  /// Parsed quest JSON, null until the matching download callback runs.
  /// </summary>
  JSONObject curQuests = null;
  JSONObject allQuests = null;

  Connection questsController;

  /// <summary>
  /// respHandler is static but reads and writes through this instance, so Get must have run before
  /// any reply arrives.
  /// </summary>
  static Quests questsObj = null;
  JSONObject crossGameProgress = new JSONObject();

  /// <summary>
  /// Field initializers run before this body, so the values assigned here replace the declared
  /// defaults.
  /// </summary>
  private Quests()
  {
    QUESTS_BASE_URL = "https://obsario.in/misc_web_server/quests/";
    VERSION_CHECK_INTERVAL = 15;
    CROSS_GAME_SYNC_INTERVAL = 30;

    load();
  }

  public void load()
  {
  }

  public void save()
  {
  }

  public static Quests Get()
  {
    if (questsObj == null)
    {
      questsObj = new Quests();
    }

    return questsObj;
  }

  /// <summary>
  /// Example: with lastVersionFetch 1000 and an interval of 15, a call at 1014 does nothing and a
  /// call at 1015 sends a check. The stamp moves only when a reply comes back, so every call sends
  /// a request until one does.
  /// </summary>
  public void syncToServer()
  {
    long curTimestamp = Util.GetCurrentTimestamp();
    if (curTimestamp - lastVersionFetch >= VERSION_CHECK_INTERVAL)
    {
      checkQuestsVersion();
    }
  }

  public void checkQuestsVersion()
  {
    JSONObject reqData = new JSONObject();

    reqData.AddField("env", "staging");

    JSONObject packet = new JSONObject();
    packet.AddField("d", reqData);
    packet.AddField("c", CONTROLLER_NAME);
    packet.AddField("a", ACTION_CHECK_VERSION);

    Connection c = Connection.Conn;
    c.SendRequest("https://obsario.in:9001/rest", packet);
  }

  public static void respHandler(string data)
  {
    JSONObject resp = new JSONObject(data);
    string action = resp.GetField("a").str;
    bool success = resp.GetField("s").b;

    if (!success)
    {
      Debug.LogError("Failure resp from quests:" + action + data);
      return;
    }

    // One timestamp taken at reply time feeds whichever last-fetch or last-update field this
    // action sets.
    long curTimestamp = Util.GetCurrentTimestamp();

    Debug.Log("Quest version info:" + resp.GetField("d").str);
    JSONObject respData = resp.GetField("d");

    if (action == ACTION_CHECK_VERSION)
    {
      questsObj.lastVersionFetch = curTimestamp;

      int dbVersion = (int)(respData.GetField("v").i);

      // are the cached quests out of date, if so update; currentQuestVersion changes only when
      // the download completes, so a later check retries a failed one
      if (dbVersion != questsObj.currentQuestVersion)
      {
        // The two files are tracked separately. Example: current 3, all 4, server 4 starts only
        // the current-quests download.
        questsObj.downloadCurQuestsInfo(dbVersion);
      }        

      if (dbVersion != questsObj.allQuestsVersion)
      {
        questsObj.downloadAllQuestsInfo(dbVersion);
      }       
    }
    else if (action == ACTION_GET_CROSS_GAME_PROGRESS)
    {

      if (data != null)
      {
        string encQuestData = respData.GetField("q").str;
        // some quests values were returned, update local values
        questsObj.mergeCrossGameProgress(encQuestData);
      }

      // lets update all quests with progress info
      Debug.Log("Updating all quests in cross game");
      // Runs whether or not the reply carried a "q" string.
      questsObj.updateAllQuests();

      // just update the server if data has changed
      if (questsObj.crossGameLastLocalUpdate > questsObj.lastCrossGameUpdate)
      {
        questsObj.updateCrossGameProgress();
      }      

      // Stamped after any upload request has been sent, not when that upload finishes.
      questsObj.lastCrossGameFetch = curTimestamp;

    }
    else if (action == ACTION_UPDATE_CROSS_GAME_PROGRESS)
    {
      Debug.Log("cross game progress updated");
      // Once stamped, the upload comparison in the progress branch stays false until the local
      // update value passes this time.
      questsObj.lastCrossGameUpdate = curTimestamp;
    }
  }



  /// <summary>
  /// Example: version 7 gives the base URL followed by "staging/v7/cur_quests.json". Quests is not
  /// a component, so the coroutine runs on Connection.Conn.
  /// </summary>
  public void downloadCurQuestsInfo(int version)
  {
    string url = QUESTS_BASE_URL + "staging/v" + version + "/cur_quests.json";
    Connection.Conn.StartCoroutine(Util.downloadNormalFile(url, version, downloadCurQuestsComplete));
  }

  public void downloadAllQuestsInfo(int version)
  {
    string url = QUESTS_BASE_URL + "staging/v" + version + "/all_quests.json";
    Connection.Conn.StartCoroutine(Util.downloadNormalFile(url, version, downloadAllQuestsComplete));
  }

  /// <summary>
  /// downloadNormalFile passes the version back, so the callback records the version that actually
  /// arrived.
  /// </summary>
  public void downloadCurQuestsComplete(string questsData, int version)
  {
    currentQuestVersion = version;
    curQuests = new JSONObject(questsData);
    Util.WriteToFile(CUR_QUESTS_FILE, curQuests);

    Debug.Log("Current  quests json:" + currentQuestVersion + questsData);
  }

  public void downloadAllQuestsComplete(string questsData, int version)
  {
    allQuestsVersion = version;    
    allQuests = new JSONObject(questsData);
    // Writes the raw text, whereas downloadCurQuestsComplete writes the parsed object.
    Util.WriteToFile(ALL_QUESTS_FILE, questsData);

    Debug.Log("All quests json:" + allQuestsVersion + questsData);
  }

  public void updateCrossGameProgress()
  {
    Debug.Log("Updating cross game progress:" + crossGameProgress.ToString());

    string encProgress = encodeGameProgress(crossGameProgress);
    JSONObject reqObj = User.GetUserObject();

    reqObj.SetField("env", "staging");
    reqObj.SetField("progress", encProgress);

    JSONObject packet = new JSONObject();
    packet.AddField("d", reqObj);
    packet.AddField("c", CONTROLLER_NAME);
    packet.AddField("a", ACTION_UPDATE_CROSS_GAME_PROGRESS);

    Connection c = Connection.Conn;
    c.SendRequest("https://obsario.in:13010/rest", packet);
  }

  /// <summary>
  /// Each entry in the list becomes "id:status:p1:p2;", with each param as its JSON text. Example:
  /// id q1, status done, params [2,5] gives "q1:done:2:5;".
  /// </summary>
  public string encodeGameProgress(JSONObject progressData)
  {
    string encProgress = string.Empty;

    foreach (JSONObject o in progressData.list)
    {
      encProgress += o.GetField("id").str + ":" + o.GetField("status").str;
      for (int p = 0; p < o.GetField("params").list.Count; p++)
      {
        encProgress += ":" + o.GetField("params")[p];
      }
      encProgress += ";";
    }

    // Compression runs first, so sanitizing applies to the compressed text that is sent.
    encProgress = Util.compressText(encProgress);
    encProgress = Util.SanitizeStringForRest(encProgress);
    return encProgress;
  }

  public void updateAllQuests()
  {
  }

  public void mergeCrossGameProgress(string questsData)
  {
 
  }
}
