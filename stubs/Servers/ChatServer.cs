// Stands in for the game's chat server, the peer of VallaNex.ChatClient: one TCP link per chat
// channel, carrying one JSON object per line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Servers
{
    /// <summary>
    /// The chat server on 127.0.0.1. A link's first line joins it to a channel: {"join": channel,
    /// "user": who}. Each later line, {"channel": channel, "message": any}, goes to every other
    /// link in that channel with "user" set to the sender's; a line for another channel, or not
    /// JSON, is dropped.
    /// </summary>
    public static class ChatServer
    {
        static readonly object gate = new object();
        static readonly List<Member> members = new List<Member>();
        static TcpListener listener;

        sealed class Member
        {
            public StreamWriter Writer;
            public string Channel;
            public JsonNode User;
        }

        /// <summary>
        /// Starts the server on a free port and returns the port.
        /// </summary>
        public static int Start()
        {
            Stop();
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _ = Connections.AcceptAll(listener.AcceptTcpClientAsync, Talk);
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public static void Stop()
        {
            listener?.Stop();
            listener = null;
            lock (gate)
            {
                members.ForEach(m => m.Writer.Dispose());
                members.Clear();
            }
        }

        /// <summary>
        /// Reads the link's lines until it closes.
        /// </summary>
        static async Task Talk(TcpClient tcp)
        {
            NetworkStream stream = tcp.GetStream();
            var member = new Member { Writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" } };
            var reader = new StreamReader(stream);
            try
            {
                string line;
                while ((line = await reader.ReadLineAsync().ConfigureAwait(false)) != null)
                {
                    if (!(Parse(line) is JsonObject json))
                    {
                        continue;
                    }
                    lock (gate)
                    {
                        if (member.Channel == null && json["join"] is JsonValue channel)
                        {
                            member.Channel = channel.ToString();
                            member.User = json["user"]?.DeepClone();
                            members.Add(member);
                        }
                        else if (member.Channel != null && json["channel"]?.ToString() == member.Channel)
                        {
                            json["user"] = member.User?.DeepClone();
                            foreach (Member other in members.Where(m => m != member && m.Channel == member.Channel))
                            {
                                Write(other, json.ToJsonString());
                            }
                        }
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                // The link went away.
            }
            lock (gate)
            {
                members.Remove(member);
            }
            tcp.Close();
        }

        /// <summary>
        /// A line to a member; one that has gone is left to its own reader to drop.
        /// </summary>
        static void Write(Member member, string line)
        {
            try
            {
                member.Writer.WriteLine(line);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
        }

        static JsonNode Parse(string line)
        {
            try
            {
                return JsonNode.Parse(line);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
