/*
 * Opens the version-change submenu for the first showable entry, at most once per key while this
 * singleton's map lives; the key is persisted through SystemSafety only if the submenu callback
 * passes true.
 */
using System.Collections.Generic;
using UnityEngine; 

public class VersionChangeManger : SingletonMono<VersionChangeManger>
{
    public VersionChangeInfos versionChangeInfos;

    private Dictionary<string, bool> _alreadyShow;
    public override void OnSingletonInit()
    {
        base.OnSingletonInit();
        _alreadyShow = new Dictionary<string, bool>();
    }

    public bool OnCheckVersionChange()
    {
        var changeInfo = versionChangeInfos.GetNoticeVersionChangeInfo();
        if (changeInfo == null)
            return false;
        bool alreadyShow = false;
        // An unseen key is added as false, so it is still shown; a repeat call with the same entry
        // then returns false.
        if(!_alreadyShow.TryGetValue(changeInfo.versionChangeKey,out alreadyShow)){
            _alreadyShow.Add(changeInfo.versionChangeKey,false);
        }
        if (alreadyShow)
            return false;
        _alreadyShow[changeInfo.versionChangeKey] = true;
        SubMenuStateController.Instance.OpenSubMenu(SubMenuState.VERSION_CHANGE, b =>
        {
            if (b)
            {
                SystemSafety.SetValue(changeInfo.versionChangeKey, true);
            }
        },changeInfo);
        return true;
    }
}
