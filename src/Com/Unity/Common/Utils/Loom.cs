/*
 * Lets code on any thread hand work to Unity's main thread. QueueOnMainThread adds an action to a
 * static concurrent queue, and the one Loom object made by Initialize empties that queue in Update
 * every frame. Initialize has to run on the main thread, because it creates a GameObject; until it
 * has run, queued actions only wait.
 */
using System;
using System.Collections.Concurrent;
using UnityEngine;

namespace Com.Unity.Common.Utils
{
    /// <summary>
    /// 主线程调度 Runs actions queued from any thread on the main thread's frame loop.
    /// </summary>
    public class Loom : MonoBehaviour
    {
        private static Loom _instance;
        private static readonly ConcurrentQueue<Action> _actions = new ConcurrentQueue<Action>();

        public static void Initialize()
        {
            if (_instance == null)
            {
                var go = new GameObject("Loom");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<Loom>();
            }
        }

        public static void QueueOnMainThread(Action action)
        {
            _actions.Enqueue(action);
        }

        private void Update()
        {
            // Only the actions present when the frame starts run now; an action queued by one of
            // them waits for the next frame, so an action that re-queues itself cannot hold Update
            // forever.
            int count = _actions.Count;
            while (count-- > 0 && _actions.TryDequeue(out var action))
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debugger.LogException(e);
                }
            }
        }
    }
}
