/*
 * Schedules and cancels device notifications through a static Java class, and does so only on
 * Android; on other platforms these calls do nothing. Scheduling also requires the player's push
 * notification setting to be on.
 */
using UnityEngine;
using System;

public class LocalNotificationManager
{
	public static void ScheduleLocalNotification(string message, int cyclistId, TimeSpan delayToLaunch)
	{
		if(Singleton<GameDataManager>.Instance.PlayerStateData.PushNotificationsOn)
		{
			if(Application.platform == RuntimePlatform.Android)
			{
				using(AndroidJavaClass notifier = new AndroidJavaClass("com.zeljkosassets.notifications.Notifier"))
				{
					// The delay is passed as a string of total seconds, so a 90-minute delay
					// becomes "5400".
					notifier.CallStatic("sendNotification", new object[]{ "Grand Cycle Race - official game", message, delayToLaunch.TotalSeconds.ToString(), cyclistId.ToString() });
				}
			}

		}
	}

	public static void ClearLocalNotifications()
	{

	}

	public static void CancelLocalNotifications()
	{
		if(Application.platform == RuntimePlatform.Android)
		{
			using(AndroidJavaClass notifier = new AndroidJavaClass("com.zeljkosassets.notifications.Notifier"))
			{
				notifier.CallStatic("cancelAllNotifications", new object[]{ });
			}
		}

	}
}
