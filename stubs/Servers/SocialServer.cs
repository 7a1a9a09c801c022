// Stands in for the game's social TCP server, the peer of CyvaVik.SocialClient (through
// U2TcpConnection): players log in, report what they are doing, ask for their friend list and
// send friend requests, in framed commands with keys, receipts and a keep-alive.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Servers
{
    /// <summary>
    /// The social server on 127.0.0.1. A frame is six ints in machine byte order (head marker,
    /// payload length, command, game id, version, key), the payload and a tail marker; frames of
    /// another game or version are dropped. The commands, each payload of ints unless said:
    /// login 0x100001 (id, then the token in UTF-8), answered 1 for an id and a token, else 0, a
    /// new login taking the id over from an older link; activity state 0x100002 (state), taken
    /// without answer; friend list 0x100003 (list type), answered (type, count, ids); friend
    /// request 0x100004 (player, then the greeting's bytes), passed to that player as (sender,
    /// greeting) at once or at its next login, or, when that player had asked first, making the
    /// two friends, each online side getting its new friend list; receipts 0x100008 (keys). Only
    /// the login is taken before a login. Every frame sent has a new key and is sent again each
    /// keep-alive until its receipt comes. Every KeepAliveSeconds each client gets 0x100000 with
    /// the server time (int64 ms since 1970) and key 0, so its 10-second silence limit never runs
    /// out.
    /// </summary>
    public static class SocialServer
    {
        const int HeadFlag = 1129140300, TailFlag = 1280331075, GameId = 1, Version = 1;
        const int HeaderLength = 24, TailLength = 4;
        const int KeepAliveCommand = 0x100000, LoginCommand = 0x100001;
        const int FriendListCommand = 0x100003, AddFriendCommand = 0x100004, ReceiptCommand = 0x100008;
        const int KeepAliveSeconds = 5;

        static readonly object gate = new object();
        static readonly List<Client> clients = new List<Client>();
        static readonly Dictionary<int, HashSet<int>> friends = new Dictionary<int, HashSet<int>>();

        /// <summary>
        /// Friend requests not yet answered: (sender, receiver) with the greeting.
        /// </summary>
        static readonly Dictionary<(int, int), byte[]> requests = new Dictionary<(int, int), byte[]>();
        static TcpListener listener;
        static CancellationTokenSource running;
        static int nextKey;

        sealed class Client
        {
            public NetworkStream Stream;
            public int Player;
            public Dictionary<int, byte[]> Unconfirmed = new Dictionary<int, byte[]>();

            /// <summary>
            /// Writes whole frames one at a time; a failed write closes the stream.
            /// </summary>
            public void Write(byte[] frame)
            {
                lock (this)
                {
                    try
                    {
                        Stream.Write(frame);
                    }
                    catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                    {
                        Stream.Close();
                    }
                }
            }

            /// <summary>
            /// Sends a command under a new key, kept until its receipt comes.
            /// </summary>
            public void Send(int command, byte[] payload)
            {
                int key = Interlocked.Increment(ref nextKey);
                byte[] frame = Frame(command, payload, key);
                lock (this)
                {
                    Unconfirmed[key] = frame;
                }
                Write(frame);
            }
        }

        /// <summary>
        /// Starts the server on a free port, with no players known, and returns the port.
        /// </summary>
        public static int Start()
        {
            Stop();
            lock (gate)
            {
                friends.Clear();
                requests.Clear();
            }
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            running = new CancellationTokenSource();
            _ = Connections.AcceptAll(listener.AcceptTcpClientAsync, tcp => Talk(Join(tcp)));
            _ = KeepAlive(running.Token);
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public static void Stop()
        {
            running?.Cancel();
            listener?.Stop();
            listener = null;
            lock (gate)
            {
                clients.ForEach(c => c.Stream.Close());
                clients.Clear();
            }
        }

        static byte[] Frame(int command, byte[] payload, int key)
        {
            var ints = new[] { HeadFlag, payload.Length, command, GameId, Version, key };
            return ints.SelectMany(BitConverter.GetBytes).Concat(payload).Concat(BitConverter.GetBytes(TailFlag)).ToArray();
        }

        static byte[] Ints(params int[] values) => values.SelectMany(BitConverter.GetBytes).ToArray();

        static Client Join(TcpClient tcp)
        {
            var client = new Client { Stream = tcp.GetStream() };
            lock (gate)
            {
                clients.Add(client);
            }
            return client;
        }

        /// <summary>
        /// Reads frames, rebuilding those split across reads, until the client goes.
        /// </summary>
        static async Task Talk(Client client)
        {
            var pending = new List<byte>();
            var buffer = new byte[16 * 1024];
            try
            {
                int read;
                while ((read = await client.Stream.ReadAsync(buffer).ConfigureAwait(false)) > 0)
                {
                    pending.AddRange(buffer.Take(read));
                    while (pending.Count >= HeaderLength)
                    {
                        byte[] bytes = pending.ToArray();
                        int length = BitConverter.ToInt32(bytes, 4);
                        if (BitConverter.ToInt32(bytes, 0) != HeadFlag || length < 0)
                        {
                            throw new IOException("bad frame head");
                        }
                        if (bytes.Length < HeaderLength + length + TailLength)
                        {
                            break;
                        }
                        if (BitConverter.ToInt32(bytes, HeaderLength + length) != TailFlag)
                        {
                            throw new IOException("bad frame tail");
                        }
                        pending.RemoveRange(0, HeaderLength + length + TailLength);
                        if (BitConverter.ToInt32(bytes, 12) == GameId && BitConverter.ToInt32(bytes, 16) == Version)
                        {
                            lock (gate)
                            {
                                Take(client, BitConverter.ToInt32(bytes, 8), bytes.AsSpan(HeaderLength, length).ToArray());
                            }
                        }
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                // The client went away or broke the framing.
            }
            client.Stream.Close();
            lock (gate)
            {
                clients.Remove(client);
            }
        }

        /// <summary>
        /// Acts on one command; called under the gate.
        /// </summary>
        static void Take(Client client, int command, byte[] payload)
        {
            if (command == ReceiptCommand)
            {
                lock (client)
                {
                    for (int i = 0; i + 4 <= payload.Length; i += 4)
                    {
                        client.Unconfirmed.Remove(BitConverter.ToInt32(payload, i));
                    }
                }
                return;
            }
            if (command == LoginCommand && payload.Length >= 4)
            {
                int id = BitConverter.ToInt32(payload, 0);
                bool ok = id > 0 && payload.Length > 4;
                client.Player = ok ? id : 0;
                if (ok)
                {
                    clients.Where(c => c != client && c.Player == id).ToList().ForEach(c => c.Player = 0);
                }
                client.Send(LoginCommand, Ints(ok ? 1 : 0));
                foreach (var request in requests.Where(r => ok && r.Key.Item2 == id))
                {
                    client.Send(AddFriendCommand, Ints(request.Key.Item1).Concat(request.Value).ToArray());
                }
                return;
            }
            if (client.Player == 0 || payload.Length < 4)
            {
                return;
            }
            int me = client.Player;
            int value = BitConverter.ToInt32(payload, 0);
            if (command == FriendListCommand)
            {
                client.Send(FriendListCommand, FriendList(me, value));
            }
            else if (command == AddFriendCommand && value != me && !FriendsOf(me).Contains(value))
            {
                if (requests.Remove((value, me)))
                {
                    FriendsOf(me).Add(value);
                    FriendsOf(value).Add(me);
                    foreach (Client side in clients.Where(c => c.Player == me || c.Player == value))
                    {
                        side.Send(FriendListCommand, FriendList(side.Player, 0));
                    }
                }
                else
                {
                    byte[] words = payload.Skip(4).ToArray();
                    requests[(me, value)] = words;
                    foreach (Client other in clients.Where(c => c.Player == value))
                    {
                        other.Send(AddFriendCommand, Ints(me).Concat(words).ToArray());
                    }
                }
            }
        }

        static HashSet<int> FriendsOf(int player)
        {
            if (!friends.TryGetValue(player, out HashSet<int> set))
            {
                friends[player] = set = new HashSet<int>();
            }
            return set;
        }

        /// <summary>
        /// The list of the type (0, friends, is the only list kept): type, count, ids.
        /// </summary>
        static byte[] FriendList(int player, int type)
        {
            int[] ids = type == 0 ? FriendsOf(player).OrderBy(id => id).ToArray() : new int[0];
            return Ints(new[] { type, ids.Length }.Concat(ids).ToArray());
        }

        static async Task KeepAlive(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(KeepAliveSeconds), token).ConfigureAwait(false);
                }
                catch (TaskCanceledException)
                {
                    return;
                }
                Client[] all;
                lock (gate)
                {
                    all = clients.ToArray();
                }
                foreach (Client client in all)
                {
                    byte[][] again;
                    lock (client)
                    {
                        again = client.Unconfirmed.Values.ToArray();
                    }
                    client.Write(Frame(KeepAliveCommand, BitConverter.GetBytes(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()), 0));
                    foreach (byte[] frame in again)
                    {
                        client.Write(frame);
                    }
                }
            }
        }
    }
}
