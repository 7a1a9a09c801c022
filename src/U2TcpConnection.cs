/*
 * Wraps one TcpClient polled from the U2Server loop. Update makes the first connection, detects a
 * drop, retries every 3 seconds and otherwise reads waiting bytes. Connect and Read post the
 * connected callback, OnConnected and OnDataReceived to the main thread through
 * UnityThreadDispatcher. OnDisconnected and OnClose are raised directly on the thread that calls
 * Update or CloseConnection. The static events are shared by all instances, so each listener
 * receives the instance as its first argument.
 */
using UnityEngine;
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using CyvaVik;

public class U2TcpConnection
{
    public static event Action<U2TcpConnection> OnClose;
    public static event Action<U2TcpConnection> OnDisconnected;
    public static event Action<U2TcpConnection, bool> OnConnected;
    public static event Action<U2TcpConnection, byte[]> OnDataReceived;
    public bool IsConnected
    {
        get
        {
            if (mySocket == null || mySocket.Client == null)
            {
                return false;
            }
            return SocketExtensions.CheckConnection(mySocket.Client);
        }
    }

    /// <summary>
    /// Replaced on each Connect and set to null by CloseConnection. IsConnected reads it.
    /// </summary>
    TcpClient mySocket;
    NetworkStream theStream;
    /// <summary>
    /// Scratch space for one stream read. data gathers every read of one Read call.
    /// </summary>
    byte[] buffer = new byte[10240];
    const int MaxLenth = 10240;
    List<byte> data = new List<byte>(MaxLenth);

    DateTime dcTime = DateTime.Now;
    /// <summary>
    /// Negative means retry forever and zero stops retrying. A positive value counts down once per
    /// Update that finds the socket still down.
    /// </summary>
    int reconnectCount = -1;
    /// <summary>
    /// Seconds to wait after a drop or the last attempt before calling Connect again.
    /// </summary>
    double reconnectTime = 3;

    string host;
    int port;
    /// <summary>
    /// IsConnected as of the end of the previous Update, used to raise OnDisconnected once per
    /// drop.
    /// </summary>
    bool wasConnected;
    bool initialConnect;


    Action connectedCallback;
    /// <summary>
    /// Only stores the target, and the first Update connects. The callback stays set and runs on
    /// every later successful connect too.
    /// </summary>
    public void SetServer(string host, int port, Action connectedCallback)
    {
        this.host = host;
        this.port = port;
        this.connectedCallback = connectedCallback;
    }

    public U2TcpConnection(int reconnectCount = -1)
    {
        this.reconnectCount = reconnectCount;
    }

    public void Connect(string host, int port)
    {
        if (string.IsNullOrEmpty(host) || port <= 0)
        {
            SocialConfig.LogRed("Tcp Server host not set");
            return;
        }
        try
        {
            // The TcpClient constructor connects synchronously and blocks the polling thread.
            // Failures are logged here, and Update tries again later. A dropped socket is closed
            // before it is replaced.
            if (mySocket != null)
            {
                mySocket.Close();
            }
            mySocket = new TcpClient(host, port);
            theStream = mySocket.GetStream();
            UnityThreadDispatcher.RunOnMainThread(() =>
            {
                if (connectedCallback != null)
                {
                    connectedCallback();
                }
                if (OnConnected != null)
                {
                    OnConnected(this, IsConnected);
                }
            });
        }
        catch (Exception e)
        {
            SocialConfig.LogRed("Tcp Socket error:{0}", e);
        }
    }

    public void Write(byte[] bytes)
    {
        if (!IsConnected)
        {
            SocialConfig.LogRed("Tcp Write: socket not ready");
            return;
        }
        if (BytesUtil.ArrayIsNullOrEmpty(bytes))
        {
            SocialConfig.LogRed("Tcp Write: bytes is empty");
            return;
        }
        // Writes and flushes synchronously on the calling thread.
        theStream.Write(bytes, 0, bytes.Length);
        theStream.Flush();
    }

    public void Read()
    {
        if (!IsConnected)
        {
            SocialConfig.LogRed("Tcp Read: socket not ready");
            return;
        }
        data.Clear();
        // Drains every byte available now, possibly over several reads, into one list.
        while (theStream.DataAvailable && theStream.CanRead)
        {
            int recv = theStream.Read(buffer, 0, buffer.Length);
            for (int i = 0; i < recv; i++)
            {
                data.Add(buffer[i]);
            }
        }

        if (!BytesUtil.ListIsNullOrEmpty(data))
        {
            // Copied to an array because the next Read on the polling thread clears data, possibly
            // before the main thread handles it.
            var bytes = data.ToArray();
            UnityThreadDispatcher.RunOnMainThread(() =>
            {
                if (OnDataReceived != null)
                {
                    OnDataReceived(this, bytes);
                }
            });
        }
    }

    public void CloseConnection()
    {
        if (mySocket != null)
        {
            mySocket.Close();
            mySocket = null;
        }
        if (theStream != null)
        {
            theStream.Close();
            theStream = null;
        }
        // OnClose is raised even when nothing was open.
        if (OnClose != null)
        {
            OnClose(this);
        }
    }

    //invoked in thread
    public void Update()
    {
        // The first call always attempts a connect.
        if (!initialConnect)
        {
            initialConnect = true;
            Connect(host, port);
        }
        else if (!this.IsConnected)
        {
            // For example, on a drop the next Update sees wasConnected true, raises OnDisconnected
            // and starts dcTime. Later updates, with wasConnected now false, wait more than 3
            // seconds and then call Connect, resetting dcTime for the next try.
            if (this.wasConnected)
            {
                dcTime = DateTime.Now;
                SocialConfig.LogRed("U2Tcp Connection lost");
                if (OnDisconnected != null)
                {
                    OnDisconnected(this);
                }
            }
            else if (reconnectCount == 0)
            {
                SocialConfig.LogRed("Stop Reconnect. Connection lost");
            }
            else
            {
                if (reconnectCount > 0)
                {
                    reconnectCount--;
                }
                if (DateTime.Now.Subtract(dcTime).TotalSeconds > reconnectTime)
                {
                    SocialConfig.LogRed("Trying to reconnect after {0} sec", reconnectTime);
                    dcTime = DateTime.Now;
                    Connect(host, port);
                }
            }
        }
        else if (this.IsConnected)
        {
            Read();
        }
        // Recorded last so the next call can tell a fresh drop from a continuing outage.
        wasConnected = this.IsConnected;
    }
}
