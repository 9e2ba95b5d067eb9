namespace SolteRex
{
	/// <summary>
	/// Итог маршрутизации датчика Риэлта; Unknown - команда не выполнена или ещё выполняется.
	/// </summary>
	public enum ReltaRouteState
	{
		[EnumText("Неизвестно")]
		Unknown,
		[EnumText("Маршрут добавлен")]
		CompleteAdd,
		[EnumText("Маршрут удалён")]
		CompleteRemove
	}

	/// <summary>
	/// Единица времени связи датчиков Риэлта в настройках программы.
	/// </summary>
	public enum ReltaTimeLink
	{
		MINUTE
	}

	/// <summary>
	/// Номер папки в AppConfig.FolderPaths. Места 0, 3 и 4 код называет числами
	/// (экспорт, импорт, сертификаты), место 0 - папка последнего открытого файла.
	/// </summary>
	public enum ConfigFolderPathKind
	{
		Default = 0,
		Keys = 1
	}

	/// <summary>
	/// Позиция в списке действия кнопки брелока; порядок задан элементами списка в XAML.
	/// </summary>
	public enum EActionLiviInternal
	{
		None = 0,
		Arm = 1,
		Out = 2,
		Ala = 3
	}

	/// <summary>
	/// Позиция в списке нажатия кнопки брелока; порядок задан элементами списка в XAML.
	/// </summary>
	public enum EStateLiviInternal
	{
		Short = 0,
		Long = 1,
		Double = 2
	}
}
