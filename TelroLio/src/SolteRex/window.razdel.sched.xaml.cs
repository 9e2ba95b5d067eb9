/*
 * Edits one schedule entry of a device model: a start time, a stop time and a two-bit behaviour
 * value kept in the low bits of Misc. The constructor copies the entry into private fields only
 * when BlockPartite3 exists and reports firmware and schedule support; otherwise _blockShed stays
 * null, the properties read as empty or UInt32.MaxValue and ignore writes, and OK just closes.
 * Edits stay in the private fields until OK, which checks that hour and minute are set or cleared
 * together and that the behaviour has the times it needs, then writes back only changed fields and
 * marks the block dirty. An hour or minute of 255 means unset.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SLibX;

namespace SolteRex
{
    /// <summary>
    /// Interaction logic for WindowRazdelSched.xaml
    /// </summary>
    public partial class WindowRazdelSched : Window
    {
        //---------------------------------------------------------
        private MirevelDeviceModel _model;
        /// <summary>
        /// Replacing Model after construction does not reload _blockShed or the time fields; they
        /// come only from the model passed to the constructor.
        /// </summary>
        public MirevelDeviceModel Model { get { return _model; } set { _model = value; } }
        //---------------------------------------------------------
        private int _razdelIndex;
        /// <summary>
        /// Null whenever scheduling is unavailable; every property and OK check it, or the same
        /// model conditions, before touching the entry.
        /// </summary>
        private DeviceBlockPartiteShed _blockShed;
        /// <summary>
        /// Working copy of the entry's Misc; only its low two bits, the behaviour, are used here.
        /// </summary>
        ushort _misc;
        /// <summary>
        /// Each of these four holds 0 to 23 or 0 to 59, or 255 when the box is empty.
        /// </summary>
        byte _hhSince;
        byte _mmSince;
        byte _hhTo;
        byte _mmTo;
        //---------------------------------------------------------
        public string SchedStartHH
        {
            get
            {
                if (_blockShed == null)
                    return "";
                if (_hhSince == 255)
                    return "";
                // Two digits, so 7 is shown as "07".
                return _hhSince.ToString("D2");
            }
            set
            {
                if (_blockShed == null || value == null) return;
                
                // Parsed by the ToIntEx extension with 10 as its argument; only the range check
                // below decides whether the value is kept.
                int hrs = value.ToIntEx(10);
                if (hrs < 0 || hrs > 23)
                {
                    WindowMessageBox.ShowError(Application.Current.FindResource("schedErrStartHour")?.ToString());// Ошибка ввода часа начала охраны. //Правильное значение часов 0 - 23"
                    // Cast to byte below, -1 becomes 255 in an unchecked context, the unset
                    // marker; an hour of 24 therefore shows the error and clears the field.
                    hrs = -1;
                }
                // An empty box always clears the field, whatever ToIntEx returned for it.
                if (value == "") hrs = -1;
                _hhSince = (byte)hrs;
            }
        }
        public string SchedStartMM
        {
            get
            {
                if (_blockShed == null)
                    return "";
                if (_mmSince == 255)
                    return "";
                return _mmSince.ToString("D2");
            }
            set
            {
                // Same scheme as the start hour, with minutes 0 to 59; out-of-range input is
                // stored as 255.
                if (_blockShed == null || value == null) return;
                int mins = value.ToIntEx(10);
                if (mins < 0 || mins > 59)
                {
                    WindowMessageBox.ShowError("Ошибка ввода времени начала охраны. Правильное значение минут 0 - 59");
                    mins = -1;
                }
                if (value == "") mins = -1;
                _mmSince = (byte)mins;
            }
        }
        public string SchedStopHH
        {
            get
            {
                if (_blockShed == null)
                    return "";
                if (_hhTo == 255)
                    return "";
                return _hhTo.ToString("D2");
            }
            set
            {
                if (_blockShed == null || value == null) return;
                int hrs = value.ToIntEx(10);
                if (hrs < 0 || hrs > 23)
                {
                    WindowMessageBox.ShowError(Application.Current.FindResource("schedErrStopHour")?.ToString());
                    hrs = -1;
                }
                if (value == "")
                    hrs = -1;
                _hhTo = (byte)hrs;
            }
        }
        public string SchedStopMM
        {
            get
            {
                if (_blockShed == null)
                    return "";
                if (_mmTo == 255)
                    return "";
                return _mmTo.ToString("D2");
            }
            set
            {
                if (_blockShed == null || value == null) return;
                int mins = value.ToIntEx(10);
                if (mins < 0 || mins > 59)
                {
                    WindowMessageBox.ShowError(Application.Current.FindResource("schedErrStopMin")?.ToString());
                    mins = -1;
                }
                if (value == "")
                    mins = -1;
                _mmTo = (byte)mins;
            }
        }
        public uint GuardBehaviour
        {
            get
            {
                if (_blockShed == null)
                    return UInt32.MaxValue;
                // Low two bits only, so the value is 0 to 3.
                return (uint)(_misc & 3);
            }
            set
            {
                if (_blockShed == null)
                    return;
                // Clears the low two bits and ORs in the new ones, and the byte cast drops bits 8
                // and up: _misc 0x0105 with value 2 gives 0x06. OK writes back only the low two
                // bits, so the stored upper bits are kept.
                _misc = (byte)(_misc & (~3) | value & 3);
            }
        }
        //---------------------------------------------------------
        public WindowRazdelSched(int razdelIndex, MirevelDeviceModel model)
        {
            // Set before InitializeComponent; the constructor and the window title both read it.
            _razdelIndex = razdelIndex;
            InitializeComponent();
            //
            Owner = Program.CurrentWindow;
            ShowInTaskbar = false;
            //
            _model = model;

            // _model.Config is read without a null check, so a non-null model must carry a config.
            if (_model != null && _model.Config.BlockPartite3 != null && _model.Config.BlockPartite3.IsSupportedByFirmware &&
                _model.Config.BlockPartite3.IsShedPartiteSupported)
            {
                _blockShed = _model.Config.BlockPartite3.ShedPartite[_razdelIndex];
                _misc = _blockShed.Misc;
                _hhSince = _blockShed.HHSince;
                _mmSince = _blockShed.MMSince;
                _hhTo = _blockShed.HHTo;
                _mmTo = _blockShed.MMTo;
            }
        }
        //---------------------------------------------------------
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Bound on load; the properties raise no change notification, so these contexts are
            // what refresh the boxes.
            PART_textBoxSchedStartHH.DataContext = this;
            PART_textBoxSchedStartMM.DataContext = this;
            PART_textBoxSchedStopHH.DataContext = this;
            PART_textBoxSchedStopMM.DataContext = this;
            PART_comboGuardBehaviour.DataContext = this;

            PART_buttonCancel.Focus();

            // For index 2 the title becomes the "schedTT" text, a space and "2".
            this.Title = Application.Current.FindResource("schedTT")?.ToString() + " " + (_razdelIndex);
        }
        //---------------------------------------------------------
        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }
        //---------------------------------------------------------
        private void PART_buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // With scheduling unavailable nothing is checked or written and the dialog still
            // closes with true.
            if (_model != null && _model.Config.BlockPartite3 != null && _model.Config.BlockPartite3.IsSupportedByFirmware &&
                _model.Config.BlockPartite3.IsShedPartiteSupported)
            {
                // A half-filled time is refused: hour 8 with minute 255 shows the start error and
                // keeps the dialog open.
                if (_hhSince != 255 || _mmSince != 255)
                {
                    if (_hhSince == 255 || _mmSince == 255)
                    {
                        WindowMessageBox.ShowError(Application.Current.FindResource("schedErrStartClear")?.ToString());
                        return;
                    }
                }
                if (_hhTo != 255 || _mmTo != 255)
                {
                    if (_hhTo == 255 || _mmTo == 255)
                    {
                        WindowMessageBox.ShowError(Application.Current.FindResource("schedErrStopClear")?.ToString());
                        return;
                    }
                }
                // Behaviour 1 needs a start time, 2 a stop time and 3 both; 0 needs neither.
                if ((_misc & 3) == 1)
                {
                    if (_hhSince == 255 || _mmSince == 255)
                    {
                        WindowMessageBox.ShowError(Application.Current.FindResource("schedErrStartFillOnlyDisarm")?.ToString());
                        return;
                    }
                }
                else if ((_misc & 3) == 2)
                {
                    if (_hhTo == 255 || _mmTo == 255)
                    {
                        WindowMessageBox.ShowError(Application.Current.FindResource("schedErrStopFillOnlyArm")?.ToString());
                        return;
                    }
                }
                else if ((_misc & 3) == 3)
                {
                    if (_hhSince == 255 || _mmSince == 255)
                    {
                        WindowMessageBox.ShowError(Application.Current.FindResource("schedErrStartFillProhibited")?.ToString());
                        return;
                    }
                    if (_hhTo == 255 || _mmTo == 255)
                    {
                        WindowMessageBox.ShowError(Application.Current.FindResource("schedErrStopFillProhibited")?.ToString());
                        return;
                    }
                }
                // All checks run before any write, so a refused entry is left untouched. Each
                // changed field sets WeekDayMask to 0xfe and marks the block dirty; if nothing
                // changed, the mask stays as it was.
                if (_blockShed.HHSince != _hhSince)
                {
                    _blockShed.WeekDayMask = 0xfe;
                    _blockShed.HHSince = _hhSince;
                    _model.Config.BlockPartite3.IsDirty = true;
                }
                if (_blockShed.MMSince != _mmSince)
                {
                    _blockShed.WeekDayMask = 0xfe;

                    _blockShed.MMSince = _mmSince;
                    _model.Config.BlockPartite3.IsDirty = true;
                }

                if (_blockShed.HHTo != _hhTo)
                {
                    _blockShed.WeekDayMask = 0xfe;
                    _blockShed.HHTo = _hhTo;
                    _model.Config.BlockPartite3.IsDirty = true;
                }
                if (_blockShed.MMTo != _mmTo)
                {
                    _blockShed.WeekDayMask = 0xfe;
                    _blockShed.MMTo = _mmTo;
                    _model.Config.BlockPartite3.IsDirty = true;
                }
                // Compares the stored low bits with the local low bits; the write keeps the
                // stored high bits.
                if ((_blockShed.Misc & 3) != (_misc & 3))
                {
                    _blockShed.Misc = (ushort)((_blockShed.Misc & (~3)) | (_misc & 3));
                    _model.Config.BlockPartite3.IsDirty = true;
                }
            }
            // Reached after a successful write, or when nothing needed writing.
            DialogResult = true;
        }
        //---------------------------------------------------------
        private void PART_buttonResetShed_Click(object sender, RoutedEventArgs e)
        {
            // Clears both times and the behaviour bits in the local copy only; the entry changes
            // only if OK is pressed afterwards.
            _hhSince = 255;
            _mmSince = 255;
            _hhTo = 255;
            _mmTo = 255;
            _misc = (byte)(_misc & (~3));

            // Setting the contexts to null and back makes the bindings read the cleared values, as
            // the properties raise no change notification.
            PART_textBoxSchedStartHH.DataContext = null;
            PART_textBoxSchedStartMM.DataContext = null;
            PART_textBoxSchedStopHH.DataContext = null;
            PART_textBoxSchedStopMM.DataContext = null;
            PART_comboGuardBehaviour.DataContext = null;

            PART_textBoxSchedStartHH.DataContext = this;
            PART_textBoxSchedStartMM.DataContext = this;
            PART_textBoxSchedStopHH.DataContext = this;
            PART_textBoxSchedStopMM.DataContext = this;
            PART_comboGuardBehaviour.DataContext = this;
        }
        //---------------------------------------------------------
    }
}
