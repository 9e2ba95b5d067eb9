using System;
using System.Globalization;
using System.Threading;

namespace SolteRex
{
    /// <summary>
    /// Обработчик событий рабочего потока; data - то, что поток передал (или null).
    /// </summary>
    public delegate void ModuleThreadDelegate(object sender, object data);

    /// <summary>
    /// Итог ожидания в рабочем потоке. Просьбу остановить поток вызывающий код называет
    /// по-разному (Event, Interrupt, ThreadStop, Cancel): это одно значение.
    /// </summary>
    public enum ThreadWaitResult
    {
        Timeout,            // время ожидания истекло, работа продолжается
        ThreadStop,         // поток просят остановиться (StopThread)
        Event = ThreadStop,
        Interrupt = ThreadStop,
        Cancel = ThreadStop
    }

    /// <summary>
    /// Рабочий поток окна: выполняет переданную функцию, а события Callback и Finished
    /// поднимает в контексте синхронизации того, кто запустил поток (в потоке интерфейса).
    /// Объект можно запускать снова после завершения.
    /// </summary>
    public class ModuleThreadBase
    {
        private readonly string _name;
        private readonly Action _execute;
        private SynchronizationContext _context;
        private volatile bool _run;
        private volatile bool _stop = true;

        /// <summary>Вызывается функцией потока через RaiseCallbackAsync.</summary>
        public event ModuleThreadDelegate Callback;
        /// <summary>Функция потока завершилась.</summary>
        public event ModuleThreadDelegate Finished;

        /// <summary>
        /// Взводится StopThread: ожидания в потоке и операции обмена с устройством прерываются.
        /// </summary>
        public ManualResetEvent EventInterruptThread { get; } = new ManualResetEvent(false);

        /// <summary>Поток работает и его не просили остановиться.</summary>
        public bool IsRun => _run;
        /// <summary>Поток не работает (не запускался или уже завершился).</summary>
        public bool IsStop => _stop;

        public ModuleThreadBase(string name, Action execute)
        {
            _name = name;
            _execute = execute;
        }

        public void StartThread(CultureInfo uiCulture)
        {
            _context = SynchronizationContext.Current;
            EventInterruptThread.Reset();
            _stop = false;
            _run = true;
            var thread = new Thread(Execute) { Name = _name, IsBackground = true, CurrentUICulture = uiCulture };
            thread.Start();
        }

        /// <summary>
        /// Просит поток остановиться и не ждёт его: функция потока видит IsRun == false,
        /// ожидания возвращают ThreadStop. Finished придёт, когда функция завершится.
        /// </summary>
        public void StopThread()
        {
            _run = false;
            EventInterruptThread.Set();
        }

        /// <summary>Ждёт timeoutMs мс или просьбы остановиться.</summary>
        public ThreadWaitResult WaitEvent(int timeoutMs)
        {
            return EventInterruptThread.WaitOne(timeoutMs) ? ThreadWaitResult.ThreadStop : ThreadWaitResult.Timeout;
        }

        /// <summary>Передаёт data обработчикам Callback, не дожидаясь их.</summary>
        public void RaiseCallbackAsync(object data)
        {
            Raise(false, data);
        }

        // Обработчик берётся в момент доставки: кто отписался раньше, события не получит.
        private void Raise(bool finished, object data)
        {
            SendOrPostCallback deliver = _ => (finished ? Finished : Callback)?.Invoke(this, data);
            if (_context != null) _context.Post(deliver, null);
            else deliver(null);
        }

        private void Execute()
        {
            try
            {
                _execute();
            }
            catch (Exception ex)
            {
                Program.TraceMod(DebugLevel.Error, _name, "Исключение в потоке: " + ex.Message);
            }
            _run = false;
            _stop = true;
            Raise(true, null);
        }
    }
}
