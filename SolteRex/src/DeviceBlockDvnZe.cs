using System;

namespace SolteRex
{
	/// <summary>
	/// Блок DVN расширителей зон Ze: протокол всегда Ze, за заголовком DeviceBlockDvnBase идут 15
	/// записей ZeDevice (24 + 870 байт, до 1024 байт - нули).
	/// </summary>
	public class DeviceBlockDvnZe : DeviceBlockDvnBase
	{
		// Записи Ze несут раздел ТМ (ZeRazTm)
		public bool IzZeRazTm { get; set; }

		public DeviceBlockDvnZe()
			: base(DeviceBlockBaseTyp.DvnZe)
		{
		}

		protected override void OnSetVerDevice()
		{
			base.OnSetVerDevice();

			IzZeRazTm = Ze != null;
		}
	}
}
