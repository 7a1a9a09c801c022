/*
 * Drives the report dialog for one other player; playerID and playerName are set before the dialog
 * is enabled. Enabling fills the localized texts with the name highlighted and logs an analytics
 * event. Disabling unchecks every reason, so each opening starts clear. OnReport sends the checked
 * reasons and closes the dialog, or shows an error and stays open when nothing is checked.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class Report : MonoBehaviour
{
    public Text title, contect, ok, cancel;
    public int playerID;
    public string playerName;
    public List<ReportToggle> togList;
    /// <summary>
    /// Raised with the reported player's ID after a complaint is sent; results rows use it to
    /// disable their report button.
    /// </summary>
    public static event Action<int> OnReported;

    void OnEnable()
    {
        title.text = ScriptLocalization.Get("REPORTING") + string.Format(" <color=#f48746>{0}</color>", playerName);
        ok.text = ScriptLocalization.Get("REPORT");
        cancel.text = ScriptLocalization.Get("CANCEL");
        contect.text = ScriptLocalization.Get("REPORT_OPTION");
        InfocManager.Instance.InfocUpLoad(InfocType.Report,2,1,0);
    }

    void OnDisable()
    {
        ToggleClear();
    }

    //所有checkbox清除
    void ToggleClear()
    {
        if (!Utils.ListIsNullOrEmpty(togList))
        {
            for (int i = 0; i < togList.Count; i++)
            {
                togList[i].toggle.isOn = false;
            }
        }
    }

    //获取选中的举报理由
    List<int> GetReason()
    {
        // Reason indices come out in togList order, one for each checked toggle.
        List<int> reason = new List<int>();
        for (int i = 0; i < togList.Count; i++)
        {
            if (togList[i].isReport())
            {
                reason.Add(togList[i].reasonIdx);
            }
        }

        return reason;
    }

    /// <summary>
    /// Searches the race's cars one by one for the player ID and returns an empty string when no
    /// car matches.
    /// </summary>
    public string GetCarName(int id)
    {
        List<ArcadeCarController> cars = GameManager.Instance.Cars;
        for (int i = 0; i < cars.Count; i++)
        {
            if (cars[i].player.ID == id)
            {
                return cars[i].player.CarName;
            }
        }

        return string.Empty;
    }

    public void OnReport()
    {
        //举报理由
        List<int> reason = GetReason();
        if (Utils.ListIsNullOrEmpty(reason))
        {
            PopupController.Instance.ShowPlainText(ScriptLocalization.Get("ERROR"), ScriptLocalization.Get("REPORT_EMPTY"), (ok) => { });
            return;
        }

        RankSystem.Instance.AddComplaint(playerID, GetCarName(playerID), reason);
        // Listeners are notified before the confirmation popup appears and the dialog closes.
        if (OnReported != null)
        {
            OnReported(playerID);
        }
        string content = string.Format(ScriptLocalization.Get("REPORT_PROCESS"), playerName);
        PopupController.Instance.ShowPlainText(ScriptLocalization.Get("REPORT_TITLE_SUC"), content, (ok) => { });
        InfocManager.Instance.InfocUpLoad(InfocType.Report,3,2,0);
        gameObject.SetActive(false);
    }

    public void OnCancel()
    {
        InfocManager.Instance.InfocUpLoad(InfocType.Report,4,2,0);
        gameObject.SetActive(false);
    }
}
