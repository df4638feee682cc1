// Stand-in for UniRx's MainThreadDispatcher (UniRx), written for this project; not UniRx's code.
using System;
using System.Collections.Concurrent;
using UnityEngine;

namespace UniRx
{
    // A hidden object that runs posted actions during the next frame, on the frame loop's thread.
    public class MainThreadDispatcher : MonoBehaviour
    {
        static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        static MainThreadDispatcher instance;
        static int mainThreadId = Environment.CurrentManagedThreadId;

        public static bool IsMainThread => Environment.CurrentManagedThreadId == mainThreadId;

        // Safe from any thread; the action runs in the next frame's Update.
        public static void Post(Action action)
        {
            queue.Enqueue(action);
            if (IsMainThread) Initialize();
        }

        // Call on the frame loop's thread; makes the hidden object if there is none.
        public static void Initialize()
        {
            mainThreadId = Environment.CurrentManagedThreadId;
            if (instance == null)
            {
                instance = new GameObject("MainThreadDispatcher").AddComponent<MainThreadDispatcher>();
                DontDestroyOnLoad(instance.gameObject);
            }
        }

        void Update()
        {
            mainThreadId = Environment.CurrentManagedThreadId;
            for (var n = queue.Count; n > 0 && queue.TryDequeue(out var action); n--) action();
        }
    }
}
