/*
 * Exposes one sensor entry of the Astra configuration block to the UI. Each property reads from
 * and writes into Sensors[_num - 4] of the model's BlockDvn, and every write that goes through
 * sets IsDirty. Until ApplyViewModel supplies a model, or while BlockDvn is null, getters return 0
 * or an empty string and setters do nothing. Razdel and Rpu are held to small ranges on write,
 * while RazdelRpuClear resets both to 0.
 */
using SolteRex;

namespace TelroLio
{
    public class SlotAstraViewModel : ModuleNotifyBase
    {
        private MirevelDeviceModel _model;
        private int _num;

        public int Num { get { return _num; } }

        public int AdrLog
        {
            // Slot numbers map to sensor indexes as _num - 5 + 1, so slot 5 reads Sensors[1].
            get { return (_model == null || _model.Config.BlockDvn == null) ? 0 : _model.Config.BlockDvn.Astra.Sensors[_num - 5 + 1].AdrLog;
            }
            set
            {
                if (_model != null && _model.Config.BlockDvn != null)
                {
                    // The int is cast to byte, so in an unchecked context values above 255 wrap,
                    // for example 260 stores 4.
                    _model.Config.BlockDvn.Astra.Sensors[_num - 5 + 1].AdrLog = (byte) value;
                    _model.Config.BlockDvn.IsDirty = true;
                }
            }
        }

        public string Razdel
        {
            get { return _model == null || _model.Config.BlockDvn == null ? "" : _model.Config.BlockDvn.Astra.Sensors[_num - 5 + 1].Razdel.ToString(); }
            set
            {
                if (_model != null && _model.Config.BlockDvn != null)
                {
                    // A converted value of 0 or above 15 is replaced by 1, which keeps the stored
                    // Razdel within 1..15.
                    _model.Config.BlockDvn.Astra.Sensors[_num - 5 + 1].Razdel = value.ToByteEx(10) == 0 || value.ToByteEx(10) > 15 ? (byte) 1 : value.ToByteEx(10);
                    _model.Config.BlockDvn.IsDirty = true;
                }
            }
        }

        public string Rpu
        {
            get { return _model == null || _model.Config.BlockDvn == null ? "" : _model.Config.BlockDvn.Astra.Sensors[_num - 5 + 1].Rpu.ToString(); }
            set
            {
                if (_model != null && _model.Config.BlockDvn != null)
                {
                    // The same fallback to 1 keeps Rpu within 1..4.
                    _model.Config.BlockDvn.Astra.Sensors[_num - 5 + 1].Rpu = value.ToByteEx(10) == 0 || value.ToByteEx(10) > 4 ? (byte) 1 : value.ToByteEx(10);
                    _model.Config.BlockDvn.IsDirty = true;
                }
            }
        }

        public SlotAstraViewModel(int num)
        {
            _num = num;
        }

        public void ApplyViewModel(MirevelDeviceModel model)
        {
            _model = model;
            if (model != null)
            {
                // Assigning through the setter writes the slot number as this sensor's AdrLog and
                // marks the block dirty, but only when BlockDvn is present.
                AdrLog    = _num;
                OnPropertyChanged("AdrLog");
                OnPropertyChanged("Razdel");
                OnPropertyChanged("Rpu");
            }
        }

        public void RazdelRpuClear()
        {
            if (_model != null && _model.Config.BlockDvn != null)
            {
                // Zero is stored directly here, a value the Razdel and Rpu setters never write.
                _model.Config.BlockDvn.Astra.Sensors[_num - 5 + 1].Razdel = 0;
                _model.Config.BlockDvn.Astra.Sensors[_num - 5 + 1].Rpu = 0;
                _model.Config.BlockDvn.IsDirty = true;
            }
        }
    }
}
