/*
 * Finds the serial ports reported by Hardware.GetListMirevelUsbVirtCom, tries to open each one as
 * an unencrypted device connection, and keeps the list of connected devices in step with what is
 * plugged in. A background thread started by the constructor wakes every 100 ms and calls
 * ScheduleSearch, which runs a real scan only once its countdown has used up 1000 ms. Each scan
 * drops entries whose port has vanished, retries ports that are present but not yet connected, and
 * adds ports seen for the first time. Additions and removals are reported through Callback on the
 * WPF dispatcher thread, and StopThread ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace SolteRex
{
    /// <summary>
    /// Менеджер устройств протоколов USB VirtCom (RS232 USB). Использует менеджер устройств универсального протокола MIREVEL SerialCommand 
    /// </summary>
    public class MirevelDeviceManagerUsbVirtCom : ModuleBase
    {
        private const int TIME_SEARCH_USB = 1000;//каждые TIME_SEARCH_USB мс обновляется список подключенных устройств Virt Com
        private const int TIME_THREAD_POLL = 100;//время основного цикла потока очистки восстановления соединений с USB/RS232 (сканирует все доступные COM-порты)//Нельзя увеличивать выше 100мс!

        /// <summary>
        /// Thread state: -1 not running, 1 running, 0 stop requested. It is volatile so the worker
        /// and StopThread see each other's writes.
        /// </summary>
        private volatile int            _run;
        /// <summary>
        /// Lets StopThread wake the worker from its 100 ms wait instead of waiting for the timeout.
        /// </summary>
        private System.Threading.AutoResetEvent _event;
        private Thread                  _thread;//поток очистки и восстановления соединений

        /// <summary>
        /// Countdown in milliseconds to the next scan. It drops by 100 on each loop pass, so a scan
        /// happens on every tenth pass.
        /// </summary>
        private int                     _countUsbTimeSearch;

        /// <summary>
        /// One entry per port name that has been seen and is still present, tracking its connect
        /// state, retry counter and last error.
        /// </summary>
        private List<UsbDeviceInfo>     _listUsbVirtComDevices;
        /// <summary>
        /// Connections that answered; each is matched to its port through Channel.LinkName.
        /// </summary>
        private List<MirevelDeviceConnect>_listDevices;

        public List<MirevelDeviceConnect> Devices { get { return _listDevices; } }

        public event MirevelDeviceManagerUsbHandler Callback;

        //-----------------------------------------------------------------------------------
        public MirevelDeviceManagerUsbVirtCom() :
            base(ModuleTyp.DeviceConnectManagerUsbVirtCom, "ManUsbVirtCom")
        {
            // Starting at the full interval makes the first scan wait ten passes, about one
            // second.
            _countUsbTimeSearch = TIME_SEARCH_USB;
            _listUsbVirtComDevices = new List<UsbDeviceInfo>();
            _listDevices = new List<MirevelDeviceConnect>();
            Callback = null;

            // Stays -1 until WorkThread starts running and sets it to 1.
            _run = -1;
            _event = new System.Threading.AutoResetEvent(false);
            _thread = new Thread(WorkThread);
            _thread.Name = "SolteRex.ConnectManagerUsbVirtCom";
            _thread.Start();
        }
        //-----------------------------------------------------------------------------------
        private void RaiseEventCallback(bool isCreate, object data, UsbAuthType authMethod)
        {
            // Dispatcher.Invoke runs the handlers on the UI thread and blocks the worker until
            // they return, so a slow handler delays the next scan.
            if (this.Callback != null)
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    this.Callback(this, isCreate, data, authMethod);
                }));
        }
        //-----------------------------------------------------------------------------------
        private void RaiseUsbConnect(UsbDeviceInfo usbVirtComInfo)
        {
            // The discovery message is logged only on the first attempt for this entry, not on
            // each retry.
            if(!usbVirtComInfo.HaveSeenBefore)
            {
                usbVirtComInfo.HaveSeenBefore = true;
                trace_NOTIFY("Найдено устройство Virt Com " + usbVirtComInfo.ToString());
            }

            // A new connection object is built on every attempt, using the port name and the fixed
            // arguments shown.
            var mirevelInstance = new MirevelDeviceConnect(usbVirtComInfo.Name, 115200, "11111", MirevelDeviceTyp.Unknow, 0);

            // On success the device is listed, reported and marked connected, which makes later
            // scans skip this port.
            if (mirevelInstance.UnencryptedVersion())
            {
                mirevelInstance.UpdateExpectedTypSerialFromVersion();
                trace_NOTIFY("Добавлено устройство Virt Com (нешифрованным типом авторизации) " + mirevelInstance.Version.Title);
                _listDevices.Add(mirevelInstance);
                RaiseEventCallback(true, mirevelInstance, UsbAuthType.Unencrypted);
                usbVirtComInfo.IsConnected = true;
            }
            else
            {
                // On failure IsConnected stays false, so the port is retried later. The error is
                // logged only when its text differs from the previous one, so a port that keeps
                // failing the same way is logged once.
                if (usbVirtComInfo.RepeatingError != mirevelInstance.LastError.Message)
                {
                    usbVirtComInfo.RepeatingError = mirevelInstance.LastError.Message;
                    trace_ERROR("Ошибка подключения устройства Virt Com (нешифрованным типом авторизации) " + usbVirtComInfo.ToString() + ", " + mirevelInstance.LastError.Message);
                }
            }
        }
        //-----------------------------------------------------------------------------------
        private void RaiseUsbDisconnect(UsbDeviceInfo usbVirtComInfo)
        {
            trace_NOTIFY("Потеряно устройство Virt Com " + usbVirtComInfo.ToString());

            //Ищем, удаляем устройства Virt Com
            MirevelDeviceConnect mirevelInstanceLost = null;

            // Only the first device found on this port is removed.
            foreach (var device in _listDevices)
            {
                if (device.Channel.LinkName == usbVirtComInfo.Name)
                {
                    mirevelInstanceLost = device;
                    break;
                }
            }

            // If the port never produced a connection, only the loss message is logged.
            if (mirevelInstanceLost != null)
            {
                trace_NOTIFY("Удалено устройство Virt Com " + mirevelInstanceLost.Version.Title);

                _listDevices.Remove(mirevelInstanceLost);
                RaiseEventCallback(false, mirevelInstanceLost, UsbAuthType.No);
            }
        }
        //-----------------------------------------------------------------------------------
		private void ScheduleSearch()
		{
			// Example: with 1000 and 100, the counter goes 900, 800, … 0, so the scan below runs
			// on the tenth call and the counter is then reset to 1000.
			_countUsbTimeSearch -= TIME_THREAD_POLL;
			if (_countUsbTimeSearch <= 0)
			{
                _countUsbTimeSearch = TIME_SEARCH_USB;
                var listUsbVirtComDevicesActual = Hardware.GetListMirevelUsbVirtCom();//список актуальных (подключенных) устройств Virt Com

                //проверка ранее найденных Virt Com устройств
                bool isChanged = false;
                do
                {
                    isChanged = false;

                    // Removing from _listUsbVirtComDevices inside its foreach would break the
                    // enumeration. After each removal the pass therefore breaks out, and the
                    // do-while starts over until a pass removes nothing.
                    foreach (var known in _listUsbVirtComDevices)
                    {
                        bool isUpdateNotFoundNeed = true;
                        foreach (var portName in listUsbVirtComDevicesActual)
                        {
                            //Запись уже существует и устройство найдено
                            if (known.Name == portName)
                            {
                                isUpdateNotFoundNeed = false;

                                // A port that is already connected needs nothing more.
                                if (known.IsConnected)
                                    break;

                                //Кэширует операции по подключению, если новое устройство на одном порту будет успевать свапать старым (петля)
                                known.DecimationCounter++;
                                // Example: if DecimationCounterMax were 3, scans would raise the
                                // counter to 1, 2 and 3 and skip each time. The fourth scan would
                                // reach 4, reset the counter to 0 and retry, so a retry happens on
                                // every fourth scan.
                                if (known.DecimationCounter <= known.DecimationCounterMax)
                                    break;
                                known.DecimationCounter = 0;

                                RaiseUsbConnect(known);
                                break;
                            }
                        }
                        //Запись уже существует, но устройство не найдено - удаляем запись
                        if (isUpdateNotFoundNeed)
                        {
                            RaiseUsbDisconnect(known);
                            _listUsbVirtComDevices.Remove(known);
                            isChanged = true;
                            break;
                        }
                    }
                }
                while (isChanged);

                //запись не существует - добавляем запись
                do
                {
                    isChanged = false;
                    // Any port not yet in the known list becomes a new entry and gets an immediate
                    // connect attempt. The pass then restarts, the port just added is found and
                    // skipped, and the loop ends once no new ports remain.
                    foreach (var portName in listUsbVirtComDevicesActual)
                    {
                        bool isFound = false;
                        foreach (var known in _listUsbVirtComDevices)
                        {
                            if (known.Name == portName)
                            {
                                isFound = true;
                                break;
                            }
                        }
                        if (!isFound)
                        {
                            var usbInfo = new UsbDeviceInfo(portName);
                            _listUsbVirtComDevices.Add(usbInfo);

                            RaiseUsbConnect(usbInfo);

                            isChanged = true;
                            break;
                        }
                    }
                }
                while (isChanged);
            }
		}
        //-----------------------------------------------------------------------------------
        private void WorkThread()
		{   
            _run = 1;
            while (_run > 0)
            {
                // Returns after 100 ms, or as soon as StopThread sets the event.
                _event.WaitOne(TIME_THREAD_POLL);//Передача управления системе  

                ScheduleSearch();
            }

            // Tells StopThread that the loop has finished.
            _run = -1;
        }
        //-----------------------------------------------------------------------------------
        public void StopThread()
        {
            // There is nothing to stop when the thread has not started running or has already
            // finished.
            if (_run == -1)
                return;

            _run = 0;
            _event.Set();

            //Ждём получения ответа от потока до ~3 сек
            int timeOutMax = 30;
            int i = 0;
            for (; i < timeOutMax; i++)
            {
                Thread.Sleep(TIME_THREAD_POLL);
                if (_run == -1)
                    break;
            }

            if (i >= timeOutMax)
            {
                // When the timeout runs out, the state is forced back to "not running"; the thread is not
                // aborted (Thread.Abort is not supported on .NET 5+): with _run = 0 it ends after its current scan.
                _event.Reset();
                _run = -1;
                trace_ERROR("Истек период ожидания завершения потока " + _thread.Name);
            }
        }

    }//end of class

}//end of namespace
