using System;

namespace Assets._CrimeStories._Scripts.Notifications
{
    class IOSLocalNotificationBackend : ILocalNotificationBackend
    {
        const string LogFormat = "<ScheduleLocalNotification> : {0}";

        public IOSLocalNotificationBackend() { }

        public void Cancel(string id)
        {
            // IOS doesnt support
        }

        public void CancelAll()
        {
            // IOS doesnt support
        }

        public void Close()
        {
            // IOS doesnt support
        }

        public ILocalNotificationBackend Init()
        {
            // Returns itself so callers can chain Init the same way as with the other backends.
            return this; //NOT SUPPORT
        }

        public void Send(string id, string title, string body, TimeSpan delay)
        {
            // Turns the relative delay into an absolute time, the reverse of the Android backend,
            // and forwards it to the DateTime overload, which is empty.
            Send(id, title, body, DateTime.Now + delay);
        }

        public void Send(string id, string title, string body, DateTime time)
        {
            //IOS DOESNT SUPPORT
        }
    }
}
