/*
 * Presents two byte settings of a device configuration's Sprut block as strings for two combo
 * boxes built in code. The constructor creates the combo boxes, binds their selected items to
 * Sprut_PAS and Sprut_Partite on this object, and wraps each box in a list item. ApplyViewModel
 * must then be called with a model. It puts both items into the displayed collection only when the
 * config and its BlockDvn exist, and raises change notifications so the boxes show the new values.
 * The setters write back into the config and mark the block dirty.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Data;
using SolteRex;


// MVVM
// Этот класс это промежуточная прослойка между Model и View
namespace TelroLio
{
    /// <summary>
    /// Этот класс это промежуточная прослойка между Model и View
    /// </summary>
    public class SlotSprutViewModel : ModuleNotifyBase
    {
        MirevelDeviceModel _model;
        MirevelDeviceConfig _conf;
        ObservableCollection<ConfgListItem> _slotSprutViewModelColl;

        ConfgListItem _listItem_comboBoxSprut_PAS;
        ConfgListItem _listItem_comboBoxSprut_Partite;

        /// <summary>
        /// Коллекция для отображения
        /// </summary>
        public ObservableCollection<ConfgListItem> SlotSprutViewModelColl
        {
            get { return _slotSprutViewModelColl; }
        }



        /// <summary>
        /// Returns an empty string when no config is loaded; that text is not among the combo
        /// items, so nothing is selected.
        /// </summary>
        public string Sprut_PAS
        {
            get
            {
                if (_conf != null && _conf.BlockDvn != null)
                {
                    return _conf.BlockDvn.Sprut.PAS.ToString();
                }
                return "";
            }
            set
            {
                // A cleared selection passes null; it is ignored so the stored value stays
                // unchanged.
                if (value == null) return;

                if (_conf != null && _conf.BlockDvn != null)
                {
                    // The text is parsed as decimal, so the item "12" stores 12.
                    _conf.BlockDvn.Sprut.PAS = ExtensionString.ToByteEx(value, 10);
                    _conf.BlockDvn.IsDirty = true;
                    
                }
            }
        }

        public string Sprut_Partite
        {
            get
            {
                if (_conf != null && _conf.BlockDvn != null)
                {
                    return _conf.BlockDvn.Sprut.SprutPartite.ToString();
                }
                return "";
            }
            set
            {
                if (value == null) return;

                if (_conf != null && _conf.BlockDvn != null)
                {
                    _conf.BlockDvn.Sprut.SprutPartite = ExtensionString.ToByteEx(value, 10);
                    _conf.BlockDvn.IsDirty = true;
                    
                }
            }
        }



        /// <summary>
        /// Конструктор
        /// </summary>
        public SlotSprutViewModel()
        {
            _slotSprutViewModelColl = new ObservableCollection<ConfgListItem>();

            // prs_PAS
            ComboBox comboBoxSprut_PAS = new ComboBox();
            // Items run from "1" to "24". SelectedItem is matched against the getter's ToString
            // text, so a stored 5 selects "5".
            for (int i = 1; i < 25; i++)
            {
                comboBoxSprut_PAS.Items.Add(i.ToString());
            }
            // Source is set explicitly, so this binding does not depend on the combo box's
            // DataContext.
            comboBoxSprut_PAS.SetBinding(ComboBox.SelectedItemProperty, new Binding("Sprut_PAS") { Source = this });

            _listItem_comboBoxSprut_PAS = new ConfgListItem("", "Номер ПАС", comboBoxSprut_PAS, "");

            // prs_Razdel
            ComboBox comboBoxSprut_Partite = new ComboBox();
            for (int i = 1; i < 17; i++)
            {
                comboBoxSprut_Partite.Items.Add(i.ToString());
            }
            comboBoxSprut_Partite.SetBinding(ComboBox.SelectedItemProperty, new Binding("Sprut_Partite") { Source = this });

            _listItem_comboBoxSprut_Partite = new ConfgListItem("", "Раздел датчиков", comboBoxSprut_Partite, "");
        }



        /// <summary>
        /// Заполнить коллекции начальными значениями
        /// </summary>
        /// <param name="model"></param>
        public void ApplyViewModel(MirevelDeviceModel model)
        {

            // Cleared first, so a null model or a missing config or BlockDvn leaves an empty list.
            _slotSprutViewModelColl.Clear();

            _model = model;
            if (model != null)
            {
                _conf = _model.Config;

                if (_conf == null) return;
                if (_conf.BlockDvn == null) return;

                _slotSprutViewModelColl.Add(_listItem_comboBoxSprut_PAS);
                _slotSprutViewModelColl.Add(_listItem_comboBoxSprut_Partite);

                // The same combo boxes serve every model, so they must be told to re-read both
                // values.
                OnPropertyChanged("Sprut_PAS");
                OnPropertyChanged("Sprut_Partite");

            }
        }
    }
}
