// Replaces UnityMainThreadDispatcher: actions queued from any thread run on the main thread in Update.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnityMainThreadDispatcher : MonoBehaviour
{
    static readonly Queue<Action> queue = new Queue<Action>();
    static UnityMainThreadDispatcher instance;

    // The scene's dispatcher, else a new one kept across scenes (call from the main thread first).
    public static UnityMainThreadDispatcher Instance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<UnityMainThreadDispatcher>();
            if (instance == null)
            {
                var go = new GameObject("UnityMainThreadDispatcher");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<UnityMainThreadDispatcher>();
            }
        }
        return instance;
    }

    public void Enqueue(Action action)
    {
        lock (queue)
            queue.Enqueue(action);
    }

    // Runs what was queued before this pass; actions queued meanwhile run next frame.
    void Update()
    {
        int count;
        lock (queue)
            count = queue.Count;
        for (int i = 0; i < count; i++)
        {
            Action action;
            lock (queue)
                action = queue.Dequeue();
            action();
        }
    }

    void Awake()
    {
        if (instance == null)
            instance = this;
    }
}
