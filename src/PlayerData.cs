/*
 * Stores one player's save under the player_saves table: currency counts, linked account IDs,
 * reading progress, purchases, consumed gifts, favourites and per-book completion records. Books
 * holds one ReadedBook per started chapter. AllReaded keeps every book ID ever added and is not
 * cleared by ResetProgress. The object is written as JsonUtility JSON inside a BinaryFormatter
 * string and read back through StringPayloadBinder, and the two reset methods save right away
 * through ModelManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

using Assets._CrimeStories._Scripts;
using Assets._CrimeStories._Scripts.Google;
using Assets._CrimeStories._Scripts.Model;

using UnityEngine;

[Serializable]
internal class PlayerData : DBModel, IStreamSerializable<PlayerData>, ISerializationCallbackReceiver, IValidation
{
    public bool isNewModel = true;

    public string FacebookID;
    public string GoogleID;
    public string SocialsID;
    public int Keys;


    public int Diamonds;
    public List<ReadedBook> Books;
    public List<string> AllReaded;

    public ReadedBook actualBook;

    /// <summary>
    /// This field is private and has no SerializeField, so JsonUtility does not save it. After
    /// loading it stays null until ActualBook is next set to a book.
    /// </summary>
    private ReadedBook latestBook;

    public ReadedBook previousBookForFeatureArea;

    public List<SavedPurchases> SavedPurchases;
    public List<string> SavedTransactions;
    public List<string> ConsumedGifts;
	
	public string lastKeyUsag;

	public List<BookCompletion> CompletedBooksList;
    public List<string> NonNewBooks;
	public List<string> FavouriteBooks;

    public PlayerData()
    {
        Keys = 0;
        Diamonds = 15;
        Books = new List<ReadedBook>();
        NonNewBooks = new List<string>();
        FavouriteBooks = new List<string>();
        SavedTransactions = new List<string>();
        ConsumedGifts = new List<string>();
        SavedPurchases = new List<SavedPurchases>();
        AllReaded = new List<string>();
        CompletedBooksList = new List<BookCompletion>();

        // Goes through the string field so the value survives JSON. DateTime.MinValue is stored as
        // its formatted text.
        LastKeyUsage = DateTime.MinValue;
        isNewModel = true;
    }

    /// <summary>
    /// Kept as text in lastKeyUsag with the format yyyy-MM-ddTHH:mm:sszzz, which includes the UTC
    /// offset. The getter parses it back with DateTime.Parse, which converts to local time when an
    /// offset is present.
    /// </summary>
    public DateTime LastKeyUsage
    {
        get { return DateTime.Parse(lastKeyUsag); }
        set {
			lastKeyUsag = value.ToString("yyyy-MM-ddTHH:mm:sszzz");
		}
    }

    /// <summary>
    /// Setting a book also makes it the latest book and the feature-area book. Setting null keeps
    /// the last non-null book in latestBook: after A then null, ActualBook is null and LatestBook
    /// is A, and a second null still leaves A.
    /// </summary>
    public ReadedBook ActualBook
    {
        get { return actualBook; }
        set
        {
            if (value != null)
            {
                actualBook = latestBook = value;
                previousBookForFeatureArea = value;
            }
            else
            {
                latestBook = actualBook ?? latestBook;
                actualBook = value;
            }
        }
    }

    public ReadedBook LatestBook
    {
        get { return latestBook; }
    }

    public ReadedBook PreviousBookForFeatureArea
    {
        get { return previousBookForFeatureArea; }
    }

    public void OnAfterDeserialize()
    {
    }

    public void OnBeforeSerialize()
    {

    }

    /// <summary>
    /// Books may hold several entries for one book, but AllReaded gets each ID only once.
    /// </summary>
    public void AddBook(ReadedBook readedBook)
    {
        Books.Add(readedBook);
        if (!AllReaded.Contains(readedBook.BookID))
        {
            AllReaded.Add(readedBook.BookID);
        }
    }

    public bool BookInFavourites(string bookID)
    {
        return FavouriteBooks.Exists(x => x == bookID);
    }

    /// <summary>
    /// No check is made for an existing entry; RemoveFromFavourites removes every copy.
    /// </summary>
    public void AddToFavourites(string bookID)
    {
        FavouriteBooks.Add(bookID);
    }

    public void RemoveFromFavourites(string bookID)
    {
        FavouriteBooks.RemoveAll(x => x == bookID);
    }

    /// <summary>
    /// Unlike BookIsRead, this stays true after ResetProgress, because ResetProgress clears only
    /// Books.
    /// </summary>
    public bool BookWasReadedBefore(string bookID)
    {
        return AllReaded.Contains(bookID);
    }

    public bool BookIsRead(string bookID)
    {
        return Books.Exists(x => x.BookID == bookID);
    }

    /// <summary>
    /// Returns the book's entry with the highest chapter number, or null when the book has none.
    /// Among equal numbers the stable sort keeps the one added first.
    /// </summary>
    public ReadedBook GetLastReadChapter(string bookID)
    {
        var chapters = Books.FindAll(x => x.BookID == bookID).OrderByDescending(x => x.ChapterNumber).ToList();
        if (chapters.Count > 0)
        {
            return chapters[0];
        }
        return null;
    }

    public void ResetProgress(string bookID)
    {
        Books.RemoveAll(x => x.BookID == bookID);
        ModelManager.Instance.SaveGame(false);
    }
    /// <summary>
    /// Removes this one entry, then removes at most one SavedPurchases record that matches its book
    /// and chapter with conversation and dialogue IDs both 0, then saves.
    /// </summary>
    public void ResetChapter(ReadedBook book)
    {
        Books.Remove(book);
        var sp = SavedPurchases.Where(x => x.BookID == book.BookID && x.ChapterNumber == book.ChapterNumber && x.ConversationID == 0 && x.DialogueID == 0).FirstOrDefault();
        if (sp != null)
        {
            SavedPurchases.Remove(sp);
        }
        ModelManager.Instance.SaveGame(false);
    }

    public Stream Serialize()
    {
        var stream = new MemoryStream();
        var binary = new BinaryFormatter();
        OnBeforeSerialize();
        binary.Serialize(stream, JsonUtility.ToJson(this));
        return stream;
    }

    public PlayerData Deserialzie(Stream stream)
    {
        var binary = new BinaryFormatter();
        binary.Binder = new StringPayloadBinder();
        var model = JsonUtility.FromJson<PlayerData>(binary.Deserialize(stream) as string);
        model.OnAfterDeserialize();
        return model;
    }

    public bool Validate()
    {
        return true;
    }

    public override string GetTableName()
    {
        return "player_saves";
    }

    /// <summary>
    /// Builds one list per book ID, each keeping the order of its entries in Books.
    /// </summary>
    public Dictionary<string, List<ReadedBook>> GetBooksDict()
    {
        return Books.GroupBy(x => x.BookID).ToDictionary(book => book.Key, group => group.ToList());
    }

    public List<ReadedBook> GetCompletedChapters()
    {
        return Books.FindAll(x => x.BookWasFinished);
    }

    /// <summary>
    /// Adds the chapter ID to the book's completion record, creating the record on first use. An ID
    /// already listed is not added again.
    /// </summary>
    public void CheckForBookCompletion(BookConfig bookConfig, ChapterConfig chapConfig)
    {
        if (!CompletedBooksList.Any(x => x.bookID == bookConfig.ID))
        {
            var book = new BookCompletion();
            book.bookID = bookConfig.ID;
            book.chaptersIDs = new List<string>();
            book.chaptersIDs.Add(chapConfig.ID);
            CompletedBooksList.Add(book);
        }
        else
        {
            var bookCompletion = CompletedBooksList.Find(x => x.bookID == bookConfig.ID);
            if (!bookCompletion.chaptersIDs.Contains(chapConfig.ID))
            {
                bookCompletion.chaptersIDs.Add(chapConfig.ID);
            }
        }
    }

    /// <summary>
    /// Makes sure every book in the shop config has a completion record, even an empty one. It then
    /// adds the ChapterID of each of that book's progress entries that is marked BookWasFinished
    /// and not yet listed.
    /// </summary>
    public void UpdateCompletedBooks(ShopConfig shopConfig)
    {
        foreach (var bookConfig in shopConfig.Books)
        {
            BookCompletion book = new BookCompletion();
            if (!CompletedBooksList.Any(x => x.bookID == bookConfig.ID))
            {                    
                book.bookID = bookConfig.ID;
                book.chaptersIDs = new List<string>();
                CompletedBooksList.Add(book);
            }
            else
            {
                book = CompletedBooksList.Find(x => x.bookID == bookConfig.ID);
            }

            var chaptersForBook = Books.FindAll(x => x.BookID == bookConfig.ID);
            foreach (var chapter in chaptersForBook)
            {
                if (!book.chaptersIDs.Contains(chapter.ChapterID) && chapter.BookWasFinished)
                {
                    book.chaptersIDs.Add(chapter.ChapterID);
                }
            }
        }
    }

    /// <summary>
    /// Appends without checking for duplicates.
    /// </summary>
    public void ConsumeGift(string giftName)
    {
        ConsumedGifts.Add(giftName);
    }
}
