using System;
using System.Collections.ObjectModel;

namespace SolteRex
{
	/// <summary>
	/// Отсчеты статистики радиоканала за один час [DtBeg, DtEnd), по возрастанию времени.
	/// </summary>
	public class RadioStatisticHour
	{
		public DateTime DtBeg { get; set; }
		public DateTime DtEnd { get; set; }
		public ObservableCollection<RadioStatisticSample> RadioStatColl { get; } = new ObservableCollection<RadioStatisticSample>();
	}
}
