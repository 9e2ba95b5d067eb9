/*
 * Shows the application's cellular providers as editable ProviderViewModel rows and lets the user
 * add, delete or reset them to the built-in types. Rows are tied to stored providers only by name:
 * a row's ProvName is compared with a provider's NameLocalized, so names must stay unique. Add,
 * delete and reset write to storage at once through ThisAppCellProviders, whatever button closes
 * the dialog; OK only pushes edited fields back. Around every bulk change the list's DataContext
 * is set to null and then back to the window so the bindings read the new rows. Window preferences
 * are loaded in the constructor and saved on closing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using SLibX;

namespace SolteRex
{
    /// <summary>
    /// Interaction logic for WindowProviders.xaml
    /// </summary>
    public partial class WindowProviders : Window
    {
        //---------------------------------------------------------
        private ObservableCollection<ProviderViewModel> _providersColl =
            new ObservableCollection<ProviderViewModel>();
        //---------------------------------------------------------
        //часть функционала откорректирована для использования в конфигураторе
        public bool IsHideUssdColumn { get; set; } = false;
        //---------------------------------------------------------
        public ObservableCollection<ProviderViewModel> ProvidersColl => _providersColl;
        //---------------------------------------------------------
        public WindowProviders()
        {
            // Must run before any PART_ control is touched below.
            InitializeComponent();
            //
            Owner = Program.CurrentWindow;
            ShowInTaskbar = false;
            //
            Program.Config.PrefProviders.Load(this);
            var buttonContent = new Image()
            {
                Source = GuiImages.IconAdd.Source,
            };
            PART_buttonAdd.Content = buttonContent;

            buttonContent = new Image()
            {
                Source = GuiImages.IconDelete.Source,
            };
            PART_buttonDel.Content = buttonContent;
        }
        //---------------------------------------------------------
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Detached so the bindings read the collection once, after it is filled, when
            // DataContext is set again at the end.
            PART_listProviders.DataContext = null;

            foreach (CellProvider provider in ThisAppCellProviders.ProvidersColl)
            {
                var provVm = new ProviderViewModel();

                // No break: every type that passes the culture filter and shares the provider's
                // icon file overwrites the previous one, so the last match in
                // CellProviderTypes.List wins. If none matches, the row keeps the icon set by the
                // ProviderViewModel constructor.
                foreach (CellProvider provType in CellProviderTypes.List)
                {
                    if (Thread.CurrentThread.CurrentUICulture.Name == "ru-RU" || provType.Name == "Не указан")
                    {
                        if (provider.IconFile == provType.IconFile)
                        {
                            provVm.ProvIco = provType.Name;
                            provVm.ProvIcoFile = provType.IconFile;
                        }
                    }
                }
                // This name is the key that OK, delete and reset use to find the stored provider
                // again.
                provVm.ProvName = provider.NameLocalized;
                provVm.ProvLogin = provider.Login;
                provVm.ProvPass = provider.Pass;
                provVm.ProvApn = provider.Apn;
                provVm.ProvUssd = provider.Ussd;
                provVm.ProvUssdSelfNumber = provider.UssdSelfNumber;

                _providersColl.Add(provVm);
            }
            //часть функционала откорректирована для использования в конфигураторе
            if (this.IsHideUssdColumn)
            {
                // The column is taken by position, so this depends on the column order in the
                // XAML; reordering columns would remove a different one. IsHideUssdColumn must be
                // set before the window loads to have any effect.
                var deleteColumn = PART_gridViewProviders.Columns[5];
                PART_gridViewProviders.Columns.Remove(deleteColumn);
            }
            PART_listProviders.DataContext = this;
        }
        //---------------------------------------------------------
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Runs on every close, including Cancel and the title-bar button.
            Program.Config.PrefProviders.Save(this);
        }
        //---------------------------------------------------------
        private void OkClick(object sender, RoutedEventArgs e)
        {
            // For each stored provider, the first row with the same name is compared field by
            // field; providers without a matching row are left untouched. The break stops after
            // that first row.
            foreach (CellProvider provider in ThisAppCellProviders.ProvidersColl)
            {
                foreach (ProviderViewModel provVm in _providersColl)
                {
                    if (provider.NameLocalized == provVm.ProvName)
                    {
                        bool needSave = false;

                        if (provider.IconFile != provVm.ProvIcoFile)
                        {
                            provider.IconFile = provVm.ProvIcoFile;
                            needSave = true;
                        }
                        if (provider.Login != provVm.ProvLogin)
                        {
                            provider.Login = provVm.ProvLogin;
                            needSave = true;
                        }
                        if (provider.Pass != provVm.ProvPass)
                        {
                            provider.Pass = provVm.ProvPass;
                            needSave = true;
                        }
                        if (provider.Apn != provVm.ProvApn)
                        {
                            provider.Apn = provVm.ProvApn;
                            needSave = true;
                        }
                        if (provider.Ussd != provVm.ProvUssd)
                        {
                            provider.Ussd = provVm.ProvUssd;
                            needSave = true;
                        }
                        if (provider.UssdSelfNumber != provVm.ProvUssdSelfNumber)
                        {
                            provider.UssdSelfNumber = provVm.ProvUssdSelfNumber;
                            needSave = true;
                        }

                        // Only providers with at least one changed field are written, so unchanged
                        // ones cost no save.
                        if (needSave == true)
                            ThisAppCellProviders.ProviderConfigSave(provider);
                        break;
                    }
                }
            }
            // Setting DialogResult closes the window when it was opened with ShowDialog.
            DialogResult = true;
        }
        //---------------------------------------------------------
        private void CancelClick(object sender, RoutedEventArgs e)
        {
            // Providers added, deleted or reset while the dialog was open stay stored; only field
            // edits are dropped.
            DialogResult = false;
        }

        private void buttonAdd_Click(object sender, RoutedEventArgs e)
        {
            // The count includes every row, the not-specified row too, so at most 100 rows exist.
            const int ProvidersMaxCount = 100;
            if (_providersColl.Count < ProvidersMaxCount)
            {
                var windowAddProvider = new WindowPromt(
                    Application.Current.FindResource("providerEnterName").ToString(), false, false);
                windowAddProvider.Text = "";

                if (windowAddProvider.ShowDialog() == true)
                {
                    // Only a zero-length name is rejected; a name of spaces passes.
                    if (windowAddProvider.Text.Length == 0)
                    {
                        WindowMessageBox.ShowError(Application.Current.FindResource("providerEmpty").ToString());
                        return;
                    }
                    // Exact, case-sensitive comparison, so "Abc" and "abc" can both exist;
                    // uniqueness matters because rows are matched to providers by name.
                    if (IsProviderAlreadyExist(windowAddProvider.Text) == true)
                    {
                        WindowMessageBox.ShowError(Application.Current.FindResource("providerExist").ToString());
                        return;
                    }
                    // Only ProvName is set on the row, so its ProvIcoFile comes from the
                    // constructor default while the stored provider gets "provider.others.ico".
                    var provVm = new ProviderViewModel();
                    provVm.ProvName = windowAddProvider.Text;
                    var provider = new CellProvider(
                        ThisAppCellProviders.GetNextId(),
                        windowAddProvider.Text,
                        "provider.others.ico",
                        "", "", "", "", "");

                    // Stored immediately, before OK or Cancel is pressed.
                    ThisAppCellProviders.ProviderConfigSave(provider);
                    ThisAppCellProviders.ProvidersColl.Add(provider);
                    PART_listProviders.DataContext = null;
                    _providersColl.Add(provVm);
                    PART_listProviders.DataContext = this;
                }
                return;
            }
            // Builds the text as the "cantAddMore" resource, a space, 100, a space and the
            // "oprtrs" resource.
            WindowMessageBox.ShowWarning(
                Application.Current.FindResource("cantAddMore").ToString() +
                " " + ProvidersMaxCount +
                " " + Application.Current.FindResource("oprtrs").ToString());
        }
        //---------------------------------------------------------
        private bool IsProviderAlreadyExist(string name)
        {
            // Linear scan over the rows, returning at the first equal name.
            foreach (ProviderViewModel provVm in _providersColl)
            {
                if (provVm.ProvName == name)
                    return true;
            }
            return false;
        }
        //---------------------------------------------------------
        private void buttonDel_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItems is copied because removing rows below changes the selection while it
            // would still be enumerated.
            var selectedItems = new List<ProviderViewModel>();
            foreach (ProviderViewModel pvm in PART_listProviders.SelectedItems)
                selectedItems.Add(pvm);
            
            if (selectedItems.Count > 0)
            {
                MessageBoxResult answer;
                // With several rows selected there is no up-front check for the not-specified row;
                // the loop below skips it without a message.
                if (selectedItems.Count > 1)
                {
                    answer = WindowMessageBox.ShowQuestion(
                        Application.Current.FindResource("providerIsDelMany").ToString());
                }
                else
                {
                    // A lone not-specified row cannot be deleted; the user is told so and nothing
                    // is asked.
                    if (selectedItems[0].ProvName == Application.Current.FindResource("comboNotSpecified").ToString())
                    {
                        WindowMessageBox.ShowInformation("\"" +
                            Application.Current.FindResource("comboNotSpecified").ToString() + "\" " +
                            Application.Current.FindResource("providerNoDel").ToString());
                        return;
                    }
                    answer = WindowMessageBox.ShowQuestion(
                        Application.Current.FindResource("providerIsDel").ToString());
                }

                if (answer == MessageBoxResult.Yes)
                {
                    PART_listProviders.DataContext = null;
                    for (int i = 0; i < selectedItems.Count; ++i)
                    {
                        if (selectedItems[i].ProvName != Application.Current.FindResource("comboNotSpecified").ToString())
                        {
                            // Deletes only the first stored provider with that name; the row is
                            // removed even if no provider matched.
                            foreach (CellProvider provider in ThisAppCellProviders.ProvidersColl)
                            {
                                if (provider.NameLocalized == selectedItems[i].ProvName)
                                {
                                    ThisAppCellProviders.ProviderConfigDelete(provider);
                                    break;
                                }
                            }
                            _providersColl.Remove(selectedItems[i]);
                        }
                    }
                    PART_listProviders.DataContext = this;
                }
                return;
            }
            // Reached only when nothing is selected.
            WindowMessageBox.ShowInformation(
                Application.Current.FindResource("poviderDelHelp").ToString());
        }
        //---------------------------------------------------------
        private void ItemDel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // buttonDel_Click reads neither argument, so passing null is enough; marking the event
            // handled stops further routing of the command.
            buttonDel_Click(null, null);
            e.Handled = true;
        }

        private void PART_buttonDefaults_Click(object sender, RoutedEventArgs e)
        {
            if (WindowMessageBox.ShowQuestion(
                Application.Current.FindResource("providerDefWarn").ToString()
                ) == MessageBoxResult.Yes)
            {
                // The rows are copied first because removing from _providersColl while enumerating
                // it would throw.
                var selectedItems = new List<ProviderViewModel>();
                PART_listProviders.DataContext = null;
                foreach (ProviderViewModel pvm in _providersColl)
                    selectedItems.Add(pvm);
                // Unlike delete, this pass also removes the not-specified row and its stored
                // provider.
                for (int i = 0; i < selectedItems.Count; ++i)
                {
                    foreach (CellProvider provider in ThisAppCellProviders.ProvidersColl)
                    {
                        if (provider.NameLocalized == selectedItems[i].ProvName)
                        {
                            ThisAppCellProviders.ProviderConfigDelete(provider);
                            break;
                        }
                    }
                    _providersColl.Remove(selectedItems[i]);
                }
                // Recreates providers from the built-in types with the same culture filter as
                // elsewhere: every type under ru-RU, otherwise only the "Не указан" type.
                foreach (CellProvider provType in CellProviderTypes.List)
                {
                        if (Thread.CurrentThread.CurrentUICulture.Name == "ru-RU" || provType.Name == "Не указан")
                        {
                            CellProvider provider = new CellProvider(
                                provType.Id,
                                provType.Name,
                                provType.IconFile,
                                provType.Ussd,
                                provType.Login,
                                provType.Pass,
                                provType.Apn,
                                provType.UssdSelfNumber);

                            ThisAppCellProviders.ProviderConfigSave(provider);
                            ThisAppCellProviders.ProvidersColl.Add(provider);
                            var provVm = new ProviderViewModel();

                            // ProvName takes the localized name used for matching, while ProvIco
                            // takes the type's plain Name so its setter can find the icon file.
                            provVm.ProvName = provType.NameLocalized;
                            provVm.ProvIco = provType.Name;
                            provVm.ProvLogin = provType.Login;
                            provVm.ProvPass = provType.Pass;
                            provVm.ProvApn = provType.Apn;
                            provVm.ProvUssd = provType.Ussd;
                            provVm.ProvUssdSelfNumber = provType.UssdSelfNumber;
                            _providersColl.Add(provVm);
                        }

                }
                // Reattaching makes the list show the rebuilt rows.
                PART_listProviders.DataContext = this;
            }
        }
    }
}
