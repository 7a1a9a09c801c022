using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs actions posted from any thread on the game's thread. One behaviour, placed in the first
/// scene (else made on first use) and kept across scene loads, drains the queue in Update, so a
/// posted action runs by the next frame.
/// </summary>
public class UnityThreadDispatcher : MonoBehaviour
{
    static readonly object padlock = new object();
    static readonly Queue<Action> queue = new Queue<Action>();
    static UnityThreadDispatcher instance;

    public static void RunOnMainThread(Action action)
    {
        lock (padlock)
        {
            queue.Enqueue(action);
            if (instance == null)
            {
                new GameObject("UnityThreadDispatcher").AddComponent<UnityThreadDispatcher>();
            }
        }
    }

    /// <summary>
    /// The dispatcher placed in the first scene, made on the game thread, is the one used, so a
    /// post from another thread finds it and makes no object there.
    /// </summary>
    void Awake()
    {
        lock (padlock)
        {
            instance = this;
        }
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Runs the actions queued so far in order; those posted meanwhile wait for the next frame. A
    /// failing action is logged and the rest still run.
    /// </summary>
    void Update()
    {
        Action[] actions;
        lock (padlock)
        {
            actions = queue.ToArray();
            queue.Clear();
        }
        foreach (Action action in actions)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
