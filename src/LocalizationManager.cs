/*
 * Keeps a table of LocalizationEvent objects, keyed by text key, that callers subscribe to for
 * translated strings. Init creates the table and seeds it with built-in fallback texts. It then
 * marks the manager initialized, hands IGetLocalizationValue observers a lookup delegate and runs
 * actions queued before the table existed. When a Localization bundle is reported, ResourceManager
 * loads it and its entries overwrite or extend the table. ILocalizatioInit observers then receive
 * the raw dictionary, so a key can be subscribed before its text arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets._CrimeStories._Scripts.AssetBundles;
using Assets._CrimeStories._Scripts.Localizations;
using Assets._CrimeStories._Scripts.Managers;
using Assets._CrimeStories._Scripts.Managers.Models;
using Assets._CrimeStories._Scripts.Observers;
using Assets._CrimeStories._Scripts.Observers.Events;

// ReSharper disable InconsistentNaming

internal class LocalizationManager : ManagerBase,
  IObservable<IEventObserver>,
  AssetBundleManager.IGetBundle,
  DeltaDNAManager.IConnectingEnd
{
  #region Interface

  public interface IGetLocalizationValue : IEventObserver
  {
    void OnGetLocalizationValue(Action<string, Action<string>> GetValue);
  }

  public interface ILocalizatioInit : IEventObserver
  {
    void OnLocalizationInit(Dictionary<string, string> localization);
  }

  #endregion

  #region Event

  [EventObservable(typeof(IGetLocalizationValue))]
  private event Action<Action<string, Action<string>>> OnGetLocalizationValue = a => { };

  [EventObservable(typeof(ILocalizatioInit))]
  private event Action<Dictionary<string, string>> onInit = a => { };

  #endregion

  private Localization Localization { get; set; }
  private Dictionary<string, LocalizationEvent> LocalizationHandler { get; set; }

  private readonly List<Action> RegisteredActions = new List<Action>();

  #region Init

  public LocalizationManager() { }

  protected override void Awake()
  {
    // The most recently awakened LocalizationManager becomes Instance; no duplicate check is made.
    Instance = this;

    base.Awake();
  }

  public static LocalizationManager Instance { get; private set; }

  public override IEnumerator Init()
  {
    // Created here rather than at construction, because RegisterLoadLocalizationAction uses its
    // null state to tell whether Init has run.
    LocalizationHandler = new Dictionary<string, LocalizationEvent>();

    InitConsant();

    InitializationState.Value = EManagerInitState.Initialized;

    // The delegate given to observers does the same lookup-or-create as GetValueForKey: an
    // existing key gets getValue added as another handler, and a new key gets a LocalizationEvent
    // built around it.
    this.OnGetLocalizationValue(
      (key, getValue) =>
      {
        if (LocalizationHandler.ContainsKey(key))
          this.LocalizationHandler[key].AddHandler(getValue, true);
        else
          this.LocalizationHandler.Add(key, new LocalizationEvent(key, getValue));
      }
    );
    
    // Actions queued by RegisterLoadLocalizationAction before Init run here, after the table and
    // constants exist; the list is not cleared afterwards.
    foreach (var a in RegisteredActions)
      a();

    yield return null;
  }

  public void RegisterLoadLocalizationAction(Action load)
  {
    // Runs load at once when Init has already created the table, otherwise defers it to Init.
    if (LocalizationHandler != null)
      load();
    else
      RegisteredActions.Add(load);
  }

  public void GetValueForKey(string key, Action<string> getValue)
  {
    // Callers must wait for Init, since LocalizationHandler is only created there.
    if (LocalizationHandler.ContainsKey(key))
      this.LocalizationHandler[key].AddHandler(getValue, true);
    else
      this.LocalizationHandler.Add(key, new LocalizationEvent(key, getValue));
  }

  public void OnConnectingEnd(Assets._CrimeStories._Scripts.Model.AppConfig appConfig) { }

  public void OnGetBundle(BundleInfo bundleInfo)
  {
    // Only Localization bundles are handled; every other bundle type falls through the switch and
    // is ignored.
    switch (bundleInfo.Type)
    {
      case BundleType.Localization:
        // The callback runs when loading finishes; Localization.Init is called before its
        // LocalizationDict is read.
        ResourceManager.Instance.LoadLocalization(bundleInfo, loc =>
        {
          Localization = loc;
          this.Localization.Init();
          InitLocDict(this.Localization.LocalizationDict);
          onInit(Localization.LocalizationDict);
        });
        break;
    }
  }

  /// <summary>
  /// Merges loc into the table: existing keys get their Value replaced, and new keys get a
  /// value-only LocalizationEvent. The two characters backslash and n become a real newline, so
  /// text stored as A\nB shows as two lines.
  /// </summary>
  private void InitLocDict(Dictionary<string, string> loc)
  {
    foreach (var item in loc)
    {
      if (this.LocalizationHandler.ContainsKey(item.Key))
        this.LocalizationHandler[item.Key].Value = item.Value.Replace("\\n", "\n");
      else
        this.LocalizationHandler.Add(item.Key, new LocalizationEvent(item.Value.Replace("\\n", "\n")));
    }
  }

  #endregion

  #region Constants

  private void InitConsant()
  {
    // Fallback texts available before any bundle loads; a bundle entry with the same key
    // overwrites its constant later through InitLocDict. Entries containing {0} or {1} are format
    // templates.
    var dict = new Dictionary<string, string>
    {
      { "maintenance_update_title", "Maintenance update" },
      { "maintenance_update_desc", "Application update required" },
      { "button_ok", "Ok" },
      { "button_close", "Close" },
      { "loading_key", "Loading..." },
      { "downloading_key", "Downloading..." },
      {"new_book_noti_key", "New book {0} airs now! Check it out!" },
      {"new_chapter_noti_key", "{0} - Chapter {1} is released. Play now!" },
      {"after_leaving_noti_key_01", "{0} - Your case needs further investigation. Come back! " },
      {"after_leaving_noti_key_02", "{0} - New evidence is waiting. Continue playing!" },
      {"weekly_noti_key", "Come back to investigate new cases!" },
      // no internet message
      { "no_internet_title_key", "No Internet Connection" },
      { "no_internet_ddna_des_key", "We can not download necessary config. Check your connection or try later." },
      // authors list
      { "authorsForCredits", "NORTHWIND GAMES \n\n Jan Example \n Anna Sample\n"
                             + "Piotr Placeholder\nKira Demo\nJakub Testowy\n"
                             + "Lena Fictive\nTomas Madeup\nKarl Invented\n"
                             + "Placeholder Ltd. \n\n\n"
                             + " SOUTHWIND STUDIOS \n \n"
                             + "\n Additional Game Design \n\n Arno Example \n\n"
                             + "\n Programming \n \n Milo Sample \n"
                             + " Mira Testowa \n \n\n 2D Art \n  \n Dora Demo \n"
                             + " Magda Fictive \n Iza Placeholder \n Eva Invented \n"
                             + " Peter Madeup \n Alex Sampleton \n"
                             + "\n\n Additional Music \n\n Agnes Example \n Tom Demo \n"
                             + "\n\n Lead QA \n \n Max Testowy \n"
                             + "\n\n QA \n \n Marla Sample \n Pit Placeholder \n"
                             + "\n\n Additional QA \n\n Tim Fictive \n"
                             + " Matt Invented \n Luke Madeup \n"
                             + "\n\n Production \n\nKris Example \n"
                             + " Lukas Demo \n\n"
                             + "\n Associate Production \n\n"
                             + " Joan Sample \n" },
      // the end authors list
      { "tips0", "" },
      { "tips1", "" },
      { "tips2", "" },
      { "tips3", "" },
      { "tips4", "" },
      { "tips5", "" },
      { "tips6", "" },
      { "tips7", "" },
      { "tips8", "" },
      { "tips9", "" },
      { "Key_GPTitle", "Game Progress" },
      { "Key_GPDesc", "You already have a previously saved progress from the game. Would you like to load your remotely saved progress or continue with the current one?" },
      { "Key_GPConfirm", "Load Remote Progress" },
      { "Key_GPClose", "Continue Current Progress" },
      { "Key_Chapter", "Chapter" }
    };
    
    // Passing through InitLocDict gives these constants the same newline conversion as bundle
    // text.
    InitLocDict(dict);
  }

  #endregion
}
