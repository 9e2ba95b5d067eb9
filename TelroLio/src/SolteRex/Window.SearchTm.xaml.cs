/*
 * Shows a wait window while a background thread polls a connected panel until a key is presented,
 * then hands that key back to the caller. Loading the window starts the thread, and ExecuteThread
 * does the device work. It picks which model to address, takes that model's lock, and loops
 * reading either a service block (when DeviceSti is set) or the diagnostic touch block. When the
 * loop ends it disconnects and releases its locks. Status strings come back through the thread
 * callback into labelStatus. When the thread finishes, OnThreadFinished closes the window only if
 * TmKey was filled, and callers then read TmKey, TmErr and AllComplete.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Threading;

using SLibX;

using SolteRex.Hid.Mirevel;


namespace SolteRex
{
    /// <summary>
    /// Окно поиска ID ключа.
    /// </summary>
    public partial class WindowSearchTm : Window
    {
        /// <summary>
        /// Null whenever no search thread is running; StartThread and StopThread test it so a
        /// thread is never started twice or stopped twice.
        /// </summary>
        private ModuleThreadBase _thread;
        private MirevelDeviceModel _model;                                  // Базовая модель экрана Miraj.
        /// <summary>
        /// Kept across loop passes and handed back to GetDeviceConnect so an existing connection
        /// can be reused; the cleanup after the loop works on whatever it last held.
        /// </summary>
        private MirevelDeviceConnect _device;                               // Подключенное устройство.
        /// <summary>
        /// Set to true only by OnThreadFinished after a key was obtained; ExecuteThread and the
        /// Escape handler reset it to false.
        /// </summary>
        private bool _allComplete;                                        // True, если чтение выполнено без ошибок.

        /// <summary>
        /// Содержит найденный ключ с самым высоким уровнем.
        /// </summary>
        public byte[] TmKey { get; set; }

        /// <summary>
        /// Text of the last connection or read error seen by the thread, cleared to empty whenever
        /// a read succeeds, so the caller can show why no key was found.
        /// </summary>
        public string TmErr { get; set; }

        /// <summary>
        /// Признак, что чтение ID всех панелей успешно выполнено.
        /// </summary>
        public bool AllComplete
        {
            get { return _allComplete; }
        }

        public WindowSearchTm(MirevelDeviceModel model)
        {
            _thread = null;
            _allComplete = false;

            TmKey = null;
            TmErr = "";

            _model = model;
            _device = null;

            InitializeComponent();
            Owner = Program.CurrentWindow;
            ShowInTaskbar = false;

            DataContext = this;
        }

        #region Управление окном.

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            StartThread();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stopping on close lets the polling loop, which checks the interrupt on every pass,
            // end and release the device even when the user closes the window mid-search.
            StopThread();
        }

        private void StartThread()
        {
            if (_thread == null)
            {
                _thread = new ModuleThreadBase("SearchTm", ExecuteThread);
                _thread.Finished += OnThreadFinished;
                _thread.Callback += OnThreadCallback;
                _thread.StartThread(Thread.CurrentThread.CurrentUICulture);

                progressBarSearch.IsIndeterminate = true;
                labelResult.Content = Application.Current.FindResource("ekeyTouch").ToString();
            }
        }

        private void StopThread()
        {
            if (_thread != null) 
            {
                // Unsubscribing first keeps a Finished raised by the stopped thread from reaching
                // OnThreadFinished, which would set AllComplete and call Close for a search that
                // was cancelled.
                _thread.Finished -= OnThreadFinished;
                _thread.StopThread();
                _thread = null;

                progressBarSearch.IsIndeterminate = false;
                labelResult.Content = Application.Current.FindResource("ekeyNotRead").ToString();
            }
        }

        void OnThreadCallback(object sender, object data)
        {
            // Non-string data is ignored; every status raised by ExecuteThread is a string,
            // including the empty one that clears the label.
            string s = data as string;
            if (s != null)
                labelStatus.Content = s;
        }

        void OnThreadFinished(object sender, object data)
        {
            // Clearing the reference first means the Close below runs Window_Closing, whose
            // StopThread then finds no thread and does nothing.
            _thread = null;

            progressBarSearch.IsIndeterminate = false;

            // A thread that ends without a key (timeout, attempt limit, busy model, no serial)
            // leaves the window open with a failure message and the last status; only a found key
            // closes it automatically.
            if (TmKey == null)
            {
                labelResult.Content = Application.Current.FindResource("ekeyNotRead").ToString();
                return;
            }

            _allComplete = true;
            Close();
        }

        #endregion


        /// <summary>
        /// Функция потока.
        /// </summary>
        private void ExecuteThread()
        {
            // Reset at the start of each run so results from an earlier search cannot leak into
            // this one.
            _allComplete = false;
            TmErr = "";
            TmKey = null;

            MirevelDeviceModel model = null;

            // Если БП подключен по SLink через USB-адаптер, то требуется ввести номер панели.
            if ((_model.ConnectTyp == DeviceConnectTyp.SlinkUsb) && (_model.DeviceSti != null))
            {
                // For SLink over USB the shared model itself is addressed and needs a panel serial
                // number; a serial of zero counts as not yet known.
                model = _model;

                if (_model.Serial == 0)
                {
                    // The prompt is a window, so it is shown through the dispatcher on the UI
                    // thread, and this worker waits until the user answers.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var w = new WindowPromt(Application.Current.FindResource("ekeyEnterPanelNum").ToString(), false, false);
                        if (w.ShowDialog() == true)
                        {
                            _model.Serial = ExtensionString.ToUInt32Ex(w.Text, 10);
                        }
                    });

                    // Cancelling the dialog, or input that yields zero, ends the thread before the
                    // model lock is taken, so there is nothing to unlock.
                    if (_model.Serial == 0)
                    {
                        _thread.RaiseCallbackAsync(Application.Current.FindResource("errEnteringSN").ToString());
                        return;
                    }
                }
            }
            else
            {
                // Otherwise the DeviceSti model is addressed when present, else the shared model.
                model = (_model.DeviceSti != null) ? _model.DeviceSti : _model;
            }

            // Если работаем с нетерминалом, который хранитсятолько в общей модели.
            if (model.ModelLockTry() == false)
            {
                // Another exchange holds the model lock; the search ends at once without touching
                // the device.
                _thread.RaiseCallbackAsync(Application.Current.FindResource("dataExInProgr").ToString());
                return;
            }

            // Шлитаем до упора.
            bool isFirstRead = true;
            var time = DateTime.Now;
            // Counts only failed connects and failed reads; an all-0xFF key or a diagnostic reply
            // without a new key does not increase it.
            int attempts = 0;
            // Each pass first waits 300 ms on the interrupt event. With DeviceIOAttempts set to 3,
            // the third failure makes the next pass exit. A value of -1 removes that limit,
            // leaving only interruption and the 30000 ms timeout to end the loop.
            while (true)
            {
                // Выход.
                if (_thread.WaitEvent(300) == ThreadWaitResult.Interrupt ||
                    ((attempts >= Program.Config.DeviceIOAttempts) && (Program.Config.DeviceIOAttempts != -1)))
                    break;

                // Таймаут.
                if ((DateTime.Now - time).TotalMilliseconds > 30000)
                {
                    _thread.RaiseCallbackAsync(Application.Current.FindResource("timeOut").ToString());
                    break;
                }

                // Подключаемся к устройству.
                _device = model.GetDeviceConnect(_device);
                if (_device == null)
                {
                    TmErr = model.GetDeviceConnectNullReason();
                    _thread.RaiseCallbackAsync(model.GetDeviceConnectNullReason());
                    attempts++;                    
                    continue;
                }

                // Подключаемся к терминалу.
                if (_device.IsConnected == false)
                {
                    _device.Connect(model.Typ, model.Serial, _thread.EventInterruptThread);
                }

                if (_device.IsConnected == true)
                {
                    // An empty status clears any error text left on the label by an earlier failed
                    // attempt.
                    _thread.RaiseCallbackAsync("");

                    // Работаем с БП.
                    if (_model.DeviceSti != null)
                    {
                        MirevelServiceBlockGetTm2 sbGetTm2 = new MirevelServiceBlockGetTm2();
                        MirevelServiceBlockBase sbGetTm2Base = sbGetTm2;
                        if (_device.ReadService(_model.Addr, ref sbGetTm2Base, 15000) == true)
                        {
                            TmErr = "";

                            // Всем ключам мира! Есть такие, каие не воспринимаются терминалом.
                            if ((sbGetTm2.Key.Buffer[0] == 0xFF) && (sbGetTm2.Key.Buffer[1] == 0xFF) && 
                                (sbGetTm2.Key.Buffer[2] == 0xFF) && (sbGetTm2.Key.Buffer[3] == 0xFF) && 
                                (sbGetTm2.Key.Buffer[4] == 0xFF) && (sbGetTm2.Key.Buffer[5] == 0xFF) && 
                                (sbGetTm2.Key.Buffer[6] == 0xFF))
                            {
                                // The reply counts as no key, and polling goes on, only when all
                                // eight bytes are 0xFF; seven 0xFF bytes followed by 0x00, for
                                // example, are accepted as a key.
                                if (sbGetTm2.Key.Buffer[7] == 0xFF)
                                    continue;
                            }

                            TmKey = Mem.Clone(sbGetTm2.Key.Buffer);
                            break;
                        }
                        else
                        {
                            TmErr = _device.LastError.Message;
                            _thread.RaiseCallbackAsync(_device.LastError.Message);
                            // After a failed read the link is dropped only if the device stopped
                            // responding, so the next pass either reuses it or reconnects.
                            _device.DisconnectIfNotResponding();
                            attempts++;                    
                            continue;
                        }
                    }

                    // Работаем с Mir-z.
                    else
                    {
                        MirevelDiagBlockBase b = model.Diag.BlockTouch;
                        if (_device.ReadDiag(0, ref b) == true)
                        {
                            // IsNewKey == 0 means no fresh touch, so the first reply is only used
                            // to clear isFirstRead. A nonzero flag on the very first reply is skipped, since
                            // it may be a key touched before the dialog opened. A nonzero flag is
                            // accepted only after at least one earlier good read.
                            if (model.Diag.BlockTouch.IsNewKey == 0)
                            {
                                isFirstRead = false;
                                // Either branch of this case returns to polling; a key is taken
                                // only from a reply whose new-key flag is set after an earlier
                                // good read.
                                if (model.Diag.BlockTouch.Key.Buffer[0] == 0)
                                    continue;
                            }
                            else if (isFirstRead == true)
                            {
                                isFirstRead = false;
                                continue;
                            }
                            else
                            {
                                TmErr = "";
                                TmKey = Mem.Clone(model.Diag.BlockTouch.Key.Buffer);
                                break;
                            }
                        }
                        else
                        {
                            TmErr = _device.LastError.Message;
                            _thread.RaiseCallbackAsync(_device.LastError.Message);
                            _device.DisconnectIfNotResponding();
                            attempts++;                    
                            continue;
                        }
                    }
                }
                else
                {
                    TmErr = _device.LastError.Message;
                    _thread.RaiseCallbackAsync(_device.LastError.Message);
                    attempts++;                    
                    continue;
                }
            }

            // Отключаемся от терминала.
            if (_device != null)
            {
                // RS-232 connections are left open after the search; other connection types are
                // disconnected once it is done.
                if ((_device.ConnectTyp != DeviceConnectTyp.Rs232) && (_device.IsConnected))
                    _device.Disconnect(false);

                // Разблокируем порт, если его заблокировали.
                if (_device.IsLocked == true)
                {
                    // The port lock is a Monitor on _device.Lock; IsLocked tells whether it is
                    // still held, and the flag is cleared together with its release.
                    _device.IsLocked = false;
                    System.Threading.Monitor.Exit(_device.Lock);
                }
            }

            // Отключаемся от нетерминала, если надо.
            model.ModelUnlock();
        }

        /// <summary>
        /// Обработка кнопки Escape: закрытие окна.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape discards any result by forcing AllComplete to false before closing;
                // Window_Closing then stops the search thread.
                _allComplete = false;
                Close();
            }
        }
    }
}
