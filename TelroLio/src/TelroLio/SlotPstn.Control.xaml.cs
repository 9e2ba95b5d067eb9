/*
 * Loads the Model dependency property into this control's single SlotPstnViewModel and makes it
 * the DataContext whenever Model changes; a null model leaves DataContext empty.
 */
using System.Windows;
using System.Windows.Controls;

using SolteRex;

namespace TelroLio
{
    public partial class SlotPstnControl : UserControl
    {
        private readonly SlotPstnViewModel _slotPstnViewModel;

        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)this.GetValue(ModelProperty); }
            set { this.SetValue(ModelProperty, value); }
        }

        public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(SlotPstnControl), new PropertyMetadata(OnModelPropertyChanged));

        public SlotPstnControl()
        {
            this.InitializeComponent();

            _slotPstnViewModel = new SlotPstnViewModel();
        }

        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MirevelDeviceModel model = (MirevelDeviceModel)e.NewValue;

            (sender as SlotPstnControl).SetModel(model);
        }

        /// <summary>
        /// Unlike SlotInterfaceControl, the view model is filled before it becomes DataContext, so
        /// bindings read the loaded values when they attach.
        /// </summary>
        private void SetModel(MirevelDeviceModel model)
        {
            this.DataContext = null;

            if (model != null)
            {
                _slotPstnViewModel.ApplyViewModel(model);
                this.DataContext = _slotPstnViewModel;
            }
        }

    }
}
