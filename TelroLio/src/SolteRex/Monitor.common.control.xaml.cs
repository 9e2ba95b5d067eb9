/*
 * Shows a tamper-state text for a device model in a user control. The Model dependency property
 * holds the device, and assigning it through the setter raises a change notice for Tamper. Tamper
 * has no stored value: its getter works out a localized string from the model's diagnostic blocks
 * each time it is read.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SolteRex
{
    /// <summary>
    /// Interaction logic for MonitorCommonControl.xaml
    /// </summary>
    public partial class MonitorCommonControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Registered with no metadata or change callback, so the CLR setter below is the only
        /// place here that announces a Tamper change.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof (MirevelDeviceModel), typeof (MonitorCommonControl));

        public MirevelDeviceModel Model
        {
            get
            {
                return (MirevelDeviceModel) GetValue(ModelProperty);
            }
            set
            {
                SetValue(ModelProperty, value);
                // Bound views read Tamper again after this notice, which is how they pick up the
                // text for the new model.
                OnPropertyChanged("Tamper");
            }
        }

        public string Tamper
        {
            get
            {
                MirevelDeviceModel m = Model;
                if (m == null) return "---";
                if (m.Typ == MirevelDeviceTyp.RIELTA_5ZE)
                {
                    if (m.Diag.BlockRielta5_Ze != null && m.Diag.BlockRielta5_Ze.IsReadAtLeastOnce)
                    {
                        // An AdrPhy of 255 on the first device is reported as a line break before
                        // the enclosure bit is looked at.
                        if (m.Diag.BlockRielta5_Ze.Devs[0].AdrPhy == 255)
                            return Application.Current.FindResource("monRs485Break").ToString();
                        
                        // Only bit 0 of Lqi decides: Lqi 3 gives 3 & 1 = 1, so the enclosure is
                        // normal; Lqi 2 gives 0, so it is opened.
                        if (((m.Diag.BlockRielta5_Ze.Devs[0].Lqi & 1) == 1))
                            return Application.Current.FindResource("enclosureNorm").ToString();
                        
                        return Application.Current.FindResource("enclosureOpened").ToString();
                    }
                }
                else
                {
                    if (m.Diag.BlockTamper != null && m.Diag.BlockTamper.IsReadAtLeastOnce)
                    {
                        return m.Diag.BlockTamper.StateLocalized;
                    }
                }
                // Also reached when the needed block is missing or not yet read, so unread data
                // shows the same dashes as a null model.
                return "---";
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public MonitorCommonControl()
        {
            InitializeComponent();
        }
    }
}
