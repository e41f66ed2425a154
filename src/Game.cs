/*
 * Holds the player's profile and game statistics in static fields and moves them between memory,
 * the local gameInfo.dat file and the server. GetGameObject builds the JSON payload that
 * SyncGameData sends, and SaveGameData adds local-only keys to it; LoadGameData and LoadLocal read
 * the same keys back. GameResponseHandler dispatches server replies by their "a" field, merging
 * synced stats, caching random players and releasing deferred friend notifications. Chat, nudge
 * and friend pushes are sent with per-recipient cooldowns held only in memory, and the Update and
 * Remove methods adjust totals from finished MultiPlayerGame objects.
 */
using Library;
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Game
{
    /// <summary>
    /// Identity and profile strings; LoadLocal and the "sync" response overwrite these.
    /// </summary>
    private static string refId = string.Empty, pushId = string.Empty, name = string.Empty, created = string.Empty,
    anonymousUserId    = string.Empty, country = string.Empty; 
    /// <summary>
    /// Counters persisted by SaveGameData; bestWordId starts at -1 and sessionCount at 1, so a
    /// fresh install already counts as one session.
    /// </summary>
    private static int lastSync = 0, totalWordScore = 0, totalWordsPlayed = 0, highestScore = 0, drawValue = 0, lossValue = 0,
    winValue = 0, bestWordId = -1, bestWordScore = 0, totalGameScore = 0, sessionCount = 1, oldbuildVersion = 0, randomGameStarts = 0,
    botAnimShown = 0, fbPopupMoveIndex = 0, fbPopupCount = 0;
    /// <summary>
    /// Timestamps compared against Util.GetCurrentTimestamp values, such as the 4-hour random
    /// player refresh and the 1800 session gap.
    /// </summary>
    private static long lastRandomPlayerSync = 0, rateTimer = 0, lastLaunchTime = 0, currentLaunchTime = 0, rateCoolDownTime = 0,
        prevFbPopupTime = 0;
    /// <summary>
    /// notifyFriends starts true so that a first login can announce the player to friends;
    /// NotifyPlayingFriends clears it after one attempt.
    /// </summary>
    private static bool notifyFriends = true, rateCoolDown = false, rated = false;

    public static int FbPopupMoveIndex
    {
        get{ return fbPopupMoveIndex; }
        set{ fbPopupMoveIndex = value; }
    }

    public static long PrevFbPopupTime
    {
        get { return prevFbPopupTime; }
        set { prevFbPopupTime = value; }
    }

    public static int FbPopupCount
    {
        get { return fbPopupCount; }
        set { fbPopupCount = value; }
    }

    public static string AnonymousUserId
    {
        get{ return anonymousUserId; }
        set{ anonymousUserId = value; }
    }

    public static string Country
    {
        get { return country; }
        set { country = value; }
    }

    public static string PushId
    {
        get{ return pushId; }
        set{ pushId = value; }
    }

    public static string Created
    {
        get{ return created; }
        set{ created = value; }
    }

    /// <summary>
    /// Has no backing field of its own and reads and writes User.FbId directly.
    /// </summary>
    public static string Fbid
    {
        get { return User.FbId; }
        set { User.FbId = value; }
    }

    public static int LastSync
    {
        get{ return lastSync; }
        set{ lastSync = value; }
    }

    public static string RefId
    {
        get{ return refId; }
        set{ refId = value; }
    }

    public static string Name
    {
        get{ return name; }
        set{ name = value; }
    }

    public static bool NotifyFriends
    {
        get{ return notifyFriends; }
        set{ notifyFriends = value; }
    }

    /// <summary>
    /// Divides totalGameScore by the entries in compGameList and rounds up, e.g. 250 over 3 games
    /// gives 83.33, returned as 84. It returns 0 when no words were played or the list is empty,
    /// which avoids dividing by zero.
    /// </summary>
    public static float AvgWordScore
    {
        get
        {
            if (totalWordsPlayed > 0 && UIController.instance.compGameList.Count > 0)
            {
                return Mathf.CeilToInt((float)totalGameScore / (float)UIController.instance.compGameList.Count);
            }

            return 0;
        }
    }

    public static int DrawValue
    {
        get{ return drawValue; }
        set{ drawValue = value; }
    }

    public static float DrawPercentage
    {
        get
        {
            // With no games recorded the sum is 0, so it returns 0 instead of dividing by zero;
            // with 3 wins, 1 draw and 1 loss the draw share is 20.
            if ((DrawValue + LossValue + WinValue) > 0)
            {
                return (float)DrawValue / (float)(WinValue + DrawValue + LossValue) * 100;
            }
            return 0;
        }
    }

    public static int HighestScore
    {
        get{ return highestScore; }
        set{ highestScore = value; }
    }

    public static int LossValue
    {
        get{ return lossValue; }
        set{ lossValue = value; }
    }

    public static float LossPercentage
    {
        get
        {
            if ((DrawValue + LossValue + WinValue) > 0)
            {
                return (float)LossValue / (float)(WinValue + DrawValue + LossValue) * 100;
            }

            return 0;
        }
    }

    public static int WinValue
    {
        get{ return winValue; }
        set{ winValue = value; }
    }

    public static float WinPercentage
    {
        get
        {
            // Same guard as the other percentages; 3 wins out of 5 games gives 60.
            if ((DrawValue + LossValue + WinValue) > 0)
            {
                return (float)WinValue / (float)(WinValue + DrawValue + LossValue) * 100;
            }
            return 0;
        }
    }

    public static int TotalWordsPlayed 
    {
        get{ return totalWordsPlayed; }
        set{ totalWordsPlayed = value; }
    }

    public static int TotalWordScore 
    {
        get{ return totalWordScore; }
        set{ totalWordScore = value; }
    }

    public static int BestWordId
    {
        get{ return bestWordId; }
        set{ bestWordId = value;}
    }

    public static int BestWordScore
    {
        get{ return bestWordScore; }
        set{ bestWordScore = value;}
    }

    /// <summary>
    /// Despite its name, this exposes the running sum of per-game average scores, which is saved
    /// under "avgs" and divided by the game count in AvgWordScore.
    /// </summary>
    public static int AvgGameScore
    {
        get{ return totalGameScore; }
        set{ totalGameScore = value;}
    }

    public static long LastLaunchTime
    {
        get{ return lastLaunchTime; }
        // Each assignment writes the whole game data file at once through SaveGameData.
        set
        {
            lastLaunchTime = value;
            Debug.Log("Setting last launch time");
            SaveGameData();
        }
    }

    public static long CurrentLaunchTime
    {
        get{ return currentLaunchTime; }
        set{ currentLaunchTime = value; }
    }

    public static int SessionCount
    {
        get{ return sessionCount; }
        set{ sessionCount = value; }
    }

    public static bool RateCoolDown
    {
        get { return rateCoolDown; }
        set { rateCoolDown = value; }
    }

    public static long RateCoolDownTime
    {
        get { return rateCoolDownTime; }
        set { rateCoolDownTime = value; }
    }

    public static int OldbuildVersion
    {
        get{ return oldbuildVersion; }
        set{ oldbuildVersion = value; }
    }

    public static bool Rated
    {
        get { return rated; }
        set { rated = value; }
    }

    public static int RandomGameStarts
    {
        get { return randomGameStarts; }
        set { randomGameStarts = value; }
    }

    public static long RateTimer
    {
        get { return rateTimer; }
        set { rateTimer = value; }
    }

    public static int BotAnimShown
    {
        get { return botAnimShown; }
        set { botAnimShown = value; }
    }

    /// <summary>
    /// Counts games in the your-move list that are not against a bot, were not started by this user
    /// and are still on turn 1, i.e. openings from others awaiting a first reply.
    /// </summary>
    public static int OpenGamesNotPlayed()
    {
        List<MultiPlayerGame> lst = UIController.instance.GetYourMoveList();
        int i = 0;
        foreach (MultiPlayerGame temp in lst)
        {
            if (!temp.Bot && temp.Player1RefId != User.RefId && temp.TurnCount == 1)
            {
                i++;
            }
        }
        return i;
    }

    /// <summary>
    /// Builds the server payload with short keys; LoadLocal reads the same keys back, so renaming
    /// one here breaks loading the saved file. AvgWordScore is truncated to int for "avg".
    /// </summary>
    public static JSONObject GetGameObject()
    {
        JSONObject jObj = new JSONObject();
        User.GetUserInfo(jObj);
        jObj.AddField("pushid", pushId);
        jObj.AddField("lastsync", lastSync + "");
        jObj.AddField("fbid", User.FbId);
        jObj.AddField("created", created);
        jObj.AddField("lastPlayersSync", lastRandomPlayerSync + "");
        jObj.AddField("notifyFriends", notifyFriends.ToString());
        jObj.AddField("pname", Name);
        jObj.AddField("tws", totalWordScore + "");
        jObj.AddField("twp", totalWordsPlayed + "");
        jObj.AddField("hs", highestScore + "");
        jObj.AddField("dgc", drawValue + "");
        jObj.AddField("lgc", lossValue + "");
        jObj.AddField("wgc", winValue + "");
        jObj.AddField("bw", bestWordId + "");
        jObj.AddField("bws", bestWordScore + "");
        jObj.AddField("avg",((int)AvgWordScore) +"");
        jObj.AddField("co", country);
        jObj.AddField("nopg", OpenGamesNotPlayed()+"");

        return jObj;
    }

    public static void SyncGameData(bool force = false)
    {
        // Unless this check on lastSyncGameStart with 30 passes, only force makes the call go
        // through.
        bool shouldSync = Util.passesBasicSyncChecks(lastSyncGameStart, 30);
        
        if (!shouldSync && !force)
        {
            return;
        }
        JSONObject data = GetGameObject();

        // Wraps the payload in the d/c/a envelope that GameResponseHandler also reads, with "a"
        // naming the action.
        JSONObject final  = new JSONObject();
        final.AddField("d", data);
        final.AddField("c", "game");
        final.AddField("a", "save");

        Connection conn = Connection.Conn;
        conn.SendRequest("https://server.example:13010/rest", final);
    }

    public static void Nudge(string refId, string gameId)
    {
        // Without a connection, the user gets a notice and neither tracking nor the push happens.
        if (!UIController.instance.CheckForInternet())
        {
            UIController.instance.ShowInPlayNotif(string.Empty, "noInternet");
            return;
        }

        Track.TrackCounter("main", "play", "their_move", "nudge", string.Empty,
            Friends.typeOfFriend(refId), refId, string.Empty, string.Empty);
        PushNotifNudge(refId, Name + " nudged you! Play your turn", gameId, Name);
    }

    /// <summary>
    /// Last send time per recipient refid for chat pushes and nudges; these live only in memory, so
    /// the cooldowns start over when the app restarts.
    /// </summary>
    static Dictionary<string, long> lastMessageNotif = new Dictionary<string, long>();
    static Dictionary<string, long> nudgeSentInfo = new Dictionary<string, long>();

    public static void SendNotifForMessage(string refid, string message)
    {
        // Null and empty messages send nothing and leave the cooldown untouched.
        if (message == string.Empty || message == null)
        {
            return;
        }
        long now = Util.GetCurrentTimestampInMs();
        // Skips the push if the last one to this refid was under 600000 timestamp units ago, e.g.
        // a message at 1,000,000 after one at 500,000 is dropped because the difference is
        // 500,000.
        if (lastMessageNotif.ContainsKey(refid))
        {
            long lastTime = lastMessageNotif[refid];
            if ((now - lastTime) < 600000)
            {
                return;
            }
        }

        // The time is recorded before sending, so the cooldown starts even if the request later
        // fails.
        if (lastMessageNotif.ContainsKey(refid))
        {
            lastMessageNotif[refid] = now;
        }else {
            lastMessageNotif.Add(refid, now);
        }

        string tmp = message;
        // Prefixes the sender's name only when one is set, giving "Name : message".
        if (Name != string.Empty && Name != null)
        {
            tmp = Name + " : " + message;
        }
        Track.TrackCounter("push", "sent", "chat", string.Empty, string.Empty, 
            "text", string.Empty,string.Empty,string.Empty);
        PushNotif(refid, tmp);
    }
    public static void PushNotif(string localRefId, string message)
    {
        JSONObject jObj = new JSONObject();
        jObj.AddField("push_refid", localRefId);
        jObj.AddField("message", message);

        Connection conn = Connection.Conn;
        conn.SendRequest("https://server.example:13010/rest", "pushNotif", "game", jObj);
    }

    public static void PushNotifNudge(string localRefId, string message, string gameId, string name)
    {
        bool shouldSend = false;
        long now = Util.GetCurrentTimestamp();
        long time = 0;
        // Refuses a second nudge to the same refid within 30 units of GetCurrentTimestamp; a
        // refused attempt does not move the stored time, so the wait is counted from the last
        // nudge actually sent.
        if (nudgeSentInfo.ContainsKey(localRefId))
        {
            time = nudgeSentInfo[localRefId];
            long diff = now - time;
            if (diff < 30)
            {
                UIController.instance.ShowInPlayNotif(null, "A nudge was recently sent, please try after some time");
                Track.TrackCounter("push", "not_sent", "nudge", "sent_recently",
                    string.Empty, string.Empty, string.Empty, string.Empty,string.Empty);
                return;
            }
        }
        nudgeSentInfo[localRefId] = now;
        JSONObject jObj = new JSONObject();
        JSONObject nudgeData = GetNudgeData(localRefId, gameId, name);
        jObj.AddField("push_refid", localRefId);
        jObj.AddField("message", message);
        // The nudge data is sent as a string, not as a nested JSON object.
        jObj.AddField("data", Util.StringifyInnerJson(nudgeData));

        Connection conn = Connection.Conn;
        conn.SendRequest("https://server.example:13010/rest", "nudge", "game", jObj);
        Track.TrackCounter("push", "sent", "nudge", string.Empty, string.Empty,
            "text", string.Empty,string.Empty, string.Empty);
    }
    /// <summary>
    /// Packs the game id, the recipient refid and the given name into the data object that is
    /// attached to the nudge.
    /// </summary>
    public static JSONObject GetNudgeData(string refId, string gameId, string name)
    {
        JSONObject jObj = new JSONObject();
        jObj.AddField("gameId", gameId);
        jObj.AddField("refId", refId);
        jObj.AddField("oppName", name);
        return jObj;
    }
    public static void GetBestMatchPlayers(bool force = false)
    {
        long now = Util.GetCurrentTimestamp();
        // Pulls from the server only if more than 14400 units have passed since the last pull or
        // force is set; otherwise it uses the cached file. LoadRandomPlayersFromLocal calls back
        // with force=true when no cache exists, which ends the loop.
        if (((now - lastRandomPlayerSync) > 14400
            || force)) // 4 hrs
        {
            // request server
            JSONObject tmp = new JSONObject();
            JSONObject d = new JSONObject();
            d = User.GetUserInfo(d);
            tmp.AddField("c", "game");
            tmp.AddField("a", "randomPlayers");
            tmp.AddField("d", d);

            Connection.Conn.SendRequest("https://server.example:13010/rest", tmp);
        }else {
            LoadRandomPlayersFromLocal();
            Debug.Log("Skipping game data pull");
        }
    }

    /// <summary>
    /// True until the first "sync" response is handled; Reset sets it back.
    /// </summary>
    private static bool firstSync = true;
    private static long lastSyncGameStart = -1;
    public static void GameResponseHandler(string data)
    {
        JSONObject jSyncData = new JSONObject(data);
        string api = jSyncData.GetField("a").str;
        // Every response, of any action, clears this marker used by SyncGameData's check.
        lastSyncGameStart = -1;
        if (api == "sync")
        {
            JSONObject tmp = jSyncData.GetField("d");
            JSONObject jGameData = tmp.GetField("game");
            bool syncAhead = Convert.ToBoolean(tmp.GetField("syncAhead").str);

            // The "game" field arrives as escaped JSON text, so backslashes are stripped before it
            // is parsed again.
            string nGameData = jGameData.str.Replace("\\", string.Empty);
            jGameData = new JSONObject(nGameData);

            // A reply whose refid no longer matches the current user is dropped before any state
            // is touched.
            if (jGameData.GetField("refid").str != User.RefId)
            {
                Debug.Log("Response received for an old request, rejecting");
                return;
            }
            // created and lastSync are always taken from the server, while the stats below are
            // taken only when syncAhead is true; otherwise the local stats stay.
            created = Convert.ToString(jGameData.GetField("c").i);
            long oldLastSync = lastSync;
            lastSync = (int)jGameData.GetField("ls").i;
            refId = jGameData.GetField("refid").str;
            int twp = -1;
            twp = (int)jGameData.GetField("tws").i;
            if (syncAhead)
            {
                totalWordScore = (int)jGameData.GetField("tws").i;
                totalWordsPlayed = (int)jGameData.GetField("twp").i;
                highestScore = (int)jGameData.GetField("hs").i;
                drawValue = (int)jGameData.GetField("dgc").i;
                lossValue = (int)jGameData.GetField("lgc").i;
                winValue = (int)jGameData.GetField("wgc").i;
                bestWordId = (int)jGameData.GetField("bw").i;
                bestWordScore = (int)jGameData.GetField("bws").i;
                if(FbLogin.loginButtonClick == 1)
                {
                    FirebaseEvents.FireFirebaseEvent("returning_user");
                    FbLogin.loginButtonClick = 0;
                }
            }else
            {
                if (FbLogin.loginButtonClick == 1)
                {
                    FirebaseEvents.FireFirebaseEvent("new_user");
                    FbLogin.loginButtonClick = 0;
                }
            }
            // Persists the merged data before the first-login branching below, which can change
            // notifyFriends.
            SaveGameData();
            // A created value equal to lastSync is treated as a first login: firstLaunch is set
            // and friends are notified. Any other value marks a returning user, whose FTUE is
            // turned off on the first sync unless it was resumed.
            if (created != lastSync + "")
            {
                if (FTUE.Ftue && firstSync && !FTUE.FtueResumed)
                {
                    FTUE.Ftue = false;
                    PlayerPrefs.SetInt("FTUE", 1);
                    PlayerPrefs.Save();
                    Debug.Log("dont show ftue");
                }
                notifyFriends = false;
                if (PlayerPrefs.HasKey("FIRST_LAUNCH"))
                {
                    Util.InitializeNotification();
                }
            }
            else {
                UIController.instance.firstLaunch = true;
                notifyFriends = true; // person first login
            }
            // When nothing had been synced before in this run, this counts a finished sync and
            // starts the next one through User.
            if (oldLastSync == 0 && firstSync)
            {
                User.syncsDone++;
                User.TriggerNextSync();
                if (Application.platform == RuntimePlatform.Android)
                {
                    Util.InitializeNotification();
                }
            }
            firstSync = false;
            // Must run after refId is updated above, since it only sends when User.RefId equals
            // the game refId.
            checkAndSendNotifyPlayingFriends();
        }else if (api == "randomPlayers") {
            // Set before the null check, so an empty reply still postpones the next pull by the
            // full interval.
            lastRandomPlayerSync = Util.GetCurrentTimestamp();
            JSONObject jData = jSyncData.GetField("d");
            if (jData.ToString() == "null")
            {
                return;
            }
            JSONObject bestMatchArr = jData.GetField("plArr");
            // plArr is escaped JSON text as well; the raw string is what SaveRandomPlayers stores,
            // and LoadRandomPlayersFromLocal strips it the same way.
            JSONObject tmp = new JSONObject(bestMatchArr.str.Replace("\\", string.Empty));
            UIController.instance.randomPlayersFromServer = tmp;
            ReturningPlayer.TempList = tmp;

            Debug.Log("temp list is: " + ReturningPlayer.TempList.Count);
            // Adds each player's fb id, and then the user's own, to FbIdList, skipping any already
            // present.
            foreach (JSONObject player in tmp.list)
            {
                if (!FacebookPictures.FbIdList.Contains(player.GetField("fb").str))
                {
                    FacebookPictures.FbIdList.Add(player.GetField("fb").str);
                }
            }
            if (FacebookPictures.FbIdList.Contains(User.FbId))
            {
                Debug.Log("already present in the list");
            }
            else {
                FacebookPictures.FbIdList.Add(User.FbId);
            }
            if (MpGameList.instance != null)
            {
                MpGameList.instance.MakeBestMatchList(UIController.instance.randomPlayersFromServer);
            }
            SaveRandomPlayers(bestMatchArr.str);
        }else if (api == "uniqueId")
        {
            JSONObject tmp = jSyncData.GetField("d");
            anonymousUserId = tmp.GetField("user").str;
        } else if (api == "getGamesObj")
        {
            ProfileManager.ProfileResponseHandler(data);
        } else if(api == "getPlayerStatus")
        {
            Friends.updatePlayerStatus(data);
        }
    }

    /// <summary>
    /// Reads the keys written by SaveGameData. The "hs" and "lastTime" blocks assume that all keys
    /// saved with them are present too, which holds for files written by SaveGameData. Newer keys
    /// are optional and keep their defaults when missing.
    /// </summary>
    public static void LoadLocal(JSONObject jObj)
    {
        Game.RefId = jObj.GetField("refid").str;
        // This name is then always replaced by "pname" or, failing that, "name" from the file.
        if (User.FbId != string.Empty)
        {
            Game.Name = User.Name;
        }
        Game.Created = jObj.GetField("created").str;
        Game.PushId = jObj.GetField("pushid").str;
        Game.LastSync = Convert.ToInt32(jObj.GetField("lastsync").str);
        Game.Fbid = jObj.GetField("fbid").str;
        
        lastRandomPlayerSync = Convert.ToInt64(jObj.GetField("lastPlayersSync").str);
        if (jObj.HasField("notifyFriends"))
        {
            notifyFriends = Convert.ToBoolean(jObj.GetField("notifyFriends").str);
        }
        if (jObj.HasField("pname"))
        {
            Game.Name = jObj.GetField("pname").str;
        }else{
            Game.Name = jObj.GetField("name").str;
        }
        if (jObj.HasField("co"))
        {
            country = jObj.GetField("co").str;
        }else{
            // Files without "co" get the country from Util.getCountry.
            country = Util.getCountry();
        }
        if (jObj.HasField("hs"))
        {
            highestScore = Convert.ToInt32(jObj.GetField("hs").str);
            totalWordScore = Convert.ToInt32(jObj.GetField("tws").str);
            totalWordsPlayed = Convert.ToInt32(jObj.GetField("twp").str);
            drawValue = Convert.ToInt32(jObj.GetField("dgc").str);
            lossValue = Convert.ToInt32(jObj.GetField("lgc").str);
            winValue = Convert.ToInt32(jObj.GetField("wgc").str);
            bestWordId = Convert.ToInt32(jObj.GetField("bw").str);
            bestWordScore = Convert.ToInt32(jObj.GetField("bws").str);
            totalGameScore = Convert.ToInt32(jObj.GetField("avgs").str);
        }
        if (jObj.HasField("lastTime"))
        {
            Debug.Log("last time json obj is present");
            lastLaunchTime = Convert.ToInt64(jObj.GetField("lastTime").str);
            Debug.Log("last launch time is: " + lastLaunchTime);
            sessionCount = Convert.ToInt32(jObj.GetField("sc").str);
            rateCoolDown = Convert.ToBoolean(jObj.GetField("rateCool").str);
            rateCoolDownTime = Convert.ToInt64(jObj.GetField("laterTime").str);
            rated = Convert.ToBoolean(jObj.GetField("rated").str);
            oldbuildVersion = Convert.ToInt32(jObj.GetField("oldv").str);
            rateTimer = Convert.ToInt64(jObj.GetField("rateTimer").str);
        }else
        {
            Debug.Log("last time json is not present");
        }

        if (jObj.HasField("randomStarts"))
        {
            randomGameStarts = Convert.ToInt32(jObj.GetField("randomStarts").str);
        }

        if (jObj.HasField("botAnimShown"))
        {
            botAnimShown = Convert.ToInt32(jObj.GetField("botAnimShown").str);
        }

        if (jObj.HasField("fbPopupMoveIndex"))
        {
            fbPopupMoveIndex = Convert.ToInt32(jObj.GetField("fbPopupMoveIndex").str);
        }

        if (jObj.HasField("prevFbPopupTime"))
        {
            prevFbPopupTime = Convert.ToInt64(jObj.GetField("prevFbPopupTime").str);
        }

        if (jObj.HasField("fbPopupCount"))
        {
                fbPopupCount = Convert.ToInt32(jObj.GetField("fbPopupCount").str);
            }
    }

    /// <summary>
    /// Adds to GetGameObject the keys that are only kept on the device, then writes the result as a
    /// string dictionary. LoadGameData expects that file to be a BinaryFormatter-serialized
    /// Dictionary&lt;string, string&gt;.
    /// </summary>
    public static void SaveGameData()
    {
        JSONObject jObj = Game.GetGameObject();
        jObj.AddField("avgs", totalGameScore.ToString());
        jObj.AddField("lastTime", lastLaunchTime.ToString());
        jObj.AddField("sc", sessionCount.ToString());
        jObj.AddField("rateCool", rateCoolDown.ToString());
        jObj.AddField("laterTime", rateCoolDownTime.ToString());
        jObj.AddField("rated", rated.ToString());
        jObj.AddField("oldv", oldbuildVersion.ToString());
        jObj.AddField("rateTimer", rateTimer.ToString());
        jObj.AddField("randomStarts", randomGameStarts.ToString());
        jObj.AddField("botAnimShown", botAnimShown.ToString());
        jObj.AddField("fbPopupMoveIndex", fbPopupMoveIndex.ToString());
        jObj.AddField("prevFbPopupTime", prevFbPopupTime.ToString());
        jObj.AddField("fbPopupCount", fbPopupCount.ToString());
        Dictionary<string, string> toSave = jObj.ToDictionary();
        Util.WriteToFile("gameInfo.dat", toSave);   
    }

    /// <summary>
    /// Returns false when there is no saved file, leaving every field at its current value;
    /// otherwise it applies the file through LoadLocal.
    /// </summary>
    public static bool LoadGameData()
    {
        if (System.IO.File.Exists(Application.persistentDataPath + "/gameInfo.dat"))
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            using System.IO.FileStream file = System.IO.File.Open(Application.persistentDataPath + "/gameInfo.dat", System.IO.FileMode.Open);
            Dictionary<string, string> toLoad = (Dictionary<string, string>)bf.Deserialize(file);
            JSONObject jObj = new JSONObject(toLoad);
            LoadLocal(jObj);
            file.Close();
            return true;
        }else
        {
            return false;
        }
    }

    public static void SaveRandomPlayers(string data)
    {
        Util.WriteToFile("randomPlayers.dat", data);
    }

    public static void LoadRandomPlayersFromLocal()
    {
        object toLoad = Util.LoadFromFile("randomPlayers.dat");
        if (toLoad != null)
        {
            string loadedData = (string)toLoad;
            loadedData = loadedData.Replace("\\", string.Empty);
            UIController.instance.randomPlayersFromServer = new JSONObject(loadedData);

            ReturningPlayer.TempList = new JSONObject(loadedData);
        }
        else {
            GetBestMatchPlayers(true);
        }
    }

    /// <summary>
    /// Asks the server for an id only when User.RefId is empty; the "uniqueId" reply fills
    /// anonymousUserId.
    /// </summary>
    public static void GetAnonymousUserId()
    {
        if (User.RefId.Equals(string.Empty))
        {
            JSONObject tmp = new JSONObject();
            JSONObject final = new JSONObject();
            final.AddField("d", tmp);
            final.AddField("c", "game");
            final.AddField("a", "uniqueId");
            Connection conn = Connection.Conn;
            conn.SendRequest("https://server.example:13010/rest", final);
        }else{
            Debug.Log("refid already present");
        }
    }

    /// <summary>
    /// Set when NotifyPlayingFriends is called before the game refid matches the user's; the friend
    /// list is kept in playingFriendsStore until a sync arrives.
    /// </summary>
    private static bool waitingForGameSync = false;
    private static List<Friend2> playingFriendsStore = null;
    /// <summary>
    /// Called after each "sync" response to send a notification that was deferred for lack of a
    /// matching refid.
    /// </summary>
    public static void checkAndSendNotifyPlayingFriends()
    {
        if (User.RefId == refId)
        {
            if (waitingForGameSync)
            {
                if (playingFriendsStore.Count != 0)
                {
                    Debug.Log("sending notifs for pending users");
                    NotifyPlayingFriends(playingFriendsStore);
                }else{
                    Debug.Log("Not sending push notifs, since friend list not there");
                }
            }else{
                Debug.Log("No request pending");
            }
        }else{
            Debug.Log("Game and user refid not same");
        }
    }
    public static void NotifyPlayingFriends(List<Friend2> playingFriends)
    {
        // Defers instead of sending; checkAndSendNotifyPlayingFriends retries with the stored list
        // after the next sync.
        if (User.RefId != refId)
        {
            waitingForGameSync = true;
            playingFriendsStore = playingFriends;
            Debug.Log("Cant send notifs since game data is not same, waiting for game data to sync");
            return;
        }
        if (!notifyFriends)
        {
            Debug.Log("No need to notify friends since old user");
            return;
        }
        Debug.Log("Notifying friends");
        string refIds = string.Empty;
        // Builds a comma-joined list that keeps a trailing comma and skips empty refids, e.g. "a",
        // "" and "b" give "a,b,".
        foreach (Friend2 playingFriend in playingFriends)
        {
            if (playingFriend.RefId != string.Empty)
            {
                refIds += playingFriend.RefId + ",";
            }
        }
        if (refIds != string.Empty)
        {
            JSONObject temp = new JSONObject();
            temp = User.GetUserInfo(temp);
            temp.AddField("refIds", refIds);
            temp.AddField("fbid", User.FbId);
            Connection conn = Connection.Conn;
            conn.SendRequest("https://server.example:13010/rest", "notifyFriends", "game", temp);
        }
        // Cleared even when no refid qualified, so friends are notified at most once per user and
        // the pending state is dropped.
        notifyFriends = false;
        waitingForGameSync = false;
        playingFriendsStore = null;
    }

    /// <summary>
    /// As player 1 the user gains a win on WIN_STATE, RESIGN_STATE_2 or WIN_FORFEIT; as player 2 on
    /// the opposite set, LOSS_STATE, RESIGN_STATE_1 or LOSS_FORFEIT. UpdateLossParameters uses the
    /// same sets mirrored.
    /// </summary>
    public static void UpdateWinParameters(MultiPlayerGame mObj)
    {
        if (User.RefId == mObj.Player1RefId)
        {
            if (mObj.GameStatus == Util.WIN_STATE || mObj.GameStatus == Util.RESIGN_STATE_2 || mObj.GameStatus == Util.WIN_FORFEIT)
            {
                winValue++;
            }
        }
        if (User.RefId == mObj.Player2RefId)
        {
            if (mObj.GameStatus == Util.LOSS_STATE || mObj.GameStatus == Util.RESIGN_STATE_1 || mObj.GameStatus == Util.LOSS_FORFEIT)
            {
                winValue++;
            }
        }
    }

    public static void UpdateLossParameters(MultiPlayerGame mObj)
    {
        if (User.RefId == mObj.Player1RefId)
        {
            if (mObj.GameStatus == Util.LOSS_STATE || mObj.GameStatus == Util.RESIGN_STATE_1 || mObj.GameStatus == Util.LOSS_FORFEIT)
            {
                lossValue++;
            }
        }
        if (User.RefId == mObj.Player2RefId)
        {
            if (mObj.GameStatus == Util.WIN_STATE || mObj.GameStatus == Util.RESIGN_STATE_2 || mObj.GameStatus == Util.WIN_FORFEIT)
            {
                lossValue++;
            }
        }
    }

    /// <summary>
    /// Counts a draw whichever side the user played.
    /// </summary>
    public static void UpdateDrawParameters(MultiPlayerGame mObj)
    {
        if (mObj.GameStatus == Util.DRAW_STATE)
        {
            drawValue++;
        }
    }

    public static void ResetProfileParameters()
    {
        winValue = 0;
        lossValue = 0;
        drawValue = 0;
    }

    /// <summary>
    /// Takes this game's score ("sc") and its comma-separated word list ("wl") from the user's
    /// side; anyone who is not player 1 is treated as player 2. A score of 45 over "CAT,DOG,HAT"
    /// adds ceil(45/3) = 15 to totalGameScore. Split always returns at least one element, so the
    /// divisor is never zero.
    /// </summary>
    public static void UpdateAverageWordScore(MultiPlayerGame mObj)
    {
        int score = 0;
        if (User.RefId == mObj.Player1RefId)
        {
            // A score that does not parse leaves score at 0.
            int.TryParse(mObj.Player1Info["sc"], out score);
            totalWordScore = score;
            totalWordsPlayed = mObj.Player1Info["wl"].Split(',').Length;
        }
        else
        {
            int.TryParse(mObj.Player2Info["sc"], out score);
            totalWordScore = score;
            totalWordsPlayed = mObj.Player2Info["wl"].Split(',').Length;
        }
        totalGameScore += Mathf.CeilToInt((float)totalWordScore / (float)totalWordsPlayed);
    }

    /// <summary>
    /// Subtracts exactly what UpdateAverageWordScore added for the same game data, so the two
    /// cancel only if the player info is unchanged between calls.
    /// </summary>
    public static void RemoveAverageGameScore(MultiPlayerGame mObj)
    {
        int score = 0;
        if (User.RefId == mObj.Player1RefId)
        {
            int.TryParse(mObj.Player1Info["sc"], out score);
            totalWordScore = score;
            totalWordsPlayed = mObj.Player1Info["wl"].Split(',').Length;
        }
        else
        {
            int.TryParse(mObj.Player2Info["sc"], out score);
            totalWordScore = score;
            totalWordsPlayed = mObj.Player2Info["wl"].Split(',').Length;
        }
        totalGameScore -= Mathf.CeilToInt((float)totalWordScore / (float)totalWordsPlayed);
    }

    /// <summary>
    /// Makes the next "sync" response behave like the first one, which again starts User's next
    /// sync.
    /// </summary>
    public static void Reset()
    {
        firstSync = true;
        lastSync = 0;
    }

    /// <summary>
    /// A launch more than 1800 units after rateTimer starts a new session, e.g. rateTimer 1000 and
    /// launch 2900 differ by 1900, so sessionCount rises and "VIEW" is reset. rateTimer moves only
    /// then, so launches in between extend nothing.
    /// </summary>
    public static void CheckForSession()
    {
        currentLaunchTime = Util.GetCurrentTimestamp();
        if ((currentLaunchTime - rateTimer) > 1800)
        {
            sessionCount++;
            PlayerPrefs.SetInt("VIEW", 0);
            PlayerPrefs.Save();
            rateTimer = currentLaunchTime;
        }
    }
}
