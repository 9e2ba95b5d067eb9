/*
 * Builds the device import types from the supported device list and fills each with serials read
 * from a devices XML file. The constructor makes two lists: ImportTypeList pairs three device
 * kinds with the type names expected in the file, and ImportTypeListFromServer holds one entry per
 * supported device. Path must be set before LoadDevicesXml is called. Each listitem whose Type
 * attribute matches an entry in ImportTypeList adds its DeviceID to that entry as an ImportSerial.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SolteRex
{
	/// <summary>
	/// Класс инкапсулирует проверенный список типов устройств из devices.xml (список с именами устройств)
	/// </summary>
	public class ImportConfig
	{
		#region DECLARATIONS

		private XmlDocument _docDevices;
		public string Path;
		public List<string> Filters;
		public List<ImportType> ImportTypeList;
		public List<ImportType> ImportTypeListFromServer;

		public int ImportTotal;
		public int ImportErr;
		public XmlNodeList NodeList;

		#endregion // DECLARATIONS

		#region CONSTRUCTOR

		public ImportConfig()
		{
			ImportTypeList = new List<ImportType>();
			ImportTypeListFromServer = new List<ImportType>();
			foreach ( var cur in ThisAppSupportedDevices.GetAlone())
			{
				if (cur == MirevelDeviceTyp.Miraj4v2)
				{
					ImportTypeList.Add(new ImportType("SPI.Miraj.M4.03", cur));
				}
				if (cur == MirevelDeviceTyp.Miraj8v2)
				{
					ImportTypeList.Add(new ImportType("SPI.Miraj.M8.03", cur));
				}
				if (cur == MirevelDeviceTyp.Terra4)
				{
					ImportTypeList.Add(new ImportType("SPI.Miraj.T4.02", cur));
				}
				// Imported from servers
				ImportTypeListFromServer.Add(new ImportType("", cur));
			}
		}

		#endregion // CONSTRUCTOR

		#region ACTION

		public void LoadDevicesXml()
		{
			// Reload counters
			ImportTotal = 0;
			// Both counters are reset to zero on every load, even when the load then fails.
			ImportErr = 0;

			_docDevices = new XmlDocument();
			NodeList = null;

			try
			{
				// If loading fails, an error is shown and NodeList stays null, so callers can tell
				// the load did not complete.
				_docDevices.Load(Path);

			}
			catch (Exception ex)
			{
				// Обработка файла перекрывается исключением.
				WindowMessageBox.ShowError("Загрузка списка устройств из " + "devices.xml" +
					" не завершена: " + ex.Message);
				return;
			}
			// select all nodes from which search will begin:
			NodeList = _docDevices.SelectNodes("list/listitem");
			if (NodeList == null)
			{
				WindowMessageBox.ShowError("Ошибка загрузки списка устройств из " + "devices.xml" +
					", не найден список " + "list/listitem");
				return;
			}

			// Clear before scanning
			foreach (var curType in ImportTypeList)
			{
				// Clearing first means a repeated load replaces the serials instead of adding to
				// them.
				curType.ImportSerialList.Clear();
			}
			// select all nodes with the desired Attribute:

			foreach (XmlNode curNode in NodeList)
			{
				var curAttrData = (XmlAttribute)curNode.Attributes.GetNamedItem("Type");
				// Level 1
				foreach (var curType in ImportTypeList)
				{
					// The break below means a listitem is matched to at most one type: the first
					// whose name equals its Type attribute.
					if (curAttrData != null && curAttrData.Value == curType.Type)
					{
						// Level 2
						XmlNode idNode = curNode.SelectSingleNode("var[@name=\"DeviceID\"]");
						if (idNode == null)
						{
							Program.TraceMod(DebugLevel.Warning, "Import", ("Импорт из devices.xml - не обнаружено параметра DeviceID."));
							// A listitem without DeviceID is skipped with a warning and adds no
							// serial.
							break;
						}
						var id = idNode.InnerText.ToUInt32Ex(10);
						// The serial is the decimal form of the parsed number, not the raw node
						// text.
						var curSerial = id.ToString();

						curType.ImportSerialList.Add(new ImportSerial(curSerial, curType.Typ));
						break;
					}
				}
			}
		}

		#endregion // ACTION
	}

	public class ImportType
	{
		public string Type; // основное имя устройства
		public MirevelDeviceTyp Typ; // 1:1 чтобы перевести к Type
		public List<ImportSerial> ImportSerialList;
		public ImportType(string type, MirevelDeviceTyp typ)
		{
			Type = type;
			Typ = typ;
			ImportSerialList = new List<ImportSerial>();
		}
	}
	public class ImportSerial
	{
		public string Serial; // серийный номер или Id устройства
		public MirevelDeviceTyp Typ;
		public ImportSerial(string serial, MirevelDeviceTyp typ)
		{
			Serial = serial;
			Typ = typ;
		}
	}
}
