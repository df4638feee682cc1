/*
 * Android-side ILocalNotificationBackend that drives NotificationCustomPlugin. Send first cancels
 * any notification already scheduled under the same string id, using the plugin id that was saved
 * in PlayerPrefs through NotificationsPPrefsIDStorage. It then schedules a new Notification with a
 * millisecond delay and records its ID under that string id. Init must run before scheduling, and
 * Close asks the plugin to save its values.
 */
using System;
using UnityEngine;

namespace Assets._CrimeStories._Scripts.Notifications
{
    class GoogleLocalNotificationBackend : ILocalNotificationBackend
    {
        const string LogFormat = "<ScheduleLocalNotification> : {0}";

        NotificationsPPrefsIDStorage storage = new NotificationsPPrefsIDStorage();

        public GoogleLocalNotificationBackend() { }

        public void Cancel(string id)
        {
            int notiId = 0;
            // When nothing is stored for this id, Restore returns false and no cancel is sent. The
            // stored entry is kept after cancelling and is replaced by the next Store.
            if (storage.Restore(id, out notiId))
            {
                NotificationCustomPlugin.CancelSheduledNotification(notiId);
            }
        }

        public void CancelAll()
        {
            NotificationCustomPlugin.CancelAllScheduledNotifications();
        }

        public ILocalNotificationBackend Init()
        {
            NotificationCustomPlugin.SetMainUnityClass();

            return this;
        }

        public void Send(string id, string title, string body, DateTime time)
        {
            // A time in the past gives a negative span, which the TimeSpan overload clamps to
            // zero.
            Send(id, title, body, time - DateTime.Now);
        }

        public void Send(string id, string title, string body, TimeSpan delay)
        {
            Cancel(id);//cancel pre existing if any

            var notification = new Notification()
            {
                chanelName = Application.productName,
                body = body,
                title = title,
                image_l = "ic_large",
                image_s = "ic_stat_ic_notification",
                sound = "slow_spring_board",
                vib = new long[] { 1000, 1000, 1000, 500, 500 },
            };

            double msecdelays = (delay.TotalMilliseconds);

            // The cast drops any fraction, and negatives become zero. For example, -5000 ms gives
            // 0 (immediate) and 1500.7 ms gives 1500.
            long actualDelay = Math.Max(0, (long)msecdelays);

            NotificationCustomPlugin.ScheduleNotification(notification, actualDelay);

            Debug.LogFormat(LogFormat, string.Format("Send: [{0}] [{1}] [{2}] [{3}] [{4}]", id, title, body, delay, actualDelay));
            storage.Store(id, notification.ID);
        }

        public void Close()
        {
            NotificationCustomPlugin.SaveValues();
        }
    }
}
