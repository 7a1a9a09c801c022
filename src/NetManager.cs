using System;
using System.Collections.Generic;

public class NetData
{
    public bool _isSuccess;
    public byte[] _byte;
    public short codeId;
    public long _errorCode = 200;
}
/// <summary>
/// Singleton table that maps each message code to a single handler.
/// </summary>
public class NetManager
{
    private static volatile NetManager _Instance;
    private Dictionary<short, EventHandler> m_mapCallbacks = new Dictionary<short, EventHandler>();

    public delegate void EventHandler(NetData data);

    NetManager() { }

    public static NetManager Instance
    {
        get
        {
            if (_Instance == null)
            {
                _Instance = new NetManager();
            }
            return _Instance;
        }
    }

    /// <summary>
    /// The first registration for a code wins. Later ones for the same code are ignored until
    /// RemoveRegisterNet removes the first.
    /// </summary>
    public void RegisterNetCallBack(short codeId, EventHandler handler)
    {
        if (!m_mapCallbacks.ContainsKey(codeId))
        {
            m_mapCallbacks.Add(codeId, handler);
        }

    }
    public void RemoveRegisterNet(short codeId)
    {
        if (m_mapCallbacks != null)
        {
            if (m_mapCallbacks.ContainsKey(codeId))
            {
                m_mapCallbacks.Remove(codeId);
            }
        }

    }

    /// <summary>
    /// Calls the handler registered for netData.codeId, if there is one.
    /// </summary>
    bool InvokeNetMsg(NetData netData)
    {
        EventHandler eventHandler;
        if ((m_mapCallbacks != null) && m_mapCallbacks.TryGetValue(netData.codeId, out eventHandler))
        {

            eventHandler(netData);
        }
        return false;
    }
}
