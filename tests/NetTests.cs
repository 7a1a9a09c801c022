/*
 * Runs NetHandler's WebSocket loop against an HttpListener on the loopback in the same process,
 * calling onUpdate on the test thread as game frames would. The constructor hooks the static
 * connect, disconnect, drop and data events into two lists and starts the handler. Dispose unhooks
 * the same delegates so later tests do not feed these lists. Pump is the only place NetHandler
 * advances, so every wait goes through it, including waits on the peer's own tasks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// NetHandler's loops against peers on 127.0.0.1, pumped as the game pumps them.
/// </summary>
public class NetHandlerTests : IDisposable
{
    /// <summary>
    /// The name of the loop under test. Every logged event and received message is tagged with it.
    /// </summary>
    const string GameLoop = "WS_Skidstorm_Game";
    readonly List<string> events = new List<string>();
    readonly List<(string loop, byte[] bytes)> received = new List<(string, byte[])>();
    /// <summary>
    /// The handlers are kept in fields so Dispose removes exactly the delegates that were added.
    /// </summary>
    readonly Action<string, float> onConnected;
    readonly Action<string> onDisconnected;
    readonly Action<string, string> onDropped;
    readonly Action<string, byte[], long> onData;

    public NetHandlerTests()
    {
        onConnected = (loop, t) => events.Add("connected " + loop);
        onDisconnected = loop => events.Add("closed " + loop);
        // A drop is logged the same way as a clean close, so the tests wait for one closed entry
        // either way.
        onDropped = (loop, reason) => events.Add("closed " + loop);
        onData = (loop, bytes, ts) => received.Add((loop, bytes));
        NetHandler.OnConnected += onConnected;
        NetHandler.OnDisconnected += onDisconnected;
        NetHandler.OnConnectionDropped += onDropped;
        ReceiveSocketData.OnReceivedData += onData;
        NetHandler.Instance.onStart();
    }

    public void Dispose()
    {
        NetHandler.OnConnected -= onConnected;
        NetHandler.OnDisconnected -= onDisconnected;
        NetHandler.OnConnectionDropped -= onDropped;
        ReceiveSocketData.OnReceivedData -= onData;
    }

    static int FreePort()
    {
        // Binding port 0 lets the OS choose a free port, which is read and then released for the
        // HttpListener to use.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>
    /// Pumps NetHandler as the game's frames do until the condition holds, for at most 10 seconds.
    /// </summary>
    static void Pump(Func<bool> until)
    {
        var clock = Stopwatch.StartNew();
        while (!until())
        {
            // Fails the test after 10 seconds instead of letting it hang.
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "timed out");
            NetHandler.Instance.onUpdate();
            // Sleeping 10 ms between pumps gives the socket I/O time to progress.
            Thread.Sleep(10);
        }
    }

    static T Await<T>(Task<T> task)
    {
        // Waits by pumping, so NetHandler keeps running while the peer's task completes.
        // task.Result then rethrows any fault.
        Pump(() => task.IsCompleted);
        return task.Result;
    }

    /// <summary>
    /// The next message the peer gets that is not the 2-byte heartbeat.
    /// </summary>
    static byte[] NextMessage(WebSocket ws)
    {
        while (true)
        {
            var buffer = new byte[256];
            WebSocketReceiveResult r = Await(ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None));
            byte[] message = buffer.AsSpan(0, r.Count).ToArray();
            // Skips any message made of exactly these two heartbeat bytes.
            if (!(message.Length == 2 && message[0] == 0x10 && message[1] == 0x27))
            {
                return message;
            }
        }
    }

    [Fact]
    public void WebSocketLoopSendsReceivesAndConnectsAgainAfterThePeerCloses()
    {
        int port = FreePort();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        string url = $"ws://127.0.0.1:{port}/";

        NetHandler.Instance.ConnectWs(url, GameLoop);
        // Accepting the HTTP request as a WebSocket gives the test the server side, which it uses
        // as the peer.
        WebSocket ws = Await(Await(listener.GetContextAsync()).AcceptWebSocketAsync(null)).WebSocket;
        Pump(() => events.Contains("connected " + GameLoop));

        NetHandler.Instance.postWsTask(GameLoop, new byte[] { 1, 2, 3 }, 3, true);
        Assert.Equal(new byte[] { 1, 2, 3 }, NextMessage(ws));

        ws.SendAsync(new ArraySegment<byte>(new byte[] { 5, 0, 9 }), WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
        Pump(() => received.Count > 0);
        Assert.Equal(GameLoop, received[0].loop);
        Assert.Equal(new byte[] { 5, 0, 9 }, received[0].bytes);

        // ContinueWith turns the close into a Task<int> so Await can pump it, regardless of
        // whether the close faulted.
        Await(ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None).ContinueWith(t => 0));
        Pump(() => events.Contains("closed " + GameLoop));

        // Dropped, the loop being closed: the peer of the next link gets only what is posted then.
        NetHandler.Instance.postWsTask(GameLoop, new byte[] { 7 }, 1, true);

        // Reconnects under the same loop name. Two connected entries show a new link, and the new
        // peer must receive only the 8, not the 7 posted while the loop was closed.
        NetHandler.Instance.ConnectWs(url, GameLoop);
        WebSocket again = Await(Await(listener.GetContextAsync()).AcceptWebSocketAsync(null)).WebSocket;
        Pump(() => events.FindAll(e => e == "connected " + GameLoop).Count == 2);
        NetHandler.Instance.postWsTask(GameLoop, new byte[] { 8 }, 1, true);
        Assert.Equal(new byte[] { 8 }, NextMessage(again));

        // A local disconnect also logs a closed entry, which brings the count to 2.
        NetHandler.Instance.DisconnectWs(GameLoop);
        Pump(() => events.FindAll(e => e == "closed " + GameLoop).Count == 2);
    }
}
