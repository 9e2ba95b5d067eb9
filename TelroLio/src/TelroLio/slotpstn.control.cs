/*
 * Shows the two delivery phone numbers held in slots 0 and 1 of BlockDvn.Pstn.Phones in the device
 * configuration as rows of a configuration list. The constructor builds both rows once. Each row
 * wraps a TextBox bound to DeliveryPhone1 or DeliveryPhone2 on this view model. ApplyViewModel
 * decides on each model change whether those rows appear. Edits flow back through the property
 * setters into the configuration object and mark BlockDvn dirty, while reads fall back to an empty
 * string when no configuration is attached.
 */
#region Using directives
using SolteRex;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
#endregion


namespace TelroLio
{
    public class SlotPstnViewModel : ModuleNotifyBase
    {
        /// <summary>
        /// Rows shown by the bound list. Every ApplyViewModel call empties it, and it is refilled
        /// with the two phone rows only when the model carries a BlockDvn block.
        /// </summary>
        private ObservableCollection<SolteRex.ConfgListItem> _slotPstnViewModelColl;

		private MirevelDeviceModel _model = null;
		/// <summary>
		/// Configuration of the applied model, which the phone properties read and write. It is
		/// only reassigned when ApplyViewModel receives a non-null model.
		/// </summary>
		private MirevelDeviceConfig _conf = null;

        private ConfgListItem _listItem_textBoxDeliveryPhone1;
        private ConfgListItem _listItem_textBoxDeliveryPhone2;

        public ObservableCollection<ConfgListItem> SlotPstnViewModelColl
        {
            get
            {
                return _slotPstnViewModelColl;
            }
        }


        public string DeliveryPhone1
        {
            get
            {
                if (_conf != null && _conf.BlockDvn != null)
                {
                    return _conf.BlockDvn.Pstn.Phones[0];
                }
                return "";
            }

            set
            {
                // A null value is ignored. Any other text, including an empty string, overwrites
                // slot 0 and sets BlockDvn.IsDirty.
                if ((value != null) && (_conf != null) && (_conf.BlockDvn != null))
                {
                    _conf.BlockDvn.Pstn.Phones[0] = value;
                    _conf.BlockDvn.IsDirty = true;
                }
            }
        }

        public string DeliveryPhone2
        {
            get
            {
                if (_conf != null && _conf.BlockDvn != null)
                {
                    return _conf.BlockDvn.Pstn.Phones[1];
                }
                return "";
            }

            set
            {
                if ((value != null) && (_conf != null) && (_conf.BlockDvn != null))
                {
                    _conf.BlockDvn.Pstn.Phones[1] = value;
                    _conf.BlockDvn.IsDirty = true;
                }
            }
        }



        public SlotPstnViewModel()
            : base()
        {
            _slotPstnViewModelColl = new ObservableCollection<ConfgListItem>();

			// The box is capped at 23 characters before binding, and the binding uses this
			// instance as its source, so editing the box writes DeliveryPhone1. The row label is
			// the connTel application resource followed by " 1".
			TextBox box1 = new TextBox();
			box1.MaxLength = 23;
            box1.SetBinding(TextBox.TextProperty, new Binding("DeliveryPhone1") { Source = this });
            _listItem_textBoxDeliveryPhone1 = new ConfgListItem("", Application.Current.FindResource("connTel").ToString() + " 1", box1, "");

			TextBox box2 = new TextBox();
			box2.MaxLength = 23;
            box2.SetBinding(TextBox.TextProperty, new Binding("DeliveryPhone2") { Source = this });
            _listItem_textBoxDeliveryPhone2 = new ConfgListItem("", Application.Current.FindResource("connTel").ToString() + " 2", box2, "");
        }

        /// <summary>
        /// Вносит в ViewModel изменения за счет параметров прибора
        /// </summary>
        /// <param name="model"></param>
        public void ApplyViewModel(MirevelDeviceModel model)
        {
			// Clearing first means a model without Config or BlockDvn leaves an empty list.
			// Raising PropertyChanged after each Add makes the already-bound boxes re-read the
			// numbers from the new configuration.
			_slotPstnViewModelColl.Clear();
			_model = model;
            if (model != null)
            {
                _conf = _model.Config;

                if (_conf == null)
                {
                    return;
                }

                if (_conf.BlockDvn == null)
                {
                    return;
                }

                _slotPstnViewModelColl.Add(_listItem_textBoxDeliveryPhone1);
                OnPropertyChanged("DeliveryPhone1");

                _slotPstnViewModelColl.Add(_listItem_textBoxDeliveryPhone2);
                OnPropertyChanged("DeliveryPhone2");                
            }
		}
	}
}
