/*
 * Holds one item of a checkbox drop-down: a fixed title and a checked flag whose changes notify
 * bindings through the base class.
 */
namespace SolteRex
{
    /// <summary>
    /// Пункт выпадающего списка с флажками: подпись и отметка.
    /// </summary>
    public class ComboWithCheckboxesNode : ModuleNotifyBase
    {
        private bool _isSelected;

        public ComboWithCheckboxesNode(string title, bool isSelected)
        {
            Title = title;
            // Set through the field, so construction raises no notification.
            _isSelected = isSelected;
        }

        public string Title { get; private set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged(); }
        }
    }
}
