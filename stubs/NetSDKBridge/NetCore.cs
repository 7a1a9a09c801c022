// Stands in for the maker's native net library: its native core (manager state, loop registry, pause rules).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// The process-wide core behind <see cref="NetSDKBridge"/> and <see cref="NetDllWrapper"/>: the
/// manager state, the named loops, the settings that are not per loop, and the pause rules.
/// </summary>
internal static class NetCore
{
    private static readonly object Sync = new object();
    private static readonly List<TaskLoop> Loops = new List<TaskLoop>();
    private static readonly Queue<KeyValuePair<string, string>> Stats = new Queue<KeyValuePair<string, string>>();
    private static NetSDKBridge.EManagerState _state = NetSDKBridge.EManagerState.MgrState_Uninited;
    private static IStatListener _statListener;
    private static bool _paused;
    private static CancellationTokenSource _pauseTimer;

    /// <summary>Reconnect attempts of WebSocket loops run from now on.</summary>
    internal static volatile int WsReconnectCount;

    /// <summary>Reconnect attempts of UDP loops run from now on.</summary>
    internal static volatile int UdpReconnectCount;

    /// <summary>Seconds a pause may last before running links are closed; 0 or less keeps them.</summary>
    internal static volatile int PauseAliveSeconds;

    /// <summary>User-Agent sent with HTTP and WebSocket requests, from Start.</summary>
    internal static volatile string UserAgent;

    internal static NetSDKBridge.EManagerState State
    {
        get
        {
            lock (Sync)
            {
                return _state;
            }
        }
    }

    internal static void Start(string appId, string appName)
    {
        lock (Sync)
        {
            UserAgent = appName + " (" + appId + ")";
            _state = NetSDKBridge.EManagerState.MgrState_Inited;
        }
    }

    internal static void SetStatListener(IStatListener listener)
    {
        lock (Sync)
        {
            _statListener = listener;
        }
    }

    /// <summary>The loop of that name if it is a T, else null.</summary>
    internal static T Find<T>(string taskLoopName) where T : TaskLoop
    {
        lock (Sync)
        {
            foreach (TaskLoop loop in Loops)
            {
                if (loop.Name == taskLoopName)
                {
                    return loop as T;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Adds a loop unless one of that name and kind exists; one of another kind is replaced.
    /// Ignored while the manager is uninited.
    /// </summary>
    internal static void Create(int loopType, string taskLoopName)
    {
        TaskLoop old = null;
        lock (Sync)
        {
            if (_state == NetSDKBridge.EManagerState.MgrState_Uninited || taskLoopName == null)
            {
                return;
            }
            int index = Loops.FindIndex(l => l.Name == taskLoopName);
            if (index >= 0)
            {
                if (KindOf(Loops[index]) == loopType)
                {
                    return;
                }
                old = Loops[index];
                Loops.RemoveAt(index);
            }
            TaskLoop loop = loopType switch
            {
                NetSDKBridge.ActiveHttpTaskLoop => new HttpTaskLoop(taskLoopName),
                NetSDKBridge.BridgeWsTaskLoop => new WsTaskLoop(taskLoopName),
                NetSDKBridge.UdpTaskLoop => new UdpTaskLoop(taskLoopName),
                _ => null,
            };
            if (loop != null)
            {
                Loops.Add(loop);
            }
        }
        old?.Shutdown();
    }

    /// <summary>Stops the loop without callbacks and forgets it, with whatever it had queued.</summary>
    internal static void Destroy(string taskLoopName)
    {
        TaskLoop loop;
        lock (Sync)
        {
            loop = Loops.Find(l => l.Name == taskLoopName);
            if (loop == null)
            {
                return;
            }
            Loops.Remove(loop);
        }
        loop.Shutdown();
    }

    internal static void ReportStat(string table, string content)
    {
        lock (Sync)
        {
            Stats.Enqueue(new KeyValuePair<string, string>(table, content));
        }
    }

    /// <summary>Runs every loop's queued callbacks, then the statistics rows, on the caller's thread.</summary>
    internal static void Pump()
    {
        TaskLoop[] loops;
        lock (Sync)
        {
            if (_state == NetSDKBridge.EManagerState.MgrState_Uninited)
            {
                return;
            }
            loops = Loops.ToArray();
        }
        foreach (TaskLoop loop in loops)
        {
            loop.Pump();
        }
        while (true)
        {
            KeyValuePair<string, string> row;
            IStatListener listener;
            lock (Sync)
            {
                if (Stats.Count == 0)
                {
                    return;
                }
                row = Stats.Dequeue();
                listener = _statListener;
            }
            listener?.OnStatRecieveData(row.Key, row.Value);
        }
    }

    /// <summary>
    /// Pause: links of loops set to stop on pause close at once (closed by pause); the others
    /// close when the pause outlasts the alive time (closed by background). Resume: loops closed
    /// this way that are set to run on resume are run again.
    /// </summary>
    internal static void Pause(bool pause)
    {
        List<SocketTaskLoop> sockets = new List<SocketTaskLoop>();
        CancellationTokenSource timer;
        lock (Sync)
        {
            if (pause == _paused || _state == NetSDKBridge.EManagerState.MgrState_Uninited)
            {
                return;
            }
            _paused = pause;
            foreach (TaskLoop loop in Loops)
            {
                if (loop is SocketTaskLoop socket)
                {
                    sockets.Add(socket);
                }
            }
            _pauseTimer?.Cancel();
            _pauseTimer = pause ? new CancellationTokenSource() : null;
            timer = _pauseTimer;
        }
        if (pause)
        {
            foreach (SocketTaskLoop socket in sockets)
            {
                if (socket.StopOnPause)
                {
                    socket.StopForPause(false);
                }
            }
            int alive = PauseAliveSeconds;
            if (alive > 0)
            {
                _ = BackgroundAfterAsync(alive, timer.Token);
            }
        }
        else
        {
            foreach (SocketTaskLoop socket in sockets)
            {
                socket.ResumeAfterPause();
            }
        }
    }

    private static async Task BackgroundAfterAsync(int seconds, CancellationToken token)
    {
        try
        {
            await Task.Delay(TimeSpan.FromSeconds(seconds), token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            return;
        }
        List<SocketTaskLoop> sockets = new List<SocketTaskLoop>();
        lock (Sync)
        {
            if (!_paused || token.IsCancellationRequested)
            {
                return;
            }
            foreach (TaskLoop loop in Loops)
            {
                if (loop is SocketTaskLoop socket)
                {
                    sockets.Add(socket);
                }
            }
        }
        foreach (SocketTaskLoop socket in sockets)
        {
            socket.StopForPause(true);
        }
    }

    /// <summary>Stops every loop without callbacks, forgets them and leaves the manager uninited.</summary>
    internal static void Quit()
    {
        TaskLoop[] loops;
        lock (Sync)
        {
            loops = Loops.ToArray();
            Loops.Clear();
            Stats.Clear();
            _pauseTimer?.Cancel();
            _pauseTimer = null;
            _paused = false;
            _state = NetSDKBridge.EManagerState.MgrState_Uninited;
        }
        foreach (TaskLoop loop in loops)
        {
            loop.Shutdown();
        }
    }

    private static int KindOf(TaskLoop loop)
    {
        if (loop is HttpTaskLoop)
        {
            return NetSDKBridge.ActiveHttpTaskLoop;
        }
        return loop is WsTaskLoop ? NetSDKBridge.BridgeWsTaskLoop : NetSDKBridge.UdpTaskLoop;
    }
}
