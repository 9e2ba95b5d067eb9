/*
 * Builds a settings dialog whose rows are created in code rather than markup: each row pairs a
 * category, a label and a control, and the rows sit in one list that is bound as DataContext and
 * grouped by category through its default collection view. The constructor creates every control
 * once, then PrefConfig.Load pushes stored values into them through the public properties.
 * Window_Loaded builds the rows from the current channel and visibility flags, and picking another
 * channel clears and rebuilds the same list. The properties translate between what the controls
 * show and what is stored: localized labels become fixed Russian strings, yes/no becomes
 * "Да"/"Нет", and some choices become byte or integer codes. Closing the window, by any route,
 * hands it back to PrefConfig.Save.
 */
using System;
using System.Windows; 
using SLibX;
using System.Windows.Controls;
using System.ComponentModel; 
using System.IO.Ports; 
using System.IO;
using System.Collections.Generic;
using System.Globalization;

namespace SolteRex
{

    public partial class WindowConfig : Window
    {
        /// <summary>
        /// Row list used both as DataContext and as the source of the grouped view. It is created
        /// once in the constructor and only cleared and refilled afterwards, never replaced, so the
        /// binding and _icv keep pointing at the live rows.
        /// </summary>
        private List<ConfgListItem> _items;
        /// <summary>
        /// Stays null until Window_Loaded assigns it, so ConfigRefreshView can only do its work
        /// after the window has loaded.
        /// </summary>
        private ICollectionView _icv;
        /// <summary>
        /// Holds localized channel labels. Its stored form, a fixed Russian string, is read and
        /// written only through ConnectTypStr.
        /// </summary>
        private ComboBox _comboBoxConnectTyp;
        private ComboBox _comboBoxDeviceIOAttempts;
        private ComboBox _comboBoxSmartIO;
        /// <summary>
        /// The RS-232 and modem port combos are filled separately from the same system port list,
        /// so each channel keeps its own selection.
        /// </summary>
        private ComboBox _comboBoxRS232Port;
        private ComboBox _comboBoxRS232BaudRate;
        private ComboBox _comboBoxModemPort;
        private ComboBox _comboBoxModemBaudRate;
        private TextBox _textBoxModemInitString;
        private TextBox _textBoxTcpAddress;
        private TextBox _textBoxTcpPort;
        /// <summary>
        /// Address and certificate fields for the channel that is added only when drasaren.ini
        /// exists. The certificate box is read-only and is changed only through the picker button.
        /// </summary>
        private TextBox _textBoxDrasarenAddress;
        private TextBox _textBoxDrasarenCertif;
        private Button _buttonDrasarenCertifShow;
        /// <summary>
        /// Two-column host that lets the certificate field and its button share one row cell.
        /// </summary>
        private Grid _gridDrasarenCertif;
        private ComboBox _comboBoxNewsEnable;
        private Button _buttonShowNews;
        /// <summary>
        /// Two-column host for the news combo and the "see all" button, shown as one row.
        /// </summary>
        private Grid _gridNews;
        /// <summary>
        /// Raised only by the news button. The caller reads it through NewsShowNow after the dialog
        /// closes.
        /// </summary>
        private bool _newsShowNow;
        private ComboBox _comboBoxHelpAreaDisable;
        private ComboBox _comboBoxLanguage;
        private ComboBox _comboBoxRssiGraphEnable;
        private ComboBox _comboBoxHideKeys;
        private ComboBox _comboBoxMonRefresh;
        private ComboBox _comboBoxSimToolKit;
        /// <summary>
        /// The four visibility flags below are cleared in ConfigInitControls and read only by
        /// ConfigCreateView. Setting one after the view is built has no effect until the next
        /// rebuild.
        /// </summary>
        private bool _comboBoxSimToolKitVisible;
        private ComboBox _comboBoxPPPAuth;
        private bool _comboBoxPPPAuthVisible;
        private ComboBox _comboBoxGPriority;
        private bool _comboBoxGPriorityVisible;
        private bool _codeMultiSimVisible;
        /// <summary>
        /// Operator code boxes for the two SIM slots. Each is locked while a preset is chosen and
        /// unlocked for the user-defined item.
        /// </summary>
        private TextBox _textBoxCodeMultiSim1;
        private TextBox _textBoxCodeMultiSim2;
        private Grid _gridCodeMultiSim1;
        private Grid _gridCodeMultiSim2;
        /// <summary>
        /// Operator combos whose selection writes a code into the matching box through
        /// CodeMultiSim1 or CodeMultiSim2.
        /// </summary>
        private ComboBox _comboBoxCodeMultiSim1;
        private ComboBox _comboBoxCodeMultiSim2;

        /// <summary>
        /// Read only in ConfigInitControls, where it narrows the channel list.
        /// </summary>
        private bool IsRunFromAdmin { get; set; }

        /// <summary>
        /// The order matters. IsRunFromAdmin must be set before ConfigInitControls, which uses it
        /// to limit the channel list. The controls must exist before PrefConfig.Load writes values
        /// into them.
        /// </summary>
        public WindowConfig(bool isRunFromAdmin, int GListType)
        {
            IsRunFromAdmin = isRunFromAdmin;
            InitializeComponent();
            // Ties the dialog to the program's current window and keeps it off the taskbar as a
            // child dialog.
            Owner = Program.CurrentWindow;
            ShowInTaskbar = false;
            // The row list is created here but stays empty until Window_Loaded calls
            // ConfigCreateView.
            _items = new List<ConfgListItem>();
            // GListType is used only to filter the modem priority choices.
            ConfigInitControls(GListType);
            Program.Config.PrefConfig.Load(this);
        }

        /// <summary>
        /// Lists the serial port names and trims anything after the digits of a "COMn" name. For
        /// example "COM12x" becomes "COM12". Names not starting with "COM", or as short as "COM",
        /// are kept unchanged.
        /// </summary>
        void InitPortName(ComboBox combobox)
        {
            combobox.Items.Clear();

            // Each reported port name is processed on its own, and the result is added even if an
            // earlier name trimmed to the same text, so for example both "COM1a" and "COM1" appear
            // as "COM1".
            foreach (String s in SerialPort.GetPortNames())
            {
                String s2 = s;

                // Names of length 3 or less are skipped, so Substring never runs on a bare prefix.
                if (s.Length > 3 && s.StartsWith("COM"))
                {
                    // Scanning starts at index 3, right after the prefix. If every remaining
                    // character is a digit, the loop ends without a cut and s2 keeps the whole
                    // name, as with "COM7".
                    for (int i = 3; i < s.Length; i++)
                    {
                        if (!Char.IsDigit(s[i]))
                        {
                            // i is the index of the first non-digit, so Substring(0, i) keeps the
                            // prefix and the digits before it.
                            s2 = s.Substring(0, i);
                            break;
                        }
                    }
                }

                combobox.Items.Add(s2);
            }
        }

        /// <summary>
        /// The rates are stored as text. Rs232BaudRate and ModemBaudRate return the combo text
        /// rather than a number.
        /// </summary>
        void InitBaudrate(ComboBox combobox)
        {
            combobox.Items.Clear();
            combobox.Items.Add("2400");
            combobox.Items.Add("4800");
            combobox.Items.Add("9600");
            combobox.Items.Add("19200");
            combobox.Items.Add("38400");
            combobox.Items.Add("57600");
            combobox.Items.Add("115200");
        }

        void InitDatabits(ComboBox combobox)
        {
            combobox.Items.Clear();
            combobox.Items.Add("6");
            combobox.Items.Add("7");
            combobox.Items.Add("8");
        }

        /// <summary>
        /// Only the first item is localized. The other two are fixed strings that are shown in any
        /// UI language.
        /// </summary>
        void InitParity(ComboBox combobox)
        {
            combobox.Items.Clear();
            // The items are indexed by position, and GetParity returns SelectedIndex: 0 for the
            // first item, 1 for the second, 2 for the third.
            combobox.Items.Add(Application.Current.FindResource("no")?.ToString());
            combobox.Items.Add("Четная");
            combobox.Items.Add("Нечетная");
        }

        void InitStopbits(ComboBox combobox)
        {
            combobox.Items.Clear();
            combobox.Items.Add("1");
            combobox.Items.Add("2");
        }

        /// <summary>
        /// SelectedIndex is -1 when nothing is selected, so the result covers -1 through 2.
        /// </summary>
        int GetParity(ComboBox combobox)
        {
            int parity;

            parity = combobox.SelectedIndex;
            return (parity);
        }

        /// <summary>
        /// The value is used as a position index, so it must follow the item order set in
        /// InitParity.
        /// </summary>
        void SetParity(ComboBox combobox, int value)
        {
            combobox.SelectedIndex = value;
        }

        /// <summary>
        /// Number-to-text conversion is left to the SLibX helpers, so formatting and parsing rules
        /// come from there, paired with GetDouble.
        /// </summary>
        void SetDouble(TextBox textbox, Double value)
        {
            textbox.Text = Conv.DoubleToStr(value);
        }
        Double GetDouble(TextBox textbox)
        {
            Double dvalue;

            dvalue = textbox.Text.ToDoubleEx();
            return (dvalue);
        }

        /// <summary>
        /// For text boxes the int is written with ToStringEx. The ComboBox overload below uses
        /// plain ToString instead.
        /// </summary>
        void SetInt(TextBox textbox, int value)
        {
            textbox.Text = value.ToStringEx();
        }
        int GetInt(TextBox textbox)
        {
            int value;

            value = textbox.Text.ToIntEx();
            return (value);
        }

        void SetInt(ComboBox combobox, int value)
        {
            combobox.Text = value.ToString();
        }
        /// <summary>
        /// Reads the combo text rather than SelectedIndex, so a typed value is parsed the same way
        /// as a listed one.
        /// </summary>
        int GetInt(ComboBox combobox)
        {
            int value;

            value = combobox.Text.ToIntEx();
            return (value);
        }

        /// <summary>
        /// Every text-backed combo property goes through this pair, so they all read and write Text
        /// and not the selection.
        /// </summary>
        String GetString(ComboBox combobox)
        {
            String value;

            value = combobox.Text;
            return (value);
        }
        void SetString(ComboBox combobox, String value)
        {
            combobox.Text = value;
        }

        /// <summary>
        /// Rows appear in the order of these calls. Within a category group, that order is the
        /// display order.
        /// </summary>
        void AddToView(String category, String name, object content)
        {
            ConfgListItem item;

            // Every row gets an empty fourth argument.
            item = new ConfgListItem(category, name, content, "");
            _items.Add(item);
        }

        /// <summary>
        /// The view is built here and not in the constructor, so the values loaded by
        /// PrefConfig.Load are already in the controls when ConnectTypStr picks the channel rows.
        /// </summary>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ConfigCreateView();
            // The list is bound directly. Later rebuilds change its contents in place, so
            // DataContext never has to be reset.
            DataContext = _items;
            // Grouping works on the default collection view of _items. Because the same list is
            // cleared and refilled, this one view stays valid across rebuilds.
            _icv = System.Windows.Data.CollectionViewSource.GetDefaultView(_items);
            ConfigRefreshView();
        }

        /// <summary>
        /// The preferences are saved on every close, OK or Cancel.
        /// </summary>
        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Passes the window itself, as Load does in the constructor, so the values are read
            // back from the controls as they are at closing.
            Program.Config.PrefConfig.Save(this);
        }

        /// <summary>
        /// Grouping is cleared and added again so that rows added after a rebuild are regrouped by
        /// Category.
        /// </summary>
        void ConfigRefreshView()
        {
            _icv.GroupDescriptions.Clear();
            _icv.GroupDescriptions.Add(new System.Windows.Data.PropertyGroupDescription("Category"));
        }

        void OkClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, and that close raises
            // Window_Closing, which saves.
            DialogResult = true;
        }

        void CancelClick(object sender, RoutedEventArgs e)
        {
            // Cancel also closes through Window_Closing, so its values are saved like OK's.
            DialogResult = false;
        }

        /// <summary>
        /// Returns the combo text, which is the culture's DisplayName taken from the item content
        /// and not a culture code.
        /// </summary>
        public String CurrentLanguage
        {
            get
            {
                return _comboBoxLanguage.Text;
            }
        }

        /// <summary>
        /// Maps between the localized combo text and the fixed Russian strings that are stored and
        /// compared elsewhere. The getter returns "" when the text matches no known channel, so
        /// ConfigCreateView then adds no channel-specific rows.
        /// </summary>
        public String ConnectTypStr
        {
            get
            {
                // The branches are tried in order against freshly looked-up resource text, and the
                // first match decides. A label in a language whose resources differ from the
                // current ones matches nothing.
                if (_comboBoxConnectTyp.Text == Application.Current.FindResource("connectTypeUSB").ToString())
                {
                    return "Соединение через USB-кабель";
                }
                else if (_comboBoxConnectTyp.Text == Application.Current.FindResource("connectTypeDATA").ToString())
                {
                    return "Соединение через DATA-канал";
                }
                else if (_comboBoxConnectTyp.Text == Application.Current.FindResource("connectTypeTcpIp").ToString())
                {
                    return "Соединение через TCP/IP сервера";
                }
                else if (_comboBoxConnectTyp.Text == Application.Current.FindResource("connectTypeEthernet").ToString())
                {
                    return "Соединение через Ethernet-канал";
                }
                else if (_comboBoxConnectTyp.Text == Application.Current.FindResource("connectTypeRs232").ToString())
                {
                    return "Соединение через RS-232 адаптер";
                }
                else if (_comboBoxConnectTyp.Text == Application.Current.FindResource("connectTypeDrasaren").ToString())
                {
                    return "Соединение через ASCSMOS";
                }

                return ""; 
            }
            // Takes the stored Russian string and shows its localized label. Any unknown value is
            // passed through as it is, so a value that is already localized also ends up as the
            // combo text.
            set
            {
                // Passing the value through is the default. Only one of the six tests below can
                // match, because the strings are distinct.
                String strval = value;

                if (value == "Соединение через USB-кабель")
                {
                    strval = Application.Current.FindResource("connectTypeUSB")?.ToString();
                }
                if (value == "Соединение через DATA-канал")
                {
                    strval = Application.Current.FindResource("connectTypeDATA")?.ToString();
                }
                if (value == "Соединение через TCP/IP сервера")
                {
                    strval = Application.Current.FindResource("connectTypeTcpIp")?.ToString();
                }
                if (value == "Соединение через Ethernet-канал")
                {
                    strval = Application.Current.FindResource("connectTypeEthernet")?.ToString();
                }
                if (value == "Соединение через RS-232 адаптер")
                {
                    strval = Application.Current.FindResource("connectTypeRs232")?.ToString();
                }
                if (value == "Соединение через ASCSMOS")
                {
                    strval = Application.Current.FindResource("connectTypeDrasaren")?.ToString();
                }
                    // SetString writes Text. On this combo that can raise SelectionChanged, which
                    // the channel handler then filters.
                    SetString(_comboBoxConnectTyp, strval);
            }
        }

        /// <summary>
        /// Returns whatever the combo shows, from "1" to "100" or the localized "notLimited" text.
        /// </summary>
        public String DeviceIOAttempts
        {
            get
            {
                return GetString(_comboBoxDeviceIOAttempts);
            }
            set
            {
                SetString(_comboBoxDeviceIOAttempts, value);
            }
        }

        /// <summary>
        /// Unlike NewsEnable, this returns the raw localized yes/no text, so the stored value
        /// depends on the UI language in use when it was saved.
        /// </summary>
        public String SmartIO
        {
            get
            {
                return GetString(_comboBoxSmartIO);
            }
            set
            {
                SetString(_comboBoxSmartIO, value);
            }
        }

        /// <summary>
        /// Port and baud properties pass combo text in both directions. A stored port that is no
        /// longer present is still written as text.
        /// </summary>
        public String Rs232Port
        {
            get
            {
                return GetString(_comboBoxRS232Port);
            }
            set
            {
                SetString(_comboBoxRS232Port, value);
            }
        }

        public String Rs232BaudRate
        {
            get
            {
                return GetString(_comboBoxRS232BaudRate);
            }
            set
            {
                SetString(_comboBoxRS232BaudRate, value);
            }
        }

        public String ModemPort
        {
            get
            {
                return GetString(_comboBoxModemPort);
            }
            set
            {
                SetString(_comboBoxModemPort, value);
            }
        }

        public String ModemBaudRate
        {
            get
            {
                return GetString(_comboBoxModemBaudRate);
            }
            set
            {
                SetString(_comboBoxModemBaudRate, value);
            }
        }

        /// <summary>
        /// The text box properties below are plain pass-throughs with no trimming or validation.
        /// </summary>
        public String ModemInitString
        {
            get
            {
                return _textBoxModemInitString.Text;
            }
            set
            {
                _textBoxModemInitString.Text = value;
            }
        }

        public String TcpAddress
        {
            get
            {
                return _textBoxTcpAddress.Text;
            }
            set
            {
                _textBoxTcpAddress.Text = value;
            }
        }

        public String TcpPort
        {
            get
            {
                return _textBoxTcpPort.Text;
            }
            set
            {
                _textBoxTcpPort.Text = value;
            }
        }

        public String DrasarenAddress
        {
            get
            {
                return _textBoxDrasarenAddress.Text;
            }
            set
            {
                _textBoxDrasarenAddress.Text = value;
            }
        }

        /// <summary>
        /// The box is read-only in the UI. The certificate button writes here through this setter,
        /// using "" for no certificate.
        /// </summary>
        public String DrasarenCertif
        {
            get
            {
                return _textBoxDrasarenCertif.Text;
            }
            set
            {
                _textBoxDrasarenCertif.Text = value;
            }
        }


        /// <summary>
        /// The stored value is "Да" or "Нет" whatever the UI language. Any combo text other than
        /// the localized "no", including empty text, reads as "Да". The same rule holds for
        /// HelpAreaDisable, RssiGraphEnable and HideKeys.
        /// </summary>
        public String NewsEnable
        {
            get
            {
                // The comparison is against the resource text looked up now, so the mapping
                // follows the current UI language.
                if (_comboBoxNewsEnable.Text == Application.Current.FindResource("no")?.ToString())
                {
                    return "Нет";
                }
                else
                {
                    return "Да";
                }
            }
            // Any stored value other than "Нет", null included, shows as the localized "yes".
            set
            {
                String strval;

                if (value == "Нет")
                {
                    strval = Application.Current.FindResource("no")?.ToString();
                }
                else
                {
                    strval = Application.Current.FindResource("yes")?.ToString();
                }

                SetString(_comboBoxNewsEnable, strval);
            }
        }

        /// <summary>
        /// Not tied to any control. It is set by the news button and can be reset by the caller
        /// through this setter.
        /// </summary>
        public Boolean NewsShowNow
        {
            get
            {
                return _newsShowNow;
            }
            set
            {
                _newsShowNow = value;
            }
        }

        /// <summary>
        /// The combo lists "no" first, but the mapping is the same as NewsEnable's. For example,
        /// empty text reads as "Да".
        /// </summary>
        public String HelpAreaDisable
        {
            get
            {
                if (_comboBoxHelpAreaDisable.Text == Application.Current.FindResource("no")?.ToString())
                {
                    return "Нет";
                }
                else
                {
                    return "Да";
                }
            }
            set
            {
                String strval;

                if (value == "Нет")
                {
                    strval = Application.Current.FindResource("no")?.ToString();
                }
                else
                {
                    strval = Application.Current.FindResource("yes")?.ToString();
                }

                SetString(_comboBoxHelpAreaDisable, strval);
            }
        }

        public String RssiGraphEnable
        {
            get
            {
                // Same mapping as NewsEnable. This combo exists in every language, though its row
                // is added only for ru-RU.
                if (_comboBoxRssiGraphEnable.Text == Application.Current.FindResource("no")?.ToString())
                {
                    return "Нет";
                }
                else
                {
                    return "Да";
                }
            }
            set
            {
                String strval;

                if (value == "Нет")
                {
                    strval = Application.Current.FindResource("no")?.ToString();
                }
                else
                {
                    strval = Application.Current.FindResource("yes")?.ToString();
                }

                SetString(_comboBoxRssiGraphEnable, strval);
            }
        }

        public String HideKeys
        {
            get
            {
                // Same text-to-"Да"/"Нет" rule as the other yes/no combos.
                if (_comboBoxHideKeys.Text == Application.Current.FindResource("no")?.ToString())
                {
                    return "Нет";
                }
                else
                {
                    return "Да";
                }
            }
            set
            {
                String strval;

                if (value == "Нет")
                {
                    strval = Application.Current.FindResource("no")?.ToString();
                }
                else
                {
                    strval = Application.Current.FindResource("yes")?.ToString();
                }

                SetString(_comboBoxHideKeys, strval);
            }
        }

        public String MonRefreshPeriod
        {
            get
            {
                // Returns the text as shown, one of 1 to 60 from the list or whatever was set,
                // with no conversion to a number.
                return _comboBoxMonRefresh.Text;
            }
            set
            {
                // A null stored value leaves the current text unchanged instead of clearing it.
                if (value != null)
                    SetString(_comboBoxMonRefresh, value);
            }
        }

        /// <summary>
        /// Text other than the localized "turnedOff", including empty text, reads as 1. In the
        /// setter, any nonzero value shows as "turnedOn".
        /// </summary>
        public byte SimToolKit
        {
            get
            {

                // Only an exact match with the localized "turnedOff" gives 0. For example, text
                // left empty after loading gives 1.
                if (GetString(_comboBoxSimToolKit) == Application.Current.FindResource("turnedOff")?.ToString())
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            set
            {
                // For example, 0 shows "turnedOff", and 1 or 255 both show "turnedOn".
                SetString(_comboBoxSimToolKit, value == 0 ? Application.Current.FindResource("turnedOff")?.ToString() : Application.Current.FindResource("turnedOn")?.ToString());
            }
        }

        /// <summary>
        /// Read only when ConfigCreateView decides whether to add the SIM toolkit row.
        /// </summary>
        public Boolean SimToolKitVisible
        {
            get
            {
                return _comboBoxSimToolKitVisible;
            }
            set
            {
                _comboBoxSimToolKitVisible = value;
            }
        }

        /// <summary>
        /// Codes 0–3 match the four combo items. The "PAP " item carries a trailing space, and the
        /// getter and setter must match it exactly. Text that matches none of them gives 255, and
        /// setting a value above 3 clears the text.
        /// </summary>
        public Byte PPPAuth
        {
            get
            {
                // GetString is called again for each test. For example, "CHAP" fails the first two
                // tests and returns 2, and "PAP" without the trailing space falls through to 255.
                if (GetString(_comboBoxPPPAuth) == "PAP/CHAP")
                {
                    return 0;
                }
                else if (GetString(_comboBoxPPPAuth) == "PAP ")
                {
                    return 1;
                }
                else if (GetString(_comboBoxPPPAuth) == "CHAP")
                {
                    return 2;
                }
                else if (GetString(_comboBoxPPPAuth) == Application.Current.FindResource("no")?.ToString())
                {
                    return 3;
                }
                else
                {
                    return 255;
                }
            }
            set
            {
                // For example, setting 2 shows "CHAP", and setting 7 clears the text, which the
                // getter then reads back as 255.
                if (value == 0)
                {
                    SetString(_comboBoxPPPAuth, "PAP/CHAP");
                }
                else if (value == 1)
                {
                    SetString(_comboBoxPPPAuth, "PAP ");
                }
                else if (value == 2)
                {
                    SetString(_comboBoxPPPAuth, "CHAP");
                }
                else if (value == 3)
                {
                    SetString(_comboBoxPPPAuth, (Application.Current.FindResource("no")?.ToString()));
                }
                else
                {
                    SetString(_comboBoxPPPAuth, "");
                }
            }
        }

        /// <summary>
        /// Controls whether ConfigCreateView adds the PPP authorization row.
        /// </summary>
        public Boolean PPPAuthVisible
        {
            get
            {
                return _comboBoxPPPAuthVisible;
            }
            set
            {
                _comboBoxPPPAuthVisible = value;
            }
        }



        /// <summary>
        /// Finds the enum member whose ToText equals the combo text. If none matches, it returns 0.
        /// </summary>
        public byte GPriority
        {
            get
            {
                String value;


                // The search covers every enum member, TPriUNKNOWN included, even though the combo
                // never lists it.
                value = GetString(_comboBoxGPriority);
                foreach (EnumTPriModem enumtPriModem in (EnumTPriModem[])System.Enum.GetValues(typeof(EnumTPriModem)))
                {
                    if (enumtPriModem.ToText() == value)
                    {
                        return (byte)enumtPriModem;
                    }
                }
                // 0 is returned as a plain number whether or not some enum member has that value.
                return 0;


            }
            // Casting to EnumTPriModem does not check the value, so a byte outside the enum is
            // handed to ToText as it is.
            set
            {
                SetString(_comboBoxGPriority, ((EnumTPriModem)value).ToText());
            }
        }

        /// <summary>
        /// Controls whether ConfigCreateView adds the modem priority row.
        /// </summary>
        public Boolean GPriorityVisible
        {
            get
            {
                return _comboBoxGPriorityVisible;
            }
            set
            {
                _comboBoxGPriorityVisible = value;
            }
        }

        /// <summary>
        /// Text that parses above 1048575 (0xFFFFF, the largest 20-bit value) reads as 0, the same
        /// as "auto".
        /// </summary>
        public UInt32 CodeMultiSim1
        {
            get
            {
                // The text is parsed twice, once for the check and once for the result. For
                // example, "25020" returns 25020 and "2000000" returns 0.
                if (_textBoxCodeMultiSim1.Text.ToUInt32Ex() <= 1048575)
                {
                    return _textBoxCodeMultiSim1.Text.ToUInt32Ex();
                }
                else
                {
                    return 0;
                }
            }
            // The setter also syncs the operator combo. The five preset codes select their name
            // and lock the text box. Any other code selects the user-defined item and unlocks the
            // box for editing. CodeMultiSim2 follows the same rules.
            set
            {
                // The text is written before the combo is synced, so the box already holds the new
                // code when the combo's SelectionChanged runs.
                _textBoxCodeMultiSim1.Text = value.ToString();
                // The box is locked by default and unlocked only in the final else branch, for
                // codes that are not presets.
                _textBoxCodeMultiSim1.IsEnabled = false;

                // Only 0 and the four listed codes count as presets. For example, 25003 selects
                // the user-defined item and leaves the box editable.
                if (value == 0)
                {
                    _comboBoxCodeMultiSim1.Text = Application.Current.FindResource("auto")?.ToString();
                }
                else if (value == 25001)
                {
                    _comboBoxCodeMultiSim1.Text = "MTC";
                }
                else if (value == 25002)
                {
                    _comboBoxCodeMultiSim1.Text = "Megafon";
                }
                else if (value == 25020)
                {
                    _comboBoxCodeMultiSim1.Text = "Tele2";
                }
                else if (value == 25099)
                {
                    _comboBoxCodeMultiSim1.Text = "Beeline";
                }
                else
                {
                    _comboBoxCodeMultiSim1.Text = Application.Current.FindResource("comboUserDef")?.ToString();
                    _textBoxCodeMultiSim1.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Mirrors CodeMultiSim1 for the second SIM box, including the 1048575 limit and the same
        /// preset codes.
        /// </summary>
        public UInt32 CodeMultiSim2
        {
            get
            {
                if (_textBoxCodeMultiSim2.Text.ToUInt32Ex() <= 1048575)
                {
                    return _textBoxCodeMultiSim2.Text.ToUInt32Ex();
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                _textBoxCodeMultiSim2.Text = value.ToString();
                _textBoxCodeMultiSim2.IsEnabled = false;

                if (value == 0)
                {
                    _comboBoxCodeMultiSim2.Text = Application.Current.FindResource("auto")?.ToString();
                }
                else if (value == 25001)
                {
                    _comboBoxCodeMultiSim2.Text = "MTC";
                }
                else if (value == 25002)
                {
                    _comboBoxCodeMultiSim2.Text = "Megafon";
                }
                else if (value == 25020)
                {
                    _comboBoxCodeMultiSim2.Text = "Tele2";
                }
                else if (value == 25099)
                {
                    _comboBoxCodeMultiSim2.Text = "Beeline";
                }
                else
                {
                    _comboBoxCodeMultiSim2.Text = Application.Current.FindResource("comboUserDef")?.ToString();
                    _textBoxCodeMultiSim2.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// One flag shows or hides both SIM code rows together.
        /// </summary>
        public Boolean CodeMultiSimVisible
        {
            get
            {
                return _codeMultiSimVisible;
            }
            set
            {
                _codeMultiSimVisible = value;
            }
        }

        /// <summary>
        /// Creates every control exactly once. Rebuilds in ConfigCreateView reuse these instances,
        /// so their values survive a channel change.
        /// </summary>
        void ConfigInitControls(int GListType)
        {
            // The news flag starts lowered each time the dialog is built.
            _newsShowNow = false;

            // Subscribes so that the language combo follows app-wide language changes made while
            // the dialog exists.
            TelroLio.App.LanguageChanged += LanguageChanged;

            var currentCulture = TelroLio.App.Language;
            _comboBoxLanguage = new ComboBox();
            _comboBoxLanguage.Items.Clear();
            // The item for the current culture is selected before it is added to Items, so no
            // SelectionChanged handler has been attached yet.
            foreach (var culture in TelroLio.App.Languages)
            {
                var item = new ComboBoxItem();
                // Content is the visible name, and Tag holds the culture that LanguageChanged and
                // ChangeLanguageClick read back.
                item.Content = culture.DisplayName;
                item.Tag = culture;
                if (culture.Equals(currentCulture))
                {
                    _comboBoxLanguage.SelectedItem = item;
                }
                _comboBoxLanguage.Items.Add(item);
            }

            _comboBoxConnectTyp = new ComboBox();
            // When run from admin, only the TCP/IP channel is offered. The last channel option is
            // added only if drasaren.ini exists beside the program.
            if (!IsRunFromAdmin)
            {
                _comboBoxConnectTyp.Items.Add(Application.Current.FindResource("connectTypeUSB").ToString());
                _comboBoxConnectTyp.Items.Add(Application.Current.FindResource("connectTypeDATA").ToString());
            }
            _comboBoxConnectTyp.Items.Add(Application.Current.FindResource("connectTypeTcpIp").ToString());
            if (!IsRunFromAdmin)
            {
                _comboBoxConnectTyp.Items.Add(Application.Current.FindResource("connectTypeEthernet").ToString());
                _comboBoxConnectTyp.Items.Add(Application.Current.FindResource("connectTypeRs232").ToString());
                if (File.Exists(Program.DirName + "\\drasaren.ini"))
                    _comboBoxConnectTyp.Items.Add(Application.Current.FindResource("connectTypeDrasaren").ToString());
            }
            // The handler is attached after the items are added and before PrefConfig.Load writes
            // ConnectTypStr.
            _comboBoxConnectTyp.SelectionChanged += _comboBoxChannelType_SelectionChanged;

            // Attempt counts are offered as text, running 1 to 7, then 10, 20, 50 and 100.
            _comboBoxDeviceIOAttempts = new ComboBox();
            _comboBoxDeviceIOAttempts.Items.Add("1");
            _comboBoxDeviceIOAttempts.Items.Add("2");
            _comboBoxDeviceIOAttempts.Items.Add("3");
            _comboBoxDeviceIOAttempts.Items.Add("4");
            _comboBoxDeviceIOAttempts.Items.Add("5");
            _comboBoxDeviceIOAttempts.Items.Add("6");
            _comboBoxDeviceIOAttempts.Items.Add("7");
            _comboBoxDeviceIOAttempts.Items.Add("10");
            _comboBoxDeviceIOAttempts.Items.Add("20");
            _comboBoxDeviceIOAttempts.Items.Add("50");
            _comboBoxDeviceIOAttempts.Items.Add("100");
            // The "notLimited" item is localized text, so turning DeviceIOAttempts into a number
            // is left to whoever reads it.
            _comboBoxDeviceIOAttempts.Items.Add(Application.Current.FindResource("notLimited")?.ToString());

            // The order is yes then no, the opposite of the view combos below.
            _comboBoxSmartIO = new ComboBox();
            _comboBoxSmartIO.Items.Add(Application.Current.FindResource("yes")?.ToString());
            _comboBoxSmartIO.Items.Add(Application.Current.FindResource("no")?.ToString());
            _comboBoxSmartIO.ToolTip = Application.Current.FindResource("writeOnlyModifiedConfigurationBlocks")?.ToString();

            // Port lists are read once here, so ports added while the dialog is open do not
            // appear.
            _comboBoxRS232Port = new ComboBox();
            InitPortName(_comboBoxRS232Port);

            _comboBoxRS232BaudRate = new ComboBox();
            InitBaudrate(_comboBoxRS232BaudRate);

            _comboBoxModemPort = new ComboBox();
            InitPortName(_comboBoxModemPort);

            _comboBoxModemBaudRate = new ComboBox();
            InitBaudrate(_comboBoxModemBaudRate);

            // The modem init string, TCP address and TCP port are free text with no format check.
            _textBoxModemInitString = new TextBox();
            _textBoxTcpAddress = new TextBox();
            _textBoxTcpPort = new TextBox();

            _textBoxDrasarenAddress = new TextBox();

            _textBoxDrasarenCertif = new TextBox();
            // The right margin leaves a gap between the text box and the picker button in the
            // shared row.
            _textBoxDrasarenCertif.Margin = new Thickness(0, 0, 4, 0);
            _textBoxDrasarenCertif.IsReadOnly = true;

            _buttonDrasarenCertifShow = new Button();
            _buttonDrasarenCertifShow.Content = "...";
            _buttonDrasarenCertifShow.ToolTip = "Выбор сертификата из доступных";
            // The button sits in column 1, and the text box stays in column 0 by default,
            // splitting the row 90/10.
            _buttonDrasarenCertifShow.SetValue(Grid.ColumnProperty , 1);
            _buttonDrasarenCertifShow.Click += _buttonDrasarenCertifShow_Click;

            // The star widths are relative, so 0.9 and 0.1 give the two columns a 9:1 share of the
            // row width.
            _gridDrasarenCertif = new Grid();
            _gridDrasarenCertif.ColumnDefinitions.Add(new ColumnDefinition());
            _gridDrasarenCertif.ColumnDefinitions.Add(new ColumnDefinition());
            _gridDrasarenCertif.ColumnDefinitions[0].Width = new GridLength(0.9, GridUnitType.Star);
            _gridDrasarenCertif.ColumnDefinitions[1].Width = new GridLength(0.1, GridUnitType.Star);
            _gridDrasarenCertif.Children.Add(_textBoxDrasarenCertif);
            _gridDrasarenCertif.Children.Add(_buttonDrasarenCertifShow);

            _comboBoxNewsEnable = new ComboBox();
            // The margin separates the combo from the button in column 1.
            _comboBoxNewsEnable.Margin = new Thickness(0, 0, 4, 0);
            _comboBoxNewsEnable.Items.Add(Application.Current.FindResource("yes")?.ToString());
            _comboBoxNewsEnable.Items.Add(Application.Current.FindResource("no")?.ToString());

            _buttonShowNews = new Button();
            _buttonShowNews.Content = Application.Current.FindResource("seeAll")?.ToString();
            _buttonShowNews.ToolTip = Application.Current.FindResource("viewAllNewsForTheActiveDeviceType")?.ToString(); 
            // The button goes in column 1. The combo keeps the default column 0 and gets the 0.3
            // share set below.
            _buttonShowNews.SetValue(Grid.ColumnProperty, 1);
            _buttonShowNews.Click += _buttonShowNews_Click;

            _gridNews = new Grid();
            _gridNews.ColumnDefinitions.Add(new ColumnDefinition());
            _gridNews.ColumnDefinitions.Add(new ColumnDefinition());
            _gridNews.ColumnDefinitions[0].Width = new GridLength(0.3, GridUnitType.Star);
            _gridNews.ColumnDefinitions[1].Width = new GridLength(0.7, GridUnitType.Star);
            _gridNews.Children.Add(_comboBoxNewsEnable);
            _gridNews.Children.Add(_buttonShowNews);

            // The three view combos list "no" first. Their properties map the text, not the index.
            _comboBoxHelpAreaDisable = new ComboBox();
            _comboBoxHelpAreaDisable.Items.Add(Application.Current.FindResource("no")?.ToString());
            _comboBoxHelpAreaDisable.Items.Add(Application.Current.FindResource("yes")?.ToString());

            _comboBoxRssiGraphEnable = new ComboBox();
            _comboBoxRssiGraphEnable.Items.Add(Application.Current.FindResource("no")?.ToString());
            _comboBoxRssiGraphEnable.Items.Add(Application.Current.FindResource("yes")?.ToString());

            _comboBoxHideKeys = new ComboBox();
            _comboBoxHideKeys.Items.Add(Application.Current.FindResource("no")?.ToString());
            _comboBoxHideKeys.Items.Add(Application.Current.FindResource("yes")?.ToString());

            // Refresh period choices run 1, 5, 10, 15, 30, 45 and 60.
            _comboBoxMonRefresh = new ComboBox();
            _comboBoxMonRefresh.Items.Add("1");
            _comboBoxMonRefresh.Items.Add("5");
            _comboBoxMonRefresh.Items.Add("10");
            _comboBoxMonRefresh.Items.Add("15");
            _comboBoxMonRefresh.Items.Add("30");
            _comboBoxMonRefresh.Items.Add("45");
            _comboBoxMonRefresh.Items.Add("60");

            _comboBoxSimToolKit = new ComboBox();
            _comboBoxSimToolKit.Items.Add(Application.Current.FindResource("turnedOff")?.ToString());
            _comboBoxSimToolKit.Items.Add(Application.Current.FindResource("turnedOn")?.ToString());
            // The tooltip text comes from resources, like the other network row tooltips.
            _comboBoxSimToolKit.ToolTip = Application.Current.FindResource("defaultDisabledMessage")?.ToString();
            // The network rows stay hidden until the caller sets the *Visible flags. These flags
            // are read only when ConfigCreateView runs.
            SimToolKitVisible = false;

            _comboBoxPPPAuth = new ComboBox();
            _comboBoxPPPAuth.Items.Add("PAP/CHAP");
            // This item's trailing space is part of its text and must match the PPPAuth getter and
            // setter.
            _comboBoxPPPAuth.Items.Add("PAP ");
            _comboBoxPPPAuth.Items.Add("CHAP");
            _comboBoxPPPAuth.Items.Add(Application.Current.FindResource("no")?.ToString());
            _comboBoxPPPAuth.ToolTip = Application.Current.FindResource("defaultPapChapMessage")?.ToString();
            PPPAuthVisible = false;


            // GListType limits the priority choices: 1 and 2 each allow a fixed subset, and any
            // other value allows all of them. TPriUNKNOWN is never listed.
            _comboBoxGPriority = new ComboBox();
            // For example, GListType 1 lists AUTO, 2G, 3G and 4G in enum order, and GListType 2
            // lists AUTO, 2G and 24G.
            foreach (EnumTPriModem enumtPriModem in (EnumTPriModem[])System.Enum.GetValues(typeof(EnumTPriModem)))
            {
                Boolean isAdd;

                isAdd = false;
                if (GListType == 1)
                {
                    if (enumtPriModem == EnumTPriModem.TPriAUTO ||
                        enumtPriModem == EnumTPriModem.TPri2G ||
                        enumtPriModem == EnumTPriModem.TPri3G ||
                        enumtPriModem == EnumTPriModem.TPri4G)
                        isAdd = true;
                }
                else if(GListType == 2)
                {
                    if (enumtPriModem == EnumTPriModem.TPriAUTO ||
                        enumtPriModem == EnumTPriModem.TPri2G ||
                        enumtPriModem == EnumTPriModem.TPri24G)
                        isAdd = true;
                }
                else
                {
                    isAdd = true;
                }

                // The UNKNOWN check is separate from the GListType filter, so it applies even when
                // every member is allowed.
                if (enumtPriModem != EnumTPriModem.TPriUNKNOWN && isAdd == true)
                {
                    _comboBoxGPriority.Items.Add(enumtPriModem.ToText());
                }
            }
            _comboBoxGPriority.ToolTip = Application.Current.FindResource("gPriorityMessage")?.ToString();
            GPriorityVisible = false;

            _comboBoxCodeMultiSim1 = new ComboBox();
            // The margin separates the operator combo from the code box beside it.
            _comboBoxCodeMultiSim1.Margin = new Thickness(0, 0, 4, 0);
            _comboBoxCodeMultiSim1.Items.Add(Application.Current.FindResource("auto")?.ToString());
            _comboBoxCodeMultiSim1.Items.Add("MTC");
            _comboBoxCodeMultiSim1.Items.Add("Megafon");
            _comboBoxCodeMultiSim1.Items.Add("Tele2");
            _comboBoxCodeMultiSim1.Items.Add("Beeline");
            _comboBoxCodeMultiSim1.Items.Add(Application.Current.FindResource("comboUserDef")?.ToString());
            // The handler turns a chosen operator into a code written through CodeMultiSim1.
            _comboBoxCodeMultiSim1.SelectionChanged += _comboBoxCodeMultiSim1_SelectionChanged;

            _textBoxCodeMultiSim1 = new TextBox();
            // The code box takes column 1, and the operator combo stays in column 0, splitting the
            // row 70/30.
            _textBoxCodeMultiSim1.SetValue(Grid.ColumnProperty, 1);
            // Six characters are enough for every value up to 1048575, the limit the getter
            // enforces.
            _textBoxCodeMultiSim1.MaxLength = 6;   

            // The 0.7 and 0.3 star widths split the row 7:3 between the combo and the code box.
            _gridCodeMultiSim1 = new Grid();
            _gridCodeMultiSim1.ColumnDefinitions.Add(new ColumnDefinition());
            _gridCodeMultiSim1.ColumnDefinitions.Add(new ColumnDefinition());
            _gridCodeMultiSim1.ColumnDefinitions[0].Width = new GridLength(0.7, GridUnitType.Star);
            _gridCodeMultiSim1.ColumnDefinitions[1].Width = new GridLength(0.3, GridUnitType.Star);
            _gridCodeMultiSim1.Children.Add(_comboBoxCodeMultiSim1);
            _gridCodeMultiSim1.Children.Add(_textBoxCodeMultiSim1);

            // Built the same way as the SIM 1 controls, with its own handler and grid.
            _comboBoxCodeMultiSim2 = new ComboBox();
            _comboBoxCodeMultiSim2.Margin = new Thickness(0, 0, 4, 0);
            _comboBoxCodeMultiSim2.Items.Add(Application.Current.FindResource("auto")?.ToString());
            _comboBoxCodeMultiSim2.Items.Add("MTC");
            _comboBoxCodeMultiSim2.Items.Add("Megafon");
            _comboBoxCodeMultiSim2.Items.Add("Tele2");
            _comboBoxCodeMultiSim2.Items.Add("Beeline");
            _comboBoxCodeMultiSim2.Items.Add(Application.Current.FindResource("comboUserDef")?.ToString());
            _comboBoxCodeMultiSim2.SelectionChanged += _comboBoxCodeMultiSim2_SelectionChanged;

            _textBoxCodeMultiSim2 = new TextBox();
            _textBoxCodeMultiSim2.SetValue(Grid.ColumnProperty, 1);
            // MaxLength limits typing only. CodeMultiSim2's setter can still write longer numbers
            // into the box.
            _textBoxCodeMultiSim2.MaxLength = 6;

            _gridCodeMultiSim2 = new Grid();
            _gridCodeMultiSim2.ColumnDefinitions.Add(new ColumnDefinition());
            _gridCodeMultiSim2.ColumnDefinitions.Add(new ColumnDefinition());
            _gridCodeMultiSim2.ColumnDefinitions[0].Width = new GridLength(0.7, GridUnitType.Star);
            _gridCodeMultiSim2.ColumnDefinitions[1].Width = new GridLength(0.3, GridUnitType.Star);
            _gridCodeMultiSim2.Children.Add(_comboBoxCodeMultiSim2);
            _gridCodeMultiSim2.Children.Add(_textBoxCodeMultiSim2);

            CodeMultiSimVisible = false;

        }

        /// <summary>
        /// "Без сертификата" stands for an empty certificate. It is stored as "" and shown as that
        /// item when the dialog opens. The stored value changes only if the prompt returns true.
        /// </summary>
        void _buttonDrasarenCertifShow_Click(object sender, RoutedEventArgs e)
        {
            WindowPromt windowPromt;
            List<String> lstrCrts;

            // The prompt supplies the combo that lists the choices and a dialog result that
            // confirms them.
            windowPromt = new WindowPromt("Выбор сертификата из доступных", true, false);
            // The no-certificate item is always first, ahead of the certificates returned below.
            windowPromt.PART_comboBox.Items.Add("Без сертификата");
            // Each returned string becomes one item, in the order the list gives them.
            lstrCrts = MirevelComApiClient.GetCertificatesAll();
            for (int i =0; i < lstrCrts.Count;i++)
            {
                windowPromt.PART_comboBox.Items.Add(lstrCrts[i]);  
            }
            // A stored certificate is preselected by value. An empty store falls back to the
            // no-certificate item.
            if (DrasarenCertif != "")
            {
                windowPromt.PART_comboBox.SelectedValue = DrasarenCertif;
            }
            else
            {
                windowPromt.PART_comboBox.SelectedValue = "Без сертификата";
            }


            if (windowPromt.ShowDialog() == true)
            {
                // The choice is read from the combo Text, so whatever the combo shows at closing
                // is what gets stored.
                if (windowPromt.PART_comboBox.Text == "Без сертификата")
                {
                    DrasarenCertif = "";
                }
                else
                {
                    DrasarenCertif = windowPromt.PART_comboBox.Text;
                }
            }
        }

        /// <summary>
        /// Closes the dialog with a true result and raises the flag, so the caller can tell a news
        /// request apart from a plain OK.
        /// </summary>
        void _buttonShowNews_Click(object sender, RoutedEventArgs e)
        {
            // The flag is raised before DialogResult closes the dialog, so Window_Closing and the
            // caller both see it set.
            _newsShowNow = true;
            DialogResult = true;
        }

        /// <summary>
        /// Rebuilds the whole list when the channel changes, so only the parameter rows for the new
        /// channel stay visible. The guard skips the change when Text still equals the new item (no
        /// real change) or when Text is empty (first selection during loading).
        /// </summary>
        void _comboBoxChannelType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            String val;
            String val2;

            // Text is compared with the newly selected item's text to tell a real change from a
            // repeat.
            val = (sender as ComboBox).Text;
            val2 = "";
            if ((sender as ComboBox).SelectedItem != null)
            {
                val2 = (sender as ComboBox).SelectedItem.ToString();
                if (val2 != val && val != "")
                {
                    // Setting the property here keeps Text in step with the new selection before
                    // ConfigCreateView reads ConnectTypStr to pick the rows.
                    ConnectTypStr = val2;
                    // Rebuilding clears the list and adds rows again. Because the control
                    // instances are reused, values typed for other channels are kept.
                    ConfigCreateView();
                    // Grouping is reapplied so the refilled list is grouped by category again.
                    ConfigRefreshView();
                }
            }
        }


        /// <summary>
        /// Picking a preset writes its code, which in turn relocks the text box through the setter.
        /// Picking user-defined writes 25000 as a starting value and unlocks the box.
        /// </summary>
        void _comboBoxCodeMultiSim1_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            String val;
            String val2;

            val = (sender as ComboBox).Text;
            val2 = "";
            if ((sender as ComboBox).SelectedItem != null)
            {
                val2 = (sender as ComboBox).SelectedItem.ToString();
                // The same guard as the channel handler. When the setter below writes the matching
                // combo text, the change raised by that write fails this test, so the handler does
                // not loop.
                if (val2 != val && val != "")
                {
                    // For example, picking the third preset calls the setter with 25020, which
                    // writes "25020", locks the box and sets the combo text to the item already
                    // chosen.
                    if (val2 == Application.Current.FindResource("auto")?.ToString())
                    {
                        CodeMultiSim1 = 0;
                    }
                    else if (val2 == "MTC")
                    {
                        CodeMultiSim1 = 25001;
                    }
                    else if (val2 == "Megafon")
                    {
                        CodeMultiSim1 = 25002;
                    }
                    else if (val2 == "Tele2")
                    {
                        CodeMultiSim1 = 25020;
                    }
                    else if (val2 == "Beeline")
                    {
                        CodeMultiSim1 = 25099;
                    }
                    else
                    {
                        // The user-defined item gets 25000, which is not a preset, so the setter
                        // unlocks the box for editing.
                        CodeMultiSim1 = 25000;
                    }
                }
            }
        }
        /// <summary>
        /// Same as the SIM 1 handler, applied to the second code.
        /// </summary>
        void _comboBoxCodeMultiSim2_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            String val;
            String val2;

            val = (sender as ComboBox).Text;
            val2 = "";
            if ((sender as ComboBox).SelectedItem != null)
            {
                val2 = (sender as ComboBox).SelectedItem.ToString();
                if (val2 != val && val != "")
                {
                    // The same mapping as SIM 1, written through CodeMultiSim2.
                    if (val2 == Application.Current.FindResource("auto")?.ToString())
                    {
                        CodeMultiSim2 = 0;
                    }
                    else if (val2 == "MTC")
                    {
                        CodeMultiSim2 = 25001;
                    }
                    else if (val2 == "Megafon")
                    {
                        CodeMultiSim2 = 25002;
                    }
                    else if (val2 == "Tele2")
                    {
                        CodeMultiSim2 = 25020;
                    }
                    else if (val2 == "Beeline")
                    {
                        CodeMultiSim2 = 25099;
                    }
                    else
                    {
                        // The user-defined item starts SIM 2 at 25000 too, leaving the box
                        // editable.
                        CodeMultiSim2 = 25000;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the rows from the current channel, the UI language, lang.ini and the four
        /// visibility flags. It is called from Window_Loaded and from the channel handler.
        /// </summary>
        void ConfigCreateView()
        {
            String crtviewLanguage;
            String crtsettingGeneral;
            String connectionChannelUsed;
            String connectionAttempts;
            String quickWriteConfiguration;
            String connectionsParametersViaComPort;
            String port;
            String speed;
            String connectionParametersViaDataModem;
            String stringInitilization;
            String connectionParametersViaTcpIp;
            String connectionParametersViaDrasaren;
            String address;
            String crt;
            String news;
            String allowNotifications;
            String view;
            String hideCommentField;
            String graphOfTheSignalLevelOfRadioSensors;
            String hideKeyCode;
            String monRefreshPeriod;
            String networkConfiguration;
            String sIMToolkitSupport;
            String authorizationTypePPP;
            String modemGPriority;
            String codeMultiSim;

            // The list is rebuilt from scratch on every call, so each call can drop or add rows
            // without leaving duplicates behind.
            _items.Clear();

            // Labels are looked up again on every rebuild, so they follow the resources in effect
            // at that moment.
            crtviewLanguage = Application.Current.FindResource("currentLanguage").ToString();

            crtsettingGeneral = Application.Current.FindResource("settingGeneral").ToString();
            connectionChannelUsed = Application.Current.FindResource("connectionChannelUsed").ToString();
            connectionAttempts = Application.Current.FindResource("connectionAttempts").ToString();
            quickWriteConfiguration = Application.Current.FindResource("quickWriteConfiguration").ToString();

            connectionsParametersViaComPort = Application.Current.FindResource("connectionsParametersViaComPort").ToString();
            port = Application.Current.FindResource("port").ToString();
            speed = Application.Current.FindResource("speed").ToString();

            connectionParametersViaDataModem = Application.Current.FindResource("connectionParametersViaDataModem").ToString();
            stringInitilization = Application.Current.FindResource("stringInitilization").ToString();

            connectionParametersViaTcpIp = Application.Current.FindResource("connectionParametersViaTcpIp").ToString();
            connectionParametersViaDrasaren = Application.Current.FindResource("connectionParametersViaDrasaren").ToString();
            address = Application.Current.FindResource("address").ToString();
            crt = Application.Current.FindResource("crt").ToString();

            news = Application.Current.FindResource("news").ToString();
            allowNotifications = Application.Current.FindResource("allowNotifications").ToString();

            view = Application.Current.FindResource("view").ToString();
            hideCommentField = Application.Current.FindResource("hideCommentField").ToString();
            graphOfTheSignalLevelOfRadioSensors = Application.Current.FindResource("graphOfTheSignalLevelOfRadioSensors").ToString();
            hideKeyCode = Application.Current.FindResource("hideKeyCode").ToString();
            monRefreshPeriod = Application.Current.FindResource("monRefreshPeriod").ToString();

            networkConfiguration = Application.Current.FindResource("networkConfiguration").ToString();
            sIMToolkitSupport = Application.Current.FindResource("sIMToolkitSupport").ToString();
            authorizationTypePPP = Application.Current.FindResource("authorizationTypePPP").ToString();
            modemGPriority = Application.Current.FindResource("modemGPriority").ToString();
            codeMultiSim = Application.Current.FindResource("codeMultiSim").ToString();

            // The three general rows are added on every rebuild, whatever the channel.
            AddToView(crtsettingGeneral, connectionChannelUsed, _comboBoxConnectTyp);
            AddToView(crtsettingGeneral, connectionAttempts, _comboBoxDeviceIOAttempts);
            AddToView(crtsettingGeneral, quickWriteConfiguration, _comboBoxSmartIO);
            // Rows are chosen by comparing the stored channel string with DeviceConnectTyp text.
            // USB and Ethernet match no branch, so they get no parameter rows.
            if (ConnectTypStr == DeviceConnectTyp.RS232.ToText())
            {
                // The same "port" and "speed" labels are reused under each channel's category. The
                // category tells them apart.
                AddToView(connectionsParametersViaComPort, port, _comboBoxRS232Port);
                AddToView(connectionsParametersViaComPort, speed, _comboBoxRS232BaudRate);
            }
            else if (ConnectTypStr == DeviceConnectTyp.DATA.ToText())
            {
                AddToView(connectionParametersViaDataModem, port, _comboBoxModemPort);
                AddToView(connectionParametersViaDataModem, speed, _comboBoxModemBaudRate);
                AddToView(connectionParametersViaDataModem, stringInitilization, _textBoxModemInitString);
            }
            else if (ConnectTypStr == DeviceConnectTyp.TCP_IP.ToText())
            {
                AddToView(connectionParametersViaTcpIp, address, _textBoxTcpAddress);
                AddToView(connectionParametersViaTcpIp, port, _textBoxTcpPort);
            }
            else if (ConnectTypStr == DeviceConnectTyp.DRASAREN.ToText())
            {
                AddToView(connectionParametersViaDrasaren, address, _textBoxDrasarenAddress);
                // The certificate row holds the grid, so the field and its button appear together.
                AddToView(connectionParametersViaDrasaren, crt, _gridDrasarenCertif);
            }


            // The news and RSSI graph rows are offered only for the ru-RU culture. With any other
            // language their controls still exist but are never shown.
            if (TelroLio.App.Language.Name == "ru-RU")
            {
                AddToView(news, allowNotifications, _gridNews);
            }


            // The language selector shows only when lang.ini sits next to the program.
            if (File.Exists(Program.DirName + "\\lang.ini")) 
                AddToView(view, crtviewLanguage, _comboBoxLanguage);
            // Rows in the view category follow this order: language, comment field, RSSI graph,
            // key code and refresh period, skipping any that are not shown.
            AddToView(view, hideCommentField, _comboBoxHelpAreaDisable);
            if (TelroLio.App.Language.Name == "ru-RU")
            {
                AddToView(view, graphOfTheSignalLevelOfRadioSensors, _comboBoxRssiGraphEnable);
            }
            AddToView(view, hideKeyCode, _comboBoxHideKeys);
            AddToView(view, monRefreshPeriod, _comboBoxMonRefresh);
            // The network rows depend only on flags, not on the channel. When all four flags are
            // off, the category does not appear.
            if (SimToolKitVisible == true)
                AddToView(networkConfiguration, sIMToolkitSupport, _comboBoxSimToolKit);
            if (PPPAuthVisible == true)
                AddToView(networkConfiguration, authorizationTypePPP, _comboBoxPPPAuth);
            if (GPriorityVisible == true)
                AddToView(networkConfiguration, modemGPriority, _comboBoxGPriority);
            if (CodeMultiSimVisible == true)
            {
                // The slot number is appended to the shared label, giving labels such as "<label>
                // 1" and "<label> 2".
                AddToView(networkConfiguration, codeMultiSim + " 1", _gridCodeMultiSim1);
                AddToView(networkConfiguration, codeMultiSim + " 2", _gridCodeMultiSim2);
            }
        }

        /// <summary>
        /// Keeps the combo selection in step with the app language when it changes somewhere else.
        /// Items whose Tag is not a CultureInfo are deselected.
        /// </summary>
        private void LanguageChanged(Object sender, EventArgs e)
        {
            // Every item is updated, so exactly one item whose Tag equals the app language stays
            // selected and all others are cleared.
            var currentCulture = TelroLio.App.Language;
            foreach (ComboBoxItem item in _comboBoxLanguage.Items)
            {
                var c = item.Tag as CultureInfo;
                // Setting IsSelected on each item changes the combo's selection without a
                // SelectionChanged handler on this combo.
                item.IsSelected = c != null && c.Equals(currentCulture);
            }
        }

        /// <summary>
        /// Applies the selected culture only when an item is selected and its Tag is a CultureInfo.
        /// Otherwise the app language stays as it is.
        /// </summary>
        public void ChangeLanguageClick()
        {
            // The cast relies on every item being a ComboBoxItem, as ConfigInitControls creates
            // them.
            var item = (ComboBoxItem)_comboBoxLanguage.SelectedItem;
            if (item != null)
            {
                var c = item.Tag as CultureInfo;
                // Assigning App.Language may raise LanguageChanged, which then resyncs this
                // combo's selection.
                if (c != null)
                    TelroLio.App.Language = c;
            }
        }




    }
}
