/*
 * Keeps a process-wide registry of servers, each owning one U2TcpConnection shared by a list of
 * task names, and drives every connection's Update from one polling loop. GetServer finds a server
 * by task name or creates one and configures its connection. RemoveTask detaches a name and closes
 * the socket when the last name goes. The loop is a ThreadedJob on multi-core devices, otherwise a
 * FakeThread action. Pausing closes every socket and stops the loop, and stopping also empties the
 * registry.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class U2Server
{
    public List<string> tasks = new List<string>();
    public U2TcpConnection connection = new U2TcpConnection();
    private string host;
    private int port;

    /// <summary>
    /// Changed under its own lock. The polling loop copies it under the same lock before updating.
    /// </summary>
    public static List<U2Server> allServers = new List<U2Server>();
    private static ThreadedJob socketThread;
    private static bool fakeThreadActive;


    /// <summary>
    /// Requires a task name, a host and a nonzero port. The DNS-resolved host is kept only for
    /// ToString, while the connection receives the host passed to GetServer.
    /// </summary>
    public U2Server(string taskname, string host, int port)
    {
        if (string.IsNullOrEmpty(taskname))
            throw new Exception("U2Server : taskname can not be null");
        if (string.IsNullOrEmpty(host))
            throw new Exception("U2Server : host can not be null");
        if (port == 0)
            throw new Exception("U2Server : port can not be 0");
        this.host = Backend.GetIPFromDns(host);
        this.port = port;
        this.tasks.Add(taskname);
        lock (allServers)
        {
            allServers.Add(this);
        }
        Debug.Log("Created server " + this.ToString());
    }

    public override string ToString()
    {
        return this.host + ":" + this.port + " = " + string.Join(", ", tasks.ToArray());
    }

    /// <summary>
    /// Returns the first server listing taskname, or null.
    /// </summary>
    public static U2Server Find(string taskname)
    {
        for (int i = 0; i < allServers.Count; i++)
        {
            if (allServers[i].tasks.Contains(taskname))
            {
                return allServers[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Runs on the socket thread over a copy of allServers, which the main thread changes under
    /// its lock.
    /// </summary>
    public static void UpdateConnections()
    {
        U2Server[] servers;
        lock (allServers)
        {
            servers = allServers.ToArray();
        }
        for (int i = 0; i < servers.Length; i++)
        {
            servers[i].connection.Update();
        }
    }

    private static bool isThreadingEnabled
    {
        get
        {
            return (SystemInfo.processorCount > 1);
        }
    }

    /// <summary>
    /// Guarded by socketThread or fakeThreadActive, so repeated calls, such as one on every resume,
    /// start at most one loop.
    /// </summary>
    public static void StartThread()
    {
        if (isThreadingEnabled)
        {
            if (socketThread == null)
            {
                socketThread = new ThreadedJob();
                socketThread.loopThread = true;
                // The loop repeats, waiting 50 between passes over the connections.
                socketThread.loopWaitMs = 50;
                socketThread.Start(UpdateConnections);
                Debug.Log("Started socket thread");
            }
        }
        else
        {
            if ((fakeThreadActive == false))
            {
                fakeThreadActive = true;
                FakeThread.Instance.actions.Add(UpdateConnections);
                Debug.Log("Started socket thread");
            }
        }
    }
    public static void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            PauseThread();
        }
        else
        {
            StartThread();
        }
    }

    /// <summary>
    /// CloseConnection raises OnClose for each server. After a restart, the next Update sees the
    /// drop and schedules a reconnect.
    /// </summary>
    public static void PauseThread()
    {
        for (int i = 0; i < allServers.Count; i++)
        {
            allServers[i].connection.CloseConnection();
        }
        if (isThreadingEnabled)
        {
            if (socketThread != null)
            {
                socketThread.Abort();
                socketThread = null;
            }
        }
        else
        {
            fakeThreadActive = false;
            FakeThread.Instance.actions.Remove(UpdateConnections);
        }
    }

    public static void StopThread()
    {
        // Clearing the registry afterwards makes later GetServer calls build fresh servers.
        PauseThread();
        lock (allServers)
        {
            allServers.Clear();
        }
        if (FakeThread.Instance != null)
        {
            Debug.Log("Stopped socket thread, fake threads: " + Utils.ListCounts(FakeThread.Instance.actions));
        }
    }

    public static void RemoveTask(string taskname)
    {
        U2Server server = Find(taskname);
        if (server != null)
        {
            Debug.Log("RemoveTask " + taskname);
            server.tasks.Remove(taskname);
            // Other tasks that share the server keep it and its socket open.
            if (server.tasks.Count == 0)
            {
                lock (allServers)
                {
                    allServers.Remove(server);
                }
                server.connection.CloseConnection();
            }
        }

    }

    /// <summary>
    /// An existing server gets the callback at once on the calling thread, whatever its socket
    /// state. A new one gets it on the main thread after every successful connect, and not at all
    /// while connecting fails.
    /// </summary>
    public static void GetServer(string taskName, string host, int port, Action<U2Server> callback)
    {
        Debug.Log("get server for taskName" + taskName);
        U2Server server = Find(taskName);
        if (server == null)
        {
            server = new U2Server(taskName, host, port);

            server.connection.SetServer(host, port, () =>
            {
                if (callback != null)
                {
                    callback(server);
                }
            });
        }
        else
        {
            if (callback != null)
            {
                callback(server);
            }
        }
    }
}
