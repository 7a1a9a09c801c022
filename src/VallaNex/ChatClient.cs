using System;
using SimpleJson;
using UnityEngine;

namespace VallaNex
{
    /// <summary>
    /// The chat link: one Server per channel on the chat server at host:port (set by the first
    /// scene). On connecting, a channel is joined with {"join": channel, "user":
    /// userData}; chat lines follow; leaving a room closes its channel's link.
    /// </summary>
    public class ChatClient : Singleton<ChatClient>
    {
        public string host;
        public int port;

        /// <summary>
        /// Who the player is to the chat, sent when each channel is joined.
        /// </summary>
        public JsonObject userData;

        /// <summary>
        /// For a channel already held the callback runs at once; otherwise it runs once the new
        /// link is up and joined, or has failed. A link that fails is dropped, so a later call
        /// tries again.
        /// </summary>
        public void AddServer(string channel, Action<Server> callback)
        {
            Server server = Server.Find(channel);
            if (server != null)
            {
                callback?.Invoke(server);
                return;
            }
            server = new Server(channel);
            Server.all.Add(server);
            server.connection.Open(host, port, ok =>
            {
                if (!ok)
                {
                    Server.all.Remove(server);
                    callback?.Invoke(server);
                    return;
                }
                var join = new JsonObject();
                join["join"] = channel;
                join["user"] = userData;
                server.connection.WriteLine(join.ToString());
                callback?.Invoke(server);
            });
        }

        /// <summary>
        /// The line is sent only on a joined, connected channel.
        /// </summary>
        public void SendChatMessage(ChatMessage message)
        {
            Server server = Server.Find(message.channel);
            if (server == null || !server.connection.IsConnected)
            {
                Debug.LogError("Chat channel not connected: " + message.channel);
                return;
            }
            server.connection.WriteLine(message.ToString());
        }

        /// <summary>
        /// A room's chat channel is named by the room's id.
        /// </summary>
        public void LeaveRoom(string roomId)
        {
            Server server = Server.Find(roomId);
            if (server != null)
            {
                server.connection.Close();
                Server.all.Remove(server);
            }
        }
    }
}
