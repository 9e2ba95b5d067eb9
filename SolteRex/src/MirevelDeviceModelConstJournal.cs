namespace SolteRex
{
	/// <summary>
	/// Журнал прибора: название (например "Рабочие записи") и номер банка памяти,
	/// из которого он читается.
	/// </summary>
	public class MirevelDeviceModelConstJournal
	{
		public string Name { get; }
		public byte Bank { get; }

		public MirevelDeviceModelConstJournal(string name, byte bank)
		{
			Name = name;
			Bank = bank;
		}
	}
}
