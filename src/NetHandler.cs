using UnityEngine;
using System.Collections.Generic;
using System;
using U2;

/// <summary>
/// Singleton that owns the SDK bridge and tracks four links: two WebSocket loops, one UDP loop and
/// HTTP. It receives the bridge callbacks and re-raises them as the static events below.
/// </summary>
public class NetHandler : IWsListener, IUdpListener, IStatListener
{
    private static volatile NetHandler _Instance;
    private NetSDKBridge _NetSdkBridge = null;

    private NetStateClass _gameSocketState = new NetStateClass();
    private NetStateClass _outSideSocketState = new NetStateClass();
    private NetStateClass _UdpState = new NetStateClass();
    private NetStateClass _httpState = new NetStateClass();

    public static event Action<string, float> OnConnected;
    public static event Action<string, float> OnReConnected;
    public static event Action<string> OnDisconnected;
    public static event Action<string, float> OnConnectionFailed;
    public static event Action<string, string> OnConnectionDropped;
    public static event Action<string, string> OnReceiveStats;

    /// <summary>
    /// Start time of the latest connect attempt for each task loop name. The open, error and
    /// reconnect callbacks subtract it to report elapsed seconds, so an attempt started at 12.0 s
    /// that opens at 12.8 s reports 0.8.
    /// </summary>
    private static Dictionary<string, float> connectionTimes = new Dictionary<string, float>();

    NetHandler() { }

    private Dictionary<string, HeartbeatTask> _HeartBeatDic = new Dictionary<string, HeartbeatTask>(); 
    /// <summary>
    /// Created on first access. The constructor is private, so this is the only way to get an
    /// instance.
    /// </summary>
    public static NetHandler Instance
    {
        get
        {
            if (_Instance == null)
            {
                _Instance = new NetHandler();
            }
            return _Instance;
        }
    }

    /// <summary>
    /// Runs only once, while _NetSdkBridge is null, and later calls do nothing. ConnectWs,
    /// connectUdp, hasQuited and the post methods use the bridge without calling this, so it must
    /// have run before them.
    /// </summary>
    public void onStart()
    {
        if (_NetSdkBridge == null)
        {
            _NetSdkBridge = new GameNetSDKBridge();
            _NetSdkBridge.SetStatCallBackListener(this);
            _NetSdkBridge.Start("com.vallanex.skidstorm", "skidstorm");
            _NetSdkBridge.SetPauseAliveTime(10);
            _HeartBeatDic.Clear();
        }
    }
    public void DebugLog(string taskLoopName)
    {
        // Logs how many received tasks are still queued on this loop.
        int count = NetDllWrapper.u2_getRecvTaskCount(taskLoopName);
        Debugger.Log(taskLoopName + "  积压数量 ：" + count);
    }
    /// <summary>
    /// Creates and runs the HTTP loop once. isStart stops a second loop from being created while
    /// one exists.
    /// </summary>
    public void StartHttp()
    {
        onStart();
        if (!_httpState.isStart)
        {
            _httpState.isStart = true;
            _NetSdkBridge.CreateTaskLoop(NetSDKBridge.ActiveHttpTaskLoop, "Http_Skidstorm");//启动http
            _NetSdkBridge.RunTaskLoop("Http_Skidstorm");
        }
    }
    /// <summary>
    /// Quits the loop before destroying it. Clearing isStart lets StartHttp create the loop again.
    /// </summary>
    public void disConnectHttp()
    {
        if (_httpState.isStart)
        {
            _httpState.isStart = false;
            _NetSdkBridge.QuitTaskLoop("Http_Skidstorm");
            _NetSdkBridge.DestroyTaskLoop("Http_Skidstorm");
        }
    }
    /// <summary>
    /// Creates the loop only for the two known WebSocket names, and only once each. Unlike
    /// StartHttp it does not run the loop; ConnectWs runs it after configuring it.
    /// </summary>
    void StartWs(string taskLoopName)
    {
        if (taskLoopName == "WS_Skidstorm_Game")
        {
            if (!_gameSocketState.isStart)
            {
                _gameSocketState.isStart = true;
                _NetSdkBridge.CreateTaskLoop(NetSDKBridge.BridgeWsTaskLoop, taskLoopName);
            }
        }
        else if (taskLoopName == "WS_Skidstorm_OutSide")
        {
            if (!_outSideSocketState.isStart)
            {
                _outSideSocketState.isStart = true;
                _NetSdkBridge.CreateTaskLoop(NetSDKBridge.BridgeWsTaskLoop, taskLoopName);
            }
        }
    }

    /// <summary>
    /// taskLoopName must be one of the two WebSocket loop names, because the state lookup below
    /// uses the result directly.
    /// </summary>
    public virtual void ConnectWs(string url, string taskLoopName)
    {
        StartWs(taskLoopName);

        NetStateClass netSate = null;
        if (taskLoopName == "WS_Skidstorm_Game") netSate = _gameSocketState;
        else if (taskLoopName == "WS_Skidstorm_OutSide") netSate = _outSideSocketState;

        // Configures and starts the loop only from the disconnected state. A call made while
        // connecting or open only logs.
        if (netSate.netState == NETState.NET_DisConnet)
        {
            changeNetState(taskLoopName, NETState.NET_Conneting);
            _NetSdkBridge.SetWsReconnectCount(1);
            _NetSdkBridge.SetWsThreshold(taskLoopName, 3, 1, 6);
            _NetSdkBridge.SetWsTimeout(taskLoopName, 10, 10);
            _NetSdkBridge.SetWsUrl(taskLoopName, url);
            _NetSdkBridge.SetWsCallBackListener(taskLoopName, this);
            _NetSdkBridge.SetStopThreadOnPause(taskLoopName, false);
            _NetSdkBridge.SetRunThreadOnResume(taskLoopName, false);
            _NetSdkBridge.SetWsHeartBeat(taskLoopName, 1);
            _NetSdkBridge.SetWsHeartBeatData(taskLoopName, "\x0010\x0027");
            _NetSdkBridge.RunTaskLoop(taskLoopName);
            // The callbacks measure from this stamp when they report connect or failure times.
            connectionTimes[taskLoopName] = Time.realtimeSinceStartup;
            Debugger.Log("connect socket url=" + url);
        }
        else
        {
            U2.Debugger.Log("socket is connenting-------please not to connent--------------");
        }
    }

    /// <summary>
    /// Clears isStart and quits the loop but leaves netState for the close callback to reset. The
    /// loop is not destroyed, so the next ConnectWs calls CreateTaskLoop again. Does nothing once
    /// the bridge is uninitialised.
    /// </summary>
    public virtual void DisconnectWs(string taskLoopName)
    {
        if (!hasQuited())
        {
            getSocketState(taskLoopName).isStart = false;
            _NetSdkBridge.QuitTaskLoop(taskLoopName);
        }
        else
        {
            Debugger.Log("socket is disconnen-------please not to disconnent--------------");
        }
    }

    /// <summary>
    /// Returns null for any name other than the two WebSocket loops.
    /// </summary>
    NetStateClass getSocketState(string taskLoopName)
    {
        if (taskLoopName == "WS_Skidstorm_Game") return _gameSocketState;
        if (taskLoopName == "WS_Skidstorm_OutSide") return _outSideSocketState;
        return null;
    }
    public void onUpdate()
    {

        // Pumps the bridge each call and does nothing before onStart has run.
        if (_NetSdkBridge != null)
        {
            _NetSdkBridge.Update();
        }
    }

    void UpdateHeartBeatTask()
    {
        foreach (HeartbeatTask item in _HeartBeatDic.Values)
        {
            item.sendTask();
        }
    }
    public void onAppQuit()
    {

        if (_NetSdkBridge != null)
        {
            _NetSdkBridge.OnApplicationQuit();
        }
    }

    public void onAppPause(bool isPause)
    {

        if (_NetSdkBridge != null)
        {
            _NetSdkBridge.OnApplicationPause(isPause);
        }
    }

    public void onAppFocus(bool hasFocus)
    {

        if (_NetSdkBridge != null)
        {
            _NetSdkBridge.OnApplicationFocus(hasFocus);
        }
    }

    public void clearRecvTasks(string taskLoopName)
    {
        _NetSdkBridge.ClearRecvTasks(taskLoopName);
    }

    /// <summary>
    /// True once the bridge reports its manager as uninitialised. onStart must have run first.
    /// </summary>
    public bool hasQuited()
    {
        return NetSDKBridge.EManagerState.MgrState_Uninited == _NetSdkBridge.GetState();
    }

    /*****************Http*******************************/
    public string postHttpTask(string taskLoopName, EHttpType httpReqType, string url, string content, HttpCallback callback)
    {
        return _NetSdkBridge.PostHttpTask(taskLoopName, httpReqType, url, content, callback);
    }
    /// <summary>
    /// Only this string overload starts the HTTP loop before posting. The other post methods do not
    /// start it.
    /// </summary>
    public string postImmediateHttpTask(string taskLoopName, EHttpType httpReqType, string url, string content, HttpCallback callback)
    {
        StartHttp();
        return _NetSdkBridge.PostImmediateHttpTask(taskLoopName, httpReqType, url, content, callback);
    }
    public string postHttpTask(string taskLoopName, EHttpType httpReqType, string url, byte[] content, int contentLen, HttpCallback callback)
    {
        return _NetSdkBridge.PostHttpTask(taskLoopName, httpReqType, url, content, contentLen, callback);
    }

    public string postImmediateHttpTask(string taskLoopName, EHttpType httpReqType, string url, byte[] content, int contentLen, HttpCallback callback)
    {
        return _NetSdkBridge.PostImmediateHttpTask(taskLoopName, httpReqType, url, content, contentLen, callback);
    }

    public void AddHttpHeader(string taskLoopName, EHttpType httpReqType, string header, string value)
    {
        _NetSdkBridge.AddHttpHeader(taskLoopName, httpReqType, header, value);
    }

    public void ClearHttpHeader(string taskLoopName, EHttpType httpReqType)
    {
        _NetSdkBridge.ClearHttpHeader(taskLoopName, httpReqType);
    }
    /*****************Http*******************************/

    /*****************WS*******************************/
    public void postWsTask(string taskLoopName, string content, bool isBinary)
    {
        // Sends only while the link is open. Otherwise the message is dropped without queueing.
        if (getSocketState(taskLoopName).netState == NETState.NET_Opend)
        {
            _NetSdkBridge.PostWsTask(taskLoopName, content, isBinary);
        }
    }
    public void postWsTask(string taskLoopName, byte[] content, int len, bool isBinary)
    {
        if (getSocketState(taskLoopName).netState == NETState.NET_Opend)
        {
            _NetSdkBridge.PostWsTask(taskLoopName, content, len, isBinary);
        }
    }
    /*****************WS*******************************/


    public void OnStartHeartBeatTask(string taskLoopName)
    {
        if (!_HeartBeatDic.ContainsKey(taskLoopName))
        {
            _HeartBeatDic[taskLoopName] = new HeartbeatTask();
            _HeartBeatDic[taskLoopName].init(taskLoopName);
        }
    }
    public void OnRemoveHeartBeatTask(string taskLoopName)
    {
        if (_HeartBeatDic.ContainsKey(taskLoopName))
        {
            _HeartBeatDic.Remove(taskLoopName);
        }
    }

    /// <summary>
    /// The only place WebSocket state changes. It keeps the heartbeat registry in step: open adds a
    /// task, disconnect removes it, and connecting leaves it as is. The UDP callbacks set _UdpState
    /// directly and never touch heartbeats.
    /// </summary>
    void changeNetState(string taskLoopName, NETState state)
    {
        getSocketState(taskLoopName).netState = state;
        if (state == NETState.NET_Opend)
            OnStartHeartBeatTask(taskLoopName);
        else if (state == NETState.NET_DisConnet)
            OnRemoveHeartBeatTask(taskLoopName);
    }

    public virtual void OnWsOpend(string taskLoopName)
    {
        changeNetState(taskLoopName, NETState.NET_Opend);
        Debugger.LogError("netlog : OnWsOpend---" + taskLoopName);

        if (OnConnected != null) {
            // Requires that ConnectWs stored a start time for this name. Otherwise the dictionary
            // lookup throws.
            OnConnected(taskLoopName, Time.realtimeSinceStartup - connectionTimes[taskLoopName]);
        }    
	}

	public virtual void OnWsClosedBySelf(string taskLoopName)
	{
        changeNetState(taskLoopName, NETState.NET_DisConnet);
        Debugger.LogError("netlog : OnWsClosedBySelf-------" + taskLoopName);

        if (OnDisconnected != null) {
            OnDisconnected(taskLoopName);
        }
	}

	public virtual void OnWsClosedByPause(string taskLoopName)
	{
        changeNetState(taskLoopName, NETState.NET_DisConnet);
        Debugger.LogError("netlog : OnWsClosedByPause------" + taskLoopName);

        if (OnConnectionDropped != null) {
            OnConnectionDropped(taskLoopName, "pause");
        }
    }

	public virtual void OnWsClosedByTimeout(string taskLoopName)
	{
        changeNetState(taskLoopName, NETState.NET_DisConnet);
        Debugger.LogError("netlog : OnWsClosedByTimeout--" + taskLoopName);

        if (OnConnectionDropped != null) {
            OnConnectionDropped(taskLoopName, "timeout");
        }
    }

    /// <summary>
    /// The reason argument is not forwarded. Subscribers only see "else".
    /// </summary>
    public virtual void OnWsClosedByElse(string taskLoopName , string reason)
	{
        changeNetState(taskLoopName, NETState.NET_DisConnet);
        Debugger.LogError("netlog : OnWsClosedByElse----" + taskLoopName);
        
        if (OnConnectionDropped != null) {
            OnConnectionDropped(taskLoopName, "else");
        }
    }

    public virtual void OnWsClosedByBackground(string taskLoopName)
    {
        changeNetState(taskLoopName, NETState.NET_DisConnet);
        Debugger.LogError("netlog : OnWsClosedByBackground----" + taskLoopName);

        if (OnConnectionDropped != null) {
            OnConnectionDropped(taskLoopName, "background");
        }
    }

    public virtual void OnWsOverstockRise(string taskLoopName)
	{

	}

	public virtual void OnWsOverstockDrop(string taskLoopName)
	{

	}

	public virtual void OnWsOverstockMax(string taskLoopName)
	{

	}

	public virtual void OnWsConnectError(string taskLoopName)
	{
        changeNetState(taskLoopName, NETState.NET_DisConnet);
        Debugger.LogError("netlog : hack---------------------OnWsConnectError---------------------" + taskLoopName);

        if (OnConnectionFailed != null) {
            OnConnectionFailed(taskLoopName, Time.realtimeSinceStartup - connectionTimes[taskLoopName]);
        }
    }
    /// <summary>
    /// Resets the state but raises no event.
    /// </summary>
    public virtual void OnWsConnectCancel(string taskLoopName)
    {
        changeNetState(taskLoopName, NETState.NET_DisConnet);
        Debugger.LogError("netlog : hack---------------------OnWsConnectCancel---------------------" + taskLoopName);
    }
    /// <summary>
    /// Marks the link disconnected before every retry, which also drops its heartbeat, and always
    /// allows the retry. A successful retry then arrives through OnWsReconnect.
    /// </summary>
    public virtual bool PreWsTryReconnect(string taskLoopName, string reason, int reconnectCount)
	{
        changeNetState(taskLoopName, NETState.NET_DisConnet);

        return true;
	}

	public virtual void OnWsRecieveData(string taskLoopName, ISocketRecvData data)
	{
		if(data != null)
		{
			data.Execute ();
		}
	}

	public virtual ISocketRecvData _SplitWsRecieveData(string taskLoopName, byte[] content, int contentLen)
	{
		ReceiveSocketData recvData = new ReceiveSocketData();
		recvData.SetOriginData(taskLoopName, content, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
		
		return recvData;
	}
    /*****************WS*******************************/


	/*****************Udp*******************************/
	public void postUdpTask(string taskLoopName, byte[] content, int len)
	{
        // One _UdpState is shared by every taskLoopName, so only one UDP link is tracked.
        if (_UdpState.netState != NETState.NET_Opend)
        {
            Debugger.Log("hack---------udp not connented-------please connent--------------");
        }
        else
        {
            _NetSdkBridge.PostUdpTask(taskLoopName, content, len);
        }
	}
    /// <summary>
    /// The loop is created under the fixed name "Skidstorm_Udp". connectUdp configures and runs
    /// whatever name it is given, so callers must pass this same name.
    /// </summary>
    public void StartUdp()
    {
        if (!_UdpState.isStart)
        {
            _UdpState.isStart = true;
            _NetSdkBridge.CreateTaskLoop(NetSDKBridge.UdpTaskLoop, "Skidstorm_Udp");
        }
    }
    public virtual void connectUdp(string url, int port, string taskLoopName)
    {
        StartUdp();
        // Sets the state directly instead of through changeNetState, because that helper only
        // resolves the WebSocket names.
        if (_UdpState.netState == NETState.NET_DisConnet)
        {
            _UdpState.netState = NETState.NET_Conneting;
            _NetSdkBridge.SetUdpReconnectCount(1);
            _NetSdkBridge.SetUdpTimeout(taskLoopName, 100);
            _NetSdkBridge.SetUdpUrl(taskLoopName, url, port);
            _NetSdkBridge.SetUdpCallBackListener(taskLoopName, this);
            _NetSdkBridge.SetStopThreadOnPause(taskLoopName, false);
            _NetSdkBridge.SetRunThreadOnResume(taskLoopName, false);
            _NetSdkBridge.SetUdpHeartBeat(taskLoopName, 0);
            _NetSdkBridge.SetUdpHeartBeatData(taskLoopName, "\x0010\x0027");
            _NetSdkBridge.RunTaskLoop(taskLoopName);
            connectionTimes[taskLoopName] = Time.realtimeSinceStartup;
        }
    }
    /// <summary>
    /// Like DisconnectWs: it clears isStart and quits the loop, and the close callback resets
    /// netState.
    /// </summary>
    public virtual void disconnectUdp(string taskLoopName)
    {
        if (!hasQuited())
        {
            _UdpState.isStart = false;
            _NetSdkBridge.QuitTaskLoop(taskLoopName);
        }
    }
    public virtual void OnUdpOpend(string taskLoopName)
    {
        _UdpState.netState = NETState.NET_Opend;
        Debugger.Log("OnUdpOpend---" + taskLoopName);

        if (OnConnected != null)
        {
            OnConnected(taskLoopName, Time.realtimeSinceStartup - connectionTimes[taskLoopName]);
        }
    }

    public virtual void OnUdpClosedBySelf(string taskLoopName)
    {
        _UdpState.netState = NETState.NET_DisConnet;
        Debugger.Log("OnUdpClosedBySelf---" + taskLoopName);

        if (OnDisconnected != null)
        {
            OnDisconnected(taskLoopName);
        }
    }

    public virtual void OnUdpClosedByPause(string taskLoopName)
    {
        _UdpState.netState = NETState.NET_DisConnet;
        Debugger.Log("OnUdpClosedByPause---" + taskLoopName);

        if (OnConnectionDropped != null)
        {
            OnConnectionDropped(taskLoopName, "pause");
        }
    }

    public virtual void OnUdpClosedByTimeout(string taskLoopName)
    {
        _UdpState.netState = NETState.NET_DisConnet;
        Debugger.Log("OnUdpClosedByTimeout---" + taskLoopName);

        if (OnConnectionDropped != null)
        {
            OnConnectionDropped(taskLoopName, "timeout");
        }
    }

    public virtual void OnUdpClosedByElse(string taskLoopName, string reason)
    {
        _UdpState.netState = NETState.NET_DisConnet;
        Debugger.Log("OnUdpClosedByElse---" + taskLoopName);

        if (OnConnectionDropped != null)
        {
            OnConnectionDropped(taskLoopName, "else");
        }
    }

    public virtual void OnUdpConnectError(string taskLoopName)
    {
        _UdpState.netState = NETState.NET_DisConnet;
        Debugger.Log("OnUdpConnectError---" + taskLoopName);

        if (OnConnectionFailed != null)
        {
            OnConnectionFailed(taskLoopName, Time.realtimeSinceStartup - connectionTimes[taskLoopName]);
        }
    }

    public virtual void OnUdpClosedByBackground(string taskLoopName)
    {
        _UdpState.netState = NETState.NET_DisConnet;

        if (OnConnectionDropped != null)
        {
            OnConnectionDropped(taskLoopName, "background");
        }
    }

    public virtual bool PreUdpTryReconnect(string taskLoopName, string reason, int reconnectCount)
    {
        _UdpState.netState = NETState.NET_DisConnet;

        return true;
    }

    public virtual void OnUdpRecieveData(string taskLoopName, ISocketRecvData data)
    {
        if (data != null)
        {
            data.Execute();
        }
    }
    public virtual ISocketRecvData _SplitUdpRecieveData(string taskLoopName, byte[] content, int contentLen)
    {
        ReceiveSocketData recvData = new ReceiveSocketData();
        recvData.SetOriginData(taskLoopName, content, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());

        return recvData;
    }
    /*****************Udp*******************************/

    public virtual void OnWsReconnect(string taskLoopName)
    {
        // Measures from the original attempt's start time, not from the drop. A connect at 5 s
        // that reconnects at 65 s reports 60.
        changeNetState(taskLoopName, NETState.NET_Opend);

        if (OnReConnected != null)
        {
            OnReConnected(taskLoopName, Time.realtimeSinceStartup - connectionTimes[taskLoopName]);
        }
    }

    /// <summary>
    /// Updates the state only. No reconnect event is raised for UDP.
    /// </summary>
    public virtual void OnUdpReconnect(string taskLoopName)
    {
        _UdpState.netState = NETState.NET_Opend;
    }

    public virtual void OnStatRecieveData(string table, string content)
    {
        Debugger.Log("********** table = " + table + ", content = " + content);

        if (OnReceiveStats != null)
        {
            OnReceiveStats(table, content);
        }
    }
}
