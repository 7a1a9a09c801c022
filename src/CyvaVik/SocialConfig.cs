using UnityEngine;

namespace CyvaVik
{
    /// <summary>
    /// The social link's frame layout and log helpers. A frame is a TagPackHeader, the payload of
    /// data_len bytes and a TagPackTailer, each int in machine byte order.
    /// </summary>
    public static class SocialConfig
    {
        /// <summary>
        /// Bytes of a TagPackHeader on the wire: its six 4-byte ints.
        /// </summary>
        public const int HEADER_LENTH = 24;
        /// <summary>
        /// Bytes of a TagPackTailer on the wire: one 4-byte int.
        /// </summary>
        public const int TAILER_LENTH = 4;

        /// <summary>
        /// The frame header, fields in wire order.
        /// </summary>
        public struct TagPackHeader
        {
            public int headflag;
            public int data_len;
            public int cmd;
            public int gameid;
            public int version;
            public int key;
        }

        public struct TagPackTailer
        {
            public int tailflag;
        }

        public static void Log(string format, params object[] args)
        {
            Debug.Log(string.Format(format, args));
        }

        public static void LogRed(string format, params object[] args)
        {
            Debug.Log("<color=red>" + string.Format(format, args) + "</color>");
        }
    }
}
