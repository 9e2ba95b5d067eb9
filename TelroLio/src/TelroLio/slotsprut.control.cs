/*
 * A WPF control that shows a device model's settings through a single view model. Assigning Model
 * runs the change callback, which passes the new value to SetModel. SetModel refills the view
 * model created in the constructor and makes it the DataContext, or leaves DataContext empty when
 * the model is null.
 */
using SolteRex;
using System.Windows;
using System.Windows.Controls;

namespace TelroLio
{
    /// <summary>
    /// Логика взаимодействия для slotsprut.control.xaml
    /// </summary>
    public partial class SlotSprutControl : UserControl
    {
        /// <summary>
        /// Created once in the constructor and reused for every model assigned later.
        /// </summary>
        SlotSprutViewModel _slotSprutViewModel;


        /// <summary>
        /// Свойство
        /// </summary>
        public static DependencyProperty ModelProperty
            = DependencyProperty.Register("Model",
                                  typeof(MirevelDeviceModel),
                                  typeof(SlotSprutControl),
                                  new PropertyMetadata(OnModelPropertyChanged));

        /// <summary>
        /// Модель прибора
        /// </summary>
        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }
        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is null when Model is cleared; the cast still succeeds and SetModel handles
            // that case.
            MirevelDeviceModel model = (MirevelDeviceModel)e.NewValue;

            (sender as SlotSprutControl).SetModel(model);
        }


        /// <summary>
        /// Конструктор
        /// </summary>
        public SlotSprutControl()
        {
            InitializeComponent();

            _slotSprutViewModel = new SlotSprutViewModel();
        }



        /// <summary>
        /// Установить свойство Model
        /// </summary>
        /// <param name="model"></param>
        void SetModel(MirevelDeviceModel model)
        {
            // Clearing first makes reassigning the same view model instance a real DataContext
            // change, so the bindings re-read it.
            DataContext = null;
            if (model != null)
            {
                _slotSprutViewModel.ApplyViewModel(model);
                DataContext = _slotSprutViewModel;
                
            }
        }
    }
}
