/*
 * Holds the journal entries and the service-log button visibility that JournalControl binds to.
 * ApplyViewModel replaces the stored device and copies its JournalEventsList into an observable
 * collection, so the list view updates through collection change notifications.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace SolteRex
{
    public class JournalViewModel : ModuleNotifyBase
    {
        MirevelDeviceModel _model;
        /// <summary>
        /// Readonly and created once, so bindings to JournalViewModelColl keep pointing at the same
        /// collection across refills.
        /// </summary>
        readonly ObservableCollection<JournalLogEvent> _journalViewModelColl;
        public ObservableCollection<JournalLogEvent> JournalViewModelColl
        {
            get { return _journalViewModelColl; }
        }

        /// <summary>
        /// Collapsed when there is no device or its config has no service-log block.
        /// </summary>
        public Visibility ServiceLogsVisibility
        {
            get
            {
                MirevelDeviceModel device = _model;
                if (device == null)
                {
                    return Visibility.Collapsed;
                }
                if (device.Config.BlockLog == null)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public JournalViewModel()
        {
            _journalViewModelColl = new ObservableCollection<JournalLogEvent>();
        }

        public void ApplyViewModel(MirevelDeviceModel model)
        {
            _journalViewModelColl.Clear();
            _model = model;
            if (model != null)
            {
                // Copies the entries present at the time of the call. Later changes to the
                // device's list appear only after ApplyViewModel runs again.
                foreach (JournalLogEvent currentEvent in model.JournalEventsList)
                {
                    _journalViewModelColl.Add(currentEvent);
                }

                // Raised only for a non-null model, so passing null clears the entries without
                // refreshing ServiceLogsVisibility.
                OnPropertyChanged("ServiceLogsVisibility");
            }
        }
    }
}
