using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A stat bar of the garage: the car's base value and, over it, the value its bought upgrades
/// reach, both as shares of the value all upgrades reach.
/// </summary>
public class StatsItem : MonoBehaviour
{
    public Image defaultBar;
    public Image upgradeBar;

    public void UpdateStats(float defaultValue, float maxValue, int upgrades, int maxUpgrades)
    {
        float upgraded = maxUpgrades > 0 ? Mathf.Lerp(defaultValue, maxValue, (float)upgrades / maxUpgrades) : defaultValue;
        defaultBar.fillAmount = defaultValue / maxValue;
        upgradeBar.fillAmount = upgraded / maxValue;
    }
}
