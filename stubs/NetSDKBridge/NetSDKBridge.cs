// Stands in for the maker's native net library: its C# bridge, the class the game derives its own bridge from.
using System.Text;

/// <summary>
/// The game's entry to the net library: named task loops (HTTP, WebSocket, UDP) that work on
/// background threads, and <see cref="Update"/>, which the game calls each frame to receive every
/// callback on its own thread. Calls naming an unknown loop, or a loop of another kind, are ignored.
/// </summary>
public class NetSDKBridge
{
    /// <summary>Loop kind for CreateTaskLoop: HTTP tasks.</summary>
    public const int ActiveHttpTaskLoop = 1;

    /// <summary>Loop kind for CreateTaskLoop: one WebSocket link.</summary>
    public const int BridgeWsTaskLoop = 2;

    /// <summary>Loop kind for CreateTaskLoop: one UDP link.</summary>
    public const int UdpTaskLoop = 3;

    /// <summary>The manager's state: uninited before Start and after OnApplicationQuit.</summary>
    public enum EManagerState
    {
        MgrState_Uninited = 0,
        MgrState_Inited = 1,
    }

    /// <summary>Inits the manager; appName and appId make the User-Agent of its requests.</summary>
    public void Start(string appId, string appName)
    {
        NetCore.Start(appId, appName);
    }

    public EManagerState GetState()
    {
        return NetCore.State;
    }

    /// <summary>Runs every queued callback (links, received data, HTTP answers, statistics) on the caller's thread.</summary>
    public void Update()
    {
        NetCore.Pump();
    }

    /// <summary>Sets who receives the statistics row reported when a WebSocket or UDP link ends.</summary>
    public void SetStatCallBackListener(IStatListener listener)
    {
        NetCore.SetStatListener(listener);
    }

    /// <summary>Seconds a pause may last before running links close (closed by background); 0 or less keeps them.</summary>
    public void SetPauseAliveTime(int seconds)
    {
        NetCore.PauseAliveSeconds = seconds;
    }

    /// <summary>Whether the WebSocket or UDP loop closes its link as soon as the application pauses.</summary>
    public void SetStopThreadOnPause(string taskLoopName, bool stop)
    {
        SocketTaskLoop loop = NetCore.Find<SocketTaskLoop>(taskLoopName);
        if (loop != null)
        {
            loop.StopOnPause = stop;
        }
    }

    /// <summary>Whether the WebSocket or UDP loop runs again on resume when a pause closed it.</summary>
    public void SetRunThreadOnResume(string taskLoopName, bool run)
    {
        SocketTaskLoop loop = NetCore.Find<SocketTaskLoop>(taskLoopName);
        if (loop != null)
        {
            loop.RunOnResume = run;
        }
    }

    /// <summary>Pause closes links as SetStopThreadOnPause and SetPauseAliveTime say; resume reruns those set to.</summary>
    public void OnApplicationPause(bool pause)
    {
        NetCore.Pause(pause);
    }

    /// <summary>Changes nothing: links follow pause, not focus.</summary>
    public void OnApplicationFocus(bool focus)
    {
    }

    /// <summary>Stops and forgets every loop without callbacks; the manager is uninited.</summary>
    public void OnApplicationQuit()
    {
        NetCore.Quit();
    }

    /// <summary>Creates a loop of a kind (ActiveHttpTaskLoop, BridgeWsTaskLoop, UdpTaskLoop); a loop of that name and kind is kept.</summary>
    public void CreateTaskLoop(int loopType, string taskLoopName)
    {
        NetCore.Create(loopType, taskLoopName);
    }

    /// <summary>
    /// Starts the loop: an HTTP loop starts sending its tasks; a WebSocket or UDP loop connects
    /// with its current settings (a run still going is first stopped without callbacks).
    /// </summary>
    public void RunTaskLoop(string taskLoopName)
    {
        NetCore.Find<TaskLoop>(taskLoopName)?.Run();
    }

    /// <summary>
    /// Stops the loop. An open link sends what is queued and closes in order (closed by self);
    /// one still connecting reports connect cancel (UDP: closed by self). HTTP drops its tasks.
    /// </summary>
    public void QuitTaskLoop(string taskLoopName)
    {
        NetCore.Find<TaskLoop>(taskLoopName)?.Quit();
    }

    /// <summary>Stops the loop without callbacks and forgets it with whatever it had queued.</summary>
    public void DestroyTaskLoop(string taskLoopName)
    {
        NetCore.Destroy(taskLoopName);
    }

    /// <summary>Drops the loop's received tasks not yet handed over by Update.</summary>
    public void ClearRecvTasks(string taskLoopName)
    {
        NetCore.Find<TaskLoop>(taskLoopName)?.ClearRecv();
    }

    /*****************Http*******************************/

    /// <summary>Queues a POST of the UTF-8 content; returns the task id, or null with no such HTTP loop.</summary>
    public string PostHttpTask(string taskLoopName, EHttpType httpReqType, string url, string content, HttpCallback callback)
    {
        return NetCore.Find<HttpTaskLoop>(taskLoopName)?.Post(httpReqType, url, Utf8(content), callback, false);
    }

    /// <summary>Queues a POST of the first contentLen bytes; returns the task id, or null with no such HTTP loop.</summary>
    public string PostHttpTask(string taskLoopName, EHttpType httpReqType, string url, byte[] content, int contentLen, HttpCallback callback)
    {
        return NetCore.Find<HttpTaskLoop>(taskLoopName)?.Post(httpReqType, url, Slice(content, contentLen), callback, false);
    }

    /// <summary>As PostHttpTask, but the task goes ahead of those waiting.</summary>
    public string PostImmediateHttpTask(string taskLoopName, EHttpType httpReqType, string url, string content, HttpCallback callback)
    {
        return NetCore.Find<HttpTaskLoop>(taskLoopName)?.Post(httpReqType, url, Utf8(content), callback, true);
    }

    /// <summary>As PostHttpTask, but the task goes ahead of those waiting.</summary>
    public string PostImmediateHttpTask(string taskLoopName, EHttpType httpReqType, string url, byte[] content, int contentLen, HttpCallback callback)
    {
        return NetCore.Find<HttpTaskLoop>(taskLoopName)?.Post(httpReqType, url, Slice(content, contentLen), callback, true);
    }

    /// <summary>Adds a header to the tasks of that kind posted from now on.</summary>
    public void AddHttpHeader(string taskLoopName, EHttpType httpReqType, string header, string value)
    {
        NetCore.Find<HttpTaskLoop>(taskLoopName)?.AddHeader(httpReqType, header, value);
    }

    public void ClearHttpHeader(string taskLoopName, EHttpType httpReqType)
    {
        NetCore.Find<HttpTaskLoop>(taskLoopName)?.ClearHeaders(httpReqType);
    }

    /*****************WS*******************************/

    /// <summary>Reconnect attempts of WebSocket loops run from now on, for the first connect and after a break.</summary>
    public void SetWsReconnectCount(int count)
    {
        NetCore.WsReconnectCount = count;
    }

    /// <summary>Backlog levels of received tasks for the overstock rise, drop and max callbacks.</summary>
    public void SetWsThreshold(string taskLoopName, int rise, int drop, int max)
    {
        WsTaskLoop loop = NetCore.Find<WsTaskLoop>(taskLoopName);
        if (loop != null)
        {
            loop.RiseThreshold = rise;
            loop.DropThreshold = drop;
            loop.MaxThreshold = max;
        }
    }

    /// <summary>Seconds a connect attempt may take, and seconds without a received message before the link counts as lost (0: none).</summary>
    public void SetWsTimeout(string taskLoopName, int connectTimeout, int recvTimeout)
    {
        WsTaskLoop loop = NetCore.Find<WsTaskLoop>(taskLoopName);
        if (loop != null)
        {
            loop.ConnectTimeoutSeconds = connectTimeout;
            loop.IdleTimeoutSeconds = recvTimeout;
        }
    }

    public void SetWsUrl(string taskLoopName, string url)
    {
        WsTaskLoop loop = NetCore.Find<WsTaskLoop>(taskLoopName);
        if (loop != null)
        {
            loop.Url = url;
        }
    }

    public void SetWsCallBackListener(string taskLoopName, IWsListener listener)
    {
        WsTaskLoop loop = NetCore.Find<WsTaskLoop>(taskLoopName);
        if (loop != null)
        {
            loop.Listener = listener;
        }
    }

    /// <summary>Seconds between heartbeats while the link is open; 0 sends none.</summary>
    public void SetWsHeartBeat(string taskLoopName, int seconds)
    {
        SetHeartBeat(NetCore.Find<WsTaskLoop>(taskLoopName), seconds);
    }

    /// <summary>The heartbeat, sent as a binary message of the text's UTF-8 bytes.</summary>
    public void SetWsHeartBeatData(string taskLoopName, string data)
    {
        SetHeartBeatData(NetCore.Find<WsTaskLoop>(taskLoopName), data);
    }

    /// <summary>Sends the UTF-8 text as a binary or text message; dropped unless the link is open.</summary>
    public void PostWsTask(string taskLoopName, string content, bool isBinary)
    {
        NetCore.Find<WsTaskLoop>(taskLoopName)?.Post(Utf8(content), isBinary);
    }

    /// <summary>Sends the first len bytes as a binary or text message; dropped unless the link is open.</summary>
    public void PostWsTask(string taskLoopName, byte[] content, int len, bool isBinary)
    {
        NetCore.Find<WsTaskLoop>(taskLoopName)?.Post(Slice(content, len), isBinary);
    }

    /*****************Udp*******************************/

    /// <summary>Reconnect attempts of UDP loops run from now on, for the first connect and after a socket error.</summary>
    public void SetUdpReconnectCount(int count)
    {
        NetCore.UdpReconnectCount = count;
    }

    /// <summary>Seconds without a received datagram before the loop closes by timeout (0: none).</summary>
    public void SetUdpTimeout(string taskLoopName, int recvTimeout)
    {
        UdpTaskLoop loop = NetCore.Find<UdpTaskLoop>(taskLoopName);
        if (loop != null)
        {
            loop.IdleTimeoutSeconds = recvTimeout;
        }
    }

    /// <summary>The peer: a host name or address (or a URL, whose host is taken) and a port.</summary>
    public void SetUdpUrl(string taskLoopName, string url, int port)
    {
        NetCore.Find<UdpTaskLoop>(taskLoopName)?.SetUrl(url, port);
    }

    public void SetUdpCallBackListener(string taskLoopName, IUdpListener listener)
    {
        UdpTaskLoop loop = NetCore.Find<UdpTaskLoop>(taskLoopName);
        if (loop != null)
        {
            loop.Listener = listener;
        }
    }

    /// <summary>Seconds between heartbeat datagrams while running; 0 sends none.</summary>
    public void SetUdpHeartBeat(string taskLoopName, int seconds)
    {
        SetHeartBeat(NetCore.Find<UdpTaskLoop>(taskLoopName), seconds);
    }

    /// <summary>The heartbeat datagram: the text's UTF-8 bytes.</summary>
    public void SetUdpHeartBeatData(string taskLoopName, string data)
    {
        SetHeartBeatData(NetCore.Find<UdpTaskLoop>(taskLoopName), data);
    }

    /// <summary>Sends the first len bytes as one datagram; dropped unless the loop is running.</summary>
    public void PostUdpTask(string taskLoopName, byte[] content, int len)
    {
        NetCore.Find<UdpTaskLoop>(taskLoopName)?.Post(Slice(content, len), true);
    }

    private static void SetHeartBeat(SocketTaskLoop loop, int seconds)
    {
        if (loop != null)
        {
            loop.HeartBeatSeconds = seconds;
        }
    }

    private static void SetHeartBeatData(SocketTaskLoop loop, string data)
    {
        if (loop != null)
        {
            loop.HeartBeatData = Utf8(data);
        }
    }

    private static byte[] Utf8(string text)
    {
        return text == null ? null : Encoding.UTF8.GetBytes(text);
    }

    /// <summary>A copy of the first len bytes (all of them when len is out of range).</summary>
    private static byte[] Slice(byte[] content, int len)
    {
        if (content == null)
        {
            return null;
        }
        if (len < 0 || len > content.Length)
        {
            len = content.Length;
        }
        byte[] copy = new byte[len];
        System.Array.Copy(content, copy, len);
        return copy;
    }
}
