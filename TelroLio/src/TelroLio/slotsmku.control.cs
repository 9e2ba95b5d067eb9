/*
 * Edits the BlockSmku block of a device configuration: one slot-wide GEnable flag and four
 * channels, each with a mode, an enable flag, an event flag and four numeric settings.
 * SlotSmkuControl receives the model through its Model dependency property. It hands the model to
 * one SlotSmkuViewModel and to four lazily created SlotSmkuChViewModel instances, and exposes the
 * channels through an observable collection for binding. Setters write straight into the model's
 * configuration and mark BlockSmku dirty. A real channel mode change also calls back into the
 * owning control, which raises CallbackTacticChanged.
 */
#region Using directives
using SolteRex;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
#endregion


namespace TelroLio
{
    public class SlotSmkuViewModel : ModuleNotifyBase
    {
        private MirevelDeviceModel _model = null;

        /// <summary>
        /// True only when a model is applied, its BlockSmku exists and GEnable is set. Config is
        /// read directly, so an applied model needs a non-null Config.
        /// </summary>
        public bool IsGEnable
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockSmku != null) && _model.Config.BlockSmku.GEnable)
                {
                    return true;
                }
                return false;
            }

            set
            {
                if ((_model != null) && (_model.Config.BlockSmku != null))
                {
                    _model.Config.BlockSmku.GEnable = value;
                    _model.Config.BlockSmku.IsDirty = true;
                }
            }
        }

        public SlotSmkuViewModel()
            : base()
        {

        }

        public void ApplyViewModel(MirevelDeviceModel model)
        {
            // The model is stored even when null, and IsGEnable then reads as false. Only a
            // non-null model triggers the refresh notification.
            _model = model;
            if (model != null)
            {
                OnPropertyChanged("IsGEnable");
            }
        }
    }

    /// <summary>
    /// View model for one channel row. _index selects the entry in BlockSmku.Channels that every
    /// property reads and writes, so the channel array needs at least _index + 1 entries.
    /// </summary>
    public class SlotSmkuChViewModel : ModuleNotifyBase
    {
        private SlotSmkuControl _hostObj;
        private MirevelDeviceModel _model = null;

        private int _index;
        public int Index
        {
            get
            {
                return _index;
            }
        }

        /// <summary>
        /// One-based label for display: channel index 0 shows as 1 and index 3 as 4.
        /// </summary>
        public int Number
        {
            get
            {
                return _index + 1;
            }
        }

        public string Mode
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockSmku != null))
                {
					// The enum is shown through its Attributes.ToText text, the same texts that
					// fill ModeItems, so the selected item and this getter agree.
					return Attributes.ToText(_model.Config.BlockSmku.Channels[_index].Mode);
                }
                return "";
            }

            set
            {
                if ((_model != null) && (value != null) && (_model.Config.BlockSmku != null))
                {
					MirevelChannelModeSmku mode;
					// The incoming text is matched against the ToText strings of the two modes.
					// Any other text returns without touching the channel or the dirty flag.
					if (value == Attributes.ToText(MirevelChannelModeSmku.Unipolar))
					{
						mode = MirevelChannelModeSmku.Unipolar;
					}
					else if (value == Attributes.ToText(MirevelChannelModeSmku.Bipolar))
					{
						mode = MirevelChannelModeSmku.Bipolar;
					}
					else
					{
						return;
					}

					// The write, the dirty flag and the host callback happen only on an actual
					// change, so reselecting the current mode raises no CallbackTacticChanged.
					if (_model.Config.BlockSmku.Channels[_index].Mode != mode)
					{
						_model.Config.BlockSmku.Channels[_index].Mode = mode;
						_model.Config.BlockSmku.IsDirty = true;

                        _hostObj.OnCallbackTacticChanged();
                    }
                }
            }
        }

        private List<string> _modeItems;
        public List<string> ModeItems
        {
            get
            {
                return _modeItems;
            }
        }

        public string Enable
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockSmku != null))
				{
					// The flag is shown as one of the two fixed texts in EnableItems: false gives
					// "Выключен" and true gives "Включен".
					if (!_model.Config.BlockSmku.Channels[_index].Enable)
					{ 
						return "Выключен";
					}
					return "Включен";
				}
                return "";
            }

            set
            {
                if ((_model != null) && (value != null) && (_model.Config.BlockSmku != null))
                {
					// Only the exact texts listed in EnableItems change the flag.
					if (value == "Включен")
					{
						_model.Config.BlockSmku.Channels[_index].Enable = true; 
					}
					else if (value == "Выключен")
					{
						_model.Config.BlockSmku.Channels[_index].Enable = false;
					}
					_model.Config.BlockSmku.IsDirty = true;
                }
            }
        }

        private List<string> _enableItems;
        public List<string> EnableItems
        {
            get
            {
                return _enableItems;
            }
        }

		public string Event
		{
			get
			{
				if ((_model != null) && (_model.Config.BlockSmku != null))
				{
					if (!_model.Config.BlockSmku.Channels[_index].Event)
					{
						return "Не формировать";
					}
					return "Формировать";
				}
				return "";
			}

			set
			{
				if ((_model != null) && (value != null) && (_model.Config.BlockSmku != null))
				{
					// Same pattern as Enable: "Формировать" sets Event and "Не формировать" clears
					// it, matching the entries of EventItems.
					if (value == "Формировать")
					{
						_model.Config.BlockSmku.Channels[_index].Event = true;
					}
					else if (value == "Не формировать")
					{
						_model.Config.BlockSmku.Channels[_index].Event = false;
					}
					_model.Config.BlockSmku.IsDirty = true;
				}
			}
		}

		private List<string> _eventItems;
		public List<string> EventItems
		{
			get
			{
				return _eventItems;
			}
		}

		public string FactorK
		{
			get
			{
				if ((_model != null) && (_model.Config.BlockSmku != null))
				{
					// Formatted with three decimals and any dot replaced by a comma, so 2.5
					// becomes "2.500" and then "2,500". Under a culture whose separator is already
					// a comma, the Replace changes nothing. Text typed back is converted with
					// ToFloatEx.
					return _model.Config.BlockSmku.Channels[_index].FactorK.ToString("F3").Replace(".", ",");
				}
				return "";
			}

			set
			{
				if ((_model != null) && (value != null) && (_model.Config.BlockSmku != null))
				{					
					_model.Config.BlockSmku.Channels[_index].FactorK = value.ToFloatEx();
					_model.Config.BlockSmku.IsDirty = true;
				}
			}
		}

        public string FactorB
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockSmku != null))
                {
                    // FactorB, High and Low use the same three-decimal, comma-separated text as
                    // FactorK.
                    return _model.Config.BlockSmku.Channels[_index].FactorB.ToString("F3").Replace(".", ",");
                }
                return "";
            }

            set
            {
                if ((_model != null) && (value != null) && (_model.Config.BlockSmku != null))
                {
                    _model.Config.BlockSmku.Channels[_index].FactorB = value.ToFloatEx();
                    _model.Config.BlockSmku.IsDirty = true;
                }
            }
        }

        public string High
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockSmku != null))
                {
                    return _model.Config.BlockSmku.Channels[_index].High.ToString("F3").Replace(".", ",");
                }
                return "";
            }

            set
            {
                if ((_model != null) && (value != null) && (_model.Config.BlockSmku != null))
                {
                    _model.Config.BlockSmku.Channels[_index].High = value.ToFloatEx();
                    _model.Config.BlockSmku.IsDirty = true;
                }
            }
        }

        public string Low
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockSmku != null))
                {
                    return _model.Config.BlockSmku.Channels[_index].Low.ToString("F3").Replace(".", ",");
                }
                return "";
            }

            set
            {
                if ((_model != null) && (value != null) && (_model.Config.BlockSmku != null))
                {
                    _model.Config.BlockSmku.Channels[_index].Low = value.ToFloatEx();
                    _model.Config.BlockSmku.IsDirty = true;
                }
            }
        }

		/// <summary>
		/// The host is kept so the Mode setter can notify the owning control. The three option
		/// lists are built once per channel, and their entries are the same texts the getters
		/// return.
		/// </summary>
		public SlotSmkuChViewModel(SlotSmkuControl hostObj, int index)
            : base()
        {
            _hostObj = hostObj;
            _index = index;

			_modeItems = new List<string>();
			_modeItems.Add(Attributes.ToText(MirevelChannelModeSmku.Unipolar));
			_modeItems.Add(Attributes.ToText(MirevelChannelModeSmku.Bipolar));

			_enableItems = new List<string>();
			_enableItems.Add("Выключен");
			_enableItems.Add("Включен");

			_eventItems = new List<string>();
			_eventItems.Add("Не формировать");
			_eventItems.Add("Формировать");
        }

        public void ApplyViewModel(MirevelDeviceModel model)
        {
            _model = model;
            // Only Mode is announced here. The other channel properties are read when the control
            // re-adds this row to its bound collection after applying the model.
            if (model != null)
            {
                OnPropertyChanged("Mode");
            }
        }
    }

	public partial class SlotSmkuControl : UserControl
    {
        #region Public Properties

        /// <summary>
        /// Setting Model runs OnModelPropertyChanged, which rebuilds the channel rows from the new
        /// value.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            "Model",
            typeof(MirevelDeviceModel),
            typeof(SlotSmkuControl),
            new PropertyMetadata(new PropertyChangedCallback(OnModelPropertyChanged))
            );
        public MirevelDeviceModel Model
        {
            get
            {
                return (MirevelDeviceModel)GetValue(ModelProperty);
            }
            set
            {
                SetValue(ModelProperty, value);
            }
        }
		#endregion

		#region Public Events
        public event OutControlTacticChangedHandler CallbackTacticChanged;
		#endregion

		#region Private Fields		
        /// <summary>
        /// Cache of the four channel view models, indexed by channel. Entries are created on the
        /// first non-null model and reused for later models, while _smkuChViewModelColl is the
        /// bound list refilled from this cache.
        /// </summary>
        private SlotSmkuChViewModel[] _smkuChViewModelAll;
        private ObservableCollection<SlotSmkuChViewModel> _smkuChViewModelColl;

        public static readonly DependencyProperty SmkuVMProperty = DependencyProperty.Register(
            "SmkuVM",
            typeof(SlotSmkuViewModel),
            typeof(SlotSmkuControl)
            );
        public SlotSmkuViewModel SmkuVM
        {
            get
            {
                return (SlotSmkuViewModel)GetValue(SmkuVMProperty);
            }
            set
            {
                SetValue(SmkuVMProperty, value);
            }
        }

        public ObservableCollection<SlotSmkuChViewModel> SmkuChViewModelColl
        {
            get
            {
                return _smkuChViewModelColl;
            }
        }
        #endregion

        #region Construction and Initialization
		public SlotSmkuControl()
		{
            _smkuChViewModelColl = new ObservableCollection<SlotSmkuChViewModel>();
            _smkuChViewModelAll = new SlotSmkuChViewModel[4];
            // SmkuVM is assigned before InitializeComponent, and DataContext is the control
            // itself, so bindings in the markup resolve their paths against this instance's
            // properties.
            SmkuVM = new SlotSmkuViewModel();

            this.InitializeComponent();
            this.DataContext = this;
		}

        static SlotSmkuControl()
        {
        }

        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MirevelDeviceModel model = (MirevelDeviceModel)e.NewValue;
            (sender as SlotSmkuControl).SetModel(model);
        }

        /// <summary>
        /// Вносит в конфигурирующую панель информацию из model
        /// </summary>
        private void SetModel(MirevelDeviceModel model)
        {
            // The bound collection is emptied first, so a null model shows no channels. In that
            // case ApplyViewModel is skipped, and SmkuVM and the cached channels keep their
            // previous model.
            _smkuChViewModelColl.Clear();
            if (model != null)
            {
                SmkuVM.ApplyViewModel(model);

                // Exactly four channels, 0 to 3, are built. Each one gets the model before it is
                // added, so the row reads the new configuration when it appears.
                for (int i = 0; i < 4; i++)
                {
                    if (_smkuChViewModelAll[i] == null)
                    {
                        _smkuChViewModelAll[i] = new SlotSmkuChViewModel(this, i);
                    }
                    _smkuChViewModelAll[i].ApplyViewModel(model);
                    _smkuChViewModelColl.Add(_smkuChViewModelAll[i]);
                }
            }
        }

        /// <summary>
        /// Called by a channel's Mode setter after a real mode change. The event is passed this
        /// control and is skipped when nothing has subscribed.
        /// </summary>
        public void OnCallbackTacticChanged()
        {
            if (CallbackTacticChanged != null)
            {
                CallbackTacticChanged(this);
            }
        }
        #endregion
    }
}
