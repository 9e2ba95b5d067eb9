/*
 * Presents a device configuration's power-block settings as a list of labelled combo boxes whose
 * selections read and write that configuration. The constructor builds every possible row once and
 * binds each combo box to one of the string properties below. ApplyViewModel then clears the
 * visible collection and adds only the rows the device type and firmware version call for, raising
 * a change notice after each add so its combo box picks up the current value. Each property
 * converts between a resource-looked-up yes/no or on/off string and a flag or byte in the power
 * block, and marks the block dirty on each accepted write.
 */
namespace TelroLio
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using SolteRex;

    
    public class RcdPowerViewModel : ModuleNotifyBase
    {
        /// <summary>
        /// _model is the device last passed to ApplyViewModel, and _confRcd is its Config. Every
        /// Power_* property goes through _confRcd, while Type220VControlValue reads and writes
        /// _model.Config directly.
        /// </summary>
        private MirevelDeviceModel      _model; 
        private MirevelDeviceConfig     _confRcd;
        /// <summary>
        /// Holds the rows the view shows. It is refilled on each ApplyViewModel call from the
        /// prebuilt items below, so the same ConfgListItem objects and combo boxes are reused from
        /// one device to the next.
        /// </summary>
        private ObservableCollection<ConfgListItem> _rcdPowerViewModelColl;
        private ConfgListItem         _listItem_comboBoxPower_Src12VInternal;
        private ConfgListItem         _listItem_comboBoxPower_ControlPrimary;
        private ConfgListItem         _listItem_comboBoxPower_ControlSecondary;
        private ConfgListItem         _listItem_comboBoxPower_ControlRip;
        private ConfgListItem         _listItem_comboBoxPower_RipControlInvert;
        private ConfgListItem         _listItem_comboBoxPower_RipControlInvert1;
        private ConfgListItem         _listItem_comboBoxPower_RipControlInvert2;
        private ConfgListItem         _listItem_comboBoxPower_Type220VControl;
        /// <summary>
        /// Unlike the other combo boxes, this one is kept as a field: its item list depends on the
        /// device and is rebuilt in ApplyViewModel, and the Power_ControlPrimary setter toggles its
        /// IsEnabled.
        /// </summary>
        private ComboBox              _comboBox220;
        
        public  ObservableCollection<ConfgListItem> RcdPowerViewModelColl { get { return _rcdPowerViewModelColl; } }

        #region from ViewModel to Model
        public string Power_Src12VInternal 
        {
            get
            {
                // Returns the same localized on/off text that the constructor put into this row's
                // combo box, so the SelectedItem binding finds a match. The empty string returned
                // when no config or power block is loaded matches no item.
                if (_confRcd != null && _confRcd.BlockPower != null)
                {
                    if (_confRcd.BlockPower.Internal.Src12Volt)
                        return Application.Current.FindResource("comboOn").ToString();
                    else
                        return Application.Current.FindResource("comboOff").ToString();
                }

                return "";
            }
            set
            {
                if (value == null || _confRcd == null || _confRcd.BlockPower == null)
                    return;

                // Strings are compared by value against the current resource text, so the match
                // follows the active language. Any text other than the on text, including the off
                // text, clears the flag.
                _confRcd.BlockPower.Internal.Src12Volt = (value == Application.Current.FindResource("comboOn").ToString());
                // IsDirty is set on every accepted write, even when the chosen value equals the
                // stored one.
                _confRcd.BlockPower.IsDirty            = true;
            }
        }
        public string Power_ControlPrimary 
        {
            get
            {
                if (_confRcd != null && _confRcd.BlockPower != null)
                {
                    if (_confRcd.BlockPower.Primary.Control)
                        return Application.Current.FindResource("yes").ToString();
                    else
                        return Application.Current.FindResource("no").ToString();
                }

                return "";
            }
            set
            {
                if (value == null || _confRcd == null || _confRcd.BlockPower == null)
                    return;
                _confRcd.BlockPower.Primary.Control = (value == Application.Current.FindResource("yes").ToString());
                _confRcd.BlockPower.IsDirty         = true;
                // The mains-input combo box can be edited only while primary control is on.
                // ApplyViewModel sets the same enabled state when it loads a device.
                _comboBox220.IsEnabled              = _confRcd.BlockPower.Primary.Control;
            }
        }
        public string Power_ControlSecondary 
        { 
            get
            {
                if (_confRcd != null && _confRcd.BlockPower != null)
                {
                    if (_confRcd.BlockPower.Secondary.Control)
                        return Application.Current.FindResource("yes").ToString();
                    else
                        return Application.Current.FindResource("no").ToString();
                }

                return "";
            }
            set
            {
                if (value == null || _confRcd == null || _confRcd.BlockPower == null)
                    return;
                _confRcd.BlockPower.Secondary.Control = (value == Application.Current.FindResource("yes").ToString());
                _confRcd.BlockPower.IsDirty           = true;
            }
        }
        public string Power_ControlRip
        { 
            get
            {
                if (_confRcd != null && _confRcd.BlockPower != null)
                {
                    // Reads Secondary.Control1, not Secondary.Control, so this row and
                    // Power_ControlSecondary edit two separate flags of the secondary source.
                    if (_confRcd.BlockPower.Secondary.Control1)
                        return Application.Current.FindResource("yes").ToString();
                    else
                        return Application.Current.FindResource("no").ToString();
                }

                return "";
            }
            set
            {
                if (value == null || _confRcd == null || _confRcd.BlockPower == null)
                    return;
                _confRcd.BlockPower.Secondary.Control1 = (value == Application.Current.FindResource("yes").ToString());
                _confRcd.BlockPower.IsDirty           = true;
            }
        }
        public string Power_RipControlInvert
        { 
            get
            {
                if (_confRcd != null && _confRcd.BlockPower != null)
                {
                    // Any nonzero byte shows as yes, so a byte holding only bit 0x02 also reads
                    // yes here.
                    if (_confRcd.BlockPower.RipControlInvert != 0)
                        return Application.Current.FindResource("yes").ToString();
                    else
                        return Application.Current.FindResource("no").ToString();
                }

                return "";
            }
            set
            {
                if (value == null || _confRcd == null || _confRcd.BlockPower == null)
                    return;
                // Stores the whole byte: 1 for yes and 0 for anything else.
                _confRcd.BlockPower.RipControlInvert = (byte)((value == Application.Current.FindResource("yes").ToString()) ? 1: 0);
                _confRcd.BlockPower.IsDirty          = true;
            }
        }
        public string Power_RipControlInvert1
        { 
            get
            {
                if (_confRcd != null && _confRcd.BlockPower != null)
                {
                    // Tests only bit 0x01. Power_RipControlInvert2 tests bit 0x02 of the same
                    // byte, so the two rows shown for VegaV2 edit separate bits.
                    if ((_confRcd.BlockPower.RipControlInvert & 0x01) != 0)
                        return Application.Current.FindResource("yes").ToString();
                    else
                        return Application.Current.FindResource("no").ToString();
                }

                return "";
            }
            set
            {
                if (value == null || _confRcd == null || _confRcd.BlockPower == null)
                    return;
                // Sets or clears just bit 0x01 and keeps the other bits. For example, a byte of
                // 0x03 set to no becomes 0x02.
                if (value == Application.Current.FindResource("yes").ToString())
                    _confRcd.BlockPower.RipControlInvert |= 0x01;
                else
                {
                    byte msk = 0x01;
                    // Applying ~ to a byte yields an int, which does not implicitly convert back
                    // to byte, so the cast is needed for the compound AND to compile.
                    _confRcd.BlockPower.RipControlInvert &= (byte)~msk;
                }
                _confRcd.BlockPower.IsDirty = true;
            }
        }
        public string Power_RipControlInvert2
        { 
            get
            {
                if (_confRcd != null && _confRcd.BlockPower != null)
                {
                    // Same logic as Power_RipControlInvert1 but on bit 0x02.
                    if ((_confRcd.BlockPower.RipControlInvert & 0x02) != 0)
                        return Application.Current.FindResource("yes").ToString();
                    else
                        return Application.Current.FindResource("no").ToString();
                }

                return "";
            }
            set
            {
                if (value == null || _confRcd == null || _confRcd.BlockPower == null)
                    return;
                // For example, a byte of 0x01 set to yes becomes 0x03, and a byte of 0x03 set to
                // no becomes 0x01.
                if (value == Application.Current.FindResource("yes").ToString())
                    _confRcd.BlockPower.RipControlInvert |= 0x02;
                else
                {
                    byte msk = 0x02;
                    _confRcd.BlockPower.RipControlInvert &= (byte)~msk;
                }
                _confRcd.BlockPower.IsDirty = true;
            }
        }
        public string Type220VControlValue
        { 
            get
            {
                // Maps EventOnType to one of the literal labels that ApplyViewModel puts into
                // _comboBox220. An unlisted code yields the empty string, which matches no item.
                if (_model == null || _model.Config.BlockPower == null)
                    return "";
                if (_model.Config.BlockPower.Primary.EventOnType == 0x01)
                {
                    return "Вход «USB»"; // не перводить
                }
                else
                if (_model.Config.BlockPower.Primary.EventOnType == 0x04)
                {
                    // Code 0x04 has a different label on Ts15Plc, matching the three-item list
                    // ApplyViewModel builds for that type.
                    if (_model.Typ == MirevelDeviceTyp.Ts15Plc)
                        return "Вход «IN +U-»"; // не перводить
                    else
                        return "Вход «IN +12V-»";
                }
                else
                if (_model.Config.BlockPower.Primary.EventOnType == 0x05)
                {
                    return "Вход «C_BP»"; // не перводить
                }
                
                return "";
            }
            set
            {
                if (value == null || _model == null || _model.Config.BlockPower == null)
                    return;

                // Only these exact literals are accepted, and both 0x04 labels map to the same
                // code. Any other text returns early without setting IsDirty.
                if (value == "Вход «USB»") // не перводить
                {
                    _model.Config.BlockPower.Primary.EventOnType = 0x01; 
                }
                else
                if (value == "Вход «IN +U-»" || 
                    value == "Вход «IN +12V-»") // не перводить
                {
                    _model.Config.BlockPower.Primary.EventOnType = 0x04;
                }
                else
                if (value == "Вход «C_BP»") // не перводить
                {
                    _model.Config.BlockPower.Primary.EventOnType = 0x05;
                }
                else
                    return;

                _model.Config.BlockPower.IsDirty = true;
            }
        } 
        #endregion

        /// <summary>
        /// Builds every possible row once, giving each combo box a fixed item list and a binding to
        /// this instance. After that, ApplyViewModel only chooses which rows to show and refreshes
        /// them.
        /// </summary>
        public RcdPowerViewModel()
        {
            _rcdPowerViewModelColl = new ObservableCollection<ConfgListItem>();

            //--------------------------------
            ComboBox comboBox = new ComboBox();
            // The items are the same resource strings the getters return, and that match is what
            // lets the SelectedItem binding select one of them.
            comboBox.Items.Add(Application.Current.FindResource("comboOff").ToString());
            comboBox.Items.Add(Application.Current.FindResource("comboOn").ToString());
            //=============================================================================
            Binding binding = new Binding("Power_Src12VInternal");
            // The Source is set explicitly, so the binding resolves against this view model
            // whatever the combo box's DataContext is.
            binding.Source  = this;

            comboBox.SetBinding(ComboBox.SelectedItemProperty, binding);
            _listItem_comboBoxPower_Src12VInternal = new ConfgListItem("", Application.Current.FindResource("internalSource12V").ToString(), comboBox, "");

            //--------------------------------
            comboBox = new ComboBox();
            comboBox.Items.Add(Application.Current.FindResource("no").ToString());
            comboBox.Items.Add(Application.Current.FindResource("yes").ToString());
            //=============================================================================
            binding = new Binding("Power_ControlPrimary");
            binding.Source = this;

            comboBox.SetBinding(ComboBox.SelectedItemProperty, binding);
            _listItem_comboBoxPower_ControlPrimary = new ConfgListItem("", Application.Current.FindResource("pwrPrimary").ToString(), comboBox, "");
            
            //--------------------------------
            comboBox = new ComboBox();
            comboBox.Items.Add(Application.Current.FindResource("no").ToString());
            comboBox.Items.Add(Application.Current.FindResource("yes").ToString());
            //=============================================================================
            binding = new Binding("Power_ControlSecondary");
            binding.Source = this;

            comboBox.SetBinding(ComboBox.SelectedItemProperty, binding);
            _listItem_comboBoxPower_ControlSecondary = new ConfgListItem("", Application.Current.FindResource("pwrSecondaryBat").ToString(), comboBox, "");

            //--------------------------------
            comboBox = new ComboBox();
            comboBox.Items.Add(Application.Current.FindResource("no").ToString());
            comboBox.Items.Add(Application.Current.FindResource("yes").ToString());
            //=============================================================================
            binding = new Binding("Power_ControlRip");
            binding.Source = this;

            comboBox.SetBinding(ComboBox.SelectedItemProperty, binding);
            _listItem_comboBoxPower_ControlRip = new ConfgListItem("", Application.Current.FindResource("pwrSecondaryRip").ToString(), comboBox, "");

            //--------------------------------
            comboBox = new ComboBox();
            comboBox.Items.Add(Application.Current.FindResource("no").ToString());
            comboBox.Items.Add(Application.Current.FindResource("yes").ToString());
            //=============================================================================
            binding = new Binding("Power_RipControlInvert");
            binding.Source = this;

            comboBox.SetBinding(ComboBox.SelectedItemProperty, binding);
            _listItem_comboBoxPower_RipControlInvert = new ConfgListItem("", Application.Current.FindResource("ripInvertCtrl").ToString(), comboBox, "");

            //--------------------------------
            comboBox = new ComboBox();
            comboBox.Items.Add(Application.Current.FindResource("no").ToString());
            comboBox.Items.Add(Application.Current.FindResource("yes").ToString());
            //=============================================================================
            binding = new Binding("Power_RipControlInvert1");
            binding.Source = this;

            comboBox.SetBinding(ComboBox.SelectedItemProperty, binding);
            // The rows for bits 0x01 and 0x02 reuse the same label resource with a " 1" or " 2"
            // suffix.
            _listItem_comboBoxPower_RipControlInvert1 = new ConfgListItem("", Application.Current.FindResource("ripInvertCtrl").ToString() + " 1", comboBox, "");

            //--------------------------------
            comboBox = new ComboBox();
            comboBox.Items.Add(Application.Current.FindResource("no").ToString());
            comboBox.Items.Add(Application.Current.FindResource("yes").ToString());
            //=============================================================================
            binding = new Binding("Power_RipControlInvert2");
            binding.Source = this;

            comboBox.SetBinding(ComboBox.SelectedItemProperty, binding);
            _listItem_comboBoxPower_RipControlInvert2 = new ConfgListItem("", Application.Current.FindResource("ripInvertCtrl").ToString() + " 2", comboBox, "");

            //--------------------------------
            _comboBox220 = new ComboBox();
            //=============================================================================
            binding = new Binding("Type220VControlValue");
            binding.Source = this;

            // This row binds SelectedValue instead of SelectedItem and starts with no items.
            // ApplyViewModel adds its items for each device.
            _comboBox220.SetBinding(ComboBox.SelectedValueProperty, binding);
            _listItem_comboBoxPower_Type220VControl = new ConfgListItem("", "Ввод контроля наличия основного питания (220В)", _comboBox220, "");
        }

        /// <summary>
        /// Clears both the visible rows and the mains-input items before anything else, so nothing
        /// carries over from the previous device. A null model, or a model with a null Config,
        /// leaves the list empty.
        /// </summary>
        public void ApplyViewModel(MirevelDeviceModel model)
        {
            _rcdPowerViewModelColl.Clear();
            _comboBox220.Items.Clear();
            
            _model = model;
            if (model != null)
            {
                _confRcd = _model.Config;
                if (_confRcd == null)
                    return;

                // The internal 12 V row is shown for OhranaP and Vega. For RM_1 it is shown unless
                // the version is known, VerProcRev is 0x01 and IsVerBelow(1,9,1) is false.
                if (_model.Typ == MirevelDeviceTyp.OhranaP   || 
                    (_model.Typ == MirevelDeviceTyp.RM_1       && 
                    (!model.Config.BlockVersion.IsVerKnown() ||
                     model.Config.BlockVersion.VerProcRev != 0x01 ||
                     model.Config.BlockVersion.IsVerBelow(1,9,1))) ||
                    _model.Typ == MirevelDeviceTyp.Vega)
                {
                    _rcdPowerViewModelColl.Add(_listItem_comboBoxPower_Src12VInternal);
                    OnPropertyChanged("Power_Src12VInternal");
                }

                // The primary-control row is added for every device, but its label depends on the
                // type. Because the item object is shared across calls, the final else must
                // restore the resource label, or a PSU label would stick for the next device.
                if (_model.Typ == MirevelDeviceTyp.PSU)
                {
                    _listItem_comboBoxPower_ControlPrimary.Name = "Контроль источника питания";
                }
                else
                if (_model.Typ                     == MirevelDeviceTyp.Parsec  || 
                    _model.Typ                     == MirevelDeviceTyp.Numitor || 
                    _model.Typ                     == MirevelDeviceTyp.OhranaSP|| 
                    _model.Typ                     == MirevelDeviceTyp.CServer)
                {
                    _listItem_comboBoxPower_ControlPrimary.Name = "Контроль внешнего источника питания";
                }
                else
                {
                    _listItem_comboBoxPower_ControlPrimary.Name = Application.Current.FindResource("pwrPrimary").ToString();
                }
                _rcdPowerViewModelColl.Add(_listItem_comboBoxPower_ControlPrimary);
                OnPropertyChanged("Power_ControlPrimary");
                
                //-------------------------
                if (_model.Config.BlockPower != null && _model.Config.BlockPower.IsEventOnTypeSupported)
                {
                    // The mains-input row appears only when the power block reports
                    // IsEventOnTypeSupported. Ts15Plc gets three inputs, the listed types get two,
                    // and any other type gets a combo box with no items.
                    if (_model.Typ == MirevelDeviceTyp.Ts15Plc)
                    {
                        _comboBox220.Items.Add("Вход «USB»"); // не перводить
                        _comboBox220.Items.Add("Вход «IN +U-»"); // не перводить
                        _comboBox220.Items.Add("Вход «C_BP»"); // не перводить
                    }
                    else
                    if (_model.Typ == MirevelDeviceTyp.C5000        || 
                        _model.Typ == MirevelDeviceTyp.AjaxDualCurve|| 
                        _model.Typ == MirevelDeviceTyp.TelekonSimple|| 
                        _model.Typ == MirevelDeviceTyp.TelekonSmart || 
                        _model.Typ == MirevelDeviceTyp.AjaxSingle   ||
                        _model.Typ == MirevelDeviceTyp.PrometeyPro  ||
                        _model.Typ == MirevelDeviceTyp.PrometeyUsb  ||
                        _model.Typ == MirevelDeviceTyp.OhranaPUsb   ||
                        _model.Typ == MirevelDeviceTyp.RM_1         ||
                        _model.Typ == MirevelDeviceTyp.SirenaPro    ||
                        _model.Typ == MirevelDeviceTyp.SirenaSmart  ||
                        _model.Typ == MirevelDeviceTyp.Vega)
                    {
                        _comboBox220.Items.Add("Вход «USB»"); // не перводить
                        _comboBox220.Items.Add("Вход «IN +12V-»"); // не перводить
                    }

                    if (_model.Config.BlockPower != null)
                    {
                        // At load time the enabled state mirrors Primary.Control; from then on the
                        // Power_ControlPrimary setter keeps it in step.
                        _comboBox220.IsEnabled = _model.Config.BlockPower.Primary.Control;
                    }
                    else
                    {
                        _comboBox220.IsEnabled = false;
                    }
                    
                    _rcdPowerViewModelColl.Add(_listItem_comboBoxPower_Type220VControl);
                    OnPropertyChanged("Type220VControlValue");
                }

                //-------------------------
                if (_model.Typ != MirevelDeviceTyp.Parsec    && 
                    _model.Typ != MirevelDeviceTyp.Numitor   && 
                    _model.Typ != MirevelDeviceTyp.OhranaSP  && 
                    _model.Typ != MirevelDeviceTyp.CServer   && 
                    _model.Typ != MirevelDeviceTyp.PSU       &&
                    _model.Typ != MirevelDeviceTyp.CServerV2 &&
                    _model.Typ != MirevelDeviceTyp.VegaV2)
                {
                    // The secondary-control row goes to every type except the seven excluded
                    // above.
                    _rcdPowerViewModelColl.Add(_listItem_comboBoxPower_ControlSecondary);
                    OnPropertyChanged("Power_ControlSecondary");
                }

                //-------------------------
                if (_model.Typ == MirevelDeviceTyp.RMG || 
                    _model.Typ == MirevelDeviceTyp.AR8 || 
                    _model.Typ == MirevelDeviceTyp.AR16|| 
                    _model.Typ == MirevelDeviceTyp.CServerV2 ||
                    _model.Typ == MirevelDeviceTyp.VegaV2 ||
                    _model.Typ == MirevelDeviceTyp.PreDu)
                {
                    // Only these six types get the Control1 row.
                    _rcdPowerViewModelColl.Add(_listItem_comboBoxPower_ControlRip);
                    OnPropertyChanged("Power_ControlRip");
                }
                
                //-------------------------
                if ((_model.Typ == MirevelDeviceTyp.Ts15Plc       && 
                    (!_model.Config.BlockVersion.IsVerKnown()  || !model.Config.BlockVersion.IsVerBelow(1,0,2))) ||
                    _model.Typ == MirevelDeviceTyp.CServerV2)
                {
                    // The whole-byte invert row is shown for CServerV2 always. For Ts15Plc it is
                    // shown when the version is unknown or IsVerBelow(1,0,2) is false.
                    _rcdPowerViewModelColl.Add(_listItem_comboBoxPower_RipControlInvert);
                    OnPropertyChanged("Power_RipControlInvert");
                }

                //-------------------------
                if (_model.Typ == MirevelDeviceTyp.VegaV2)
                {
                    // VegaV2 gets one row for each bit of the same RipControlInvert byte instead
                    // of the whole-byte row.
                    _rcdPowerViewModelColl.Add(_listItem_comboBoxPower_RipControlInvert1);
                    OnPropertyChanged("Power_RipControlInvert1");
                    _rcdPowerViewModelColl.Add(_listItem_comboBoxPower_RipControlInvert2);
                    OnPropertyChanged("Power_RipControlInvert2");
                }
            }

        }
    }
}
