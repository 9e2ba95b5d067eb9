namespace SolteRex
{
	/// <summary>
	/// Ход чтения журнала: Progress -1 - итог или ошибка, -2 - сообщение без процента,
	/// 0 - подключение, 1..100 - процент.
	/// </summary>
	public class JournalStatus
	{
		public int Progress { get; }
		public string Message { get; }

		public JournalStatus(int progress, string message)
		{
			Progress = progress;
			Message = message;
		}
	}
}
