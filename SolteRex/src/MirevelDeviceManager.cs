using System;
using System.Collections.Generic;
using System.IO;

namespace SolteRex
{
    /// <summary>
    /// Список приборов программы. Каждый прибор хранится в своём файле devices/[серийный номер].xml
    /// в папке программы (MirevelDeviceModel.Save); при создании менеджера список читается из этих файлов.
    /// Список упорядочен по серийному номеру.
    /// </summary>
    public class MirevelDeviceManager
    {
        private const string XML_DIR_NAME = "devices";

        public List<MirevelDeviceModel> Models { get; }

        /// <summary>
        /// Прибор, выбранный в дереве (для прибора внутри прибора - сам прибор верхнего уровня).
        /// </summary>
        public MirevelDeviceModel Current { get; set; }

        /// <summary>
        /// Приборы, выбранные в дереве одновременно, и тот из них, чьи вкладки показаны.
        /// </summary>
        public List<MirevelDeviceModel> ModelsMultiSti { get; }
        public MirevelDeviceModel CurrentMultiSti { get; set; }

        /// <summary>
        /// Конфигуратор запущен из Администратора: добавлять приборы нельзя. Ставит программа при запуске.
        /// </summary>
        public bool IsRunFromAdministrator { get; set; }

        public MirevelDeviceManager()
        {
            Models = new List<MirevelDeviceModel>();
            ModelsMultiSti = new List<MirevelDeviceModel>();

            string dir = Path.Combine(SLibX.DirName, XML_DIR_NAME);
            if (Directory.Exists(dir))
            {
                foreach (string file in Directory.GetFiles(dir, "*.xml"))
                {
                    // A file that does not deserialize is skipped (Xmler traces the reason).
                    MirevelDeviceModel model = (MirevelDeviceModel)Xmler.LoadSerialize(file, typeof(MirevelDeviceModel));
                    if (model == null) continue;
                    // Blocks the type has gained since the file was written are created with factory
                    // values; the file is then rewritten.
                    if (model.ProcessAfterDeserialize()) model.Save();
                    Models.Add(model);
                }
            }
            Models.Sort();
            UpdateConnectTyp();
        }

        public MirevelDeviceModel Search(UInt32 serial)
        {
            foreach (MirevelDeviceModel model in Models)
            {
                if (model.Serial == serial) return model;
            }
            return null;
        }

        /// <summary>
        /// Новый прибор с заводской конфигурацией данного типа (ещё не читавшийся из прибора).
        /// </summary>
        public MirevelDeviceModel Add(MirevelDeviceTyp typ, UInt32 serial, bool isSave, bool isShowError)
        {
            MirevelDeviceModel model = new MirevelDeviceModel(typ, serial);
            model.TreeStructure = new DeviceTreeStructure();
            model.ReleGroup = new DeviceReleGroup();
            if (model.Config.BlockRelays2 != null) model.ReleGroup2 = new DeviceReleGroup();
            // Приборы "Сибирь" - с двумя модулями в слотах 129 и 130.
            if (MirevelDevices.IsSiberia(typ))
            {
                model.AddOrReplaceModule(MirevelDeviceTyp.ET01, 129);
                model.AddOrReplaceModule(MirevelDeviceTyp.ET01, 130);
            }
            model.ModelWasNeverRead = true;
            return Add(model, isSave, isShowError);
        }

        /// <summary>
        /// Добавляет готовую модель (из шаблона, импорта). Прибор с тем же серийным номером уже в
        /// списке - модель не добавляется, возвращается null (с сообщением, если isShowError).
        /// isSave - сразу записать файл прибора.
        /// </summary>
        public MirevelDeviceModel Add(MirevelDeviceModel model, bool isSave, bool isShowError)
        {
            if (Search(model.Serial) != null)
            {
                if (isShowError) WindowMessageBox.ShowError(model.ToString() + " уже есть в списке приборов");
                return null;
            }

            Models.Add(model);
            Models.Sort();
            UpdateConnectTyp();

            if (isSave) model.Save();
            return model;
        }

        /// <summary>
        /// Убирает прибор из списка и удаляет его файл.
        /// </summary>
        public void Delete(UInt32 serial)
        {
            MirevelDeviceModel model = Search(serial);
            if (model == null) return;

            Models.Remove(model);
            ModelsMultiSti.Remove(model);
            if (Current == model) Current = null;
            if (CurrentMultiSti == model) CurrentMultiSti = null;
            // Фоновый опрос прибора по этому флагу прекращается.
            model.IsDeviceDeleted = true;

            Files.DeleteFile(model.GetDeviceFileName());
        }

        public void Save()
        {
            foreach (MirevelDeviceModel model in Models)
            {
                model.Save();
            }
        }

        /// <summary>
        /// Канал связи и его параметры из настроек программы (Program.Config) - во все приборы.
        /// </summary>
        public void UpdateConnectTyp()
        {
            AppConfig cfg = Program.Config;
            DeviceConnectTyp connectTyp = DeviceConnectTyp.None;
            foreach (DeviceConnectTyp typ in Enum.GetValues(typeof(DeviceConnectTyp)))
            {
                if (typ.ToText() == cfg.ConnectTypStr)
                {
                    connectTyp = typ;
                    break;
                }
            }

            foreach (MirevelDeviceModel model in Models)
            {
                model.ConnectTyp = connectTyp;
                model.Rs232Port = cfg.Rs232Connect.Port;
                model.Rs232Baudrate = cfg.Rs232Connect.Baudrate;
                model.ModemPort = cfg.ModemConnect.Port;
                model.ModemBaudrate = cfg.ModemConnect.Baudrate;
                model.ModemInitString = cfg.ModemConnect.InitString;
                model.TcpAddress = cfg.TcpConnect.Address;
                model.TcpPort = cfg.TcpConnect.Port;
                model.DrasarenBaseAddr = cfg.DrasarenBaseAddress;
                model.DrasarenCert = cfg.DrasarenCert;
            }
        }

        /// <summary>
        /// Приборы на сервере ПЦН держат одно общее соединение (AttachedConnectPcn): если оно
        /// подключено хотя бы у одного прибора, сервер подключен для всех.
        /// </summary>
        public void UpdatePcnConnected()
        {
            bool isConnected = false;
            foreach (MirevelDeviceModel model in Models)
            {
                if (model.AttachedConnectPcn != null && model.AttachedConnectPcn.IsConnected) isConnected = true;
            }

            foreach (MirevelDeviceModel model in Models)
            {
                model.IsPcnConnected = isConnected;
            }
        }

        /// <summary>
        /// Прибор найден (isCreate) или потерян на виртуальном COM-порту USB (MirevelDeviceManagerUsbVirtCom.Callback):
        /// прибор списка с типом и серийным номером из версии соединения берёт соединение или отдаёт его.
        /// Возвращает этот прибор, чтобы дерево обновило его строку; null - такого прибора в списке нет.
        /// </summary>
        public MirevelDeviceModel UsbDeviceChanged(bool isCreate, MirevelDeviceConnect connect)
        {
            MirevelDeviceModel model = Search(connect.Version.Serial);
            if (model == null || model.Typ != connect.Version.Typ) return null;
            model.AttachedConnectUsb = isCreate ? connect : null;
            model.OnlineUsb = isCreate ? MirevelOnline.Usb : MirevelOnline.Offline;
            return model;
        }
    }
}
