/*
 * Picks which of 64 prebuilt output view models the monitor list shows for a device model, and
 * passes mouse-wheel scrolling on past its list view. The constructor creates each view model once
 * with its index. The Model setter then clears the visible collection and refills it from that
 * pool, calling ApplyViewModel on each item with the model, the extension flag and a remote index
 * (-1 for local outputs). IsForExtensionDevice is read inside the setter, so it must be set before
 * Model.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolteRex
{
    /// <summary>
    /// Interaction logic for Monitor.Outputs.Control.xaml
    /// </summary>
    public partial class MonitorOutputsControl : UserControl
    {
        //filled with all items
        private ObservableCollection <MonitorOutViewModel> _monOutViewModelAll;
        //filled up to current Device.Model (together with above full list)
        private ObservableCollection <MonitorOutViewModel> _monOutViewModelColl;
        //filled with actual items
        public ObservableCollection<MonitorOutViewModel> MonOutViewModelColl
        {
            get { return _monOutViewModelColl; }
        }

        public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(MonitorOutputsControl));
        public MirevelDeviceModel Model
        {
            get => (MirevelDeviceModel)GetValue(ModelProperty);
            // The selection logic runs only when this wrapper is assigned; a binding or a direct
            // SetValue on ModelProperty changes the value without refilling the collection.
            set
            {
                SetValue(ModelProperty, value);
                var model = value;
                if (model is null)
                    return;

                int outsDisplayCount;
                int outsStartingIdx = 0;
                int outsDisplayRemote = 0;

                // An extension bridge shows pool items 0 to 4 as local outputs, with no remote
                // range.
                if (IsForExtensionDevice && model.Typ == MirevelDeviceTyp.STE_BRIDGE)
                {
                    //IsForExtensionDevice && STE-90 is also used by DlgDeviceExtension.Model.BlockGroups
                    //via MonitorControlExtension.Device
                    //use it for Ze
                    outsDisplayCount = 5;
                }
                else if (model.Typ == MirevelDeviceTyp.STL_ZE)
                {
                    outsDisplayCount = MirevelDeviceModelConst.GetOutputsCount(model.DeviceSti.Typ);
                    // ZE devices list only the outputs named by three indices, where zero means
                    // unassigned; each index addresses the pool directly, so it must stay below
                    // 64.
                    var deviceZe = model.GetZeDeviceFromSti();

                    //just 3 items - STE_COMMON excluded already within ZE
                    _monOutViewModelColl.Clear();
                    if (deviceZe.Out2RIdxR != 0)
                    {
                        var idx = deviceZe.Out2RIdxR;
                        _monOutViewModelColl.Add(_monOutViewModelAll[idx]);
                        // An index at or past the local count becomes a remote index, e.g. with 8
                        // local outputs an index of 10 passes 2.
                        _monOutViewModelColl[_monOutViewModelColl.Count - 1].ApplyViewModel(model, IsForExtensionDevice,
                            idx < outsDisplayCount ? -1 : idx - outsDisplayCount);
                    }
                    if (deviceZe.Out2RIdxD != 0)
                    {
                        var idx = deviceZe.Out2RIdxD;
                        _monOutViewModelColl.Add(_monOutViewModelAll[idx]);
                        _monOutViewModelColl[_monOutViewModelColl.Count - 1].ApplyViewModel(model, IsForExtensionDevice,
                            idx < outsDisplayCount ? -1 : idx - outsDisplayCount);
                    }
                    if (deviceZe.Out2RIdxL != 0)
                    {
                        var idx = deviceZe.Out2RIdxL;
                        _monOutViewModelColl.Add(_monOutViewModelAll[idx]);
                        _monOutViewModelColl[_monOutViewModelColl.Count - 1].ApplyViewModel(model, IsForExtensionDevice,
                            idx < outsDisplayCount ? -1 : idx - outsDisplayCount);
                    }

                    // Returning here skips the shared loop below, which would otherwise clear and
                    // rebuild the list.
                    return; //ZE - no remote outputs
                }
                else
                {
                    outsDisplayCount = MirevelDeviceModelConst.GetOutputsCount(model.Typ);

                    //calling Local.IsOutletExistAbsolute() will cause circular assembly reference
                    if (model.Config.BlockOutputs2Remote is not null && 
                        model.Config.BlockOutputs2Remote.IsSupportedByFirmware &&
                        model.Config.BlockDvn is not null &&
                        model.IsOutletExistAbsolute())
                    {
                        // Remote outputs are counted only when both config blocks exist, firmware
                        // supports remote outputs and the outlet exists.
                        outsDisplayRemote = model.GetOutCountRemoteExcludingZe();
                    }

                    // In extension mode the local outputs are skipped by starting at
                    // outsDisplayCount, and five remote slots follow; with 4 local outputs the
                    // loop covers pool items 4 to 8 as remote indices 0 to 4.
                    if (IsForExtensionDevice)
                    {
                        outsDisplayRemote = 5;

                        outsStartingIdx = outsDisplayCount;
                    }
                }

                // The total must not exceed the 64 pool items, or the loop indexes past the pool.
                int outsCount = outsDisplayCount + outsDisplayRemote;

                _monOutViewModelColl.Clear();
                // Because && binds tighter than ||, extension mode adds every index; otherwise
                // index 0 of an STE_90 is dropped, and remote slots appear only when
                // OutRemoteIsUsed reports them in use.
                for (int i = outsStartingIdx; i < outsCount; i++)
                {
                    //ignore STE-30 unused first output
                    if (IsForExtensionDevice ||
                        (value.Typ != MirevelDeviceTyp.STE_90 || i != 0) &&
                         (i < outsDisplayCount || value.OutRemoteIsUsed(i - outsDisplayCount, true)))
                    {
                        //fill from common list (possibly including fixed 0-4 from Ze)
                        _monOutViewModelColl.Add(_monOutViewModelAll[i]);

                        //apply changes
                        _monOutViewModelColl[_monOutViewModelColl.Count - 1].ApplyViewModel(model, IsForExtensionDevice,
                            i < outsDisplayCount ? -1 : i - outsDisplayCount);
                    }
                }
            }
        }

        public bool IsForExtensionDevice { get; set; }

        /// <summary>
        /// Initializes a new instance of the MonitorOutputsControl class.
        /// </summary>
        public MonitorOutputsControl()
        {
            IsForExtensionDevice = false;

            _monOutViewModelAll = new ObservableCollection<MonitorOutViewModel>();
            // The same instances are reused across model changes, so the visible collection only
            // ever holds references into this pool.
            for (int i = 0; i < 64; i++)
                _monOutViewModelAll.Add(new MonitorOutViewModel(i));

            _monOutViewModelColl = new ObservableCollection<MonitorOutViewModel>();

            InitializeComponent();
        }

        private void listViewReRiseEvent_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if ((sender is ListView) && !e.Handled)
            {
                // Marking the event handled stops the ListView from scrolling by itself; a copy is
                // raised on the parent so an enclosing scroll container receives the wheel
                // movement instead.
                e.Handled = true;
                var eventArgNew = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArgNew.RoutedEvent = MouseWheelEvent;
                eventArgNew.Source = sender;
                (((Control)sender).Parent as UIElement).RaiseEvent(eventArgNew);
            }
        }
    }
}
