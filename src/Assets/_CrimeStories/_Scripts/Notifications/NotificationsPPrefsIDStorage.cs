using UnityEngine;

namespace Assets._CrimeStories._Scripts.Notifications
{
    /// <summary>
    /// Нотификации, запланированные на будущее получают также индетификатор,
    /// по которому они отменяются. Чтобы они не оставались когда они либо опущены / оттменены
    /// либо позже заменены на что то иное, по своему id, айдишики хранятся в PlayerPrefs
    /// для последущего удаления. Настоятельно рекомендуется чистить сей список как только он
    /// задействован (ДОбавлен -> использован)
    /// </summary>
    class NotificationsPPrefsIDStorage
    {
        /// <summary>
        /// One PlayerPrefs key per id. For example, id "daily" becomes "_notif_daily".
        /// </summary>
        const string NOTIFICATION_PREFIX_FORMAT = "_notif_{0}";

        public NotificationsPPrefsIDStorage()
        {
        }

        /// <summary>
        /// Сохранение в ппрефсы ID нотификации, чтобы ее можно было отменить потом.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="notiID"></param>
        public void Store(string id, int notiID)
        {
            PlayerPrefs.SetInt(GetPPrefsKey(id), notiID);
            // Written to disk immediately so the stored ID survives the app being killed.
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Попытка востановить нотификацию. если возможно - вернет true
        /// </summary>
        /// <param name="id"></param>
        /// <param name="notiID"></param>
        public bool Restore(string id, out int notiID)
        {
            // -1 when no key exists, so callers must check the return value. This class never
            // deletes keys, so an id stored once keeps restoring.
            notiID = -1;

            if (PlayerPrefs.HasKey(GetPPrefsKey(id)))
            {
                notiID = PlayerPrefs.GetInt(GetPPrefsKey(id));
                return true;
            }

            return false;
        }

        string GetPPrefsKey(string id)
        {
            return string.Format(NOTIFICATION_PREFIX_FORMAT, id);
        }
    }
}
