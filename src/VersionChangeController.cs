using System;
using UnityEngine.UI;

/// <summary>
/// The version change window, opened with the VersionChangeInfo to show: its picture; Confirm
/// answers the opener true, Close false.
/// </summary>
public class VersionChangeController : BaseMenuController
{
    public Image changeImage;

    Action<bool> callBack;

    public override void Init(Action<bool> callBack, params object[] args)
    {
        this.callBack = callBack;
        changeImage.sprite = ((VersionChangeInfo)args[0]).changeSprite;
    }

    public void OnConfirmButton()
    {
        Close(true);
    }

    public void OnCloseButton()
    {
        Close(false);
    }

    /// <summary>
    /// The device's Back answers as the Close button does, in place of going back a menu.
    /// </summary>
    public override void OnBackButton()
    {
        OnCloseButton();
    }

    void Close(bool confirmed)
    {
        SubMenuStateController.Instance.CloseSubMenu(SubMenuState.VERSION_CHANGE);
        if (callBack != null)
        {
            callBack(confirmed);
        }
    }
}
