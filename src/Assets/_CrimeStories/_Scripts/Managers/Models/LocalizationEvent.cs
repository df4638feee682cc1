/*
 * Holds a string and calls subscribed handlers on every assignment, even an unchanged one; new
 * handlers can also receive the current value immediately.
 */
using System;

namespace Assets._CrimeStories._Scripts.Managers.Models
{
    class LocalizationEvent
    {
        public LocalizationEvent(string value, Action<string> onValueChange) : this(value)
        {
            // The handler is called here once, because it subscribes only after the chained
            // constructor's assignment.
            onValueChange(Value);
            this.onValueChange += onValueChange;
        }
        /// <summary>
        /// The no-op initial handler lets the setter raise the event before anyone subscribes, as
        /// the constructor's assignment does.
        /// </summary>
        private event Action<string> onValueChange = (a) => { };
        private string value = string.Empty;

        public LocalizationEvent(string value)
        {
            Value = value;
        }

        public string Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
                onValueChange(value);
            }
        }

        public void AddHandler(Action<string> onValueChange, bool invoke = true)
        {
            if (invoke)
            {
                onValueChange(Value);
            }
            this.onValueChange += onValueChange;
        }
    }
}
