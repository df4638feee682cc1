/*
 * Contract for local notifications, scheduled under a string id at a time or after a delay,
 * cancelled by id.
 */
using System;

namespace Assets._CrimeStories._Scripts.Notifications
{
    public interface ILocalNotificationBackend
    {
        ILocalNotificationBackend Init();

        void Send(string id, string title, string body, DateTime time);

        void Send(string id, string title, string body, TimeSpan delay);

        void Cancel(string id);

        void CancelAll();

        void Close();
    }
}
