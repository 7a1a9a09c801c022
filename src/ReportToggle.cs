/*
 * One report-reason checkbox, labeled by the localization key REPORT_ plus reasonIdx, so 3 gives
 * REPORT_3; isReport is false when no Toggle is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReportToggle : MonoBehaviour
{
    public Text reason;
    public int reasonIdx;
    public Toggle toggle;

    void Start()
    {
        if (reason != null)
        {
            reason.text = I2.Loc.ScriptLocalization.Get("REPORT_" + reasonIdx);
        }
    }

    public bool isReport()
    {
        return toggle != null ? toggle.isOn : false;
    }
}
