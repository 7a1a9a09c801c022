/*
 * Drives U2TcpConnection against a loopback listener. Update runs on a ThreadedJob thread every 50
 * ms, and the connection's events come out of frames run on the test thread. One connection is
 * walked through connecting, receiving two writes, sending, losing its peer and reconnecting. The
 * test then checks that every handler ran on the test thread. The events are static, so the
 * handlers are removed in finally to keep them out of later tests.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

public class U2TcpConnectionTests : EngineTest
{
    /// <summary>
    /// Waits for one incoming client, failing the test rather than blocking if none arrives in
    /// time.
    /// </summary>
    static TcpClient Accept(TcpListener listener, int timeoutMs)
    {
        Task<TcpClient> accept = listener.AcceptTcpClientAsync();
        Assert.True(accept.Wait(timeoutMs));
        return accept.Result;
    }

    [Fact]
    public void PolledOnItsThreadItConnectsTradesBytesOnTheGameThreadAndReconnectsAfterADrop()
    {
        // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        var log = new List<string>();
        var threads = new HashSet<int>();
        var received = new List<byte>();
        var dropped = new ManualResetEventSlim(false);
        // Both handlers record their thread id, and the final assertion needs that set to hold
        // only the test thread.
        Action<U2TcpConnection, bool> connected = (c, ok) =>
        {
            threads.Add(Environment.CurrentManagedThreadId);
            log.Add("connected " + ok);
        };
        Action<U2TcpConnection, byte[]> data = (c, bytes) =>
        {
            threads.Add(Environment.CurrentManagedThreadId);
            received.AddRange(bytes);
        };
        Action<U2TcpConnection> disconnected = c => dropped.Set();
        U2TcpConnection.OnConnected += connected;
        U2TcpConnection.OnDataReceived += data;
        U2TcpConnection.OnDisconnected += disconnected;
        var conn = new U2TcpConnection();
        // Polled as U2Server polls it: on a thread, every 50 ms.
        var job = new ThreadedJob { loopThread = true, loopWaitMs = 50 };
        try
        {
            // The SetServer callback must run before OnConnected, as the expected log order shows.
            conn.SetServer("127.0.0.1", port, () => log.Add("callback"));
            job.Start(conn.Update);
            TcpClient peer = Accept(listener, 5000);
            FramesUntil(() => log.Count == 2);
            Assert.Equal(new[] { "callback", "connected True" }, log);

            // Two reads before the next frame: each is delivered once, in order.
            NetworkStream stream = peer.GetStream();
            stream.Write(Encoding.ASCII.GetBytes("first"));
            // The sleeps let the polling thread read each write on its own. No frame runs during
            // them, so nothing may be delivered yet.
            Thread.Sleep(250);
            stream.Write(Encoding.ASCII.GetBytes("second!"));
            Thread.Sleep(250);
            Assert.Empty(received);
            FramesUntil(() => received.Count >= 12);
            Assert.Equal("firstsecond!", Encoding.ASCII.GetString(received.ToArray()));

            conn.Write(Encoding.ASCII.GetBytes("hello"));
            var echo = new byte[5];
            stream.ReadTimeout = 5000;
            // A read may return fewer bytes than asked, so it loops until all five arrive. The 5 s
            // ReadTimeout ends the loop with an exception if they don't.
            for (int got = 0; got < echo.Length;)
            {
                got += stream.Read(echo, got, echo.Length - got);
            }
            Assert.Equal("hello", Encoding.ASCII.GetString(echo));

            // The peer drops the link: OnDisconnected, then a new connection about 3 s later.
            peer.Close();
            Assert.True(dropped.Wait(5000));
            // The accept is given 10 s because the reconnect comes about 3 s after the drop.
            TcpClient again = Accept(listener, 10000);
            FramesUntil(() => log.Count == 4);
            Assert.Equal("connected True", log[3]);
            again.GetStream().Write(Encoding.ASCII.GetBytes("back"));
            FramesUntil(() => received.Count >= 16);
            Assert.Equal("firstsecond!back", Encoding.ASCII.GetString(received.ToArray()));
            // Every event ran on the thread that runs the frames.
            Assert.Equal(new[] { Environment.CurrentManagedThreadId }, threads);
            again.Close();
        }
        finally
        {
            // Polling stops before the connection is closed, so Update is no longer called during
            // the close.
            job.Abort();
            conn.CloseConnection();
            U2TcpConnection.OnConnected -= connected;
            U2TcpConnection.OnDataReceived -= data;
            U2TcpConnection.OnDisconnected -= disconnected;
            listener.Stop();
        }
    }
}
