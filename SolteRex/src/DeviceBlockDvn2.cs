using System;

namespace SolteRex
{
	/// <summary>
	/// Блок DVN, страница 2 радиодатчиков LiVi (датчики 64-127); раскладка DeviceBlockDvnBase, 1024
	/// байта.
	/// </summary>
	public class DeviceBlockDvn2 : DeviceBlockDvnBase
	{
		public DeviceBlockDvn2()
			: base(DeviceBlockBaseTyp.Dvn2)
		{
		}
	}
}
