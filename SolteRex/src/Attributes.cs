using System;
using System.Reflection;

namespace SolteRex
{
	/// <summary>
	/// Текст элемента перечисления для показа пользователю; этот же текст код сравнивает
	/// со строками настроек и элементами списков, поэтому менять его нельзя.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class EnumTextAttribute : Attribute
	{
		public string Text { get; }

		public EnumTextAttribute(string text)
		{
			Text = text;
		}
	}

	public static class Attributes
	{
		/// <summary>
		/// Текст из EnumText. Синонимы (элементы с тем же значением) делят текст первого
		/// помеченного элемента. Элемент без атрибута и значение вне перечисления дают
		/// обычное ToString(): имя элемента или число.
		/// </summary>
		public static string ToText(this Enum value)
		{
			foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				if (!value.Equals(field.GetValue(null))) continue;
				EnumTextAttribute attr = field.GetCustomAttribute<EnumTextAttribute>();
				if (attr != null) return attr.Text;
			}
			return value.ToString();
		}

		public static string ToText<T>(T value) where T : Enum
		{
			return ToText((Enum)value);
		}
	}
}
