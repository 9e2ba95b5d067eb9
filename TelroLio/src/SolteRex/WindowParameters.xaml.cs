/*
 * Edits a device model's object name, dial-up phone number, communication password and serial
 * number in a modal dialog owned by the program's current window. Window_Loaded copies values from
 * the MirevelDeviceModel into the text boxes and collapses the panels the device does not support.
 * The password and serial buttons validate their input, ask for confirmation, raise a request flag
 * and put the new value on the model, then call SaveUIParams and set DialogResult, which closes
 * the window. The OK button only saves. The two read-only properties report afterwards which
 * device write was requested.
 */
using System.Windows;
using System.Windows.Controls;

namespace SolteRex
{
    /// <summary>
    /// Окно параметров для настройки в различном виде устройств, их наличие зависит от исполнения прибора.
    /// </summary>
    public partial class WindowParameters : Window
    {
        /// <summary>
        /// Set only by the password button after confirmation; while it is true, SaveUIParams
        /// leaves the model's current password alone.
        /// </summary>
        private bool _linkPassWriteRequest;
        /// <summary>
        /// Set by both the serial write button and the serial restore button, so on its own it does
        /// not tell which of the two was chosen.
        /// </summary>
        private bool _serialWriteRequest;
        private MirevelDeviceModel _model;

        /// <summary>
        /// Запрос записи нового кода
        /// </summary>
        public bool LinkPassWriteRequest { get { return _linkPassWriteRequest; } }

        /// <summary>
        /// Запрос записи нового серийного номера
        /// </summary>
        public bool SerialWriteRequest { get { return _serialWriteRequest; } }

        /// <summary>
        /// Конструктор
        /// </summary>
        public WindowParameters(MirevelDeviceModel model)
        {
            // Both request flags start cleared, so a dialog closed through OK reports no device
            // write.
            _model = model;
            _linkPassWriteRequest = false;
            _serialWriteRequest = false;
            InitializeComponent();
            // Owning the dialog by the current window keeps it above that window; with
            // ShowInTaskbar off it gets no taskbar button of its own.
            Owner = Program.CurrentWindow;
            ShowInTaskbar = false;
        }

        /// <summary>
        /// Загрузка окна
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PART_textBoxObjName.Text = _model.ObjName;
            PART_textBoxPhone.Text = _model.TelNum;
            // When passwords are not supported, the whole password panel is collapsed, and
            // SaveUIParams skips the password as well.
            if (_model.LinkPassIsSupported() == true)
            {
                PART_textBoxLinkPass.Text = _model.LinkPassGet();
            }
            else
            {
                PART_stackPanelPass.Visibility = System.Windows.Visibility.Collapsed;
            }

            // The data channel panel is hidden for the Mirai_FULL type only; every other type
            // shows it.
            if (_model.Typ == MirevelDeviceTyp.Mirai_FULL)
            {
                PART_stackPanelDataCh.Visibility = System.Windows.Visibility.Collapsed;
            }

            // проверяем доступен ли серийный номер
            if ((_model.Config.BlockSn != null)&&(_model.Config.BlockSn.IsSupportedByFirmware))
            {
                // непрочитано
                if (_model.Config.BlockSn.NativeDeviceSerial == 0)
                {
                    // A native serial of 0 is treated as an unread configuration. The box shows
                    // the model's Serial read-only, both serial buttons are hidden and the label
                    // explains why.
                    PART_textBoxSn.Text = _model.Serial.ToString();
                    PART_textBoxSn.IsEnabled = false;
                    PART_buttonSnWrite.Visibility = System.Windows.Visibility.Collapsed;
                    PART_buttonSnRestore.Visibility = System.Windows.Visibility.Collapsed;
                    PART_labelNotBeenRead.Content = Application.Current.FindResource("numberConfigurationNotRead").ToString();
                }
                else
                {
                    PART_labelNotBeenRead.Visibility = System.Windows.Visibility.Collapsed;
                    // The restore tooltip appends the factory serial to the localized text, for
                    // example ': 1234' when NativeDeviceSerial is 1234.
                    PART_buttonSnRestore.ToolTip = Application.Current.FindResource("restoreDeviceSerialNumber").ToString() + ": " + _model.Config.BlockSn.NativeDeviceSerial;

                    // есть новый
                    if (_model.Config.BlockSn.DeviceSerial != 0)
                    {
                        // A non-zero DeviceSerial is treated as a replacement serial and is what
                        // the box shows.
                        PART_textBoxSn.Text = _model.Config.BlockSn.DeviceSerial.ToString();
                    }
                    // нету нового
                    else
                    {
                        // Without a replacement, the box shows the factory serial, and restore is
                        // disabled because the device already uses that serial.
                        PART_textBoxSn.Text = _model.Config.BlockSn.NativeDeviceSerial.ToString();
                        PART_buttonSnRestore.IsEnabled = false;
                    }
                }

                
            }
            else
            {
                // A missing BlockSn, or one the firmware does not support, hides the serial panel
                // entirely.
                PART_stackPanelSn.Visibility = System.Windows.Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Записать новый код
        /// </summary>
        private void buttonLinkPassWrite_Click(object sender, RoutedEventArgs e)
        {
            // The password must be 2 to 8 characters long; on either failure a warning is shown
            // and nothing on the model changes.
            if (PART_textBoxLinkPass.Text.Length > 8)
            {
                WindowMessageBox.ShowWarning(Application.Current.FindResource("strLenExeeded").ToString() + ": 8, '" + Application.Current.FindResource("communicationPassword").ToString() + "'.\n" + Application.Current.FindResource("paramUnableToSave").ToString());
                return;
            }
            if (PART_textBoxLinkPass.Text.Length < 2)
            {
                WindowMessageBox.ShowWarning(Application.Current.FindResource("strLen").ToString() + " '" + Application.Current.FindResource("communicationPassword").ToString() + "' " + Application.Current.FindResource("strLen2").ToString() + ".\n" + Application.Current.FindResource("paramUnableToSave").ToString());
                return;
            }
            var msg = Application.Current.FindResource("afterChangingPassword").ToString() + "\n" + Application.Current.FindResource("writeDownPasswordCommunication");
            // Over TCP/IP the confirmation adds two numbered steps, changing the communication
            // password and rebooting the device, before the reminder to note the password.
            if (_model.ConnectTyp == DeviceConnectTyp.tcpip)
            {
                msg = Application.Current.FindResource("afterChangingPassword").ToString() + "\n\n" + Application.Current.FindResource("afterOperationYouMust").ToString() + ":\n" +
                            "1. " + Application.Current.FindResource("changeCommunicationPassword").ToString() + "\n" +
                            "2. " + Application.Current.FindResource("rebootDevice").ToString() + "\n\n" +
                            Application.Current.FindResource("writeDownPasswordCommunication").ToString();
            }
            if (WindowMessageBox.ShowQuestion(msg) == MessageBoxResult.Yes)
            {
                // The flag is raised before SaveUIParams, so its password branch is skipped and
                // LinkPassSet is not called with the new text. The new value travels in
                // LinkPassNew instead.
                _linkPassWriteRequest = true;
                _model.LinkPassNew = PART_textBoxLinkPass.Text;
                SaveUIParams();
                DialogResult = true;
            }
        }

        /// <summary>
        /// Записать новый серийный номер
        /// </summary>
        private void PART_buttonSnWrite_Click(object sender, RoutedEventArgs e)
        {
            // проверка
            var number = ExtensionString.ToUInt32Ex(PART_textBoxSn.Text);
            // Only 1 to 9999 is accepted; for example, '12345' gives 12345 and is rejected with
            // the range warning.
            if ((number < 1) || (number > 9999))
            {
                WindowMessageBox.ShowWarning(Application.Current.FindResource("snOutOfRange").ToString() + " 1 - " + 9999.ToString() + ".\n" + Application.Current.FindResource("paramUnableToSave").ToString());
                return;
            }
            // Entering the factory serial is refused here; going back to it is the restore
            // button's job.
            if (number == _model.Config.BlockSn.NativeDeviceSerial)
            {
                WindowMessageBox.ShowWarning(Application.Current.FindResource("snSame").ToString() + ".\n" + Application.Current.FindResource("paramUnableToSave").ToString());
                return;
            }

            if (WindowMessageBox.ShowQuestion(Application.Current.FindResource("snAfterChange").ToString() + " " + _model.Serial + " -> " +
                                                number + " (" +
                                                Application.Current.FindResource("snPlant").ToString() + " " + _model.Config.BlockSn.NativeDeviceSerial + ") " + 
                                                Application.Current.FindResource("snUnavailable").ToString() + ".\n" +
                                                Application.Current.FindResource("snIsWriteNew").ToString()) == MessageBoxResult.Yes)
            {
                _serialWriteRequest = true;
                // The model gets the number in SerialNew, and the dialog closes with the serial
                // request flag set.
                _model.SerialNew = number;
                SaveUIParams();
                DialogResult = true;
            }
        }

        /// <summary>
        /// Восстановить заводской серийный номер
        /// </summary>
        private void PART_buttonSnRestore_Click(object sender, RoutedEventArgs e)
        {
            if (WindowMessageBox.ShowQuestion(Application.Current.FindResource("snAfterPlant").ToString() + " " + _model.Serial + " -> " +
                                                _model.Config.BlockSn.NativeDeviceSerial + " " + Application.Current.FindResource("snUnavailable").ToString() + ".\n" +
                                                Application.Current.FindResource("snIsWritePlant").ToString()) == MessageBoxResult.Yes)
            {
                _serialWriteRequest = true;
                // 0 is the same value that Window_Loaded reads from DeviceSerial as having no
                // replacement serial.
                _model.SerialNew = 0;
                SaveUIParams();
                DialogResult = true;
            }
        }

        /// <summary>
        /// Кнопка Ок
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // OK stores the edited fields without raising either request flag. DialogResult is set
            // even if SaveUIParams warned about a field.
            SaveUIParams();
            DialogResult = true;
        }

        /// <summary>
        /// Сохранить параметры интерфейса
        /// </summary>
        private void SaveUIParams()
        {
            // Each field is checked on its own. An object name over 128 characters gets a warning
            // and the model keeps its old name, but the phone number and password are still
            // processed.
            if (PART_textBoxObjName.Text.Length > 128)
            {
                WindowMessageBox.ShowWarning(Application.Current.FindResource("strLenExeeded").ToString() + ": 128, '" + Application.Current.FindResource("objectName").ToString() + "'.\n" + Application.Current.FindResource("paramUnableToSave").ToString());
            }
            else
            {
                _model.ObjName = PART_textBoxObjName.Text;
            }

            // The phone number limit is 30 characters, handled the same way as the name.
            if (PART_textBoxPhone.Text.Length > 30)
            {
                WindowMessageBox.ShowWarning(Application.Current.FindResource("strLenExeeded").ToString() + ": 30, '" + Application.Current.FindResource("phoneNumberDialingDATA").ToString() + "'.\n" + Application.Current.FindResource("paramUnableToSave").ToString());
            }
            else
            {
                _model.TelNum = PART_textBoxPhone.Text;
            }
            if (_model.LinkPassIsSupported() == true)
            {
                // With a password write pending, the text has already gone to LinkPassNew. Only an
                // ordinary edit is stored here, and it is checked only against the 8-character
                // upper limit, not the 2-character minimum of the write button.
                if (_linkPassWriteRequest == false)
                {
                    if (PART_textBoxLinkPass.Text.Length > 8)
                    {
                        WindowMessageBox.ShowWarning(Application.Current.FindResource("strLenExeeded").ToString() + ": 8, '" + Application.Current.FindResource("communicationPassword").ToString() + "'.\n" + Application.Current.FindResource("paramUnableToSave").ToString());
                        return;
                    }
                    _model.LinkPassSet(PART_textBoxLinkPass.Text);
                }
            }
        }
    }
}
