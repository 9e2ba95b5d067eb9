using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using Microsoft.Win32;

namespace SolteRex
{
    /// <summary>
    /// Запись программы прибора (файл *.sbin) по протоколу XMODEM через RS-232 адаптер.
    /// </summary>
    public partial class WindowWriteSbin : Window
    {
        private readonly MirevelDeviceModel _model;
        private readonly int _addr;
        private bool _isWriting;

        /// <param name="model">Прибор, через порт которого идёт запись</param>
        /// <param name="addr">Адрес устройства за прибором; 0 - сам прибор</param>
        /// <param name="desc">Название устройства в заголовке; пусто - тип прибора</param>
        public WindowWriteSbin(MirevelDeviceModel model, int addr, string desc)
        {
            InitializeComponent();
            Owner = Program.CurrentWindow;
            ShowInTaskbar = false;
            _model = model;
            _addr = addr;
            Title = Application.Current.FindResource("controllerSoftware").ToString() + ": " +
                (desc != "" ? desc : MirevelDevices.GetDesc(model.Typ));
            PART_textBoxPath.Text = Program.Config.SbinPath ?? "";
        }

        private void PART_buttonBrowse_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog();
            dlg.Filter = Application.Current.FindResource("controllerSoftware").ToString() + " (*.sbin;*.sbinx)|*.sbin;*.sbinx|" +
                Application.Current.FindResource("docsAll").ToString() + " (*.*)|*.*";
            dlg.Title = Application.Current.FindResource("selectSbinFile").ToString();
            if (File.Exists(PART_textBoxPath.Text))
                dlg.InitialDirectory = Path.GetDirectoryName(PART_textBoxPath.Text);
            if (dlg.ShowDialog(this) == true)
                PART_textBoxPath.Text = dlg.FileName;
        }

        private void PART_buttonWrite_Click(object sender, RoutedEventArgs e)
        {
            string path = PART_textBoxPath.Text;
            if (!File.Exists(path))
            {
                WindowMessageBox.ShowError(Application.Current.FindResource("enterPathSelectSbinFile").ToString());
                return;
            }
            MirevelDeviceConnect connect = _model.GetDeviceConnectXmodem(null);
            if (connect == null)
            {
                WindowMessageBox.ShowError(_model.GetDeviceConnectNullReason());
                return;
            }
            Program.Config.SbinPath = path;
            byte[] sbin = File.ReadAllBytes(path);

            _isWriting = true;
            PART_buttonWrite.IsEnabled = false;
            PART_buttonBrowse.IsEnabled = false;
            PART_buttonClose.IsEnabled = false;
            // Progress<T>, созданный в потоке окна, передаёт ход записи в этот поток.
            var progress = new Progress<WriteSbinStatus>(status =>
            {
                PART_progressBar.Value = status.Progress;
                PART_textBlockStatus.Text = status.Message;
            });
            var thread = new Thread(() =>
            {
                bool ok = connect.XmodemWrite(_addr, sbin, progress);
                Dispatcher.Invoke(() => OnWriteFinished(ok, ok ? "" : connect.LastError.Message));
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private void OnWriteFinished(bool ok, string error)
        {
            _isWriting = false;
            PART_buttonWrite.IsEnabled = true;
            PART_buttonBrowse.IsEnabled = true;
            PART_buttonClose.IsEnabled = true;
            if (ok)
            {
                PART_progressBar.Value = 100;
                WindowMessageBox.ShowInformation(Application.Current.FindResource("updWarnReboot2").ToString());
            }
            else
            {
                PART_textBlockStatus.Text = error;
                WindowMessageBox.ShowError(error);
            }
        }

        /// <summary>
        /// Пока идёт запись, окно не закрывается: прерванная передача оставляет прибор без программы.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = _isWriting;
        }
    }
}
