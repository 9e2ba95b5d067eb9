/*
 * Shows the SIM PIN codes of the device's STI block as editable list rows. The constructor builds
 * one TextBox row per network once, and each row is bound by name to Sti_Pin0 or Sti_Pin1 on this
 * object. ApplyViewModel switches the model and puts the rows in the list only when the block
 * exists. PinGet and PinSet read and write that network's Pin, and PinSet marks the block dirty on
 * a change.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SolteRex
{
    /// <summary>
    /// Вкладка "Доп. настройки" прибора: PIN-коды SIM-карт из блока СПИ.
    /// </summary>
    public class StiExtraViewModel : ModuleNotifyBase
    {
        private MirevelDeviceModel _model;
        private readonly ObservableCollection<ConfgListItem> _stiExtraViewModelColl;
        private readonly ConfgListItem[] _listItem_textBoxPin;

        public ObservableCollection<ConfgListItem> StiExtraViewModelColl
        {
            get { return _stiExtraViewModelColl; }
        }

        public string Sti_Pin0 { get { return PinGet(0); } set { PinSet(0, value); } }
        public string Sti_Pin1 { get { return PinGet(1); } set { PinSet(1, value); } }

        /// <summary>
        /// The rows are built once and bound to this view model; ApplyViewModel only chooses
        /// which of them are shown.
        /// </summary>
        public StiExtraViewModel()
        {
            _stiExtraViewModelColl = new ObservableCollection<ConfgListItem>();
            // There is one row per network, and the array keeps them so that each ApplyViewModel
            // reuses the same TextBoxes and bindings.
            _listItem_textBoxPin = new ConfgListItem[DeviceBlockSti.NETS_COUNT];
            // The array is indexed by network, so the loop below needs NETS_COUNT to be at most
            // two, the same limit as the two Sti_PinN properties that the binding paths name.
            string[] sims = {
                Application.Current.FindResource("connSim1").ToString(),
                Application.Current.FindResource("connSim2").ToString() };
            for (int i = 0; i < DeviceBlockSti.NETS_COUNT; i++)
            {
                TextBox textBox = new TextBox();
                // MaxLength limits only what is typed; PinSet adds no length check of its own.
                textBox.MaxLength = DeviceBlockStiNet.PIN_SIZE;
                textBox.SetBinding(TextBox.TextProperty, new Binding("Sti_Pin" + i) { Source = this });
                _listItem_textBoxPin[i] = new ConfgListItem(sims[i], "PIN-код", textBox);
            }
        }

        /// <summary>
        /// A device without the STI block (Get2) shows an empty list.
        /// </summary>
        public void ApplyViewModel(MirevelDeviceModel model)
        {
            _stiExtraViewModelColl.Clear();
            _model = model;
            if (model != null && model.Config.BlockSti != null)
            {
                for (int i = 0; i < DeviceBlockSti.NETS_COUNT; i++)
                {
                    _stiExtraViewModelColl.Add(_listItem_textBoxPin[i]);
                    // The TextBox is reused across devices, so it is told to read the new model's
                    // PIN again.
                    OnPropertyChanged("Sti_Pin" + i);
                }
            }
        }

        private string PinGet(int net)
        {
            if (_model == null || _model.Config.BlockSti == null)
                return "";
            return _model.Config.BlockSti.Nets[net].Pin;
        }

        private void PinSet(int net, string value)
        {
            if (value == null || _model == null || _model.Config.BlockSti == null)
                return;
            // An unchanged value leaves the block clean.
            if (_model.Config.BlockSti.Nets[net].Pin != value)
            {
                _model.Config.BlockSti.Nets[net].Pin = value;
                _model.Config.BlockSti.IsDirty = true;
            }
        }
    }
}
