/*
 * Edits the timing of one output block: the delay before switching, the work time and, in pulse
 * mode, the on and off times. Window_Loaded copies the four millisecond values from the block
 * returned by OutCommonBlockGet into fields and binds four combos to this window. The window's
 * properties convert between milliseconds and combo indexes through DelayToIndex and IndexToDelay.
 * Picking the custom index reveals a text box through the DecideEditCustom methods. Only the OK
 * handler writes the values back, reading custom text boxes and raising them to at least 100, then
 * marks the block dirty; otherwise the block is left unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SolteRex
{
    public partial class WindowOutputWorkMode : Window
    {
        /// <summary>
        /// Combo index for UInt32.MaxValue in lists that have a zero entry; lists without one use
        /// 22. Only WorkTime passes isConstDelay, and it has no zero entry, so it uses 22.
        /// </summary>
        private const int MAX_WORK_TIME_INDEX = 23;

        private MirevelDeviceModel _model;

        /// <summary>
        /// Both indexes go to OutCommonBlockGet; the OK handler marks the block dirty by
        /// _outIndexRemote alone.
        /// </summary>
        private int _outIndex;

        private int _outIndexRemote;

        /// <summary>
        /// Block being edited; assigned only in Window_Loaded when the config has output blocks,
        /// and written only by the OK handler.
        /// </summary>
        private CommonBlockOutput _cbOutput;

        /// <summary>
        /// Working copies in milliseconds. Edits stay here until OK, so closing any other way
        /// discards them.
        /// </summary>
        private UInt32 _delBefore;

        private UInt32 _wrkTime;

        private UInt32 _wrkTimeOn1;

        private UInt32 _wrkTimeOff1;

        public MirevelDeviceModel Model
        {
            set
            {
                _model = value;
            }
            get
            {
                return _model;
            }
        }

        public System.Windows.Media.ImageSource OutConstPng
        {
            get
            {
                return GuiImages.OutConst.Source;
            }
        }
        public System.Windows.Media.ImageSource OutPulsePng
        {
            get
            {
                return GuiImages.OutPulse.Source;
            }
        }

        /// <summary>
        /// Delay combo with a leading zero entry: index 0 is 0 ms, 1 to 21 are the presets and 22
        /// is custom. Picking 22 stores the raw number 22, which DecideEditCustomDelayBefore then
        /// replaces with 500.
        /// </summary>
        public UInt32 DelayBefore
        {
            set
            {
                _delBefore = IndexToDelay( value, true, false );

                DecideEditCustomDelayBefore( value );
            }
            get
            {
                return DelayToIndex( _delBefore, true, false );
            }
        }

        /// <summary>
        /// Work-time combo without a zero entry: 0 to 20 are the presets, 21 is custom and 22
        /// stands for UInt32.MaxValue.
        /// </summary>
        public UInt32 WorkTime
        {
            set
            {
                _wrkTime = IndexToDelay( value, false, true );

                DecideEditCustomWorkTime( value );
            }
            get
            {
                return DelayToIndex( _wrkTime, false, true );
            }
        }

        /// <summary>
        /// On and off combos: 0 to 20 are the presets and 21 is custom, with no zero entry and no
        /// UInt32.MaxValue entry.
        /// </summary>
        public UInt32 OnTime
        {
            set
            {
                _wrkTimeOn1 = IndexToDelay( value, false, false );

                DecideEditCustomOn( value );
            }
            get
            {
                return DelayToIndex( _wrkTimeOn1, false, false );
            }
        }

        public UInt32 OffTime
        {
            set
            {
                _wrkTimeOff1 = IndexToDelay( value, false, false );

                DecideEditCustomOff( value );
            }
            get
            {
                return DelayToIndex( _wrkTimeOff1, false, false );
            }
        }

        /// <summary>
        /// The indexes are stored before InitializeComponent; the model is read only later, in
        /// Window_Loaded and the OK handler.
        /// </summary>
        public WindowOutputWorkMode( int outIndex, int outIndexRemote,
            MirevelDeviceModel model )
        {
            _outIndex = outIndex;
            _outIndexRemote = outIndexRemote;

            InitializeComponent();

            Owner = Program.CurrentWindow;
            ShowInTaskbar = false;

            _model = model;
        }

        private void Window_Loaded( object sender, RoutedEventArgs e )
        {
            // Fallback title suffix when no block is loaded. A null model returns before Title is
            // set at all.
            String title = System.Windows.Application.Current.FindResource(
                "notDetermined" ).ToString();

            DeviceBase db = _model;
            if( db == null )
            {
                return;
            }
            // For the Sti type the config checked is that of DeviceSti, but the block is still
            // fetched through _model.
            if( _model.Typ == MirevelDeviceTyp.Sti )
            {
                db = _model.DeviceSti;
            }

            if( db != null )
            {
                if( (db.Config.BlockOutputs2 != null)
                || (db.Config.BlockOutputs2Remote != null) )
                {
                    _cbOutput = _model.OutCommonBlockGet( _outIndex,
                        _outIndexRemote );
                    title = _cbOutput.Name;

                    // Copied before DataContext is assigned, so the combos' first reads of the
                    // properties see the block's values.
                    _delBefore = _cbOutput.DelayBefore;
                    _wrkTime = _cbOutput.WorkTime;
                    _wrkTimeOn1 = _cbOutput.WorkTimeOn1;
                    _wrkTimeOff1 = _cbOutput.WorkTimeOff1;

                    PART_comboDelayBefore.DataContext = this;
                    PART_comboWorkTime.DataContext = this;
                    PART_comboOn.DataContext = this;
                    PART_comboOff.DataContext = this;


                    // Filling the fields directly bypasses the property setters, so the custom
                    // text boxes are shown or hidden here explicitly. A stored value that is not a
                    // preset, such as a work time of 0, maps to the custom index and opens in the
                    // text box.
                    UInt32 dbidx = DelayToIndex( _delBefore, true, false );
                    DecideEditCustomDelayBefore( dbidx );

                    dbidx = DelayToIndex( _wrkTime, false, true );
                    DecideEditCustomWorkTime( dbidx );

                    // WorkMode 0 shows the constant image and hides every on/off control; any
                    // other value is treated as pulse mode.
                    if( _cbOutput.WorkMode == 0 )
                    {
                        PART_imageConst.Visibility = Visibility.Visible;
                        PART_imagePulse.Visibility = Visibility.Hidden;

                        PART_textBoxOn.Visibility = Visibility.Hidden;
                        PART_labelMs3.Visibility = Visibility.Hidden;
                        PART_textBoxOff.Visibility = Visibility.Hidden;
                        PART_labelMs4.Visibility = Visibility.Hidden;

                        PART_labelOn.Visibility = Visibility.Hidden;
                        PART_comboOn.Visibility = Visibility.Hidden;
                        PART_labelOff.Visibility = Visibility.Hidden;
                        PART_comboOff.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        PART_imageConst.Visibility = Visibility.Hidden;
                        PART_imagePulse.Visibility = Visibility.Visible;

                        // The on/off text boxes and their ms labels are left to these calls, which
                        // show or hide them.
                        dbidx = DelayToIndex( _wrkTimeOn1, false, false );
                        DecideEditCustomOn( dbidx );
                        dbidx = DelayToIndex( _wrkTimeOff1, false, false );
                        DecideEditCustomOff( dbidx );

                        PART_labelOn.Visibility = Visibility.Visible;
                        PART_comboOn.Visibility = Visibility.Visible;
                        PART_labelOff.Visibility = Visibility.Visible;
                        PART_comboOff.Visibility = Visibility.Visible;
                    }

                    // Comes after the DecideEditCustom calls, which focus any text box they show,
                    // so Cancel ends up with focus.
                    PART_buttonCancel.Focus();
                }
            }

            Title = System.Windows.Application.Current.FindResource(
                "releWorkModeSettings" ).ToString() + " " + title;
        }

        private void Window_Closing( object sender, System.ComponentModel.CancelEventArgs e )
        {
        }

        private void PART_buttonOk_Click( object sender, RoutedEventArgs e )
        {
            DeviceBase db = _model;
            if( db == null )
            {
                return;
            }
            if( _model.Typ == MirevelDeviceTyp.Sti )
            {
                db = _model.DeviceSti;
            }

            if( db != null )
            {
                if( (db.Config.BlockOutputs2 != null)
                || (db.Config.BlockOutputs2Remote != null) )
                {
                    // A custom index means the field holds only a placeholder; the real value is
                    // in the text box. For example, a typed 50 is stored as 100 and a typed 1500
                    // as 1500.
                    UInt32 delayNew = _delBefore;
                    UInt32 dbiPart = DelayToIndex( delayNew, true, false );
                    if( dbiPart == 22 )
                    {
                        delayNew = ExtensionString.ToUInt32Ex( PART_textBoxDelayBefore.Text, 10 );

                        if( delayNew < 100 )
                        {
                            delayNew = 100;
                        }
                    }
                    _cbOutput.DelayBefore = delayNew;

                    delayNew = _wrkTime;
                    dbiPart = DelayToIndex( delayNew, false, true );
                    // 21 is the custom index for lists without a zero entry.
                    if( dbiPart == 21 )
                    {
                        delayNew = ExtensionString.ToUInt32Ex( PART_textBoxWorkTime.Text, 10 );

                        if( delayNew < 100 )
                        {
                            delayNew = 100;
                        }
                    }
                    _cbOutput.WorkTime = delayNew;

                    // On and off times are written only in pulse mode; in constant mode the block
                    // keeps its previous values.
                    if( _cbOutput.WorkMode != 0 )
                    {
                        delayNew = _wrkTimeOn1;
                        dbiPart = DelayToIndex( delayNew, false, false );
                        if( dbiPart == 21 )
                        {
                            delayNew = ExtensionString.ToUInt32Ex( PART_textBoxOn.Text, 10 );

                            if( delayNew < 100 )
                            {
                                delayNew = 100;
                            }
                        }
                        _cbOutput.WorkTimeOn1 = delayNew;

                        delayNew = _wrkTimeOff1;
                        dbiPart = DelayToIndex( delayNew, false, false );
                        if( dbiPart == 21 )
                        {
                            delayNew = ExtensionString.ToUInt32Ex( PART_textBoxOff.Text, 10 );

                            if( delayNew < 100 )
                            {
                                delayNew = 100;
                            }
                        }
                        _cbOutput.WorkTimeOff1 = delayNew;
                    }

                    // Marks the block as changed, identified by _outIndexRemote only.
                    _model.OutCommonBlockSetDirty( _outIndexRemote );
                }
            }

            // Set even when nothing was written, for example with a null model or a config without
            // output blocks.
            DialogResult = true;
        }

        /// <summary>
        /// Maps milliseconds to a combo index over 21 presets from 1000 to 10800000. Without
        /// isZeroDelay, every index shifts down by one. For example, 5000 gives 4 with the zero
        /// entry and 3 without it. Any value not in the list, including 0 when there is no zero
        /// entry, gives the custom index: 22 with the zero entry, 21 without.
        /// </summary>
        private UInt32 DelayToIndex( UInt32 delay, bool isZeroDelay, bool isConstDelay )
        {
            // Checked first so that UInt32.MaxValue maps to the top index instead of falling
            // through to custom.
            if( (isConstDelay)
            && (delay == UInt32.MaxValue) )
            {
                return ((UInt32)MAX_WORK_TIME_INDEX) - (isZeroDelay ? (UInt32)0 : (UInt32)1);
            }

            if( isZeroDelay )
            {
                if( delay == 0 )
                {
                    return 0;
                }
            }

            if( delay == 1000 )
            {
                return 1 - (isZeroDelay ? (UInt32)0 : (UInt32)1);
            }
            else if( delay == 2000 )
            {
                return 2 - (isZeroDelay ? (UInt32)0 : (UInt32)1);
            }
            else if( delay == 3000 )
            {
                return 3 - (isZeroDelay ? (UInt32)0 : (UInt32)1);
            }
            else if( delay == 5000 )
            {
                return 4 - (isZeroDelay ? (UInt32)0 : (UInt32)1);
            }
            else if( delay == 7000 )
            {
                return 5 - (isZeroDelay ? (UInt32)0 : (UInt32)1);
            }
            else if( delay == 10000 )
            {
                return 6 - (isZeroDelay ? (UInt32)0 : (UInt32)1);
            }
            else if( delay == 15000 )
            {
                return 7 - (isZeroDelay ? (UInt32)0 : (UInt32)1);
            }
            else if( delay == 20000 )
            {
                return 8 - (isZeroDelay ? (UInt32)0 : (UInt32)1);
            }
            else if( delay == 30000 )
            {
                return 9 - (isZeroDelay ? (UInt32)0 : (UInt32)1);
            }
            else if( delay == 60000 )
            {
                return 10 - (isZeroDelay ? (UInt32)0 : (UInt32)1);
            }
            else if( delay == 120000 )
            {
                return 11 - (isZeroDelay ? (UInt32)0 : (UInt32)1);
            }
            else if( delay == 180000 )
            {
                return 12 - (isZeroDelay ? (UInt32)0 : (UInt32)1);
            }
            else if( delay == 300000 )
            {
                return 13 - (isZeroDelay ? (UInt32)0 : (UInt32)1);
            }
            else if( delay == 420000 )
            {
                return 14 - (isZeroDelay ? (UInt32)0 : (UInt32)1);
            }
            else if( delay == 600000 )
            {
                return 15 - (isZeroDelay ? (UInt32)0 : (UInt32)1);
            }
            else if( delay == 900000 )
            {
                return 16 - (isZeroDelay ? (UInt32)0 : (UInt32)1);
            }
            else if( delay == 1200000 )
            {
                return 17 - (isZeroDelay ? (UInt32)0 : (UInt32)1);
            }
            else if( delay == 1800000 )
            {
                return 18 - (isZeroDelay ? (UInt32)0 : (UInt32)1);
            }
            else if( delay == 3600000 )
            {
                return 19 - (isZeroDelay ? (UInt32)0 : (UInt32)1);
            }
            else if( delay == 7200000 )
            {
                return 20 - (isZeroDelay ? (UInt32)0 : (UInt32)1);
            }
            else if( delay == 10800000 )
            {
                return 21 - (isZeroDelay ? (UInt32)0 : (UInt32)1);
            }
            return 22 - (isZeroDelay ? (UInt32)0 : (UInt32)1);
        }

        /// <summary>
        /// Inverse of DelayToIndex for preset indexes. For example, (3, false, false) matches 4 - 1
        /// and gives 5000. The custom index has no case and is returned unchanged, so the field
        /// briefly holds 21 or 22 until a DecideEditCustom method replaces it.
        /// </summary>
        private UInt32 IndexToDelay( UInt32 index, bool isZeroDelay, bool isConstDelay )
        {
            if( (isConstDelay)
            && (index == ((UInt32)MAX_WORK_TIME_INDEX - (isZeroDelay ? (UInt32)0 : (UInt32)1))) )
            {
                return UInt32.MaxValue;
            }

            if( isZeroDelay )
            {
                if( index == 0 )
                {
                    return 0;
                }
            }

            if( index == 1 - (isZeroDelay ? (UInt32)0 : (UInt32)1) )
            {
                return 1000;
            }
            else if( index == 2 - (isZeroDelay ? (UInt32)0 : (UInt32)1) )
            {
                return 2000;
            }
            else if( index == 3 - (isZeroDelay ? (UInt32)0 : (UInt32)1) )
            {
                return 3000;
            }
            else if( index == 4 - (isZeroDelay ? (UInt32)0 : (UInt32)1) )
            {
                return 5000;
            }
            else if( index == 5 - (isZeroDelay ? (UInt32)0 : (UInt32)1) )
            {
                return 7000;
            }
            else if( index == 6 - (isZeroDelay ? (UInt32)0 : (UInt32)1) )
            {
                return 10000;
            }
            else if( index == 7 - (isZeroDelay ? (UInt32)0 : (UInt32)1) )
            {
                return 15000;
            }
            else if( index == 8 - (isZeroDelay ? (UInt32)0 : (UInt32)1) )
            {
                return 20000;
            }
            else if( index == 9 - (isZeroDelay ? (UInt32)0 : (UInt32)1) )
            {
                return 30000;
            }
            else if( index == 10 - (isZeroDelay ? (UInt32)0 : (UInt32)1) )
            {
                return 60000;
            }
            else if( index == 11 - (isZeroDelay ? (UInt32)0 : (UInt32)1) )
            {
                return 120000;
            }
            else if( index == 12 - (isZeroDelay ? (UInt32)0 : (UInt32)1) )
            {
                return 180000;
            }
            else if( index == 13 - (isZeroDelay ? (UInt32)0 : (UInt32)1) )
            {
                return 300000;
            }
            else if( index == 14 - (isZeroDelay ? (UInt32)0 : (UInt32)1) )
            {
                return 420000;
            }
            else if( index == 15 - (isZeroDelay ? (UInt32)0 : (UInt32)1) )
            {
                return 600000;
            }
            else if( index == 16 - (isZeroDelay ? (UInt32)0 : (UInt32)1) )
            {
                return 900000;
            }
            else if( index == 17 - (isZeroDelay ? (UInt32)0 : (UInt32)1) )
            {
                return 1200000;
            }
            else if( index == 18 - (isZeroDelay ? (UInt32)0 : (UInt32)1) )
            {
                return 1800000;
            }
            else if( index == 19 - (isZeroDelay ? (UInt32)0 : (UInt32)1) )
            {
                return 3600000;
            }
            else if( index == 20 - (isZeroDelay ? (UInt32)0 : (UInt32)1) )
            {
                return 7200000;
            }
            else if( index == 21 - (isZeroDelay ? (UInt32)0 : (UInt32)1) )
            {
                return 10800000;
            }

            // Reached by the custom index and by any index outside the table.
            return index;
        }

        /// <summary>
        /// Called by the DelayBefore setter with the new index and by Window_Loaded. Shows the
        /// millisecond text box only for the custom index 22. A value under 100, such as the raw 22
        /// just stored by IndexToDelay, is replaced with 500 so the box starts at a value above the
        /// minimum.
        /// </summary>
        private void DecideEditCustomDelayBefore( UInt32 idx )
        {
            if( idx == 22 )
            {
                if( _delBefore < 100 )
                {
                    _delBefore = 500;
                }

                PART_textBoxDelayBefore.Text = _delBefore.ToString();
                PART_textBoxDelayBefore.Visibility = Visibility.Visible;
                // Selecting and focusing lets the user overwrite the number by typing at once.
                PART_textBoxDelayBefore.SelectAll();
                PART_textBoxDelayBefore.Focus();

                PART_labelMs1.Visibility = Visibility.Visible;
            }
            else
            {
                PART_textBoxDelayBefore.Visibility = Visibility.Hidden;

                PART_labelMs1.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Same steps as DecideEditCustomDelayBefore, for the work time, whose custom index is 21
        /// because its list has no zero entry.
        /// </summary>
        private void DecideEditCustomWorkTime( UInt32 idx )
        {
            if( idx == 21 )
            {
                if( _wrkTime < 100 )
                {
                    _wrkTime = 500;
                }

                PART_textBoxWorkTime.Text = _wrkTime.ToString();
                PART_textBoxWorkTime.Visibility = Visibility.Visible;
                PART_textBoxWorkTime.SelectAll();
                PART_textBoxWorkTime.Focus();

                PART_labelMs2.Visibility = Visibility.Visible;
            }
            else
            {
                PART_textBoxWorkTime.Visibility = Visibility.Hidden;

                PART_labelMs2.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Same steps for the on time with custom index 21. Outside pulse mode this is reached only
        /// through the OnTime setter.
        /// </summary>
        private void DecideEditCustomOn( UInt32 idx )
        {
            if( idx == 21 )
            {
                if( _wrkTimeOn1 < 100 )
                {
                    _wrkTimeOn1 = 500;
                }

                PART_textBoxOn.Text = _wrkTimeOn1.ToString();
                PART_textBoxOn.Visibility = Visibility.Visible;
                PART_textBoxOn.SelectAll();
                PART_textBoxOn.Focus();

                PART_labelMs3.Visibility = Visibility.Visible;
            }
            else
            {
                PART_textBoxOn.Visibility = Visibility.Hidden;

                PART_labelMs3.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Same steps for the off time with custom index 21. Its text box is read back only when
        /// WorkMode is not 0.
        /// </summary>
        private void DecideEditCustomOff( UInt32 idx )
        {
            if( idx == 21 )
            {
                if( _wrkTimeOff1 < 100 )
                {
                    _wrkTimeOff1 = 500;
                }

                PART_textBoxOff.Text = _wrkTimeOff1.ToString();
                PART_textBoxOff.Visibility = Visibility.Visible;
                PART_textBoxOff.SelectAll();
                PART_textBoxOff.Focus();

                PART_labelMs4.Visibility = Visibility.Visible;
            }
            else
            {
                PART_textBoxOff.Visibility = Visibility.Hidden;

                PART_labelMs4.Visibility = Visibility.Hidden;
            }
        }
    }
}
