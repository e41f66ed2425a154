/*
 * Keeps the current player's profile in static fields and moves it between three JSON shapes.
 * GetUserObject builds a lowercase-keyed object that is sent as the login request and also written
 * to playerInfo.dat. LoadLocal reads that file shape back, and LoadServerObj reads the server's
 * capitalized shape. UserResponseHandler handles a "save" reply. It may switch to an older
 * account, records install tracking once per account, resets game state and starts further syncs.
 * syncsDone is compared against 2 by TriggerNextSync and CheckAndShowMultipleGameScreen, and those
 * methods and ResetData set it back to 0.
 */
using System;
using System.Net.NetworkInformation;
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using DG.Tweening;
using UnityEngine.UI;

public static class User
{
	private static String refId = string.Empty;
	
	private static String name = string.Empty;
	
	private static String email = string.Empty;
	
	private static String gender = string.Empty;
	
	private static String fbId = string.Empty;

	private static String curDevice = string.Empty;

	private static String infoHash = string.Empty;
	
	private static String created = string.Empty;

	private static String deviceHash = string.Empty;

	private static string advertiserId = string.Empty;

	private static string adjustDeviceId = string.Empty;

	private static string fbAccessToken = string.Empty;

	private static bool permission;

    public static int syncsDone = 0;

    public static bool canShowFtue = false;

    /// <summary>
    /// LoadLocal reads every key written here back into its field, except gid, which is fixed.
    /// </summary>
    public static JSONObject GetUserObject()
	{
		JSONObject jObj = new JSONObject ();
		jObj.AddField ("refId", refId);
		jObj.AddField ("name", name);
		jObj.AddField ("email", email);
		jObj.AddField ("gender", gender);
		jObj.AddField ("fbId", fbId);
		jObj.AddField ("infoHash", infoHash);
		jObj.AddField ("created", created);
		jObj.AddField ("deviceHash", deviceHash);
		jObj.AddField ("advertiserId", advertiserId);
		jObj.AddField ("adjustDeviceId", adjustDeviceId);
		jObj.AddField ("gid", "10");
		// A null token is sent as an empty string, so the fbAccessToken key is always present.
		if(fbAccessToken != null) {
			jObj.AddField ("fbAccessToken", fbAccessToken);
		} else {
			jObj.AddField ("fbAccessToken", string.Empty);
		}
		// Sets the static field as a side effect, so later calls and the CurDevice getter see the
		// resolved id. The literal is used only when the device id is also empty.
		if(curDevice == string.Empty) curDevice = Util.GetDeviceId ();
		if( curDevice == string.Empty) curDevice = "unityexplorer";
		jObj.AddField ("curDevice", curDevice);
		return jObj;
	}

	public static String RefId {
		get { 
			// Reads the saved file lazily. LoadLocal sets the field through the setter, so this
			// getter does not recurse. If the file is missing or holds an empty id, every read
			// tries the file again.
			if(refId == string.Empty && PlayerPrefs.HasKey ("FIRST_LAUNCH")) {
				LoadUserData ();
			}
			return refId; 
		}
		set {
			refId = value;
		}
	}

	public static String Name {
		get { 
			return name; 
		}
		set {
			name = value;
		}
	}
	
	public static String Email {
		get { 
			return email; 
		}
		set {
			email = value;
		}
	}
	
	public static String Gender {
		get { 
			return gender; 
		}
		set {
			gender = value;
		}
	}
    
    public static String FbId {
        get {
            return fbId;
        }
        set {
            fbId = value;
        }
    }

    public static string CurDevice {
        get {
            return curDevice;
        }
        set {
            curDevice = value;
        }
    }

    public static String InfoHash {
        get {
            return infoHash;
        }
        set {
            infoHash = value;
        }
    }
    
    public static String Created {
        get {
            return created;
        }
        set {
            created = value;
        }
    }

    public static String DeviceHash {
        get {
            return deviceHash;
        }
        set {
            deviceHash = value;
        }
    }

	public static String AdvertiserId {
		get {
			return advertiserId;
		}
		set {
			advertiserId = value;
		}
	}

	public static String AdjustDeviceId {
		get {
			return adjustDeviceId;
		}
		set {
			adjustDeviceId = value;
		}
	}

	public static String FbAccessToken {
		get {
			return fbAccessToken;
		}
		set {
			fbAccessToken = value;
		}
	}

	public static bool Permission {
		get {
			return permission;
		}
		set {
			permission = value;
		}
	}

	/// <summary>
	/// Wraps the user object in an envelope with the fields d (data), c "user" and a "login".
	/// </summary>
	public static void SyncUserData () {
		JSONObject userObj = GetUserObject ();
		
		JSONObject reqObj = new JSONObject ();
		
		reqObj.AddField ("d", userObj);
		reqObj.AddField ("c", "user");
		reqObj.AddField ("a", "login");
		
		Connection conn = Connection.Conn;
		
		conn.SendRequest ("https://game-server.example:9001/rest", reqObj);
	}

	/// <summary>
	/// Only a "save" action changes state, but every reply is logged and saved at the end.
	/// prevRefId is read through the getter, so it may load the saved id from file first.
	/// </summary>
	public static void UserResponseHandler (string data) {
		string prevRefId = RefId;
		
		JSONObject jsonData = new JSONObject (data, -2);
		
		string action = jsonData.GetField ("a").str;

		bool firstTime = false;

		bool restoreAccount = false;

		if (action == "save") 
		{
			JSONObject innerData = jsonData.GetField ("d");

			// The earlier RefId read has already tried the file, so firstTime means no id was in
			// memory or in the saved file.
			if(refId == string.Empty) {
				firstTime = true;
			}			

			string userObj = innerData.GetField ("user").str;

			// The user field holds escaped JSON as a string, and removing every backslash lets it
			// parse as an object.
			userObj = userObj.Replace("\\", string.Empty);

			jsonData = new JSONObject(userObj, -2);

			LoadServerObj(jsonData);

			// A non-empty additionalInfoHash means a second account came back. The one created
			// earlier wins. For example, local created "1700" and additional Created 1500 gives
			// 1500 < 1700, so the additional account is loaded. Convert.ToInt64 throws
			// FormatException if created is empty or not numeric.
			if (innerData.GetField ("additionalInfoHash").str != string.Empty)
			{
				string tempStr = innerData.GetField ("additionalUser").str;

				tempStr = tempStr.Replace("\\", string.Empty);

				JSONObject tempUserJson = new JSONObject(tempStr, -2);

				long curCreated = Convert.ToInt64(created);

				long serverCreated = tempUserJson.GetField("Created").i;

                Debug.Log("times " + curCreated.ToString() + " " + serverCreated.ToString());

                if (serverCreated < curCreated) {
					LoadServerObj(tempUserJson);
					restoreAccount = true;
				}
			}
		
			DeviceHash = innerData.GetField ("deviceHash").str;

			// The hash is taken from the same account whose fields were just loaded.
			if(restoreAccount) InfoHash = innerData.GetField ("additionalInfoHash").str;
			else InfoHash = innerData.GetField ("infoHash").str;

			// For a new or restored account, UI data is reset. Device tracking and the install
			// event fire only once per refId, guarded by the install_<refId> PlayerPrefs key.
			if (firstTime || restoreAccount) {
				Debug.Log("user has been added");
				
				UIController.instance.ResetData ();

				string installKey = "install_" + RefId;

				if(!PlayerPrefs.HasKey(installKey)) {
					string name = "device";
					string category = SystemInfo.operatingSystem;
					string label = Screen.width.ToString ();
					string param2 = Screen.height.ToString (); 
					string country = Util.getCountry ();
					Track.TrackCounter (name, category, label, param2, country, SystemInfo.deviceName, Util.GetDeviceId(), string.Empty, string.Empty);

					Track.TrackCounter ("device_info", SystemInfo.deviceModel, SystemInfo.systemMemorySize.ToString(), SystemInfo.deviceType.ToString(), country, SystemInfo.deviceName, Util.GetDeviceId(), string.Empty, string.Empty);
                
                    Game.Country = country;

					Util.fireAdjustEvent("ADJUST_INSTALL_EVENT_TOKEN", null);

					PlayerPrefs.SetString(installKey, "true");

                    PlayerPrefs.Save();
				}
				if(MpGameList.instance != null) {
					MpGameList.instance.CheckForSelfBestPanelAndFillNew();
				}
			}

			// Records that a user id has been received at least once.
			if(RefId != string.Empty) {
				PlayerPrefs.SetInt("INITIAL_DATA", 1);
				PlayerPrefs.Save();
			}

			
			// Picks where to go next from the FTUE flag and the current screen. None of these
			// branches runs for other screens.
			if(FTUE.Ftue || Util.curScreen == Util.SCREEN_MULTIPLAYER_FB_LOGIN_SCREEN || Util.curScreen == Util.SCREEN_MULTIPLAYER_ANONYMOUS_LOGIN) 
			{
                CreateMpGameListInstance ();
			}
			else if(!FTUE.Ftue && Util.curScreen == 0)
			{
				UIController.instance.ShowMultipleGameScreen();
			}
			else if(Util.curScreen == Util.SCREEN_MULTIPLAYER_HOME) 
			{
				MpGameList.instance.Hide ();
				UIController.instance.ShowMultipleGameScreen();
			}
			
			if(Util.IsFbLoggedIn()) 
			{
				FbLogin.loginDone = true;
				// Next syncs are triggered only when this reply kept the same account.
				if(RefId == prevRefId) TriggerNextSync ();
			}
			
			// This sets syncsDone to 0 and clears game, experiment and runtime state before the
			// syncs below are started.
			ResetData ();
			
			LocalNotifHandler.instance.CancelLocalNotifications ();

			ExperimentWrapper.syncToServer (true);
			
			Game.SyncGameData (false);
			Runtime.syncToServer ();
		}
		Debug.Log("Printing user " + GetUserObject().Print(false));
		// SaveUserData skips writing while refId is empty.
		SaveUserData ();
		Debug.Log("Fill User Profile Page Method Called from Response Handler");
	}

	/// <summary>
	/// Expects the lowercase keys written by GetUserObject.
	/// </summary>
	public static void LoadLocal (JSONObject jObj) {
		RefId = jObj.GetField ("refId").str;
		Name = jObj.GetField ("name").str;
		Email = jObj.GetField ("email").str;
		Gender = jObj.GetField ("gender").str;
		FbId = jObj.GetField ("fbId").str;
		Created = jObj.GetField ("created").str;
		AdvertiserId = jObj.GetField ("advertiserId").str;
		InfoHash = jObj.GetField ("infoHash").str;
		DeviceHash = jObj.GetField ("deviceHash").str;
		curDevice = jObj.GetField ("curDevice").str;
		AdjustDeviceId = jObj.GetField ("adjustDeviceId").str;
		FbAccessToken = jObj.GetField ("fbAccessToken").str;
	}
	
	/// <summary>
	/// Uses the server's capitalized keys. It leaves infoHash, deviceHash, curDevice,
	/// adjustDeviceId and the token unchanged. Created arrives as a number and is stored as a
	/// string, for example 1500 becomes "1500".
	/// </summary>
	public static void LoadServerObj (JSONObject jObj) {
		RefId = jObj.GetField ("RefId").str;
		Name = jObj.GetField ("Name").str;
		Email = jObj.GetField ("Email").str;
		Gender = jObj.GetField ("Gender").str;
		FbId = jObj.GetField ("Fbid").str;
		Created = Convert.ToString(jObj.GetField ("Created").i);
		AdvertiserId = jObj.GetField ("ad").str;

		if(Game.Name != Name) {
			Game.Name = Name;
		}
	}
	
	/// <summary>
	/// Adds fields to the caller's object and returns that same object. The id key here is "refid",
	/// not "refId".
	/// </summary>
	public static JSONObject GetUserInfo (JSONObject jObj) {
		jObj.AddField ("refid", refId);
		jObj.AddField ("name", name);
		jObj.AddField ("email", email);
		jObj.AddField ("gender", gender);
		jObj.AddField ("createdAt", created);
		jObj.AddField ("infoHash", infoHash);
		return jObj;
	}

    public static void SaveUserData()
    {
        if (refId == string.Empty)
        {
            return;
        }

        JSONObject jObj = GetUserObject();

        Util.WriteToFile("playerInfo.dat", jObj);
    }

    /// <summary>
    /// Returns true only when the file exists and holds a non-empty id. Even when it returns false,
    /// LoadLocal may already have overwritten the fields.
    /// </summary>
    public static bool LoadUserData()
    {
        object jObj = Util.LoadFromFile("playerInfo.dat");

        if (jObj != null)
        {
            JSONObject userObj = (JSONObject)jObj;

            LoadLocal(userObj);

            if (RefId != string.Empty)
            {
                return true;
            }
        }

        return false;
    }

    public static void TriggerNextSync() {
        // Runs only when syncsDone is exactly 2 and login is done, and resetting it to 0 means it
        // runs once per count. A count of 3 does nothing here, while
        // CheckAndShowMultipleGameScreen accepts 2 or more.
        if (syncsDone == 2 && FbLogin.loginDone) 
		{
			syncsDone = 0;
			if(MpGameList.instance == null) 
			{
                CreateMpGameListInstance ();
			}

			if(Util.IsFbLoggedIn()) 
			{
				Friends.SyncFriendLists (false);
				MultiPlayerGame.GetOpenMultiPlayerGamesData();
				MultiPlayerGame.GetCompletedGamesData();
				Firebase.Messenger.getMessenger().Load();
			}

			checkAndShowFTUE ();
		}
	}
	
	public static void checkAndShowFTUE ()
	{
        // FTUE starts only for variant 1 or 2 while it is pending and not yet started. A running
        // FTUE returns early. Every other path falls through and marks FTUE as done.
        Experiment experiment = ExperimentWrapper.GetExperiment("ftue");

        if (experiment != null)
        {
            int variantId = experiment.getChosenVariant();

            if (variantId.Equals(1) || variantId.Equals(2))
            {
                if (FTUE.Ftue && !FTUE.FtueStarted)
                {
                    UIController.instance.bottomPanel.SetActive(false);
                    UIController.instance.HideLoadingAnimation();
                    FTUE.instance.StartFTUEGame();
                    return;
                }
                else if (FTUE.FtueStarted)
                {
                    Debug.Log("FTUE already running");
                    return;
                }
                else
                {
                    Debug.Log("FTUE already shown");
                }

            }
            else
            {
                Debug.Log("experiment not in var1");
            }
        }
        else
        {
            Debug.Log("exp not present");
        }

        FTUE.Ftue = false;
        PlayerPrefs.SetInt("FTUE", 1);
        PlayerPrefs.Save();

        // Ftue was just set to false, so this test depends only on the Facebook login state.
        if (!Util.IsFbLoggedIn() && !FTUE.Ftue)
        {
            UIController.instance.HideLoadingAnimation();
            UIController.instance.ShowMultipleGameScreen();
        }
    }

	public static void ResetData() 
	{
		syncsDone = 0;
		Game.Reset ();
		Game.ResetProfileParameters();
		ExperimentWrapper.Reset();

		Runtime.Reset ();
	}

	public static void CheckAndShowMultipleGameScreen() {
		// Does nothing unless the player is logged in to Facebook. Once the count reaches 2 or
		// more, it resets the count and hides the loading animation.
		if(!Util.IsFbLoggedIn()) return;
        if (syncsDone >= 2) {
			syncsDone = 0;

			UIController.instance.HideLoadingAnimation ();
			
			if(!FTUE.Ftue && Util.curScreen == 0) {
				UIController.instance.ShowMultipleGameScreen();
			}
		}
	}

	/// <summary>
	/// Shows the multi-game screen, then hides the MpGameList instance, the banner ad and the
	/// bottom panel, and sets curScreen to 0.
	/// </summary>
	public static void CreateMpGameListInstance()
	{
		UIController.instance.ShowMultipleGameScreen ();
		MpGameList.instance.Hide ();
		AdNetwork.instance.HideBannerAd();
		UIController.instance.bottomPanel.SetActive (false);
		Util.curScreen = 0;
	}
}
