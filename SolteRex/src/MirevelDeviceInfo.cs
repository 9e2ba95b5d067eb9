namespace SolteRex
{
	/// <summary>
	/// Элемент списка типов приборов: показывается названием прибора, по которому
	/// MirevelDevices.GetTyp находит тип обратно.
	/// </summary>
	public class MirevelDeviceInfo
	{
		public MirevelDeviceTyp Typ { get; }

		public MirevelDeviceInfo(MirevelDeviceTyp typ)
		{
			Typ = typ;
		}

		public override string ToString()
		{
			return MirevelDevices.GetDesc(Typ);
		}
	}
}
