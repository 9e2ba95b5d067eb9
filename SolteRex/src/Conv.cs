using System;
using System.Globalization;
using System.Text;

namespace SolteRex
{
    /// <summary>
    /// Преобразования: байты в шестнадцатеричный текст и обратно, числа в текст.
    /// </summary>
    public static class Conv
    {
        /// <summary>
        /// Кодировка строк прибора и текстовых файлов программы: Windows-1251 (кириллица).
        /// </summary>
        public static readonly Encoding DeviceEncoding;

        static Conv()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            DeviceEncoding = Encoding.GetEncoding(1251);
        }

        /// <summary>Байты в текст: 05 A3 -> "05A3" (или "05 A3" с separator " ").</summary>
        public static string BufferToAscii(byte[] buffer, string separator = "")
        {
            return BitConverter.ToString(buffer).Replace("-", separator);
        }

        /// <summary>
        /// Шестнадцатеричный текст в байты; пробелы между байтами допускаются.
        /// Испорченный текст даёт пустой массив.
        /// </summary>
        public static byte[] AsciiToBuffer(string text)
        {
            try { return Convert.FromHexString(text.Replace(" ", "")); }
            catch (FormatException) { return new byte[0]; }
        }

        public static string DoubleToStr(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
