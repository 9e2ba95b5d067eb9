namespace SolteRex
{
	/// <summary>
	/// Версия ПО прибора из блока версии: старший.младший.литера, номер сборки (base)
	/// и ревизии платы, ПО и процессора. Тип прибора на запись версии не влияет.
	/// </summary>
	public class MirevelDeviceVersion
	{
		private readonly byte _hi, _lo, _lit, _base, _hwRev, _swRev, _procRev;

		public MirevelDeviceVersion(MirevelDeviceTyp typ, byte hi, byte lo, byte lit, byte baseVer, byte hwRev, byte swRev, byte procRev)
		{
			_hi = hi;
			_lo = lo;
			_lit = lit;
			_base = baseVer;
			_hwRev = hwRev;
			_swRev = swRev;
			_procRev = procRev;
		}

		/// <summary>
		/// "1.5.3.12"; с withRevisions и ненулевыми ревизиями добавляется " r2.0.1"
		/// (плата.ПО.процессор).
		/// </summary>
		public string ToStringCompact(bool withRevisions)
		{
			string s = _hi + "." + _lo + "." + _lit + "." + _base;
			if (withRevisions && (_hwRev != 0 || _swRev != 0 || _procRev != 0))
				s += " r" + _hwRev + "." + _swRev + "." + _procRev;
			return s;
		}
	}
}
