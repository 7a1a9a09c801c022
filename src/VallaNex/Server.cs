using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

namespace VallaNex
{
    /// <summary>
    /// One chat channel's link to the chat server: a TCP connection carrying one JSON object per
    /// line. ChatClient makes it and forgets it when the channel is left.
    /// </summary>
    public class Server
    {
        internal static readonly List<Server> all = new List<Server>();

        public readonly string channel;
        public readonly Connection connection = new Connection();

        internal Server(string channel)
        {
            this.channel = channel;
        }

        /// <summary>
        /// The channel's server; null when ChatClient holds none for it.
        /// </summary>
        public static Server Find(string channel)
        {
            return all.Find(s => s.channel == channel);
        }

        /// <summary>
        /// The TCP connection; it is up from the game thread's step that ends a successful Open
        /// (where the channel is joined) until Close.
        /// </summary>
        public class Connection
        {
            TcpClient client;

            public bool IsConnected
            {
                get
                {
                    return client != null && client.Connected;
                }
            }

            /// <summary>
            /// Connects in the background; done runs on the game's thread with the outcome.
            /// </summary>
            internal void Open(string host, int port, Action<bool> done)
            {
                var opening = new TcpClient();
                opening.ConnectAsync(host, port).ContinueWith(task =>
                {
                    if (task.Exception != null)
                    {
                        Debug.LogError("Chat connect failed: " + task.Exception.InnerException.Message);
                    }
                    UnityThreadDispatcher.RunOnMainThread(() =>
                    {
                        client = opening.Connected ? opening : null;
                        done(opening.Connected);
                    });
                });
            }

            internal void WriteLine(string line)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(line + "\n");
                client.GetStream().Write(bytes, 0, bytes.Length);
            }

            internal void Close()
            {
                if (client != null)
                {
                    client.Close();
                    client = null;
                }
            }
        }
    }
}
