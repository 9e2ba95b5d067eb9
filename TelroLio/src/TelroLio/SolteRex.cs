/*
 * A main menu callback that takes one MainMenuOperation, whose values run from ConnectPcn = 0 to
 * SearchKey = 10.
 */
using SolteRex;

namespace TelroLio
{
	public delegate void MainMenuHandler(MainMenuOperation operation);

	public enum MainMenuOperation
	{
		ConnectPcn,
		DisconnectPcn,
		Exit,
		Config,
		About,
		AddNew,
		Import,
		TasksRun,
		TasksStop,
		SearchDev,
		SearchKey
	}
}
