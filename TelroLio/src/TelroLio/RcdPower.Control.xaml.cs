using System.Windows;
using System.Windows.Controls;
using SolteRex;

namespace TelroLio
{
    /// <summary>
    /// Вкладка "Питание" прибора (блок питания).
    /// </summary>
    public partial class RcdPowerControl : UserControl
    {
        /// <summary>
        /// One view model per control; it builds its rows once and is refilled for each model.
        /// </summary>
        private readonly RcdPowerViewModel _rcdPowerViewModel;

        public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(RcdPowerControl),
            new PropertyMetadata(OnModelPropertyChanged));

        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public RcdPowerControl()
        {
            InitializeComponent();
            _rcdPowerViewModel = new RcdPowerViewModel();
        }

        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as RcdPowerControl).SetModel((MirevelDeviceModel)e.NewValue);
        }

        /// <summary>
        /// A null model leaves the list unbound rather than showing the previous device.
        /// </summary>
        private void SetModel(MirevelDeviceModel model)
        {
            DataContext = null;
            if (model != null)
            {
                _rcdPowerViewModel.ApplyViewModel(model);
                DataContext = _rcdPowerViewModel;
            }
        }
    }
}
