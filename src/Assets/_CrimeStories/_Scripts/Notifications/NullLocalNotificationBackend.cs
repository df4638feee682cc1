/*
 * ILocalNotificationBackend that accepts every call and does nothing, so callers can use it
 * without checking the platform.
 */
using System;

namespace Assets._CrimeStories._Scripts.Notifications
{
    class NullLocalNotificationBackend : ILocalNotificationBackend
    {
        const string LogFormat = "<NullLocalNotificationBackend> : {0}";

        public NullLocalNotificationBackend() { }

        public void Cancel(string id)
        {
        }

        public void CancelAll()
        {
        }

        public void Close()
        {
        }

        public ILocalNotificationBackend Init()
        {
            // Returns itself so callers can chain Init like any other backend.
            return this; //NOT SUPPORT
        }

        public void Send(string id, string title, string body, TimeSpan delay)
        {
        }

        public void Send(string id, string title, string body, DateTime time)
        {
        }
    }
}
