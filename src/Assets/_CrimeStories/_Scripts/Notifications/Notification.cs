namespace Assets._CrimeStories._Scripts.Notifications
{
    /// <summary>
    /// Класс-обертка для java уведомления, которое имеет те же поля.
    /// </summary>
    public class Notification
    {
        /// <summary>
        /// Текст уведомления
        /// </summary>
        public string body = null;
        /// <summary>
        /// Заголовок уведомления
        /// </summary>
        public string title = null;
        /// <summary>
        /// Иконка-картинка уведомления.
        /// </summary>
        public string image_l = null;
        /// <summary>
        /// Иконка - маленькая картинка.
        /// </summary>
        public string image_s = null;
        /// <summary>
        /// Название звука, который будет проигрываться при уведомлении. В папке по умолчанию : Андроид_плагин/сборка/res/raw
        /// </summary>
        public string sound = null;
        /// <summary>
        /// Вибрация уведомления.
        /// </summary>
        public long[] vib = null;
        /// <summary>
        /// Уникальный ID, который также является идентификатором нотификации
        /// </summary>
        public int ID;
        /// <summary>
        /// Имя используется как канал нотификации.
        /// </summary>
        public string chanelName;
    }
}
