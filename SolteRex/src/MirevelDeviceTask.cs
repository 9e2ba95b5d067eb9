namespace SolteRex
{
	/// <summary>
	/// Задача для прибора (обновление ПО, очистка журналов и т.п.) и её итог.
	/// TaskError: 1 - выполнена, меньше 0 - ошибка, 0 - нет итога;
	/// TaskActiveState не 0 - выполняется.
	/// </summary>
	public class MirevelDeviceTask
	{
		public TaskType TaskTyp { get; set; }
		public int TaskIndex { get; set; }
		public bool TaskIsEnabled { get; set; }
		public int TaskError { get; set; }
		public int TaskActiveState { get; set; }
		public string TaskStatus { get; set; } = "";
		public string TaskTimestamp { get; set; } = "";
		public string TaskParam1 { get; set; } = "";

		public MirevelDeviceTask()
		{
		}

		public MirevelDeviceTask(TaskType typ)
		{
			TaskTyp = typ;
		}
	}
}
