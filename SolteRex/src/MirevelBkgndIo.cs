/*
 * Polls a device on one worker thread. Each pass takes the current model, builds its list of reads
 * once, tries the model's lock without waiting, connects if needed, and performs the reads in
 * order, stopping at the first failure. Every successful read is reported through
 * CallbackUpdateStatistics. Between passes the thread waits up to 3 s in 100 ms steps. The
 * connection, the model in use and the read list are locals of the worker thread; other threads
 * only set ModelBkIo and IsRefreshLang and start or stop polling.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Фоновый опрос прибора ModelBkIo для вкладки мониторинга (или разделов): рабочий поток
    ///  цикл за циклом читает через соединение модели диагностические блоки в model.Diag и
    ///  после каждого прочитанного блока поднимает CallbackUpdateStatistics(операция) в потоке
    ///  интерфейса. UpdateInfo - время и итог последнего цикла.
    /// </summary>
    public class MirevelBkgndIo
    {
        /// <summary>
        /// The pause between passes is waited out in WAIT_STEP_MS slices, so a stop or a language
        /// change is noticed within about 100 ms.
        /// </summary>
        private const int CYCLE_PAUSE_MS = 3000;
        private const int WAIT_STEP_MS = 100;

        /// <summary>
        /// PartiteTab gives a list with RefreshRcd alone; any other mode builds the monitoring
        /// list.
        /// </summary>
        private readonly BkgndIoMode _mode;
        /// <summary>
        /// Set by RefreshCycleStart and cleared only by RefreshCycleStop; both use it to ignore a
        /// second start or a second stop.
        /// </summary>
        private ModuleThreadBase _thread;

        //-----------------------------------------------------------------------------------
        public MirevelDeviceModel ModelBkIo { get; set; }
        public string UpdateInfo { get; private set; }
        public bool IsRefreshInProgress
        {
            // Stays true until RefreshCycleStop, whether or not the worker has already left its
            // loop.
            get { return _thread != null; }
        }
        /// <summary>
        /// Язык интерфейса сменился: следующий цикл начинается сразу, без паузы, чтобы панели
        /// получили данные заново.
        /// </summary>
        public bool IsRefreshLang { get; set; }

        public event MirevelMirevelBkgndIoHandler CallbackUpdateStatistics;

        //-----------------------------------------------------------------------------------
        public MirevelBkgndIo(BkgndIoMode mode)
        {
            _mode = mode;
            _thread = null;
            UpdateInfo = "";
            IsRefreshLang = false;
        }
        //-----------------------------------------------------------------------------------
        public void RefreshCycleStart()
        {
            if (_thread != null)
                return;

            // The variable is declared before the thread exists because the lambda needs the
            // thread object itself. The lambda reads it only when the thread runs, after the
            // assignment.
            ModuleThreadBase thread = null;
            thread = new ModuleThreadBase("SolteRex.BkgndIo", () => ExecuteThread(thread));
            // The handler is attached before the start, so the first reported read is not missed.
            thread.Callback += OnThreadCallback;
            _thread = thread;
            thread.StartThread(Thread.CurrentThread.CurrentUICulture);
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Остановить опрос: поток завершает текущий обмен, отпускает соединение и выходит
        /// сам; его события после этого уже не приходят.
        /// </summary>
        public void RefreshCycleStop()
        {
            if (_thread == null)
                return;

            _thread.Callback -= OnThreadCallback;
            _thread.StopThread();
            // Clearing the field lets a later RefreshCycleStart create a fresh thread.
            _thread = null;
        }
        //-----------------------------------------------------------------------------------
        private void OnThreadCallback(object sender, object data)
        {
            // The data is the operation just read, as handed to RaiseCallbackAsync in Cycle.
            if (CallbackUpdateStatistics != null)
                CallbackUpdateStatistics((DeviceBaseOperation)data);
        }
        //-----------------------------------------------------------------------------------
        private void ExecuteThread(ModuleThreadBase thread)
        {
            MirevelDeviceModel model = null;
            MirevelDeviceConnect device = null;
            List<DeviceBaseOperation> opers = null;

            while (thread.IsRun)
            {
                // Another model or its reloaded configuration: the list of reads is built anew,
                // and the link of the former model is let go.
                MirevelDeviceModel current = ModelBkIo;
                // ModelBkIo was copied once into current, so a change made by another thread
                // mid-pass takes effect only at the next pass.
                if (current != model)
                {
                    // Release returns null, so device is cleared in the same step that lets go of
                    // the former model's connection.
                    device = Release(device);
                    model = current;
                    opers = null;
                }
                if (model != null)
                {
                    // The reload flag forces the read list to be rebuilt from the configuration.
                    // It is cleared here so one request causes one rebuild.
                    if (model.IsReloadBkgndIo)
                    {
                        model.IsReloadBkgndIo = false;
                        opers = null;
                    }
                    if (opers == null)
                        opers = GetOperations(model);

                    string result = Cycle(thread, model, ref device, opers);
                    // The pass time as HH:mm:ss, a dash and the result text, whether the pass
                    // succeeded or not. With no model, UpdateInfo keeps its last value.
                    UpdateInfo = DateTime.Now.ToString("HH:mm:ss") + " - " + result;
                }

                // With 3000 ms and 100 ms steps this waits at most 30 times. It ends early on stop
                // or when IsRefreshLang is set; the flag is then cleared, so one language change
                // skips one pause.
                for (int t = 0; t < CYCLE_PAUSE_MS && thread.IsRun && !IsRefreshLang; t += WAIT_STEP_MS)
                    thread.WaitEvent(WAIT_STEP_MS);
                IsRefreshLang = false;
            }
            // On exit the connection is let go once more; the null result is not needed.
            Release(device);
        }
        //-----------------------------------------------------------------------------------
        // Один цикл под блокировкой модели; итог - "OK" или причина ошибки.
        private string Cycle(ModuleThreadBase thread, MirevelDeviceModel model, ref MirevelDeviceConnect device, List<DeviceBaseOperation> opers)
        {
            // The lock is only tried. While another exchange holds the model, this pass is skipped
            // and its result is the dataExInProgr resource text.
            if (!model.ModelLockTry())
                return Application.Current.FindResource("dataExInProgr").ToString();
            try
            {
                // The connection kept from earlier passes is handed to the model, and whatever it
                // returns replaces it for later passes and for Release.
                device = model.GetDeviceConnect(device);
                if (device == null)
                    return model.GetDeviceConnectNullReason();
                if (!device.IsConnected)
                    device.Connect(model.Typ, model.Serial, thread.EventInterruptThread);
                if (!device.IsConnected)
                    return device.LastError.Message;

                // Reads go in list order; the first failure ends the pass, and later blocks are
                // not read in it.
                foreach (DeviceBaseOperation oper in opers)
                {
                    if (!thread.IsRun)
                        return Application.Current.FindResource("operInterrupted").ToString();
                    if (!Refresh(model, device, oper))
                    {
                        // The error text is taken before DisconnectIfNotResponding is called, and
                        // that text becomes the pass result.
                        string err = device.LastError.Message;
                        device.DisconnectIfNotResponding();
                        return err;
                    }
                    // Each block is announced as soon as it is read, not after the whole pass.
                    thread.RaiseCallbackAsync(oper);
                }
                return Application.Current.FindResource("ok").ToString();
            }
            finally
            {
                // Runs on every return inside the try, including interrupted and failed passes, so
                // the lock taken above is always given back.
                model.ModelUnlock();
            }
        }
        //-----------------------------------------------------------------------------------
        // Чтения цикла: у вкладки разделов - состояние охраны, у мониторинга - блоки, которые
        // есть у прибора по его конфигурации.
        private List<DeviceBaseOperation> GetOperations(MirevelDeviceModel model)
        {
            List<DeviceBaseOperation> list = new List<DeviceBaseOperation>();
            MirevelDeviceConfig config = model.Config;

            if (_mode == BkgndIoMode.PartiteTab)
            {
                list.Add(DeviceBaseOperation.RefreshRcd);
                return list;
            }

            // The tamper read always comes first in the monitoring list; each following read is
            // added only when its block is present.
            list.Add(DeviceBaseOperation.RefreshTamper);
            if (config.BlockPower != null) list.Add(DeviceBaseOperation.RefreshPower);
            if (config.BlockData != null) list.Add(DeviceBaseOperation.RefreshNets);
            if (config.BlockEth != null) list.Add(DeviceBaseOperation.RefreshEth);
            if (config.BlockWifi != null) list.Add(DeviceBaseOperation.RefreshWiFi);
            if (config.BlockShls != null) list.Add(DeviceBaseOperation.RefreshShl);
            // This read depends on the diagnostic block, not on the configuration.
            if (model.Diag.BlockRielta5_Ze != null) list.Add(DeviceBaseOperation.RefreshZe);
            // PKSPIU gets the sensor read even without a radio block, since RefreshSensors reads
            // its DeviceSti model.
            if (config.BlockDvn != null || model.Typ == MirevelDeviceTyp.PKSPIU) list.Add(DeviceBaseOperation.RefreshSensors);
            // Any of the four output blocks adds a single outputs read.
            if (config.BlockOutputs != null || config.BlockOutputs2 != null || config.BlockOutputs2Remote != null || config.BlockOutputsMars != null)
                list.Add(DeviceBaseOperation.RefreshOuts);
            if (config.BlockDallas != null)
            {
                // A Dallas block adds two reads: temperature and the ExDs18 block.
                list.Add(DeviceBaseOperation.RefreshTemp);
                list.Add(DeviceBaseOperation.RefreshExDs18);
            }
            // Added only when the firmware supports it.
            if (config.BlockTelemEasy != null && config.BlockTelemEasy.IsSupportedByFirmware)
                list.Add(DeviceBaseOperation.ReadTelemExDiag);
            return list;
        }
        //-----------------------------------------------------------------------------------
        // Одно чтение, как его делает окно обмена для той же операции.
        private static bool Refresh(MirevelDeviceModel model, MirevelDeviceConnect device, DeviceBaseOperation oper)
        {
            int adr = model.Addr;
            MirevelDeviceDiag diag = model.Diag;
            // For the three DAPOS2 types, the tamper, loop and output reads go as service requests
            // instead of plain diagnostic reads.
            bool isDapos = model.Typ == MirevelDeviceTyp.DAPOS2_M || model.Typ == MirevelDeviceTyp.DAPOS2_D || model.Typ == MirevelDeviceTyp.DAPOS2;

            switch (oper)
            {
                case DeviceBaseOperation.RefreshTamper:
                    return ReadDiag(device, adr, diag.BlockTamper, isDapos ? new MirevelServiceBlockGetTamperDiag(diag.BlockTamper) : null);
                case DeviceBaseOperation.RefreshShl:
                    return ReadDiag(device, adr, diag.BlockShls, isDapos ? new MirevelServiceBlockGetShlsDiag(diag.BlockShls) : null);
                case DeviceBaseOperation.RefreshOuts:
                    // MirajG2 outputs are read at address 0, not at the model's address.
                    return ReadDiag(device, model.Typ == MirevelDeviceTyp.MirajG2 ? 0 : adr, diag.BlockOutputs, isDapos ? new MirevelServiceBlockGetOutputsDiag(diag.BlockOutputs) : null);
                case DeviceBaseOperation.RefreshPower:
                    return ReadDiag(device, adr, diag.BlockPower);
                case DeviceBaseOperation.RefreshNets:
                    if (!ReadDiag(device, adr, diag.BlockModem1)) return false;
                    // Only Gamma reads the second modem block; a failed first read stops before
                    // it.
                    if (model.Typ != MirevelDeviceTyp.Gamma) return true;
                    return ReadDiag(device, adr, diag.BlockModem2);
                case DeviceBaseOperation.RefreshEth:
                    return ReadDiag(device, adr, diag.BlockDiagEth);
                case DeviceBaseOperation.RefreshWiFi:
                    return ReadDiag(device, adr, diag.BlockDiagWiFi);
                case DeviceBaseOperation.RefreshRcd:
                    return ReadDiag(device, adr, diag.BlockRcd);
                case DeviceBaseOperation.RefreshZe:
                    // The Ze block carries the model's address itself, and the request goes to
                    // address 0.
                    diag.BlockRielta5_Ze.ZeAdr = (byte)adr;
                    return ReadDiag(device, 0, diag.BlockRielta5_Ze);
                case DeviceBaseOperation.RefreshSensors:
                    return RefreshSensors(model, device);
                case DeviceBaseOperation.RefreshTemp:
                    return ReadDiag(device, adr, diag.BlockTemp);
                case DeviceBaseOperation.RefreshExDs18:
                    return ReadDiag(device, adr, diag.BlockExDs18);
                case DeviceBaseOperation.ReadTelemExDiag:
                    if (!device.GetTelemExDiag(ref diag.TelemExDiag)) return false;
                    // Marks that TelemExDiag holds read data once the first read has succeeded.
                    diag.TelemExDiagIsReadAtLeastOnce = true;
                    return true;
            }
            // Operations not listed count as done, so they never end a pass.
            return true;
        }
        //-----------------------------------------------------------------------------------
        // Радиодатчики: у PKSPIU они в модели DeviceSti; MSK-77 отдает их частями; страницы
        // 2-4 читаются, пока чтения удаются (вторая у MicroSiren - если модуль ее знает).
        private static bool RefreshSensors(MirevelDeviceModel model, MirevelDeviceConnect device)
        {
            int adr = model.Addr;
            // For PKSPIU the sensors are in the DeviceSti model: its type, diagnostics and
            // configuration are used, while the address stays model.Addr.
            MirevelDeviceModel sdm = model.Typ == MirevelDeviceTyp.PKSPIU ? model.DeviceSti : model;
            MirevelDeviceDiag diag = sdm.Diag;
            MirevelDiagBlockBase block = diag.BlockRielta;

            // MSK7701 and MSK7702 read the block part by part; with 3 parts from
            // DiagGetPartialParts, parts 0, 1 and 2 are read, stopping at the first failure.
            if (sdm.Typ == MirevelDeviceTyp.MSK7701 || sdm.Typ == MirevelDeviceTyp.MSK7702)
            {
                for (int part = 0; part < block.DiagGetPartialParts(); part++)
                {
                    if (!device.ReadDiag(adr, ref block, part)) return false;
                }
                return true;
            }

            if (!ReadDiag(device, adr, block)) return false;
            // Page 2 is read when present, but on MicroSiren only when
            // BlockShlsRemote.Is2Supported is set.
            if (diag.BlockRielta2 != null && (sdm.Typ != MirevelDeviceTyp.MicroSiren || sdm.Config.BlockShlsRemote.Is2Supported) &&
                !ReadDiag(device, adr, diag.BlockRielta2)) return false;
            // Pages 3 and 4 are read when present; any failed page returns false at once.
            if (diag.BlockRielta3 != null && !ReadDiag(device, adr, diag.BlockRielta3)) return false;
            if (diag.BlockRielta4 != null && !ReadDiag(device, adr, diag.BlockRielta4)) return false;
            return true;
        }
        //-----------------------------------------------------------------------------------
        // Чтение диагностического блока; у DAPOS - сервисным запросом service (ответ до 15 с).
        private static bool ReadDiag(MirevelDeviceConnect device, int adr, MirevelDiagBlockBase block, MirevelServiceBlockBase service = null)
        {
            // A service request waits up to 15000 ms; a plain read is called without a timeout
            // argument.
            if (service != null)
                return device.ReadService(adr, ref service, 15000);
            return device.ReadDiag(adr, ref block);
        }
        //-----------------------------------------------------------------------------------
        // Отпустить соединение, как окно обмена: TCP не разрывается (одну сессию делят
        // несколько панелей), захваченное этим потоком (ПЦН) освобождается.
        private static MirevelDeviceConnect Release(MirevelDeviceConnect device)
        {
            if (device != null)
            {
                // Disconnect(false) runs only for connected links other than TCP.
                if (device.ConnectTyp != DeviceConnectTyp.Tcp && device.IsConnected)
                    device.Disconnect(false);
                // The flag is cleared before the exit. Monitor.Exit throws
                // SynchronizationLockException if the calling thread does not hold device.Lock, so
                // the lock must have been taken on this worker thread.
                if (device.IsLocked)
                {
                    device.IsLocked = false;
                    Monitor.Exit(device.Lock);
                }
            }
            // Always null, so callers can clear their reference in the same statement.
            return null;
        }
    }
}
