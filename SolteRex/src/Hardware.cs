using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using HidSharp;

namespace SolteRex
{
/// <summary>
/// Какие приборы подключены к компьютеру: USB HID приборы MIREVEL и COM-порты (среди них виртуальные COM-порты USB).
/// </summary>
public static class Hardware
{
	/// <summary>
	/// Пути USB HID устройств, производитель которых - MIREVEL.
	/// </summary>
	public static List<string> GetListMirevelUsb()
	{
		var list = new List<string>();
		foreach (HidDevice dev in DeviceList.Local.GetHidDevices())
		{
			try
			{
				if (dev.GetManufacturer().IndexOf("MIREVEL", StringComparison.OrdinalIgnoreCase) >= 0)
					list.Add(dev.DevicePath);
			}
			catch (Exception)
			{
				// устройство не отдаёт строку производителя - не наше
			}
		}
		return list;
	}

	/// <summary>
	/// Имена COM-портов системы.
	/// </summary>
	public static List<string> GetListMirevelUsbVirtCom()
	{
		return SerialPort.GetPortNames().ToList();
	}
}
}
