/*
 * Declares a callback that receives a WindowProcess, plus four message kinds numbered from Error =
 * 0 through Blank = 3.
 */
using System.Windows;

namespace SolteRex
{
	public delegate void WindowProcessCallback(WindowProcess window);

	public enum WindowProcessMessageTyp
	{
		Error,
		Warning,
		Info,
		Blank
	}
}
