namespace SolteRex
{
	/// <summary>
	/// Строка журнала событий прибора для показа и экспорта. Counter пишется перед
	/// временем только при PrependCounter.
	/// </summary>
	public class JournalLogEvent
	{
		public int Index { get; set; }
		public string Counter { get; set; }
		public bool PrependCounter { get; set; }
		public string Time { get; set; }
		public string Text { get; set; }
		public string Gps { get; set; }
	}
}
