/*
 * Wraps an AVPro MediaPlayer prefab. SetVideo reparents the view, resets its scale and position,
 * and writes the path to both the default and Android player options. SetRect stores a target
 * rectangle. When VideoEvent receives FirstFrameReady, it scales the view to that rectangle before
 * forwarding every event to OnVideoEvent subscribers.
 */
using System;
using System.Linq;
using RenderHeads.Media.AVProVideo;
using UnityEngine;

/// <summary>
/// Video控制
/// </summary>

public class VideoController : MonoBehaviour
{
    public MediaPlayer mediaPlayer;     //播放器控件
    public RectTransform rectTrans;     //控制视频大小

    public event Action<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode> OnVideoEvent;


    private Rect rect = Rect.zero;

    /// <summary>
    ///     通过换算，自适应视频大小
    /// </summary>
    private void FitVideoSize(Rect rect)
    {
        // Rect.zero means no target size and leaves the scale unchanged; otherwise each axis is
        // target over native size, e.g. 960x540 against a 1920x1080 video gives 0.5 on both axes.
        if (rect != Rect.zero)
        {
            rectTrans.localScale = new Vector3(
                rect.width / mediaPlayer.Info.GetVideoWidth(),
                rect.height / mediaPlayer.Info.GetVideoHeight(),
                rectTrans.localScale.z);
        }
    }

    private void VideoEvent(MediaPlayer mp, MediaPlayerEvent.EventType et, ErrorCode er)
    {
        switch (et)
        {
            case MediaPlayerEvent.EventType.FirstFrameReady:
                FitVideoSize(rect);
                break;
        }

        OnVideoEvent?.Invoke(mp, et, er);
    }


    public void SetRect(Rect rect)
    {
        this.rect = rect;
    }

    public void SetVideo(Transform parent, string videoPath)
    {
        transform.parent = parent;
        transform.localScale = Vector3.one;
        rectTrans.localPosition = Vector3.zero;
        mediaPlayer.m_VideoPath = videoPath;
        mediaPlayer.PlatformOptionsAndroid.path = videoPath;
    }

    public void SetVideo(Transform parent, string videoPath, Rect rect)
    {
        SetRect(rect);
        SetVideo(parent, videoPath);
    }

    public void SetVideoEvent(Action<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode> e)
    {
        if (e == null)
            return;

        // Adds the handler only if it is not already subscribed, so repeated calls don't invoke it
        // twice per event.
        if (OnVideoEvent == null || !OnVideoEvent.GetInvocationList().Contains(e))
            OnVideoEvent += e;
    }
}
