using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace SolteRex
{
    /// <summary>
    /// Менеджер подключения к серверу ПЦН (станции мониторинга): вход пользователя через ProtoMscLib,
    /// список приборов сервера с их состоянием на связи и общее соединение DeviceConnect (канал LinkPcn),
    /// которое модели приборов с подключением PCN/PCN2 берут в GetDeviceConnect.
    /// Связь с сервером - ProtoMscLib (TCP), библиотека PcnConnect.DllPath не загружается.
    /// </summary>
    public class MirevelDeviceManagerPcn : ModuleBase
    {
        /// <summary>
        /// Список приборов сервера: на каждый серийный номер (4 байта LE), тип (4 байта LE), на связи (1 байт).
        /// </summary>
        public const int IOCTRL_DEVICE_LIST = 300;

        readonly ProtoMscLib _lib = new ProtoMscLib();
        int _client = -1;

        /// <summary>
        /// Пользователь вошёл и канал к серверу не оборван.
        /// </summary>
        public bool IsConnected => DeviceConnect != null && _lib.IsOpened;

        /// <summary>
        /// Строка о состоявшемся подключении: сервер и пользователь.
        /// </summary>
        public string ConnectOk { get; private set; } = "";

        /// <summary>
        /// Приборы сервера по последнему запросу (меняется в потоке интерфейса).
        /// </summary>
        public List<MirevelPcnDevices> PcnDevices { get; } = new List<MirevelPcnDevices>();

        /// <summary>
        /// Идёт обновление состояний (QueryNow); сбрасывается, когда ответ сервера разобран.
        /// </summary>
        public bool IsRefreshPcnState { get; set; }

        /// <summary>
        /// Соединение с приборами через сервер (ConnectTyp PCN); null без подключения.
        /// </summary>
        public MirevelDeviceConnect DeviceConnect { get; private set; }

        /// <summary>
        /// Состояние прибора serial на сервере; data - соединение DeviceConnect. Вызывается в потоке интерфейса.
        /// </summary>
        public event MirevelDeviceManagerPcnHandler Callback;

        public MirevelDeviceManagerPcn() : base(ModuleTyp.DeviceConnectManagerPcn, "ManPcn")
        {
        }

        /// <summary>
        /// Подключиться к серверу pcnConnect (адрес, порт, пользователь) с паролем pass (его окно подключения
        /// не хранит) и получить список приборов. Прежнее подключение закрывается.
        /// </summary>
        public bool Connect(PcnConnect pcnConnect, string pass)
        {
            Disconnect();
            string server = pcnConnect.Addr + ":" + pcnConnect.Port;
            if (!_lib.Open(pcnConnect.Addr, pcnConnect.Port.ToIntEx(10)))
                return Fail();
            _client = _lib.CreateClient();
            if (_client < 0 || !_lib.MscConnect(_client, pcnConnect.User, pass))
            {
                Fail();
                _lib.Close();
                return false;
            }
            DeviceConnect = new MirevelDeviceConnect(DeviceConnectTyp.PCN, new LinkPcn(_lib, _client, "ПЦН " + server),
                "", MirevelDeviceTyp.Undefined, 0);
            ConnectOk = "Подключено к серверу " + server + ", пользователь " + pcnConnect.User;
            trace_NOTIFY(ConnectOk);
            Query();
            return true;
        }

        /// <summary>
        /// Выйти и закрыть канал; приборы списка сообщаются Offline.
        /// </summary>
        public void Disconnect()
        {
            if (DeviceConnect == null) return;
            DeviceConnect.Disconnect(false);
            _lib.MscDisconnect(_client);
            _lib.Close();
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                foreach (MirevelPcnDevices device in PcnDevices)
                    Callback?.Invoke(this, MirevelOnline.Offline, DeviceConnect, device.Serial);
                PcnDevices.Clear();
            }));
            DeviceConnect = null;
            ConnectOk = "";
            trace_NOTIFY("Отключено от сервера");
        }

        /// <summary>
        /// Запросить список и состояние приборов сейчас, не дожидаясь ответа: по его разборе IsRefreshPcnState сбрасывается.
        /// </summary>
        public void QueryNow()
        {
            ThreadPool.QueueUserWorkItem(_ => Query());
        }

        void Query()
        {
            var devices = new List<MirevelPcnDevices>();
            var online = new List<bool>();
            byte[] answer = null;
            if (IsConnected && _lib.MscIoCtrl(_client, IOCTRL_DEVICE_LIST, new byte[0], ref answer))
            {
                for (int i = 0; i + 9 <= answer.Length; i += 9)
                {
                    devices.Add(new MirevelPcnDevices { Serial = BitConverter.ToUInt32(answer, i), DevTyp = (MirevelDeviceTyp)BitConverter.ToInt32(answer, i + 4) });
                    online.Add(answer[i + 8] != 0);
                }
            }
            else if (IsConnected)
            {
                Fail();
                trace_ERROR("Список приборов сервера: " + LastError.Message);
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                PcnDevices.Clear();
                PcnDevices.AddRange(devices);
                for (int i = 0; i < devices.Count; i++)
                    Callback?.Invoke(this, online[i] ? MirevelOnline.Online : MirevelOnline.Exist, DeviceConnect, devices[i].Serial);
            }));
            IsRefreshPcnState = false;
        }

        bool Fail()
        {
            LastError = new ModuleError(ModuleErrorCode.Exception, _lib.LastError.Message);
            return false;
        }
    }
}
