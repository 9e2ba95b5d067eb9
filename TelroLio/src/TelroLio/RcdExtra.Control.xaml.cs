/*
 * Shows the extra settings of a device's control block as a list of label-and-editor rows. When
 * the control's Model dependency property changes, the control refills one long-lived view model
 * and sets it as its data context. The view model builds its four editors once, each bound to one
 * of its string properties. ApplyViewModel swaps the device, fills the list only when the device
 * has the block, and raises change notifications so the editors read the new values. Each setter
 * converts the text, writes the block only when the value differs, then sets IsDirty on the block.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SolteRex;

namespace TelroLio
{
    /// <summary>
    /// Вкладка "Доп. настройки" прибора: опознание пользователя, попытки ввода кода, время
    /// включения и сервисный код (блок прибора управления).
    /// </summary>
    public partial class RcdExtraControl : UserControl
    {
        private readonly RcdExtraViewModel _rcdExtraViewModel;

        /// <summary>
        /// Every change of Model, including a change to null, goes through OnModelPropertyChanged
        /// to SetModel.
        /// </summary>
        public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(RcdExtraControl),
            new PropertyMetadata(OnModelPropertyChanged));

        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public RcdExtraControl()
        {
            InitializeComponent();
            // One view model serves this control for its whole lifetime, so its rows and editors
            // are built once and refilled for each model.
            _rcdExtraViewModel = new RcdExtraViewModel();
        }

        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as RcdExtraControl).SetModel((MirevelDeviceModel)e.NewValue);
        }

        private void SetModel(MirevelDeviceModel model)
        {
            // Clearing first drops the bindings to the previous device; with a null model the tab
            // stays unbound.
            DataContext = null;
            if (model != null)
            {
                // ApplyViewModel runs before DataContext is set, so the bound list and values
                // already belong to the new device.
                _rcdExtraViewModel.ApplyViewModel(model);
                DataContext = _rcdExtraViewModel;
            }
        }
    }

    /// <summary>
    /// Строки вкладки "Доп. настройки"; все читают и пишут блок прибора управления.
    /// </summary>
    public class RcdExtraViewModel : ModuleNotifyBase
    {
        private MirevelDeviceModel _model;
        private readonly ObservableCollection<ConfgListItem> _rcdExtraViewModelColl;
        private readonly ConfgListItem[] _listItems;

        public ObservableCollection<ConfgListItem> RcdExtraViewModelColl
        {
            get { return _rcdExtraViewModelColl; }
        }

        public string Rcd_Ident
        {
            get { return Rcd == null ? "" : Rcd.Ident.ToText(); }
            set
            {
                if (value == null || Rcd == null)
                    return;
                // Each member's ToText is compared with the chosen combo text. The block is
                // written only when the text matches a member other than the current one. Text
                // that matches no member leaves the block unchanged.
                foreach (IdentTyp ident in Enum.GetValues(typeof(IdentTyp)))
                {
                    if (ident.ToText() == value && ident != Rcd.Ident)
                    {
                        Rcd.Ident = ident;
                        Rcd.IsDirty = true;
                    }
                }
            }
        }

        public string Rcd_TryCount
        {
            get { return Rcd == null ? "" : Rcd.TryCount.ToString(); }
            set
            {
                // Comparing against the converted value means that re-entering the current number
                // does not set IsDirty.
                if (value == null || Rcd == null || Rcd.TryCount == value.ToByteEx())
                    return;
                Rcd.TryCount = value.ToByteEx();
                Rcd.IsDirty = true;
            }
        }

        public string Rcd_TimeOn
        {
            get { return Rcd == null ? "" : Rcd.TimeOn.ToString(); }
            set
            {
                if (value == null || Rcd == null || Rcd.TimeOn == value.ToUInt16Ex())
                    return;
                Rcd.TimeOn = value.ToUInt16Ex();
                Rcd.IsDirty = true;
            }
        }

        public string Rcd_ServiceCode
        {
            get { return Rcd == null ? "" : Rcd.ServiceCode; }
            set
            {
                // The service code is stored as the raw text, without conversion.
                if (value == null || Rcd == null || Rcd.ServiceCode == value)
                    return;
                Rcd.ServiceCode = value;
                Rcd.IsDirty = true;
            }
        }

        public RcdExtraViewModel()
        {
            _rcdExtraViewModelColl = new ObservableCollection<ConfgListItem>();

            ComboBox comboBox = new ComboBox();
            // The items are the ToText of each IdentTyp member in enum order, which are the same
            // texts the Rcd_Ident setter matches against.
            foreach (IdentTyp ident in Enum.GetValues(typeof(IdentTyp)))
                comboBox.Items.Add(ident.ToText());
            comboBox.SetBinding(ComboBox.SelectedItemProperty, new Binding("Rcd_Ident") { Source = this });

            // These four rows are created once. ApplyViewModel adds the same instances to the list
            // for each device. The text lengths allow 3 digits for a byte (up to 255) and 5 for a
            // ushort (up to 65535).
            _listItems = new ConfgListItem[]
            {
                new ConfgListItem("", "Опознание пользователя", comboBox),
                new ConfgListItem("", "Число попыток ввода кода", NewTextBox("Rcd_TryCount", 3)),
                new ConfgListItem("", "Время включения, с", NewTextBox("Rcd_TimeOn", 5)),
                new ConfgListItem("", "Сервисный код", NewTextBox("Rcd_ServiceCode", DeviceBlockRcd.SERVICE_CODE_SIZE - 1))
            };
        }

        private TextBox NewTextBox(string property, int maxLength)
        {
            TextBox textBox = new TextBox();
            textBox.MaxLength = maxLength;
            // Source = this binds the editor to this view model directly, whatever the editor's
            // DataContext is.
            textBox.SetBinding(TextBox.TextProperty, new Binding(property) { Source = this });
            return textBox;
        }

        /// <summary>
        /// A device without the block shows an empty list.
        /// </summary>
        public void ApplyViewModel(MirevelDeviceModel model)
        {
            _rcdExtraViewModelColl.Clear();
            _model = model;
            // Rcd reads through _model, so this one check covers both a null model and a device
            // without the block.
            if (Rcd == null)
                return;
            foreach (ConfgListItem item in _listItems)
                _rcdExtraViewModelColl.Add(item);
            // The editors stay bound to this same object across devices, so these notifications
            // are what make them reread the values of the new device.
            OnPropertyChanged("Rcd_Ident");
            OnPropertyChanged("Rcd_TryCount");
            OnPropertyChanged("Rcd_TimeOn");
            OnPropertyChanged("Rcd_ServiceCode");
        }

        /// <summary>
        /// Every property reads the block through this getter, so it always follows the current
        /// model.
        /// </summary>
        private DeviceBlockRcd Rcd
        {
            get { return _model == null ? null : _model.Config.BlockRcd; }
        }
    }
}
