/*
 * Holds the player's toggles for notifications, rewards, audio and dark mode, and saves them as
 * JSON text wrapped in a BinaryFormatter string. Changing DarkMode calls the ReloadUI callback
 * when one is set. Callers supply the Save and ReloadUI callbacks through the two setter methods.
 * They are not public fields, so they are not written to the JSON and must be set again on a
 * deserialized instance.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using Assets._CrimeStories._Scripts.Google;
using Assets._CrimeStories._Scripts.UI.View;

using UnityEngine;

namespace Assets._CrimeStories._Scripts.Model
{
	public class Settings : IStreamSerializable<Settings>, ISaveable,IValidation
	{
        public bool NotificationsEnable;
        public bool EarnRewards;
        public bool AudioEnable;
        public bool _darkMode;

	    public Settings()
		{
			NotificationsEnable = true;
			EarnRewards = true;
			AudioEnable = true;
            // ReloadUI is still null at this point, so setting the default triggers no reload.
            DarkMode = false;
		}

        public bool DarkMode {
            get
            {
                return _darkMode;
            }
            set
            {
                _darkMode = value;
                if (ReloadUI != null)
                {
                    ReloadUI();
                }
            }
        }

        public Action Save
        {
            get;
            private set;
        }

        public Action ReloadUI
        {
            get;
            private set;
        }

        /// <summary>
        /// The binder admits only a string payload, which is then parsed as JSON.
        /// </summary>
        public Settings Deserialzie(Stream stream)
		{
			var binary = new BinaryFormatter();
			binary.Binder = new StringPayloadBinder();
			return JsonUtility.FromJson<Settings>(binary.Deserialize(stream) as string);
		}

		public Stream Serialize()
		{
			Stream stream = new MemoryStream();
			var binary = new BinaryFormatter();
			binary.Serialize(stream, JsonUtility.ToJson(this));
			return stream;
		}

        public bool Validate()
        {
            return true;
        }

        public void SetSaveAction(Action action)
        {
            Save = action;
        }

        public void SetReloadUiAction(Action action)
        {
            ReloadUI = action;
        }
    }
}
