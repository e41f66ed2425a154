/*
 * Keeps the player's Facebook friend lists and the game server's list of friends who play, and
 * stores them on disk. Friends holds shared static state. SyncFriendLists pages through the Graph
 * API for friends and invitable friends, and the last friends page triggers syncPsFriends.
 * respHandler takes the server reply, fills playing friends' RefIds by name or Facebook id, saves,
 * and asks for play status. Friend2 is the record in every list, with string, JSON and Friend
 * conversions that let load read any of three save files.
 */
using System;
using System.Collections.Generic;

using System.Text;
using Firebase.Database;
using Facebook.Unity;

using Facebook;

using UnityEngine;
using Firebase;
using System.Collections;

[System.Serializable]
public class Friend
{
	private	string name, email, refId, fbId, token, url;

	/// <summary>
	/// Token and Url are not set here, so they stay null until assigned.
	/// </summary>
	public Friend()
	{
		name = String.Empty;
		email = String.Empty;
		refId = String.Empty;
		fbId = String.Empty;
	}

	public string Name {
		get {
			return name;
		}
		set {
			name = value;
		}
	}

	public string Email {
		get {
			return email;
		}
		set {
			email = value;
		}
	}

	public string RefId {
		get {
			return refId;
		}
		set {
			refId = value;
		}
	}

	public string FbId {
		get {
			return fbId;
		}
		set {
			fbId = value;
		}
	}

	public string Token {
		get {
			return token;
		}
		set {
			token = value;
		}
	}

	public string Url {
		get {
			return url;
		}
		set {
			url = value;
		}
	}

	
}

[System.Serializable]
public class Friend2
{

	private string name, email, refId, fbId, token, url;
	/// <summary>
	/// Last-played value from the server status reply; the constructor leaves it 0, and
	/// load(Friend) sets -1.
	/// </summary>
	public int lastPlayed;

	public Friend2()
	{
		name = String.Empty;
		email = String.Empty;
		refId = String.Empty;
		fbId = String.Empty;
	}

	/// <summary>
	/// Field names here must match those load(JSONObject) reads back from the middle save format.
	/// </summary>
	public JSONObject toJson()
	{
		var obj = new JSONObject();
		obj.SetField("name",name);
		obj.SetField("email",email);
		obj.SetField("refId",refId);
		obj.SetField("fbId",fbId);
		obj.SetField("token",token);
		obj.SetField("url",url);
		obj.SetField("lastPlayed", lastPlayed);
		return obj;
	}

	/// <summary>
	/// Semicolon-delimited in a fixed field order that load(string) depends on. A ';' inside a
	/// field is written as "%3B" (and a '%' as "%25"), so no field shifts. Example: "Ann;;r1;f1;;;-1;".
	/// </summary>
	public string encode()
	{
		var sb = new StringBuilder();
		sb.Append(escape(name) + ";");
		sb.Append(escape(email) + ";");
		sb.Append(escape(refId) + ";");
		sb.Append(escape(fbId) + ";");
		sb.Append(escape(token) + ";");
		sb.Append(escape(url) + ";");
		sb.Append(lastPlayed + ";");
		return sb.ToString();
	}

	/// <summary>
	/// A null field passes through as null, and appending ";" then writes it as an empty field, so
	/// it reloads as an empty string rather than null.
	/// </summary>
	static string escape(string s)
	{
		return s == null ? s : s.Replace("%", "%25").Replace(";", "%3B");
	}

	public void load(string encodedStr)
	{
		// The trailing ';' from encode gives an eighth, empty piece that no case handles, so it is
		// ignored; a string with fewer pieces leaves later fields as they were.
		var arr = encodedStr.Split(';');
		for (int i = 0; i < arr.Length; i++)
		{
			// "%3B" is undone before "%25" so an escaped literal survives: a field "%3B" was
			// written as "%253B", which holds no "%3B", and then turns back into "%3B".
			var s = arr[i].Replace("%3B", ";").Replace("%25", "%");
			switch (i)
			{
			case 0:
				name = s;
				break;
			case 1:
				email = s;
				break;
			case 2:
				refId = s;
				break;
			case 3:
				fbId = s;
				break;
			case 4:
				token = s;
				break;
			case 5:
				url = s;
				break;
			case 6:
				// int.Parse throws if this piece is not a whole number.
				lastPlayed = int.Parse(s);
				break;
			}
		}
	}

	public void load(Friend obj)
	{
		name = obj.Name;
		email = obj.Email;
		refId = obj.RefId;
		fbId = obj.FbId;
		token = obj.Token;
		url = obj.Url;
		// The oldest format stores no last-played value, so -1 is used for it.
		lastPlayed = -1;
	}

	public void load(JSONObject obj)
	{
		name = obj.GetField("name").str;
		email = obj.GetField("email").str;
		refId = obj.GetField("refId").str;
		fbId = obj.GetField("fbId").str;
		token = obj.GetField("token").str;
		url = obj.GetField("url").str; 
		lastPlayed = (int)obj.GetField("lastPlayed").i;
	}

	// The same friend is the same Facebook id (Token), so Contains and the invitableTsList keys
	// match a fresh or reloaded Friend2 of that friend.
	public override bool Equals(object obj)
	{
		var f = obj as Friend2;
		return f != null && f.token == token;
	}

	/// <summary>
	/// Matches Equals, so entries with the same Token hash alike, as the Hashtable keys of
	/// invitableTsList need; a null Token hashes to 0.
	/// </summary>
	public override int GetHashCode()
	{
		return token == null ? 0 : token.GetHashCode();
	}

	public string Name {
		get {
			return name;
		}
		set {
			name = value;
		}
	}

	public string Email {
		get {
			return email;
		}
		set {
			email = value;
		}
	}

	public string RefId {
		get {
			return refId;
		}
		set {
			refId = value;
		}
	}

	public string FbId {
		get {
			return fbId;
		}
		set {
			fbId = value;
		}
	}

	public string Token {
		get {
			return token;
		}
		set {
			token = value;
		}
	}

	public string Url {
		get {
			return url;
		}
		set {
			url = value;
		}
	}

	/// <summary>
	/// Keeps input order; Save writes the newest format with this.
	/// </summary>
	public static List<string> serialize_str(List<Friend2> arr)
	{
		var list = new List<string>();
		foreach(var x in arr)
		{
			list.Add(x.encode());
		}
		return list;
	}

	/// <summary>
	/// Reads the newest format, one encode string per entry, through load(string).
	/// </summary>
	public static List<Friend2> deSerialise(List<string> arr)
	{
		var data = new List<Friend2>();
		foreach (var x in arr)
		{
			Friend2 obj = new Friend2();
			obj.load(x);
			data.Add(obj);
		}
		return data;
	}

	public static List<JSONObject> serialize(List<Friend2> arr)
	{
		var list = new List<JSONObject>();
		foreach (var x in arr)
		{
			list.Add(x.toJson());
		}
		return list;
	}

	/// <summary>
	/// Reads the middle save format, one JSONObject per entry.
	/// </summary>
	public static List<Friend2> deSerialise(List<JSONObject> arr)
	{
		var data = new List<Friend2>();
		foreach (var x in arr)
		{
			Friend2 obj = new Friend2();
			obj.load(x);
			data.Add(obj);
		}
		return data;
	}

	public static List<Friend2> deSerialise(List<Friend> arr)
	{
		List<Friend2> data = new List<Friend2>();
		foreach (var x in arr)
		{
			Friend2 obj = new Friend2();
			obj.load(x);
			data.Add(obj);
		}
		return data;
	}
}



/// <summary>
/// All state is static, and asynchronous Facebook and server callbacks swap or refill the lists, so
/// readers see whatever the last finished step left.
/// </summary>
public static class Friends
{
	/// <summary>
	/// Grows across syncs and is never cleared here; Token equality keeps duplicates out.
	/// </summary>
	public static List<Friend2> invitableFriends = new List<Friend2>();

	public static List<Friend2> playingFriends = new List<Friend2>();

	/// <summary>
	/// The list from before a sync, restored if any friends page request fails.
	/// </summary>
	private static List<Friend2> oldPlayingFriends;

	public static List<Friend2> psFriends = new List<Friend2>();

	/// <summary>
	/// Keyed by Friend2, so by Token; each new invitable friend is added with value 0 and the table
	/// is saved whole.
	/// </summary>
	public static Hashtable invitableTsList = new Hashtable();

	public const string FILENAME = "friends.dat";
	public const string FILENAME2 = "friends_new.dat";
	public const string FILENAME3 = "friends_2.dat";

	/// <summary>
	/// Time of the last handled server friends reply; 0 means none yet, which respHandler uses to
	/// show the multiple-game screen once.
	/// </summary>
	private static long lastSync = 0;

	/// <summary>
	/// Set when a Facebook sync starts, not when it ends, so a failed sync still waits out the 300
	/// seconds.
	/// </summary>
	private static long fbFriendLastSync = 0;

	/// <summary>
	/// Stored as int; -1 makes the first status check due at once.
	/// </summary>
	public static int lastFBPlayingStatusSync = -1;

	/// <summary>
	/// True while load reads the files, so SyncFriendLists does nothing until the lists are in
	/// place.
	/// </summary>
	private static bool localLoadInProgress = false;
	
	/// <summary>
	/// Lazy set of server friend refIds built by typeOfFriend; set to null whenever psFriends is
	/// replaced so it gets rebuilt.
	/// </summary>
	private static Dictionary<string, bool> psFriendRefIdMap = null;

	/// <summary>
	/// lastSync only moves when respHandler handles a reply, so until then non-forced calls keep
	/// passing the time check.
	/// </summary>
	public static void syncPsFriends(bool force = false)
	{
		if (!Util.IsFbLoggedIn())
		{
			UnityEngine.Debug.Log("Not syncing ps friends since fb not loggeed in");
			return;
		}
		// Check 100 seconds
		bool sync = Util.passesBasicSyncChecks(lastSync,100);
		if (!sync && !force)
		{
			return;
		}
		var obj = new JSONObject();
		obj.AddField("refId", User.RefId);
		obj.AddField("fbAccessToken", User.FbAccessToken);
		obj.AddField("force", force.ToString());
		var conn = Connection.Conn;
		conn.SendRequest("https://game-server.example:9001/rest", "sync2", "psfriends", obj);
	}

	/// <summary>
	/// Starts both Graph API pagings at once; they run independently, and only the friends paging
	/// leads on to the server sync.
	/// </summary>
	public static void SyncFriendLists(bool force = false)
	{
		if (!Util.IsFbLoggedIn() || localLoadInProgress || !FB.IsInitialized)
		{
			return;
		}
		// Check 300 seconds
		bool sync = Util.passesBasicSyncChecks(fbFriendLastSync, 300);
		if (!sync && !force)
		{
			return;
		}
		fbFriendLastSync = Util.GetCurrentTimestamp();
		oldPlayingFriends = playingFriends;
		playingFriends = new List<Friend2>();
		GetPlayingFriends();
		GetInvitableFriends();
	}

	private static void GetPlayingFriends()
	{
		UnityEngine.Debug.Log("fbid = " + User.FbId);
		FB.API("/me/friends", HttpMethod.GET, FriendListCallback);
	}

	/// <summary>
	/// Each page appends to playingFriends and asks for the next 25 after the page's cursor through
	/// this same callback. An error on any page restores the old list and drops pages already
	/// added. An empty data page ends the chain without a server sync.
	/// </summary>
	private static void FriendListCallback(IResult result)
	{
		if (result.Error != null)
		{
			playingFriends = oldPlayingFriends;
		}
		else
		{
			var obj = new JSONObject(result.RawResult);
			if (obj.GetField("data").list.Count > 0)
			{
				var pagingObj = obj.GetField("paging");
				foreach (var friendObj in obj.GetField("data").list)
				{
					Friend2 tmpFriend = new Friend2();
					tmpFriend.Name = friendObj.GetField("name").str;
					tmpFriend.FbId = friendObj.GetField("id").str;
					playingFriends.Add(tmpFriend);
				}
				if (pagingObj != null && pagingObj.HasField("next"))
				{
					string cursor = pagingObj.GetField("cursors").GetField("after").str;
					string url = "/me/friends?access_Token=" + User.FbAccessToken + "&pretty=0&limit=25&after=" + cursor;
					FB.API(url, HttpMethod.GET, FriendListCallback);
				}
				else
				{
					UnityEngine.Debug.Log("Inside Else condition and will now sync ps friends");
					// Not forced, so it still needs the 100-second check to pass.
					syncPsFriends();
				}
			}
		}
	}

	private static void GetInvitableFriends()
	{
		var url = "/me/invitable_friends?fields=picture.width(200).height(200),first_name,id&access_Token="+User.FbAccessToken;

		FB.API(url, HttpMethod.GET, FriendInviteListCallBack);
	}

	/// <summary>
	/// Like FriendListCallback, but entries merge into the existing list, an empty error string
	/// counts as success, and the last page saves to disk instead of syncing with the server.
	/// </summary>
	private static void FriendInviteListCallBack(IResult result)
	{
		if (result.Error == null || result.Error == string.Empty)
		{
			var obj = new JSONObject(result.RawResult);
			if (obj.GetField("data").list.Count > 0)
			{
				var pagingObj = obj.GetField("paging");
				var data = obj.GetField("data");
				var list = data.list;
				foreach(var friendObj in list)
				{
					var tmpFriend = new Friend2();
					tmpFriend.Name = friendObj.GetField("first_name").str;
					tmpFriend.Url = friendObj.GetField("picture").GetField("data").GetField("url").str;
					// The Graph id goes into Token, not FbId, and Token is what Equals compares.
					tmpFriend.Token = friendObj.GetField("id").str;
					
					// This check also keeps invitableTsList.Add from meeting a duplicate key.
					if(!invitableFriends.Contains(tmpFriend))
					{
						invitableFriends.Add(tmpFriend);
						invitableTsList.Add(tmpFriend,0);
					}
				}
				if (pagingObj != null && pagingObj.HasField("next"))
				{
					string cursor = pagingObj.GetField("cursors").GetField("after").str;
					var url = "/me/invitable_friends?fields=picture.width(200).height(200),first_name,id&access_Token="+User.FbAccessToken+"&pretty=0&limit=25&after="+ cursor;

					FB.API(url, HttpMethod.GET, FriendInviteListCallBack);
				}
				else
				{
					Save();
				}
			}
		}
	}

	// This is the response handler for the ps friends sync
	public static void respHandler(string data)
	{
		// Only the "sync" action is handled; any other reply is ignored.
		var obj = new JSONObject(data);
		string actionType = obj.GetField("a").str;
		if (actionType == "sync")
		{
			// Load ps friends list
			var realData = obj.GetField("d");
			string tmpPsFriends = realData.GetField("psfriends").str;
			// The psfriends value is JSON text carrying escaping backslashes, which are stripped
			// before it is parsed again.
			tmpPsFriends = tmpPsFriends.Replace("\\", string.Empty);

			obj = new JSONObject(tmpPsFriends);
			string str = obj.GetField("Friends").str;
			// An empty list returns before clearing, so psFriends and lastSync stay as they were.
			if(str == string.Empty)
			{
				return;
			}
			var temp = str.Split(';');
			UnityEngine.Debug.Log("frind info length is: " + temp.Length);
			// Each response holds the whole list, so it replaces the previous one.
			psFriends.Clear();
			foreach (string x in temp)
			{
				// Each entry is "name,refId,fbId"; e.g. "Ann,r1,f1;Bob,r2,f2" gives two friends.
				// An entry with fewer than three parts throws here.
				var tempInfo = x.Split(',');
				var psFriend = new Friend2();
				psFriend.Name = tempInfo[0];
				psFriend.RefId = tempInfo[1];
				psFriend.FbId = tempInfo[2];
				psFriends.Add(psFriend);
			}
			// typeOfFriend rebuilds its map from the new list.
			psFriendRefIdMap = null;
			if(lastSync == 0)
			{
				User.CheckAndShowMultipleGameScreen();
			}
			lastSync = Util.GetCurrentTimestamp();
			// RefIds are filled in before Save and before the playing friends go to Game, and the
			// status check then runs on the new list.
			mapPlayingAndPSFriends();
			Save();
			Game.NotifyPlayingFriends(playingFriends);

			// Check and run fb friend status update
			checkAndSyncPSFriendsStatus();
		}
	}

	/// <summary>
	/// Only empty RefIds are filled, by name match first and Facebook id second. Among duplicate
	/// server entries the first wins: two "Ann" entries with r1 and r2 give r1.
	/// </summary>
	public static void mapPlayingAndPSFriends()
	{
		var nameMap = new Dictionary<string, string>();
		var fbIdMap = new Dictionary<string, string>();
		foreach (Friend2 psf in psFriends)
		{
			if (!nameMap.ContainsKey(psf.Name))
			{
				nameMap.Add(psf.Name, psf.RefId);
			}
			if (!fbIdMap.ContainsKey(psf.FbId))
			{
				fbIdMap.Add(psf.FbId, psf.RefId);
			}
		}
		foreach (var x in playingFriends)
		{
			if (x.RefId == string.Empty)
			{
				if (nameMap.ContainsKey(x.Name))
				{
					x.RefId = nameMap[x.Name];
				}
				else if (fbIdMap.ContainsKey(x.FbId))
				{
					x.RefId = fbIdMap[x.FbId];
				}
			}
		}
		if(Util.curScreen == Util.SCREEN_MULTIPLAYER_FRIENDS3)
		{
			FbFriendList.instance.PostShow();
		}
	}

	/// <summary>
	/// Writes only the newest format, with lists as encode strings that load's first branch reads
	/// back.
	/// </summary>
	public static void Save()
	{
		var obj = new Dictionary<string, object>();
		obj.Add("psfriends", Friend2.serialize_str(psFriends));
		obj.Add("playingFriends", Friend2.serialize_str(playingFriends));
		obj.Add("invitableFriends", Friend2.serialize_str(invitableFriends));
		obj.Add("lastSync", lastSync);
		obj.Add("fbFriendLastSync", fbFriendLastSync);
		obj.Add("invitableTsList", invitableTsList);
		obj.Add("lfss", lastFBPlayingStatusSync);

		Util.WriteToFile(Friends.FILENAME3, obj);
	}

	/// <summary>
	/// Tries the newest file, then the middle one, then the oldest, and uses the first that loads;
	/// a read error is logged and treated as no file. A missing fbFriendLastSync becomes 0, while a
	/// missing lfss keeps the current value. With no file, the current lists stay.
	/// </summary>
	public static void load()
	{
		localLoadInProgress = true;
		object obj = null;
		try
		{
			obj = Util.LoadFromFile(Friends.FILENAME3);
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogError(ex.Message);
		}
		if (obj != null)
		{
			var data = (Dictionary<string, object>)obj;
			psFriends = Friend2.deSerialise((List<string>)data["psfriends"]);
			playingFriends = Friend2.deSerialise((List<string>)data["playingFriends"]);
			invitableFriends = Friend2.deSerialise((List<string>)data["invitableFriends"]);
			invitableTsList = (Hashtable)data["invitableTsList"];
			// A boxed value of any type other than long makes this cast throw.
			lastSync = (long)data["lastSync"];

			if (data.ContainsKey("fbFriendLastSync"))
			{
				fbFriendLastSync = (long)data["fbFriendLastSync"];
			}
			else
			{
				fbFriendLastSync = 0;
			}

			if (data.ContainsKey("lfss"))
			{
				lastFBPlayingStatusSync = (int)data["lfss"];
			}
		}
		else
		{
			try
			{
				obj = Util.LoadFromFile(Friends.FILENAME2);
			}
			catch (Exception ex)
			{
				UnityEngine.Debug.LogError(ex.Message);
			}
			if (obj != null)
			{
				var data = (Dictionary<string, object>)obj;
				psFriends = Friend2.deSerialise((List<JSONObject>)data["psfriends"]);
				playingFriends = Friend2.deSerialise((List<JSONObject>)data["playingFriends"]);
				invitableFriends = Friend2.deSerialise((List<JSONObject>)data["invitableFriends"]);
				invitableTsList = (Hashtable)data["invitableTsList"];
				lastSync = (long)data["lastSync"];

				if (data.ContainsKey("fbFriendLastSync"))
				{
					fbFriendLastSync = (long)data["fbFriendLastSync"];
				}
				else
				{
					fbFriendLastSync = 0;
				}

				if (data.ContainsKey("lfss"))
				{
					lastFBPlayingStatusSync = (int)data["lfss"];
				}
			}
			else
			{
				try
				{
					obj = Util.LoadFromFile(Friends.FILENAME);
				}
				catch (Exception ex)
				{
					UnityEngine.Debug.LogError(ex.Message);
				}
				if (obj != null)
				{
					var data = (Dictionary<string, object>)obj;
					psFriends = Friend2.deSerialise((List<Friend>)data["psfriends"]);
					playingFriends = Friend2.deSerialise((List<Friend>)data["playingFriends"]);
					invitableFriends = Friend2.deSerialise((List<Friend>)data["invitableFriends"]);
					invitableTsList = (Hashtable)data["invitableTsList"];
					lastSync = (long)data["lastSync"];

					if (data.ContainsKey("fbFriendLastSync"))
					{
						fbFriendLastSync = (long)data["fbFriendLastSync"];
					}
					else
					{
						fbFriendLastSync = 0;
					}
				}
			}
		}

		// The lists were replaced, so the refId cache is dropped. The flag is cleared before
		// SyncFriendLists, which would otherwise return at once.
		psFriendRefIdMap = null;
		localLoadInProgress = false;
		SyncFriendLists();
		checkAndSyncPSFriendsStatus();
	}

	/// <summary>
	/// Due once more than 15 days (1,296,000 seconds) have passed since the last status update.
	/// Sends all refIds joined by commas, e.g. "r1,r2"; with no server friends, nothing is sent.
	/// </summary>
	public static void checkAndSyncPSFriendsStatus()
	{
		if(Util.GetCurrentTimestamp() - lastFBPlayingStatusSync > 15 * 24 * 3600)
		{
			string refidStr = null;
			foreach (var x in psFriends)
			{
				if(refidStr == null)
					refidStr = x.RefId;
				else
					refidStr = refidStr + "," + x.RefId;
			}
			if (refidStr != null)
			{
				var obj = new JSONObject();
				obj.AddField("refids", refidStr);
				
				var conn = Connection.Conn;
				conn.SendRequest("https://game-server.example:13010/rest", "getPlayerStatus", "game", obj);
			}
		}
	}

	/// <summary>
	/// If "d" is null, this returns without stamping the time, so the next check asks again.
	/// Otherwise "plArr" is JSON text with escaping backslashes, listing objects with refId "r" and
	/// last-played "lp".
	/// </summary>
	public static void updatePlayerStatus(string data)
	{
		var obj = new JSONObject(data);
		
		var o = obj.GetField("d");
		if (o.ToString() == "null")
		{
			return;
		}

		var flArrObj = o.GetField("plArr");
		var flArrObj2 = new JSONObject(flArrObj.str.Replace("\\",string.Empty));

		// Map each player status with refId
		var playerStatusMap = new Dictionary<string, int>();
		if (flArrObj2.list != null && flArrObj2.list.Count != 0)
		{
			// add player status with map
			foreach (var x in flArrObj2.list)
			{
				// For a repeated refId, the last value in the list wins.
				if(playerStatusMap.ContainsKey(x.GetField("r").str))
				{
					playerStatusMap[x.GetField("r").str] = (int)x.GetField("lp").i;
				}
				else
				{
					playerStatusMap.Add(x.GetField("r").str, (int)x.GetField("lp").i);

				}
			}
		}

		// check and update the status of each fb friend
		foreach(var x in psFriends)
		{
			// Only server friends whose refId appears in the reply change.
			if (playerStatusMap.ContainsKey(x.RefId) && x.lastPlayed != playerStatusMap[x.RefId])
			{
				x.lastPlayed = playerStatusMap[x.RefId];
			}
		}

		lastFBPlayingStatusSync = (int)Util.GetCurrentTimestamp();
		Save();
	}

	/// <summary>
	/// A "%" prefix means a bot: "%BOT%" exactly gives "solo" and any other, e.g. "%X%", gives
	/// "multi_bot". A refId found among psFriends gives "friend", and anything else gives "random".
	/// </summary>
	public static string typeOfFriend(string refid)
	{
		// generate psFriendRefIdMap if does not exist
		if(psFriendRefIdMap == null)
		{
			// Duplicate refIds are added once; the map lasts until psFriends is replaced.
			psFriendRefIdMap = new Dictionary<string, bool>();
			foreach (Friend2 psFriend in psFriends)
			{
				if (!psFriendRefIdMap.ContainsKey(psFriend.RefId))
				{
					psFriendRefIdMap.Add(psFriend.RefId, true);
				}
			}
		}
		// Now identify type of friend
		string str = string.Empty;
		if(refid.StartsWith("%"))
		{
			if(refid.Equals("%BOT%"))
			{
				str = "solo";
			}
			else
			{
				str = "multi_bot";
			}
		}
		else if(psFriendRefIdMap.ContainsKey(refid))
		{
			str = "friend";
		}
		else
		{
			str = "random";
		}
		return str;
	}

}
