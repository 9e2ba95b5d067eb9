/*
 * Builds the list of per-channel connection view models for the device model bound to Model, and
 * makes that list the control's data context. Each change of Model runs SetModel. SetModel drops
 * the previous view models and picks channel types by the notify type: slot, module or device. It
 * then filters some types by firmware support or version, and initialises each kept view model
 * with its position and whether it is the saved selection. Checking a check box moves the current
 * item of the list's default view to that position. The two TCP/IP view models are linked through
 * callbacks, as are the Gsm and GsmEth2 view models, so a port change in one makes its partner
 * recheck for duplicates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace SolteRex
{
    /// <summary>
    /// Interaction logic for NotifyControl.xaml
    /// </summary>
    public partial class NotifyControl : UserControl
    {
        /// <summary>
        /// The list the UI shows. It is created once in the constructor, then cleared and refilled
        /// on each model change, so anything bound to it keeps the same instance.
        /// </summary>
        private ObservableCollection<NotifyConnectViewModel> _stiConnectViewModelColl = null;
        /// <summary>
        /// One cached view model per channel type. ReleaseViewModels nulls every one of them before
        /// each rebuild, and unsubscribes the four that carry callbacks.
        /// </summary>
        private NotifyConnectViewModel _viewModel_TcpIp = null;
        private NotifyConnectViewModel _viewModel_TcpIp2 = null;     //Mi2 modern STI
        private NotifyConnectViewModel _viewModel_TcpIpMars = null;
        private NotifyConnectViewModel _viewModel_Data = null;
        private NotifyConnectViewModel _viewModel_Sms = null;
        private NotifyConnectViewModel _viewModel_Voice = null;
        private NotifyConnectViewModel _viewModel_Ethernet = null;
        private NotifyConnectViewModel _viewModel_Ethernet2 = null;
        private NotifyConnectViewModel _viewModel_EthernetWifi = null;
        private NotifyConnectViewModel _viewModel_EthernetWifi2 = null;  // WiFi USA модернезированный STI
        private NotifyConnectViewModel _viewModel_Telecom = null;
        private NotifyConnectViewModel _viewModel_Tranzit = null;

        static NotifyControl()
        {
            // The change callback means every new Model value, including null, rebuilds the list
            // through SetModel.
            ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(NotifyControl),
                                                        new PropertyMetadata(OnModelPropertyChanged));
        }

        public NotifyControl()
        {
            // Default value, set before any attributes from the hosting XAML are applied. SetModel
            // reads the notify type only when Model changes, so it must be set before Model to
            // take effect. Changing it later does not rebuild the list.
            NotifyTypе = NotifyTyp.Device;
            InitializeComponent();
            _stiConnectViewModelColl = new ObservableCollection<NotifyConnectViewModel>();
        }

        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MirevelDeviceModel model = (MirevelDeviceModel)e.NewValue;
            NotifyControl notifyControl = sender as NotifyControl;

            notifyControl.SetModel(model);
        }
        private void SetModel(MirevelDeviceModel model)
        {
            // The data context is cleared here and set again only after the list is refilled. With
            // a null model the control is left with no data context and an empty list.
            DataContext = null;
            _stiConnectViewModelColl.Clear();
            // All cached view models are nulled here, so each branch below always builds a fresh
            // instance and subscribes its callback again. The null checks only guard within a
            // single pass.
            ReleaseViewModels();

            if (model != null)
            {
                List<StiType> stiTypes = null;
                StiType savedStiType = StiType.None;

                // Slot mode always offers Ethernet then Telecom. The preselected type is the one
                // saved for the slot, or Ethernet when nothing is saved.
                if (NotifyTypе == NotifyTyp.Slot)
                {
                    stiTypes = new List<StiType>() { StiType.Ethernet, StiType.Telecom };
                    savedStiType = model.TreeStructure.StiTypeSavedForSlot != StiType.None ?
                        model.TreeStructure.StiTypeSavedForSlot : StiType.Ethernet;
                }
                else if (NotifyTypе == NotifyTyp.Module)
                {
                    // Module mode has exactly one channel type, which is also the preselected one.
                    stiTypes = new List<StiType>() { StiType.TcpIpMars };
                    savedStiType = stiTypes[0];
                }
                else
                {
                    // Device mode takes the channel types for the device type, and preselects the
                    // saved type. Example: nothing saved and types [TcpIp, Sms] gives TcpIp.
                    // Nothing saved and an empty list gives None, so nothing is preselected.
                    stiTypes = MirevelDeviceModelConst.GetStiTypes(model.Typ);
                    savedStiType = model.TreeStructure.StiTypeSaved != StiType.None ? 
                        model.TreeStructure.StiTypeSaved : stiTypes.Count > 0 ? stiTypes[0] : StiType.None;
                }

                // Counts only the view models actually added, so each one's index equals its
                // position in the list. Example: for [TcpIp, Data, Sms] with Data filtered out,
                // Sms gets index 1, not 2.
                int index = 0;
                foreach (var stiType in stiTypes)
                {
                    NotifyConnectViewModel viewModel = null;

                    if (stiType == StiType.TcpIp)
                    {
                        if (_viewModel_TcpIp == null)
                        {
                            _viewModel_TcpIp = new NotifyConnectViewModel(StiType.TcpIp);
                            _viewModel_TcpIp.CallbackPortDuplicateChanged += NotifyControlPortDuplicateChanged_Callback;
                        }
                        viewModel = _viewModel_TcpIp;
                    }
                    else if (stiType == StiType.TcpIpMi2)
                    {
                        // The Mi2 channel is added only when the block exists and the firmware
                        // supports it. Otherwise the TcpIp view model has no partner, and its
                        // duplicate callback does nothing.
                        if (model.Config.BlockMi2 != null && model.Config.BlockMi2.IsSupportedByFirmware)
                        {
                            if (_viewModel_TcpIp2 == null)
                            {
                                _viewModel_TcpIp2 = new NotifyConnectViewModel(StiType.TcpIpMi2);
                                _viewModel_TcpIp2.CallbackPortDuplicateChanged += NotifyControlPortDuplicateChanged_Callback;
                            }
                            viewModel = _viewModel_TcpIp2;
                        }
                    }
                    else if (stiType == StiType.TcpIpMars)
                    {
                        if (_viewModel_TcpIpMars == null)
                        {
                            _viewModel_TcpIpMars = new NotifyConnectViewModel(StiType.TcpIpMars);
                        }
                        viewModel = _viewModel_TcpIpMars;
                    }
                    else if (stiType == StiType.Data)
                    {
                        bool fInclude = true;
                        // For this device type with a known version and processor revision 1, the
                        // Data channel is dropped unless the version is below 1.9.1. Every other
                        // case keeps it.
                        if (model.Typ == MirevelDeviceTyp.Mercury228GPRSTR12 && model.Config.BlockVersion.IsVerKnown() && model.Config.BlockVersion.VerProcRev == 1)
                        {
                            if (!model.Config.BlockVersion.IsVerBelow(1, 9, 1))
                            {
                                fInclude = false;
                            }
                        }

                        if( fInclude )
                        { 
                            if (_viewModel_Data == null)
                            {
                                _viewModel_Data = new NotifyConnectViewModel(StiType.Data);
                            }
                            viewModel = _viewModel_Data;
                        }
                    }
                    else if (stiType == StiType.Sms)
                    {
                        if (_viewModel_Sms == null)
                        {
                            _viewModel_Sms = new NotifyConnectViewModel(StiType.Sms);
                        }
                        viewModel = _viewModel_Sms;
                    }
                    else if (stiType == StiType.Voice)
                    {
                        bool fInclude = true;
                        // This check runs the opposite way from the Data check. For this device
                        // type with a known version and processor revision 1, Voice is dropped
                        // when the version is below 2.0.1.
                        if (model.Typ == MirevelDeviceTyp.Mercury234Vokdomofon && model.Config.BlockVersion.IsVerKnown() && model.Config.BlockVersion.VerProcRev == 1)
                        {
                            if (model.Config.BlockVersion.IsVerBelow(2, 0, 1))
                            {
                                fInclude = false;
                            }
                        }

                        if (fInclude)
                        {
                            if (_viewModel_Voice == null)
                            {
                                _viewModel_Voice = new NotifyConnectViewModel(StiType.Voice);
                            }
                            viewModel = _viewModel_Voice;
                        }
                    }
                    else if (stiType == StiType.Ethernet)
                    {
                        if (_viewModel_Ethernet == null)
                        {
                            _viewModel_Ethernet = new NotifyConnectViewModel(StiType.Ethernet);
                        }
                        viewModel = _viewModel_Ethernet;
                    }
                    else if (stiType == StiType.EthernetUsa)
                    {
                        if (_viewModel_Ethernet2 == null)
                        {
                            _viewModel_Ethernet2 = new NotifyConnectViewModel(StiType.EthernetUsa);
                        }
                        viewModel = _viewModel_Ethernet2;
                    }
                    else if (stiType == StiType.Gsm)
                    {
                        if (_viewModel_EthernetWifi == null)
                        {
                            _viewModel_EthernetWifi = new NotifyConnectViewModel(StiType.Gsm);
                            _viewModel_EthernetWifi.CallbackPortDuplicateChangedEthernet += NotifyControlEthernetPortDuplicateChanged_Callback;
                        }
                        viewModel = _viewModel_EthernetWifi;
                    }
                    else if (stiType == StiType.GsmEth2)
                    {
                        // GsmEth2 is added only when its block exists and the firmware supports
                        // it. Otherwise the Gsm view model's Ethernet duplicate callback finds no
                        // partner.
                        if (model.Config.BlockEth2 != null && model.Config.BlockEth2.IsSupportedByFirmware)
                        {
                            if (_viewModel_EthernetWifi2 == null)
                            {
                                _viewModel_EthernetWifi2 = new NotifyConnectViewModel(StiType.GsmEth2);
                                _viewModel_EthernetWifi2.CallbackPortDuplicateChangedEthernet += NotifyControlEthernetPortDuplicateChanged_Callback;
                            }
                            viewModel = _viewModel_EthernetWifi2;
                        }
                    }
                    else if (stiType == StiType.Telecom)
                    {
                        if (_viewModel_Telecom == null)
                        {
                            _viewModel_Telecom = new NotifyConnectViewModel(StiType.Telecom);
                        }
                        viewModel = _viewModel_Telecom;
                    }
                    else if (stiType == StiType.Tranzit)
                    {
                        if (_viewModel_Tranzit == null)
                        {
                            _viewModel_Tranzit = new NotifyConnectViewModel(StiType.Tranzit);
                        }
                        viewModel = _viewModel_Tranzit;
                    }

                    // A null view model here means the type was filtered out or matched no branch.
                    // It is skipped without using up an index.
                    if (viewModel != null)
                    {
                        // Exactly one added view model is flagged as selected, and only when the
                        // preselected type survived filtering. If the saved type was Data and Data
                        // was dropped, none is flagged.
                        viewModel.ApplyViewModel(index, model, NotifyTypе, stiType == savedStiType);
                        ++index;
                        _stiConnectViewModelColl.Add(viewModel);
                    }
                }

                // The data context is the same collection instance each time; only its contents
                // change.
                this.DataContext = StiConnectViewModelColl;
            }
        }
        /// <summary>
        /// Unsubscribes the four view models that hold callbacks into this control, so the old
        /// instances no longer call back after a rebuild, and nulls the rest. The list itself is
        /// not cleared here; SetModel clears it before calling this.
        /// </summary>
        public void ReleaseViewModels()
        {
            if (_viewModel_TcpIp != null)
            {
                _viewModel_TcpIp.CallbackPortDuplicateChanged -= NotifyControlPortDuplicateChanged_Callback;
                _viewModel_TcpIp = null;
            }
            if (_viewModel_TcpIp2 != null)
            {
                _viewModel_TcpIp2.CallbackPortDuplicateChanged -= NotifyControlPortDuplicateChanged_Callback;
                _viewModel_TcpIp2 = null;
            }

            _viewModel_TcpIpMars = null;
            _viewModel_Data = null;
            _viewModel_Sms = null;
            _viewModel_Voice = null;
            _viewModel_Ethernet = null;
            _viewModel_Ethernet2 = null;

            if (_viewModel_EthernetWifi2 != null)
            {
                _viewModel_EthernetWifi2.CallbackPortDuplicateChangedEthernet -= NotifyControlEthernetPortDuplicateChanged_Callback;
                _viewModel_EthernetWifi2 = null;
            }
            if (_viewModel_EthernetWifi != null)
            {
                _viewModel_EthernetWifi.CallbackPortDuplicateChangedEthernet -= NotifyControlEthernetPortDuplicateChanged_Callback;
                _viewModel_EthernetWifi = null;
            }

            _viewModel_Telecom = null;
            _viewModel_Tranzit = null;
        }

        public ObservableCollection<NotifyConnectViewModel> StiConnectViewModelColl
        {
            get { return _stiConnectViewModelColl; }
        }

        public NotifyTyp NotifyTypе { get; set; }

        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public static DependencyProperty ModelProperty;

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                // The check box tag carries the position of its view model in the list.
                int nIndex = (int)checkBox.Tag.ToUInt32Ex();
                ICollectionView defaultView = CollectionViewSource.GetDefaultView(_stiConnectViewModelColl);
                if (defaultView != null)
                {
                    // Moving to -1 first guarantees that the second move changes the position, so
                    // a current-changed notification is raised even when the same index is checked
                    // again.
                    defaultView.MoveCurrentToPosition(-1); // Clear current position since setting it to the index below won't raise an event if the value did not change
                    // Clamps an out-of-range index to the last item. Example: with 3 items a tag
                    // of 5 becomes 2. With an empty list it becomes 0, which the view cannot
                    // select.
                    if (nIndex >= _stiConnectViewModelColl.Count) // Index is past the end of the list
                    {
                        nIndex = _stiConnectViewModelColl.Count > 0 ? _stiConnectViewModelColl.Count - 1 : 0; // Can't set index to element if count < element's index
                    }
                    defaultView.MoveCurrentToPosition(nIndex); // Set the existing or new index to the current position
                } 
            }
        }

        /// <summary>
        /// Raised when either TCP/IP view model's duplicate status changes. The other view model,
        /// if it exists, rechecks its IP and port against the changed one, so both show a
        /// consistent duplicate state. A sender that is neither view model is ignored.
        /// </summary>
        private void NotifyControlPortDuplicateChanged_Callback(object sender)
        {
            if (sender == _viewModel_TcpIp)
            {
                // _viewModel_TcpIp изменился - проверим _viewModel_TcpIp2
                if (_viewModel_TcpIp2 != null)
                {
                    _viewModel_TcpIp2.CheckIpPortSettingsForDuplicating(true);  // Для завершения операции по обновлению источников
                }
            }
            if (sender == _viewModel_TcpIp2)
            {
                // _viewModel_TcpIp2 изменился - проверим _viewModel_TcpIp
                if (_viewModel_TcpIp != null)
                {
                    _viewModel_TcpIp.CheckIpPortSettingsForDuplicating(true);   // Для завершения операции по обновлению источников
                }
            }
        }
        /// <summary>
        /// Same pairing as the TCP/IP callback, but for the Gsm and GsmEth2 view models through
        /// their Ethernet duplicate check. Each side rechecks the other only when the partner was
        /// created for the current model.
        /// </summary>
        private void NotifyControlEthernetPortDuplicateChanged_Callback(object sender)
        {
            if (sender == _viewModel_EthernetWifi)
            {
                // _viewModel_EthernetWifi изменился - проверим _viewModel_EthernetWifi2
                if (_viewModel_EthernetWifi2 != null)
                {
                    _viewModel_EthernetWifi2.CheckIpPortSettingsForDuplicatingEthernet(true);  // Для завершения операции по обновлению источников
                }
            }
            if (sender == _viewModel_EthernetWifi2)
            {
                // _viewModel_EthernetWifi2 изменился - проверим _viewModel_EthernetWifi
                if (_viewModel_EthernetWifi != null)
                {
                    _viewModel_EthernetWifi.CheckIpPortSettingsForDuplicatingEthernet(true);   // Для завершения операции по обновлению источников
                }
            }
        }
    }
}
