/*
 * Converts string-keyed dictionaries and lists of ints, floats and strings to and from a
 * length-prefixed byte format, with 4-byte counts and lengths and UTF-8 text. Writers build a
 * List<byte> and return an array. Readers take the buffer plus a shared offset passed by ref and
 * advance it past everything they consume, so several reads can be chained over one buffer. The
 * typed dictionary writers first turn each value into bytes, often through the list writers, and
 * then pass the result to the byte-array dictionary writer. GetDictionary therefore reads any of
 * them back, and the typed list readers decode each value.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public static class ByteConversions
{
    /// <summary>
    /// Reads the layout that GetBytes(Dictionary&lt;string, byte[]&gt;) writes: a count, then for
    /// each entry a key length, the UTF-8 key, a value length and the raw value bytes. A repeated
    /// key makes Add throw, and a buffer shorter than the stated lengths throws
    /// IndexOutOfRangeException.
    /// </summary>
    public static Dictionary<string, byte[]> GetDictionary(byte[] bytes, ref int bi)
    {
        var dict = new Dictionary<string, byte[]>();
        var count = ReadInt(bytes, ref bi);
        for (var i = 0; i < count; i++)
        {
            var keyLength = ReadInt(bytes, ref bi);
            var key = ReadString(bytes, ref bi, keyLength);

            var dataLength = ReadInt(bytes, ref bi);
            var data = new byte[dataLength];
            for (var x = 0; x < dataLength; x++)
            {
                data[x] = bytes[bi + x];
            }
            // The copy loop indexes from bi without moving it, so the offset is advanced here by
            // the whole value length.
            bi += dataLength;
            dict.Add(key, data);
        }
        return dict;
    }
    public static byte[] GetBytes(Dictionary<string, byte[]> dict)
    {
        var list = new List<byte>();
        // Each entry costs 8 bytes of length prefixes plus its key and value: key "ab" with a
        // 3-byte value takes 4+2+4+3 = 13 bytes after the 4-byte count.
        list.AddRange(BitConverter.GetBytes(dict.Count));
        foreach (var pair in dict)
        {
            var textBytes = System.Text.Encoding.UTF8.GetBytes(pair.Key);
            list.AddRange(BitConverter.GetBytes(textBytes.Length));
            list.AddRange(textBytes);
            list.AddRange(BitConverter.GetBytes(pair.Value.Length));
            list.AddRange(pair.Value);
        }

        return list.ToArray();
    }

    public static int ReadInt(byte[] bytes, ref int bi)
    {
        // Assembles the value little-endian whatever the platform: bytes 2C 01 00 00 give 0x12C =
        // 300. A fourth byte of 0x80 or above yields a negative int.
        var val = bytes[bi] | bytes[bi + 1] << 8 | bytes[bi + 2] << 16 | bytes[bi + 3] << 24;
        bi += 4;
        return val;
    }

    public static float ReadFloat(byte[] bytes, ref int bi)
    {
        // Reads the four bytes at bi through BitConverter, in the platform's byte order.
        var val = BitConverter.ToSingle(bytes, bi);
        bi += 4;
        return val;
    }

    /// <summary>
    /// len counts UTF-8 bytes, not characters, so the caller must pass the length prefix that was
    /// written with the text.
    /// </summary>
    public static string ReadString(byte[] bytes, ref int bi, int len)
    {
        string str = null;
        str = System.Text.Encoding.UTF8.GetString(bytes, bi, len);
        bi += len;
        return str;
    }

    public static byte[] GetBytes(Dictionary<string, ObscuredInt> dict)
    {
        var d = new Dictionary<string, byte[]>();
        foreach (var pair in dict)
        {
            d.Add(pair.Key, BitConverter.GetBytes(pair.Value));
        }
        return GetBytes(d);
    }
    public static byte[] GetBytes(Dictionary<string, ObscuredFloat> dict)
    {
        var d = new Dictionary<string, byte[]>();
        foreach (var pair in dict)
        {
            d.Add(pair.Key, BitConverter.GetBytes(pair.Value));
        }
        return GetBytes(d);
    }
    public static byte[] GetBytes(Dictionary<string, ObscuredString> dict)
    {
        var d = new Dictionary<string, byte[]>();
        foreach (var pair in dict)
        {
            // The string bytes get no length prefix of their own; the outer value length written
            // by the byte-array writer marks where they end.
            d.Add(pair.Key, System.Text.Encoding.UTF8.GetBytes(pair.Value));
        }
        return GetBytes(d);
    }
    public static byte[] GetBytes(Dictionary<string, List<ObscuredInt>> dict)
    {
        var d = new Dictionary<string, byte[]>();
        foreach (var pair in dict)
        {
            // Each value becomes a nested list encoding, which GetIntListFromBytes can decode
            // starting at offset 0 of that value.
            d.Add(pair.Key, GetBytes(pair.Value));
        }
        return GetBytes(d);
    }
    public static byte[] GetBytes(Dictionary<string, List<ObscuredFloat>> dict)
    {
        var d = new Dictionary<string, byte[]>();
        foreach (var pair in dict)
        {
            d.Add(pair.Key, GetBytes(pair.Value));
        }
        return GetBytes(d);
    }
    public static byte[] GetBytes(Dictionary<string, List<ObscuredString>> dict)
    {
        var d = new Dictionary<string, byte[]>();
        foreach (var pair in dict)
        {
            d.Add(pair.Key, GetBytes(pair.Value));
        }
        return GetBytes(d);
    }

    public static byte[] GetBytes(List<ObscuredInt> list)
    {
        var result = new List<byte>();
        // A list of three ints takes 4 + 3*4 = 16 bytes: the count followed by each value.
        result.AddRange(BitConverter.GetBytes(list.Count));
        foreach (int i in list)
        {
            result.AddRange(BitConverter.GetBytes(i));
        }
        return result.ToArray();
    }
    public static byte[] GetBytes(List<ObscuredFloat> list)
    {
        var result = new List<byte>();
        result.AddRange(BitConverter.GetBytes(list.Count));
        foreach (float i in list)
        {
            result.AddRange(BitConverter.GetBytes(i));
        }
        return result.ToArray();
    }
    public static byte[] GetBytes(List<ObscuredString> list)
    {
        var result = new List<byte>();
        result.AddRange(BitConverter.GetBytes(list.Count));
        // Each element is cast to string and then written as its UTF-8 byte length followed by the
        // bytes.
        foreach (string text in list)
        {
            var textBytes = System.Text.Encoding.UTF8.GetBytes(text);
            result.AddRange(BitConverter.GetBytes(textBytes.Length));
            result.AddRange(textBytes);
        }
        return result.ToArray();
    }

    public static List<ObscuredInt> GetIntListFromBytes(byte[] bytes, ref int bi)
    {
        var val = new List<ObscuredInt>();
        // The count comes first. A negative count skips the loop and yields an empty list.
        var count = ReadInt(bytes, ref bi);
        for (var i = 0; i < count; i++)
        {
            var number = ReadInt(bytes, ref bi);
            val.Add(number);
        }
        return val;
    }
    public static List<ObscuredFloat> GetFloatListFromBytes(byte[] bytes, ref int bi)
    {
        var val = new List<ObscuredFloat>();
        var count = ReadInt(bytes, ref bi);
        for (var i = 0; i < count; i++)
        {
            var number = ReadFloat(bytes, ref bi);
            val.Add(number);
        }
        return val;
    }
    public static List<ObscuredString> GetStringListFromBytes(byte[] bytes, ref int bi)
    {
        var val = new List<ObscuredString>();
        var count = ReadInt(bytes, ref bi);
        for (var i = 0; i < count; i++)
        {
            // Mirrors GetBytes(List<ObscuredString>): each element carries its own byte-length
            // prefix.
            var strLength = ReadInt(bytes, ref bi);
            var text = ReadString(bytes, ref bi, strLength);
            val.Add(text);
        }
        return val;
    }
}
