// Stand-in for the Loom helper: actions queued from any thread run on the main thread in the Update of
// one kept-alive component.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Loom : MonoBehaviour {
    private static readonly object _lock = new object();
    private static readonly List<Action> _queue = new List<Action>();
    private static Loom _instance;

    static Loom() {
        Engine.OnReset += () => {
            lock (_lock) {
                _queue.Clear();
            }
            _instance = null;
        };
    }

    public static void Initialize() {
        if (_instance) {
            return;
        }
        GameObject go = new GameObject("Loom");
        DontDestroyOnLoad(go);
        _instance = go.AddComponent<Loom>();
    }

    public static void QueueOnMainThread(Action action) {
        lock (_lock) {
            _queue.Add(action);
        }
    }

    private void Update() {
        Action[] actions;
        lock (_lock) {
            actions = _queue.ToArray();
            _queue.Clear();
        }
        foreach (Action action in actions) {
            try {
                action();
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }
    }
}
