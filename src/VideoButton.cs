using UnityEngine;

/// <summary>
/// The free diamonds button: plays a reward video, placed after the screen the button is on.
/// There is a video only when the ad network has one ready.
/// </summary>
public class VideoButton : MonoBehaviour
{
    vedioFromWhere from;

    public void SetVedioFrom(vedioFromWhere from)
    {
        this.from = from;
    }

    /// <summary>
    /// The button's click.
    /// </summary>
    public void OnClick()
    {
        if (IronSource.Agent.isRewardedVideoAvailable())
        {
            IronSource.Agent.showRewardedVideo(from.ToString());
        }
        else
        {
            Debug.Log("No reward video ready for " + from);
        }
    }
}
