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
            // Progress<T>, созданный в потоке окна, передаёт ход записи в этот поток.
            var progress = new Progress<WriteSbinStatus>(status =>
            {
                PART_progressBar.Value = status.Progress;
                PART_textBlockStatus.Text = status.Message;
            });
            string error = StartWrite(_model, _addr, path, progress, OnWriteFinished);
            if (error != null)
            {
                WindowMessageBox.ShowError(error);
                return;
            }
            Program.Config.SbinPath = path;

            _isWriting = true;
            PART_buttonWrite.IsEnabled = false;
            PART_buttonBrowse.IsEnabled = false;
            PART_buttonClose.IsEnabled = false;
        }

        /// <summary>
        /// Запись файла path в отдельном потоке (так же пишет и задание "Обновление ПО");
        /// finished получает итог и текст ошибки в потоке интерфейса. Возвращает причину, по
        /// которой запись не началась (нет файла, нет связи), или null.
        /// </summary>
        internal static string StartWrite(MirevelDeviceModel model, int addr, string path, IProgress<WriteSbinStatus> progress, Action<bool, string> finished)
        {
            if (!File.Exists(path))
                return Application.Current.FindResource("enterPathSelectSbinFile").ToString();
            MirevelDeviceConnect connect = model.GetDeviceConnectXmodem(null);
            if (connect == null)
                return model.GetDeviceConnectNullReason();
            byte[] sbin = File.ReadAllBytes(path);
            var thread = new Thread(() =>
            {
                bool ok = connect.XmodemWrite(addr, sbin, progress);
                Application.Current.Dispatcher.Invoke(() => finished(ok, ok ? "" : connect.LastError.Message));
            });
            thread.IsBackground = true;
            thread.Start();
            return null;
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
