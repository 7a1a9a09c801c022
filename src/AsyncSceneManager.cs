/*
 * Runs scene loads and unloads one at a time from a first-in, first-out queue. AsyncLoad appends
 * an item. Once the delay timer has run out, Update marks the head item in progress and starts the
 * LoadScene or UnloadScene coroutine, which stores its AsyncOperation in the shared asyncOperation
 * field. On later frames Update waits for that operation's progress to reach 1, fires
 * OnSceneLoadFinished for loads, removes the head and restarts the delay, so the next item starts
 * at least delayTime later. Loads are additive, so scenes already open stay open.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

public class AsyncSceneManager : MonoBehaviour
{
    public static Action<string> OnSceneLoadFinished;

    public enum ActionType  { LOAD, UNLOAD }
    public class QueueItem  { public string sceneName; public ActionType type; public bool inProgress; }
    /// <summary>
    /// Set in Awake to whichever instance woke last.
    /// </summary>
    public static AsyncSceneManager Instance = null;

    private float delayTimer;
    /// <summary>
    /// Gap in seconds between one queue item finishing and the next one starting.
    /// </summary>
    private float delayTime = 0.01f;

    /// <summary>
    /// The coroutines are started by name with no argument, so they read the scene name from here.
    /// </summary>
    private string currentScene = string.Empty;
    /// <summary>
    /// Written by the coroutine when it starts; Update reads its progress only while the head item
    /// is marked in progress.
    /// </summary>
    private AsyncOperation asyncOperation;
    private List<QueueItem> asyncItems = new List<QueueItem>();

    public void Awake () { Instance = this; }

    public int ItemCount () { return asyncItems.Count; }

    private void Update()
    {
        delayTimer -= Time.deltaTime;

        // Nothing happens while the queue is empty or while the gap after the last finished item
        // is still running.
        if (asyncItems.Count > 0 && delayTimer <= 0)
        {
            if (asyncItems[0].inProgress == false)
            {
                asyncItems[0].inProgress = true;
                currentScene = asyncItems[0].sceneName;

                if (asyncItems[0].type == ActionType.LOAD)
                {
                    Debug.Log("load scene:" + asyncItems[0].sceneName);

                    StartCoroutine("LoadScene");
                }
                else if (asyncItems[0].type == ActionType.UNLOAD)
                {
                    Debug.Log("unload scene:" + asyncItems[0].sceneName);

                    StartCoroutine("UnloadScene");
                }
            }
            else
            {
                // The head item stays first in the queue until its operation reports full
                // progress, so every later item waits behind it.
                if (asyncOperation.progress >= 1f)
                {
                    if (asyncItems[0].type == ActionType.LOAD)
                    {
                        if (OnSceneLoadFinished != null)
                            OnSceneLoadFinished(asyncItems[0].sceneName);
                    }

                    asyncOperation.allowSceneActivation = true;
                    asyncItems.RemoveAt(0);

                    // Restarts the gap, so the next item starts only on a frame where the timer
                    // has dropped back to zero or below.
                    delayTimer = delayTime;
                }
            }
        }
    }

    /// <summary>
    /// Duplicates are not merged, so the same scene queued twice is loaded twice; a second unload
    /// finds the scene gone and is dropped.
    /// </summary>
    public void AsyncLoad(string sceneName, ActionType type)
    {
        QueueItem item = new QueueItem();
        item.type = type;
        item.sceneName = sceneName;
        item.inProgress = false;

        asyncItems.Add(item);
    }

    IEnumerator LoadScene()
    {
        asyncOperation = SceneManager.LoadSceneAsync(currentScene, LoadSceneMode.Additive);
        asyncOperation.allowSceneActivation = true;

        yield return asyncOperation;
    }

    IEnumerator UnloadScene()
    {
        asyncOperation = SceneManager.UnloadSceneAsync(currentScene);
        // A scene that is not loaded gives no operation: the item is dropped and the next one runs.
        if (asyncOperation == null)
        {
            asyncItems.RemoveAt(0);
            delayTimer = delayTime;
            yield break;
        }
        asyncOperation.allowSceneActivation = true;

        yield return asyncOperation;
    }
}
