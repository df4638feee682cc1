/*
 * Base for a scrolling category row whose buttons are keyed by book ID string. Subclasses supply
 * adding, removing and resizing, and Set renames the GameObject.
 */
using Assets._CrimeStories._Scripts.Managers.Models;

namespace Assets._CrimeStories._Scripts.Menu
{
    abstract class BaseCategoryPanel : ScrollablePanel<BaseCategoryButton, string>
    {
        public virtual void Set(string name)
        {
            this.gameObject.name = name;
        }

        public abstract void AddBook(AddBookData data);
        public abstract void RemoveBook(string id);
        public abstract void ResizeToScreenSize(float x);

        public virtual void LoadUI(bool isLight)
        {
        }
    }
}
