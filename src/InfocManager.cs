using UnityEngine;

/// <summary>
/// Uploads telemetry rows ("infoc") through the publisher's native reporting library. A row is
/// the data given, comma-separated, filed under the type's number.
/// </summary>
public class InfocManager : Singleton<InfocManager>
{
    readonly AndroidJavaObject reporter = new AndroidJavaObject("com.privifen.infoc.InfocProxy");

    public void InfocUpLoad(InfocType type, params object[] datas)
    {
        string row = string.Join(",", datas);
        Debug.Log("[Infoc] " + type + " " + row);
        reporter.CallStatic("reportData", (int)type, row);
    }
}
