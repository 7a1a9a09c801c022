using System;
using I2.Loc;
using U2Social;
using UnityEngine.UI;

/// <summary>
/// The social notice sub-menu, opened with its SocialNoticeType and a player's id: asks the player
/// to confirm; Yes sends the friend request over the social link, and the opener hears true, No
/// false.
/// </summary>
public class SocialNoticeController : BaseMenuController
{
    public Text contentText;

    Action<bool> callBack;
    int playerId;

    public override void Init(Action<bool> callBack, params object[] args)
    {
        this.callBack = callBack;
        contentText.text = ScriptLocalization.Get(args[0].ToString());
        playerId = (int)args[1];
    }

    public void OnYesButton()
    {
        SocialFriend.Instance.AddFriend(playerId, null);
        Close(true);
    }

    public void OnNoButton()
    {
        Close(false);
    }

    /// <summary>
    /// The device's Back answers as the No button does, in place of going back a menu.
    /// </summary>
    public override void OnBackButton()
    {
        OnNoButton();
    }

    void Close(bool confirmed)
    {
        SubMenuStateController.Instance.CloseSubMenu(SubMenuState.SOCIAL_NOTICE);
        if (callBack != null)
        {
            callBack(confirmed);
        }
    }
}
