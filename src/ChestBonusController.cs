/*
 * Shows the chest boost counter and its timer every frame. When a timed infinite boost has just
 * ended, it clears the infinite state and asks the backend to refresh. Display updates are skipped
 * until the refresh callback returns.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable

public class ChestBonusController : MonoBehaviour 
{
    public TextMeshProUGUI timeLeft;
    public TextMeshProUGUI boostCount;

    bool refreshing;

    void Update()
    {
        EconomyHelper.IntervalHelper ch = EconomyHelper.GetChestBoost();
        // Holds end time minus now, so the value is negative once the bonus has ended; ending 10 s
        // ago gives -10, which is inside the 300 s window that triggers a refresh.
        double timeSinceBonusEnded = (ch.infiniteEnds - DateTime.Now).TotalSeconds;
        if (ch.infiniteValue && ch.isInfiniteTimed && timeSinceBonusEnded <= 0 && timeSinceBonusEnded > -300)
        {
            ch.infiniteEnds = DateTime.MaxValue;
            ch.infiniteValue = false;
            refreshing = true;
            Backend.Instance.Refresh((result) =>
            {
                refreshing = false;
            });
        }
        UpdateValue();
    }

    void UpdateValue()
    {
        if(refreshing)
        {
            return;
        }
        EconomyHelper.IntervalHelper ch = EconomyHelper.GetChestBoost();
        int currentChestBoost = ch.getValue();

        if (ch.infiniteValue)
        {
            boostCount.text = "<sprite=0>";
        }
        else
        {
            boostCount.text = currentChestBoost + "/" + ch.maxValue;
        }

        // Shows a countdown to the next boost while below the maximum, or an end countdown for a
        // timed infinite boost; otherwise the timer row is hidden.
        if(!ch.infiniteValue && currentChestBoost < ch.maxValue)
        {
            timeLeft.transform.parent.gameObject.SetActive(true);
            timeLeft.text = string.Format(I2.Loc.ScriptLocalization.Get("NEXT_IN"), Utils.HumanTime(ch.getTimeLeft(), false, false));
        }
        else if (ch.infiniteValue && ch.isInfiniteTimed)
        {
            timeLeft.transform.parent.gameObject.SetActive(true);
            timeLeft.text = string.Format(I2.Loc.ScriptLocalization.Get("ENDS_IN"), Utils.HumanTime((int)(ch.infiniteEnds-DateTime.Now).TotalSeconds, false, false));
        }
        else
        {
            timeLeft.transform.parent.gameObject.SetActive(false);
        }
    }
}
