// Stand-in for AVPro Video's media player: keeps the path it is given and plays nothing, so no
// video event is ever raised and the video's size is unknown (0).
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public enum ErrorCode
    {
        None = 0,
        LoadFailed = 100
    }

    public class MediaPlayerEvent
    {
        public enum EventType
        {
            FirstFrameReady
        }
    }

    public interface IMediaInfo
    {
        int GetVideoWidth();

        int GetVideoHeight();
    }

    public class MediaPlayer : MonoBehaviour
    {
        public class OptionsAndroid
        {
            public string path;
        }

        class NoMedia : IMediaInfo
        {
            public int GetVideoWidth() => 0;

            public int GetVideoHeight() => 0;
        }

        public string m_VideoPath;
        public OptionsAndroid PlatformOptionsAndroid = new OptionsAndroid();

        public IMediaInfo Info { get; } = new NoMedia();
    }
}
