/*
 * Holds the settings for adding one book entry; callbacks default to no-ops returning 0 or false,
 * so unset ones stay callable.
 */
using System;
using Assets._CrimeStories._Scripts.Model;

namespace Assets._CrimeStories._Scripts.Managers.Models
{
    public class AddBookData
    {
		public BookCategory BookCategory;
		public Func<int> CurrentChapter = () => 0;
		public bool ShowProgres;
		public BookConfig BookConfig;
		public Action<BookConfig> OnClick = (bookConfig) => { };
		public int Order = int.MaxValue;
		public Func<bool> IsNew = () => false;
	}
}
