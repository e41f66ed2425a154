/*
 * Gathers static helpers used across the game. They cover screen, game-state and move codes,
 * Unix-second timestamps, and version and device details read through Android Java calls or Unity
 * settings. They also cover Adjust event tracking, binary file persistence, REST escaping and
 * downloads. The shared state is one System.Random used by getRandomIntInRange and Shuffle, the
 * cached versionCode, and curScreen, which holds a screen id.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using com.adjust.sdk;
using Facebook.Unity;

public class Util
{
    public delegate void CallBackFunction(string text, int version);

    /// <summary>
    /// A single instance is reused, since new Random objects created in quick succession can share
    /// a seed and repeat sequences.
    /// </summary>
    private static System.Random randomObj = new System.Random();

    private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static int curScreen = 0;

    // Screen ids kept in curScreen (0 before any screen is shown).
    public const int SCREEN_MULTIPLAYER_FB_LOGIN_SCREEN = 1;
    public const int SCREEN_MULTIPLAYER_HOME = 2;
    public const int SCREEN_BOARD = 3;
    public const int SCREEN_MULTIPLAYER_CREATE = 4;
    public const int SCREEN_MULTIPLAYER_PROFILE = 5;
    public const int SCREEN_MULTIPLAYER_MFS = 6;
    public const int SCREEN_MULTIPLAYER_FRIENDS3 = 7;
    public const int SCREEN_MULTIPLAYER_START_GAME = 8;   // versus screen; 9 is a challenge
    public const int SCREEN_MULTIPLAYER_GAMEOVER = 10;
    public const int SCREEN_MULTIPLAYER_ANONYMOUS_LOGIN = 11;
    public const int SCREEN_MULTIPLAYER_EXIT_PROMPT = 13;
    public const int SCREEN_MULTIPLAYER_FLOATING = 15;    // 16 is the splash
    public const int GAME = SCREEN_BOARD;
    public const int MPGAMELIST = SCREEN_MULTIPLAYER_HOME;
    public const int POSSIBLEWORDS = 12;                  // the chat screen over the board

    // Game states (gs), from player 1's side.
    public const int NOT_INITIALIZED_STATE_1 = -1;   // player 1 declined
    public const int NOT_INITIALIZED_STATE_2 = -2;   // player 2 declined
    public const int WIN_STATE = 1;
    public const int LOSS_STATE = 2;
    public const int RESIGN_STATE_1 = -3;
    public const int RESIGN_STATE_2 = -4;
    public const int DRAW_STATE = 4;
    public const int LOSS_FORFEIT = -5;              // player 1 timed out
    public const int WIN_FORFEIT = -6;               // player 2 timed out

    // Word-list codes of a pass and a swap turn, and the tags shown for them.
    public const int PASS_MOVE_CODE = -1;
    public const int SWAP_MOVE_CODE = -2;
    public const string PASS_WORD_TAG = "%PASS%";
    public const string SWAP_WORD_TAG = "%SWAP%";

    public const string BOT_MOVE_NOTIF = "BOT_MOVE_NOTIF";
    public const int ONE_DAY = 86400;                // seconds

    /// <summary>
    /// max is exclusive, e.g. (0, 3) returns 0, 1 or 2.
    /// </summary>
    public static int getRandomIntInRange(int min, int max)
    {
        return randomObj.Next(min, max);
    }

    /// <summary>
    /// Each event carries refid, a fixed gid of 10, the platform code from GetTrackingClient, the
    /// build number from GetVersionCode, and eventName when one is given.
    /// </summary>
    public static void fireAdjustEvent(String adjustEventString, String eventName = null)
    {
        AdjustEvent adjustEvent = new AdjustEvent (adjustEventString);
        adjustEvent.addPartnerParameter ("refid", User.RefId);
        adjustEvent.addPartnerParameter ("gid", "" + 10);
        adjustEvent.addPartnerParameter ("cli", "" + GetTrackingClient ());
		int ver = GetVersionCode();
		adjustEvent.addPartnerParameter ("b", ver + string.Empty);
		if (eventName != null) {
			adjustEvent.addPartnerParameter ("eventName", eventName);
		}
		Debug.Log ("firing adjust event = " + adjustEventString + "," + (eventName!=null?eventName:string.Empty));
		Adjust.trackEvent (adjustEvent);
    }

    public static int getCurrentVersionCode()
    {
        // Read with a dot whatever the phone's locale, from major.minor only, and exactly (1.057
        // is 57).
        string[] parts = Application.version.Split('.');
        // With three or more parts only major.minor is parsed. For example, "2.5" gives 2.5, times
        // 1000 is 2500, and the modulo keeps 500.
        decimal ver = Decimal.Parse(parts.Length > 2 ? parts[0] + "." + parts[1] : Application.version, System.Globalization.CultureInfo.InvariantCulture);
        int versionCode = (int) (ver * 1000);
        versionCode %= 1000;
        return versionCode;
    }

    /// <summary>
    /// Fisher–Yates in place: n walks down from the end, and each slot is swapped with a random
    /// slot at or before it, so each order is equally likely given the generator.
    /// </summary>
    public static void Shuffle<T>(IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = randomObj.Next(n + 1);
            var value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    /// <summary>
    /// Inverse of IntArrayToString, e.g. "3,1,4" gives [3, 1, 4]; int.Parse throws on an empty or
    /// non-numeric piece.
    /// </summary>
    public static int[] StringToIntArray(string str)
    {
        var strArr = str.Split(',');
        return strArr.Select(int.Parse).ToArray();
    }

    public static string IntArrayToString(int[] arr)
    {
        return String.Join(",", Array.ConvertAll(arr, x => x.ToString()));
    }

    /// <summary>
    /// Android returns the Settings.Secure android_id, iOS returns Unity's device identifier, and
    /// other platforms return an empty string.
    /// </summary>
    public static string GetDeviceId()
	{
		string deviceId = string.Empty;
		if (Application.platform == RuntimePlatform.Android) {
			AndroidJavaClass up = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject> ("currentActivity");
			AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject> ("getContentResolver");
			AndroidJavaClass secure = new AndroidJavaClass ("android.provider.Settings$Secure");
			deviceId = secure.CallStatic<string> ("getString", contentResolver, "android_id");
		} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
			return SystemInfo.deviceUniqueIdentifier;
		}
		return deviceId;
	}

    public static long GetCurrentTimestamp()
    {
        // Whole seconds since the Unix epoch in UTC; Convert.ToInt64 rounds the fractional seconds
        // to the nearest value.
        return Convert.ToInt64((DateTime.UtcNow.Subtract(Epoch)).TotalSeconds);
    }

    public static long GetCurrentTimestampInMs()
    {
        // Built from the second-resolution value, so the last three digits are always zero.
        return GetCurrentTimestamp() * 1000;
    }

    public static long ConvertToTimestamp(DateTime dt)
    {
        // The cast truncates, unlike the rounding in GetCurrentTimestamp, and the subtraction
        // ignores the DateTime's Kind.
        return (long)(dt - Epoch).TotalSeconds;
    }
    
    public static string StringifyInnerJson(JSONObject jObj)
    {
        string jStr = jObj.Print();
        // Escapes every double quote so the JSON can sit inside another JSON string, e.g. {"a":1}
        // becomes {\"a\":1}.
        jStr = jStr.Replace("\"", "\\\"");
        return jStr;
    }

    /// <summary>
    /// Copies the grid element by element, so changes to the copy leave the source untouched.
    /// </summary>
    public static char[,] CloneMatrix(char[,] mainGrid)
    {
        int height = mainGrid.GetLength(0);
        int width = mainGrid.GetLength(1);
        char[,] copyGrid = new char[height, width];

        for (int i = 0; i < height; i++)
        {
            for (int j = 0; j < width; j++)
            {
                copyGrid[i, j] = mainGrid[i, j];
            }
        }
        return copyGrid;
    }
	
    /// <summary>
    /// Platform codes sent with tracking: Android 0, iOS 1, WebGL 3, and 0 for anything else.
    /// </summary>
    public static int GetTrackingClient()
	{
		if(Application.platform == RuntimePlatform.Android )
		{
			return 0;
		}
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			return 1;
		}
        else if (Application.platform == RuntimePlatform.WebGLPlayer)
		{
			return 3;
		}
		return 0;
	}
   
    private static int versionCode = 0;
	public static int GetVersionCode()
	{
		// Cached after the first non-zero result; on other platforms it stays 0 and is recomputed
		// on every call.
		if (versionCode != 0) {
			return versionCode;
		}
		if (Application.platform == RuntimePlatform.Android) {
			AndroidJavaClass up = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject> ("currentActivity");
			AndroidJavaObject pi = currentActivity.Call<AndroidJavaObject> ("getPackageManager");
			string pn = currentActivity.Call<string> ("getPackageName");
			AndroidJavaObject pInfo = pi.Call<AndroidJavaObject> ("getPackageInfo", pn, 0);
			versionCode = pInfo.Get<int> ("versionCode");
		} else if(Application.platform == RuntimePlatform.IPhonePlayer){
			string version = Application.version;
			string[] arr = version.Split('.');
			// iOS uses the second version segment, e.g. "1.42.0" gives 42.
			versionCode = (int)Convert.ToDouble (arr [1]);	
		}
		return versionCode;
	}

	public static string getCountry()
	{
		// Android asks a native plugin class and keeps "default" if the call throws; iOS returns
		// "missing" and other platforms return "in".
		string _driverClassName = "unitynotification.Util";
		string country = "default";
		if (Application.platform == RuntimePlatform.Android) {
			try
			{
				AndroidJavaClass unityNotifManager = new AndroidJavaClass (_driverClassName);
				if (unityNotifManager != null) {
					country = unityNotifManager.CallStatic<string> ("GetCountry");
				}
			}
			catch (Exception anException) {
				Debug.Log (anException);
			}
		} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
			country = "missing";
		} else {
			country = "in";
		}
		
		return country;
	}

    public static int GetLetterBagIndexForCharacter(char c)
    {
        // Uppercase letters count from 0, so 'A' is 0 and 'Z' is 25, and '*' is 26; any other
        // character gives its code minus 65.
        int letterBagIndex = (int)c - 65;
        if (c == '*')
            letterBagIndex = 26;

        return letterBagIndex;
    }

	public static bool passesBasicSyncChecks(long lastSyncStart, long syncInterval)
	{
		string refId = User.RefId;
		//if we don't have user details or no network connection, return
		if (refId == string.Empty || refId == null)
		{
			Debug.LogError("Not syncing yet. RefId missing or no network.");
			return false;
		}
		// Passes only with a RefId and once at least syncInterval seconds have passed, e.g. a last
		// start of 1000 with interval 100 passes from 1100 on.
		long cur = GetCurrentTimestamp();
		if (cur - lastSyncStart < syncInterval)
		{
			return false;
		}
		return true;
	}

    public static void WriteToFile(string filename, object obj)
    {
        BinaryFormatter bf = new BinaryFormatter();
        // FileMode.Create overwrites any earlier file of that name.
        FileStream fs = File.Open(Application.persistentDataPath + "/" + filename, FileMode.Create);
        bf.Serialize(fs, obj);
        fs.Close();
    }

    public static object LoadFromFile(string filename)
    {
        object obj = null;
        // Returns null when the file is absent, which Runtime.Load treats as no saved state.
        if (File.Exists(Application.persistentDataPath + "/" + filename))
        {
            // The file is read as text only to log it, then opened again for deserialization.
            StreamReader rd = new StreamReader(Application.persistentDataPath + "/" + filename);
            string data = rd.ReadToEnd();
            rd.Close();
            Debug.Log(data);

            BinaryFormatter bf = new BinaryFormatter();
            FileStream fs = File.Open(Application.persistentDataPath + "/" + filename, FileMode.Open);
            try
            {
                obj = bf.Deserialize(fs);
            }
            finally
            {
                fs.Close();
            }
        }
        return obj;
    }

    public static JSONObject GetListData()
    {
        JSONObject syncData = new JSONObject();
        syncData.AddField("rid", User.RefId);
        return syncData;
    }

    /// <summary>
    /// Sorting the two refids lets both players derive the same id, e.g. "b" and "a" give "a,b".
    /// </summary>
    public static string GetChatId(string refid)
    {
        string[] urlList = new string[2];
        urlList[0] = User.RefId;
        urlList[1] = refid;
        string cURL = null;
        Array.Sort(urlList);
        for (int x = 0; x < urlList.Length; x++)
        {
            if (cURL == null)
            {
                cURL = urlList[x];
            }
            else
            {
                cURL = cURL + "," + urlList[x];
            }
        }
        return cURL;
    }

    public static bool IsFbLoggedIn()
    {
        //check in android facebook object as well
        if (!FB.IsLoggedIn && User.FbId != string.Empty && User.FbAccessToken != string.Empty)
        {
            // A saved Facebook id and access token count as logged in even when the SDK reports
            // otherwise.
            return true;
        }
        return FB.IsLoggedIn;
    }
    /// <summary>
    /// Treats unixTime as milliseconds and returns the hour unpadded with two-digit minutes, with
    /// no local-time conversion, e.g. 34,200,000 gives "9:30".
    /// </summary>
    public static String epochToDateTime(long unixTime)
    {
        DateTime dtDateTime;
        DateTime dtDateTimeTemp = new DateTime(1970, 1, 1, 0, 0, 0);
        dtDateTime = dtDateTimeTemp.AddMilliseconds(Convert.ToDouble(unixTime));
        StringBuilder timeString = new StringBuilder();
        timeString.Append(dtDateTime.Hour);
        timeString.Append(":");
        timeString.Append(dtDateTime.Minute.ToString("00"));
        return timeString.ToString();

    }

    public static void ShowMessage(String message)
    {
        UIController.instance.ShowInPlayNotif(null, message);
    }

    public static void ClearLocalNotifications()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass unityNotifManager = new AndroidJavaClass("unitynotification.UnityNotificationManager");
            unityNotifManager.CallStatic("ClearAllNotifs");
        }
    }

    /// <summary>
    /// Averages the horizontal and vertical DPI from Android DisplayMetrics, and works only through
    /// Android Java calls.
    /// </summary>
    public static float GetDPI()
    {
        AndroidJavaClass actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject actObj = actClass.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject metricsObject = new AndroidJavaObject("android.util.DisplayMetrics");
        actObj.Call<AndroidJavaObject>("getWindowManager").Call<AndroidJavaObject>("getDefaultDisplay").Call("getMetrics", new object[] { metricsObject });
        return (metricsObject.Get<float>("xdpi") + metricsObject.Get<float>("ydpi")) * .5f;
    }

    public static string CheckTrackingScreen(int number)
	{
		if (number == SCREEN_MULTIPLAYER_HOME) {
			return "main";
		} else if (number == SCREEN_MULTIPLAYER_CREATE) {
			return "create_screen";
		}else if (number == SCREEN_MULTIPLAYER_FRIENDS3) {
			return "friends";
		}else if (number == SCREEN_MULTIPLAYER_FLOATING) {
			return "create_plus";
		}else if (number == SCREEN_MULTIPLAYER_GAMEOVER) {
			return "game_over";
		}else if (number == 9) {
			return "accept";
		}else {
			return string.Empty;
		}
	}

    public static void InitializeNotification()
    {
        LocalNotifHandler.instance.Initialize();
        FirebaseNotificationInitializer.instance.Initialize();
    }

    public static void SetScreenOffSet(GameObject screen)
    {
        // With ads on, the screen's top edge is lowered by 150 units; with ads off, the screen
        // fills its parent.
        if (AdNetwork.instance.adsVariant == 0)
        {
            //ad design off
            screen.GetComponent<RectTransform>().offsetMin = new Vector2(0f, 0f);
            screen.GetComponent<RectTransform>().offsetMax = new Vector2(0f, 0f);
        }
        else
        {
            screen.GetComponent<RectTransform>().offsetMin = new Vector2(0f, 0f);
            float height = 150;
            Debug.Log("Screen offset from adnetwork is: " + height);
            screen.GetComponent<RectTransform>().offsetMax = new Vector2(0f, -1 * height);
        }
    }

	public static IEnumerator downloadNormalFile(string request_url, int version, Action<string, int> callback)
	{
		var request = new UnityWebRequest (request_url, "GET");
		request.downloadHandler = new DownloadHandlerBuffer ();
		request.SetRequestHeader ("Content-Type", "application/x-www-form-urlencoded");
		// Yields until the request ends. The callback runs only on status 200 or 201 and receives
		// the UTF-8 body with the version passed in; other outcomes are only logged.
		yield return request.Send ();
		if (request.isNetworkError) {
			Debug.Log ("Something went wrong, and returned error: " + request.error);
		} else {
			Debug.Log ("Response: " + request.downloadHandler.text);
			if (request.responseCode == (long)System.Net.HttpStatusCode.Created || request.responseCode == (long)System.Net.HttpStatusCode.OK) {
				string responseText = Encoding.UTF8.GetString (request.downloadHandler.data);
				callback (responseText, version);

			} 
		}
		request.Dispose ();
	}

    /// <summary>
    /// Uses LZString's UTF-16 form, which decompressText reverses.
    /// </summary>
    public static string compressText(string txt)
    {
        return LZStringCSharp.LZString.CompressToUTF16(txt);
    }

    public static string decompressText(string txt)
    {
        return LZStringCSharp.LZString.DecompressFromUTF16(txt);
    }

    public static string SanitizeStringForRest(string text)
    {
        // '%' comes first so that percent signs added by the later escapes are not escaped again,
        // e.g. "a&b" becomes "a%26b".
        string specialChar1 = "%!&',;=#@";

        string specialChar2 = "$()*+:=/?[]";

        foreach (char ch in specialChar1)
        {
            string ch1 = Uri.EscapeDataString(ch + string.Empty);
            text = text.Replace(string.Empty + ch, ch1);
        }
        // Characters of this second set are escaped only when a backslash precedes them, and that
        // backslash is dropped with them.
        foreach (char ch in specialChar2)
        {
            string ch1 = Uri.EscapeDataString(ch + string.Empty);
            text = text.Replace("\\" + ch, ch1);
        }
        return text;
    }

    public static void ThrowException(string message)
    {
        // Logs the exception instead of throwing it, so the caller carries on.
        Debug.LogException(new Exception(message));
    }
}
