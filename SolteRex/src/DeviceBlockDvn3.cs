using System;

namespace SolteRex
{
	/// <summary>
	/// Блок DVN, страница 3 радиодатчиков LiVi (датчики 128-191); раскладка DeviceBlockDvnBase,
	/// 1024 байта.
	/// </summary>
	public class DeviceBlockDvn3 : DeviceBlockDvnBase
	{
		public DeviceBlockDvn3()
			: base(DeviceBlockBaseTyp.Dvn3)
		{
		}
	}
}
