using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.SceneManagement;

/// <summary>
/// The game's shared helpers: timestamps, hashes, random strings, gzip, time and place texts,
/// empty checks and scene checks.
/// </summary>
public static class Utils
{
    const string RandomChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

    // The splash scene opens the game; it is left for the main menu.
    const string splashScene = "splash";

    /// <summary>
    /// Time since the Unix epoch (UTC).
    /// </summary>
    public static TimeSpan TimestampSpan()
    {
        return DateTime.UtcNow - DateTime.UnixEpoch;
    }

    /// <summary>
    /// Whole seconds since the Unix epoch.
    /// </summary>
    public static long Timestamp()
    {
        return (long)TimestampSpan().TotalSeconds;
    }

    public static int TimestampInt()
    {
        return (int)Timestamp();
    }

    /// <summary>
    /// Whole milliseconds since the Unix epoch.
    /// </summary>
    public static long TimestampMillis()
    {
        return (long)TimestampSpan().TotalMilliseconds;
    }

    /// <summary>
    /// The MD5 hash of the text's UTF-8 bytes, as lower-case hex.
    /// </summary>
    public static string MD5(string text)
    {
        return Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text)));
    }

    /// <summary>
    /// A random string of letters and digits, drawn from a secure source.
    /// </summary>
    public static string GetRandomString(int length)
    {
        return new string(RandomNumberGenerator.GetItems<char>(RandomChars, length));
    }

    public static byte[] CompressGzip(byte[] data)
    {
        using (var output = new MemoryStream())
        {
            using (var gzip = new GZipStream(output, CompressionMode.Compress))
            {
                gzip.Write(data, 0, data.Length);
            }
            return output.ToArray();
        }
    }

    /// <summary>
    /// Unpacks gzip data; data that is not gzip throws.
    /// </summary>
    public static byte[] DeCompressGzip(byte[] data)
    {
        using (var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
        using (var output = new MemoryStream())
        {
            gzip.CopyTo(output);
            return output.ToArray();
        }
    }

    /// <summary>
    /// The path of a URL without host and query, e.g. "/login"; a text that is not a full URL is
    /// returned as it is.
    /// </summary>
    public static string GetUrlPath(string url)
    {
        return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? uri.AbsolutePath : url;
    }

    /// <summary>
    /// A time in seconds as "mm:ss" (minutes counting the hours), or "h:mm:ss" with showHours;
    /// showFraction adds hundredths, "mm:ss.ff". A negative time shows as zero.
    /// </summary>
    public static string HumanTime(this float seconds, bool showFraction, bool showHours)
    {
        long hundredths = Math.Max(0L, (long)Math.Round(seconds * 100.0));
        long whole = hundredths / 100;
        string text = showHours
            ? string.Format("{0}:{1:00}:{2:00}", whole / 3600, whole / 60 % 60, whole % 60)
            : string.Format("{0:00}:{1:00}", whole / 60, whole % 60);
        return showFraction ? text + string.Format(".{0:00}", hundredths % 100) : text;
    }

    /// <summary>
    /// The English ordinal ending of a place: "st", "nd", "rd" or "th" (11th to 13th included).
    /// </summary>
    public static string PositionSuffix(this int position)
    {
        int lastTwo = position % 100;
        if (lastTwo >= 11 && lastTwo <= 13)
        {
            return "th";
        }
        switch (position % 10)
        {
            case 1:
                return "st";
            case 2:
                return "nd";
            case 3:
                return "rd";
            default:
                return "th";
        }
    }

    public static bool ArrayIsNullOrEmpty<T>(T[] array)
    {
        return array == null || array.Length == 0;
    }

    public static bool ListIsNullOrEmpty<T>(List<T> list)
    {
        return list == null || list.Count == 0;
    }

    /// <summary>
    /// The number of entries in a list; 0 for none.
    /// </summary>
    public static int ListCounts<T>(List<T> list)
    {
        return list == null ? 0 : list.Count;
    }

    /// <summary>
    /// Whether the scene (the active one when null) is the main menu.
    /// </summary>
    public static bool IsMainMenu(string scene = null)
    {
        return (scene != null ? scene : SceneManager.GetActiveScene().name) == Singleton.mainmenuScene;
    }

    /// <summary>
    /// Whether the scene (the active one when null) is a race scene: any named scene other than
    /// the splash and the main menu.
    /// </summary>
    public static bool IsGameScene(string scene = null)
    {
        if (scene == null)
        {
            scene = SceneManager.GetActiveScene().name;
        }
        return !string.IsNullOrEmpty(scene) && scene != splashScene && !IsMainMenu(scene);
    }
}
