using System;

namespace SolteRex
{
	/// <summary>
	/// Блок DVN, страница 4 радиодатчиков LiVi (датчики 192-255); раскладка DeviceBlockDvnBase,
	/// 1024 байта.
	/// </summary>
	public class DeviceBlockDvn4 : DeviceBlockDvnBase
	{
		public DeviceBlockDvn4()
			: base(DeviceBlockBaseTyp.Dvn4)
		{
		}
	}
}
