using System;
using System.Linq;
using Facebook.Unity;
using SimpleJson;
using UnityEngine;

/// <summary>
/// The player's account and login. A player starts as a guest, known to the server by this
/// device; signing in with Facebook or the platform's social service either switches to the
/// account already linked to that sign-in or links it to the current account. The login type and
/// linked ID are kept in PlayerPrefs, so the next start logs in the same way. The splash scene
/// holds the helper, and logging in starts with it.
/// </summary>
public class AccountHelper : MonoBehaviour
{
    public enum LoginType
    {
        GUEST,
        FACEBOOK,
        SOCIAL
    }

    const string LoginTypeKey = "account_login_type";
    const string LoginIdKey = "account_login_id";

    /// <summary>
    /// Lets the next cloud load take a save older than the local one (after an account change).
    /// </summary>
    public static bool AllowOldSave { get; set; }

    /// <summary>
    /// Set while a sign-in started by the player is logging in, so the login uses the provider's
    /// fresh ID and session.
    /// </summary>
    public static bool OnRealLogin { get; set; }

    public static bool IsLoggingIn { get; private set; }

    /// <summary>
    /// Set when a sign-in found several accounts, so the player is to pick one in the account
    /// menu.
    /// </summary>
    public static bool GotoAccountMenu { get; private set; }

    /// <summary>
    /// The kind of account logged in now.
    /// </summary>
    public static LoginType CurrentLoginType { get; private set; }

    /// <summary>
    /// The kind of account the next login is made with.
    /// </summary>
    public static LoginType NewLoggedInType { get; private set; }

    /// <summary>
    /// The Facebook or social ID the account is linked to; empty for a guest.
    /// </summary>
    public static string CurLoggedID { get; private set; }

    void Start()
    {
        InitLogin();
    }

    /// <summary>
    /// Logs in as last time, unless a login is already going on.
    /// </summary>
    public static void InitLogin()
    {
        if (IsLoggingIn)
        {
            return;
        }
        NewLoggedInType = (LoginType)PlayerPrefs.GetInt(LoginTypeKey, (int)LoginType.GUEST);
        CurLoggedID = PlayerPrefs.GetString(LoginIdKey, string.Empty);
        Login(null);
    }

    /// <summary>
    /// Logs in with NewLoggedInType, keeps the player's career in the net cache, then loads the
    /// account's cloud save and the shared settings; callback gets whether the login and the
    /// save load worked.
    /// </summary>
    static void Login(Action<bool> callback)
    {
        IsLoggingIn = true;
        Backend.Instance.Login(success =>
        {
            if (!success)
            {
                IsLoggingIn = false;
                Backend.LoginFailed = true;
                if (callback != null)
                {
                    callback(false);
                }
                return;
            }
            SetAccount(NewLoggedInType, CurLoggedID);
            Singleton<NetCacheDataManager>.Instance.setPlayer(MyPlayer.Me.ID, LevelManager.Instance.GetCareerLevelInfoList());
            CloudPlayerPrefs.Instance.LoadFromBackend(loaded =>
            {
                CloudPlayerPrefs.SharedInstance.LoadFromBackend(shared =>
                {
                    IsLoggingIn = false;
                    if (callback != null)
                    {
                        callback(loaded);
                    }
                });
            });
        });
    }

    static void SetAccount(LoginType type, string id)
    {
        CurrentLoginType = NewLoggedInType = type;
        CurLoggedID = id;
        PlayerPrefs.SetInt(LoginTypeKey, (int)type);
        PlayerPrefs.SetString(LoginIdKey, id);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// A sign-in can start once logged in and while no login is going on.
    /// </summary>
    public static bool CanLogin()
    {
        return !IsLoggingIn && Backend.HasLoggedIn;
    }

    public static bool CanLoginOut()
    {
        return !IsLoggingIn && CurrentLoginType != LoginType.GUEST;
    }

    /// <summary>
    /// Signs in with the provider and asks the server for the accounts of that sign-in and of this
    /// device: with one account other than the current one it switches to it (taking its save even
    /// when older), with several the account menu picks, with none the current account gets
    /// linked. callback gets false when the provider reports no sign-in or the server fails.
    /// </summary>
    public static void LoginAndBind(LoginType type, Action<bool> callback)
    {
        string id = type == LoginType.FACEBOOK
            ? (AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.UserId : null)
            : (Social.localUser.authenticated ? Backend.GetSocialLocalUserId() : null);
        if (string.IsNullOrEmpty(id))
        {
            callback(false);
            return;
        }
        IsLoggingIn = true;
        Backend.Instance.ChangeAccount(type == LoginType.FACEBOOK ? id : null, type == LoginType.SOCIAL ? id : null, response =>
        {
            var accounts = response.json.GetArray("accounts");
            // The current account is listed too; only the others count.
            int others = accounts == null ? 0 : accounts.Count(account => ((JsonObject)account).GetInt("id", 0) != MyPlayer.Me.ID);
            if (!response.success || accounts == null)
            {
                IsLoggingIn = false;
                callback(false);
            }
            else if (others > 1)
            {
                IsLoggingIn = false;
                GotoAccountMenu = true;
                callback(true);
            }
            else if (others == 1)
            {
                NewLoggedInType = type;
                CurLoggedID = id;
                AllowOldSave = true;
                Login(callback);
            }
            else
            {
                LoginType oldType = CurrentLoginType;
                CurrentLoginType = type;
                Backend.Instance.BindAccount(bound =>
                {
                    IsLoggingIn = false;
                    SetAccount(bound.success ? type : oldType, bound.success ? id : CurLoggedID);
                    callback(bound.success);
                });
            }
        });
    }

    /// <summary>
    /// A sign-in from the login popup, made the way the splash's buttons make it.
    /// </summary>
    public static void OnLoginButton(LoginType type, Action<bool> callback)
    {
        if (!CanLogin())
        {
            callback(false);
            return;
        }
        OnRealLogin = true;
        LoginAndBind(type, success =>
        {
            OnRealLogin = false;
            callback(success);
        });
    }

    /// <summary>
    /// Leaves the linked account: its progress is saved to the server first, and only when that
    /// works is the device back to a guest; callback gets whether it did.
    /// </summary>
    public static void LogoutNew(Action<bool> callback)
    {
        CloudPlayerPrefs.Instance.SaveToBackend(saved =>
        {
            if (saved)
            {
                SetAccount(LoginType.GUEST, string.Empty);
            }
            callback(saved);
        });
    }

    /// <summary>
    /// Logs in as this device's guest account, taking its save even when older than the local one;
    /// then closes the logout's wait popup.
    /// </summary>
    public static void LoginGuest()
    {
        NewLoggedInType = LoginType.GUEST;
        CurLoggedID = string.Empty;
        AllowOldSave = true;
        Login(done => PopupController.Instance.Hide());
    }
}
