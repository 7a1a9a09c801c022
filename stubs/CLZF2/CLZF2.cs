// Stand-in for CLZF2, the LZF compression class: a small LZF compressor and decompressor
// written from the LZF format (liblzf style, no header).
using System;
using System.IO;

/// <summary>
/// LZF compression. The stream is a series of chunks, each led by a control byte:
/// below 32 it starts a literal run of (control + 1) bytes; otherwise its top 3 bits hold a
/// length (7 means an extra length byte follows) and its low 5 bits the high part of a 13-bit
/// offset whose low byte follows. A back reference copies (length + 2) bytes from
/// (offset + 1) bytes back in the output.
/// </summary>
public static class CLZF2
{
    private const int HashLog = 14;
    private const int HashSize = 1 << HashLog;
    private const int MaxLiteral = 1 << 5;            // bytes in one literal run
    private const int MaxOffset = 1 << 13;            // farthest back reference distance
    private const int MaxMatch = (1 << 8) + (1 << 3); // longest back reference (264 bytes)

    /// <summary>
    /// Compresses the bytes; an empty array gives an empty array.
    /// </summary>
    public static byte[] Compress(byte[] inputBytes)
    {
        int inputLength = inputBytes.Length;
        // Worst case: every byte a literal, plus one control byte per run of 32.
        byte[] output = new byte[inputLength + inputLength / MaxLiteral + 16];
        // Last position + 1 where each 3-byte hash was seen; 0 means none.
        int[] hashTable = new int[HashSize];

        int ip = 0;
        int op = 0;
        int literalCount = 0;
        int literalControl = 0;

        while (ip < inputLength)
        {
            int matchLength = 0;
            int distance = 0;
            if (ip + 2 < inputLength)
            {
                int hash = Hash(inputBytes, ip);
                int candidate = hashTable[hash] - 1;
                hashTable[hash] = ip + 1;
                distance = ip - candidate;
                if (candidate >= 0 && distance <= MaxOffset
                    && inputBytes[candidate] == inputBytes[ip]
                    && inputBytes[candidate + 1] == inputBytes[ip + 1]
                    && inputBytes[candidate + 2] == inputBytes[ip + 2])
                {
                    int maxLength = Math.Min(MaxMatch, inputLength - ip);
                    matchLength = 3;
                    while (matchLength < maxLength && inputBytes[candidate + matchLength] == inputBytes[ip + matchLength])
                    {
                        matchLength++;
                    }
                }
            }

            if (matchLength == 0)
            {
                // Add one byte to the open literal run, opening one if needed.
                if (literalCount == 0)
                {
                    literalControl = op++;
                }
                output[op++] = inputBytes[ip++];
                literalCount++;
                if (literalCount == MaxLiteral)
                {
                    output[literalControl] = (byte)(literalCount - 1);
                    literalCount = 0;
                }
                continue;
            }

            // Close the open literal run, then write the back reference.
            if (literalCount > 0)
            {
                output[literalControl] = (byte)(literalCount - 1);
                literalCount = 0;
            }
            int offset = distance - 1;
            int length = matchLength - 2;
            if (length < 7)
            {
                output[op++] = (byte)((length << 5) | (offset >> 8));
            }
            else
            {
                output[op++] = (byte)((7 << 5) | (offset >> 8));
                output[op++] = (byte)(length - 7);
            }
            output[op++] = (byte)offset;

            // Record the positions inside the match so later data can refer to them.
            int matchEnd = ip + matchLength;
            for (ip++; ip < matchEnd; ip++)
            {
                if (ip + 2 < inputLength)
                {
                    hashTable[Hash(inputBytes, ip)] = ip + 1;
                }
            }
        }

        if (literalCount > 0)
        {
            output[literalControl] = (byte)(literalCount - 1);
        }

        Array.Resize(ref output, op);
        return output;
    }

    /// <summary>
    /// Decompresses bytes made by Compress. Data that is cut short or refers back before its
    /// start throws InvalidDataException.
    /// </summary>
    public static byte[] Decompress(byte[] inputBytes)
    {
        int inputLength = inputBytes.Length;
        byte[] output = new byte[Math.Max(64, inputLength * 2)];
        int ip = 0;
        int op = 0;

        while (ip < inputLength)
        {
            int control = inputBytes[ip++];
            if (control < MaxLiteral)
            {
                int count = control + 1;
                if (ip + count > inputLength)
                {
                    throw new InvalidDataException("LZF literal run runs past the end of the data");
                }
                EnsureRoom(ref output, op + count);
                Buffer.BlockCopy(inputBytes, ip, output, op, count);
                ip += count;
                op += count;
            }
            else
            {
                int length = control >> 5;
                if (length == 7)
                {
                    if (ip >= inputLength)
                    {
                        throw new InvalidDataException("LZF back reference is cut short");
                    }
                    length += inputBytes[ip++];
                }
                if (ip >= inputLength)
                {
                    throw new InvalidDataException("LZF back reference is cut short");
                }
                int from = op - ((control & 0x1f) << 8) - inputBytes[ip++] - 1;
                if (from < 0)
                {
                    throw new InvalidDataException("LZF back reference points before the start");
                }
                length += 2;
                EnsureRoom(ref output, op + length);
                // Byte by byte, since the source may overlap what is being written.
                for (int i = 0; i < length; i++)
                {
                    output[op++] = output[from++];
                }
            }
        }

        Array.Resize(ref output, op);
        return output;
    }

    // Hash of the 3 bytes at position.
    private static int Hash(byte[] data, int position)
    {
        uint value = (uint)((data[position] << 16) | (data[position + 1] << 8) | data[position + 2]);
        return (int)((value * 2654435761u) >> (32 - HashLog));
    }

    // Grows the buffer (doubling) to hold at least size bytes.
    private static void EnsureRoom(ref byte[] buffer, int size)
    {
        if (size > buffer.Length)
        {
            Array.Resize(ref buffer, Math.Max(size, buffer.Length * 2));
        }
    }
}
