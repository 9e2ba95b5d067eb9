/*
 * A tree selection callback that passes the model, the item kind, an int adr and a
 * multiple-selection flag. The file also declares the tree's menu operations.
 */
using SolteRex;

namespace TelroLio
{
	public delegate void DeviceTreeSelectionChangedHandler(MirevelDeviceModel model, DeviceTreeItemTyp itemType, int adr, bool isMultipleSel);

	/// <summary>
	/// Values follow declaration order from AddDevice = 0 to TreeExpand = 42. Inserting a member
	/// renumbers every member after it.
	/// </summary>
	public enum DeviceTreeMenuOperation
	{
		AddDevice,
		AddRazdel,
		AddSlot,
		AddRcd,
		WriteBase,
		WriteBaseRazdel,
		WriteBasePkp,
		ReadBase,
		ReadBaseRazdel,
		ReadBasePkp,
		WriteInterface,
		WriteGroupRele,
		MakeMaster,
		Delete,
		DeleteSti,
		DeleteRazdel,
		DeleteRcd,
		DeleteSlot,
		PropView,
		PropViewSti,
		PropViewRazdel,
		WriteSoft,
		WriteSoftAsSti,
		ReadTemplate,
		ReadTemplateSti,
		ReadTemplateRazdel,
		ReadTemplateRcd,
		WriteTemplate,
		WriteTemplateSti,
		WriteTemplateRazdel,
		WriteTemplateRcd,
		Restart,
		Factory,
		ResetPass,
		Command,
		CommandSti,
		CommandRazdel,
		CommandRcd,
		CommandSlot,
		RefreshPcnState,
		SyncTimeByReqest,
		TreeCollapse,
		TreeExpand
	}
}
