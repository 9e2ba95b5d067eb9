// Файлы программы зовут эти расширения, не подключая SLib.
global using SLib;
using System;
using System.Globalization;
using SolteRex;

namespace SLib
{
    /// <summary>
    /// Разбор текста, введённого пользователем или прочитанного из файлов.
    /// Неразбираемый текст даёт 0.
    /// </summary>
    public static class ExtensionString
    {
        public static uint ToUInt32Ex(this string s, int radix = 10)
        {
            try { return Convert.ToUInt32(s.Trim(), radix); }
            catch (Exception) { return 0; }
        }

        public static ushort ToUInt16Ex(this string s, int radix = 10)
        {
            try { return Convert.ToUInt16(s.Trim(), radix); }
            catch (Exception) { return 0; }
        }

        public static byte ToByteEx(this string s, int radix = 10)
        {
            try { return Convert.ToByte(s.Trim(), radix); }
            catch (Exception) { return 0; }
        }

        public static int ToIntEx(this string s, int radix = 10)
        {
            try { return Convert.ToInt32(s.Trim(), radix); }
            catch (Exception) { return 0; }
        }

        /// <summary>Дробная часть отделяется точкой или запятой: "1,5" и "1.5" - 1.5.</summary>
        public static double ToDoubleEx(this string s)
        {
            double.TryParse(s?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double v);
            return v;
        }

        public static float ToFloatEx(this string s)
        {
            return (float)s.ToDoubleEx();
        }

        public static string[] SplitEx(this string s, string separator)
        {
            return s.Split(separator);
        }

        /// <summary>
        /// Текст между start и end, начиная поиск с index; index ставится за end.
        /// null, если start или end не найдены.
        /// </summary>
        public static string GetBetween(this string s, string start, string end, ref int index)
        {
            int b = s.IndexOf(start, index, StringComparison.Ordinal);
            if (b < 0) return null;
            b += start.Length;
            int e = s.IndexOf(end, b, StringComparison.Ordinal);
            if (e < 0) return null;
            index = e + end.Length;
            return s.Substring(b, e - b);
        }

        /// <summary>Текст после start до конца строки; null, если start не найден.</summary>
        public static string GetAfter(this string s, string start, ref int index)
        {
            int b = s.IndexOf(start, index, StringComparison.Ordinal);
            if (b < 0) return null;
            index = s.Length;
            return s.Substring(b + start.Length);
        }

        /// <summary>Есть ли текст: не null и не одни пробелы.</summary>
        public static bool IsValid(this string s)
        {
            return !string.IsNullOrWhiteSpace(s);
        }
    }

    public static class ExtensionInteger
    {
        public static string ToStringEx(this int value, int radix = 10)
        {
            return Convert.ToString(value, radix);
        }

        public static string ToStringEx(this uint value, int radix = 10)
        {
            return Convert.ToString((long)value, radix);
        }
    }

    public static class ExtensionDateTime
    {
        /// <summary>
        /// TimeStampFormat знает один формат, DateTimeShort: "05/03/24 13:07:00" (дд/мм/гг чч:мм:сс).
        /// </summary>
        public static string ToStringEx(this DateTime value, TimeStampFormat format)
        {
            return value.ToString("dd'/'MM'/'yy HH':'mm':'ss", CultureInfo.InvariantCulture);
        }
    }

    public static class ExtensionObject
    {
        /// <summary>Число из Tag элемента (число или текст); иначе 0.</summary>
        public static uint ToUInt32Ex(this object value)
        {
            return value == null ? 0 : value.ToString().ToUInt32Ex();
        }
    }
}
