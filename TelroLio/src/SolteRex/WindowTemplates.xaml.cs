/*
 * Runs a dialog that saves the current device model as a named template, or loads one into it, for
 * one tree item type. The constructor fixes the operation and the item type and builds the title.
 * On load, OnTemplateChangeTyp creates a MirevelTemplatesManager for the current device type and
 * item type and fills TemplateNameColl from it. OnTemplateListChanged then copies those names into
 * the template combo box and brings the selection in line with _model.TemplateName. That model
 * name is the shared state: the selection handler and the add and remove buttons change it, and
 * the OK handler saves or loads by it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace SolteRex
{
    public partial class WindowTemplates : Window
    {
        /// <summary>
        /// Model edited by the dialog; its TemplateName follows the current choice, and a loaded
        /// template must match its Typ.
        /// </summary>
        MirevelDeviceModel _model;
        TemplatesBaseOperation _templateOper;
        DeviceTreeItemTyp _templateTyp;
        /// <summary>
        /// Device type used to list templates; it starts as the model's type and changes only
        /// through the device type combo box.
        /// </summary>
        MirevelDeviceTyp _templateDevTyp;
        /// <summary>
        /// Recreated on every device type change, so Save, Search and Delete act on the list for
        /// the type selected at that moment.
        /// </summary>
        MirevelTemplatesManager _templateManager;
        /// <summary>
        /// Placeholder name used when no template exists for the chosen types; it is resolved in
        /// the field initializer, before the constructor body runs.
        /// </summary>
        string TEMPLATE_NAME_EMPTY = Application.Current.FindResource("templateWithoutName").ToString();

        public ObservableCollection<string> TemplateNameColl { get; set; }

        public WindowTemplates(MirevelDeviceModel model, TemplatesBaseOperation templateOper, DeviceTreeItemTyp templateTyp)
        {
            TemplateNameColl = new ObservableCollection<string>();

            _model = model;
            _templateOper = templateOper;
            _templateTyp = templateTyp;
            _templateDevTyp = _model.Typ;

            InitializeComponent();
            Owner = Program.CurrentWindow;
            ShowInTaskbar = false;

            // The title is the operation text, a space and the item type text; for Load of a
            // Module it is the downloadTemplate text, a space and the module text.
            string strOperation = null;
            if (_templateOper == TemplatesBaseOperation.Load) strOperation = Application.Current.FindResource("downloadTemplate").ToString() + " ";
            else if(_templateOper == TemplatesBaseOperation.Save) strOperation = Application.Current.FindResource("saveTemplate").ToString() + " ";
            else strOperation = Application.Current.FindResource("unknownTemplateOperation").ToString() + " ";

            if (_templateTyp == DeviceTreeItemTyp.Sti) strOperation += Application.Current.FindResource("poo").ToString();
            else if (_templateTyp == DeviceTreeItemTyp.Razdel) strOperation += Application.Current.FindResource("raz").ToString();
            else if (_templateTyp == DeviceTreeItemTyp.Rcd) strOperation += Application.Current.FindResource("ppk").ToString();
            else if (_templateTyp == DeviceTreeItemTyp.Module) strOperation += Application.Current.FindResource("module").ToString();
            else strOperation += Application.Current.FindResource("templateTypeNotSpecified").ToString();
            Title = strOperation;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Load only picks existing templates, so adding a name is disabled. The device type
            // grid is hidden for both Load and Save and stays visible only for other operations.
            if (_templateOper == TemplatesBaseOperation.Load)
            {
                PART_buttonPlus.IsEnabled = false;
                PART_gridChangeType.Visibility = Visibility.Collapsed;
            }
            else if(_templateOper == TemplatesBaseOperation.Save)
            {
                PART_gridChangeType.Visibility = Visibility.Collapsed;
            }

            OnTemplateChangeTyp();
        }

        private void PART_comboDeviceTyp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MirevelDeviceInfo dev = (MirevelDeviceInfo)PART_comboDeviceTyp.SelectedItem;
            // A null selection is ignored, which keeps the previous type and list.
            if (dev != null)
            {
                _templateDevTyp = dev.Typ;
                OnTemplateChangeTyp(); // обновим содержание комбобокса со списком шаблонов
            }
        }

        private void PART_buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Null when nothing is selected; only a selected item is used, not free text.
            string templateName = PART_comboBoxTemplate.SelectedItem as string;

            if (_templateOper == TemplatesBaseOperation.Save)
            {
                _model.TemplateName = templateName;
                _model.TemplateTyp = _templateTyp;
                _templateManager.Save(_model); // Сохранение существующего или нового шаблона
            }
            else
            {
                MirevelDeviceModel model = _templateManager.Search(templateName);
                if (model != null)
                {
                    // A found template is applied only when the selected device type equals the
                    // model's own type. Otherwise nothing is applied, but the dialog still closes
                    // with a true result.
                    if (_templateDevTyp == _model.Typ)
                    {
                        _model.ApplyTemplate(model, _templateTyp);
                    }
                }
                else WindowMessageBox.ShowWarning("'" + templateName + "' " + Application.Current.FindResource("templateNonFoundFor").ToString() + " " + MirevelDevices.GetDesc(_model.Typ) + ", " + Application.Current.FindResource("templateFirstAdd").ToString() + ".");
            }

            // Setting DialogResult closes a dialog shown with ShowDialog; it is reached in every
            // branch above, including after the not-found warning.
            DialogResult = true;
        }

        private void PART_comboBoxTemplate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The model name changes only when the selected item differs from the combo's current
            // Text, that Text is not empty, and the item is in TemplateNameColl.
            string enText = (sender as ComboBox).Text;
            string selText = "";
            if ((sender as ComboBox).SelectedItem != null)
            {
                selText = (sender as ComboBox).SelectedItem.ToString();
                if (selText != enText && enText != "")
                {
                    foreach (string el in TemplateNameColl)
                    {
                        if (selText == el)
                        {
                            _model.TemplateName = el;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on load and on each device type change. An empty result gets the placeholder entry,
        /// and the model name is set to it, so the combo box always has at least one entry.
        /// </summary>
        private void OnTemplateChangeTyp()
        {
            _templateManager = new MirevelTemplatesManager(_templateDevTyp, _templateTyp);
            TemplateNameColl.Clear();
            foreach (MirevelDeviceModel model in _templateManager.Models)
            {
                TemplateNameColl.Add(model.TemplateName);
            }

            if (TemplateNameColl.Count == 0) //если не нашел шаблонов по выбранному типу устройства
            {
                TemplateNameColl.Add(TEMPLATE_NAME_EMPTY);
                _model.TemplateName = TEMPLATE_NAME_EMPTY;
            }

            OnTemplateListChanged();
        }

        /// <summary>
        /// Rebuilds Items by hand. If the model's name is not among them, the first name is chosen:
        /// names [B, C] with model name A select B.
        /// </summary>
        private void OnTemplateListChanged()
        {
            PART_comboBoxTemplate.Items.Clear();
            bool IsExistInItemSource = false;

            foreach (string str in TemplateNameColl)
            {
                PART_comboBoxTemplate.Items.Add(str);
                if (str == _model.TemplateName) IsExistInItemSource = true;
            }

            if (!IsExistInItemSource && TemplateNameColl.Count > 0)
            {
                _model.TemplateName = TemplateNameColl[0];
            }

            PART_comboBoxTemplate.SelectedItem = _model.TemplateName;
        }

        private void PART_buttonPlus_Click(object sender, RoutedEventArgs e)
        {
            WindowPromt wnd = new WindowPromt(Application.Current.FindResource("templateEnterName").ToString(), false, false);
            wnd.Text = "";
            if (wnd.ShowDialog() == true)
            {
                // Trim removes invalid file name characters only at the two ends; any inside the
                // name remain.
                string templateName = wnd.Text.Trim(Path.GetInvalidFileNameChars());

                if (templateName.Length == 0)
                {
                    WindowMessageBox.ShowError(Application.Current.FindResource("nameNotAssignedAdditionCanceled").ToString());
                    return;
                }

                // After a warning, names longer than 150 characters are cut to their first 150,
                // and the duplicate check below runs on the cut name.
                if (templateName.Length > 150)
                {
                    WindowMessageBox.ShowWarning(Application.Current.FindResource("templateLenExceeds").ToString());
                    templateName = templateName.Substring(0, 150);
                }

                foreach (string str in TemplateNameColl)
                {
                    // The comparison is exact and case-sensitive.
                    if (str == templateName)
                    {
                        WindowMessageBox.ShowError(Application.Current.FindResource("templateAlreadyExist").ToString());
                        return;
                    }
                }

                TemplateNameColl.Add(templateName);
                _model.TemplateName = templateName;
                OnTemplateListChanged(); // обновим содержание комбобокса со списком шаблонов
                // Calls the OK handler directly, so a new name is saved in Save mode and the
                // dialog closes without a second click.
                PART_buttonOk_Click(null, null);
            }
        }

        private void PART_buttonMinus_Click(object sender, RoutedEventArgs e)
        {
            if (WindowMessageBox.ShowQuestion(Application.Current.FindResource("templateRemove").ToString() + " '" + _model.TemplateName + "'?") == MessageBoxResult.Yes)
            {
                _templateManager.Delete(_model.TemplateName);
                
                // This is the index of the entry before the removed one. Example: with names [A,
                // B, C], removing B gives 0 and selects A. Removing A gives -1, so the placeholder
                // stays as the model name, and OnTemplateListChanged then replaces it with the
                // first remaining name, B.
                int index = TemplateNameColl.IndexOf(_model.TemplateName) - 1;
                TemplateNameColl.Remove(_model.TemplateName);

                _model.TemplateName = TEMPLATE_NAME_EMPTY;
                if (index >= 0) _model.TemplateName = TemplateNameColl[index];
                // When the last template is removed, the placeholder is added back so the list
                // always has an entry.
                if (TemplateNameColl.Count == 0)
                {
                    TemplateNameColl.Add(TEMPLATE_NAME_EMPTY);
                    _model.TemplateName = TEMPLATE_NAME_EMPTY;
                }

                OnTemplateListChanged(); // обновим содержание комбобокса со списком шаблонов

            }
        }
    }
}
