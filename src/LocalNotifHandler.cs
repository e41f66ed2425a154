/*
 * Keeps a saved list of local-notification JSON payloads, each keyed by its due time in seconds,
 * along with a map of game id to request code and a request-code counter. Awake sets the shared
 * instance and loads, so LocalNotification can call it later. Every change is written back through
 * Save. Due or clicked entries are removed and passed to HandleLocalNotifWithData, and
 * ExportNotifInfo flattens the list to a pipe-separated text file.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using DG.Tweening;

public class LocalNotifHandler : MonoBehaviour
{
    /// <summary>
    /// Pairs of due timestamp (decimal string) and payload; duplicates are allowed, and Remove
    /// drops the first pair equal in both key and value.
    /// </summary>
    List<KeyValuePair<string,string>> localNotifInfo;
	public static LocalNotifHandler instance;

	/// <summary>
	/// Game id to the request code, as a string, of the OS notification cancelled once that game's
	/// bot move is handled.
	/// </summary>
	Dictionary<string, string> gameRequestCode;
	/// <summary>
	/// CancelLocalNotifications cancels every code from 1 up to one below this value.
	/// </summary>
	int requestCodeCounter = 1;

	public List<KeyValuePair<string,string>> LocalNotifInfo
	{
		get{
			return localNotifInfo;
		}
	}

	public Dictionary<string, string> GameRequestCode
	{
		get{
			return gameRequestCode;
		}
	}

	public int RequestCodeCounter
	{
		get{
			return requestCodeCounter;
		}
		set{
			requestCodeCounter = value;
		}
	}

	void Awake()
	{
		// Set before Load so the instance and its lists are ready for callers that run after this
		// Awake.
		instance = this;
		Load ();
	}

	public void Initialize()
	{
	}

	public void HandleLocalNotif(string data)
	{
		Debug.Log ("Multiplayer bot made the move " + data);
	}

	public void Save()
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("info", localNotifInfo);
		dict.Add("grc", gameRequestCode);
		dict.Add ("rcc", requestCodeCounter);

		Util.WriteToFile("localNotifInfo.dat", dict);
	}

	/// <summary>
	/// Joins JSON objects with "|": one per stored entry, then a summary of bot game count, current
	/// time and maximum, then one MPGAME_i request per missing bot game. Two entries, a count of 1
	/// and a maximum of 3 give five objects and four separators.
	/// </summary>
	public void ExportNotifInfo()
	{
		string data = string.Empty;
		Dictionary<string, string> dict = new Dictionary<string, string> ();

		foreach(KeyValuePair<string,string> entry in localNotifInfo)
		{
			// Backslash-escapes the payload's double quotes before it is nested as a string value.
			string val = entry.Value.Replace ("\"", "\\\"");

			dict.Add (entry.Key, val);
			data += new JSONObject (dict).Print () + "|";
			// The dictionary is reused, so clearing it keeps exactly one pair per object.
			dict.Clear ();
		}

		//Bot Notif new Multi Player Game
		int gamecount = UIController.instance.GetMultiPlayerBotGameCount ();
		dict.Add("mpbotGames", gamecount.ToString());
		dict.Add ("mpbotCheckTime", Util.GetCurrentTimestamp().ToString());

		dict.Add ("maxmpbotGames", Runtime.NewBotGameRepeatCount.ToString());

		data += new JSONObject (dict).Print () + "|";
		dict.Clear ();

		// No requests are made when the count already reaches the maximum.
		for (int i = gamecount; i < Runtime.NewBotGameRepeatCount; i++)
		{
			string key = UIController.instance.CreateRequestForBotGame ();

			dict.Add ("MPGAME_" + i, key);

			Debug.Log ("scheduling game "+new JSONObject(dict).Print());
			data += new JSONObject (dict).Print () + "|";
			dict.Clear ();
		}

		// The summary object is always added, so data is never empty and this drops the trailing
		// separator.
		if (data.Length > 0)
		{
			data = data.Substring (0, data.Length - 1);
		}

		Debug.Log ("exporting notif info "+data);
		Debug.Log (Application.persistentDataPath + "/botNotifInfo.txt");

		System.IO.File.WriteAllText(Application.persistentDataPath + "/botNotifInfo.txt",data);
	}

	/// <summary>
	/// Missing keys from an older localNotifInfo.dat fall back to an empty list, an empty map and
	/// counter 1.
	/// </summary>
	public void Load()
	{
		System.Object res = Util.LoadFromFile("localNotifInfo.dat");
		if (res != null)
		{
			Dictionary<string, object> dict = (Dictionary<string, object>)res;

            //when updating from older build without multiplayer notification
            if (dict.ContainsKey("info"))
            {
                localNotifInfo = (List<KeyValuePair<string, string>>)dict["info"];
            }
            else
            {
                localNotifInfo = new List<KeyValuePair<string, string>>();
            }
				
			if (dict.ContainsKey ("grc")) {
				gameRequestCode = (Dictionary<string, string>)dict ["grc"];
			}
			else {
				gameRequestCode = new Dictionary<string, string>();
			}
			
			if (dict.ContainsKey ("rcc")) {
				requestCodeCounter = (int)dict ["rcc"];
			}
			else {
				requestCodeCounter = 1;
			}
		}
		else 
		{
			// Falls back to botNotifInfo.dat, which holds only the list, and starts the code map
			// and counter fresh.
			res = Util.LoadFromFile("botNotifInfo.dat");
			if(res!=null)
			{
				Dictionary<string,List<KeyValuePair<string,string>>> dict = (Dictionary<string,List<KeyValuePair<string,string>>>)res;

				if (dict.ContainsKey ("info")) 
				{
					localNotifInfo = dict ["info"];
				} else 
				{
					localNotifInfo = new List<KeyValuePair<string,string>>();
				}
			}else
			{
				localNotifInfo = new List<KeyValuePair<string,string>>();
			}

			gameRequestCode = new Dictionary<string, string>();
			requestCodeCounter = 1;
		}
	}
		
	/// <summary>
	/// The key is parsed back with Convert.ToInt64 by TriggerLocalNotif; each call saves.
	/// </summary>
	public void StoreNotifInfo(long timestamp, string info)
	{
		KeyValuePair<string, string> newInfo = new KeyValuePair<string,string> (timestamp.ToString (), info);
        localNotifInfo.Add(newInfo);
        Save();
    }

	/// <summary>
	/// Only an MP_BOT_GAME_START entry can match: d must carry notifType, and every key in d must
	/// appear in the payload with the same string value. The first match is handled as a click,
	/// removed and saved; otherwise nothing changes.
	/// </summary>
	public void HandleLocalNotifClick(Dictionary<string,string> d)
	{
		KeyValuePair<string, string> entry = new KeyValuePair<string, string>();
		bool itemFound = false;

		foreach (KeyValuePair<string,string> storedEntry in localNotifInfo)
		{
			JSONObject notifJson = new JSONObject (storedEntry.Value);
			string type = notifJson.GetField ("notifType").str;

			if (d.ContainsKey ("notifType") && type == d["notifType"]) {
				switch (type) {
				case "BOT_MOVE_NOTIF":
					break;
				case "FORFEIT_REMINDER_1":
				case "FORFEIT_REMINDER_2":
					break;
				case "MP_BOT_GAME_START":
						itemFound = true;
						foreach(KeyValuePair<string,string>	data in d)
						{
							// A key in d that is missing from the payload is a mismatch.
							if(!notifJson.HasField(data.Key) || data.Value != notifJson.GetField(data.Key).str)
							{
								itemFound = false;
							}
						}
						break;
				default:
						break;
				}	

				if (itemFound) {
					HandleLocalNotifWithData (storedEntry.Value,true);
					entry = storedEntry;
					// Removal waits until after the loop because the list can't change while it is
					// enumerated.
					break;
				}
			}
		}

		if (itemFound) {
			localNotifInfo.Remove(entry);
			Save();
		}
	}
		
	//scans notif info for elapsed notifs and triggers their event
	public void TriggerLocalNotif()
    {
        // Seconds; entries due up to 5 seconds ahead count as elapsed, so one due at 1000 fires
        // from 995 on.
        long timestamp = Util.GetCurrentTimestamp();
		List<KeyValuePair<string,string>> removeList = new List<KeyValuePair<string,string>> ();

        foreach (KeyValuePair<string, string> entry in localNotifInfo)
        {
            long currTimestamp = Convert.ToInt64(entry.Key);

            if (currTimestamp <= timestamp + 5)
            {
				removeList.Add(entry);
            }
        }

		// Due entries are removed before each is handled; Save runs even when none was due.
		foreach (KeyValuePair<string, string> entry in removeList)
		{
			localNotifInfo.Remove(entry);
			HandleLocalNotifWithData(entry.Value);
		}

        Save();
    }

	/// <summary>
	/// Only BOT_MOVE_NOTIF acts: the move is rebuilt from the payload, applied, and the game's OS
	/// notification is cancelled.
	/// </summary>
	public void HandleLocalNotifWithData(string data,bool click = false)
	{
		Debug.Log("local notif event received with data " + data);

		JSONObject notifJson = new JSONObject(data);
		string type = notifJson.GetField("notifType").str;

		switch (type)
		{
			case "BOT_MOVE_NOTIF":
				string gid = notifJson.GetField("gameId").str;
				Move move = new Move();
				move.Word = notifJson.GetField("word").str;
				move.X = (int)notifJson.GetField("x").i;
				move.Y = (int)notifJson.GetField("y").i;
				move.Score = (int)notifJson.GetField("score").i;
				move.IsAcross = notifJson.GetField("isAcross").b;

				// A live play when the board shows this game; otherwise it goes through
				// UIController with the game id.
				if (Util.curScreen == Util.SCREEN_BOARD && GameController.currentGame.GameId == gid) {
					GameController.data.PlayBotMove (move);
				} else {
					UIController.instance.PerformBotMove (gid, move);
				}

				if (gameRequestCode.ContainsKey (gid)) {
					int requestCode = 1;
					// TryParse leaves 0 in requestCode when the stored code isn't a number.
					int.TryParse (gameRequestCode [gid], out requestCode);
					LocalNotification.CancelNotification (requestCode);
				}
			break;

			case "FORFEIT_REMINDER_1":
			case "FORFEIT_REMINDER_2":
				break;

			case "MP_BOT_GAME_START":
				break;

			default:
				break;
		}	
	}

	/// <summary>
	/// True at the first stored BOT_MOVE_NOTIF payload with this game id.
	/// </summary>
	public bool CheckIfGameScheduled(string gid)
	{
		foreach (KeyValuePair<string, string> entry in localNotifInfo)
		{
			JSONObject notifJson = new JSONObject(entry.Value);
			string type = notifJson.GetField("notifType").str;

			if(type == "BOT_MOVE_NOTIF")
			{
				string currGid = notifJson.GetField ("gameId").str;
				if(gid == currGid)
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Old reminders for the game are removed and saved first; new ones are stored only while the
	/// game runs and the last move wasn't this user's. With DaysToForfeit 4 they fall due in 2 and
	/// 3 days.
	/// </summary>
	public void ManageForfeitNotif(MultiPlayerGame mp)
	{
		Debug.Log ("manage forfeit notif for game "+mp.GameId);
		List<KeyValuePair<string,string>> removeList = new List<KeyValuePair<string,string>> ();

		foreach (KeyValuePair<string, string> entry in localNotifInfo)
		{
			JSONObject notifJson = new JSONObject(entry.Value);
			string type = notifJson.GetField("notifType").str;

			if(type == "FORFEIT_REMINDER_1" || type == "FORFEIT_REMINDER_2")
			{
				string gid = notifJson.GetField ("gameId").str;
				if (mp.GameId == gid) 
				{
					removeList.Add (entry);
				}
			}
		}

		foreach (var entry in removeList) 
		{
			localNotifInfo.Remove(entry);
		}
		Save ();

		if(!mp.GameOver && User.RefId != mp.LastPlayedBy)
		{
			Debug.Log ("scheduling forfeit notifs for game "+mp.GameId);
			string opponentName = mp.Player1Info ["nm"];
			if (User.RefId == mp.Player1RefId) {
				opponentName = mp.Player2Info ["nm"];
			}

			//set notif 1
			JSONObject notifJson = new JSONObject ();
			notifJson.AddField ("gameId", mp.GameId);
			notifJson.AddField ("notifType", "FORFEIT_REMINDER_1");
			notifJson.AddField ("title", "WordWars");
			notifJson.AddField ("message", opponentName);
			long time = Util.GetCurrentTimestamp () + Runtime.DaysToForfeit / 2 * Util.ONE_DAY;
			Debug.Log ("Reminder 1 after " + time);
			// Only recorded in the list; no OS notification is scheduled here.
			instance.StoreNotifInfo (time, notifJson.ToString());

			//set notif 2
			notifJson = new JSONObject ();
			notifJson.AddField ("gameId", mp.GameId);
			notifJson.AddField ("notifType", "FORFEIT_REMINDER_2");
			notifJson.AddField ("title", "WordWars");
			notifJson.AddField ("message", opponentName);
			time = Util.GetCurrentTimestamp () + (Runtime.DaysToForfeit - 1) * Util.ONE_DAY;
			Debug.Log ("Reminder 2 after " + time);
			instance.StoreNotifInfo (time, notifJson.ToString());

		}
	}

	/// <summary>
	/// With a counter of 4 this cancels 1, 2 and 3, then resets counter, map and list and saves.
	/// </summary>
	public void CancelLocalNotifications()
	{
		for (int i = 1; i < requestCodeCounter; i++) {
			LocalNotification.CancelNotification(i);
		}
		requestCodeCounter = 1;
		gameRequestCode.Clear ();
		localNotifInfo.Clear ();
		Save ();
	}
}
