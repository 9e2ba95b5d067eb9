/*
 * Shows eight user rows in a grid view and edits one user at a time through a modal card window.
 * When the Model dependency property changes, SetModel shows or hides the keys, Razdels, fire and
 * temperature columns to suit the device type and key support. It then hands the device to each
 * row's view model. Hidden columns are kept in fields and reinserted later, and the index fields
 * track where each column sits in the current column list. A left click on a row opens the card
 * filled from the device configuration and writes back the edited values.
 */
namespace SolteRex
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    #endregion

    public partial class UsersControl : UserControl
    {
        #region Private Fields

        /// <summary>
        /// This value is handed to each card window. It stays null until Init is called.
        /// </summary>
        public ReadKeyCommandHandler       _callback;
        /// <summary>
        /// Each _gvcHidden field holds a removed column, or null while that column is shown. Each
        /// _gvcIndex field is that column's position in the current column list. Removing an
        /// earlier column must therefore decrement the later indices, and reinserting it must
        /// increment them.
        /// </summary>
        private GridViewColumn _gvcHiddenRazdels;
        private int _gvcIndexRazdels;
        private GridViewColumn _gvcHiddenKeys;
        private int _gvcIndexKeys;
        private GridViewColumn _gvcHiddenFire;
        private int _gvcIndexFire;
        private GridViewColumn _gvcHiddenTemperature;
        private int _gvcIndexTemperature;
        private ObservableCollection<UsersViewModel> _usersViewModelAll;
        #endregion

        #region Properties
        public static DependencyProperty ModelProperty;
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

        public ObservableCollection<UsersViewModel> UsersViewModelAll
        {
            get
            {
                return _usersViewModelAll;
            }
        }
        #endregion

        #region Construction
        static UsersControl()
        {
            ModelProperty = DependencyProperty.Register(
                "Model", typeof(MirevelDeviceModel), typeof(UsersControl),
                new PropertyMetadata(OnModelPropertyChanged));
        }

        public UsersControl()
        {
            _callback = null;

            _usersViewModelAll = new ObservableCollection<UsersViewModel>();
            // Eight rows with indices 0 to 7 are created before InitializeComponent, so the
            // collection already exists while it runs.
            for (int i = 0; i < 8; i++)
            {
                _usersViewModelAll.Add(new UsersViewModel(i));
            }
            InitializeComponent();

            _gvcHiddenKeys = null;
            // These are the starting positions in the full column list: keys 1, Razdels 2, fire 5
            // and temperature 13. They are valid because every column starts shown.
            _gvcIndexKeys = 1;

            _gvcHiddenRazdels = null;
            _gvcIndexRazdels = 2;

            _gvcHiddenFire = null;
            _gvcIndexFire = 5;

            _gvcHiddenTemperature = null;
            _gvcIndexTemperature = 13;
        }

        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MirevelDeviceModel model = (MirevelDeviceModel)e.NewValue;
            (sender as UsersControl).SetModel(model);
        }

        private void SetModel(MirevelDeviceModel model)
        {
            if (model != null)
            {
                // The keys column comes before the other three, so removing it shifts all three
                // indices down by one. For example, hiding keys moves Razdels to 1, fire to 4 and
                // temperature to 12.
                if ((model.Config.BlockKeys != null) && (model.Config.BlockKeys.IsPrivat4KeysSupported))
                {
                    // The null check makes each insert or remove happen only once. A later model
                    // with the same support leaves the columns unchanged.
                    if (_gvcHiddenKeys != null)
                    {
                        PART_gridViewUsers.Columns.Insert(_gvcIndexKeys, _gvcHiddenKeys);
                        _gvcHiddenKeys = null;

                        _gvcIndexRazdels++;
                        _gvcIndexFire++;
                        _gvcIndexTemperature++;
                    }
                }
                else
                {
                    if (_gvcHiddenKeys == null)
                    {
                        _gvcHiddenKeys = PART_gridViewUsers.Columns[_gvcIndexKeys];
                        PART_gridViewUsers.Columns.Remove(_gvcHiddenKeys);

                        _gvcIndexRazdels--;
                        _gvcIndexFire--;
                        _gvcIndexTemperature--;
                    }
                }

                // These types show Razdels, fire and temperature. Reinsertion goes left to right,
                // so each inserted column bumps the indices of the columns after it before those
                // indices are used.
                if (model.Typ == MirevelDeviceTyp.PROTON || model.Typ == MirevelDeviceTyp.BUD1 ||
                    model.Typ == MirevelDeviceTyp.GSM5 || model.Typ == MirevelDeviceTyp.SHELEST ||
                    model.Typ == MirevelDeviceTyp.VEGA2D || model.Typ == MirevelDeviceTyp.VEGA ||
                    model.Typ == MirevelDeviceTyp.VEGAD)
                {
                    UsersColumnHeader.ToolTip = "Имя пользователя и номер его телефона, по " +
                        "которому будут проводиться оповещения. Для " +
                        "редактирования карточки пользователя нажмите " +
                        "левой кнопкой мыши";

                    if (_gvcHiddenRazdels != null)
                    {
                        PART_gridViewUsers.Columns.Insert(_gvcIndexRazdels, _gvcHiddenRazdels);
                        _gvcHiddenRazdels = null;

                        _gvcIndexFire++;
                        _gvcIndexTemperature++;
                    }
                    if (_gvcHiddenFire != null)
                    {
                        PART_gridViewUsers.Columns.Insert(_gvcIndexFire, _gvcHiddenFire);
                        _gvcHiddenFire = null;

                        _gvcIndexTemperature++;
                    }
                    if (_gvcHiddenTemperature != null)
                    {
                        PART_gridViewUsers.Columns.Insert(_gvcIndexTemperature, _gvcHiddenTemperature);
                        _gvcHiddenTemperature = null;
                    }

                }
                else
                {
                    // Other types never show Razdels. Fire is hidden only for SATURN, and
                    // temperature is shown only for the types in the last check below.
                    if (_gvcHiddenRazdels == null)
                    {
                        _gvcHiddenRazdels = PART_gridViewUsers.Columns[_gvcIndexRazdels];
                        PART_gridViewUsers.Columns.Remove(_gvcHiddenRazdels);

                        _gvcIndexFire--;
                        _gvcIndexTemperature--;
                    }

                    if (model.Typ == MirevelDeviceTyp.SATURN)
                    {
                        if (_gvcHiddenFire == null)
                        {
                            _gvcHiddenFire = PART_gridViewUsers.Columns[_gvcIndexFire];
                            PART_gridViewUsers.Columns.Remove(_gvcHiddenFire);

                            _gvcIndexTemperature--;
                        }
                    }
                    else
                    {
                        if (_gvcHiddenFire != null)
                        {
                            PART_gridViewUsers.Columns.Insert(_gvcIndexFire, _gvcHiddenFire);
                            _gvcHiddenFire = null;

                            _gvcIndexTemperature++;
                        }
                    }

                    if (model.Typ == MirevelDeviceTyp.VEGA2D || model.Typ == MirevelDeviceTyp.VEGA ||
                        model.Typ == MirevelDeviceTyp.VEGAD || model.Typ == MirevelDeviceTyp.VEGADPROFI)
                    {
                        if (_gvcHiddenTemperature != null)
                        {
                            PART_gridViewUsers.Columns.Insert(_gvcIndexTemperature, _gvcHiddenTemperature);
                            _gvcHiddenTemperature = null;
                        }
                    }
                    else
                    {
                        if (_gvcHiddenTemperature == null)
                        {
                            // Temperature is the last tracked column, so removing it needs no
                            // index adjustment.
                            _gvcHiddenTemperature = PART_gridViewUsers.Columns[_gvcIndexTemperature];
                            PART_gridViewUsers.Columns.Remove(_gvcHiddenTemperature);
                        }
                    }
                }

          
                
                // Runs only with a non-null model. Each of the eight view models is handed the new
                // device.
                for (int i = 0; i < 8; i++)
                {
                    _usersViewModelAll[i].ApplyViewModel(model);
                }
            }

            // Refresh runs even when the model is null, so the list redraws after every Model
            // change.
            PART_listView.Items.Refresh();
        }


        private void UsersInfoControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowUser wndUser = new WindowUser(_callback);

            // A sender of any other type is logged and the click is ignored.
            if (!(sender is UsersInfoControl))
            {
                Program.TraceMod(DebugLevel.HIGH, "UsersCtrl", "Ошибка параметра в функции PrivatConfigurator.UserControl::UsersInfoControl_MouseLeftButtonDown");
                return;
            }

            UsersInfoControl usersInfoControl = (UsersInfoControl)sender;
            UsersViewModel model = (UsersViewModel)usersInfoControl.DataContext;
            MirevelDeviceModel device = usersInfoControl.Model;
            // Without a device, the card is not shown and nothing is changed.
            if (device == null) return;

            // Titles are one-based, so row index 0 shows as user 1.
            wndUser.Title = "Карточка пользователя " + (model.Index + 1).ToString();
            wndUser.UserName = device.Config.BlockStrings.Users[model.Index];
            wndUser.Phone = model.Phone; 

            wndUser.Ident = device.Config.BlockRcd.Ident;

            // RomId is a new 8-byte array. It is filled from the user's key buffer only when the
            // device has a keys block.
            byte[] tmp = new byte[8];
            if (device.Config.BlockKeys != null)
                Mem.Copy(tmp, device.Config.BlockKeys.Keys[model.Index].Buffer);
            wndUser.RomId = tmp;
            wndUser.Pass = model.Pass;
            wndUser.DevTyp = device.Typ;
            wndUser.ServCode = device.Config.BlockRcd.ServiceCode;

            // The SMS-for-PCN option is shown for SHELEST when its version is unknown or
            // IsVerBelow(1, 0, 1) is false, and always for VEGA2D, VEGA and VEGAD. The checkbox
            // state is loaded only when the option is shown.
            if (device.Typ == MirevelDeviceTyp.SHELEST)
            {
                if (!device.Config.BlockRcd.IsVerKnown() || !device.Config.BlockRcd.IsVerBelow(1, 0, 1))
                {
                    wndUser.IsSmsForPcnVisible = true;
                }
            }

            if (device.Typ == MirevelDeviceTyp.VEGA2D)
            {
                wndUser.IsSmsForPcnVisible = true ;
            }

            if (device.Typ == MirevelDeviceTyp.VEGA)
            {
                wndUser.IsSmsForPcnVisible = true;
            }

            if (device.Typ == MirevelDeviceTyp.VEGAD)
            {
                wndUser.IsSmsForPcnVisible = true;
            }

            if (wndUser.IsSmsForPcnVisible)
            {
                wndUser.IsSmsForPcnChecked = model.SmsForPcn != 0;
            }


            if (device.Config.BlockKeys != null && device.Config.BlockKeys.IsPrivat4KeysSupported)
            {
                wndUser.IsFourKeysVisible = true;
                wndUser.RomIds = new List<byte[]>();

                byte[] keySave;

                // Each user has four keys stored eight slots apart. User index 2, for example,
                // uses key slots 2, 10, 18 and 26.
                for (int i = 0; i < 4; i++)
                {
                    keySave = new byte[8];
                    Mem.Copy(keySave, device.Config.BlockKeys.Keys[model.Index + i * 8].Buffer);
                    wndUser.RomIds.Add(keySave);
                }
            }

            if (device.Config.BlockUsers.IsFlags01Supported)
            {
                wndUser.IsAdminVisible = true;
                // Admin is shown as checked when bit 0 is clear, not set. Bit 1 holds the
                // operator-SMS flag and bit 2 the time-in-SMS flag.
                wndUser.IsAdminChecked = (device.Config.BlockUsers.Users[model.Index].MaskFlags & 1) == 0;

                wndUser.IsGetSMSFromOperatorVisible = true;
                wndUser.IsGetSMSFromOperatorChecked = (device.Config.BlockUsers.Users[model.Index].MaskFlags & 2) != 0;
            }

            if (device.Config.BlockUsers.IsFlagsTimeInSMSSupported)
            {
                wndUser.IsTimeInSMSVisible = true;
                wndUser.IsTimeInSMSChecked = (device.Config.BlockUsers.Users[model.Index].MaskFlags & 4) != 0;
            }

            bool? res = wndUser.ShowDialog();

            // On confirm, the name, phone, password and flags are written only when they differ
            // from the old values. Keys are always passed to KeySaveBufferAvoidDuplicates.
            if (res == true)
            {
                if (device.Config.BlockStrings.Users[model.Index] != wndUser.UserName)
                {
                    device.Config.BlockStrings.Users[model.Index] = wndUser.UserName;
                    device.Config.BlockStrings.IsDirty = true;
                }
                if (model.Phone != wndUser.Phone)
                {
                    model.Phone = wndUser.Phone;
                }

                if (wndUser.IsFourKeysVisible)
                {
                    // Key n from the window goes to slot model.Index + n * 8, the same layout used
                    // when loading.
                    int keyNumber = 0;
                    foreach (byte[] romId in wndUser.RomIds)
                    {
                        device.KeySaveBufferAvoidDuplicates(model.Index + keyNumber * 8, romId);
                        keyNumber++;
                    }
                }
                else
                {
                    device.KeySaveBufferAvoidDuplicates(model.Index, wndUser.RomId);
                }

                // An empty password, or one of four or more characters, is accepted. Lengths 1 to
                // 3 keep the old password and show an error, while the other edits still apply.
                if (wndUser.Pass.Length >= 4 || wndUser.Pass.Length == 0)
                {
                    if (model.Pass != wndUser.Pass)
                    {
                        model.Pass = wndUser.Pass;
                    }
                }
                else
                {
                    WindowMessageBox.ShowError("Пароль доступа к прибору не был изменен, должен быть не менее 4 символов");
                }

                if (wndUser.IsSmsForPcnVisible)
                {
                    if (wndUser.IsSmsForPcnChecked != (model.SmsForPcn != 0))
                    {
                        model.SmsForPcn = (byte)(wndUser.IsSmsForPcnChecked ? 1 : 0);

                        // Turning SMS-for-PCN on also clears MaskVoice. Turning it off leaves
                        // MaskVoice unchanged.
                        if (model.SmsForPcn == 1 && model.MaskVoice != 0)
                        {
                            model.MaskVoice = 0;
                        }
                    }
                }



                if (device.Config.BlockUsers.IsFlags01Supported)
                {
                    if (wndUser.IsAdminChecked != ((device.Config.BlockUsers.Users[model.Index].MaskFlags & 1) == 0))
                    {
                        // Checking admin clears bit 0 with 0xFFFE, and unchecking it sets the bit.
                        // IsDirty is raised only when the state actually changes.
                        if (wndUser.IsAdminChecked)
                            device.Config.BlockUsers.Users[model.Index].MaskFlags &= 0xFFFE;
                        else
                            device.Config.BlockUsers.Users[model.Index].MaskFlags |= 1;
                        device.Config.BlockUsers.IsDirty = true;
                    }

                    // Bits 1 and 2 are set when checked, and cleared with 0xFFFD and 0xFFFB
                    // otherwise.
                    if (wndUser.IsGetSMSFromOperatorChecked != ((device.Config.BlockUsers.Users[model.Index].MaskFlags & 2) != 0))
                    {
                        if (wndUser.IsGetSMSFromOperatorChecked)
                            device.Config.BlockUsers.Users[model.Index].MaskFlags |= 2;
                        else
                            device.Config.BlockUsers.Users[model.Index].MaskFlags &= 0xFFFD;
                        device.Config.BlockUsers.IsDirty = true;
                    }
                }

                if (device.Config.BlockUsers.IsFlagsTimeInSMSSupported)
                {
                    if (wndUser.IsTimeInSMSChecked != ((device.Config.BlockUsers.Users[model.Index].MaskFlags & 4) != 0))
                    {
                        if (wndUser.IsTimeInSMSChecked)
                            device.Config.BlockUsers.Users[model.Index].MaskFlags |= 4;
                        else
                            device.Config.BlockUsers.Users[model.Index].MaskFlags &= 0xFFFB;
                        device.Config.BlockUsers.IsDirty = true;
                    }
                }


                // Redraws the rows so the edited values show. This is skipped when the dialog is
                // cancelled.
                PART_listView.Items.Refresh();
            }

        }

        /// <summary>
        /// Card windows opened after this call receive the callback. Before it, they receive null.
        /// </summary>
        public void Init(ReadKeyCommandHandler callback)
        {
            _callback = callback;
        }
        #endregion
    }
}
