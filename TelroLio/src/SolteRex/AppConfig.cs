/*
 * Holds the application's settings as an XML-serializable object whose root element is named
 * "Application". The constructor gives every setting a default, including the connection objects
 * and window preferences. When the file is read with XmlSerializer, the public parameterless
 * constructor runs first, so any setting missing from the XML keeps its default. ConnectTypStr is
 * the only member with logic: its setter ignores null and passes any other value through
 * MirevelDeviceConnect.CheckChannelNamesValid before storing it.
 */
#region Using directives

using System;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

#endregion

namespace SolteRex
{
    #region AppConfig

    /// <summary>
    /// XmlSerializer writes the public fields and read/write properties below; the const members
    /// are not written, because constants are not instance data.
    /// </summary>
    [XmlRoot("Application")]
    public class AppConfig
    {
        #region Special

        /// <summary>
        /// A public field, not a property, but XmlSerializer still writes it; it is not set in the
        /// constructor, so it defaults to 0.
        /// </summary>
        public int Debug;
        /// <summary>
        /// These seven index constants take the values 0 through 6; nothing in this class reads
        /// them.
        /// </summary>
        public const int PATH_IDX_EXPORT_JOURNAL   = 0;
        public const int PATH_IDX_EXPORT_KEYS      = 1;
        public const int PATH_IDX_IMPORT_KEYS      = 2;
        public const int PATH_IDX_IMPORT_CONFIG    = 3;
        public const int PATH_IDX_CONNECT_SERVER   = 4;
        public const int PATH_IDX_EXPORT_SENS_STAT = 5;
        public const int PATH_IDX_IMPORT_SENS_STAT = 6;

        /// <summary>
        /// Holds ConnectTypStr and is written only through that property's setter, so it always
        /// holds a value that CheckChannelNamesValid has returned.
        /// </summary>
        private String _connectTypStr;

        #endregion

        #region Pref

        public String   SbinPath      { get; set; }
        public Int32    DeviceIOAttempts { get; set; }
        public Int32    SmartIO       { get; set; }
        public String   Version       { get; set; }

        public ObservableCollection<String> FolderPaths { get; set; }

        public String NewsEnable      { get; set; }
        public String HelpAreaDisable { get; set; }

        public String ConnectTypStr 
        {
            get  { return _connectTypStr; }
            // A null assignment does nothing, so the earlier value stays; for example, the
            // constructor's COM default survives a null. Any other value is replaced by whatever
            // CheckChannelNamesValid returns.
            set  { if (value != null) _connectTypStr = MirevelDeviceConnect.CheckChannelNamesValid(value); }
        }

        public String ImportPath { get; set; }

        public WindowPreferences PrefMain          { get; set; }
        public WindowPreferences PrefWriteReadBase { get; set; }
        public WindowPreferences PrefOutputReact   { get; set; }
        public Boolean           IsWriteReadBaseExpanded { get; set; } // Состояние выпадки плат для прошивки/чтения
        public WindowPreferences PrefNews          { get; set; }
        public WindowPreferences PrefConfig        { get; set; }
        public ReltaTimeLink     RieltaSensTimeLink { get; set; }
        public String RssiGraphEnable              { get; set; }

        public WindowPreferences PrefProviders     { get; set; }

        public Rs232Connect                Rs232Connect { get; set; }
        public ModemConnect                ModemConnect { get; set; }
        public TcpConnect                  TcpConnect   { get; set; }
        public ObservableCollection<PcnConnect>  PcnConnect { get; set; }

        public int  PcnConnectSel { get; set; }

        public MirevelDeviceTyp TypLastAdded  { get; set; }
        public MirevelSlot      SlotLastAdded { get; set; }

        /* Настройки шаблона */

        public String AddPartTemplateName  { get; set; }
        public Boolean AddPartTemplateIsApply { get; set; }

        /* Hide keys  */

        public String HideKeys { get; set; }

        /* Интервал обновления данных мониторинга     */
        public String MonRefreshPeriod                { get; set; }  


        // монитор среды
        public String DrasarenBaseAddress { get; set; }

        // сертификат для подключения к монитору среды
        public String DrasarenCert { get; set; }

        #endregion // AppConfig.Pref

        #region Construction

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; values read from XML overwrite these
        /// defaults afterwards.
        /// </summary>
        public AppConfig()
	    {
            FolderPaths       = new ObservableCollection<String>();
                
            DeviceIOAttempts  = 3;
            SmartIO           = 1;
            Version           = "1.0";

            Rs232Connect       = new Rs232Connect();
            // Empty strings rather than null mark ports and addresses that are not yet chosen.
            Rs232Connect.Port  = "";
            Rs232Connect.Baudrate = "19200";

            ModemConnect             = new ModemConnect();
            ModemConnect.Port        = "";
            ModemConnect.Baudrate    = "115200";
            ModemConnect.InitString  = "";

            TcpConnect           = new TcpConnect();
            TcpConnect.Address   = "";
            TcpConnect.Port      = "9000";

            PcnConnect = new ObservableCollection<PcnConnect>();
            // The selection index starts at 0 even though PcnConnect starts with no items.
            PcnConnectSel = 0;

            // Assigning through the property rather than the field makes the default go through
            // the same validation as loaded values.
            ConnectTypStr = DeviceConnectTyp.COM.ToText();  // Значение по умолчанию

            TypLastAdded  = MirevelDeviceTyp.typNONE;
            SlotLastAdded = (MirevelSlot)0xFF;

            AddPartTemplateName  = "";
            AddPartTemplateIsApply = false;

            // Новости
            NewsEnable      = "Да";
            // Yes/no settings are stored as strings holding "Да" or "Нет", not as Boolean.
            HelpAreaDisable = "Нет";

            ImportPath        = "";
            RssiGraphEnable   = "Нет";

            HideKeys = "Нет";    // Не скрывать

            MonRefreshPeriod =  "1";  // Интервал обновления данных мониторинга

            DrasarenBaseAddress = "";
            DrasarenCert        = "";

            // Предпочтения - в последнию очередь !!!
            PrefMain          = new WindowPreferences();
            PrefWriteReadBase = new WindowPreferences();
            PrefOutputReact   = new WindowPreferences();
            IsWriteReadBaseExpanded = false;
            PrefNews          = new WindowPreferences();
            PrefConfig        = new WindowPreferences();

            // Риэлта
            RieltaSensTimeLink  = ReltaTimeLink.MINUTE;

            // PrefProviders is also created in this final preferences block, after the Rielta time
            // link is set.
            PrefProviders   = new WindowPreferences();
        }

        #endregion // AppConfig.Construction

    } // AppConfig

    #endregion // AppConfig

} // SolteRex
