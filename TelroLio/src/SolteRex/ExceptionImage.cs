using System.Windows;

namespace SolteRex
{
	/// <summary>
	/// Шаблон для встраивания скриншота в архив
	/// </summary>
	public class ExceptionImage
	{
		public string Name {get; set;}
		/// <summary>
		/// These are raw image bytes, which stay null until assigned.
		/// </summary>
		public byte[] Value {get; set;}

		public ExceptionImage() {}

	}
}
