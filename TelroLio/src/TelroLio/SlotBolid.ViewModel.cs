/*
 * Shows a device's Bolid network address as a single editable row, read from and written to the
 * Bolid part of the model's BlockDvn. The text box and its row are built once in the constructor
 * and bound to Bolid_Address. ApplyViewModel switches the model and adds the row only when
 * BlockDvn and its Bolid part both exist. The setter converts the text to a uint and sets IsDirty
 * on BlockDvn only when the address really changes.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Data;
using SolteRex;

namespace TelroLio
{
    /// <summary>
    /// Вкладка "Болид": сетевой адрес прибора в интерфейсе Болид (блок ДВН).
    /// </summary>
    public class SlotBolidViewModel : ModuleNotifyBase
    {
        private MirevelDeviceModel _model;
        private readonly ObservableCollection<ConfgListItem> _slotBolidViewModelColl;
        private readonly ConfgListItem _listItem_textBoxBolid_Address;

        public ObservableCollection<ConfgListItem> SlotBolidViewModelColl
        {
            get { return _slotBolidViewModelColl; }
        }

        /// <summary>
        /// Empty while the loop block carries no Bolid settings (another radio protocol).
        /// </summary>
        public string Bolid_Address
        {
            get
            {
                if (_model == null || _model.Config.BlockDvn == null || _model.Config.BlockDvn.Bolid == null)
                    return "";
                return _model.Config.BlockDvn.Bolid.Address.ToString();
            }
            set
            {
                if (value == null || _model == null || _model.Config.BlockDvn == null || _model.Config.BlockDvn.Bolid == null)
                    return;
                uint address = value.ToUInt32Ex();
                if (_model.Config.BlockDvn.Bolid.Address != address)
                {
                    _model.Config.BlockDvn.Bolid.Address = address;
                    _model.Config.BlockDvn.IsDirty = true;
                }
            }
        }

        public SlotBolidViewModel()
        {
            _slotBolidViewModelColl = new ObservableCollection<ConfgListItem>();
            TextBox textBox = new TextBox();
            // Ten characters fit the largest uint, 4294967295.
            textBox.MaxLength = 10;
            textBox.SetBinding(TextBox.TextProperty, new Binding("Bolid_Address") { Source = this });
            _listItem_textBoxBolid_Address = new ConfgListItem("Болид", "Сетевой адрес прибора", textBox);
        }

        public void ApplyViewModel(MirevelDeviceModel model)
        {
            _slotBolidViewModelColl.Clear();
            _model = model;
            // Without the block or its Bolid part the list stays empty, and Bolid_Address reads as
            // an empty string.
            if (model != null && model.Config.BlockDvn != null && model.Config.BlockDvn.Bolid != null)
            {
                _slotBolidViewModelColl.Add(_listItem_textBoxBolid_Address);
                // The row is reused across models, so without this notification the text box would
                // keep showing the previous device's address.
                OnPropertyChanged("Bolid_Address");
            }
        }
    }
}
