/*
 * Configures partite settings in two list views whose layout and optional columns depend on the
 * device model. On each model change, SetModel hides or restores three optional columns of the
 * second grid. It removes a column while keeping it in a field, and inserts it back at a tracked
 * index. Those indices shift as earlier columns come and go. The two lists are then placed in the
 * grid rows by device type and firmware support. One view model is reused across models until
 * ReleaseViewModelsForLanguageChange drops it.
 */
using System.Windows;
using System.Windows.Controls;
using SolteRex;

namespace TelroLio
{
	public partial class RazdelConfigControl : UserControl
	{
		#region Data

		private RazdelConfigViewModel _razdelConfigViewModel;

		/// <summary>
		/// Each hidden-column field holds its removed column while hidden and is null while shown;
		/// its index field is where the column goes back.
		/// </summary>
		private GridViewColumn _gvcHiddenTryCount2;
		private int _gvcIndexTryCount2;
		private GridViewColumn _gvcHiddenJointOnOff;
		private int _gvcIndexJointOnOff;
		private GridViewColumn _gvcHiddenShed;
		private int _gvcIndexShed;

		public MainWindow MainWin;

		#endregion // Data

		#region Properties

		public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(RazdelConfigControl),
			new PropertyMetadata(OnModelPropertyChanged));

		public MirevelDeviceModel Model
		{
			get { return (MirevelDeviceModel)GetValue(ModelProperty); }
			set { SetValue(ModelProperty, value); }
		}

		#endregion // Properties

		#region Events

		public event OutControlTacticChangedHandler CallbackSelfRazdelChanged;

		#endregion // Events

		#region Init

		public RazdelConfigControl()
		{
			InitializeComponent();

			_gvcHiddenJointOnOff = null;
			// Starting positions with all columns shown; JointOnOff precedes TryCount2, which
			// precedes Shed, so changing an earlier one shifts the later indices.
			_gvcIndexJointOnOff = 1;
			_gvcHiddenTryCount2 = null;
			_gvcIndexTryCount2 = 3;
			_gvcHiddenShed = null;
			_gvcIndexShed = 7;
		}

		#endregion // Init

		#region Control Constructs

		private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			MirevelDeviceModel model = (MirevelDeviceModel)e.NewValue;
			(sender as RazdelConfigControl).SetModel(model);
		}

		private void SetModel(MirevelDeviceModel model)
		{
			DataContext = null;
			if (model == null)
				return;

			// The three blocks must run in this order; e.g. hiding JointOnOff moves TryCount2 to 2
			// and Shed to 6, then hiding TryCount2 moves Shed to 5.
			if (model.Config.BlockPartite != null && model.Config.BlockPartite.IsJointOnOffSupported) {
				if (_gvcHiddenJointOnOff != null) {
					PART_gridViewPartite2.Columns.Insert(_gvcIndexJointOnOff, _gvcHiddenJointOnOff);
					_gvcHiddenJointOnOff = null;
					_gvcIndexTryCount2++;
					_gvcIndexShed++;
				}
			}
			else if (_gvcHiddenJointOnOff == null) {
				_gvcHiddenJointOnOff = PART_gridViewPartite2.Columns[_gvcIndexJointOnOff];
				PART_gridViewPartite2.Columns.Remove(_gvcHiddenJointOnOff);
				_gvcIndexTryCount2--;
				_gvcIndexShed--;
			}

			bool isTryCount2Visible = false;
			if (model.Config.BlockPartite2 != null && ((DeviceBlockBase)model.Config.BlockPartite2).IsSupportedByFirmware) {
				// For partite-only types only the second list is shown, spanning both rows.
				if (model.Typ == MirevelDeviceTyp.MirajPartiteOnly || model.Typ == MirevelDeviceTyp.MirajPartiteOnly2) {
					PART_listViewRazdelConfig.SetValue(Grid.RowSpanProperty, 1);
					PART_listViewRazdelConfig.Visibility = Visibility.Collapsed;
					PART_listViewPartite2.SetValue(Grid.RowProperty, 0);
					PART_listViewPartite2.SetValue(Grid.RowSpanProperty, 2);
					PART_listViewPartite2.Visibility = Visibility.Visible;
				}
				else {
					// Both lists are shown, one row each, the second list in row 1.
					PART_listViewRazdelConfig.SetValue(Grid.RowSpanProperty, 1);
					PART_listViewRazdelConfig.Visibility = Visibility.Visible;
					PART_listViewPartite2.SetValue(Grid.RowProperty, 1);
					PART_listViewPartite2.SetValue(Grid.RowSpanProperty, 1);
					PART_listViewPartite2.Visibility = Visibility.Visible;
				}

				if (model.Config.BlockPartite2.IsTryCount2Supported) {
					isTryCount2Visible = true;
				}
			}
			else {
				// Without a supported second block, the first list takes both rows;
				// isTryCount2Visible stays false, so that column is hidden below.
				PART_listViewRazdelConfig.SetValue(Grid.RowSpanProperty, 2);
				PART_listViewRazdelConfig.Visibility = Visibility.Visible;
				PART_listViewPartite2.SetValue(Grid.RowProperty, 1);
				PART_listViewPartite2.SetValue(Grid.RowSpanProperty, 1);
				PART_listViewPartite2.Visibility = Visibility.Collapsed;
			}

			if (isTryCount2Visible) {
				if (_gvcHiddenTryCount2 != null) {
					PART_gridViewPartite2.Columns.Insert(_gvcIndexTryCount2, _gvcHiddenTryCount2);
					_gvcHiddenTryCount2 = null;
					_gvcIndexShed++;
				}
			}
			else if (_gvcHiddenTryCount2 == null) {
				_gvcHiddenTryCount2 = PART_gridViewPartite2.Columns[_gvcIndexTryCount2];
				PART_gridViewPartite2.Columns.Remove(_gvcHiddenTryCount2);
				_gvcIndexShed--;
			}

			if (model.Config.BlockPartite3 != null && ((DeviceBlockBase)model.Config.BlockPartite3).IsSupportedByFirmware && model.Config.BlockPartite3.IsShedPartiteSupported) {
				if (_gvcHiddenShed != null) {
					PART_gridViewPartite2.Columns.Insert(_gvcIndexShed, _gvcHiddenShed);
					_gvcHiddenShed = null;
				}
			}
			else if (_gvcHiddenShed == null) {
				_gvcHiddenShed = PART_gridViewPartite2.Columns[_gvcIndexShed];
				PART_gridViewPartite2.Columns.Remove(_gvcHiddenShed);
			}

			// Created once and reused; after ReleaseViewModelsForLanguageChange the next SetModel
			// builds a new one.
			if (_razdelConfigViewModel == null) {
				_razdelConfigViewModel = new RazdelConfigViewModel(this);
			}
			_razdelConfigViewModel.ApplyViewModel(model);

			DataContext = _razdelConfigViewModel;
		}

		public void ReleaseViewModelsForLanguageChange()
		{
			_razdelConfigViewModel = null;
		}

		/// <summary>
		/// Raises the event with this control as its argument, if anyone subscribed.
		/// </summary>
		public void OnCallbackSelfRazdelChanged()
		{
			if (CallbackSelfRazdelChanged != null)
				CallbackSelfRazdelChanged(this);
		}

		#endregion // Control Constructs

		#region Handlers

		/// <summary>
		/// Forwards the combo update to every partite row.
		/// </summary>
		private void RazdelGuardOnOff_OnUpdateComboWithCheckboxes(object sender)
		{
			foreach (Partite2ViewModel vm in _razdelConfigViewModel.Partite2ViewModelColl) {
				vm.OnSelectionChangedRazdelGuardOnOff();
			}
		}

		private void Button_GuardScheduleClick(object sender, RoutedEventArgs e)
		{
			int idx = int.Parse(((Button)sender).Tag.ToString());

			MirevelDeviceModel model = Model;
			if (model == null) {
				WindowMessageBox.ShowError(Application.Current.FindResource("hubNot").ToString());
				return;
			}

			// Only section numbers 0..15 are accepted.
			if (idx < 0 || idx >= 16) {
				WindowMessageBox.ShowError("Неправильный номер раздела");
				return;
			}

			// Same support test that shows the Shed column; without it the click does nothing.
			if (model.Config.BlockPartite3 != null && ((DeviceBlockBase)model.Config.BlockPartite3).IsSupportedByFirmware && model.Config.BlockPartite3.IsShedPartiteSupported) {
				WindowRazdelSched wnd = new WindowRazdelSched(idx, model);
				wnd.ShowDialog();
			}
		}

		#endregion // Handlers
	}
}
