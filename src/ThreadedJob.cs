using System;
using System.Threading;
using UnityEngine;

/// <summary>
/// Runs an action on a background thread: once, or with loopThread set, again and again with
/// loopWaitMs between runs until Abort. A run that throws is logged and the loop goes on.
/// </summary>
public class ThreadedJob
{
    public bool loopThread;
    public int loopWaitMs;

    readonly ManualResetEventSlim aborted = new ManualResetEventSlim(false);

    public void Start(Action job)
    {
        var thread = new Thread(() => Run(job));
        thread.IsBackground = true;
        thread.Name = "ThreadedJob";
        thread.Start();
    }

    /// <summary>
    /// Ends the loop after the run in progress, if any; it does not wait for the thread.
    /// </summary>
    public void Abort()
    {
        aborted.Set();
    }

    void Run(Action job)
    {
        while (!aborted.IsSet)
        {
            try
            {
                job();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            // The wait ends early when Abort is called.
            if (!loopThread || aborted.Wait(loopWaitMs))
            {
                break;
            }
        }
    }
}
