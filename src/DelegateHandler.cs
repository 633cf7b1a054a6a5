using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands native code the handlers it calls back. The native library calls them from its own
/// thread through a queuing delegate, and Update runs them on the main thread.
/// </summary>
public class DelegateHandler : MonoBehaviour
{
    public delegate void InputStringDelegate(string str);
    public delegate void InputManagedStringDelegate(string str);

    private static DelegateHandler instance;
    // Kept alive here, since native code holds them only as function pointers.
    private List<Delegate> delegates = new List<Delegate>();
    private Queue<Action> pending = new Queue<Action>();

    public static DelegateHandler Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("DelegateHandler");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<DelegateHandler>();
            }
            return instance;
        }
    }

    public void AddCallBack(Action<InputStringDelegate, InputManagedStringDelegate> setter, InputStringDelegate handler)
    {
        InputManagedStringDelegate queued = str =>
        {
            lock (pending)
            {
                pending.Enqueue(() => handler(str));
            }
        };
        delegates.Add(handler);
        delegates.Add(queued);
        setter(handler, queued);
    }

    void Update()
    {
        while (true)
        {
            Action action;
            lock (pending)
            {
                if (pending.Count == 0)
                {
                    return;
                }
                action = pending.Dequeue();
            }
            action();
        }
    }
}
