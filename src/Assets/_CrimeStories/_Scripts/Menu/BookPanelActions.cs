/*
 * Callbacks a book panel invokes; each public field stays null until its owner assigns it.
 */
using System;

namespace Assets._CrimeStories._Scripts.Menu
{
    public class BookPanelActions
    {
        public Action<string> OnPlay;
        public Action OnClose;
        public Action<string> OnReset;
        public Action<string> OnResetChapter;
        public Action<string> ReloadShop;
        public Func<string, bool> AddToFavorite;
    }
}
