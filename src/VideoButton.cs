using UnityEngine;

/// <summary>
/// The free diamonds button: told which screen it is on, where its reward video would be played
/// from.
/// </summary>
public class VideoButton : MonoBehaviour
{
    vedioFromWhere from;

    public void SetVedioFrom(vedioFromWhere from)
    {
        this.from = from;
    }
}
