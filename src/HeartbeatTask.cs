using UnityEngine;

/// <summary>
/// Sends the socket heartbeat (code 10000) on a WebSocket loop at most once a second.
/// </summary>
public class HeartbeatTask
{
    static readonly byte[] heartbeat = { 0x10, 0x27 };

    string taskLoopName;
    float lastSent;

    public void init(string taskLoopName)
    {
        this.taskLoopName = taskLoopName;
        lastSent = Time.realtimeSinceStartup;
    }

    public void sendTask()
    {
        if (Time.realtimeSinceStartup - lastSent >= 1f)
        {
            lastSent = Time.realtimeSinceStartup;
            NetHandler.Instance.postWsTask(taskLoopName, heartbeat, heartbeat.Length, true);
        }
    }
}
