/*
 * Edits which device journal events switch one output of a device on or off, or off at once, and
 * keeps named templates of such settings. The constructor copies the output's stored block into a
 * working copy. Loading builds the template combo box, which rebuilds the grouped event list.
 * Checkbox handlers keep each row to a single choice. OK writes the rows into the device's own
 * block, and the plus and minus buttons add or delete shared templates made from the working copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel; 

namespace SolteRex
{
    public partial class WindowOutputReact : Window
    {
        /// <summary>
        /// Device whose output is edited; its type decides which event rows appear and how the
        /// output index maps for dirty marking.
        /// </summary>
        private MirevelDeviceModel _model;
        /// <summary>
        /// Position of the output in the device, passed unchanged to DeviceBlockOutput2Get and
        /// split into common or extra blocks on OK.
        /// </summary>
        private int _outIndex;
        /// <summary>
        /// Rows shown in the grid, one per event code, rebuilt from scratch by
        /// UserReactRefreshView; a row's position equals the idx it was created with, which the
        /// checkbox handlers rely on.
        /// </summary>
        private List<ReactEvent> _reactEventsColl;
        /// <summary>
        /// Default collection view over _reactEventsColl, created in Window_Loaded; grouping is set
        /// on it after each rebuild.
        /// </summary>
        private ICollectionView _icv;
        /// <summary>
        /// Working copy that the rows read and that templates are built from; the device's own
        /// block is written only on OK.
        /// </summary>
        private DeviceBlockOutput2 _blockOutput2;
        /// <summary>
        /// Value handed to every new row; it must be set by UpdateUIState before the rows are
        /// rebuilt, because rows only receive it at construction.
        /// </summary>
        private bool _checkEnabled; 

        /// <summary>
        /// Exposed so XAML bindings can reach the rows once DataContext is set to this window.
        /// </summary>
        public List<ReactEvent> ReactEventsColl
        {
            get { return _reactEventsColl; }
        }

        public MirevelDeviceModel Model 
        {
            get { return _model; }
            set  { _model = value;  }
        }

        static WindowOutputReact()
        {
        }

        /// <summary>
        /// The order matters: InitializeComponent must run before Owner and ShowInTaskbar are set
        /// and before saved window preferences are loaded into the controls.
        /// </summary>
        public WindowOutputReact(int outIndex, MirevelDeviceModel model)
        {
            _outIndex = outIndex;
            _reactEventsColl = new List<ReactEvent>();
            _checkEnabled = true;
            InitializeComponent();
            Owner = Program.CurrentWindow;
            ShowInTaskbar = false;
            _model = model;
            Program.Config.PrefOutputReact.Load(this);

            // A fresh block is copied from the stored one instead of being edited directly, so
            // Cancel leaves the device untouched; if there is no stored block the defaults of a
            // new block are kept.
            _blockOutput2 = new DeviceBlockOutput2();

            DeviceBlockOutput2 dbo2 = _model.DeviceBlockOutput2Get(_outIndex);
            if (dbo2 != null)
                _blockOutput2.CopyConfig(dbo2);

            // The tactic name is worked out from the copied settings, so the combo box later opens
            // on the matching template or on the user-defined entry.
            _blockOutput2.TacticName = ThisAppOutUserTactics.GetTemplateNameBySettings(_model.Typ, _blockOutput2);
        }

        /// <summary>
        /// Sets the title and binding context, then builds the combo box and the rows; this cannot
        /// happen in the constructor because _icv is only created here.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Falls back to the localized "not determined" text when no output block exists at
            // _outIndex.
            string outputName = Application.Current.FindResource("notDetermined").ToString();
            
            DeviceBlockOutput2 dbo2 = _model.DeviceBlockOutput2Get(_outIndex);
            if (_model != null)
            {
                if (dbo2 != null)
                {
                    outputName = dbo2.Name;
                }
            }

            Title = Application.Current.FindResource("releUserDefinedSettingsFor").ToString() + " " + outputName;

            DataContext = this;
            // The view has to exist before OnOutputTacticListChanged, since that call ends in
            // UserReactRefreshView, which sets grouping on _icv.
            _icv = CollectionViewSource.GetDefaultView(_reactEventsColl);
            OnOutputTacticListChanged();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Saves window preferences on every close, whether OK or Cancel was used.
            Program.Config.PrefOutputReact.Save(this); 
        }

        /// <summary>
        /// Rebuilds every row from a fixed ordered list of event codes, with many codes added only
        /// if IsEventSupportedByDevice accepts them for _model.Typ. Each row gets a running index,
        /// a localized category, the code, the working block and _checkEnabled. Example: the mode
        /// group always takes idx 0 to 4; if ShortAlarm is not supported, KzAlarm takes idx 5
        /// instead of 6.
        /// </summary>
        private void UserReactRefreshView()
        {
            MirevelDeviceModel model = _model;

            if (model == null)
            {
                return;
            }

            // For a StiR device the configuration checks below use its DeviceSti model, while the
            // support checks still use the window's own _model.Typ.
            if (model.Typ == MirevelDeviceTyp.StiR)
            {
                model = model.DeviceSti;
            }

            if (model == null)
            {
                return;
            }

            // Leaves the existing rows as they are when the model has neither a local nor a remote
            // output block list.
            if (model.Config.BlockOutputs2 == null)
            {
                if (model.Config.BlockOutputs2Remote == null)
                {
                    return;
                }
            }

            // Cleared before adding, so that repeated calls after a template change do not
            // duplicate rows.
            _reactEventsColl.Clear();
            // The index starts at 0 and goes up by one per added row, so it always equals the
            // row's position in _reactEventsColl.
            int idx = 0;

            string strApp;

            // Режим 
            strApp = Application.Current.FindResource("mode").ToString();
            // The mode group has no support checks: these five rows appear for every device type.
            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.SetGuardStateByLocalButton, _blockOutput2, _checkEnabled));
            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.SetGuardStateOnByKey, _blockOutput2, _checkEnabled));
            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.SetGuardStateOffByKey, _blockOutput2, _checkEnabled));
            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.ShtOn, _blockOutput2, _checkEnabled));
            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.ShtOff, _blockOutput2, _checkEnabled));

            // Тревога
            strApp = Application.Current.FindResource("alarm").ToString();

            // From here on, rows inside an IsEventSupportedByDevice check are skipped for
            // unsupported types and the following rows move up by one index.
            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.ShortAlarm))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.ShortAlarm, _blockOutput2, _checkEnabled));
            }
            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.KzAlarm, _blockOutput2, _checkEnabled));
            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.AlarmZone, _blockOutput2, _checkEnabled));

            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.AlarmAN2NormalizeTechnologic))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.AlarmAN2NormalizeTechnologic, _blockOutput2, _checkEnabled));
            }

            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.Fire1, _blockOutput2, _checkEnabled));
            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.Fire2, _blockOutput2, _checkEnabled));
            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.GuardAlarm, _blockOutput2, _checkEnabled));
            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.AlarmCL, _blockOutput2, _checkEnabled));
            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.Attention, _blockOutput2, _checkEnabled));
            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.FireAlarm, _blockOutput2, _checkEnabled));

            // Пожаротушение
            strApp = Application.Current.FindResource("firefighters").ToString();

            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.Start1))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.Start1, _blockOutput2, _checkEnabled));
            }

            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.Release1, _blockOutput2, _checkEnabled));
            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.Fault1, _blockOutput2, _checkEnabled));

            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.Start2))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.Start2, _blockOutput2, _checkEnabled));
            }
            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.Release2))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.Release2, _blockOutput2, _checkEnabled));
            }
            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.Fault2))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.Fault2, _blockOutput2, _checkEnabled));
            }

            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.Discharge1))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.Discharge1, _blockOutput2, _checkEnabled));
            }
            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.Discharge2))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.Discharge2, _blockOutput2, _checkEnabled));
            }

            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.R0))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.R0, _blockOutput2, _checkEnabled));
            }

            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.Pro1))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.Pro1, _blockOutput2, _checkEnabled));
            }

            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.FireOn))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.FireOn, _blockOutput2, _checkEnabled));
            }

            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.StartD))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.StartD, _blockOutput2, _checkEnabled));
            }
            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.StopD))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.StopD, _blockOutput2, _checkEnabled));
            }

            // Неисправности
            strApp = Application.Current.FindResource("faults").ToString();

            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.KZ))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.KZ, _blockOutput2, _checkEnabled));
            }

            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.Bisy))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.Bisy, _blockOutput2, _checkEnabled));
            }
            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.OBR))
                {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.OBR, _blockOutput2, _checkEnabled));
            }

            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.Isp0))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.Isp0, _blockOutput2, _checkEnabled));
            }

            // Fault is added without a support check, so the faults group always holds at least
            // this row.
            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.Fault, _blockOutput2, _checkEnabled));
           
            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.Isp1))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.Isp1, _blockOutput2, _checkEnabled));
            }

            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.FaultAN2))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.FaultAN2, _blockOutput2, _checkEnabled));
            }
            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.FaultAN1))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.FaultAN1, _blockOutput2, _checkEnabled));
            }

            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.FaultCL))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.FaultCL, _blockOutput2, _checkEnabled));
            }
            
            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.FaultPC))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.FaultPC, _blockOutput2, _checkEnabled));
            }

            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.FaultTermo))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.FaultTermo, _blockOutput2, _checkEnabled));
            }

            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.Overload))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.Overload, _blockOutput2, _checkEnabled));
            }

            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.FaultPowerSupply))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.FaultPowerSupply, _blockOutput2, _checkEnabled));
            }

            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.LineEIA3))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.LineEIA3, _blockOutput2, _checkEnabled));
            }
            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.LineEIA1))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.LineEIA1, _blockOutput2, _checkEnabled));
            }
            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.DoorStatus))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.DoorStatus, _blockOutput2, _checkEnabled));
            }
            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.FaultBat))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.FaultBat, _blockOutput2, _checkEnabled));
            }
            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.FaultAN3))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.FaultAN3, _blockOutput2, _checkEnabled));
            }
            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.FaultAN4))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.FaultAN4, _blockOutput2, _checkEnabled));
            }
            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.DoorStatus2))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.DoorStatus2, _blockOutput2, _checkEnabled));
            }
            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.FaultBat2))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.FaultBat2, _blockOutput2, _checkEnabled));
            }
            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.FaultSensor1))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.FaultSensor1, _blockOutput2, _checkEnabled));
            }
            if (JournalIDMessage.IsEventSupportedByDevice(_model.Typ, JournalIDEventCode.FaultSensor2))
            {
                _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.FaultSensor2, _blockOutput2, _checkEnabled));
            }

            // Технологические
            strApp = Application.Current.FindResource("technological").ToString();
            // The technological and communication groups are added for every device type, with no
            // support checks.
            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.UPR3TechnologyAlarm, _blockOutput2, _checkEnabled));
            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.UPR3TechnologyAlarmNormalize, _blockOutput2, _checkEnabled));
            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.CableFaultUPDA, _blockOutput2, _checkEnabled));
            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.CableFaultUM24PU, _blockOutput2, _checkEnabled));
            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.P1FaultUM24PU, _blockOutput2, _checkEnabled));
            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.P2FaultUM24PU, _blockOutput2, _checkEnabled));
            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.TechnologyUM24PU, _blockOutput2, _checkEnabled));
            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.TechnologyInvertedUM24PU, _blockOutput2, _checkEnabled));

            // Управление связью
            strApp = Application.Current.FindResource("communicationControl").ToString();
            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.RemoteControlConnect, _blockOutput2, _checkEnabled));
            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.RemoteControlDisconnect, _blockOutput2, _checkEnabled));
            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.DejDeactivation, _blockOutput2, _checkEnabled));
            _reactEventsColl.Add(new ReactEvent(idx++, strApp, (int)JournalIDEventCode.DejActivation, _blockOutput2, _checkEnabled));

            // Old group descriptions are removed before the one on Category is added, so repeated
            // rebuilds do not stack groupings.
            _icv.GroupDescriptions.Clear();
            _icv.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
        }
        
        /// <summary>
        /// Writes the rows' three flags into the activation, deactivation and
        /// immediate-deactivation code arrays of dbo2, filling each array from slot 0 in row order.
        /// Each array takes at most 15 codes; more are dropped and one warning is shown. Example:
        /// with 17 rows marked for activation, codes from the first 15 go into slots 0 to 14 and
        /// the last 2 are lost.
        /// </summary>
        private void GetSettingsFromUI(DeviceBlockOutput2 dbo2)
        {
            // All three arrays are cleared first, so codes from earlier settings cannot remain in
            // slots that are not overwritten.
            dbo2.EvClearAll();

            int activateIndex = 0;
            int deactivateIndex = 0;
            int deactivateImmediatelyIndex = 0;

            // One shared flag, so the warning is shown at most once, whichever arrays went over
            // the limit.
            bool warningMore15 = false;

            foreach (ReactEvent ev in _reactEventsColl)
            {
                if (ev.ReactActivate)
                {
                    // The counter stops at 15, so later rows never write past slot 14.
                    if (activateIndex >= 15)
                    {
                        warningMore15 = true; 
                    }
                    else
                    {
                       dbo2.EvActivation[activateIndex] = ev.ReactEvCode;
                       activateIndex++;
                    }
                }

                if (ev.ReactDeactivate)
                {
                    if (deactivateIndex >= 15)
                    {
                        warningMore15 = true;
                    }
                    else
                    {
                        dbo2.EvDeactivation[deactivateIndex] = ev.ReactEvCode;
                        deactivateIndex++;
                    }       
                }

                if (ev.ReactDeactivateImmediately)
                {
                    if (deactivateImmediatelyIndex >= 15)
                    {
                        warningMore15 = true;
                    }
                    else
                    {
                        dbo2.EvDeactivationAlways[deactivateImmediatelyIndex] = ev.ReactEvCode;
                        deactivateImmediatelyIndex++;
                    }
                }
            }

            // The warning text is made of two localized parts around the number 15.
            if (warningMore15)
            {
                string strApp = Application.Current.FindResource("templateLimit").ToString() + " " + 15.ToString()
                                + " " + Application.Current.FindResource("templateLimit2").ToString();
                WindowMessageBox.ShowWarning(strApp);
            }
        }

        /// <summary>
        /// Writes the current rows into the device's own output block and marks it dirty, then
        /// closes with a positive result; when there is no block the dialog still closes with true.
        /// </summary>
        private void PART_buttonOk_Click(object sender, RoutedEventArgs e)
        {
            DeviceBlockOutput2 dbo2 = _model.DeviceBlockOutput2Get(_outIndex);
            if (_model != null)
            {
                if (dbo2 != null)
                {
                    GetSettingsFromUI(dbo2);
                    // Outputs below the device type's common output count are marked with -1; the
                    // others are marked by offset. Example: with a common count of 4, output 2
                    // gives -1 and output 5 gives 1.
                    int commonCount = MirevelDeviceModelConst.GetOutputsCount(_model.Typ);
                    _model.OutCommonBlockSetDirty(_outIndex < commonCount ? -1 : _outIndex - commonCount);
                }
            }

            DialogResult = true;
        }

        /// <summary>
        /// Loads the chosen template, or the device's stored settings, into the working block and
        /// rebuilds the rows. The combo box only holds localized names, so the match is done by
        /// localizing each stored tactic name in turn.
        /// </summary>
        private void PART_comboBoxReactConfig_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string strBefore = (sender as ComboBox).Text;
            string strAfter = "";

            if ((sender as ComboBox).SelectedItem != null)
            {
                strAfter = (sender as ComboBox).SelectedItem.ToString(); 
                // Nothing is loaded when the choice has not changed or when the combo box Text is
                // empty.
                if (strAfter != strBefore && strBefore != "")
                {
                    if (strAfter == LocalizeOutputTactic(Attributes.ToText(OutputTactic.UserDefined)))
                    {
                        // Picking the user-defined entry copies the device's own stored block back
                        // in, discarding settings loaded from a template.
                        DeviceBlockOutput2 dbo2 = _model.DeviceBlockOutput2Get(_outIndex);
                        if (dbo2 != null)
                            _blockOutput2.CopyConfig(dbo2);

                        _blockOutput2.TacticName = Attributes.ToText(OutputTactic.UserDefined);
                        
                        UpdateUIState();
                    }
                    else
                    {
                       
                        // The first template whose localized name equals the choice wins; if none
                        // matches, the working block and rows stay unchanged.
                        foreach (DeviceBlockOutput2 dbo2 in ThisAppOutUserTactics.BlockOutput2Coll)
                        {
                            if (strAfter == LocalizeOutputTactic(dbo2.TacticName))
                            {
                                _blockOutput2.CopyConfig(dbo2);
                                _blockOutput2.TacticName = dbo2.TacticName;
                                UpdateUIState();
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a stored tactic name to its localized display text, comparing against enum texts or
        /// fixed Russian literals. Any other name, such as a user template, is returned unchanged,
        /// so user names appear in the combo box exactly as stored.
        /// </summary>
        private string LocalizeOutputTactic(string strTactic)
        {
            if (strTactic == Attributes.ToText(OutputTactic.Siren))
                return Application.Current.FindResource("tacticSiren").ToString();
            else if (strTactic == "Неисправность")
                return Application.Current.FindResource("tacticFault").ToString();
            else if (strTactic == "Режим охраны")
                return Application.Current.FindResource("tacticGuardState").ToString(); 
            else if (strTactic == "Технологическая")
                return Application.Current.FindResource("tacticTech").ToString();
            else if (strTactic == Attributes.ToText(OutputTactic.Arm))
                return Application.Current.FindResource("tacticArmBlock").ToString(); 
            else if (strTactic == Attributes.ToText(OutputTactic.UserDefined))
                return Application.Current.FindResource("tacticUserDefined").ToString(); 
            else if (strTactic == "Не настроена")
                return Application.Current.FindResource("tacticUserNotConfigured").ToString(); 
            else if (strTactic == Attributes.ToText(OutputTactic.Release))
                return Application.Current.FindResource("tacticReleControl").ToString(); 
            else if (strTactic == Attributes.ToText(OutputTactic.None))
                return Application.Current.FindResource("typOff").ToString(); 
            else if (strTactic == "Пожар ПЦН")
                return Application.Current.FindResource("tacticFireAms").ToString(); 
            else if (strTactic == "Неисправность ПЦН")
                return Application.Current.FindResource("tacticFaultAms").ToString(); 
            else if (strTactic == "Тревога")
                return Application.Current.FindResource("tacticAlarm").ToString(); 
            else if (strTactic == Attributes.ToText(OutputTactic.Fire))
                return Application.Current.FindResource("tacticFire").ToString();
            else if (strTactic == Attributes.ToText(OutputTactic.CLMalfunc))
                return Application.Current.FindResource("tacticCLMalfunc").ToString();
            else if (strTactic == Attributes.ToText(OutputTactic.PCNMalfunc))
                return Application.Current.FindResource("tacticPCNMalfunc").ToString();
            else if (strTactic == Attributes.ToText(OutputTactic.Termo))
                return Application.Current.FindResource("tacticTermo").ToString();
            return strTactic;
        }

        /// <summary>
        /// Refills the combo box with the user-defined entry first and then every template, selects
        /// the working block's tactic, and refreshes the buttons and rows.
        /// </summary>
        private void OnOutputTacticListChanged()
        {
            // The list is cleared first so that adding or deleting a template does not leave stale
            // or duplicate entries.
            PART_comboBoxTacticConfig.Items.Clear();
            PART_comboBoxTacticConfig.Items.Add(LocalizeOutputTactic(Attributes.ToText(OutputTactic.UserDefined)));
            foreach (DeviceBlockOutput2 dbo2 in ThisAppOutUserTactics.BlockOutput2Coll)
            {
                PART_comboBoxTacticConfig.Items.Add(LocalizeOutputTactic(dbo2.TacticName));
            }

            // Selection is set by localized text, so it only matches if the template's name
            // localizes to the same string as its entry.
            PART_comboBoxTacticConfig.SelectedItem = LocalizeOutputTactic(_blockOutput2.TacticName);
            UpdateUIState();
        }

        /// <summary>
        /// Decides whether the minus button and the row checkboxes are enabled for the current
        /// tactic name, then rebuilds the rows so they pick up the new _checkEnabled.
        /// </summary>
        private void UpdateUIState()
        {
            // For the user-defined entry and for these fixed names the minus button is disabled;
            // any other name counts as a deletable user template.
            if (_blockOutput2.TacticName == Attributes.ToText(OutputTactic.UserDefined)
                || _blockOutput2.TacticName == "Не настроена"
                || _blockOutput2.TacticName == "Технологическая"
                || _blockOutput2.TacticName ==  Attributes.ToText(OutputTactic.Siren)
                || _blockOutput2.TacticName ==  "Неисправность"
                || _blockOutput2.TacticName == "Пожар ПЦН"
                || _blockOutput2.TacticName == "Неисправность ПЦН"
                || _blockOutput2.TacticName == "Тревога")
            {
                PART_buttonMinus.IsEnabled = false;
                // Of the names with minus disabled, only these three also disable the row
                // checkboxes.
                if (_blockOutput2.TacticName == "Пожар ПЦН"
                || _blockOutput2.TacticName == "Неисправность ПЦН"
                || _blockOutput2.TacticName == "Тревога")
                {
                    _checkEnabled = false;
                }
                else
                {
                    _checkEnabled = true;
                }
            }
            else
            {
                PART_buttonMinus.IsEnabled = true;
                _checkEnabled = true;
            }

            // Must come after _checkEnabled is set, because rows only receive that value when they
            // are created.
            UserReactRefreshView();
        }


        /// <summary>
        /// Asks for a name, checks it, and saves the current rows as a new shared template, which
        /// then becomes the working block's tactic.
        /// </summary>
        private void PART_buttonPlus_Click(object sender, RoutedEventArgs e)
        {
            WindowPromt wnd = new WindowPromt(Application.Current.FindResource("templateEnterName").ToString(), false, false);
            wnd.Text = "";
            if (wnd.ShowDialog() == true)
            {
                // Trim only removes characters that are not allowed in file names from the two
                // ends; such characters in the middle of the name are kept.
                string tacticName = wnd.Text.Trim(System.IO.Path.GetInvalidFileNameChars());

                if (tacticName.Length == 0)
                {
                    WindowMessageBox.ShowError(Application.Current.FindResource("nameNotAssignedAdditionCanceled").ToString());
                    return;
                }

                // Names longer than 150 characters are cut to 150 with a warning instead of being
                // refused.
                if (tacticName.Length > 150)
                {
                    WindowMessageBox.ShowWarning(Application.Current.FindResource("templateLenExceeds").ToString());
                    tacticName = tacticName.Substring(0, 150);
                }

                // The user-defined name is reserved for the combo box's first entry and cannot be
                // used for a template.
                if (Attributes.ToText(OutputTactic.UserDefined) == tacticName)
                {
                    WindowMessageBox.ShowError(Application.Current.FindResource("templateNameProhibit").ToString());
                    return;
                }

                // Names are compared exactly, so names that differ only in letter case count as
                // different.
                foreach (DeviceBlockOutput2 dbo2 in ThisAppOutUserTactics.BlockOutput2Coll)
                {
                    if (dbo2.TacticName == tacticName)
                    {
                        WindowMessageBox.ShowError(Application.Current.FindResource("templateAlreadyExist").ToString());
                        return;
                    }
                }

                DeviceBlockOutput2 dbo2ForAdd = new DeviceBlockOutput2();
                // The checkbox states are first written into the working block, so the template
                // holds what is on screen and not what was last loaded.
                GetSettingsFromUI(_blockOutput2);
                dbo2ForAdd.CopyConfig(_blockOutput2);
                dbo2ForAdd.TacticName = tacticName;

                // GetTemplateNameBySettings returns a name other than the user-defined one when
                // these settings already match an existing template; that name is shown and
                // nothing is added.
                string strTemplateNameCalc = ThisAppOutUserTactics.GetTemplateNameBySettings(_model.Typ, dbo2ForAdd);
                if (strTemplateNameCalc != Attributes.ToText(OutputTactic.UserDefined))
                {
                    WindowMessageBox.ShowError(Application.Current.FindResource("templateSameSettings").ToString() + ": " 
                        + strTemplateNameCalc + ", " + Application.Current.FindResource("templateSameSettings2").ToString());
                    return;
                }

                // Only after every check has passed is the working block renamed, added to the
                // list and saved, so a refused name leaves the window as it was.
                _blockOutput2.TacticName = tacticName;
                ThisAppOutUserTactics.BlockOutput2Coll.Add(dbo2ForAdd);
                ThisAppOutUserTactics.Output2ConfigSave(dbo2ForAdd);
                OnOutputTacticListChanged();
            }
        }

        /// <summary>
        /// After a confirmation, deletes the template whose name is the working block's tactic name
        /// and switches the working block back to the user-defined entry.
        /// </summary>
        private void PART_buttonMinus_Click(object sender, RoutedEventArgs e)
        {
            if (WindowMessageBox.ShowQuestion(Application.Current.FindResource("templateRemove").ToString() + " '"
                + _blockOutput2.TacticName + "'?") == MessageBoxResult.Yes)
            {
                DeviceBlockOutput2 dbo2 = null;

                // The loop does not stop at a match, so if names are repeated the last match is
                // the one chosen.
                foreach (DeviceBlockOutput2 dbo2Ts in ThisAppOutUserTactics.BlockOutput2Coll)
                {
                    if (dbo2Ts.TacticName == _blockOutput2.TacticName)
                    {
                        dbo2 = dbo2Ts;
                    }
                }

                // If no template has that name, nothing is deleted and the name stays, but the
                // combo box is still rebuilt.
                if (dbo2 != null)
                {
                    ThisAppOutUserTactics.Output2ConfigDelete(dbo2);
                    _blockOutput2.TacticName = Attributes.ToText(OutputTactic.UserDefined);
                }

                OnOutputTacticListChanged();
            }
        }

        /// <summary>
        /// Keeps a row to one choice: when activation is checked, both deactivation flags are
        /// cleared.
        /// </summary>
        private void CheckBox_CheckedActivate(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox; 
            if (cb != null)
            { 
                // The Tag value is used directly as an index into _reactEventsColl, which works
                // because row positions equal their creation idx.
                int i = (int)ExtensionObject.ToUInt32Ex(cb.Tag) ;
                if (_reactEventsColl[i].ReactActivate)
                {
                    // UpdateFlags is only called when a flag really had to be cleared.
                    if (_reactEventsColl[i].ReactDeactivate || _reactEventsColl[i].ReactDeactivateImmediately)
                    {
                        _reactEventsColl[i].ReactDeactivate = false;
                        _reactEventsColl[i].ReactDeactivateImmediately = false;
                        _reactEventsColl[i].UpdateFlags();
                    }
                }
            }
        }

        /// <summary>
        /// Same rule for deactivation: checking it clears the activation and immediate-deactivation
        /// flags of that row.
        /// </summary>
        private void CheckBox_CheckedDeactivate(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb != null)
            {
                int i = (int)ExtensionObject.ToUInt32Ex(cb.Tag);
                if (_reactEventsColl[i].ReactDeactivate)
                {
                    if (_reactEventsColl[i].ReactActivate || _reactEventsColl[i].ReactDeactivateImmediately)
                    {
                        _reactEventsColl[i].ReactActivate = false;
                        _reactEventsColl[i].ReactDeactivateImmediately = false;
                        _reactEventsColl[i].UpdateFlags();
                    }
                }
            }
        }

        /// <summary>
        /// Same rule for immediate deactivation: checking it clears the activation and deactivation
        /// flags of that row.
        /// </summary>
        private void CheckBox_CheckedDeactivateImmediately(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb != null)
            {
                int i = (int)ExtensionObject.ToUInt32Ex(cb.Tag);
                if (_reactEventsColl[i].ReactDeactivateImmediately)
                {
                    if (_reactEventsColl[i].ReactActivate || _reactEventsColl[i].ReactDeactivate)
                    {
                        _reactEventsColl[i].ReactActivate = false;
                        _reactEventsColl[i].ReactDeactivate = false;
                        _reactEventsColl[i].UpdateFlags();
                    }
                }
            }
        }

    }
}
