/*
 * Displays a device's journal in a list view and turns the Read, Delete and Export buttons into
 * calls to a host-supplied callback. Each call carries the device address, the operation and the
 * chosen journal type. Assigning Model runs SetModel, which shows or hides the GPS column for the
 * current device and journal type, then refills the shared JournalViewModel and binds it as
 * DataContext. Init must be called with a callback before the buttons do anything, and the journal
 * type picked on a click is stored on the device model for later clicks. The service-log handler
 * edits that configuration in a dialog and writes it to the device.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SolteRex
{
    public partial class JournalControl : UserControl
    {
        /// <summary>
        /// Set by Init; while it is null, PART_button_Click ignores every click.
        /// </summary>
        JournalCommandControlHandler _callback;

        /// <summary>
        /// Any change to Model through this dependency property, including one made by a binding,
        /// runs OnModelPropertyChanged and so SetModel.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(JournalControl),
            new PropertyMetadata(new PropertyChangedCallback(OnModelPropertyChanged)));
        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        /// <summary>
        /// Holds the GPS column while it is removed from the grid: non-null means the column is
        /// hidden, null means it is in place. _gvcIndexGps is the position it is removed from and
        /// reinserted at.
        /// </summary>
        GridViewColumn _gvcHiddenGps;
        int _gvcIndexGps;

        public JournalControl()
        {
            InitializeComponent();

            // All three buttons share one click handler, which reads the operation back from the
            // Tag set here.
            PART_buttonRead.Click += PART_button_Click;
            PART_buttonRead.Tag = JournalCommandControlOperation.ReadJournal;

            PART_buttonDelete.Click += PART_button_Click;
            PART_buttonDelete.Tag = JournalCommandControlOperation.DeleteJournal;

            PART_buttonExport.Click += PART_button_Click;
            PART_buttonExport.Tag = JournalCommandControlOperation.ExportJournal;

            // One view model instance serves every device, because SetModel refills it instead of
            // replacing it.
            JournalViewModel = new JournalViewModel();

            _gvcHiddenGps = null;
            _gvcIndexGps = 3;
        }

        public JournalViewModel JournalViewModel { get; set; }

        static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MirevelDeviceModel device = (MirevelDeviceModel)e.NewValue;
            (sender as JournalControl).SetModel(device);
        }

        void SetModel(MirevelDeviceModel model)
        {
            // Clearing first means that reassigning the same JournalViewModel instance below still
            // changes DataContext, so bindings re-read it. A null model leaves the view unbound.
            DataContext = null;
            if (model != null)
            {
                // GPS is shown only for the three listed device types when the journal type name
                // equals one of the two literals. For example, eRegNT1000 with no journal type
                // selected hides the column.
                bool isDisplayGps = false;
                if (model.Typ == MirevelDeviceTyp.eRegD1000 || model.Typ == MirevelDeviceTyp.eRegNT1000 || model.Typ == MirevelDeviceTyp.eRegND1000)
                {
                    if (model.JournalTyp != null)
                    {
                        if (model.JournalTyp.Name == "Рабочие записи" || model.JournalTyp.Name == "Телеметрия")
                        {
                            isDisplayGps = true;
                        }
                    }
                }

                if (isDisplayGps)
                {
                    // The column is inserted only while it is held, so repeated calls with GPS
                    // shown do not insert it twice.
                    if (_gvcHiddenGps != null)
                    {
                        PART_gridViewJournal.Columns.Insert(_gvcIndexGps, _gvcHiddenGps);
                        _gvcHiddenGps = null;
                    }
                }
                else
                {
                    // The column is removed only when none is held, so repeated hides do not
                    // remove a second, different column at index 3.
                    if (_gvcHiddenGps == null)
                    {
                        _gvcHiddenGps = PART_gridViewJournal.Columns[_gvcIndexGps];
                        PART_gridViewJournal.Columns.Remove(_gvcHiddenGps);
                    }
                }

                JournalViewModel.ApplyViewModel(model);
                DataContext = JournalViewModel;
            }
        }

        /// <summary>
        /// Subscribes to the list's item changes so the view follows newly added journal entries.
        /// </summary>
        void journalControl_Loaded(object sender, RoutedEventArgs e)
        {
            ((System.Collections.Specialized.INotifyCollectionChanged)PART_listView.Items).CollectionChanged += ListBox_CollectionChanged;
        }

        void ListBox_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The scroll is deferred to Loaded priority so it runs after the new items are laid
            // out. It then brings the last item into view, which keeps the newest entry visible.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() =>
            {
                if (PART_listView.Items.Count > 0)
                {
                    PART_listView.ScrollIntoView(PART_listView.Items[PART_listView.Items.Count - 1]);
                }
            }));
        }

        public void Init(JournalCommandControlHandler callback)
        {
            _callback = callback;
        }

        /// <summary>
        /// Maps the two known journal names to localized resource strings and returns any other
        /// name unchanged. The same mapping fills the selection dialog and reads it back, so both
        /// uses must stay consistent.
        /// </summary>
        public string JournalNameLocalize(string name)
        {
            if (name == "Рабочие записи")
            {
                return Application.Current.FindResource("workRecords").ToString();
            }
            else if (name == "Сервисные записи")
            {
                return Application.Current.FindResource("serviceRecords").ToString();
            }

            return name;
        }

        void PART_button_Click(object sender, RoutedEventArgs e)
        {
            if (_callback != null)
            {
                // The Tag was set in the constructor. The operation decides whether the journal is
                // picked in a dialog or the device's current one is used.
                JournalCommandControlOperation operation = (JournalCommandControlOperation)(sender as Button).Tag;

                MirevelDeviceModel device = Model;
                if (device != null)
                {
                    List<MirevelDeviceModelConstJournal> journals = MirevelDeviceModelConst.GetJournals(device.Typ);
                    // For a device type with no journals, an error is shown and nothing is sent.
                    if (journals == null || journals.Count < 1)
                    {
                        WindowMessageBox.ShowError(Application.Current.FindResource("deviceDoesNotSupportLogs").ToString());
                        return;
                    }

                    if (operation == JournalCommandControlOperation.ReadJournal || operation == JournalCommandControlOperation.DeleteJournal)
                    {
                        // Defaults to the first journal when none has been chosen yet. This
                        // default stays on the device even if the dialog below is cancelled.
                        if (device.JournalTyp == null)
                        {
                            device.JournalTyp = journals[0];
                        }

                        // With a single journal there is nothing to choose, so the callback is
                        // called directly.
                        if (journals.Count > 1)
                        {
                            WindowPromt dlg;
                            if (operation == JournalCommandControlOperation.ReadJournal)
                            {
                                dlg = new WindowPromt(Application.Current.FindResource("choosingLogToRead").ToString(), true, false);
                            }
                            else
                            {
                                dlg = new WindowPromt(Application.Current.FindResource("selectingLogToClear").ToString(), true, false);
                            }

                            for (int i = 0; i < journals.Count; i++)
                            {
                                dlg.PART_comboBox.Items.Add(JournalNameLocalize(journals[i].Name));
                            }
                            // Preselects the device's current journal, matched by its localized
                            // text.
                            dlg.PART_comboBox.SelectedValue = JournalNameLocalize(device.JournalTyp.Name);
                            if (dlg.ShowDialog().GetValueOrDefault())
                            {
                                // Finds the journal whose localized name equals the combo text; if
                                // none matches, the JournalTyp already set is sent. Cancelling the
                                // dialog sends nothing.
                                foreach (MirevelDeviceModelConstJournal journal in journals)
                                {
                                    if (dlg.PART_comboBox.Text == JournalNameLocalize(journal.Name))
                                    {
                                        device.JournalTyp = journal;
                                        break;
                                    }
                                }
                                _callback(device.Addr, operation, device.JournalTyp);
                            }
                        }
                        else
                        {
                            _callback(device.Addr, operation, device.JournalTyp);
                        }
                    }
                    else if (operation == JournalCommandControlOperation.ExportJournal)
                    {
                        // Export never asks; it uses the current journal type or, failing that,
                        // the first one.
                        if (device.JournalTyp == null)
                        {
                            device.JournalTyp = journals[0];
                        }

                        _callback(device.Addr, operation, device.JournalTyp);
                    }
                    else
                    {
                        WindowMessageBox.ShowError(Application.Current.FindResource("unknownLogOperation").ToString());
                    }
                }
            }
        }

        void PART_buttonServiceLog_Click(object sender, RoutedEventArgs e)
        {
            MirevelDeviceModel device = Model;
            if (device != null)
            {
                // The dialog edits its own BlockLog. Nothing is applied unless the dialog is
                // accepted and the user answers Yes to the question.
                WindowServiceLogs dlg = new WindowServiceLogs(device);
                if (dlg.ShowDialog().GetValueOrDefault())
                {
                    if (WindowMessageBox.ShowQuestion(Application.Current.FindResource("attentionNotChangeConfiguration").ToString() + "\r\n" +
                        Application.Current.FindResource("writeServiceRecordsConfiguration").ToString()) == MessageBoxResult.Yes)
                    {
                        // The settings are copied into the device config before the write, so the
                        // config holds them even when the write does not complete and the warning
                        // is shown.
                        device.Config.BlockLog.CopyConfig(dlg.BlockLog);

                        WindowWriteReadBase windowWriteReadBase = new WindowWriteReadBase(DeviceBaseOperation.WriteLogConfig, device);
                        windowWriteReadBase.ShowDialog();
                        if (!windowWriteReadBase.AllComplete)
                        {
                            WindowMessageBox.ShowWarning(Application.Current.FindResource("serviceLogConfigurationNotChanged").ToString());
                        }
                    }
                }
            }
        }
    }
}
