using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SolteRex
{
    /// <summary>
    /// Выбор оператора связи SIM-карты из списка операторов программы
    /// (ThisAppCellProviders.ProvidersColl, по NameLocalized); название можно и набрать.
    /// Значение - SelectedValue (название оператора). Кнопка "..." рядом открывает настройку
    /// операторов: её обработчик (TuneProviders) даёт модель страницы подключений.
    /// </summary>
    public class ComboCellProvidersEdtbl : UserControl
    {
        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register(
            "SelectedValue", typeof(string), typeof(ComboCellProvidersEdtbl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string SelectedValue
        {
            get { return (string)GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        /// <summary>
        /// Нажата кнопка "..." (настройка операторов)
        /// </summary>
        public event Action TuneProviders;

        private readonly ComboBox _comboBox;

        public ComboCellProvidersEdtbl()
        {
            _comboBox = new ComboBox();
            _comboBox.IsEditable = true;
            _comboBox.SetBinding(ComboBox.TextProperty, new Binding("SelectedValue") { Source = this, Mode = BindingMode.TwoWay });

            var button = new Button();
            button.Content = "...";
            button.Width = 25;
            button.Margin = new Thickness(4, 0, 0, 0);
            button.Click += (sender, e) => { if (TuneProviders != null) TuneProviders(); };

            var dock = new DockPanel();
            DockPanel.SetDock(button, Dock.Right);
            dock.Children.Add(button);
            dock.Children.Add(_comboBox);
            Content = dock;

            RebuildComboContent();
        }

        /// <summary>
        /// Перечитать список после правки операторов (окно WindowProviders).
        /// </summary>
        public void RebuildComboContent()
        {
            _comboBox.Items.Clear();
            foreach (CellProvider provider in ThisAppCellProviders.ProvidersColl)
                _comboBox.Items.Add(provider.NameLocalized);
        }
    }
}
