/*
 * Task kinds, each tagged with an EnumText display label. FirmwareUpd is explicitly set to 0.
 */
namespace SolteRex
{
	public enum TaskType
	{
		[EnumText("Обновление ПО")]
		FirmwareUpd = 0,
		[EnumText("Очистка рабочих записей")]
		ClearJWork,
		[EnumText("Очистка сервисных записей")]
		ClearJService,

		[EnumText("Запись конфигурации")]
		BaseAllWrite,

		[EnumText("Чтение конфигурации")]
		BaseAllRead,

		[EnumText("Чтение версии ПО")]
		BaseVerRead,

		[EnumText("Очистка телеметрии")]
		ClearJTelem,

		[EnumText("Очистка координат")]
		ClearJCoord,

		[EnumText("Перезагрузить устройство")]
		DevReboot,

		/// <summary>
		/// Each member after FirmwareUpd counts up by one, so Unknown ends up as 9.
		/// </summary>
		[EnumText("Не известный")]
		Unknown
	}
}
