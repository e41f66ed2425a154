/*
 * Wraps a Java plugin class through AndroidJavaClass to schedule, repeat and cancel OS
 * notifications by integer id. TimeSpan overloads convert delays to milliseconds and forward to
 * the millisecond overloads, the id-less ones drawing a random id first. One-shot sends also
 * record their payload in LocalNotifHandler under the due time in seconds, so its instance must
 * exist. Two helpers set up a daily 14:00 alarm and the bot game start schedule.
 */
using UnityEngine;
using System;


public class LocalNotification
{
	static string fullClassName = "unitynotification.UnityNotificationManager";

    //Schedules a notification with a random ID. Message and title are displayed in the notification.
    public static int SendNotification(TimeSpan delay, string title, string message, Color32 bgColor, bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "", string dataString = "")
    {
        int _id = new System.Random().Next();
        // The cast drops fractions before scaling, so 1.5 seconds becomes 1000 ms.
        return SendNotification(_id, (long)delay.TotalSeconds * 1000, title, message, bgColor, sound, vibrate, lights, bigIcon, dataString);
    }

    //Schedules a notification with an ID to cancel it. Message and title are displayed in the notification.
    public static int SendNotification(int id, TimeSpan delay, string title, string message, Color32 bgColor, bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "", string dataString = "")
    {
        return SendNotification(id, (long)delay.TotalSeconds * 1000, title, message, bgColor, sound, vibrate, lights, bigIcon, dataString);
    }

	public static int SendNotification(int id, long delayMs, string title, string message, Color32 bgColor, bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "", string dataString = "",bool reschedule = false)
    {
		Debug.Log ("firing notif after "+(delayMs/1000).ToString ());

		// Milliseconds are cut to whole seconds, so 2500 ms adds 2.
		long timestamp = (Util.GetCurrentTimestamp() + delayMs / 1000);
		
		// Passing reschedule true sends again without storing a second copy.
		if (!reschedule) {
			LocalNotifHandler.instance.StoreNotifInfo (timestamp, dataString);
		}

		try
		{
			AndroidJavaClass pluginClass = new AndroidJavaClass(fullClassName);
			// Colour is packed as 0xRRGGBB, so white is 16777215; message fills two argument slots
			// and the flags go as 1 or 0.
			if (pluginClass != null)
				pluginClass.CallStatic("SetNotification", id, delayMs, title, message, message, sound ? 1 : 0, vibrate ? 1 : 0, lights ? 1 : 0, bigIcon, "app_icon", bgColor.r * 65536 + bgColor.g * 256 + bgColor.b, Application.identifier, dataString);
		}
		catch (Exception e)
		{
			// Plugin errors are only logged; the id is returned either way.
			Debug.Log(e);
		}

		return id;
    }

	//Schedules a repeating notification with a random ID. Message and title are displayed in the notification.
	public static int SendRepeatingNotification(TimeSpan delay, TimeSpan timeout, string title, string message, Color32 bgColor, bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "", string dataString = "")
	{
		Int32 _id = new System.Random().Next();
		return SendRepeatingNotification(_id, (long)delay.TotalSeconds * 1000, (long)timeout.TotalSeconds * 1000, title, message, bgColor, sound, vibrate, lights, bigIcon, dataString);
	}
	
	//Schedules a repeating notification with an ID to cancel it. Message and title are displayed in the notification.
	public static int SendRepeatingNotification(Int32 id, TimeSpan delay, TimeSpan timeout, string title, string message, Color32 bgColor, bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "", string dataString = "")
	{
		return SendRepeatingNotification(id, (long)delay.TotalSeconds * 1000, (long)timeout.TotalSeconds * 1000, title, message, bgColor, sound, vibrate, lights, bigIcon, dataString);
	}
	
	/// <summary>
	/// Unlike the one-shot send, this neither stores the payload nor catches plugin errors; callers
	/// pass the repeat interval as timeoutMs.
	/// </summary>
	public static int SendRepeatingNotification(Int32 id, Int64 delayMs, Int64 timeoutMs, string title, string message, Color32 bgColor, bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "", string dataString = "")
	{
		{
			AndroidJavaClass pluginClass = new AndroidJavaClass(fullClassName);
			if (pluginClass != null)
				pluginClass.CallStatic("SetRepeatingNotification", id, delayMs, title, message, message, timeoutMs, sound ? 1 : 0, vibrate ? 1 : 0, lights ? 1 : 0, bigIcon, "app_icon", bgColor.r * 65536 + bgColor.g * 256 + bgColor.b, Application.identifier, dataString);
		}
		
		return id;
	}

    //Cancels the notification with the given ID.
    public static void CancelNotification(int id)
    {
        AndroidJavaClass pluginClass = new AndroidJavaClass(fullClassName);
        if (pluginClass != null)
            pluginClass.CallStatic("CancelNotification", id);
    }

    public static void RescheduleAllNotifsIos()
    {
    }

	public static void ScheduleDailyForfeitAlarm()
	{
		long delaySeconds = 0;

		// Targets 14:00 local time today, or tomorrow from 14:00 on; at 15:30 the delay is about
		// 81000 seconds.
		DateTime dt = DateTime.Now;

		if(dt.Hour >= 14)
		{
			//schedule for tomorrow
			dt = dt.AddDays (1);
		}

		DateTime scheduleTime = new DateTime (dt.Year, dt.Month, dt.Day, 14, 00, 00);
		long timestamp = Util.ConvertToTimestamp (scheduleTime);
		long currentTime = Util.GetCurrentTimestamp ();

		// This difference is in seconds; it is multiplied by 1000 when sent.
		delaySeconds = timestamp - currentTime;

		Debug.Log ("Scheduling daily alarm for " + delaySeconds);

		long timeout = Util.ONE_DAY;

		// Fixed id 0, repeating every ONE_DAY seconds.
		SendRepeatingNotification (0, delaySeconds * 1000, timeout * 1000, "WordWars", string.Empty, new Color32 (255, 255, 255, 255), true, true, true, "app_icon", string.Empty);
	}

	/// <summary>
	/// Skipped on iPhone. A one-shot under id -1 fires after 4 hours and is stored with the
	/// MP_BOT_GAME_START payload; a repeating one under id -2 starts after a day.
	/// </summary>
	public static void ScheduleMpBotStartGame()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			return;
		}

		Debug.Log ("scheduling auto start bot games");

		long delaySeconds = 14400;

		JSONObject notifInfo = new JSONObject ();
		notifInfo.AddField ("notifType", "MP_BOT_GAME_START");

		//start in 4 hrs, repeat after 24 hrs
		SendNotification (-1, delaySeconds * 1000,"WordWars", string.Empty, new Color32 (255, 255, 255, 255), true, true, true, "app_icon", notifInfo.Print(), false);

		delaySeconds = Util.ONE_DAY;
		// Hours to seconds, so 24 gives 86400.
		long timeout = Runtime.NewBotGameRepeatInterval * 3600;

		SendRepeatingNotification (-2, delaySeconds * 1000, timeout * 1000, "WordWars", string.Empty, new Color32 (255, 255, 255, 255), true, true, true, "app_icon", notifInfo.Print());
	}
}
