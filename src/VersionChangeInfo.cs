/*
 * Holds one version-change entry; IsCanShow allows display only for notices whose flag, read
 * through SystemSafety under versionChangeKey, is still false.
 */
using UnityEngine;

[System.Serializable]
public class VersionChangeInfo
{
    public string versionChangeKey;
    public VersionChangeType type;
    
    public Sprite changeSprite;
    public string jumpName;
    public bool isNotice;
    public bool isVideo;
    public string videoPath;

    public bool IsCanShow()
    {
        if(!isNotice)
            return false;
        if (SystemSafety.GetValue(versionChangeKey, false))
            return false;        
        return true;
    }
}
