/*
 * A journal command callback carrying an rs485Adr int, an operation and untyped data.
 */
namespace SolteRex
{
	public delegate void JournalCommandControlHandler(int rs485Adr, JournalCommandControlOperation oper, object data);

	public enum JournalCommandControlOperation
	{
		Unknow,
		ReadJournal,
		DeleteJournal,
		ExportJournal
	}
}
