/*
 * Provides debug cheat actions: named local saves through ModelManager, stepping through the scene
 * list in CheatData, adding diamonds or keys, opening an ad and setting a skip mode. Scene, move
 * and ad actions reach other objects only by raising events whose EventObservable attributes tie
 * them to the nested observer interfaces. Save actions report their outcome through Presenter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets._CrimeStories._Scripts.AssetBundles;
using Assets._CrimeStories._Scripts.Managers;
using Assets._CrimeStories._Scripts.Observers.Events;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class CheatManager : ManagerBase
{
    [SerializeField]
    Assets._CrimeStories._Scripts.Model.CheatData CheatData;

    public bool SadHumor;
    
    /// <summary>
    /// Each event starts with a no-op handler, so raising it with no subscribers does not throw a
    /// NullReferenceException.
    /// </summary>
    [EventObservable(typeof(IOnChangeScene))]
    event Action<BundleInfo> onChangeScene = a => { };
    
    [EventObservable(typeof(IOnMoveScene))]
    event Action<Directions, Directions> onMoveScene = (a, b) => { };
    
    [EventObservable(typeof(IOnOpenAd))]
    event Action onOpenAd = () => { };

    public SkipMode skipMode;

    int SceneIndex { get; set; }

    public override IEnumerator Init()
    {
        SceneIndex = 0;
        InitializationState.Value = EManagerInitState.Initialized;
        yield return null;
    }

    protected override void Awake()
    {
        Instance = this;
        base.Awake();
    }

    public static CheatManager Instance { get; private set;  }

    public CheatPresenter Presenter;

    /// <summary>
    /// Creates the Saves list on first use and adds the name only if it is absent, so saving twice
    /// under one name keeps a single entry.
    /// </summary>
    public void CreateNewSave(string name)
    {
        if (ModelManager.Instance.Saves == null)
        {
            ModelManager.Instance.Saves = new List<string>();
        }

        if (!ModelManager.Instance.Saves.Exists(x => x == name))
        {
            ModelManager.Instance.Saves.Add(name);
        }

        ModelManager.Instance.SaveLocalForDebug(name);
        Presenter.SetMessage("Save created.");
        ModelManager.Instance.SaveGame(false);
    }

    public void LoadSave(string name)
    {
        Presenter.SetMessage("Loading...");
        if (ModelManager.Instance.LoadLocalForDebug(name))
        {
            Presenter.SetMessage("Save loaded!");
        }
        else
        {
            Presenter.SetMessage("FAIL!");
        }
    }

    public void DeleteSave(string name)
    {
        if (ModelManager.Instance.Saves == null)
        {
            ModelManager.Instance.Saves = new List<string>();
        }

        if (ModelManager.Instance.Saves.Exists(x => x == name))
        {
            ModelManager.Instance.Saves.Remove(name);
        }
        
        Presenter.CreateSavesInContainer();
    }

    public void SetNextScene()
    {
        // Wraps forward: with 3 scenes, index 2 becomes 0. An empty Scenes list makes the modulo
        // throw DivideByZeroException.
        SceneIndex = (SceneIndex + 1) % CheatData.Scenes.Count;
        ChangeScene();
    }

    public void SetPreviousScene()
    {
        // The C# remainder keeps the dividend's sign, so from index 0 with 3 scenes this gives -1,
        // which the check below turns into 2.
        SceneIndex = (SceneIndex - 1) % CheatData.Scenes.Count;

        if (SceneIndex < 0)
        {
            SceneIndex = CheatData.Scenes.Count - 1;
        }
        ChangeScene();
    }

    void ChangeScene()
    {
        var bundle = new BundleInfo(CheatData.Scenes[SceneIndex], BundleType.Assets);

        // onChangeScene is raised inside the callback passed to Load, not right after the call, so
        // observers get the bundle only when Load invokes that callback.
        AssetBundleManager
            .Load(new List<BundleInfo> {bundle}, () =>
            {
                onChangeScene(bundle);
            }, null, null);

    }

    public void MoveScene(Directions from, Directions to)
    {
        onMoveScene(from, to);
    }

    public void ChangeDiamonds(int value)
    {
        ModelManager.Instance.AddDiamond(value);
    }
    
    public void ChangeTickets(int value)
    {
        ModelManager.Instance.AddKeys(value);
    }

    public interface IOnChangeScene : IEventObserver
    {
        void CheatChangeScene(BundleInfo bundle);
    }

    public interface IOnMoveScene : IEventObserver
    {
        void CheatMoveScene(Directions from, Directions to);
    }

    public interface IOnOpenAd : IEventObserver
    {
        void CheatOpenAd();
    }

    public void OpenAd()
    {
        onOpenAd();
    }

    internal void SetSkipMode(int skipSliderValue)
    {
        // The cast accepts any int without a range check, so a slider value of 1 selects whichever
        // SkipMode member has the value 1.
        skipMode = (SkipMode)skipSliderValue;
    }
}
