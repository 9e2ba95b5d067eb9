/*
 * A WPF user control that shows a device model through a view model. Setting Model runs the static
 * change callback, which calls SetModel to clear the DataContext, fill a reused StiExtraViewModel,
 * hide the nets list and refresh button, and bind again. The refresh button opens a modal refresh
 * window for the current model and then reapplies it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

namespace SolteRex
{
    /// <summary>
    /// Логика взаимодействия для StiExtraControl.xaml
    /// </summary>
    public partial class StiExtraControl : UserControl
    {
        /// <summary>
        /// Created on the first non-null model and reused after that until
        /// ReleaseViewModelsForLanguageChange drops it.
        /// </summary>
        private StiExtraViewModel _stiExtraViewModel;

        public static DependencyProperty ModelProperty =
            DependencyProperty.Register("Model",
                                        typeof(MirevelDeviceModel),
                                        typeof(StiExtraControl),
                                        new PropertyMetadata(OnModelPropertyChanged));

        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        /// <summary>
        /// Each level property returns the Source of a shared GuiImages image.
        /// </summary>
        public System.Windows.Media.ImageSource Lvl020Png
        {
            get { return GuiImages.Lvl020.Source; }
        }

        public System.Windows.Media.ImageSource Lvl040Png
        {
            get { return GuiImages.Lvl040.Source; }
        }

        public System.Windows.Media.ImageSource Lvl060Png
        {
            get { return GuiImages.Lvl060.Source; }
        }

        public System.Windows.Media.ImageSource Lvl080Png
        {
            get { return GuiImages.Lvl080.Source; }
        }

        public System.Windows.Media.ImageSource Lvl100Png
        {
            get { return GuiImages.Lvl100.Source; }
        }

        public StiExtraControl()
        {
            this.InitializeComponent();

            // A new Image is created because a WPF element can have only one parent.
            Image img = new Image();
            img.Source = GuiImages.IconRefresh.Source;
            PART_buttonRefresh.Content = img;
        }

        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MirevelDeviceModel newValue = (MirevelDeviceModel)e.NewValue;

            ((sender as StiExtraControl)).SetModel(newValue);
        }

        void SetModel(MirevelDeviceModel model)
        {
            // Clearing first means a null model leaves the control unbound rather than showing the
            // previous device.
            this.DataContext = null;

            if (model != null) {
                if(_stiExtraViewModel == null) {
                    _stiExtraViewModel = new StiExtraViewModel();
                }

                _stiExtraViewModel.ApplyViewModel(model);

                PART_listViewNets.Visibility = Visibility.Collapsed;
                PART_buttonRefresh.Visibility = Visibility.Collapsed;
                // With the nets list collapsed, the StiExtra list spans both grid rows.
                PART_listViewStiExtra.SetValue(Grid.RowSpanProperty, 2);

                // This is set after ApplyViewModel, so the bindings see the filled data.
                this.DataContext = _stiExtraViewModel;
            }
        }

        public void ReleaseViewModelsForLanguageChange()
        {
            // The next non-null model builds a new view model.
            _stiExtraViewModel = null;
        }

        private void PART_buttonRefresh_Click(object sender, RoutedEventArgs e)
        {
            MirevelDeviceModel model = Model;
            if (model == null)
            {
                WindowMessageBox.ShowError(Application.Current.FindResource("hubNot").ToString());
                return;
            }

            WindowWriteReadBase window = new WindowWriteReadBase(DeviceBaseOperation.RefreshNets, model);
            window.ShowDialog();
            // ShowDialog blocks, so the model is reapplied only after the window closes.
            SetModel(Model);
        }
    }
}
