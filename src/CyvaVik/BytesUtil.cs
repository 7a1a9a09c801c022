using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CyvaVik
{
    /// <summary>
    /// Byte helpers of the social link: emptiness checks, values read in machine byte order (as
    /// BitConverter writes them) and byte arrays cut or built.
    /// </summary>
    public static class BytesUtil
    {
        public static bool ArrayIsNullOrEmpty<T>(T[] array)
        {
            return array == null || array.Length == 0;
        }

        public static bool ListIsNullOrEmpty<T>(List<T> list)
        {
            return list == null || list.Count == 0;
        }

        /// <summary>
        /// Reads a T at index and moves index past it.
        /// </summary>
        public static T Read<T>(byte[] bytes, ref int index) where T : struct
        {
            T value = MemoryMarshal.Read<T>(bytes.AsSpan(index));
            index += Unsafe.SizeOf<T>();
            return value;
        }

        /// <summary>
        /// The ints one after another, 4 bytes each.
        /// </summary>
        public static byte[] ToBytes(List<int> values)
        {
            var bytes = new List<byte>(values.Count * sizeof(int));
            foreach (int value in values)
            {
                bytes.AddRange(BitConverter.GetBytes(value));
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// A copy of the bytes from start to the end.
        /// </summary>
        public static byte[] ToBytes(byte[] bytes, int start)
        {
            return bytes.AsSpan(start).ToArray();
        }

        /// <summary>
        /// A copy of length bytes from start.
        /// </summary>
        public static byte[] ToBytes(byte[] bytes, int start, int length)
        {
            return bytes.AsSpan(start, length).ToArray();
        }
    }
}
