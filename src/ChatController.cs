/*
 * Connects the player to chat channels through ChatClient and tracks which channels are still
 * connecting. ConnectIfNeeded sets the user data from the profile and starts a connection only for
 * channels that are neither connected nor pending. Each channel leaves the pending list when its
 * server callback fires. Messages are sent per channel through ChatClient.
 */
using UnityEngine;
using VallaNex;
using SimpleJson;
using System.Collections.Generic;

#pragma warning disable

public class ChatController : MonoBehaviour 
{
    static ChatController _instance;

    public static ChatController Instance
    {
        get
        {
            if (_instance == null)
            {
                // Falls back to a scene search when accessed before Awake has run.
                _instance = FindObjectOfType<ChatController>();
            }
            return _instance;
        }

        private set
        {
            _instance = value;
        }
    }

    List<string> channels = new List<string>();
    List<string> connectingRooms = new List<string>();

    void Awake()
    {
        Instance = this;
    }

    public void Init(string userID)
    {
        JsonObject userData = new JsonObject();
        userData["username"] = userID;
        userData["device"] = Backend.Instance.myDevice;
        ChatClient.Instance.userData = userData;
    }

    public bool IsConnectingToChannel(string channel)
    {
        return connectingRooms.Contains(channel);
    }

    public bool CanChatInChannel(string channel)
    {
        // A null or empty channel name counts as not chattable, without a server lookup.
        if (string.IsNullOrEmpty(channel))
        {
            return false;
        }
        Server s = VallaNex.Server.Find(channel);

        return s != null && s.connection.IsConnected;
    }

    public void ConnectAndSubscribe(params string[] newChannels)
    {
        // channels is replaced but connectingRooms is appended to, so channels from earlier calls
        // remain pending.
        channels.Clear();
        channels.AddRange(newChannels);
        connectingRooms.AddRange(newChannels);

        foreach (string channel in newChannels)
        {
            ChatClient.Instance.AddServer(channel, (server) => 
            {
                // Each iteration captures its own channel, so the callback removes the right name.
                connectingRooms.Remove(channel);
            });
        }
    }

    public void ConnectIfNeeded(params string[] newChannels)
    {
        foreach (string channel in newChannels)
        {
            if (!CanChatInChannel(channel) && !IsConnectingToChannel(channel))
            {
                Debug.Log("connecting to chat channel: " + channel);
                Init(Profile.GetProfile().GetUsername());
                ConnectAndSubscribe(channel);
            }
        }
    }

    public void SendChatMessage(string channel, object message)
    {
        ChatClient.Instance.SendChatMessage(new ChatMessage(channel, message));
    }
}
