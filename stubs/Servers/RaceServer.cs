// Stands in for the game's race socket server: the WebSocket peer of NetHandler's outside loop
// ("WS_Skidstorm_OutSide") that MultiplayerHelper connects to once a room or match starts, and the
// UDP peer whose address the backend hands out as udpServer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Servers
{
    /// <summary>
    /// Races on 127.0.0.1. A player connects to "&lt;Url&gt;/&lt;room&gt;/&lt;player&gt;/&lt;key&gt;/control"
    /// with the key the backend gave the room. Messages are binary: an int16 code (machine byte
    /// order) and a payload. The server sends code 1 with a byte 1 (admitted) or 0 (refused, then
    /// closes), code 8 with a player id (int64) for each player present and each who joins, code 9
    /// with the id of one who leaves, and code 5 with the start time (int64 ms since 1970, three
    /// seconds on) and the server's clock as it sends (int64 ms) once all the room's players are in. Code 10000, the heartbeat, is answered in
    /// kind; any other message is passed to the room's other players. The UDP peer answers the
    /// heartbeat datagram and passes any other datagram to the peers heard from lately.
    /// </summary>
    public static class RaceServer
    {
        const short Admitted = 1, StartTime = 5, Joined = 8, Left = 9, Heartbeat = 10000;

        /// <summary>
        /// How long after the last player arrives the race starts.
        /// </summary>
        public static int StartDelayMs = 3000;

        /// <summary>
        /// Seconds a UDP peer stays known after its last datagram.
        /// </summary>
        const int UdpPeerSeconds = 100;

        static readonly object gate = new object();
        static readonly Dictionary<string, (string key, HashSet<int> players)> admitted = new Dictionary<string, (string, HashSet<int>)>();
        static readonly Dictionary<string, Dictionary<int, Peer>> present = new Dictionary<string, Dictionary<int, Peer>>();
        static readonly HashSet<string> started = new HashSet<string>();
        static readonly Dictionary<IPEndPoint, DateTime> udpPeers = new Dictionary<IPEndPoint, DateTime>();
        static HttpListener listener;
        static UdpClient udp;

        /// <summary>
        /// The WebSocket base the backend hands out as "server"; empty while stopped.
        /// </summary>
        public static string Url { get; private set; } = string.Empty;

        /// <summary>
        /// "host:port" of the UDP peer, handed out as "udpServer"; empty while stopped.
        /// </summary>
        public static string UdpAddress { get; private set; } = string.Empty;

        /// <summary>
        /// One connected player; sends go one at a time.
        /// </summary>
        sealed class Peer
        {
            public WebSocket Socket;
            public SemaphoreSlim Sending = new SemaphoreSlim(1);

            public async Task Send(short code, byte[] payload)
            {
                byte[] message = BitConverter.GetBytes(code).Concat(payload).ToArray();
                await Sending.WaitAsync().ConfigureAwait(false);
                try
                {
                    await Socket.SendAsync(message, WebSocketMessageType.Binary, true, CancellationToken.None).ConfigureAwait(false);
                }
                catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    // The player is gone; its receive loop ends it.
                }
                finally
                {
                    Sending.Release();
                }
            }
        }

        /// <summary>
        /// Starts both peers on free ports and returns Url.
        /// </summary>
        public static string Start()
        {
            Stop();
            int port = Loopback.FreePort();
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            Url = "ws://127.0.0.1:" + port;
            UdpAddress = "127.0.0.1:" + ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            _ = Connections.AcceptAll(listener.GetContextAsync, Race);
            _ = Relay(udp);
            return Url;
        }

        public static void Stop()
        {
            listener?.Close();
            udp?.Dispose();
            listener = null;
            udp = null;
            Url = UdpAddress = string.Empty;
            lock (gate)
            {
                admitted.Clear();
                present.Clear();
                started.Clear();
                udpPeers.Clear();
            }
        }

        /// <summary>
        /// The backend's word that these players may race in the room with the key.
        /// </summary>
        internal static void Admit(string room, string key, IEnumerable<int> players)
        {
            lock (gate)
            {
                admitted[room] = (key, new HashSet<int>(players));
                started.Remove(room);
            }
        }

        static async Task Race(HttpListenerContext context)
        {
            string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            if (!context.Request.IsWebSocketRequest || path.Length != 4 || path[3] != "control" || !int.TryParse(path[1], out int player))
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }
            string room = path[0];
            var peer = new Peer { Socket = (await context.AcceptWebSocketAsync(null).ConfigureAwait(false)).WebSocket };
            List<(int id, Peer peer)> others;
            bool start;
            lock (gate)
            {
                if (!admitted.TryGetValue(room, out var entry) || entry.key != path[2] || !entry.players.Contains(player))
                {
                    others = null;
                    start = false;
                }
                else
                {
                    if (!present.TryGetValue(room, out var inRoom))
                    {
                        present[room] = inRoom = new Dictionary<int, Peer>();
                    }
                    inRoom[player] = peer;
                    others = inRoom.Where(p => p.Key != player).Select(p => (p.Key, p.Value)).ToList();
                    start = inRoom.Count == entry.players.Count && started.Add(room);
                }
            }
            if (others == null)
            {
                await peer.Send(Admitted, new byte[] { 0 }).ConfigureAwait(false);
                await peer.Socket.CloseAsync(WebSocketCloseStatus.PolicyViolation, "not admitted", CancellationToken.None).ConfigureAwait(false);
                return;
            }
            await peer.Send(Admitted, new byte[] { 1 }).ConfigureAwait(false);
            foreach (var other in others)
            {
                await peer.Send(Joined, BitConverter.GetBytes((long)other.id)).ConfigureAwait(false);
                await other.peer.Send(Joined, BitConverter.GetBytes((long)player)).ConfigureAwait(false);
            }
            if (start)
            {
                long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                byte[] at = BitConverter.GetBytes(now + StartDelayMs).Concat(BitConverter.GetBytes(now)).ToArray();
                foreach (Peer p in others.Select(o => o.peer).Append(peer))
                {
                    await p.Send(StartTime, at).ConfigureAwait(false);
                }
            }
            await Talk(room, player, peer).ConfigureAwait(false);
        }

        /// <summary>
        /// Answers heartbeats and passes other messages on until the player goes; then tells the
        /// others.
        /// </summary>
        static async Task Talk(string room, int player, Peer peer)
        {
            var buffer = new byte[64 * 1024];
            try
            {
                while (true)
                {
                    var message = new List<byte>();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await peer.Socket.ReceiveAsync(buffer, CancellationToken.None).ConfigureAwait(false);
                        message.AddRange(buffer.Take(result.Count));
                    }
                    while (!result.EndOfMessage && result.MessageType != WebSocketMessageType.Close);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }
                    if (message.Count < 2)
                    {
                        continue;
                    }
                    short code = BitConverter.ToInt16(message.ToArray(), 0);
                    byte[] payload = message.Skip(2).ToArray();
                    foreach (Peer to in code == Heartbeat ? new[] { peer } : Others(room, player))
                    {
                        await to.Send(code, payload).ConfigureAwait(false);
                    }
                }
                await peer.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                // The connection dropped.
            }
            lock (gate)
            {
                if (present.TryGetValue(room, out var inRoom) && inRoom.GetValueOrDefault(player) == peer)
                {
                    inRoom.Remove(player);
                }
            }
            foreach (Peer other in Others(room, player))
            {
                await other.Send(Left, BitConverter.GetBytes((long)player)).ConfigureAwait(false);
            }
        }

        static Peer[] Others(string room, int player)
        {
            lock (gate)
            {
                return present.TryGetValue(room, out var inRoom) ? inRoom.Where(p => p.Key != player).Select(p => p.Value).ToArray() : new Peer[0];
            }
        }

        static async Task Relay(UdpClient socket)
        {
            while (true)
            {
                UdpReceiveResult received;
                try
                {
                    received = await socket.ReceiveAsync().ConfigureAwait(false);
                }
                catch (SocketException)
                {
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                IPEndPoint[] to;
                lock (gate)
                {
                    udpPeers[received.RemoteEndPoint] = DateTime.UtcNow;
                    bool heartbeat = received.Buffer.Length == 2 && BitConverter.ToInt16(received.Buffer, 0) == Heartbeat;
                    to = heartbeat ? new[] { received.RemoteEndPoint }
                        : udpPeers.Where(p => !p.Key.Equals(received.RemoteEndPoint) && (DateTime.UtcNow - p.Value).TotalSeconds < UdpPeerSeconds).Select(p => p.Key).ToArray();
                }
                foreach (IPEndPoint peer in to)
                {
                    try
                    {
                        await socket.SendAsync(received.Buffer, peer).ConfigureAwait(false);
                    }
                    catch (SocketException)
                    {
                        // The peer is gone.
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }
                }
            }
        }
    }
}
