// Stands in for the game's social TCP server, the peer of CyvaVik.SocialClient (through
// U2TcpConnection): framed commands with keys, receipts and a keep-alive.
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
    /// payload length, command, game id, version, key), the payload and a tail marker. Frames of
    /// another game or version are dropped. Command 0x100008 carries the keys (ints) of frames the
    /// client got; any other command is passed to every other client under a new key, and sent
    /// again every keep-alive until its receipt comes. Every KeepAliveSeconds each client gets
    /// command 0x100001 with the server time (int64 ms since 1970) and key 0, so its 10-second
    /// silence limit never runs out.
    /// </summary>
    public static class SocialServer
    {
        const int HeadFlag = 1129140300, TailFlag = 1280331075, GameId = 1, Version = 1;
        const int HeaderLength = 24, TailLength = 4;
        const int ReceiptCommand = 0x100008, KeepAliveCommand = 0x100001;
        const int KeepAliveSeconds = 5;

        static readonly object gate = new object();
        static readonly List<Client> clients = new List<Client>();
        static TcpListener listener;
        static CancellationTokenSource running;
        static int nextKey;

        sealed class Client
        {
            public NetworkStream Stream;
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
        }

        /// <summary>
        /// Starts the server on a free port and returns the port.
        /// </summary>
        public static int Start()
        {
            Stop();
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            running = new CancellationTokenSource();
            _ = Serve(listener);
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

        static async Task Serve(TcpListener server)
        {
            while (true)
            {
                TcpClient tcp;
                try
                {
                    tcp = await server.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }
                var client = new Client { Stream = tcp.GetStream() };
                lock (gate)
                {
                    clients.Add(client);
                }
                _ = Task.Run(() => Talk(client));
            }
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
                            Take(client, BitConverter.ToInt32(bytes, 8), bytes.AsSpan(HeaderLength, length).ToArray());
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
            Client[] others;
            lock (gate)
            {
                others = clients.Where(c => c != client).ToArray();
            }
            foreach (Client other in others)
            {
                int key = Interlocked.Increment(ref nextKey);
                byte[] frame = Frame(command, payload, key);
                lock (other)
                {
                    other.Unconfirmed[key] = frame;
                }
                other.Write(frame);
            }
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
