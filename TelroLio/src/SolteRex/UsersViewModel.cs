namespace SolteRex
{
    /// <summary>
    /// Строка вкладки "Пользователи": один из восьми пользователей прибора (блок пользователей и
    /// имя из блока строк).
    /// </summary>
    public class UsersViewModel : ModuleNotifyBase
    {
        private readonly int _index;
        private MirevelDeviceModel _model;

        /// <summary>
        /// Zero-based user number.
        /// </summary>
        public int Index
        {
            get { return _index; }
        }

        public string UserName
        {
            get
            {
                if (_model == null || _model.Config.BlockStrings == null)
                    return "";
                return _model.Config.BlockStrings.Users[_index];
            }
        }

        public string Phone
        {
            get { return User == null ? "" : User.Phone; }
            set
            {
                if (User == null || User.Phone == value)
                    return;
                User.Phone = value;
                _model.Config.BlockUsers.IsDirty = true;
                OnPropertyChanged("Phone");
            }
        }

        public string Pass
        {
            get { return User == null ? "" : User.Pass; }
            set
            {
                if (User == null || User.Pass == value)
                    return;
                User.Pass = value;
                _model.Config.BlockUsers.IsDirty = true;
            }
        }

        /// <summary>
        /// 1 - the user's SMS go to the monitoring station (PCN), 0 - to the user.
        /// </summary>
        public byte SmsForPcn
        {
            get { return User == null ? (byte)0 : User.SmsForPcn; }
            set
            {
                if (User == null || User.SmsForPcn == value)
                    return;
                User.SmsForPcn = value;
                _model.Config.BlockUsers.IsDirty = true;
            }
        }

        /// <summary>
        /// Events the user is called about by voice, one bit per event kind.
        /// </summary>
        public uint MaskVoice
        {
            get { return User == null ? 0 : User.MaskVoice; }
            set
            {
                if (User == null || User.MaskVoice == value)
                    return;
                User.MaskVoice = value;
                _model.Config.BlockUsers.IsDirty = true;
                OnPropertyChanged("MaskVoice");
            }
        }

        /// <summary>
        /// Events the user gets an SMS about, one bit per event kind.
        /// </summary>
        public uint MaskSms
        {
            get { return User == null ? 0 : User.MaskSms; }
            set
            {
                if (User == null || User.MaskSms == value)
                    return;
                User.MaskSms = value;
                _model.Config.BlockUsers.IsDirty = true;
                OnPropertyChanged("MaskSms");
            }
        }

        /// <summary>
        /// The user's partitions: partition n is bit n-1.
        /// </summary>
        public uint MaskRazdel
        {
            get { return User == null ? 0 : User.MaskRazdel; }
            set
            {
                if (User == null || User.MaskRazdel == value)
                    return;
                User.MaskRazdel = value;
                _model.Config.BlockUsers.IsDirty = true;
                OnPropertyChanged("MaskRazdel");
            }
        }

        public UsersViewModel(int index)
        {
            _index = index;
        }

        public void ApplyViewModel(MirevelDeviceModel model)
        {
            _model = model;
            OnPropertyChanged("UserName");
            OnPropertyChanged("Phone");
            OnPropertyChanged("MaskVoice");
            OnPropertyChanged("MaskSms");
            OnPropertyChanged("MaskRazdel");
        }

        private DeviceBlockUser User
        {
            get
            {
                if (_model == null || _model.Config.BlockUsers == null)
                    return null;
                return _model.Config.BlockUsers.Users[_index];
            }
        }
    }
}
