/*
 * Shows a device slot's serial-interface settings as a list of label and editor rows. Setting the
 * Model dependency property hands the model to one view model per control, which rebuilds its
 * ObservableCollection of ConfgListItem rows from the device type and the current BlockDvn config.
 * Every editor is created once in the view model constructor and bound with the view model itself
 * as binding source, so edits go straight into string properties that parse into BlockDvn and set
 * IsDirty. Choosing a protocol writes that protocol's serial defaults and then rebuilds the rows
 * through UpdateUI, because which rows appear depends on the protocol.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

using SolteRex;

namespace TelroLio
{
    public partial class SlotInterfaceControl : UserControl
    {
        /// <summary>
        /// Created once per control and reused for every model; SetModel reloads it rather than
        /// replacing it.
        /// </summary>
        SlotInterfaceViewModel _slotInterfaceViewModel;

        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)this.GetValue(ModelProperty); }
            set { this.SetValue(ModelProperty, value); }
        }

        /// <summary>
        /// Registered in the static constructor; its change callback is the only path by which a
        /// new model reaches the view model.
        /// </summary>
        public static DependencyProperty ModelProperty;

        static SlotInterfaceControl()
        {
            ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(SlotInterfaceControl), new PropertyMetadata(OnModelPropertyChanged));
        }

        public SlotInterfaceControl()
        {
            this.InitializeComponent();

            _slotInterfaceViewModel = new SlotInterfaceViewModel();
        }

        /// <summary>
        /// WPF calls this only when the effective value changes; e.NewValue is null when Model is
        /// cleared, and SetModel then just leaves DataContext empty.
        /// </summary>
        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MirevelDeviceModel model = (MirevelDeviceModel)e.NewValue;

            (sender as SlotInterfaceControl).SetModel(model);
        }

        /// <summary>
        /// DataContext is cleared first so the control never shows the previous model's rows while
        /// reloading. Here the view model becomes the DataContext before it is filled, so the
        /// control sees the rows arrive through the ObservableCollection's change notifications. A
        /// null model clears DataContext but leaves the view model's old state untouched.
        /// </summary>
        private void SetModel(MirevelDeviceModel model)
        {
            this.DataContext = null;

            if (model != null)
            {
                this.DataContext = _slotInterfaceViewModel;
                _slotInterfaceViewModel.ApplyViewModel(model);
            }
        }

    }

    /// <summary>
    /// Holds a fixed set of prebuilt rows and exposes the subset that fits the current device
    /// through SlotInterfaceViewModelColl. Its string properties convert between editor text and
    /// BlockDvn fields, and every one guards on _conf and BlockDvn: before a config is applied,
    /// getters return "" and setters do nothing.
    /// </summary>
    public class SlotInterfaceViewModel : ModuleNotifyBase
    {
        /// <summary>
        /// Both are set by ApplyViewModel; _conf is the model's Config and is what every property
        /// reads and writes.
        /// </summary>
        MirevelDeviceModel _model;
        MirevelDeviceConfig _conf;

        /// <summary>
        /// The rows on display, in display order; emptied and refilled on every ApplyViewModel
        /// call. The same instance lives as long as the view model, so one binding to it sees all
        /// later changes.
        /// </summary>
        ObservableCollection<ConfgListItem> _slotInterfaceViewModelColl = null;

        /// <summary>
        /// Prebuilt rows, reused across models; ApplyViewModel only chooses which to add. Proto1 to
        /// Proto41 are alternative protocol rows, and only one of them is shown for a given device
        /// type.
        /// </summary>
        ConfgListItem _listItem_comboBoxInterface_Proto1 = null;
        ConfgListItem _listItem_comboBoxInterface_Proto2 = null;
        ConfgListItem _listItem_comboBoxInterface_Proto3 = null;
        ConfgListItem _listItem_comboBoxInterface_Proto4 = null;
        ConfgListItem _listItem_comboBoxInterface_Proto41 = null;
        ConfgListItem _listItem_comboBoxInterface_Baudrate = null;
        ConfgListItem _listItem_comboBoxInterface_Bits = null;
        ConfgListItem _listItem_comboBoxInterface_Parity = null;
        ConfgListItem _listItem_comboBoxInterface_StopBits = null;
        ConfgListItem _listItem_textBoxInterface_Timeout = null;
        ConfgListItem _listItem_textBoxStrelec2_NetAdrUSI = null;

        /// <summary>
        /// Kept as fields because the Bits and Parity combos get their items refilled per device
        /// type in ApplyViewModel.
        /// </summary>
        ComboBox _comboBoxInterface_Proto1 = null;
        ComboBox _comboBoxInterface_Proto2 = null;
        ComboBox _comboBoxInterface_Proto3 = null;
        ComboBox _comboBoxInterface_Proto4 = null;
        ComboBox _comboBoxInterface_Proto41 = null;
        ComboBox _comboBoxInterface_Parity = null;
        ComboBox _comboBoxInterface_Bits = null;

        public ObservableCollection<ConfgListItem> SlotInterfaceViewModelColl
        {
            get { return _slotInterfaceViewModelColl; }
        }

        /// <summary>
        /// The getter maps PSTN to the literal "PSTN" instead of ToText, which matches the "PSTN"
        /// item in the Proto1 combo so it shows as selected. The setter compares the chosen text
        /// with each protocol's ToText; text matching none of them, MIRAGE's included, falls to the
        /// last branch and gives MIRAGE with 9600 baud, 8 bits, no parity, 1 stop bit and 300 ms.
        /// </summary>
        public string Interface_Proto
        {
            get
            {
                if (_conf != null  &&  _conf.BlockDvn != null)
                {
                    if (_conf.BlockDvn.Proto == MirevelProto.SP_PROTO_PSTN)
                    {
                        return "PSTN";
                    }
                    else
                    {
                        return _conf.BlockDvn.Proto.ToText();
                    }
                }

                return "";
            }
            set
            {
                if (value != null  &&  _conf != null  &&  _conf.BlockDvn != null)
                {
                    // PSTN changes only the protocol; the serial settings keep their current
                    // values.
                    if (value == "PSTN")
                    {
                        _conf.BlockDvn.Proto = MirevelProto.SP_PROTO_PSTN;
                        _conf.BlockDvn.IsDirty = true;
                        UpdateUI();
                    }
                    else if (value == MirevelProto.SP_PROTO_PULT.ToText())
                    {
                        _conf.BlockDvn.Proto = MirevelProto.SP_PROTO_PULT;
                        _conf.BlockDvn.IsDirty = true;

                        // Defaults go through the public setters, so they are parsed and mark the
                        // block dirty exactly like user edits; "4800", for example, becomes
                        // Baudrate 4800 via ToUInt32Ex.
                        Interface_Baudrate = "4800";
                        Interface_Bits = "8";
                        Interface_Parity = MirevelSerialParity.SP_PARITY_NONE.ToText();
                        Interface_StopBits = MirevelSerialStopbits.SP_STOP_BITS_1.ToText();
                        Interface_Timeout = "300";

                        UpdateUI();
                    }
                    else if (value == MirevelProto.SP_PROTO_COUNT.ToText())
                    {
                        _conf.BlockDvn.Proto = MirevelProto.SP_PROTO_COUNT;


                        // With Strelec2 the link uses 460800 baud, 9 data bits, odd parity and USI
                        // address 1; otherwise 57600 with 8 bits and no parity. Both cases then
                        // get 1 stop bit and 1000 ms. The address write is skipped when Strelec2
                        // is null.
                        if (_conf.BlockDvn.IsStrelec2)
                        {
                            Interface_Baudrate = "460800";
                            Interface_Bits = "9";
                            Interface_Parity = MirevelSerialParity.SP_PARITY_ODD.ToText();
                            Strelec2_NetAdrUSI = "1";
                        }
                        else
                        {
                            Interface_Baudrate = "57600";
                            Interface_Bits = "8";
                            Interface_Parity = MirevelSerialParity.SP_PARITY_NONE.ToText();
                        }

                        Interface_StopBits = MirevelSerialStopbits.SP_STOP_BITS_1.ToText();
                        Interface_Timeout = "1000";

                        _conf.BlockDvn.IsDirty = true;
                        // The rebuild is required because the USI address row appears only for
                        // COUNT with Strelec2. It also raises PropertyChanged for every shown
                        // field, which is how the editors learn the new defaults, since these
                        // setters raise nothing themselves.
                        UpdateUI();
                    }
                    else if (value == MirevelProto.SP_PROTO_GATE2.ToText())
                    {
                        _conf.BlockDvn.Proto = MirevelProto.SP_PROTO_GATE2;
                        _conf.BlockDvn.IsDirty = true;

                        Interface_Baudrate = "57600";
                        Interface_Bits = "8";
                        Interface_Parity = MirevelSerialParity.SP_PARITY_NONE.ToText();
                        Interface_StopBits = MirevelSerialStopbits.SP_STOP_BITS_2.ToText();
                        Interface_Timeout = "300";

                        UpdateUI();
                    }
                    else if (value == MirevelProto.SP_PROTO_RFID.ToText())
                    {
                        _conf.BlockDvn.Proto = MirevelProto.SP_PROTO_RFID;
                        _conf.BlockDvn.IsDirty = true;

                        Interface_Baudrate = "19200";
                        Interface_Bits = "8";
                        Interface_Parity = MirevelSerialParity.SP_PARITY_NONE.ToText();
                        Interface_StopBits = MirevelSerialStopbits.SP_STOP_BITS_1.ToText();
                        Interface_Timeout = "3000";

                        UpdateUI();
                    }
                    else if (value == MirevelProto.SP_PROTO_GATE.ToText())
                    {
                        _conf.BlockDvn.Proto = MirevelProto.SP_PROTO_GATE;
                        _conf.BlockDvn.IsDirty = true;

                        Interface_Baudrate = "19200";
                        Interface_Bits = "8";
                        Interface_Parity = MirevelSerialParity.SP_PARITY_NONE.ToText();
                        Interface_StopBits = MirevelSerialStopbits.SP_STOP_BITS_1.ToText();
                        Interface_Timeout = "3000";

                        UpdateUI();
                    }
                    else
                    {
                        _conf.BlockDvn.Proto = MirevelProto.SP_PROTO_MIRAGE;
                        _conf.BlockDvn.IsDirty = true;

                        Interface_Baudrate = "9600";
                        Interface_Bits = "8";
                        Interface_Parity = MirevelSerialParity.SP_PARITY_NONE.ToText();
                        Interface_StopBits = MirevelSerialStopbits.SP_STOP_BITS_1.ToText();
                        Interface_Timeout = "300";

                        UpdateUI();
                    }
                }
            }
        }

        /// <summary>
        /// Shown as decimal text and parsed back with ToUInt32Ex; the bound combo offers 2400
        /// through 460800.
        /// </summary>
        public string Interface_Baudrate
        {
            get
            {
                if (_conf != null  &&  _conf.BlockDvn != null)
                {
                    return _conf.BlockDvn.SerialConfig.Baudrate.ToString();
                }

                return "";
            }
            set
            {
                if (value != null  &&  _conf != null  &&  _conf.BlockDvn != null)
                {
                    _conf.BlockDvn.SerialConfig.Baudrate = value.ToUInt32Ex();
                    _conf.BlockDvn.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Stored as a byte via ToByteEx; the offered values 5 to 9 are filled per device type in
        /// ApplyViewModel.
        /// </summary>
        public string Interface_Bits
        {
            get
            {
                if (_conf != null  &&  _conf.BlockDvn != null)
                {
                    return _conf.BlockDvn.SerialConfig.Bits.ToString();
                }

                return "";
            }
            set
            {
                if (value != null  &&  _conf != null  &&  _conf.BlockDvn != null)
                {
                    _conf.BlockDvn.SerialConfig.Bits = value.ToByteEx();
                    _conf.BlockDvn.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Any text that is not the EVEN, ODD, MARK or SPACE text, NONE's included, is stored as
        /// NONE.
        /// </summary>
        public string Interface_Parity
        {
            get
            {
                if (_conf != null  &&  _conf.BlockDvn != null)
                {
                    return _conf.BlockDvn.SerialConfig.Parity.ToText();
                }

                return "";
            }
            set
            {
                if (value != null  &&  _conf != null  &&  _conf.BlockDvn != null)
                {
                    if (value == MirevelSerialParity.SP_PARITY_EVEN.ToText())
                    {
                        _conf.BlockDvn.SerialConfig.Parity = MirevelSerialParity.SP_PARITY_EVEN;
                    }
                    else if (value == MirevelSerialParity.SP_PARITY_ODD.ToText())
                    {
                        _conf.BlockDvn.SerialConfig.Parity = MirevelSerialParity.SP_PARITY_ODD;
                    }
                    else if (value == MirevelSerialParity.SP_PARITY_MARK.ToText())
                    {
                        _conf.BlockDvn.SerialConfig.Parity = MirevelSerialParity.SP_PARITY_MARK;
                    }
                    else if (value == MirevelSerialParity.SP_PARITY_SPACE.ToText())
                    {
                        _conf.BlockDvn.SerialConfig.Parity = MirevelSerialParity.SP_PARITY_SPACE;
                    }
                    else
                    {
                        _conf.BlockDvn.SerialConfig.Parity = MirevelSerialParity.SP_PARITY_NONE;
                    }

                    _conf.BlockDvn.IsDirty = true;
                }
            }
        }

        public string Interface_StopBits
        {
            get
            {
                if (_conf != null  &&  _conf.BlockDvn != null)
                {
                    return _conf.BlockDvn.SerialConfig.Stopbits.ToText();
                }

                return "";
            }
            set
            {
                // Only the exact texts for 1 and 1.5 stop bits are matched.
                if (value != null  &&  _conf != null  &&  _conf.BlockDvn != null)
                {
                    if (value == MirevelSerialStopbits.SP_STOP_BITS_1.ToText())
                    {
                        _conf.BlockDvn.SerialConfig.Stopbits = MirevelSerialStopbits.SP_STOP_BITS_1;
                    }
                    else if (value == MirevelSerialStopbits.SP_STOP_BITS_15.ToText())
                    {
                        _conf.BlockDvn.SerialConfig.Stopbits = MirevelSerialStopbits.SP_STOP_BITS_15;
                    }
                    else // SP_STOP_BITS_2
                    {
                        _conf.BlockDvn.SerialConfig.Stopbits = MirevelSerialStopbits.SP_STOP_BITS_2;
                    }

                    _conf.BlockDvn.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Parsed with ToUInt16Ex; the row label gives the unit as milliseconds, and the text box's
        /// MaxLength of 5 fits 65535, the largest UInt16.
        /// </summary>
        public string Interface_Timeout
        {
            get
            {
                if (_conf != null  &&  _conf.BlockDvn != null)
                {
                    return _conf.BlockDvn.TimeOut.ToString();
                }

                return "";
            }
            set
            {
                if (value != null  &&  _conf != null  &&  _conf.BlockDvn != null)
                {
                    _conf.BlockDvn.TimeOut = value.ToUInt16Ex();
                    _conf.BlockDvn.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Also requires BlockDvn.Strelec2, so without it the field reads "" and ignores writes.
        /// Stored as a byte; MaxLength 3 fits 255.
        /// </summary>
        public string Strelec2_NetAdrUSI
        {
            get
            {
                if (_conf != null  &&  _conf.BlockDvn != null  &&  _conf.BlockDvn.Strelec2 != null)
                {
                    return _conf.BlockDvn.Strelec2.AdrUSI.ToString();
                }

                return "";
            }
            set
            {
                if (value != null  &&  _conf != null  &&  _conf.BlockDvn != null  &&  _conf.BlockDvn.Strelec2 != null)
                {
                    _conf.BlockDvn.Strelec2.AdrUSI = value.ToByteEx();
                    _conf.BlockDvn.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Builds every editor exactly once, each bound with Source = this so the bindings work
        /// regardless of DataContext. The protocol combos differ only in which protocols they
        /// offer; ApplyViewModel picks one by device type.
        /// </summary>
        public SlotInterfaceViewModel()
        {
            _slotInterfaceViewModelColl = new ObservableCollection<ConfgListItem>();

            _comboBoxInterface_Proto1 = new ComboBox();
            // The literal "PSTN" matches the special case in the Interface_Proto getter.
            _comboBoxInterface_Proto1.Items.Add("PSTN");
            _comboBoxInterface_Proto1.Items.Add(MirevelProto.SP_PROTO_PULT.ToText());
            _comboBoxInterface_Proto1.Items.Add(MirevelProto.SP_PROTO_COUNT.ToText());
            _comboBoxInterface_Proto1.Items.Add(MirevelProto.SP_PROTO_GATE2.ToText());
            _comboBoxInterface_Proto1.Items.Add(MirevelProto.SP_PROTO_GATE.ToText());
            // All protocol combos bind the same Interface_Proto property. If the current
            // protocol's text is not among a combo's items, that combo shows no selection.
            _comboBoxInterface_Proto1.SetBinding(Selector.SelectedItemProperty, new Binding("Interface_Proto") { Source = this });
            _listItem_comboBoxInterface_Proto1 = new ConfgListItem("", "Протокол", _comboBoxInterface_Proto1, "");

            _comboBoxInterface_Proto2 = new ComboBox();
            _comboBoxInterface_Proto2.Items.Add(MirevelProto.SP_PROTO_MIRAGE.ToText());
            _comboBoxInterface_Proto2.Items.Add(MirevelProto.SP_PROTO_GATE2.ToText());
            _comboBoxInterface_Proto2.Items.Add(MirevelProto.SP_PROTO_GATE.ToText());
            _comboBoxInterface_Proto2.SetBinding(Selector.SelectedItemProperty, new Binding("Interface_Proto") { Source = this });
            _listItem_comboBoxInterface_Proto2 = new ConfgListItem("", "Протокол", _comboBoxInterface_Proto2, "");

            _comboBoxInterface_Proto3 = new ComboBox();
            _comboBoxInterface_Proto3.Items.Add(MirevelProto.SP_PROTO_MIRAGE.ToText());
            _comboBoxInterface_Proto3.Items.Add(MirevelProto.SP_PROTO_PULT.ToText());
            _comboBoxInterface_Proto3.Items.Add(MirevelProto.SP_PROTO_COUNT.ToText());
            _comboBoxInterface_Proto3.Items.Add(MirevelProto.SP_PROTO_GATE2.ToText());
            _comboBoxInterface_Proto3.SetBinding(Selector.SelectedItemProperty, new Binding("Interface_Proto") { Source = this });
            _listItem_comboBoxInterface_Proto3 = new ConfgListItem("", "Протокол", _comboBoxInterface_Proto3, "");

            _comboBoxInterface_Proto4 = new ComboBox();
            _comboBoxInterface_Proto4.Items.Add(MirevelProto.SP_PROTO_MIRAGE.ToText());
            _comboBoxInterface_Proto4.Items.Add(MirevelProto.SP_PROTO_GATE2.ToText());
            _comboBoxInterface_Proto4.Items.Add(MirevelProto.SP_PROTO_GATE.ToText());
            _comboBoxInterface_Proto4.Items.Add(MirevelProto.SP_PROTO_RFID.ToText());
            _comboBoxInterface_Proto4.SetBinding(Selector.SelectedItemProperty, new Binding("Interface_Proto") { Source = this });
            _listItem_comboBoxInterface_Proto4 = new ConfgListItem("", "Протокол", _comboBoxInterface_Proto4, "");

            _comboBoxInterface_Proto41 = new ComboBox();
            _comboBoxInterface_Proto41.Items.Add(MirevelProto.SP_PROTO_MIRAGE.ToText());
            _comboBoxInterface_Proto41.Items.Add(MirevelProto.SP_PROTO_GATE2.ToText());
            _comboBoxInterface_Proto41.Items.Add(MirevelProto.SP_PROTO_GATE.ToText());
            _comboBoxInterface_Proto41.Items.Add(MirevelProto.SP_PROTO_RFID.ToText());
            _comboBoxInterface_Proto41.Items.Add(MirevelProto.SP_PROTO_COUNT.ToText());
            _comboBoxInterface_Proto41.SetBinding(Selector.SelectedItemProperty, new Binding("Interface_Proto") { Source = this });
            _listItem_comboBoxInterface_Proto41 = new ConfgListItem("", "Протокол", _comboBoxInterface_Proto41, "");

            ComboBox comboBoxInterface_Baudrate = new ComboBox();
            comboBoxInterface_Baudrate.Items.Add("2400");
            comboBoxInterface_Baudrate.Items.Add("4800");
            comboBoxInterface_Baudrate.Items.Add("9600");
            comboBoxInterface_Baudrate.Items.Add("19200");
            comboBoxInterface_Baudrate.Items.Add("38400");
            comboBoxInterface_Baudrate.Items.Add("57600");
            comboBoxInterface_Baudrate.Items.Add("115200");
            comboBoxInterface_Baudrate.Items.Add("460800");
            comboBoxInterface_Baudrate.SetBinding(Selector.SelectedItemProperty, new Binding("Interface_Baudrate") { Source = this });
            _listItem_comboBoxInterface_Baudrate = new ConfgListItem("", "Скорость, бит/с.", comboBoxInterface_Baudrate, "");

            // Bits and Parity combos start empty; ApplyViewModel fills them for the device type
            // before adding their rows.
            _comboBoxInterface_Bits = new ComboBox();
            _comboBoxInterface_Bits.SetBinding(Selector.SelectedItemProperty, new Binding("Interface_Bits") { Source = this });
            _listItem_comboBoxInterface_Bits = new ConfgListItem("", "Биты данных", _comboBoxInterface_Bits, "");

            _comboBoxInterface_Parity = new ComboBox();
            _comboBoxInterface_Parity.SetBinding(Selector.SelectedItemProperty, new Binding("Interface_Parity") { Source = this });
            _listItem_comboBoxInterface_Parity = new ConfgListItem("", "Чётность", _comboBoxInterface_Parity, "");

            ComboBox comboBoxInterface_StopBits = new ComboBox();
            comboBoxInterface_StopBits.Items.Add(MirevelSerialStopbits.SP_STOP_BITS_1.ToText());
            comboBoxInterface_StopBits.Items.Add(MirevelSerialStopbits.SP_STOP_BITS_15.ToText());
            comboBoxInterface_StopBits.Items.Add(MirevelSerialStopbits.SP_STOP_BITS_2.ToText());
            comboBoxInterface_StopBits.SetBinding(Selector.SelectedItemProperty, new Binding("Interface_StopBits") { Source = this });
            _listItem_comboBoxInterface_StopBits = new ConfgListItem("", "Стоповые биты", comboBoxInterface_StopBits, "");

            // Free text: what the user types goes through Interface_Timeout's setter and
            // ToUInt16Ex.
            TextBox textBoxInterface_Timeout = new TextBox();
            textBoxInterface_Timeout.MaxLength = 5;
            textBoxInterface_Timeout.SetBinding(TextBox.TextProperty, new Binding("Interface_Timeout") { Source = this });
            _listItem_textBoxInterface_Timeout = new ConfgListItem("", "Таймаут приёма/передачи, мс.", textBoxInterface_Timeout, "");

            TextBox textBoxStrelec2_NetAdrUSI = new TextBox();
            textBoxStrelec2_NetAdrUSI.MaxLength = 3;
            textBoxStrelec2_NetAdrUSI.SetBinding(TextBox.TextProperty, new Binding("Strelec2_NetAdrUSI") { Source = this });
            _listItem_textBoxStrelec2_NetAdrUSI = new ConfgListItem("", "Сетевой адрес устройства УС-И", textBoxStrelec2_NetAdrUSI, "");
        }

        /// <summary>
        /// Always clears first, so repeated calls never duplicate rows; a null model, a null Config
        /// or a null BlockDvn leaves the list empty. Rows are added in this order: protocol (not
        /// for INT3), USI address (COUNT with Strelec2 only), baud rate, data bits, parity, stop
        /// bits, timeout. Each Add is followed by OnPropertyChanged for its property, so the reused
        /// editor re-reads its value from the new config.
        /// </summary>
        public void ApplyViewModel(MirevelDeviceModel model)
        {
            _slotInterfaceViewModelColl.Clear();

            _model = model;

            if (_model != null)
            {
                _conf = _model.Config;
                if (_conf == null)
                {
                    return;
                }

                if (_conf.BlockDvn == null)
                {
                    return;
                }

                ConfgListItem ConfigProto;

                // MG1 gets Proto1, the only list with PSTN; MG2 gets Proto2; MG3 gets Proto41 with
                // Strelec2 (it adds COUNT) or Proto4 otherwise; any other type gets Proto3. INT3
                // lands on Proto3 but is never shown, per the check below.
                if (_model.Typ == MirevelDeviceTyp.SP_TYP_MG1)
                {
                    ConfigProto = _listItem_comboBoxInterface_Proto1;
                }
                else if (_model.Typ == MirevelDeviceTyp.SP_TYP_MG2)
                {
                    ConfigProto = _listItem_comboBoxInterface_Proto2;
                }
                else if (_model.Typ == MirevelDeviceTyp.SP_TYP_MG3)
                {
                    if (_conf.BlockDvn.IsStrelec2)
                    {
                        ConfigProto = _listItem_comboBoxInterface_Proto41;
                    }
                    else
                    {
                        ConfigProto = _listItem_comboBoxInterface_Proto4;
                    }
                }
                else
                {
                    ConfigProto = _listItem_comboBoxInterface_Proto3;
                }

                if (_model.Typ != MirevelDeviceTyp.SP_TYP_INT3)
                {
                    _slotInterfaceViewModelColl.Add(ConfigProto);
                    OnPropertyChanged("Interface_Proto");
                }

                // Checked after the protocol row so a protocol switch to COUNT, followed by
                // UpdateUI, brings this row in right under it.
                if (_conf.BlockDvn.Proto == MirevelProto.SP_PROTO_COUNT  &&  _conf.BlockDvn.IsStrelec2)
                {
                    _slotInterfaceViewModelColl.Add(_listItem_textBoxStrelec2_NetAdrUSI);
                    OnPropertyChanged("Strelec2_NetAdrUSI");
                }

                _slotInterfaceViewModelColl.Add(_listItem_comboBoxInterface_Baudrate);
                OnPropertyChanged("Interface_Baudrate");

                // Cleared because the combo is shared across models. MG3 is offered only 8 and 9,
                // others 5 to 9; an MG3 config holding 7 bits would read "7", match no item and
                // show no selection.
                _comboBoxInterface_Bits.Items.Clear();
                if (_model.Typ != MirevelDeviceTyp.SP_TYP_MG3)
                {
                    _comboBoxInterface_Bits.Items.Add("5");
                    _comboBoxInterface_Bits.Items.Add("6");
                    _comboBoxInterface_Bits.Items.Add("7");
                }
                _comboBoxInterface_Bits.Items.Add("8");
                _comboBoxInterface_Bits.Items.Add("9");
                _slotInterfaceViewModelColl.Add(_listItem_comboBoxInterface_Bits);
                OnPropertyChanged("Interface_Bits");

                // Rebuilt per model: INT3 gets only none, odd and even, while all other types also
                // get mark and space.
                _comboBoxInterface_Parity.Items.Clear();
                _comboBoxInterface_Parity.Items.Add(MirevelSerialParity.SP_PARITY_NONE.ToText());
                _comboBoxInterface_Parity.Items.Add(MirevelSerialParity.SP_PARITY_ODD.ToText());
                _comboBoxInterface_Parity.Items.Add(MirevelSerialParity.SP_PARITY_EVEN.ToText());
                if (_model.Typ != MirevelDeviceTyp.SP_TYP_INT3)
                {
                    _comboBoxInterface_Parity.Items.Add(MirevelSerialParity.SP_PARITY_MARK.ToText());
                    _comboBoxInterface_Parity.Items.Add(MirevelSerialParity.SP_PARITY_SPACE.ToText());
                }
                _slotInterfaceViewModelColl.Add(_listItem_comboBoxInterface_Parity);
                OnPropertyChanged("Interface_Parity");

                _slotInterfaceViewModelColl.Add(_listItem_comboBoxInterface_StopBits);
                OnPropertyChanged("Interface_StopBits");

                _slotInterfaceViewModelColl.Add(_listItem_textBoxInterface_Timeout);
                OnPropertyChanged("Interface_Timeout");
            }
        }

        /// <summary>
        /// Reapplies the current model so rows and editor values match the protocol just written by
        /// Interface_Proto.
        /// </summary>
        private void UpdateUI()
        {
            this.ApplyViewModel(_model);
        }
    }
}
