using System;
using System.Collections.Generic;
using System.Text;
using CyvaVik;

namespace U2Social
{
    /// <summary>
    /// The local player on the social server. Each time the social link comes up it logs in with
    /// the player's id and backend token; once logged in it reports its activity state (what the
    /// player is doing, shown to friends) when the state changes and with every social heartbeat,
    /// and asks for the friend list.
    /// </summary>
    public class SocialPlayer : Singleton<SocialPlayer>
    {
        /// <summary>
        /// Sent: the player id, then the backend token in UTF-8. Answered: 1 when logged in.
        /// </summary>
        public const int CMD_LOGIN = 0x100001;

        /// <summary>
        /// Sent: the activity state.
        /// </summary>
        public const int CMD_ACT_STATE = 0x100002;

        int actState;
        bool loggedIn;

        public SocialPlayer()
        {
            SocialClient.OnSocialTcpConn += Login;
            SocialClient.OnSocialAct += SendActState;
            Listen();
            SocialClient.OnInit += Listen;
        }

        /// <summary>
        /// Registers the answer handler with the social client, again with each new client.
        /// </summary>
        void Listen()
        {
            SingletonMono<SocialClient>.Instance.AddListener(CMD_LOGIN, OnLogin);
        }

        /// <summary>
        /// Setting it reports the new state at once when logged in.
        /// </summary>
        public int ActState
        {
            get
            {
                return actState;
            }
            set
            {
                actState = value;
                SendActState();
            }
        }

        /// <summary>
        /// True when the player can be taken into a room: not in or joining one and not racing.
        /// </summary>
        public bool IsIdle
        {
            get
            {
                return !MultiplayerHelper.IsInRoom && !MultiplayerHelper.IsJoiningRoom && !Utils.IsGameScene(null);
            }
        }

        /// <summary>
        /// A new link starts logged out until the server answers this login.
        /// </summary>
        void Login()
        {
            loggedIn = false;
            var payload = new List<byte>(BitConverter.GetBytes(MyPlayer.Me.ID));
            payload.AddRange(Encoding.UTF8.GetBytes(Backend.Instance.Token != null ? Backend.Instance.Token : string.Empty));
            SingletonMono<SocialClient>.Instance.Send(CMD_LOGIN, payload.ToArray());
        }

        void OnLogin(byte[] data)
        {
            int idx = 0;
            loggedIn = BytesUtil.Read<int>(data, ref idx) == 1;
            SocialConfig.Log("social login {0}", loggedIn);
            if (loggedIn)
            {
                SendActState();
                Singleton<SocialFriend>.Instance.RequestFriends();
            }
        }

        void SendActState()
        {
            if (loggedIn)
            {
                SingletonMono<SocialClient>.Instance.Send(CMD_ACT_STATE, BitConverter.GetBytes(actState));
            }
        }
    }
}
