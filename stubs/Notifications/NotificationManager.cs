// Stand-in for Simple Android Notifications (Assets.SimpleAndroidNotifications): there is no device, so scheduled notifications are kept in NotificationManager.Scheduled and logged; Cancel removes them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationIcon
    {
        Heart
    }

    public class NotificationParams
    {
        public int Id;
        public TimeSpan Delay;
        public string Title;
        public string Message;
        public string Ticker;
        public bool Sound;
        public bool Vibrate;
        public bool Light;
        public NotificationIcon SmallIcon;
        public Color SmallIconColor;
        public string LargeIcon;
    }

    public static class NotificationManager
    {
        // The notifications waiting to fire, oldest first; cleared by EngineLoop.Reset.
        public static readonly List<NotificationParams> Scheduled = new List<NotificationParams>();

        static NotificationManager()
        {
            EngineLoop.OnReset += () => Scheduled.Clear();
        }

        // A notification replaces any scheduled one with the same id, as on the device.
        public static void SendCustom(NotificationParams notificationParams)
        {
            Scheduled.RemoveAll(n => n.Id == notificationParams.Id);
            Scheduled.Add(notificationParams);
            Debug.Log("Notification " + notificationParams.Id + " scheduled in " + notificationParams.Delay + ": " + notificationParams.Title + " - " + notificationParams.Message);
        }

        public static void Cancel(int id)
        {
            Scheduled.RemoveAll(n => n.Id == id);
            Debug.Log("Notification " + id + " cancelled");
        }
    }
}
