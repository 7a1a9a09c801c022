using UnityEngine;

/// <summary>
/// Reports telemetry rows ("infoc"): a row is the data given, comma-separated, filed under the
/// type. No reporting service is reached; the row is logged.
/// </summary>
public class InfocManager : Singleton<InfocManager>
{
    public void InfocUpLoad(InfocType type, params object[] datas)
    {
        string row = string.Join(",", datas);
        Debug.Log("[Infoc] " + type + " " + row);
    }
}
