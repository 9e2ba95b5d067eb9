/*
 * Builds the rows of an outputs tab from a device model and lets each row edit its output's name
 * and tactic in place. Setting Model rebuilds the row list: local outputs first, then the remote
 * outputs that are in use, each row keeping its absolute index and its remote position. Rows read
 * the output block through the model on every access, mark it dirty when they change it, and
 * report a tactic change through the owning control's event. The work-mode and reaction buttons
 * find their row through the button's Tag and open modal windows on the current Model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SolteRex
{
    /// <summary>
    /// Вкладка "Выходы": имя и тактика каждого выхода прибора (свои и используемые удаленные),
    /// режим работы и реакция выхода в своих окнах. Смена тактики сообщается владельцу
    /// (CallbackTacticChanged): от нее зависят реле в дереве.
    /// </summary>
    public partial class OutControl : UserControl
    {
        /// <summary>
        /// Readonly and refilled in place, so a binding to OutViewModelColl stays attached when the
        /// model changes.
        /// </summary>
        private readonly ObservableCollection<OutViewModel> _outViewModelColl;

        public ObservableCollection<OutViewModel> OutViewModelColl
        {
            get { return _outViewModelColl; }
        }

        public event OutControlTacticChangedHandler CallbackTacticChanged;

        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(OutControl),
            new PropertyMetadata(OnModelPropertyChanged));
        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public OutControl()
        {
            _outViewModelColl = new ObservableCollection<OutViewModel>();
            InitializeComponent();
        }

        /// <summary>
        /// WPF calls this only when the Model value changes, so setting the same instance again
        /// does not rebuild the rows.
        /// </summary>
        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((OutControl)sender).SetModel((MirevelDeviceModel)e.NewValue);
        }

        /// <summary>
        /// The local outputs, then the remote ones some device uses; an output with no block
        /// (e.g. on a Ze) gets no row.
        /// </summary>
        private void SetModel(MirevelDeviceModel model)
        {
            // Clearing comes before the null check, so a null model leaves an empty list.
            _outViewModelColl.Clear();
            if (model == null)
                return;
            int outCount = MirevelDeviceModelConst.GetOutputsCount(model.Typ);
            for (int i = 0; i < outCount; i++)
            {
                if (model.OutCommonBlockGet(i, -1) != null)
                    _outViewModelColl.Add(new OutViewModel(this, model, i, -1));
            }
            // Remote rows need the remote-outputs block present and supported by firmware; remote
            // r gets absolute index outCount + r, so with 4 local outputs remote 0 becomes index
            // 4, shown as number 5.
            if (model.Config.BlockOutputs2Remote != null && model.Config.BlockOutputs2Remote.IsSupportedByFirmware)
            {
                for (int r = 0; r < model.GetOutCountRemoteExcludingZe(); r++)
                {
                    if (model.OutRemoteIsUsed(r) && model.OutCommonBlockGet(outCount + r, r) != null)
                        _outViewModelColl.Add(new OutViewModel(this, model, outCount + r, r));
                }
            }
        }

        public void OnCallbackTacticChanged()
        {
            if (CallbackTacticChanged != null)
                CallbackTacticChanged(this);
        }

        private void PART_buttonWorkMode_Click(object sender, RoutedEventArgs e)
        {
            // The cast expects the button's Tag to hold its row.
            OutViewModel output = (OutViewModel)((Button)sender).Tag;
            WindowOutputWorkMode window = new WindowOutputWorkMode(output.Index, output.IndexRemote, Model);
            window.ShowDialog();
        }

        /// <summary>
        /// The reaction window may set another tactic, so the row and the owner are told.
        /// </summary>
        private void PART_buttonReact_Click(object sender, RoutedEventArgs e)
        {
            OutViewModel output = (OutViewModel)((Button)sender).Tag;
            WindowOutputReact window = new WindowOutputReact(output.Index, Model);
            // ShowDialog returns a nullable bool; only true refreshes the row and notifies the
            // owner.
            if (window.ShowDialog() == true)
            {
                output.Refresh();
                OnCallbackTacticChanged();
            }
        }
    }

    /// <summary>
    /// Строка выхода вкладки "Выходы".
    /// </summary>
    public class OutViewModel : ModuleNotifyBase
    {
        private readonly OutControl _master;
        private readonly MirevelDeviceModel _model;

        /// <summary>
        /// Absolute output number, zero-based: local outputs first, remote ones after them.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// Position among the remote outputs; -1 for a local output.
        /// </summary>
        public int IndexRemote { get; private set; }

        public string Number
        {
            // One-based for display: Index 0 shows "1".
            get { return (Index + 1).ToString(); }
        }

        public string Name
        {
            get { return Output.Name; }
            set
            {
                // Null or an unchanged name returns early, so the block is not marked dirty.
                if (value == null || value == Output.Name)
                    return;
                Output.Name = value;
                // Dirty is marked by IndexRemote, which is -1 for a local output.
                _model.OutCommonBlockSetDirty(IndexRemote);
            }
        }

        public List<string> TacticItems
        {
            get
            {
                // Several tactics may share one text; Unknown and repeated texts are dropped so
                // each text appears once.
                var items = new List<string>();
                foreach (OutputTactic tactic in Enum.GetValues(typeof(OutputTactic)))
                {
                    string text = tactic.ToText();
                    if (tactic != OutputTactic.Unknown && !items.Contains(text))
                        items.Add(text);
                }
                return items;
            }
        }

        public string Tactic
        {
            get { return Output.Tactic.ToText(); }
            set
            {
                // Picking the current text does nothing; otherwise the first enum value whose text
                // matches is stored.
                if (value == null || value == Tactic)
                    return;
                foreach (OutputTactic tactic in Enum.GetValues(typeof(OutputTactic)))
                {
                    if (tactic.ToText() == value)
                    {
                        Output.Tactic = tactic;
                        _model.OutCommonBlockSetDirty(IndexRemote);
                        // The owner hears of the change only after the block is marked dirty.
                        _master.OnCallbackTacticChanged();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Only an output with the block of reactions (outputs 2) has the reaction window.
        /// </summary>
        public Visibility ReactVisibility
        {
            // Looked up by absolute Index, so local and remote rows are both checked.
            get { return _model.DeviceBlockOutput2Get(Index) != null ? Visibility.Visible : Visibility.Collapsed; }
        }

        public OutViewModel(OutControl master, MirevelDeviceModel model, int index, int indexRemote)
        {
            _master = master;
            _model = model;
            Index = index;
            IndexRemote = indexRemote;
        }

        private CommonBlockOutput Output
        {
            // Not cached: each access asks the model again for the block.
            get { return _model.OutCommonBlockGet(Index, IndexRemote); }
        }

        public void Refresh()
        {
            // The Name and Tactic setters raise no PropertyChanged themselves, so the bound view
            // updates only when Refresh is called.
            OnPropertyChanged("Name");
            OnPropertyChanged("Tactic");
        }
    }
}
