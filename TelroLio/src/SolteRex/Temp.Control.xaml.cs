using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SolteRex
{
    /// <summary>
    /// Вкладка "Измерения": места датчиков температуры прибора; добавление и удаление датчика
    /// выполняет владелец вкладки (Init).
    /// </summary>
    public partial class TempControl : UserControl
    {
        private TempSensorHandler _callback;
        private readonly ObservableCollection<TempSlotViewModel> _tempViewModelColl;

        public ObservableCollection<TempSlotViewModel> TempViewModelColl
        {
            get { return _tempViewModelColl; }
        }

        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(TempControl),
            new PropertyMetadata(OnModelPropertyChanged));
        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public TempControl()
        {
            _tempViewModelColl = new ObservableCollection<TempSlotViewModel>();
            InitializeComponent();
        }

        /// <summary>
        /// The buttons do nothing until the owner gives its handler.
        /// </summary>
        public void Init(TempSensorHandler callback)
        {
            _callback = callback;
        }

        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((TempControl)sender).SetModel((MirevelDeviceModel)e.NewValue);
        }

        /// <summary>
        /// One row per sensor slot of the device; the owner reassigns the model (through null)
        /// after a change, so the rows are built anew.
        /// </summary>
        private void SetModel(MirevelDeviceModel model)
        {
            _tempViewModelColl.Clear();
            if (model == null)
                return;
            for (int idx = 0; idx < model.TemperatureSensorGetMaxCount(); idx++)
                _tempViewModelColl.Add(new TempSlotViewModel(idx, model.TemperatureSensorGetID(idx)));
        }

        private void PART_buttonAdd_Click(object sender, RoutedEventArgs e)
        {
            if (_callback != null)
                _callback(TempSensorOperation.Add, (int)((Button)sender).Tag);
        }

        private void PART_buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            if (_callback != null)
                _callback(TempSensorOperation.Delete, (int)((Button)sender).Tag);
        }
    }

    /// <summary>
    /// Место датчика температуры: номер и датчик, который там стоит.
    /// </summary>
    public class TempSlotViewModel
    {
        public int Index { get; private set; }
        public string Number { get { return (Index + 1).ToString(); } }
        public string Id { get; private set; }

        /// <summary>
        /// Slot 0 is the built-in sensor: nothing is added there or removed from it.
        /// </summary>
        public bool IsEditable { get { return Index != 0; } }

        public TempSlotViewModel(int index, string id)
        {
            Index = index;
            Id = id;
        }
    }
}
