using System.Windows;

namespace SolteRex
{
    /// <summary>
    /// Строка монитора выходов: номер, имя и состояние одного выхода по диагностике прибора.
    /// </summary>
    public class MonitorOutViewModel : ModuleNotifyBase
    {
        private readonly int _index;
        private MirevelDeviceModel _model;
        private int _indexRemote;

        /// <summary>
        /// One-based output number as the monitor lists it.
        /// </summary>
        public string Number
        {
            get { return (_index + 1).ToString(); }
        }

        public string Name
        {
            get
            {
                if (_model == null)
                    return "";
                CommonBlockOutput output = _model.OutCommonBlockGet(_index, _indexRemote);
                return output == null ? "" : output.Name;
            }
        }

        /// <summary>
        /// The outputs diag block lists wired outputs first and radio outputs after them, so the
        /// pool index is the diag slot. "---" until the block has been read.
        /// </summary>
        public string State
        {
            get
            {
                if (_model == null || _model.Diag.BlockOutputs == null || !_model.Diag.BlockOutputs.IsReadAtLeastOnce)
                    return "---";
                return _model.Diag.BlockOutputs.IsOn[_index] ? "Включен" : "Выключен";
            }
        }

        public MonitorOutViewModel(int index)
        {
            _index = index;
            _indexRemote = -1;
        }

        /// <summary>
        /// indexRemote -1 is a local output; otherwise the position among the remote outputs.
        /// An extension device's outputs are remote ones of the model, so the flag changes
        /// nothing here.
        /// </summary>
        public void ApplyViewModel(MirevelDeviceModel model, bool isForExtensionDevice, int indexRemote)
        {
            _model = model;
            _indexRemote = indexRemote;
            OnPropertyChanged("Name");
            OnPropertyChanged("State");
        }
    }
}
