using System.Windows.Controls;

namespace SolteRex
{
    /// <summary>
    /// Выбор оператора связи SIM-карты из списка операторов программы
    /// (ThisAppCellProviders.ProvidersColl, по NameLocalized); название можно и набрать.
    /// Значение - SelectedValue (название оператора).
    /// </summary>
    public class ComboCellProvidersEdtbl : ComboBox
    {
        public ComboCellProvidersEdtbl()
        {
            IsEditable = true;
            RebuildComboContent();
        }

        /// <summary>
        /// Перечитать список после правки операторов (окно WindowProviders).
        /// </summary>
        public void RebuildComboContent()
        {
            Items.Clear();
            foreach (CellProvider provider in ThisAppCellProviders.ProvidersColl)
                Items.Add(provider.NameLocalized);
        }
    }
}
