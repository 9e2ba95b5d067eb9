/*
 * One row of the LiVi sensor search results, bound through property-change notifications. It wraps
 * the found sensor channel and holds the row's selection state plus the place and number it would
 * take once added. SelectedToAdd, EnabledToAdd and NumberAfterAdd announce every set.
 * TypeStrAfterAdd is computed on each read and is re-announced when BlDvn changes.
 */
using System;
using System.Windows;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Строка списка найденных радиодатчиков LiVi (MirevelDeviceConnect.LiviSensorGetList)
    ///  в окне поиска: найденный канал датчика DblSensor и то, куда он встанет при
    ///  добавлении (место IndexAfterAdd, номер NumberAfterAdd), если его отметить.
    ///  Каналы многоканального датчика - отдельные строки с тем же LSrl; доступны для
    ///  отметки, когда отмечена строка основного канала (LNumCh 0).
    /// </summary>
    public class LiviSearchInfo : ModuleNotifyBase
    {
        private DeviceBlockDvn _blDvn;
        private bool _selectedToAdd;
        private bool _enabledToAdd;
        private string _numberAfterAdd;

        //-----------------------------------------------------------------------------------
        public DeviceBlockLiviSensor DblSensor { get; private set; }
        public int IndexInFound { get; private set; }
        /// <summary>
        /// Serial and channel number are read through from the wrapped sensor on each access.
        /// </summary>
        public uint LSrl { get { return DblSensor.LSrl; } }
        public byte LNumCh { get { return DblSensor.LNumCh; } }
        public int IndexAfterAdd { get; set; }
        public int NumberFlexAfterAdd { get; set; }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Блок радиодатчиков прибора: по нему называется тип датчика.
        /// </summary>
        public DeviceBlockDvn BlDvn
        {
            get { return _blDvn; }
            // TypeStrAfterAdd is computed from BlDvn, so setting the block announces that property
            // rather than BlDvn itself.
            set { _blDvn = value; OnPropertyChanged(nameof(TypeStrAfterAdd)); }
        }
        //-----------------------------------------------------------------------------------
        public bool SelectedToAdd
        {
            get { return _selectedToAdd; }
            set { _selectedToAdd = value; OnPropertyChanged(); }
        }
        //-----------------------------------------------------------------------------------
        public bool EnabledToAdd
        {
            get { return _enabledToAdd; }
            set { _enabledToAdd = value; OnPropertyChanged(); }
        }
        //-----------------------------------------------------------------------------------
        public string NumberAfterAdd
        {
            get { return _numberAfterAdd; }
            set { _numberAfterAdd = value; OnPropertyChanged(); }
        }
        //-----------------------------------------------------------------------------------
        public string TypeStrAfterAdd
        {
            get
            {
                // Until the sensor block is assigned, the type column stays empty.
                if (BlDvn == null)
                    return "";
                string title = RadioSensorsTypes.GetRadioSensorsByType(0, DblSensor.LTyp, BlDvn).Title;
                // Channels above the main one get a one-based suffix: LNumCh 2 shows as the "ch"
                // resource text followed by 3.
                if (LNumCh != 0)
                    title += " (" + Application.Current.FindResource("ch").ToString() + " " + (LNumCh + 1).ToString() + ")";
                return title;
            }
        }
        //-----------------------------------------------------------------------------------
        public LiviSearchInfo(DeviceBlockLiviSensor sensor, int indexInFound)
        {
            DblSensor = sensor;
            IndexInFound = indexInFound;
            // -1 here and in NumberFlexAfterAdd means no place or number has been assigned yet.
            IndexAfterAdd = -1;
            NumberFlexAfterAdd = -1;
            _numberAfterAdd = "";
            _selectedToAdd = false;
            // Only the main channel row starts enabled for selection; rows of other channels start
            // disabled.
            _enabledToAdd = sensor.LNumCh == 0;
        }
    }
}
