// Stand-in for the ironSource ads SDK: no ad ever loads, so no interstitial, rewarded video or
// offerwall is ever available; calls are only logged.
using UnityEngine;

/// <summary>
/// The SDK's entry point, reached through Agent.
/// </summary>
public class IronSource
{
    public static IronSource Agent { get; } = new IronSource();

    public void init(string appKey) => Debug.Log("IronSource init " + appKey);

    /// <summary>
    /// Whether the player allows interest-based ads.
    /// </summary>
    public void setConsent(bool consent) => Debug.Log("IronSource consent " + consent);

    /// <summary>
    /// Asks for an interstitial; none is ever delivered.
    /// </summary>
    public void loadInterstitial() => Debug.Log("IronSource: no interstitial to load");

    public bool isInterstitialReady() => false;

    public bool isRewardedVideoAvailable() => false;

    public bool isOfferwallAvailable() => false;

    /// <summary>
    /// Shows nothing: the offerwall is never available.
    /// </summary>
    public void showOfferwall(string placementName) => Debug.Log("IronSource: no offerwall for " + placementName);
}
