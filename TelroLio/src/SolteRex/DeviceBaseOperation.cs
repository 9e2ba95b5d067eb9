/*
 * Lists device operations as an enum. Values follow declaration order, so Unknow is 0 and the
 * default value, Read is 1 and Write is 2.
 */
namespace SolteRex
{
	public enum DeviceBaseOperation
	{
		Unknow,
		Read,
		Write,
		Restart,
		WriteLinkPass,
		RelayActivate,
		RelayDeactivate,
		RelayPulse,
		Factory,
		KeysSecretWriteStart,
		KeysSecretWriteFinalize,
		RefreshSensors,
		WriteRs485,
		Command,
		WriteRele,
		KtsVibroTest,
		WriteLogConfig,
		ReadSibAnalogIn,
		GuardOn,
		GuardOff,
		WriteSn,
		RefreshNets,
		ReadSibAnalogIn2,
		RefreshBalance,
		RefreshStiSrv,
		RefreshNavi,
		RefreshRcd,
		RefreshPower,
		RefreshExDs18,
		RefreshIns,
		RefreshOuts,
		RefreshLls,
		RefreshBluetooth,
		RefreshCan,
		RefreshCanlog,
		RefreshTamper,
		RefreshShl,
		RefreshTemp,
		AkbHoursGet,
		AkbHoursSet,
		ReadTelemExDiag,
		SyncTime,
		RefreshVersion,
		RefreshZe,
		RefreshEth,
		RefreshWiFi,
		/// <summary>
		/// NULL is the last member. Inserting a member anywhere above it shifts every later
		/// implicit value, including NULL's.
		/// </summary>
		NULL
	}
}
