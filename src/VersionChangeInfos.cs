/*
 * Asset listing version-change entries; the lookup returns the first entry, in list order, that
 * IsCanShow accepts, or null when none does.
 */
using System.Collections.Generic;
using UnityEngine;

public class VersionChangeInfos : ScriptableObject {
    public List<VersionChangeInfo> changeInfos = new List<VersionChangeInfo>();

    public VersionChangeInfo GetNoticeVersionChangeInfo() {
        for (var i = 0; i < changeInfos.Count; i++) {
            if(changeInfos[i].IsCanShow())
                return changeInfos[i];
        }

        return null;
    }
}
