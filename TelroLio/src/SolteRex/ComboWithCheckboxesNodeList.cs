using System.Collections.ObjectModel;

namespace SolteRex
{
    /// <summary>
    /// Пункты выпадающего списка с флажками, в порядке показа.
    /// </summary>
    public class ComboWithCheckboxesNodeList : ObservableCollection<ComboWithCheckboxesNode>
    {
    }
}
