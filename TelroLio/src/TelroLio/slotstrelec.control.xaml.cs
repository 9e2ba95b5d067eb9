/*
 * Edits a 16 by 16 table of local Razdel values of a device model plus one row of 16 global Razdel
 * values. SlotStrelecControl creates one GlobalStrelecViewModel and sixteen LocalStrelecViewModel
 * rows numbered 0 to 15, and passes each new value of its Model dependency property to all of
 * them. Every cell property forwards to static getter and setter helpers on MirevelDeviceModel,
 * passing the current model, the row number for local rows and a fixed column index. The view
 * models therefore hold no cell values of their own. After a model change the two list views are
 * detached, the view models are refreshed and the lists are reattached.
 */
#region Using directives
using SolteRex;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
#endregion

namespace TelroLio
{
    /// <summary>
    /// Single-row view model for the global values. GlobalRazdel0 through GlobalRazdel15 map
    /// one-to-one to column indexes 0 to 15 of the global helpers.
    /// </summary>
    public class GlobalStrelecViewModel : SolteRex.ModuleNotifyBase
    {
        private MirevelDeviceModel _model = null;

        /// <summary>
        /// Constant row header text with two leading spaces; it does not depend on the model.
        /// </summary>
        public string RazdelMiraj
        {
            get
            {
                return "  Раздел Мираж";
            }
        }

        public string GlobalRazdel0
        {
            get
            {
                // Reading and writing go through the static helpers on MirevelDeviceModel with
                // the current _model, which may still be null before ApplyViewModel.
                return MirevelDeviceModel.GetStrelecRazdelGlobal(_model, 0);
            }

            set
            {
				// The value and the current _model go to the helper as they are. This view model
				// neither checks them nor raises a notification after the write.
				MirevelDeviceModel.SetStrelecRazdelGlobal(_model, 0, value);
            }
        }

        public string GlobalRazdel1
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelGlobal(_model, 1);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelGlobal(_model, 1, value);
            }
        }

        public string GlobalRazdel2
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelGlobal(_model, 2);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelGlobal(_model, 2, value);
            }
        }

        public string GlobalRazdel3
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelGlobal(_model, 3);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelGlobal(_model, 3, value);
            }
        }

        public string GlobalRazdel4
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelGlobal(_model, 4);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelGlobal(_model, 4, value);
            }
        }

        public string GlobalRazdel5
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelGlobal(_model, 5);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelGlobal(_model, 5, value);
            }
        }

        public string GlobalRazdel6
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelGlobal(_model, 6);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelGlobal(_model, 6, value);
            }
        }

        public string GlobalRazdel7
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelGlobal(_model, 7);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelGlobal(_model, 7, value);
            }
        }

        public string GlobalRazdel8
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelGlobal(_model, 8);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelGlobal(_model, 8, value);
            }
        }

        public string GlobalRazdel9
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelGlobal(_model, 9);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelGlobal(_model, 9, value);
            }
        }

        public string GlobalRazdel10
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelGlobal(_model, 10);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelGlobal(_model, 10, value);
            }
        }

        public string GlobalRazdel11
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelGlobal(_model, 11);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelGlobal(_model, 11, value);
            }
        }

        public string GlobalRazdel12
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelGlobal(_model, 12);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelGlobal(_model, 12, value);
            }
        }

        public string GlobalRazdel13
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelGlobal(_model, 13);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelGlobal(_model, 13, value);
            }
        }

        public string GlobalRazdel14
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelGlobal(_model, 14);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelGlobal(_model, 14, value);
            }
        }

        public string GlobalRazdel15
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelGlobal(_model, 15);
            }

            set
            {
				// Column 15 is the last. Adding a column means adding a property here and its name
				// to the notification list in ApplyViewModel.
				MirevelDeviceModel.SetStrelecRazdelGlobal(_model, 15, value);
            }
        }

        public GlobalStrelecViewModel()
            : base()
        {

        }

        /// <summary>
        /// Stores the model even when null but raises notifications only for a non-null one. Each
        /// name string must match a GlobalRazdel property exactly, or that bound cell will not
        /// refresh.
        /// </summary>
        public void ApplyViewModel(MirevelDeviceModel model)
        {
            _model = model;
            if (model != null)
            {
                OnPropertyChanged("GlobalRazdel0");
                OnPropertyChanged("GlobalRazdel1");
                OnPropertyChanged("GlobalRazdel2");
                OnPropertyChanged("GlobalRazdel3");
                OnPropertyChanged("GlobalRazdel4");
                OnPropertyChanged("GlobalRazdel5");
                OnPropertyChanged("GlobalRazdel6");
                OnPropertyChanged("GlobalRazdel7");
                OnPropertyChanged("GlobalRazdel8");
                OnPropertyChanged("GlobalRazdel9");
                OnPropertyChanged("GlobalRazdel10");
                OnPropertyChanged("GlobalRazdel11");
                OnPropertyChanged("GlobalRazdel12");
                OnPropertyChanged("GlobalRazdel13");
                OnPropertyChanged("GlobalRazdel14");
                OnPropertyChanged("GlobalRazdel15");
            }
        }
    }

    /// <summary>
    /// One row of the local table. _rrop fixes which row every LocalRazdel property reads and
    /// writes, and the numeric suffix of the property names the column.
    /// </summary>
    public class LocalStrelecViewModel : SolteRex.ModuleNotifyBase
    {
        /// <summary>
        /// Row number set once in the constructor. The control assigns 0 to 15 in list order.
        /// </summary>
        private int _rrop; 
        private MirevelDeviceModel _model = null;

        public string Rrop
        {
            get
            {
                // Row header built from the unshifted number, so row 3 shows as "РР3" and the
                // first row as "РР0".
                return "РР" + _rrop.ToString();
            }
        }

        public string LocalRazdel0
        {
            get
            {
                // Forwards the row and column 0 to the static helper. For the row with _rrop 5,
                // this cell reads GetStrelecRazdelLocal(_model, 5, 0).
                return MirevelDeviceModel.GetStrelecRazdelLocal(_model, _rrop, 0);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelLocal(_model, _rrop, 0, value);
            }
        }

        public string LocalRazdel1
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelLocal(_model, _rrop, 1);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelLocal(_model, _rrop, 1, value);
            }
        }

        public string LocalRazdel2
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelLocal(_model, _rrop, 2);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelLocal(_model, _rrop, 2, value);
            }
        }

        public string LocalRazdel3
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelLocal(_model, _rrop, 3);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelLocal(_model, _rrop, 3, value);
            }
        }

        public string LocalRazdel4
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelLocal(_model, _rrop, 4);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelLocal(_model, _rrop, 4, value);
            }
        }

        public string LocalRazdel5
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelLocal(_model, _rrop, 5);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelLocal(_model, _rrop, 5, value);
            }
        }

        public string LocalRazdel6
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelLocal(_model, _rrop, 6);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelLocal(_model, _rrop, 6, value);
            }
        }

        public string LocalRazdel7
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelLocal(_model, _rrop, 7);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelLocal(_model, _rrop, 7, value);
            }
        }

        public string LocalRazdel8
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelLocal(_model, _rrop, 8);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelLocal(_model, _rrop, 8, value);
            }
        }

        public string LocalRazdel9
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelLocal(_model, _rrop, 9);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelLocal(_model, _rrop, 9, value);
            }
        }

        public string LocalRazdel10
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelLocal(_model, _rrop, 10);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelLocal(_model, _rrop, 10, value);
            }
        }

        public string LocalRazdel11
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelLocal(_model, _rrop, 11);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelLocal(_model, _rrop, 11, value);
            }
        }

        public string LocalRazdel12
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelLocal(_model, _rrop, 12);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelLocal(_model, _rrop, 12, value);
            }
        }

        public string LocalRazdel13
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelLocal(_model, _rrop, 13);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelLocal(_model, _rrop, 13, value);
            }
        }

        public string LocalRazdel14
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelLocal(_model, _rrop, 14);
            }

            set
            {
				MirevelDeviceModel.SetStrelecRazdelLocal(_model, _rrop, 14, value);
            }
        }

        public string LocalRazdel15
        {
            get
            {
                return MirevelDeviceModel.GetStrelecRazdelLocal(_model, _rrop, 15);
            }

            set
            {
				// Last column. Sixteen rows times sixteen columns give 256 cells addressed by the
				// local helpers.
				MirevelDeviceModel.SetStrelecRazdelLocal(_model, _rrop, 15, value);
            }
        }

        public LocalStrelecViewModel(int rrop)
            : base()
        {
            _rrop = rrop; 
        }

        /// <summary>
        /// Same refresh pattern as the global row: store the model, then on a non-null model
        /// announce all sixteen LocalRazdel names so every cell of this row re-reads its value.
        /// </summary>
        public void ApplyViewModel(MirevelDeviceModel model)
        {
            _model = model;
            if (model != null)
            {
                OnPropertyChanged("LocalRazdel0");
                OnPropertyChanged("LocalRazdel1");
                OnPropertyChanged("LocalRazdel2");
                OnPropertyChanged("LocalRazdel3");
                OnPropertyChanged("LocalRazdel4");
                OnPropertyChanged("LocalRazdel5");
                OnPropertyChanged("LocalRazdel6");
                OnPropertyChanged("LocalRazdel7");
                OnPropertyChanged("LocalRazdel8");
                OnPropertyChanged("LocalRazdel9");
                OnPropertyChanged("LocalRazdel10");
                OnPropertyChanged("LocalRazdel11");
                OnPropertyChanged("LocalRazdel12");
                OnPropertyChanged("LocalRazdel13");
                OnPropertyChanged("LocalRazdel14");
                OnPropertyChanged("LocalRazdel15");
            }
        }
    }

    /// <summary>
    /// Interaction logic for slotstrelec.control.xaml
    /// </summary>
    public partial class SlotStrelecControl : UserControl
	{
        #region Public Properties

        /// <summary>
        /// Changing Model runs OnModelPropertyChanged, which applies the new value to all seventeen
        /// view models.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            "Model",
            typeof(MirevelDeviceModel),
            typeof(SlotStrelecControl),
            new PropertyMetadata(new PropertyChangedCallback(OnModelPropertyChanged))
            );
        public MirevelDeviceModel Model
        {
            get
            {
                return (MirevelDeviceModel)GetValue(ModelProperty);
            }
            set
            {
                SetValue(ModelProperty, value);
            }
        }
        #endregion

        #region Private Fields		
        /// <summary>
        /// Holds a single GlobalStrelecViewModel, which SetModel reaches as element 0.
        /// </summary>
        private ObservableCollection<GlobalStrelecViewModel> _globalStrelecViewModelColl;
        public ObservableCollection<GlobalStrelecViewModel> GlobalStrelecModelColl
        {
            get
            {
                return _globalStrelecViewModelColl;
            }
        }

        /// <summary>
        /// Holds sixteen rows whose position equals their row number, so index i in SetModel
        /// addresses row i.
        /// </summary>
        private ObservableCollection<LocalStrelecViewModel> _localStrelecViewModelColl;
        public ObservableCollection<LocalStrelecViewModel> LocalStrelecModelColl
        {
            get
            {
                return _localStrelecViewModelColl;
            }
        }
        #endregion

        #region Construction and Initialization
        public SlotStrelecControl()
        {
            // No DataContext is set for the control itself here. The two list views get theirs
            // only in SetModel, once a non-null model arrives.
            this.InitializeComponent();

            _globalStrelecViewModelColl = new ObservableCollection<GlobalStrelecViewModel>();
            _globalStrelecViewModelColl.Add(new GlobalStrelecViewModel());

            _localStrelecViewModelColl = new ObservableCollection<LocalStrelecViewModel>();
            // Rows 0 to 15 are created once and kept for the lifetime of the control; later models
            // only refresh them.
            for (int i = 0; i < 16; i++)
            {
                _localStrelecViewModelColl.Add(new LocalStrelecViewModel(i));
            }
        }

        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MirevelDeviceModel model = (MirevelDeviceModel)e.NewValue;
            (sender as SlotStrelecControl).SetModel(model);
        }

        /// <summary>
        /// Вносит в конфигурирующую панель информацию из model
        /// </summary>
        private void SetModel(MirevelDeviceModel model)
        {
            // Both lists are detached first, so a null model leaves them without data. Because the
            // same collections are assigned again below, clearing to null turns the later
            // assignment into a real DataContext change that makes the lists rebind.
            PART_listViewStrelecGlobal.DataContext = null;
            PART_listViewStrelecLocal.DataContext = null;
            if (model != null)
            {
                // Every view model receives the model before the lists are reattached, so the
                // rebinding reads values from the new configuration.
                _globalStrelecViewModelColl[0].ApplyViewModel(model);
                for (int i = 0; i < 16; i++)
                {
                    _localStrelecViewModelColl[i].ApplyViewModel(model);
                }

                // Each list view gets its own collection: the global list shows one row and the
                // local list sixteen.
                PART_listViewStrelecGlobal.DataContext = GlobalStrelecModelColl;
                PART_listViewStrelecLocal.DataContext = LocalStrelecModelColl;
            }
        }
        #endregion
    }
}
