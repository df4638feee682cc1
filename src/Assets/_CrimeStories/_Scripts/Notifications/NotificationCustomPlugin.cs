/*
 * Emulates the device's notification scheduler inside the app, keeping all state in one static
 * Values object that is rewritten in full as indented JSON after each change. SetMainUnityClass
 * must be called first, because it loads or creates values and every other method dereferences it.
 * Scheduling gives out rising IDs from LastID, and cancelling moves IDs from Scheduled to
 * Cancelled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets._CrimeStories._Scripts.Notifications
{
    /// <summary>
    /// Bridge to the device's notification scheduler. Here the device keeps what is scheduled and
    /// what was cancelled in persistentDataPath/notifications.json.
    /// </summary>
    public static class NotificationCustomPlugin
    {
        public class Scheduled
        {
            public Notification Notification;
            public DateTime Time;
        }

        public class Values
        {
            /// <summary>
            /// Saved with the file, so IDs keep rising across restarts; the first one handed out is
            /// 1.
            /// </summary>
            public int LastID;
            public List<Scheduled> Scheduled = new List<Scheduled>();
            public List<int> Cancelled = new List<int>();
        }

        private static Values values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "notifications.json");

        public static void SetMainUnityClass()
        {
            // Reading the file replaces any values already held; with no file, the state starts
            // empty.
            values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Values>(File.ReadAllText(FilePath)) : new Values();
        }

        public static void ScheduleNotification(Notification notification, long delay)
        {
            // Writes the new ID into the caller's Notification object.
            notification.ID = ++values.LastID;
            // Uses local time; a delay of 5000 is due five seconds from now.
            values.Scheduled.Add(new Scheduled { Notification = notification, Time = DateTime.Now.AddMilliseconds(delay) });
            SaveValues();
        }

        public static void CancelSheduledNotification(int id)
        {
            // An unknown id is not added to Cancelled, but the file is still rewritten.
            if (values.Scheduled.RemoveAll(s => s.Notification.ID == id) > 0)
            {
                values.Cancelled.Add(id);
            }
            SaveValues();
        }

        public static void CancelAllScheduledNotifications()
        {
            // Cancelled only grows, keeping the IDs from every earlier cancel.
            values.Cancelled.AddRange(values.Scheduled.ConvertAll(s => s.Notification.ID));
            values.Scheduled.Clear();
            SaveValues();
        }

        public static void SaveValues()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
        }
    }
}
