using System;

namespace SolteRex
{
    /// <summary>
    /// Операции с массивами байт.
    /// </summary>
    public static class Mem
    {
        /// <summary>Массивы равны по длине и содержимому.</summary>
        public static bool Compare(byte[] a, byte[] b)
        {
            return a.AsSpan().SequenceEqual(b);
        }

        /// <summary>Копирует src в начало dst, сколько поместится.</summary>
        public static void Copy(byte[] dst, byte[] src)
        {
            Array.Copy(src, dst, Math.Min(src.Length, dst.Length));
        }

        public static void Copy(byte[] dst, int dstIndex, byte[] src, int srcIndex, int length)
        {
            Array.Copy(src, srcIndex, dst, dstIndex, length);
        }

        public static byte[] Clone(byte[] src)
        {
            return (byte[])src.Clone();
        }

        /// <summary>
        /// Новый массив на cut байт короче (отрицательный cut удлиняет нулями).
        /// </summary>
        public static byte[] Resize(byte[] src, int cut)
        {
            var dst = (byte[])src.Clone();
            Array.Resize(ref dst, src.Length - cut);
            return dst;
        }

        /// <summary>Пишет 64-битное значение в buffer с позиции index.</summary>
        public static void PutByte64(byte[] buffer, int index, ulong value, Endianess endianess)
        {
            for (int i = 0; i < 8; i++)
            {
                int shift = endianess == Endianess.Little ? 8 * i : 8 * (7 - i);
                buffer[index + i] = (byte)(value >> shift);
            }
        }
    }
}
