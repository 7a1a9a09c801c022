/*
 * Instantiates the Video/AVProVideo prefab from Resources and returns its VideoController; the
 * overloads then set the parent, path, optional target rectangle and event handler on that
 * controller.
 */
using System;
using RenderHeads.Media.AVProVideo;
using UnityEngine;

/// <summary>
/// Video控制
/// </summary>
public class VideoManager : Singleton<VideoManager>
{
    public VideoController CreateVideoView()
    {
        var video =
            UnityEngine.Object.Instantiate(Resources.Load("Video/AVProVideo") as GameObject);
        return video != null ? video.GetComponent<VideoController>() : null;
    }

    public VideoController CreateVideoView(Transform parent, string videoPath, Rect rect,
        Action<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode> action = null)
    {
        var video = CreateVideoView();
        if (video != null)
        {
            video.SetVideo(parent, videoPath, rect);
            // SetVideoEvent ignores a null action, so the default parameter adds no handler.
            video.SetVideoEvent(action);
        }

        return video;
    }

    public VideoController CreateVideoView(Transform parent, string videoPath,
        Action<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode> action = null)
    {
        // Passing Rect.zero makes FitVideoSize leave the view's scale unchanged on the first
        // frame.
        return CreateVideoView(parent, videoPath, Rect.zero, action);
    }
}
