using System;

namespace SolteRex
{
	/// <summary>
	/// 8-байтный номер ключа Touch Memory (1-Wire ROM) или код пользователя в том же поле.
	/// Value64 и Buffer - одно и то же число, младший байт первым.
	/// Текст ключа (формат 0) - 16 шестнадцатеричных цифр, байты по порядку буфера.
	/// Текст пароля или кода сенсорной клавиатуры (формат 1) - десятичное число в тех же
	/// 8 байтах, поэтому код не может начинаться с нуля; пустой буфер дает пустую строку.
	/// </summary>
	public class DallasRomId
	{
		private const int SIZE = 8;
		private const int TOUCH_CODE_DIGITS = 4;

		private byte[] _buffer;

		public byte[] Buffer
		{
			get { return _buffer; }
			set { _buffer = value; }
		}

		public UInt64 Value64
		{
			get { return ToValue(_buffer, 0); }
			set { _buffer = ToBuffer(value); }
		}

		public DallasRomId()
		{
			_buffer = new byte[SIZE];
		}

		public DallasRomId(UInt64 value)
		{
			_buffer = ToBuffer(value);
		}

		private static byte[] ToBuffer(UInt64 value)
		{
			byte[] b = new byte[SIZE];
			Mem.PutByte64(b, 0, value, Endianess.Little);
			return b;
		}

		private static UInt64 ToValue(byte[] buffer, int offset)
		{
			UInt64 v = 0;
			for (int i = SIZE - 1; i >= 0; i--)
				v = (v << 8) | buffer[offset + i];
			return v;
		}

		// Сенсорной клавиатурой вместо ключа вводят 4-значный код.
		private static bool IsTouchKeyboard(MirevelDeviceTyp typ)
		{
			return typ == MirevelDeviceTyp.MirevelSoftKb || typ == MirevelDeviceTyp.MirevelC5;
		}

		private static bool IsDigits(string text)
		{
			foreach (char c in text)
				if (c < '0' || c > '9') return false;
			return true;
		}

		private static bool IsHexDigits(string text)
		{
			foreach (char c in text)
				if (!Uri.IsHexDigit(c)) return false;
			return true;
		}

		/// <summary>
		/// format 0 - 16 шестнадцатеричных цифр, format 1 - десятичный код.
		/// </summary>
		public static string KeyToStr(byte[] buffer, int offset, int format)
		{
			if (format == 1)
			{
				UInt64 v = ToValue(buffer, offset);
				return v == 0 ? "" : v.ToString();
			}
			return Conv.BufferToAscii(buffer.AsSpan(offset, SIZE).ToArray());
		}

		/// <summary>
		/// Обратное к KeyToStr; пустой текст дает нулевой буфер.
		/// </summary>
		public static byte[] TextToKey(string text, int format = 0)
		{
			if (text.Length == 0) return new byte[SIZE];
			if (format == 1) return ToBuffer(UInt64.Parse(text));

			byte[] b = new byte[SIZE];
			for (int i = 0; i < SIZE; i++)
				b[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
			return b;
		}

		/// <summary>
		/// Буфер ключа прибора с сенсорной клавиатурой хранит код, а не номер ключа.
		/// </summary>
		public static bool IsKeyTouchKeyboardCode(byte[] buffer, MirevelDeviceTyp typ)
		{
			if (!IsTouchKeyboard(typ)) return false;
			UInt64 v = ToValue(buffer, 0);
			return v != 0 && v < 10000;
		}

		public static bool IsKeyTouchKeyboardString(string text, MirevelDeviceTyp typ)
		{
			return IsTouchKeyboard(typ) && text.Length == TOUCH_CODE_DIGITS && IsDigits(text);
		}

		/// <summary>
		/// Пароль: только цифры, без ведущего нуля, помещается в 8 байт. Пробелы по краям
		/// убираются из text. Пустой пароль допустим (очищает запись).
		/// </summary>
		public static bool CheckPassword(ref string text)
		{
			text = text.Trim();
			if (text.Length == 0) return true;
			UInt64 v;
			return IsDigits(text) && text[0] != '0' && UInt64.TryParse(text, out v);
		}

		/// <summary>
		/// Ключ: 16 шестнадцатеричных цифр; пробелы из text убираются, буквы становятся
		/// заглавными. Для сенсорной клавиатуры - код из 4 цифр без ведущего нуля.
		/// Пустой текст допустим (очищает запись).
		/// </summary>
		public static bool CheckKey(ref string text, MirevelDeviceTyp typ)
		{
			text = text.Replace(" ", "").ToUpperInvariant();
			if (text.Length == 0) return true;
			if (IsTouchKeyboard(typ))
				return IsKeyTouchKeyboardString(text, typ) && text[0] != '0';
			return text.Length == SIZE * 2 && IsHexDigits(text);
		}
	}
}
