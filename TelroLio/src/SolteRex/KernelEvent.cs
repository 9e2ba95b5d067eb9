namespace SolteRex
{
	/// <summary>
	/// Explicit numbers keep these values stable if members are reordered.
	/// </summary>
	public enum KernelEvent
	{
		/// <summary>
		/// ошибка
		/// </summary>
		Error = 0,
		/// <summary>
		/// информация
		/// </summary>
		Info = 1,
		/// <summary>
		/// предупреждение
		/// </summary>
		Warning = 2,
		Blank = 3,
		/// <summary>
		/// Вопрос пользователю
		/// </summary>
		Question = 4
	}
}
