/*
 * Spawns the game's managers and signals when all have started. Start instantiates every
 * configured prefab as a child of this object and puts each manager it finds in SpawnQueue. Each
 * manager is removed from the queue when its InitializationState becomes Initialized. When the
 * queue count drops to zero, AllManagersInitialized is set true. An Error state from any manager
 * quits the application. The actual per-manager initialization is started through
 * ManagerBase.InitAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public class InitGameBehaviour : MonoBehaviour
{
    [Header("Game init queue")]
    [SerializeField]
    private List<ManagerBase> initQueue;
    [Header("Spawn always")]
    [SerializeField]
    private List<GameObject> spawnAlways;
    [Header("Spawn only on production")]
    [SerializeField]
    private List<GameObject> spawnProd;
    [Header("Spawn only on debug")]
    [SerializeField]
    private List<GameObject> spawnDebug;

    public static ReactiveProperty<bool> AllManagersInitialized;
    private ReactiveCollection<IManager> SpawnQueue { get; set; }
    private List<ManagerBase> InitQueue { get; set; }
    private bool IsProd { get; set; }

    private void Awake()
    {
        Application.targetFrameRate = 75;
		// AddTo ties the property's disposal to this GameObject. The static property is replaced
		// each time Awake runs.
		AllManagersInitialized = new ReactiveProperty<bool>(false).AddTo(gameObject);
        // IsProd is always true here, so spawnProd is spawned, spawnDebug never is, and the debug
        // logging in Update stays off.
        IsProd = true;
        SpawnQueue = new ReactiveCollection<IManager>();
		InitQueue = new List<ManagerBase>();
    }

    private void OnDestroy()
    {
        AllManagersInitialized.Dispose();
    }

    private void Start()
    {
        foreach (var prefab in initQueue)
        {
            TryAddManagerToSpawnList(prefab);
        }

        foreach (var prefab in spawnAlways)
        {
            TryAddManagerToSpawnList(prefab);
        }

        if (IsProd)
        {
            foreach (var prefab in spawnProd)
            {
                TryAddManagerToSpawnList(prefab);
            }
        }

        if (!IsProd)
        {
            foreach (var prefab in spawnDebug)
            {
                TryAddManagerToSpawnList(prefab);
            }
        }

        // The watch is set up after every manager is queued. ObserveCountChanged fires only on
        // changes, so finishing requires at least one removal that takes the count to zero.
        SpawnQueue.ObserveCountChanged()
            .Where(count => count == 0)
            .Subscribe(_ => SpawnQueueFinished());
        
        // Runs ManagerBase.InitAll as a coroutine on this object; the callback only logs.
        StartCoroutine(ManagerBase.InitAll(()=> { Debug.Log("All managers start Init!!!"); }));
    }

    private void StartInitQueue(Action<int> onInit, int startIndex = 0, object initData = null)
    {
    }

    private void TryAddManagerToSpawnList(ManagerBase prefab)
    {
        var manager = Instantiate(prefab, transform);
        AddManagerToQueue(manager);
        // Prefabs from initQueue are also kept in InitQueue; GameObject prefabs are not.
        InitQueue.Add(manager);
    }

    private void TryAddManagerToSpawnList(GameObject prefab)
    {
        var gameObject = Instantiate(prefab, transform);
        // Only the root object is searched for an IManager component.
        var manager = gameObject.GetComponent<IManager>();

        if (manager != null)
        {
            AddManagerToQueue(manager);
        }
        else
        {
            // The object stays instantiated but is not tracked, so it neither delays nor blocks
            // the finished signal.
            Debug.LogWarningFormat("GameObject with name {0} is added to managers list and not have manager script attached.", prefab.name);
        }
    }

    private void AddManagerToQueue(IManager manager)
    {
        manager.InitializationState.SubscribeOnMainThread();

        manager.InitializationState
            .Where(e => e == EManagerInitState.Error)
            .Subscribe(_ =>
            {
                OnManagerInitializationError(manager);
            });

        manager.InitializationState
            .Where(e => e == EManagerInitState.Initialized)
            .Subscribe(_ =>
            {
                OnmanagerInitializationFinished(manager);
            });

        SpawnQueue.Add(manager);
    }

    private void OnManagerInitializationError(IManager manager)
    {
        Debug.LogErrorFormat("Manager initialization error {0}", manager.GetType().FullName);
        // A single manager error ends the whole application.
        Application.Quit();
    }

    private void Update()
    {
        // Triggered by the D key or five simultaneous touches.
        if (Input.GetKeyDown(KeyCode.D) || Input.touchCount == 5)
        {
            if (!IsProd)
            {
                foreach (var manager in SpawnQueue)
                {
                    Debug.LogWarning($"Debug info : Manager {manager.GetType().ToString()} is in state {Enum.GetName(typeof(EManagerInitState), manager.InitializationState.Value)}");
                }
            }
        }
    }

    private void OnmanagerInitializationFinished(IManager manager)
    {
        Debug.LogFormat("Manager initialized: {0}", manager.GetType().FullName);
        // Removing the last manager makes the count zero, which fires SpawnQueueFinished through
        // the watch set up in Start.
        SpawnQueue.Remove(manager);
    }

    private void SpawnQueueFinished()
    {
        Debug.LogFormat("SpawnQueue finished, game will run.");
        // SetValueAndForceNotify notifies subscribers even if the value is already true.
        AllManagersInitialized.SetValueAndForceNotify(true);
    }
}
