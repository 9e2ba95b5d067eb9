/*
 * Shows one row per relay of a device model and lets the user give each relay a global number or
 * run a relay operation on it. The constructor builds a fixed pool of 64 row view models, and
 * SetModel copies the rows the model uses into the collection bound as DataContext. When a row's
 * GlobalIndex changes, the row writes it to the relay and calls back into RefreshGlobalItems. That
 * rebuilds the choices of every row, so each number is offered only to the relay holding it and to
 * unassigned ones.
 */
using SolteRex;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace TelroLio
{
	public partial class MgmGroupControl : UserControl
	{
		#region Data

		/// <summary>
		/// Pool of rows, one per absolute relay position 0..63, created once and reused for every
		/// model.
		/// </summary>
		private readonly ObservableCollection<MgmViewModel> _mgmViewModelAll;
		/// <summary>
		/// Rows actually shown for the current model; this is what the view binds to.
		/// </summary>
		private readonly ObservableCollection<MgmViewModel> _mgmViewModelColl;

		private MirevelDeviceModel _model;

		#endregion // Data

		#region Properties

		public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(MgmGroupControl),
			new PropertyMetadata(OnModelPropertyChanged));

		public MirevelDeviceModel Model
		{
			get { return (MirevelDeviceModel)GetValue(ModelProperty); }
			set { SetValue(ModelProperty, value); }
		}

		#endregion // Properties

		#region Init

		public MgmGroupControl()
		{
			_mgmViewModelAll = new ObservableCollection<MgmViewModel>();
			// 64 positions are two groups of 32, matching the ranges DevName and OutName read
			// from.
			for (int i = 0; i < 64; i++) {
				_mgmViewModelAll.Add(new MgmViewModel(this, i));
			}
			_mgmViewModelColl = new ObservableCollection<MgmViewModel>();
			_model = null;

			InitializeComponent();
		}

		#endregion // Init

		#region Control Constructs

		private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			MirevelDeviceModel model = (MirevelDeviceModel)e.NewValue;
			(sender as MgmGroupControl).SetModel(model);
		}

		private void SetModel(MirevelDeviceModel model)
		{
			// DataContext is cleared before the collection is rebuilt, and stays null when the
			// model is null.
			DataContext = null;
			_model = model;
			_mgmViewModelColl.Clear();

			if (model != null) {
				int idx = 0;
				for (; idx < model.ReleGroup.RelaysCount; idx++) {
					_mgmViewModelAll[idx].ApplyViewModel(model);
					_mgmViewModelColl.Add(_mgmViewModelAll[idx]);
				}

				// The second group is appended only when the first filled exactly 32 positions;
				// e.g. 32 + 16 relays show positions 0..47, while a first group of 20 hides the
				// second group.
				if (model.ReleGroup2 != null && idx == 32) {
					for (; idx < 32 + model.ReleGroup2.RelaysCount; idx++) {
						_mgmViewModelAll[idx].ApplyViewModel(model);
						_mgmViewModelColl.Add(_mgmViewModelAll[idx]);
					}
				}

				// Must follow the fill, because RefreshGlobalItems walks only the shown rows.
				RefreshGlobalItems(model);

				DataContext = _mgmViewModelColl;
			}
		}

		public void RefreshGlobalItems(MirevelDeviceModel model)
		{
			// Slot i stands for global number i + 1, as the loop below shows.
			bool[] inUse = model.GetGlobalIndexesInUse();

			foreach (MgmViewModel vm in _mgmViewModelColl) {
				vm.GlobalItems.Clear();
				// The first choice is the "not assigned" text with a trailing space, the same
				// string GlobalIndex returns for 0 and maps back to 0.
				vm.GlobalItems.Add(Application.Current.FindResource("idxNot").ToString() + " ");
				for (int i = 0; i < inUse.Length; i++) {
					// A row is offered the free numbers plus its own; e.g. inUse [true, false,
					// true] with this row holding 3 gives "not assigned", 2, 3.
					if (!inUse[i] || vm.GlobalIndex.ToIntEx(10) - 1 == i) {
						vm.GlobalItems.Add((i + 1).ToString());
					}
				}
				// Re-raised after the list is rebuilt so the bound selection is read again against
				// the new items.
				vm.GlobalIndexRefresh();
			}
		}

		#endregion // Control Constructs

		#region Handlers

		private void PART_buttonActivate_Click(object sender, RoutedEventArgs e)
		{
			RelayAction(DeviceBaseOperation.RelayActivate, (Button)sender);
		}

		private void PART_buttonDeactivate_Click(object sender, RoutedEventArgs e)
		{
			RelayAction(DeviceBaseOperation.RelayDeactivate, (Button)sender);
		}

		private void PART_buttonPulse_Click(object sender, RoutedEventArgs e)
		{
			RelayAction(DeviceBaseOperation.RelayPulse, (Button)sender);
		}

		private void RelayAction(DeviceBaseOperation relayOperation, Button button)
		{
			// Tag carries the absolute relay position as text.
			int idx = int.Parse(button.Tag.ToString());

			MirevelDeviceModel model = _model;
			if (model == null) {
				WindowMessageBox.ShowError(Application.Current.FindResource("hubNot").ToString());
				return;
			}

			// Global 0 means no number is assigned, so the operation is refused with a warning.
			int global = model.GetRelayAbsolute(idx).Global;
			if (global == 0) {
				WindowMessageBox.ShowWarning(Application.Current.FindResource("idxNotCancel").ToString());
				return;
			}

			// The dialog is addressed by the global number, not by the position.
			WindowWriteReadBase wnd = new WindowWriteReadBase(relayOperation, model) { RelayIndexGlobal = global };
			wnd.ShowDialog();
		}

		#endregion // Handlers
	}

	/// <summary>
	/// One relay row; its position is fixed at construction and its model comes from
	/// ApplyViewModel.
	/// </summary>
	public class MgmViewModel : ModuleNotifyBase
	{
		#region Data

		private readonly MgmGroupControl _hostObj;
		private readonly int _idx;

		private MirevelDeviceModel _model;

		#endregion // Data

		#region Properties



		public int Index
		{
			get { return _idx; }
		}

		/// <summary>
		/// Positions 0..31 read the first group, 32..63 the second group at position - 32; anything
		/// else, or no model, gives an empty string.
		/// </summary>
		public string DevName
		{
			get
			{
				if (_model != null) {
					if (_idx >= 0 && _idx < 32) {
						return _model.ReleGroup.NamesDevices[_idx];
					}
					else if (_model.ReleGroup2 != null && _idx >= 32 && _idx < 64) {
						return _model.ReleGroup2.NamesDevices[_idx - 32];
					}
				}
				return "";
			}
		}

		public string OutName
		{
			get
			{
				if (_model != null) {
					if (_idx >= 0 && _idx < 32) {
						return _model.ReleGroup.NamesOutputs[_idx];
					}
					else if (_model.ReleGroup2 != null && _idx >= 32 && _idx < 64) {
						return _model.ReleGroup2.NamesOutputs[_idx - 32];
					}
				}
				return "";
			}
		}

		/// <summary>
		/// Textual global number for the combo; 0 is shown as the "not assigned" text.
		/// </summary>
		public string GlobalIndex
		{
			get
			{
				if (_model != null && _model.Config.BlockRelays != null) {
					var idx = _model.GetRelayAbsolute(_idx).Global;
					if (idx == 0) {
						return (string)Application.Current.FindResource("idxNot") + " ";
					}
					else {
						return idx.ToString();
					}
				}
				return "";
			}
			set
			{
				if (null == value || _model == null || _model.Config.BlockRelays == null) {
					return;
				}

				// The "not assigned" text becomes 0; other text is parsed as a base-10 number.
				int nVal = (value == (string)Application.Current.FindResource("idxNot") + " ") ? 0 : value.ToIntEx(10);
				DeviceBlockRelay relay = _model.GetRelayAbsolute(_idx);
				// An unchanged selection neither marks the relay dirty nor rebuilds the choices.
				if (relay.Global != nVal) {
					relay.Global = nVal;
					_model.SetRelaysDirtyAbsolute(_idx);

					// This number was just freed or taken, so every row's choices are rebuilt.
					_hostObj.RefreshGlobalItems(_model);
				}
			}
		}

		public ObservableCollection<string> GlobalItems
		{
			get { return _globalItems; }
		}

		#endregion // Properties

		#region Init

		public MgmViewModel(MgmGroupControl hostObj, int idx)
		{
			_globalItems = new ObservableCollection<string>();

			_idx = idx;
			_hostObj = hostObj;
		}

		#endregion Init

		#region Control Constructs

		/// <summary>
		/// Notifications are raised only for a non-null model; a null model leaves bindings showing
		/// their old values.
		/// </summary>
		public void ApplyViewModel(MirevelDeviceModel model)
		{
			_model = model;
			if (_model != null) {
				OnPropertyChanged("DevName");
				OnPropertyChanged("OutName");
				OnPropertyChanged("GlobalIndex");
				OnPropertyChanged("GlobalItems");
			}
		}


		private readonly ObservableCollection<string> _globalItems;

		public void GlobalIndexRefresh()
		{
			OnPropertyChanged("GlobalIndex");
		}

		#endregion Control Constructs
	}
}
