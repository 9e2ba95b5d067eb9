using System;
using System.Collections.Generic;
using System.Windows;

namespace SolteRex
{
    /// <summary>
    /// Выполнение заданий приборов (меню "Задания": запуск и остановка). Задания идут по
    /// очереди: приборы в порядке списка, у прибора - его включенные и еще не выполненные
    /// задания в порядке вкладки "Задания". Каждое задание выполняет окно своей операции, не
    /// показываясь (чтение/запись конфигурации, версия, перезагрузка - окно обмена с прибором,
    /// очистка журнала - окно журнала); ПО записывается по XMODEM, как в окне записи ПО.
    /// Итог задания: TaskError 1 - выполнено, -1 - ошибка (текст в TaskStatus), время в
    /// TaskTimestamp. После ошибки остальные задания прибора остаются в очереди.
    /// </summary>
    public static class TasksRunner
    {
        private static readonly Queue<KeyValuePair<MirevelDeviceModel, MirevelDeviceTask>> _queue =
            new Queue<KeyValuePair<MirevelDeviceModel, MirevelDeviceTask>>();
        private static MirevelDeviceModel _modelFailed;
        private static Action _stopCurrent;
        private static bool _isStopRequested;

        public static bool IsRun { get; private set; }

        /// <summary>
        /// A task of the device (data - its model) started or finished.
        /// </summary>
        public static event TasksCommandControlHandler TaskChanged;

        /// <summary>
        /// The queue is done or was stopped.
        /// </summary>
        public static event EventHandler Finished;

        public static void Start(IEnumerable<MirevelDeviceModel> models)
        {
            if (IsRun)
                return;
            _queue.Clear();
            foreach (MirevelDeviceModel model in models)
            {
                foreach (MirevelDeviceTask task in model.TaskCollOrdered)
                {
                    if (task.TaskIsEnabled && task.TaskError == 0)
                        _queue.Enqueue(new KeyValuePair<MirevelDeviceModel, MirevelDeviceTask>(model, task));
                }
            }
            _modelFailed = null;
            _isStopRequested = false;
            IsRun = true;
            RunNext();
        }

        /// <summary>
        /// The running operation is interrupted (its task ends with an error) and the rest of
        /// the queue is left as it is.
        /// </summary>
        public static void Stop()
        {
            if (!IsRun)
                return;
            _isStopRequested = true;
            if (_stopCurrent != null)
                _stopCurrent();
        }

        private static void RunNext()
        {
            while (!_isStopRequested && _queue.Count > 0)
            {
                KeyValuePair<MirevelDeviceModel, MirevelDeviceTask> item = _queue.Dequeue();
                if (item.Key == _modelFailed || !item.Value.TaskIsEnabled)
                    continue;
                Begin(item.Key, item.Value);
                return;
            }
            _stopCurrent = null;
            IsRun = false;
            if (Finished != null)
                Finished(null, EventArgs.Empty);
        }

        private static void Begin(MirevelDeviceModel model, MirevelDeviceTask task)
        {
            task.TaskActiveState = 1;
            task.TaskStatus = Application.Current.FindResource("run").ToString();
            RaiseTaskChanged(model);

            switch (task.TaskTyp)
            {
                case TaskType.BaseAllRead:
                    RunWriteReadBase(model, task, DeviceBaseOperation.Read);
                    break;
                case TaskType.BaseAllWrite:
                    RunWriteReadBase(model, task, DeviceBaseOperation.Write);
                    break;
                case TaskType.BaseVerRead:
                    RunWriteReadBase(model, task, DeviceBaseOperation.RefreshVersion);
                    break;
                case TaskType.DevReboot:
                    RunWriteReadBase(model, task, DeviceBaseOperation.Restart);
                    break;
                case TaskType.ClearJWork:
                    RunJournalClear(model, task, "Рабочие записи");
                    break;
                case TaskType.ClearJService:
                    RunJournalClear(model, task, "Сервисные записи");
                    break;
                case TaskType.ClearJTelem:
                    RunJournalClear(model, task, "Телеметрия");
                    break;
                case TaskType.ClearJCoord:
                    RunJournalClear(model, task, "Координаты");
                    break;
                case TaskType.FirmwareUpd:
                    RunFirmware(model, task);
                    break;
                default:
                    End(model, task, false, Application.Current.FindResource("notKnown").ToString());
                    break;
            }
        }

        /// <summary>
        /// IsInvisible makes the exchange window ask nothing (no questions before a write or a
        /// restart); it is never shown, only its worker runs.
        /// </summary>
        private static void RunWriteReadBase(MirevelDeviceModel model, MirevelDeviceTask task, DeviceBaseOperation oper)
        {
            WindowWriteReadBase window = new WindowWriteReadBase(oper, model);
            window.IsInvisible = true;
            window.StartThread();
            _stopCurrent = window.StopThread;
            // ThreadBase is null once the worker has ended; its Finished comes later through the
            // interface thread, so a fast worker is taken as finished here.
            ModuleThreadBase thread = window.ThreadBase;
            if (thread == null)
                EndWindow(window, model, task, window.AllComplete, window.Result);
            else
                thread.Finished += (sender, data) => EndWindow(window, model, task, window.AllComplete, window.Result);
        }

        private static void RunJournalClear(MirevelDeviceModel model, MirevelDeviceTask task, string journalName)
        {
            MirevelDeviceModelConstJournal journal = null;
            foreach (MirevelDeviceModelConstJournal j in MirevelDeviceModelConst.GetJournals(model.Typ))
            {
                if (j.Name == journalName)
                    journal = j;
            }
            if (journal == null)
            {
                End(model, task, false, Application.Current.FindResource("deviceDoesNotSupportLogs").ToString());
                return;
            }
            WindowReadJournal window = new WindowReadJournal(model.Addr, JournalBaseOperation.Delete, model, journal);
            window.StartThread();
            _stopCurrent = window.StopThread;
            window.ThreadBase.Finished += (sender, data) => EndWindow(window, model, task, window.AllComplete, window.Result);
        }

        /// <summary>
        /// The program file is the task's parameter; its write is not interrupted by Stop (an
        /// interrupted transfer leaves the device without a program).
        /// </summary>
        private static void RunFirmware(MirevelDeviceModel model, MirevelDeviceTask task)
        {
            // Progress created on the interface thread reports there.
            var progress = new Progress<WriteSbinStatus>(status =>
            {
                task.TaskStatus = status.Message;
                RaiseTaskChanged(model);
            });
            _stopCurrent = null;
            string error = WindowWriteSbin.StartWrite(model, 0, task.TaskParam1, progress, (ok, message) => End(model, task, ok, message));
            if (error != null)
                End(model, task, false, error);
        }

        /// <summary>
        /// A window closes itself only after some successful runs; one left open would keep the
        /// program from ending, so it is closed here (closing a closed window does nothing).
        /// </summary>
        private static void EndWindow(Window window, MirevelDeviceModel model, MirevelDeviceTask task, bool ok, string result)
        {
            window.Close();
            End(model, task, ok, result);
        }

        private static void End(MirevelDeviceModel model, MirevelDeviceTask task, bool ok, string message)
        {
            task.TaskActiveState = 0;
            task.TaskError = ok ? 1 : -1;
            task.TaskStatus = ok ? Application.Current.FindResource("ok").ToString() : message;
            task.TaskTimestamp = DateTime.Now.ToString();
            if (!ok)
                _modelFailed = model;
            RaiseTaskChanged(model);
            RunNext();
        }

        private static void RaiseTaskChanged(MirevelDeviceModel model)
        {
            if (TaskChanged != null)
                TaskChanged(model);
        }
    }
}
