/*
 * Provides a single Unity component with a main-thread action queue and a window-size watcher used
 * by UnityWindows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RecorderUtils : MonoBehaviour
{
    public static RecorderUtils Instance { get; private set; }

    protected void Awake()
    {
        if(Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        Instance = this;
    }


    private readonly Queue<Action> actions = new Queue<Action>();

    /// <summary>
    /// Can be called from any thread; the action runs on the next Update.
    /// </summary>
    public void RunOnMainThread(Action action)
    {
        lock (actions)
        {
            actions.Enqueue(action); 
        }
    }

    /// <summary>
    /// Checks once per frame and calls UpdateRecorderStyle once, on the first frame the client
    /// width or height differs from its size at the start.
    /// </summary>
    public IEnumerator WaitForRightSize()
    {
        bool testing = true;
        WinApi.RECT original = WinApi.GetClientRect();
        while (testing)
        {
            yield return null;
            WinApi.RECT current = WinApi.GetClientRect();
            if(original.Width != current.Width ||
                original.Height != current.Height)
            {
                testing = false;  
                UnityWindows.UpdateRecorderStyle();
            }
        }            
    }

    private void Update()
    {    
        // Actions run while the lock is held, so an action that enqueues another has it run in the
        // same loop.
        lock (actions)
        {
            while (actions.Count > 0)
            {
                actions.Dequeue().Invoke();
            }
        }
    }
}
