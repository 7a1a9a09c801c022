/// <summary>
/// The game's ads over the ironSource SDK: native interstitials between races, the reward-video
/// banner on the results screens and the offerwall when the player runs out of currency. Each is
/// offered only when the SDK has one ready.
/// </summary>
public class MyAdManager : Singleton<MyAdManager>
{
    public bool nativeInterstitialIsLoaded()
    {
        return IronSource.Agent.isInterstitialReady();
    }

    public void RequestNativeInterstitial()
    {
        IronSource.Agent.loadInterstitial();
    }

    /// <summary>
    /// The results screens' banner offers a reward video, so it shows only when one is ready.
    /// </summary>
    public bool IsBannersEnabled()
    {
        return IronSource.Agent.isRewardedVideoAvailable();
    }

    /// <summary>
    /// Any offer, whatever its id, is shown on the offerwall.
    /// </summary>
    public bool CanShowOffer(string offerId)
    {
        return IronSource.Agent.isOfferwallAvailable();
    }

    /// <summary>
    /// Opens the offerwall at the placement naming why it is shown.
    /// </summary>
    public void ShowOffer(string placement)
    {
        IronSource.Agent.showOfferwall(placement);
    }
}
