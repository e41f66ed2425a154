using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Serializable so the whole refid map can be written to and read back from profile.dat by
/// ProfileManager.
/// </summary>
[System.Serializable]
public class ProfileData
{
  // used in recent games + h2h

  // extra values that are stored in h2h
  private int totalWordScore = 0;
  private int totalWordsPlayed = 0;
  private int highestScore = 0;
  private int drawValue = 0;
  private int lossValue = 0;
  private int winValue = 0;

  private int bestWordScore = 0;
  // stores the word id of the best word
  private int bestWordId = -1;
  /// <summary>
  /// Every stat is an int; server values arrive as long and are cast down in consumeServerJson, so
  /// values above int range wrap.
  /// </summary>
  private int avgGameScore = 0;

  // super important keys
  string refId = string.Empty;
  string fbId = string.Empty;
  /// <summary>
  /// Seconds timestamp of the last server fetch; syncPlayerProfiles refetches once this is 86400
  /// seconds (one day) old.
  /// </summary>
  long lastSync = 0;

  public int TotalWordScore
  {
    get { return totalWordScore; }
    set { totalWordScore = value; }
  }

  public string FbId
  {
    get { return fbId; }
    set { fbId = value; }
  }

  public string RefId
  {
    get { return refId; }
    set { refId = value; }
  }

  public long LastSync
  {
    get { return lastSync; }
    set { lastSync = value; }
  }

  public ProfileData(string refid)
  {
    this.refId = refid;
  }

  /// <summary>
  /// Fills the profile from the local player's game prefs rather than the server, so LastSync stays
  /// 0.
  /// </summary>
  public void loadCurrentGameData()
  {
    // load the profile data from game prefs
    this.fbId = Game.Fbid;
    this.totalWordScore = Game.TotalWordScore;
    this.totalWordsPlayed = Game.TotalWordsPlayed;
    this.highestScore = Game.HighestScore;

    this.drawValue = Game.DrawValue;
    this.lossValue = Game.LossValue;
    this.winValue = Game.WinValue;

    this.bestWordId = Game.BestWordId;
    this.bestWordScore = Game.BestWordScore;
    this.avgGameScore = Game.AvgGameScore;
  }

  /// <summary>
  /// Builds a profile from one server record; every listed field is read, so a record missing any
  /// of them will fail here.
  /// </summary>
  public static ProfileData consumeServerJson(JSONObject dataObj)
  {
    long curTime = Util.GetCurrentTimestamp();

    string refid = dataObj.GetField("refid").str;
    ProfileData pd = new ProfileData(refid);

    pd.fbId = dataObj.GetField("fbid").str;
    pd.totalWordScore = (int)dataObj.GetField("tws").i;
    pd.totalWordsPlayed = (int)dataObj.GetField("twp").i;
    pd.highestScore = (int)dataObj.GetField("hs").i;

    pd.drawValue = (int)dataObj.GetField("dgc").i;
    pd.lossValue = (int)dataObj.GetField("lgc").i;
    pd.winValue = (int)dataObj.GetField("wgc").i;

    pd.bestWordId = (int)dataObj.GetField("bw").i;
    pd.bestWordScore = (int)dataObj.GetField("bws").i;
    pd.avgGameScore = (int)dataObj.GetField("avg").i;

    // Stamped with the local clock, not a server time, so the one day freshness check is measured
    // against this device.
    pd.LastSync = curTime;

    return pd;
  }
}

/// <summary>
/// Lazily created singleton that keeps opponent profiles by refid and persists them to profile.dat.
/// </summary>
public class ProfileManager
{
  private static ProfileManager pm = null;

  // maps refid to profile data, this is stored to and run from disk
  public Dictionary<string, ProfileData> profileMap = new Dictionary<string, ProfileData>();

  // if the profile fetched is >= 1 day old, sync with server
  private ProfileManager()
  {

  }

  public void Save()
  {
    Util.WriteToFile("profile.dat", profileMap);
  }

  /// <summary>
  /// The first call also loads the cached map from disk, so the map is populated before any lookup.
  /// </summary>
  public static ProfileManager Get()
  {
    if (pm == null)
    {
      pm = new ProfileManager();
      pm.Load();
    }

    return pm;
  }

  public void Load()
  {
    object o = Util.LoadFromFile("profile.dat");
    if (o == null)
    {
      // this is a new user, it's ok nothing to fetch
      return;
    }

    // The cast assumes the file holds exactly the map written by Save.
    profileMap = (Dictionary<string, ProfileData>)o;
  }

  /// <summary>
  /// Returns a blank profile carrying only the refid when nothing is cached; the sync started here
  /// fills the map later, so a caller must ask again.
  /// </summary>
  public ProfileData getProfileData(string refid)
  {
    ProfileData pd = new ProfileData(refid);

    if (refid == User.RefId)
    {
      // trying to get current player's profile, load it from game prefs
      pd.loadCurrentGameData();
    }
    else if (profileMap.ContainsKey(refid))
    {
      // something for his profile already exists locally on disk
      // DONT SYNC here, threading conflict with add friend requests and such
      pd = profileMap[refid];
    }
    else
    {
      // nothing exists locally, try syncing the player's profile data with the server
      pm.SyncAllPlayerProfiles();
    }

    return pd;
  }

  // this function determines the REFIDs of all the active players
  public void SyncAllPlayerProfiles()
  {
    // sync all recent game opponents
    HashSet<string> refidMap = new HashSet<string>();
    long curTime = Util.GetCurrentTimestamp();
    foreach (MultiPlayerGame mpg in UIController.instance.mlGameList)
    {
      if (!mpg.Bot && !refidMap.Contains(mpg.GetOpponentRefId()))
      {
        //check necessary to avoid adding all players, some players havent been played with in long time
        //only opponents played with in the last week are added
        if (mpg.LastPlayed + 604800 > curTime)
        {
          refidMap.Add(mpg.GetOpponentRefId());     
        }
      }
    }

    if (refidMap.Count == 0)
    {
      return;
    }

    Debug.Log("Downloading profile data for some refids");
    syncPlayerProfiles(refidMap);
  }

  // the integration actually happens here :)
  public void syncPlayerProfiles(HashSet<string> ridArr)
  {
    JSONObject dataKeys = new JSONObject();
    string refidKeys = null;

    // only download these refids' profiles if
    // 1. you dont have it
    // or 2. the data you have is older than 1 day
    long curTime = Util.GetCurrentTimestamp();
    foreach (string r in ridArr)
    {
      if (profileMap.ContainsKey(r) && (profileMap[r].LastSync + Util.ONE_DAY > curTime))
      {
        // skip this guy, we already have his data and its not very old
        Debug.Log("omitting data for refid = " + r + "lastSync = " + profileMap[r].LastSync);
        continue;
      }

      // The first kept refid starts the list so that no leading comma is written.
      if (refidKeys == null)
      {
        refidKeys = r;
        continue;
      }

      refidKeys += "," + r;
    }

    if (refidKeys != null)
    {
      Debug.Log("Syncing user profiles for refid = " + refidKeys);
      dataKeys.AddField("rids", refidKeys);

      JSONObject dataPacket = new JSONObject();
      dataPacket.AddField("d", dataKeys);
      dataPacket.AddField("c", "game");
      dataPacket.AddField("a", "getGamesObj");

      Connection c = Connection.Conn;
      c.SendRequest("https://obsario.in:13010/rest", dataPacket);
    }
    else
    {
      Debug.Log("Nothing to sync on the user profiles");
    }
  }

  //handles profile response and processes the profiles
  public static void ProfileResponseHandler(string data)
  {
    JSONObject jsonResp = new JSONObject(data);

    string action = jsonResp.GetField("a").str;

    if (action == "getGamesObj")
    {
      JSONObject stuff = jsonResp.GetField("d");
      JSONObject gameJArr = stuff.GetField("games");

      // strip the escape characters
      string bullCrapData = gameJArr.str.Replace("\\", string.Empty);
      gameJArr = new JSONObject(bullCrapData);
      if (gameJArr.list != null)
      {
        foreach (JSONObject obj in gameJArr.list)
        {
          ProfileData pd = ProfileData.consumeServerJson(obj);
          pm.profileMap[pd.RefId] = pd;
        }
      }

      pm.Save();
    }
  }
}
