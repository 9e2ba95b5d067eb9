/*
 * Reads or clears one journal bank of the device at a given RS-485 address on a worker thread,
 * showing the outcome through the bound Status, Progress and Result properties. When the window
 * loads, a read first asks the user how many events to fetch; a clear starts at once.
 * ExecuteThread runs inside a ModuleThreadBase: it takes the model's multi-session lock, retries
 * connecting and loading or clearing until success, interruption or the attempt limit, then
 * releases the connection and the lock. Reports travel as JournalStatus objects through the
 * thread's Callback event. Finished closes the window only if the worker left _allComplete set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace SolteRex
{
    /// <summary>
    /// Логика взаимодействия для WindowReadJournal.xaml
    /// </summary>

    public partial class WindowReadJournal : Window
    {
        #region Переменные

        /// <summary>
        /// Read or clear, fixed at construction; it picks the title, whether the event-count prompt
        /// appears, and which journal call the worker makes.
        /// </summary>
        private JournalBaseOperation _oper;
        /// <summary>
        /// Non-null only while a worker is attached; StartThread will not start a second one, and
        /// StopThread and OnThreadFinished both reset it to null.
        /// </summary>
        private ModuleThreadBase _thread;
        /// <summary>
        /// Kept across retries and passed back into GetDeviceConnect on each attempt; after the
        /// loop it is disconnected (unless TCP) and unlocked.
        /// </summary>
        private MirevelDeviceConnect _device;
        private MirevelDeviceModel _model;
        private MirevelDeviceModelConstJournal _journal;
        /// <summary>
        /// Written by the worker and read by OnThreadFinished on the UI thread to decide whether
        /// the window closes by itself.
        /// </summary>
        private bool _allComplete;

        /// <summary>
        /// Event limit handed to the journal on a read; 65535 stands for "all" throughout this
        /// class.
        /// </summary>
        private int _maxEvents;
        /// <summary>
        /// Passed to Journal and used to find the model that receives the loaded events.
        /// </summary>
        private int _rs485Adr;

        #endregion

        #region Атрибуты

        /// <summary>
        /// Progress text; only OnThreadCallback sets it, and only for reports with code 0 or a
        /// positive percent.
        /// </summary>
        public string Status
        {
            get { return (string)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }
        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register("Status", typeof(string), typeof(WindowReadJournal), new PropertyMetadata(""));

        // 0 - 100.
        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }
        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register("Progress", typeof(double), typeof(WindowReadJournal), new PropertyMetadata(0.0));

        // Сообщение о результате.
        public string Result
        {
            get { return (string)GetValue(ResultProperty); }
            set { SetValue(ResultProperty, value); }
        }
        public static readonly DependencyProperty ResultProperty =
            DependencyProperty.Register("Result", typeof(string), typeof(WindowReadJournal), new PropertyMetadata(""));

        /// <summary>
        /// Read it only after the worker has finished, because the worker sets it to true at the
        /// start and clears it later on failure.
        /// </summary>
        public bool AllComplete
        {
            get
            {
                return _allComplete;
            }
        }

        /// <summary>
        /// Null whenever no worker is attached, including after a cancel.
        /// </summary>
        public ModuleThreadBase ThreadBase
        {
            get { return _thread; }
        }

        public MirevelDeviceModel Model
        {
            get { return _model; }
            set { _model = value; }
        }

        public MirevelDeviceModelConstJournal Journal
        {
            get { return _journal; }
            set { _journal = value; }
        }

        #endregion

        #region  Конструктор
        /// <summary>
        /// Only stores the arguments; nothing is read or cleared until Window_Loaded runs, so the
        /// window has to be shown.
        /// </summary>
        public WindowReadJournal(int rs485Adr, JournalBaseOperation oper,
                    MirevelDeviceModel model, MirevelDeviceModelConstJournal journal)
        {
            InitializeComponent();
            Owner = Program.CurrentWindow;
            ShowInTaskbar = false; // иконка не отображается.
            // Lets the XAML bind Status, Progress and Result straight to this window.
            DataContext = this; // даем доступ в XAML к свойствам.
            _oper = oper;
            _model = model;
            _journal = journal;
            _device = null;
            _thread = null;
            _allComplete = false;
            // Same value that Window_Loaded uses for "all" and for an entry that parses to zero.
            _maxEvents = 65535;
            _rs485Adr = rs485Adr;
        }
        #endregion

        #region Обработчики событий

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A read needs an event limit from the user first; a clear only sets the title.
            if (_oper == JournalBaseOperation.Read)
            {
                Title = Application.Current.FindResource("read").ToString() +
                    " '" + JournalNameLocalize(_journal.Name) + "', " +
                    Application.Current.FindResource("bank").ToString() + " " + _journal.Bank.ToString();
                _maxEvents = 65535;
                WindowPromt win = new WindowPromt(Application.Current.FindResource("numberOfLogEvents").ToString(), true, false);
                win.PART_comboBox.Items.Add(Application.Current.FindResource("all").ToString());
                win.PART_comboBox.Items.Add("10");
                win.PART_comboBox.Items.Add("50");
                win.PART_comboBox.Items.Add("100");
                win.PART_comboBox.Items.Add("500");
                win.PART_comboBox.Items.Add("1000");
                win.PART_comboBox.Items.Add("2000");
                win.PART_comboBox.Items.Add("3000");
                win.PART_comboBox.Items.Add("4000");
                win.PART_comboBox.Items.Add("5000");
                win.PART_comboBox.Items.Add("10000");
                win.PART_comboBox.Items.Add("15000");
                win.PART_comboBox.Items.Add("20000");
                // Preselects "all", so confirming the prompt unchanged keeps _maxEvents at 65535.
                win.PART_comboBox.SelectedValue = Application.Current.FindResource("all").ToString();
                if (win.ShowDialog() == true)
                {
                    if (win.PART_comboBox.Text != Application.Current.FindResource("all").ToString())
                    {
                        // The combo text may be one of the listed counts or typed text; only a
                        // value other than the localized "all" string is parsed.
                        _maxEvents = win.PART_comboBox.Text.ToIntEx(10);
                        // A parse result of 0 is treated as "all" rather than as a request for no
                        // events.
                        if (_maxEvents == 0)
                        {
                            _maxEvents = 65535;
                        }
                    }
                }
                else
                {
                    // Cancelling the prompt closes without starting a worker; Window_Closing then
                    // calls StopThread, which does nothing because _thread is still null.
                    Close();
                    return;
                }
            }
            else
            {
                Title = Application.Current.FindResource("cleaning").ToString() +
                    " '" + JournalNameLocalize(_journal.Name) + "', " +
                    Application.Current.FindResource("bank").ToString() + " " + _journal.Bank.ToString();
            }
            // Reached for a clear, or for a read after the prompt was confirmed.
            StartThread();
        }

        /// <summary>
        /// Maps the two built-in Russian journal names to localized resources; any other name is
        /// returned unchanged.
        /// </summary>
        private string JournalNameLocalize(string name)
        {
            if (name == "Рабочие записи")
            {
                return Application.Current.FindResource("workRecords").ToString();
            }
            else if (name == "Сервисные записи")
            {
                return Application.Current.FindResource("serviceRecords").ToString();
            }
            else
            {
                return name;
            }
        }

        /// <summary>
        /// Handles the thread's Finished event. It is not raised after StopThread, because
        /// StopThread detaches this handler before stopping.
        /// </summary>
        void OnThreadFinished(object sender, object data)
        {
            PART_buttonClose.Content = Application.Current.FindResource("close").ToString();
            _thread = null;
            // On failure the window stays open so that the last Result message can still be read.
            if (_allComplete)
            {
                Close();
            }
            return;
        }

        public void StartThread()
        {
            if (_thread == null)
            {
                // Создаем модуль процесса чтения журнала.
                _thread = new ModuleThreadBase("SolteRex.ReadJournal", ExecuteThread);
                _thread.Finished += OnThreadFinished;
                _thread.Callback += OnThreadCallback;
                // Passes the current UI culture to the worker along with ExecuteThread.
                _thread.StartThread(Thread.CurrentThread.CurrentUICulture);
                // While a worker runs, the button reads "cancel" and its click calls StopThread.
                PART_buttonClose.Content = Application.Current.FindResource("cancel").ToString();
            };
        }

        public void StopThread()
        {
            if (_thread != null)
            {
                // Handlers are detached first so that no late callback or Finished event reaches a
                // window that has dropped this thread.
                _thread.Callback -= OnThreadCallback;
                _thread.Finished -= OnThreadFinished;
                _thread.StopThread();
                _thread = null;
            }
        }

        private void PART_buttonClose_Click(object sender, RoutedEventArgs e)
        {
            StopThread();
        }

        /// <summary>
        /// Closing the window mid-operation stops the worker first.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            StopThread();
        }

        private void OnThreadCallback(object sender, object data)
        {
            // Progress is a code: -1 puts the message in Result with a determinate bar, -2 in
            // Result with a spinning bar, 0 in Status with a spinning bar (e.g. "connecting..."),
            // and any other value in Status as a percent.
            JournalStatus status = (JournalStatus)data;
            if (status.Progress == -1)
            {
                PART_progressBar.IsIndeterminate = false;
                Result = status.Message;
            }
            else if (status.Progress == -2)
            {
                PART_progressBar.IsIndeterminate = true;
                Result = status.Message;
            }
            else if (status.Progress == 0)
            {
                PART_progressBar.IsIndeterminate = true;
                Status = status.Message;
                Progress = status.Progress;
            }
            else
            {
                PART_progressBar.IsIndeterminate = false;
                Status = status.Message;
                Progress = status.Progress;
            }
            return;
        }

        void ExecuteThread()
        {
            // Assume success up front. Only the lock failure, a journal file that cannot be opened
            // and running out of attempts clear this flag, so a user interruption still closes the
            // window once the thread finishes.
            _allComplete = true;

            // Проверяем блокировку мульти-сессии.
            if (!_model.ModelLockTry())
            {
                // Another session holds the model, so the worker reports this and returns before
                // any journal or device work.
                _thread.RaiseCallbackAsync(new JournalStatus(-1,
                    Application.Current.FindResource("dataExInProgr").ToString()));
                _allComplete = false;
                return;
            }

            // First records whether the journal writer opened, then whether the latest load or
            // clear succeeded.
            bool result = true;

            // Создается модуль журнала.
            Journal journal = new Journal(_rs485Adr, _thread, _model.Typ);
            // Если работа с записью журнала, то инициализируем и открываем запись журнала.
            if (_oper == JournalBaseOperation.Read)
            {
                // The limit applies only to reads; a clear leaves the journal's default in place.
                journal.JournalMaxEvents = _maxEvents;
                // If the writer fails to open, the retry loop is skipped, but writer close, device
                // release and model unlock below still run.
                if (!journal.JournalWriterOpen())
                {
                    result=false;
                    _allComplete = false;
                    _thread.RaiseCallbackAsync(new JournalStatus(-1,
                        journal.JournalError));
                }
            }

            // Если файл журнала открылся.
            if (result)
            {  
                // Has no bound of its own and exits only on success, interruption or the attempt
                // limit. DeviceIOAttempts of -1 means unlimited; with 3, passes i=0, 1 and 2 run
                // and i=3 clears _allComplete.
                for (int i = 0; ; i++)
                {
                    // Если в попытках превысили порог, то операция не завершена.
                    if (i >= Program.Config.DeviceIOAttempts && Program.Config.DeviceIOAttempts != -1)
                    {
                        _allComplete = false;
                        break;
                    }
                    string err = "";
                    // Если выставлен флаг прерывания.
                    if (!_thread.IsRun)
                    {
                        _thread.RaiseCallbackAsync(new JournalStatus(-1,
                            Application.Current.FindResource("operInterrupted").ToString()));
                        break;
                    }
                    // Получаем соединение с устройством.
                    _device = _model.GetDeviceConnect(_device);
                    // Если нет соединения.
                    if (_device == null)
                    {
                        // No connection is available: shows "connecting", then the reason, waits
                        // 500 ms and retries. The continue still advances i, so this counts as an
                        // attempt.
                        _thread.RaiseCallbackAsync(new JournalStatus(0,
                            _model.ConnectTypStrLocalized + "..."));
                        _thread.RaiseCallbackAsync(new JournalStatus(-1,
                            _model.GetDeviceConnectNullReason()));
                        Thread.Sleep(500);
                        continue;
                    }
                    // Иначе, если соединение есть.
                    else
                    {
                        // Set on every attempt because GetDeviceConnect may hand back a different
                        // connection.
                        journal.Device = _device;
                        // Если отключено подключение.
                        if (!_device.IsConnected)
                        {
                            // Подключаемся к устройству.
                            _thread.RaiseCallbackAsync(new JournalStatus(0,
                                _model.ConnectTypStrLocalized + "..."));
                            // Receives the thread's interrupt event along with the model's type
                            // and serial.
                            _device.Connect(_model.Typ, _model.Serial, _thread.EventInterruptThread);
                        }
                        // Если подключен к устройству, читаем или очищаем журнал.
                        if (_device.IsConnected)
                        {
                            journal.JournalBank = _journal.Bank;
                            // Cleared before every attempt, so after a failed attempt the model
                            // holds no events.
                            _model.JournalEventsList.Clear();
                            if (_oper == JournalBaseOperation.Read)
                            {
                                result = journal.JournalLoad();
                            }
                            else
                            {
                                result = journal.JournalClear();
                            }
                            // Если журнал прочитан.
                            if (result)
                            {
                                if (_model != null)
                                {
                                    // The loaded events go to the model found by RS-485 address,
                                    // which may be a different object from _model.
                                    MirevelDeviceModel model = _model.GetModelByAddr(_rs485Adr);
                                    if (model != null)
                                    {
                                        model.JournalEventsList = journal.List;
                                    }
                                }
                                // On success _allComplete stays true, so the window closes when
                                // Finished arrives.
                                break;
                            }
                            // Если журнал не прочитан.
                            else
                            {
                                // The connection is dropped so that the next attempt reconnects
                                // from scratch.
                                err = journal.JournalError;
                                // Сбросим соединение с устройством, оно зависло или устройство не отвечает.
                                _device.DisconnectIfNotResponding();
                            }
                        }
                        // Если не подключен к устройству.
                        else
                        {
                            // Reads the connect failure through its ModuleBase LastError.
                            err = ((ModuleBase)_device).LastError.Message;
                        }

                        // The first failure shows the bare error; later ones add the count, e.g.
                        // the third attempt shows "err, tries: 3".
                        if (i == 0)
                        {
                            _thread.RaiseCallbackAsync(new JournalStatus(-1,
                                err));
                        }
                        else
                        {
                            _thread.RaiseCallbackAsync(new JournalStatus(-1,
                                err + ", " + Application.Current.FindResource("tries").ToString() + ": " + (i + 1).ToString()));
                        }

                        // Pause before the next attempt, matching the no-connection path.
                        Thread.Sleep(500);
                    }
                }
            }
            // Закрываем журнал.
            journal.JournalWriterClose();
            
            // Закрываем соединение.
            if (_device != null)
            {
                // Если тип соединения Ethernet, не отключаемся, так как другие панели могут
                // пользоваться этим соединением (TCP могут открыть только одну сессию).
                if (_device.ConnectTyp != DeviceConnectTyp.Tcp && _device.IsConnected)
                {
                    // A non-TCP connection is closed when the operation ends.
                    _device.Disconnect(false);
                }

                // Monitor.Exit has to run on the thread that entered the monitor, so the
                // connection's lock is released here on the worker, and its flag is cleared before
                // the release.
                if (_device.IsLocked)
                {
                    _device.IsLocked = false;
                    Monitor.Exit(_device.Lock);
                }
            }

            // Разблокировка потока перед закрытием.
            _model.ModelUnlock();
        }

        #endregion
    }
}
