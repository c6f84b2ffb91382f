// Stand-in of the maker's native platform-utilities plug-in (BraviNor.PlatformUtils): the device's
// language, the app's version, installed apps (none but this one), the store page, and local
// notifications kept in memory, with a host-side call for a tap on a delivered reminder.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace BraviNor.PlatformUtils
{
    public static class Common
    {
        public static string GetDeviceShortLocale()
        {
            var culture = CultureInfo.CurrentUICulture;
            return string.IsNullOrEmpty(culture.Name) ? "en" : culture.TwoLetterISOLanguageName.ToLowerInvariant();
        }

        public static string GetDeviceLocale() { return GetDeviceShortLocale(); }

        public static string GetAppVersionString() { return Application.version; }

        public static bool IsAppInstalled(string appId) { return false; }

        public static void OpenAppPageInStore(string uri) { Application.OpenURL(uri); }
    }

    public class ScheduledNotification
    {
        internal ScheduledNotification(int id, int delaySeconds, string message, string message2)
        {
            Id = id; DelaySeconds = delaySeconds; Message = message; Message2 = message2;
        }

        public int Id { get; private set; }
        public int DelaySeconds { get; private set; }
        public string Message { get; private set; }
        public string Message2 { get; private set; }
    }

    public static class Notifications
    {
        private static readonly List<ScheduledNotification> scheduled = new List<ScheduledNotification>();
        private static int startedId;

        static Notifications() { Host.OnReset += () => { scheduled.Clear(); startedId = 0; IsRegistered = false; }; }

        /// <summary>Whether the app has asked to send notifications.</summary>
        public static bool IsRegistered { get; private set; }

        /// <summary>The reminders waiting to be delivered, for tests and the host to see.</summary>
        public static IReadOnlyList<ScheduledNotification> Scheduled { get { return scheduled; } }

        public static void RegisterForNotifications() { IsRegistered = true; }

        /// <summary>A reminder replaces any other of the same id.</summary>
        public static void ScheduleNotification(int id, int delaySeconds, string message, string message2)
        {
            CancelNotification(id);
            scheduled.Add(new ScheduledNotification(id, delaySeconds, message, message2));
            Debug.Log("Notification " + id + " scheduled in " + delaySeconds + " s: " + message + (string.IsNullOrEmpty(message2) ? "" : " " + message2));
        }

        public static void CancelNotification(int id) { scheduled.RemoveAll(n => n.Id == id); }

        /// <summary>The id of the reminder the app was opened from, once; 0 otherwise.</summary>
        public static int GetStartedNotificationId()
        {
            int id = startedId;
            startedId = 0;
            return id;
        }

        /// <summary>Host side: the OS delivers a scheduled reminder and the user taps it. False when none has that id.</summary>
        public static bool OpenFromNotification(int id)
        {
            if (scheduled.RemoveAll(n => n.Id == id) == 0) return false;
            startedId = id;
            return true;
        }
    }
}
