/*
 * A WPF dialog that edits what each of the four buttons of one radio key fob does. The constructor
 * looks up the fob's secondary channel block through the model. The XAML binds to the numbered CF
 * properties, and each one forwards to a private helper with a zero-based button index. The
 * helpers convert between the block's EAction, ELiviState, partition and output fields and the
 * combo indices and strings the controls use, and they mark the radio sensor dirty on each write.
 * When a button's action changes, its parameters are reset and its dependent controls are rebound
 * so their visibility and item lists follow the new action. Window_Loaded binds all four rows
 * once, and OK marks the sensor dirty and closes with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SolteRex
{
    /// <summary>
    /// Логика взаимодействия для WindowKeyFob.xaml
    /// </summary>
    public partial class WindowKeyFob : Window
    {
        /// <summary>
        /// Device model the dialog reads and writes. It may be null, so every helper checks it
        /// before touching the block or the configuration.
        /// </summary>
        private MirevelDeviceModel _model;
        /// <summary>
        /// Block holding the KF* fields for all four buttons. It stays null unless the
        /// constructor's protocol and range checks pass; while it is null, getters return their
        /// defaults and setters change nothing.
        /// </summary>
        private DeviceBlockLiviSensor _keyFobSecondary;

        /// <summary>
        /// Zero-based position of the fob among the model's absolute radio sensors. It is used to
        /// find the block, to number the window title and as the argument to every
        /// SetDirtyRadioSensorAbsolute call.
        /// </summary>
        private int _shlIndex;

        /// <summary>
        /// Stores the index and model, attaches the dialog to the current main window, and resolves
        /// the fob's block when the configuration allows it.
        /// </summary>
        public WindowKeyFob(int shlIndex, MirevelDeviceModel model)
        {
            this._shlIndex = shlIndex;

            this.InitializeComponent();

            // Owning the dialog to the current window and hiding it from the taskbar keeps it
            // grouped with its parent while it is shown.
            this.Owner = Program.CurrentWindow;
            this.ShowInTaskbar = false;

            this._model = model;

            // The block is resolved only when a BlockDvn exists, it uses the LIVI protocol, and
            // the index lies within 0 to GetRadioSensorsAbsoluteCount minus 1. Config itself is
            // dereferenced without a null check, so the model must always carry one.
            if (this._model != null && this._model.Config.BlockDvn != null &&
                this._model.Config.BlockDvn.Proto == MirevelProto.ERM_LIVI_PROTO &&
                this._shlIndex >= 0 && this._shlIndex < this._model.GetRadioSensorsAbsoluteCount())
            {
                // Finds the channel by the serial (LSrl) of the radio sensor at this index, on the
                // channel number given by WOrtUpr.ORT cast to int. Every button field later read
                // or written lives on this one object.
                this._keyFobSecondary = this._model.GetChannelBySerialAbsolute(this._model.GetRadioSensorAbsolute(this._shlIndex).LSrl, (int)WOrtUpr.ORT);
            }
        }

        /// <summary>
        /// Image sources exposed as properties so the XAML can bind icons to the shared GuiImages
        /// entries.
        /// </summary>
        public System.Windows.Media.ImageSource KeyFobPng
        {
            get { return GuiImages.KeyFob.Source; }
        }

        public System.Windows.Media.ImageSource ShlKtsModeOnOffForcePng
        {
            get { return GuiImages.ShlKtsModeOnOffForce.Source; }
        }

        /// <summary>
        /// Builds the numeric suffix for the title and performs the first binding of all four
        /// button rows.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string descrLeft = "";

            if (this._model != null && this._model.Config.BlockDvn != null)
            {
                // The sensor number is the model type's loop count plus this index plus one plus
                // ShleifsIndex, mapped through ShlOriginalToFlexible. For example, with a loop
                // count of 8, index 2 and ShleifsIndex 0, the value 11 is passed for mapping.
                descrLeft = this._model.ShlOriginalToFlexible(MirevelDeviceModelConst.GetShlsCount(this._model.Typ) + this._shlIndex + 1 + this._model.ShleifsIndex).ToString();

                // A start value of 0 rebinds every control of each row, so action, state,
                // parameter and duress all read their current values from the block.
                this.RebindComboBindings(0, 0);
                this.RebindComboBindings(1, 0);
                this.RebindComboBindings(2, 0);
                this.RebindComboBindings(3, 0);
                // Focus moves to OK only when the model has a BlockDvn; otherwise the rows stay
                // unbound.
                this.PART_buttonOk.Focus();
            }

            // The title is the localized resource text plus the suffix, which stays empty when
            // there is no model or BlockDvn. FindResource throws if the key is missing.
            this.Title = Application.Current.FindResource("settingTheKeyFobButtons").ToString() + descrLeft;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Confirms the dialog. Edits have already been written to the block by the setters, so OK
        /// only flags the sensor and closes.
        /// </summary>
        private void PART_buttonOk_Click(object sender, RoutedEventArgs e)
        {
            if (this._model != null && this._model.Config.BlockDvn != null)
            {
                // The sensor is flagged dirty whenever a BlockDvn exists, even if no block was
                // resolved or nothing was changed.
                this._model.SetDirtyRadioSensorAbsolute(this._shlIndex);
            }

            // Setting DialogResult on a window shown with ShowDialog closes it and returns true to
            // the caller.
            base.DialogResult = true;
        }

        /// <summary>
        /// Button 1 group: action index, press state, parameter text and items, duress flag, and
        /// the visibility of each. Every getter recomputes from the block on each read, so
        /// reassigning DataContext is enough to make the controls show fresh values.
        /// </summary>
        public uint CFActionIndexSelected1
        {
            get { return this.ActionToIndex(0); }
            set { this.IndexToAction(0, value); }
        }
        public uint CFStateIndexSelected1
        {
            get { return this.StateToIndex(0); }
            set { this.IndexToState(0, value); }
        }
        public Visibility CFStateVisibility1
        {
            get { return this.StateVisibility(0); }
        }
        public string CFParamItemSelected1
        {
            get { return this.ParamToString(0); }
            set { this.StringToParam(0, value); }
        }
        /// <summary>
        /// A new list is built on every read, so the combo receives a fresh item set after each
        /// rebind.
        /// </summary>
        public List<string> CFParamItems1
        {
            get { return this.GetParameterItems(0); }
        }
        public Visibility CFParamVisibility1
        {
            get { return this.ParamVisibility(0); }
        }
        public bool CFDuress1
        {
            get { return this.DuressToBool(0); }
            set { this.BoolToDuress(0, value); }
        }
        public Visibility CFDuressVisibility1
        {
            get { return this.DuressVisibility(0); }
        }



        /// <summary>
        /// Button 2 group, with the same rules as button 1 applied to the KF*2 fields through index
        /// 1.
        /// </summary>
        public uint CFActionIndexSelected2
        {
            get { return this.ActionToIndex(1); }
            set { this.IndexToAction(1, value); }
        }
        public uint CFStateIndexSelected2
        {
            get { return this.StateToIndex(1); }
            set { this.IndexToState(1, value); }
        }
        public Visibility CFStateVisibility2
        {
            get { return this.StateVisibility(1); }
        }
        public string CFParamItemSelected2
        {
            get { return this.ParamToString(1); }
            set { this.StringToParam(1, value); }
        }
        public List<string> CFParamItems2
        {
            get { return this.GetParameterItems(1); }
        }
        public Visibility CFParamVisibility2
        {
            get { return this.ParamVisibility(1); }
        }
        public bool CFDuress2
        {
            get { return this.DuressToBool(1); }
            set { this.BoolToDuress(1, value); }
        }
        public Visibility CFDuressVisibility2
        {
            get { return this.DuressVisibility(1); }
        }



        /// <summary>
        /// Button 3 group, forwarding to the helpers with index 2 and the KF*3 fields.
        /// </summary>
        public uint CFActionIndexSelected3
        {
            get { return this.ActionToIndex(2); }
            set { this.IndexToAction(2, value); }
        }
        public uint CFStateIndexSelected3
        {
            get { return this.StateToIndex(2); }
            set { this.IndexToState(2, value); }
        }
        public Visibility CFStateVisibility3
        {
            get { return this.StateVisibility(2); }
        }
        public string CFParamItemSelected3
        {
            get { return this.ParamToString(2); }
            set { this.StringToParam(2, value); }
        }
        public List<string> CFParamItems3
        {
            get { return this.GetParameterItems(2); }
        }
        public Visibility CFParamVisibility3
        {
            get { return this.ParamVisibility(2); }
        }
        public bool CFDuress3
        {
            get { return this.DuressToBool(2); }
            set { this.BoolToDuress(2, value); }
        }
        public Visibility CFDuressVisibility3
        {
            get { return this.DuressVisibility(2); }
        }



        /// <summary>
        /// Button 4 group, forwarding to the helpers with index 3 and the KF*4 fields.
        /// </summary>
        public uint CFActionIndexSelected4
        {
            get { return this.ActionToIndex(3); }
            set { this.IndexToAction(3, value); }
        }
        public uint CFStateIndexSelected4
        {
            get { return this.StateToIndex(3); }
            set { this.IndexToState(3, value); }
        }
        public Visibility CFStateVisibility4
        {
            get { return this.StateVisibility(3); }
        }
        public string CFParamItemSelected4
        {
            get { return this.ParamToString(3); }
            set { this.StringToParam(3, value); }
        }
        public List<string> CFParamItems4
        {
            get { return this.GetParameterItems(3); }
        }
        public Visibility CFParamVisibility4
        {
            get { return this.ParamVisibility(3); }
        }
        public bool CFDuress4
        {
            get { return this.DuressToBool(3); }
            set { this.BoolToDuress(3, value); }
        }
        public Visibility CFDuressVisibility4
        {
            get { return this.DuressVisibility(3); }
        }

        /// <summary>
        /// Maps the button's EAction to the internal combo index. Arm, Out and Ala map to their
        /// counterparts; any other action, a missing block or a button index outside 0 to 3 yields
        /// None.
        /// </summary>
        private uint ActionToIndex(int btn)
        {
            uint r = (uint)EActionLiviInternal.None;

            if (this._model != null && this._keyFobSecondary != null)
            {
                if (btn == 0)
                {
                    if (this._keyFobSecondary.KFAction1 == EAction.Arm)
                        r = (uint)EActionLiviInternal.Arm;
                    else if (this._keyFobSecondary.KFAction1 == EAction.Out)
                        r = (uint)EActionLiviInternal.Out;
                    else if (this._keyFobSecondary.KFAction1 == EAction.Ala)
                        r = (uint)EActionLiviInternal.Ala;
                }

                if (btn == 1)
                {
                    if (this._keyFobSecondary.KFAction2 == EAction.Arm)
                        r = (uint)EActionLiviInternal.Arm;
                    else if (this._keyFobSecondary.KFAction2 == EAction.Out)
                        r = (uint)EActionLiviInternal.Out;
                    else if (this._keyFobSecondary.KFAction2 == EAction.Ala)
                        r = (uint)EActionLiviInternal.Ala;
                }

                if (btn == 2)
                {
                    if (this._keyFobSecondary.KFAction3 == EAction.Arm)
                        r = (uint)EActionLiviInternal.Arm;
                    else if (this._keyFobSecondary.KFAction3 == EAction.Out)
                        r = (uint)EActionLiviInternal.Out;
                    else if (this._keyFobSecondary.KFAction3 == EAction.Ala)
                        r = (uint)EActionLiviInternal.Ala;
                }

                if (btn == 3)
                {
                    if (this._keyFobSecondary.KFAction4 == EAction.Arm)
                        r = (uint)EActionLiviInternal.Arm;
                    else if (this._keyFobSecondary.KFAction4 == EAction.Out)
                        r = (uint)EActionLiviInternal.Out;
                    else if (this._keyFobSecondary.KFAction4 == EAction.Ala)
                        r = (uint)EActionLiviInternal.Ala;
                }
            }

            return r;
        }

        /// <summary>
        /// Writes the action chosen in the combo to the button. Both parameters are cleared first,
        /// so a stale partition or output never carries over to a new action. A value that matches
        /// no internal action still clears the parameters but leaves the action unchanged.
        /// </summary>
        private void IndexToAction(int btn, uint val)
        {
            EActionLiviInternal a = (EActionLiviInternal)val;

            if (this._model != null && this._keyFobSecondary != null)
            {
                if (btn == 0)
                {
                    // Output and partition are zeroed before the branch, so only Arm below puts a
                    // non-zero parameter back.
                    this._keyFobSecondary.KFParamOut1 = 0;
                    this._keyFobSecondary.KFParamRaz1 = 0;

                    if (a == EActionLiviInternal.None)
                        this._keyFobSecondary.KFAction1 = EAction.None;
                    else if (a == EActionLiviInternal.Arm)
                    {
                        this._keyFobSecondary.KFAction1 = EAction.Arm;
                        // Arm starts on partition 1. ParamToString shows it only if bit 1 is set
                        // in SelfRazdelMask; otherwise the parameter text is empty until the user
                        // picks a listed partition.
                        this._keyFobSecondary.KFParamRaz1 = 1;
                    }
                    else if (a == EActionLiviInternal.Out)
                        this._keyFobSecondary.KFAction1 = EAction.Out;
                    else if (a == EActionLiviInternal.Ala)
                        this._keyFobSecondary.KFAction1 = EAction.Ala;
                }

                if (btn == 1)
                {
                    this._keyFobSecondary.KFParamOut2 = 0;
                    this._keyFobSecondary.KFParamRaz2 = 0;

                    if (a == EActionLiviInternal.None)
                        this._keyFobSecondary.KFAction2 = EAction.None;
                    else if (a == EActionLiviInternal.Arm)
                    {
                        this._keyFobSecondary.KFAction2 = EAction.Arm;
                        this._keyFobSecondary.KFParamRaz2 = 1;
                    }
                    else if (a == EActionLiviInternal.Out)
                        this._keyFobSecondary.KFAction2 = EAction.Out;
                    else if (a == EActionLiviInternal.Ala)
                        this._keyFobSecondary.KFAction2 = EAction.Ala;
                }

                if (btn == 2)
                {
                    this._keyFobSecondary.KFParamOut3 = 0;
                    this._keyFobSecondary.KFParamRaz3 = 0;

                    if (a == EActionLiviInternal.None)
                        this._keyFobSecondary.KFAction3 = EAction.None;
                    else if (a == EActionLiviInternal.Arm)
                    {
                        this._keyFobSecondary.KFAction3 = EAction.Arm;
                        this._keyFobSecondary.KFParamRaz3 = 1;
                    }
                    else if (a == EActionLiviInternal.Out)
                        this._keyFobSecondary.KFAction3 = EAction.Out;
                    else if (a == EActionLiviInternal.Ala)
                        this._keyFobSecondary.KFAction3 = EAction.Ala;
                }

                if (btn == 3)
                {
                    this._keyFobSecondary.KFParamOut4 = 0;
                    this._keyFobSecondary.KFParamRaz4 = 0;

                    if (a == EActionLiviInternal.None)
                        this._keyFobSecondary.KFAction4 = EAction.None;
                    else if (a == EActionLiviInternal.Arm)
                    {
                        this._keyFobSecondary.KFAction4 = EAction.Arm;
                        this._keyFobSecondary.KFParamRaz4 = 1;
                    }
                    else if (a == EActionLiviInternal.Out)
                        this._keyFobSecondary.KFAction4 = EAction.Out;
                    else if (a == EActionLiviInternal.Ala)
                        this._keyFobSecondary.KFAction4 = EAction.Ala;
                }

                // Each change is flagged immediately, so the model sees it even if the dialog is
                // later closed without OK.
                this._model.SetDirtyRadioSensorAbsolute(this._shlIndex);

                // Rebinding starts at combo 1, which leaves the action combo that raised this
                // change untouched. The state, parameter and duress controls are rebound so their
                // visibility, item list and duress icon follow the new action.
                this.RebindComboBindings(btn, 1);
            }
        }

        /// <summary>
        /// Maps the stored ELiviState to a combo index. It falls back to Short when there is no
        /// block, when the index is outside 0 to 3, or when the state is None or any other unlisted
        /// value.
        /// </summary>
        private uint StateToIndex(int btn)
        {
            uint r = (uint)EStateLiviInternal.Short;

            if (this._model != null && this._keyFobSecondary != null)
            {
                ELiviState state = ELiviState.None;

                if (btn == 0)
                    state = this._keyFobSecondary.KFState1;
                if (btn == 1)
                    state = this._keyFobSecondary.KFState2;
                if (btn == 2)
                    state = this._keyFobSecondary.KFState3;
                if (btn == 3)
                    state = this._keyFobSecondary.KFState4;

                if (state == ELiviState.ShortPress)
                    r = (uint)EStateLiviInternal.Short;
                else if (state == ELiviState.LongPress)
                    r = (uint)EStateLiviInternal.Long;
                else if (state == ELiviState.DoubleShortPress)
                    r = (uint)EStateLiviInternal.Double;
            }

            return r;
        }

        /// <summary>
        /// Stores the press state picked in the combo. An index that matches no internal state
        /// writes ELiviState.None rather than leaving the previous value.
        /// </summary>
        private void IndexToState(int btn, uint val)
        {
            EStateLiviInternal l = (EStateLiviInternal)val;

            if (this._model != null && this._keyFobSecondary != null)
            {
                ELiviState state = ELiviState.None;

                if (l == EStateLiviInternal.Short)
                    state = ELiviState.ShortPress;
                else if (l == EStateLiviInternal.Long)
                    state = ELiviState.LongPress;
                else if (l == EStateLiviInternal.Double)
                    state = ELiviState.DoubleShortPress;

                if (btn == 0)
                    this._keyFobSecondary.KFState1 = state;
                if (btn == 1)
                    this._keyFobSecondary.KFState2 = state;
                if (btn == 2)
                    this._keyFobSecondary.KFState3 = state;
                if (btn == 3)
                    this._keyFobSecondary.KFState4 = state;

                this._model.SetDirtyRadioSensorAbsolute(this._shlIndex);
            }
        }

        /// <summary>
        /// The press-state combo is collapsed for None and Ala and shown for every other action,
        /// such as Arm and Out. It is also collapsed without a block or for an index outside 0 to
        /// 3.
        /// </summary>
        private Visibility StateVisibility(int btn)
        {
            if (this._model != null && this._keyFobSecondary != null)
            {
                if (btn == 0)
                {
                    if (this._keyFobSecondary.KFAction1 == EAction.None ||
                        this._keyFobSecondary.KFAction1 == EAction.Ala)
                        return Visibility.Collapsed;
                    return Visibility.Visible;
                }

                if (btn == 1)
                {
                    if (this._keyFobSecondary.KFAction2 == EAction.None ||
                        this._keyFobSecondary.KFAction2 == EAction.Ala)
                        return Visibility.Collapsed;
                    return Visibility.Visible;
                }

                if (btn == 2)
                {
                    if (this._keyFobSecondary.KFAction3 == EAction.None ||
                        this._keyFobSecondary.KFAction3 == EAction.Ala)
                        return Visibility.Collapsed;
                    return Visibility.Visible;
                }

                if (btn == 3)
                {
                    if (this._keyFobSecondary.KFAction4 == EAction.None ||
                        this._keyFobSecondary.KFAction4 == EAction.Ala)
                        return Visibility.Collapsed;
                    return Visibility.Visible;
                }
            }
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Returns the text the parameter combo should show as selected. For Arm this is the
        /// partition label; for Out it is the model's name for the stored output byte; otherwise it
        /// is empty.
        /// </summary>
        private string ParamToString(int btn)
        {
            string r = "";

            if (this._model != null && this._keyFobSecondary != null)
            {
                EAction action = EAction.None;
                int outKeyFobIndex = 0;
                int raz = 0;

                if (btn == 0)
                {
                    action = this._keyFobSecondary.KFAction1;
                    raz = this._keyFobSecondary.KFParamRaz1;
                    outKeyFobIndex = this._keyFobSecondary.KFParamOut1;
                }

                if (btn == 1)
                {
                    action = this._keyFobSecondary.KFAction2;
                    raz = this._keyFobSecondary.KFParamRaz2;
                    outKeyFobIndex = this._keyFobSecondary.KFParamOut2;
                }

                if (btn == 2)
                {
                    action = this._keyFobSecondary.KFAction3;
                    raz = this._keyFobSecondary.KFParamRaz3;
                    outKeyFobIndex = this._keyFobSecondary.KFParamOut3;
                }

                if (btn == 3)
                {
                    action = this._keyFobSecondary.KFAction4;
                    raz = this._keyFobSecondary.KFParamRaz4;
                    outKeyFobIndex = this._keyFobSecondary.KFParamOut4;
                }

                // Only Arm and Out have a parameter; None, Ala and any other action fall through
                // to the empty string.
                if (action == EAction.Arm)
                {
                    if (this._model.Config.BlockPartite != null)
                    {
                        // The loop succeeds only at i equal to raz, so it checks whether the
                        // stored partition is in 0 to 15 and enabled in SelfRazdelMask. For
                        // example, with mask 0x6 (bits 1 and 2), raz 2 gives the label with 2 and
                        // raz 3 gives an empty string.
                        for (int i = 0; i < 0x10; i++)
                        {
                            if (((this._model.Config.BlockPartite.SelfRazdelMask & (((uint)1) << i)) != 0) &&
                                raz == i)
                            {
                                return Application.Current.FindResource("raz").ToString() + " " + raz.ToString();
                            }
                        }
                    }
                }
                else if (action == EAction.Out)
                {
                    // The stored output index is cast to byte before the model resolves its
                    // display text, so only its low eight bits reach the model.
                    return this._model.GetKeyFobOutControlSelected((byte)outKeyFobIndex);
                }
            }
            return r;
        }

        /// <summary>
        /// Parses the text selected in the parameter combo back into the block. A null value
        /// returns at once and leaves the stored parameter unchanged.
        /// </summary>
        private void StringToParam(int btn, string val)
        {
            if (val == null)
                return;

            if (this._model != null && this._keyFobSecondary != null)
            {
                EAction action = EAction.None;

                if (btn == 0)
                    action = this._keyFobSecondary.KFAction1;
                if (btn == 1)
                    action = this._keyFobSecondary.KFAction2;
                if (btn == 2)
                    action = this._keyFobSecondary.KFAction3;
                if (btn == 3)
                    action = this._keyFobSecondary.KFAction4;

                if (action == EAction.Arm)
                {
                    if (this._model.Config.BlockPartite != null)
                    {
                        // Reverse lookup: the text must equal the resource text plus a space plus
                        // the partition number, exactly as GetParameterItems builds it, for a
                        // partition whose bit is set. If nothing matches, raz stays -1 and neither
                        // the block nor the dirty flag is touched.
                        int raz = -1;
                        for (int i = 0; i < 0x10; i++)
                        {
                            if (((this._model.Config.BlockPartite.SelfRazdelMask & (((uint)1) << i)) != 0) &&
                                val == Application.Current.FindResource("raz").ToString() + " " + i.ToString())
                            {
                                raz = i;
                                break;
                            }
                        }
                        if (raz != -1)
                        {
                            if (btn == 0)
                                this._keyFobSecondary.KFParamRaz1 = raz;
                            if (btn == 1)
                                this._keyFobSecondary.KFParamRaz2 = raz;
                            if (btn == 2)
                                this._keyFobSecondary.KFParamRaz3 = raz;
                            if (btn == 3)
                                this._keyFobSecondary.KFParamRaz4 = raz;
                            this._model.SetDirtyRadioSensorAbsolute(this._shlIndex);
                            return;
                        }
                    }
                }
                else if (action == EAction.Out)
                {
                    // The model converts the output's display text to its byte code; the sensor
                    // index is passed along with it. The result is stored and flagged without any
                    // further check.
                    byte control = this._model.SetKeyFobOutControlSelected(val, this._shlIndex);
                    if (btn == 0)
                        this._keyFobSecondary.KFParamOut1 = control;
                    if (btn == 1)
                        this._keyFobSecondary.KFParamOut2 = control;
                    if (btn == 2)
                        this._keyFobSecondary.KFParamOut3 = control;
                    if (btn == 3)
                        this._keyFobSecondary.KFParamOut4 = control;

                    this._model.SetDirtyRadioSensorAbsolute(this._shlIndex);
                }
            }
        }

        /// <summary>
        /// Supplies the parameter combo's items for the button's current action. The result is one
        /// list of partitions or outputs, or an empty list.
        /// </summary>
        private List<string> GetParameterItems(int btn)
        {
            if (this._model != null && this._keyFobSecondary != null)
            {
                EAction action = EAction.None;

                if (btn == 0)
                    action = this._keyFobSecondary.KFAction1;
                if (btn == 1)
                    action = this._keyFobSecondary.KFAction2;
                if (btn == 2)
                    action = this._keyFobSecondary.KFAction3;
                if (btn == 3)
                    action = this._keyFobSecondary.KFAction4;

                // For Arm, there is one label per set bit among the low 16 bits of SelfRazdelMask,
                // in ascending order. For example, mask 0x0005 yields labels for partitions 0 and
                // 2. The list is empty when BlockPartite is missing.
                if (action == EAction.Arm)
                {
                    List<string> result = new List<string>();
                    if (this._model.Config.BlockPartite != null)
                    {
                        for (int i = 0; i < 0x10; i++)
                        {
                            if ((this._model.Config.BlockPartite.SelfRazdelMask & (((uint)1) << i)) != 0)
                                result.Add(Application.Current.FindResource("raz").ToString() + " " + i.ToString());
                        }
                    }
                    return result;
                }
                else if (action == EAction.Out)
                {
                    // For Out, the list of output names comes straight from the model, so its
                    // entries must match what SetKeyFobOutControlSelected accepts.
                    return this._model.GetKeyFobOutControlItems();
                }
            }

            return new List<string>();
        }

        /// <summary>
        /// Uses the same rule as StateVisibility: the parameter combo is hidden for None and Ala
        /// and shown for other actions, and it is collapsed when there is no block.
        /// </summary>
        private Visibility ParamVisibility(int btn)
        {
            if (this._model != null && this._keyFobSecondary != null)
            {
                EAction action = EAction.None;

                if (btn == 0)
                    action = this._keyFobSecondary.KFAction1;
                if (btn == 1)
                    action = this._keyFobSecondary.KFAction2;
                if (btn == 2)
                    action = this._keyFobSecondary.KFAction3;
                if (btn == 3)
                    action = this._keyFobSecondary.KFAction4;

                if (action == EAction.None ||
                    action == EAction.Ala)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        /// <summary>
        /// Reads the button's duress flag. Without a block, or for an index outside 0 to 3, it
        /// returns true.
        /// </summary>
        private bool DuressToBool(int btn)
        {
            bool r = true;

            if (this._model != null && this._keyFobSecondary != null)
            {
                if (btn == 0)
                    return this._keyFobSecondary.KFDuress1;
                if (btn == 1)
                    return this._keyFobSecondary.KFDuress2;
                if (btn == 2)
                    return this._keyFobSecondary.KFDuress3;
                if (btn == 3)
                    return this._keyFobSecondary.KFDuress4;
            }
            return r;
        }

        /// <summary>
        /// Writes the duress flag for buttons 0 to 3 and flags the sensor dirty. It does nothing
        /// when no block was resolved.
        /// </summary>
        private void BoolToDuress(int btn, bool val)
        {
            if (this._model != null && this._keyFobSecondary != null)
            {
                if (btn == 0)
                    this._keyFobSecondary.KFDuress1 = val;
                if (btn == 1)
                    this._keyFobSecondary.KFDuress2 = val;
                if (btn == 2)
                    this._keyFobSecondary.KFDuress3 = val;
                if (btn == 3)
                    this._keyFobSecondary.KFDuress4 = val;

                this._model.SetDirtyRadioSensorAbsolute(this._shlIndex);
            }
        }

        /// <summary>
        /// Refreshes one button row by clearing and reassigning each control's DataContext, which
        /// makes its bindings re-read the CF properties. startFromCombo selects how much is
        /// rebound: 0 covers action onward, 1 covers state onward, 2 only parameter and duress, and
        /// values above 2 or a button outside 0 to 3 do nothing.
        /// </summary>
        private void RebindComboBindings(int btn, int startFromCombo)
        {
            if (btn == 0)
            {
                if (startFromCombo <= 0)
                {
                    this.PART_cfAction1.DataContext = null;
                    this.PART_cfAction1.DataContext = this;
                }
                if (startFromCombo <= 1)
                {
                    this.PART_cfState1.DataContext = null;
                    this.PART_cfState1.DataContext = this;
                }
                if (startFromCombo <= 2)
                {
                    this.PART_cfParam1.DataContext = null;
                    this.PART_cfParam1.DataContext = this;

                    this.PART_cfDuress1.DataContext = null;
                    this.PART_cfDuress1.DataContext = this;
                    // Visibility is read right after the rebind. The icon and tooltip are swapped
                    // only while the duress control is visible: Ala gets the alarm short-press
                    // image and tooltip, and any other action gets the duress image and tooltip.
                    if (this.PART_cfDuress1.Visibility == Visibility.Visible && this._model != null && this._keyFobSecondary != null)
                    {
                        if (this._keyFobSecondary.KFAction1 == EAction.Ala)
                        {
                            this.PART_cfDuress1.Source = GuiImages.ShlKtsAlarmShortPress.Source;
                            this.PART_cfDuress1.ToolTip = Application.Current.FindResource("ttAlaShortPress").ToString();
                        }
                        else
                        {
                            this.PART_cfDuress1.Source = GuiImages.ShlKtsModeOnOffForce.Source;
                            this.PART_cfDuress1.ToolTip = Application.Current.FindResource("ttDuress").ToString();
                        }
                    }
                }
            }
            else if (btn == 1)
            {
                // Button 2 row, refreshed under the same thresholds as button 1, with the icon
                // chosen from KFAction2.
                if (startFromCombo <= 0)
                {
                    this.PART_cfAction2.DataContext = null;
                    this.PART_cfAction2.DataContext = this;
                }
                if (startFromCombo <= 1)
                {
                    this.PART_cfState2.DataContext = null;
                    this.PART_cfState2.DataContext = this;
                }
                if (startFromCombo <= 2)
                {
                    this.PART_cfParam2.DataContext = null;
                    this.PART_cfParam2.DataContext = this;

                    this.PART_cfDuress2.DataContext = null;
                    this.PART_cfDuress2.DataContext = this;
                    if (this.PART_cfDuress2.Visibility == Visibility.Visible && this._model != null && this._keyFobSecondary != null)
                    {
                        if (this._keyFobSecondary.KFAction2 == EAction.Ala)
                        {
                            this.PART_cfDuress2.Source = GuiImages.ShlKtsAlarmShortPress.Source;
                            this.PART_cfDuress2.ToolTip = Application.Current.FindResource("ttAlaShortPress").ToString();
                        }
                        else
                        {
                            this.PART_cfDuress2.Source = GuiImages.ShlKtsModeOnOffForce.Source;
                            this.PART_cfDuress2.ToolTip = Application.Current.FindResource("ttDuress").ToString();
                        }
                    }
                }
            }
            else if (btn == 2)
            {
                // Button 3 row, refreshed under the same thresholds, with the icon chosen from
                // KFAction3.
                if (startFromCombo <= 0)
                {
                    this.PART_cfAction3.DataContext = null;
                    this.PART_cfAction3.DataContext = this;
                }
                if (startFromCombo <= 1)
                {
                    this.PART_cfState3.DataContext = null;
                    this.PART_cfState3.DataContext = this;
                }
                if (startFromCombo <= 2)
                {
                    this.PART_cfParam3.DataContext = null;
                    this.PART_cfParam3.DataContext = this;

                    this.PART_cfDuress3.DataContext = null;
                    this.PART_cfDuress3.DataContext = this;
                    if (this.PART_cfDuress3.Visibility == Visibility.Visible && this._model != null && this._keyFobSecondary != null)
                    {
                        if (this._keyFobSecondary.KFAction3 == EAction.Ala)
                        {
                            this.PART_cfDuress3.Source = GuiImages.ShlKtsAlarmShortPress.Source;
                            this.PART_cfDuress3.ToolTip = Application.Current.FindResource("ttAlaShortPress").ToString();
                        }
                        else
                        {
                            this.PART_cfDuress3.Source = GuiImages.ShlKtsModeOnOffForce.Source;
                            this.PART_cfDuress3.ToolTip = Application.Current.FindResource("ttDuress").ToString();
                        }
                    }
                }
            }
            else if (btn == 3)
            {
                // Button 4 row, refreshed under the same thresholds, with the icon chosen from
                // KFAction4.
                if (startFromCombo <= 0)
                {
                    this.PART_cfAction4.DataContext = null;
                    this.PART_cfAction4.DataContext = this;
                }
                if (startFromCombo <= 1)
                {
                    this.PART_cfState4.DataContext = null;
                    this.PART_cfState4.DataContext = this;
                }
                if (startFromCombo <= 2)
                {
                    this.PART_cfParam4.DataContext = null;
                    this.PART_cfParam4.DataContext = this;

                    this.PART_cfDuress4.DataContext = null;
                    this.PART_cfDuress4.DataContext = this;
                    if (this.PART_cfDuress4.Visibility == Visibility.Visible && this._model != null && this._keyFobSecondary != null)
                    {
                        if (this._keyFobSecondary.KFAction4 == EAction.Ala)
                        {
                            this.PART_cfDuress4.Source = GuiImages.ShlKtsAlarmShortPress.Source;
                            this.PART_cfDuress4.ToolTip = Application.Current.FindResource("ttAlaShortPress").ToString();
                        }
                        else
                        {
                            this.PART_cfDuress4.Source = GuiImages.ShlKtsModeOnOffForce.Source;
                            this.PART_cfDuress4.ToolTip = Application.Current.FindResource("ttDuress").ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the clicked image between dimmed (0.3) and full opacity. Any opacity other than
        /// exactly 0.3 is treated as full, so the first click dims the image.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Image img = sender as Image;
            if (img.Opacity == 0.3) img.Opacity = 1.0;
            else img.Opacity = 0.3;
        }

        /// <summary>
        /// The duress control appears only for a LIVI BlockDvn whose IsLivi9 is true, and only when
        /// the button's action is Arm or Ala. In every other case, including a missing block, it is
        /// collapsed.
        /// </summary>
        private Visibility DuressVisibility(int btn)
        {
            if (this._model == null || this._model.Config.BlockDvn == null ||
                this._model.Config.BlockDvn.Proto != MirevelProto.ERM_LIVI_PROTO ||
                this._model.Config.BlockDvn.IsLivi9 == false)
                return Visibility.Collapsed;

            if (this._model != null && this._keyFobSecondary != null)
            {
                EAction action = EAction.None;

                if (btn == 0)
                    action = this._keyFobSecondary.KFAction1;
                if (btn == 1)
                    action = this._keyFobSecondary.KFAction2;
                if (btn == 2)
                    action = this._keyFobSecondary.KFAction3;
                if (btn == 3)
                    action = this._keyFobSecondary.KFAction4;

                // Arm and Ala are the only actions that show this control; RebindComboBindings
                // then chooses between the duress and alarm-short-press icons.
                if (action != EAction.Arm &&
                    action != EAction.Ala)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }
    }
}
