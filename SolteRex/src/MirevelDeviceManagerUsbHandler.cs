namespace SolteRex
{
	/// <summary>
	/// Reports a device found (isCreate) or lost by a USB device manager; data is its MirevelDeviceConnect.
	/// </summary>
	public delegate void MirevelDeviceManagerUsbHandler(object sender, bool isCreate, object data, UsbAuthType authMethod);
}
