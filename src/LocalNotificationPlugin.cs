/*
 * Schedules and cancels local device notifications through the SimpleAndroidNotifications manager.
 * Public methods forward to private helpers that build the notification parameters.
 */
using System;
using Assets.SimpleAndroidNotifications;

public class LocalNotificationPlugin
{
    #region PublicFunctions
    /// <summary>
    /// Cancels by id only; the message argument plays no part in the call.
    /// </summary>
    public static void CancelNotification(int id, string message)
    {
        CancelNotification(id);
    }

    public static void SetupNotification(int id, int seconds, string title, string message)
    {
        AndroidNotification(id, seconds, title, message);
    }
    #endregion

    static void CancelNotification(int id)
    {
        NotificationManager.Cancel(id);
    }

    static void AndroidNotification(int id, int seconds, string title, string message)
    {
        // The delay is built from seconds alone, so 90 gives one minute thirty seconds. The fixed
        // options below turn on sound, vibration and light, and set the icons.
        TimeSpan delayTime = new TimeSpan(0, 0, seconds);

        NotificationParams p = new NotificationParams
        {
            Id = id,
            Delay = delayTime,
            Title = title,
            Message = message,
            Ticker = string.Empty,
            Sound = true,
            Vibrate = true,
            Light = true,
            SmallIcon = NotificationIcon.Heart,
            SmallIconColor = new UnityEngine.Color(0, 0.5f, 0),
            LargeIcon = "app_icon"
        };

        NotificationManager.SendCustom(p);
    }
}
