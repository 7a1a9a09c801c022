/*
 * Receives share-link invitations on Android and acts on them. Init, run from the first instance's
 * Awake, asks a Java helper for the invite parameters the app was opened with and parses them in
 * OnLoginReceive. When the social player is idle, JudgeJoinRoomFromShare joins the shared room if
 * one was given and then lets AddFriend send a friend request to the sharer. That request also
 * waits for the friend list: NotifyGetFriendList marks it loaded and retries, because the sharer's
 * ID is kept until a request is sent or the sharer turns out to be a friend already.
 * OnSendShareMessage builds the outgoing link from the local player's ID, room, region and
 * language and passes it to the system share sheet.
 */
using System;
using System.Collections.Generic;
using U2Social;
using UnityEngine;

public class CMPShareLoginReceive : MonoBehaviour
{
    public static CMPShareLoginReceive Instance;
    private AndroidJavaObject _AndroidObject;

    private static string gameObjectName = "CMPShareLoginReceive";

    /// <summary>
    /// True from the moment invite parameters arrive until JudgeJoinRoomFromShare has handled them
    /// once.
    /// </summary>
    public bool loginFormShare;

    private int _playerId;
    private string _roomId = string.Empty;
    private string _region = string.Empty;
    private string _password = string.Empty;
    /// <summary>
    /// Set only by NotifyGetFriendList; until then AddFriend does nothing, since it cannot yet tell
    /// whether the sharer is already a friend.
    /// </summary>
    private bool _hadGetFriendList;
    private bool _goJoinRoom;
    /// <summary>
    /// Room requested by JoinRoom, kept so that HadJoinRoom reports only the join this class asked
    /// for.
    /// </summary>
    private string _goJoinRoomId = string.Empty;

    /// <summary>
    /// Initializes a new game object for the utility.
    /// </summary>
    public static void Initialize()
    {
        if (Instance == null)
        {
            Debug.Log("Initialize CMPShareLoginReceive");
            GameObject gameObject = GameObject.Find(gameObjectName);
            if (gameObject == null)
            {
                gameObject = new GameObject(gameObjectName);
            }

            if (gameObject != null)
            {
                gameObject.AddComponent<CMPShareLoginReceive>();
            }
        }
    }


    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            Init();
            DontDestroyOnLoad(gameObject);
        }
    }

    public void Init()
    {
        Debug.Log("CMPShareLoginReceive.Init()");
        _AndroidObject = new AndroidJavaObject("com.renmeza.skidstorm.AndroidUtils");
        string msg = GetKeyInviteParams();
        Debug.Log("[CMPShareLoginReceive] Init    getInviteParams: " + msg);
        // Handles invite parameters present at start-up; an empty or null string does nothing.
        OnLoginReceive(msg);
    }

    public string GetKeyInviteParams()
    {
        return _AndroidObject.CallStatic<string>("getKeyInviteParams");
    }

    public void OnSendShareMessage(string roomId = "", string region = "")
    {
        string language = SettingsManager.GetString("language");
        string shareUrl = string.Format("http://share.example:9080/share/skidstorm?playerId={0}&roomId={1}&region={2}&language={3}", MyPlayer.Me.ID, roomId, region, language);
        Debug.Log("[CMPShareLoginReceive] OnSendShareMessage : " + shareUrl);
        // The report ID depends only on whether a room ID was given.
        int infocId = roomId != string.Empty ? 10 : 9;
        Singleton<InfocManager>.Instance.InfocUpLoad(InfocType.Report, infocId, 2);

        CMPShareUtils.Instance.ShareToSystem(1, shareUrl, string.Empty);
    }

    public void OnLoginReceive(string msg)
    {
        if (string.IsNullOrEmpty(msg))
        {
            return;
        }

        Debug.Log("[CMPShareLoginReceive] OnLoginReceive : " + msg + "   ");
        loginFormShare = true;
        // Expects key=value pairs joined by &; for example, "playerId=42&roomId=7&region=eu" sets
        // _playerId to 42, _roomId to "7" and _region to "eu". Unknown keys and password are
        // skipped, so _password stays empty.
        var pairs = msg.Split('&');
        for (int i = 0; i < pairs.Length; i++)
        {
            Debug.Log("[CMPShareLoginReceive] OnLoginReceive i: " + pairs[i]);
            var pair = pairs[i].Split('=');
            if (pair[0] == "playerId")
            {
                // int.Parse throws on a non-numeric ID, and a pair without '=' throws when pair[1]
                // is read.
                _playerId = int.Parse(pair[1]);
            }
            else if (pair[0] == "roomId")
            {
                _roomId = pair[1];
            }
            else if (pair[0] == "region")
            {
                _region = pair[1];
            }
            else if (pair[0] == "password")
            {
            }
        }
        Debug.Log("[CMPShareLoginReceive] OnLoginReceive   _playerId " + _playerId + "  _roomId  " + _roomId + "   _region " + _region);

        // Deferred to the main thread; if the social player is busy here, nothing runs and
        // loginFormShare stays set for a later JudgeJoinRoomFromShare call.
        UnityThreadDispatcher.RunOnMainThread(()=> {
            Debug.Log("[CMPShareLoginReceive] AddFriend  SocialPlayer.Instance.IsIdle  " + Singleton<U2Social.SocialPlayer>.Instance.IsIdle);
            if (Singleton<U2Social.SocialPlayer>.Instance.IsIdle)
            {
                Debug.Log("[CMPShareLoginReceive] AddFriend  SocialPlayer.Instance.IsIdle   is true . do JudgeJoinRoomFromShare().");
                JudgeJoinRoomFromShare();
            }          
        });
    }

    private void ClearData()
    {
        _playerId = 0;
        _roomId = string.Empty;
        _region = string.Empty;
    }

    public void JudgeJoinRoomFromShare()
    {
        Debug.Log("[CMPShareLoginReceive] JudgeJoinRoomFromShare   loginFormShare " + loginFormShare);
        Debug.Log("SocialPlayer.Instance.IsIdle  ." + Singleton<U2Social.SocialPlayer>.Instance.IsIdle);
        if (loginFormShare == false)
        {
            return;
        }

        // The literal text "null" counts as no room ID.
        if (_roomId !=  string.Empty && _roomId != "null")
        {
            JoinRoom();
        }
        AddFriend();

        // Cleared even when AddFriend returned early; the sharer's ID survives in _playerId, so
        // NotifyGetFriendList can still send the request later.
        loginFormShare = false;
    }

    private void JoinRoom()
    {
        Debug.Log("[CMPShareLoginReceive] JoinRoom   _playerId " + _playerId + "  _roomId  " + _roomId + "   _region " + _region);
        _goJoinRoom = true;
        _goJoinRoomId = _roomId;
        Singleton<InfocManager>.Instance.InfocUpLoad(InfocType.Report, 14, 1);
        Singleton<SocialRoomExNew>.Instance.JoinRoom(_region, _roomId, _password);
    }

    public void HadJoinRoom(string roomId)
    {
        if (!_goJoinRoom)
        {
            return;
        }
        // A join into any other room leaves the pending join in place.
        if (_goJoinRoomId != roomId)
        {
            return;
        }
        Singleton<InfocManager>.Instance.InfocUpLoad(InfocType.Report, 15, 1);
        _goJoinRoom = false;
        _goJoinRoomId = string.Empty;
    }

    private void AddFriend()
    {
        if (!Singleton<U2Social.SocialPlayer>.Instance.IsIdle)
        {
            Debug.Log("[CMPShareLoginReceive] AddFriend  SocialPlayer.Instance.IsIdle  is false . return.");
            return;
        }
        if (!_hadGetFriendList)
        {
            return;
        }
        if(_playerId == 0)
        {
            return;
        }
        List<BasePlayer> friendList = new List<BasePlayer>();
        friendList = Singleton<SocialFriend>.Instance.GetSocialFriends(FriendType.Friends);
        bool isFriend = false;
        for (int i = 0; i < friendList.Count; i++)
        {
            if (_playerId == friendList[i].playerId)
            {
                isFriend = true;
                break;
            }
        }
        Debug.Log("[CMPShareLoginReceive] AddFriend   _playerId " + _playerId + "  isFriend  " + isFriend);
        // Already a friend: the shared data is dropped and no request is sent.
        if (isFriend)
        {
            ClearData();
            return;
        }
        byte[] bytesWords = null;
        // The message is "[em]INVITATION_WORDSn[/em]", where n runs from 1 to 4 because
        // Random.Range excludes its int maximum, and it is sent as UTF-8 bytes.
        bytesWords = System.Text.Encoding.UTF8.GetBytes(string.Format("[em]{0}[/em]", string.Format("INVITATION_WORDS{0}", UnityEngine.Random.Range(1, 5))));
        Singleton<SocialFriend>.Instance.AddFriend(_playerId, bytesWords);
        Singleton<InfocManager>.Instance.InfocUpLoad(InfocType.Report, 16, 2);

        // Clearing _playerId stops a later NotifyGetFriendList from sending the request again.
        ClearData();
    }

    public void NotifyGetFriendList()
    {
        _hadGetFriendList = true;
        AddFriend();
    }
}
