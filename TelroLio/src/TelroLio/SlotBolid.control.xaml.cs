/*
 * Hosts the Bolid slot editor: setting the Model dependency property goes through
 * OnModelPropertyChanged to SetModel. SetModel loads the device model into a single view model
 * created in the constructor and makes it the DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using SolteRex;

namespace TelroLio
{
    public partial class SlotBolidControl : UserControl
    {
        private SlotBolidViewModel _slotBolidViewModel;

        #region Dependency Properties

        public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(SlotBolidControl),
            new PropertyMetadata(OnModelPropertyChanged));

        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static, so it casts the sender back to the control; a null new value
            // reaches SetModel as null.
            var model = (MirevelDeviceModel)e.NewValue;
            (sender as SlotBolidControl).SetModel(model);
        }

        #endregion

        public SlotBolidControl()
        {
            InitializeComponent();
            _slotBolidViewModel = new SlotBolidViewModel();
        }
       
        private void SetModel(MirevelDeviceModel model)
        {
            // Clearing first detaches bindings when the model becomes null and makes them
            // re-evaluate when the same view-model instance is assigned again.
            DataContext = null;
            if (model != null)
            {
                _slotBolidViewModel.ApplyViewModel(model);
                DataContext = _slotBolidViewModel;
            }
        }
    }
}
