using UnityEngine;

/// <summary>
/// Starts the ad SDK once per run, passing on whether the player allows interest-based ads (the
/// choice CMPGDPRUtilsHelp stores).
/// </summary>
public class PromotionUtil : SingletonMono<PromotionUtil>
{
    const string AppKey = "YOUR_IRONSOURCE_APP_KEY";

    bool inited;

    public void init()
    {
        if (inited)
        {
            return;
        }
        inited = true;
        IronSource.Agent.setConsent(PlayerPrefs.GetInt(CMPGDPRUtilsHelp.KEY_OUT_PUT_AD, 0) == 0);
        IronSource.Agent.init(AppKey);
    }
}
