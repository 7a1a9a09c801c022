using System;
using System.Collections.Generic;
using CyvaVik;

namespace U2Social
{
    /// <summary>
    /// The player's friends as the social server lists them, and friend requests sent through it.
    /// A list stays empty until the server has sent it; each list the server sends replaces the
    /// one kept. The list is asked for at each social login and again with every social
    /// heartbeat, so that a change shows and a pending invitation gets its chance to be sent.
    /// </summary>
    public class SocialFriend : Singleton<SocialFriend>
    {
        /// <summary>
        /// Sent: the list type. Answered: the list type, the count and that many player ids.
        /// </summary>
        public const int CMD_FRIEND_LIST = 0x100003;

        /// <summary>
        /// Sent: the player id asked, then the greeting's bytes.
        /// </summary>
        public const int CMD_ADD_FRIEND = 0x100004;

        readonly Dictionary<FriendType, List<BasePlayer>> lists = new Dictionary<FriendType, List<BasePlayer>>();

        public SocialFriend()
        {
            Listen();
            SocialClient.OnInit += Listen;
            SocialClient.OnSocialAct += RequestFriends;
        }

        /// <summary>
        /// Registers the list handler with the social client, again with each new client.
        /// </summary>
        void Listen()
        {
            SingletonMono<SocialClient>.Instance.AddListener(CMD_FRIEND_LIST, OnFriendList);
        }

        /// <summary>
        /// Asks for the friend list; the request waits for the link when it is down.
        /// </summary>
        public void RequestFriends()
        {
            SingletonMono<SocialClient>.Instance.Send(CMD_FRIEND_LIST, BitConverter.GetBytes((int)FriendType.Friends), true);
        }

        public List<BasePlayer> GetSocialFriends(FriendType type)
        {
            List<BasePlayer> players;
            return lists.TryGetValue(type, out players) ? players : new List<BasePlayer>();
        }

        public bool IsMyFriend(int playerId)
        {
            return GetSocialFriends(FriendType.Friends).Exists(p => p.playerId == playerId);
        }

        /// <summary>
        /// Sends a friend request with its greeting; it waits for the link when it is down.
        /// </summary>
        public void AddFriend(int playerId, byte[] words)
        {
            var payload = new List<byte>(BitConverter.GetBytes(playerId));
            payload.AddRange(words != null ? words : new byte[0]);
            SingletonMono<SocialClient>.Instance.Send(CMD_ADD_FRIEND, payload.ToArray(), true);
        }

        /// <summary>
        /// A new friend list also lets a pending invitation from a shared link send its request.
        /// </summary>
        void OnFriendList(byte[] data)
        {
            int idx = 0;
            var type = (FriendType)BytesUtil.Read<int>(data, ref idx);
            int count = BytesUtil.Read<int>(data, ref idx);
            var players = new List<BasePlayer>();
            for (int i = 0; i < count; i++)
            {
                players.Add(new BasePlayer { playerId = BytesUtil.Read<int>(data, ref idx) });
            }
            lists[type] = players;
            if (type == FriendType.Friends && CMPShareLoginReceive.Instance != null)
            {
                CMPShareLoginReceive.Instance.NotifyGetFriendList();
            }
        }
    }
}
