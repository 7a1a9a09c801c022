/*
 * Each time it is enabled, shows the coin and diamond amounts saved under the bundlepack1_coins
 * and bundlepack1_diamonds keys, showing 0 when a key has no saved value.
 */
using UnityEngine;
using TMPro;

public class BundleItemHelper : MonoBehaviour
{
    public TextMeshProUGUI coins;
    public TextMeshProUGUI diamonds;

    void OnEnable()
    {
        int coinsVal = (int)CloudPlayerPrefs.SharedInstance.GetInt("bundlepack1_" + "coins", 0);
        int diamondsVal = (int)CloudPlayerPrefs.SharedInstance.GetInt("bundlepack1_" + "diamonds", 0);

        coins.text = coinsVal.ToString();
        diamonds.text = diamondsVal.ToString();
    }
}
