using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace SolteRex
{
    /// <summary>
    /// Команды управления и обслуживания прибора (0xCC-0xDB): перезапуск, время, охрана,
    /// выходы, секретный ключ, счётчик АКБ, поиск и привязка радиодатчиков, поиск
    /// термодатчиков, тест вибромотора КТС, аналоговые входы; запись программы по XMODEM.
    /// Поиск и привязка идут в приборе долго: первый запрос (first) начинает операцию,
    /// следующие опрашивают её; пока она идёт, прибор отвечает "Команда выполняется"
    /// (CommandResultType.CmdExecute), и окно повторяет запрос.
    /// </summary>
    public partial class MirevelDeviceConnect
    {
        const int CMD_RESTART = 0xCC;           // без данных
        const int CMD_SET_TIME = 0xCD;          // секунды, минуты, часы, день, месяц, год от 2000
        const int CMD_SET_GUARD = 0xCE;         // раздел (с 0), 1 - взять под охрану, 0 - снять
        const int CMD_SET_RELE = 0xCF;          // выход (сквозной номер с 0), 1 - включить, 0 - выключить
        const int CMD_KEYS_SECRET = 0xD0;       // шаг (0 - ключ устройству RS-485, 1 - подготовка, 2 - запись), байты ключа
        const int CMD_BATTERY_HOURS_GET = 0xD1; // ответ: часы работы АКБ (4 байта LE)
        const int CMD_BATTERY_HOURS_SET = 0xD2; // часы работы АКБ (4 байта LE)
        const int CMD_SEARCH_DS18 = 0xD3;       // ответ: DS18_COUNT номеров ROM по 8 байт (0 - нет датчика)
        const int CMD_SEARCH_RIELTA = 0xD4;     // first, физ. адрес, лог. адрес, время связи (2 байта LE); ответ: датчик Rielta
        const int CMD_ROUTE_RIELTA = 0xD5;      // first, физ. адрес датчика, физ. адрес ретранслятора, 1 - добавить; ответ: ReltaRouteState
        const int CMD_OPERATE_SENSOR = 0xD6;    // first, категория, место, ключ операции (2 байта LE); ответ: датчик Pyronix
        const int CMD_LIVI_LIST = 0xD7;         // first; ответ: число каналов, каналы датчиков LiVi
        const int CMD_OPERATE_LIVI = 0xD8;      // first, категория, место, ключ (2 байта LE), серийный номер (4 байта LE); ответ: канал LiVi
        const int CMD_KTS_VIBRO = 0xD9;         // мощность вибромотора, %
        const int CMD_SIB_ANALOG = 0xDA;        // вход; ответ: код АЦП и значение (float LE каждое)
        const int CMD_SIB_ANALOG2 = 0xDB;       // группа, вход; ответ: значение (float LE)

        const int DS18_COUNT = 8;

        /// <summary>
        /// Перезапустить прибор.
        /// </summary>
        public bool RemoteRestart()
        {
            return Exchange(0, CMD_RESTART, null, 0) != null;
        }

        /// <summary>
        /// Установить в приборе время компьютера.
        /// </summary>
        public bool SetTime()
        {
            DateTime now = DateTime.Now;
            return Exchange(0, CMD_SET_TIME, new byte[] { (byte)now.Second, (byte)now.Minute, (byte)now.Hour,
                (byte)now.Day, (byte)now.Month, (byte)(now.Year - 2000) }, 0) != null;
        }

        /// <summary>
        /// Взять раздел razdel под охрану (state 1) или снять с охраны (state 0).
        /// </summary>
        public bool SetGuard(int razdel, int state)
        {
            return Exchange(0, CMD_SET_GUARD, new byte[] { (byte)razdel, (byte)state }, 0) != null;
        }

        /// <summary>
        /// Включить или выключить выход по его сквозному номеру (проводные, затем радиовыходы).
        /// </summary>
        public bool SetRele(int index, bool isOn)
        {
            return Exchange(0, CMD_SET_RELE, new byte[] { (byte)index, (byte)(isOn ? 1 : 0) }, 0) != null;
        }

        /// <summary>
        /// Секретный ключ считывателей: шаг 0 - передать ключ устройству по адресу adr, 1 - подготовка
        /// прибора, 2 - запись ключа (пока прибор пишет, он отвечает "Команда выполняется").
        /// </summary>
        public bool KeysSecretWrite(int adr, int step, byte[] key)
        {
            var bl = new ByteList();
            bl.AddByte8((byte)step);
            if (key != null) bl.AddBuffer(key);
            return Exchange(adr, CMD_KEYS_SECRET, bl.Buffer, 0) != null;
        }

        /// <summary>
        /// Счётчик часов работы аккумулятора.
        /// </summary>
        public bool BatteryHoursGet(int adr, ref int hours)
        {
            byte[] payload = Answer(adr, CMD_BATTERY_HOURS_GET, null, 4);
            if (payload == null) return false;
            hours = (int)new ByteList(payload).GetByte32(Endianess.Little);
            return true;
        }

        public bool BatteryHoursSet(int adr, int hours)
        {
            var bl = new ByteList();
            bl.AddByte32((uint)hours);
            return Exchange(adr, CMD_BATTERY_HOURS_SET, bl.Buffer, 0) != null;
        }

        /// <summary>
        /// Найти термодатчики DS18 на шине 1-Wire: DS18_COUNT мест, пустое - номер 0; null - ошибка.
        /// </summary>
        public DallasRomId[] SearchTemperatureSensors()
        {
            byte[] payload = Answer(0, CMD_SEARCH_DS18, null, DS18_COUNT * 8);
            if (payload == null) return null;
            var bl = new ByteList(payload);
            var ids = new DallasRomId[DS18_COUNT];
            for (int i = 0; i < DS18_COUNT; i++)
                ids[i] = new DallasRomId { Buffer = bl.GetBuffer(8) };
            return ids;
        }

        /// <summary>
        /// Поиск радиодатчика Rielta с адресами adrPhy/adrLog; null - не найден (пока ищет -
        /// "Команда выполняется").
        /// </summary>
        public DeviceBlockRieltaSensor SearchRieltaSensor(int adr, byte adrPhy, byte adrLog, ushort timeLink, bool first)
        {
            var bl = new ByteList();
            bl.AddByte8((byte)(first ? 1 : 0));
            bl.AddByte8(adrPhy);
            bl.AddByte8(adrLog);
            bl.AddByte16(timeLink);
            byte[] payload = Answer(adr, CMD_SEARCH_RIELTA, bl.Buffer, DeviceBlockRieltaSensor.TOTAL_SIZE);
            return payload == null ? null : new DeviceBlockRieltaSensor { Buffer = payload };
        }

        /// <summary>
        /// Добавить (isAdd 1) или убрать маршрут датчика через ретранслятор; Unknown - ошибка или
        /// прибор ещё считает маршрут.
        /// </summary>
        public ReltaRouteState RouteRieltaSensor(int adr, byte adrPhySensor, byte adrPhyRouter, byte isAdd, bool first)
        {
            byte[] payload = Answer(adr, CMD_ROUTE_RIELTA, new byte[] { (byte)(first ? 1 : 0), adrPhySensor, adrPhyRouter, isAdd }, 1);
            return payload == null ? ReltaRouteState.Unknown : (ReltaRouteState)payload[0];
        }

        /// <summary>
        /// Добавить или удалить (по ключу операции opKey) радиодатчик Pyronix на месте index
        /// категории category; ответ - датчик, как его записал прибор.
        /// </summary>
        public DeviceBlockPyronixSensor OperateSensor(int adr, byte category, byte index, ushort opKey, bool first)
        {
            var bl = new ByteList();
            bl.AddByte8((byte)(first ? 1 : 0));
            bl.AddByte8(category);
            bl.AddByte8(index);
            bl.AddByte16(opKey);
            byte[] payload = Answer(adr, CMD_OPERATE_SENSOR, bl.Buffer, DeviceBlockPyronixSensor.TOTAL_SIZE);
            return payload == null ? null : new DeviceBlockPyronixSensor { Buffer = payload };
        }

        /// <summary>
        /// Каналы радиодатчиков LiVi, которые прибор услышал в режиме поиска; null - ошибка.
        /// </summary>
        public ObservableCollection<LiviSearchInfo> LiviSensorGetList(int adr, bool first)
        {
            byte[] payload = Exchange(adr, CMD_LIVI_LIST, new byte[] { (byte)(first ? 1 : 0) }, 0);
            if (payload == null) return null;
            if (payload.Length < 1 || payload.Length != 1 + payload[0] * DeviceBlockLiviSensor.TOTAL_SIZE)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "ошибка длины принятого пакета " + payload.Length.ToStringEx());
                return null;
            }
            var bl = new ByteList(payload);
            int count = bl.GetByte8();
            var list = new ObservableCollection<LiviSearchInfo>();
            for (int i = 0; i < count; i++)
                list.Add(new LiviSearchInfo(new DeviceBlockLiviSensor { Buffer = bl.GetBuffer(DeviceBlockLiviSensor.TOTAL_SIZE) }, i));
            return list;
        }

        /// <summary>
        /// Привязать (category 1, датчик с серийным номером serial) или удалить канал LiVi на месте
        /// index; ответ - канал, как его записал прибор.
        /// </summary>
        public DeviceBlockLiviSensor OperateLiviSensor(int adr, byte category, byte index, ushort opKey, bool first, uint serial)
        {
            var bl = new ByteList();
            bl.AddByte8((byte)(first ? 1 : 0));
            bl.AddByte8(category);
            bl.AddByte8(index);
            bl.AddByte16(opKey);
            bl.AddByte32(serial);
            byte[] payload = Answer(adr, CMD_OPERATE_LIVI, bl.Buffer, DeviceBlockLiviSensor.TOTAL_SIZE);
            return payload == null ? null : new DeviceBlockLiviSensor { Buffer = payload };
        }

        /// <summary>
        /// Включить вибромотор КТС с мощностью power, %.
        /// </summary>
        public bool DiagKtsVibroTest(uint power)
        {
            return Exchange(0, CMD_KTS_VIBRO, new byte[] { (byte)power }, 0) != null;
        }

        /// <summary>
        /// Аналоговый вход: код АЦП value и значение в единицах входа valueReal.
        /// </summary>
        public bool GetSibAnalogIn(int input, ref float value, ref float valueReal)
        {
            byte[] payload = Answer(0, CMD_SIB_ANALOG, new byte[] { (byte)input }, 8);
            if (payload == null) return false;
            var bl = new ByteList(payload);
            value = bl.GetFloat();
            valueReal = bl.GetFloat();
            return true;
        }

        /// <summary>
        /// Значение входа input группы входов group.
        /// </summary>
        public bool GetSibAnalogIn2(int group, int input, ref float value)
        {
            byte[] payload = Answer(0, CMD_SIB_ANALOG2, new byte[] { (byte)group, (byte)input }, 4);
            if (payload == null) return false;
            value = new ByteList(payload).GetFloat();
            return true;
        }

        /// <summary>
        /// Записать программу sbin устройству по адресу addr (0 - самому прибору) по XMODEM-CRC через
        /// COM-порт (соединение без пароля: конструктор (port, baudrate)); загрузчик прибора просит
        /// передачу символом 'C'. Блоки по 128 байт: SOH, номер, его дополнение, данные, CRC-16
        /// (старший байт первым); первый блок - заголовок: адрес получателя и размер программы
        /// (4 байта LE), по нему загрузчик отбрасывает добивку последнего блока. Затем EOT.
        /// Ход записи - в progress; порт закрывается в конце.
        /// </summary>
        public bool XmodemWrite(int addr, byte[] sbin, IProgress<WriteSbinStatus> progress)
        {
            if (!_channel.Open())
            {
                LastError = _channel.LastError;
                return false;
            }
            try
            {
                if (!XmodemWaitStart())
                {
                    LastError = new ModuleError(ModuleErrorCode.Exception, Application.Current.FindResource("timeOut").ToString());
                    return false;
                }
                int blocks = (sbin.Length + XMODEM_BLOCK - 1) / XMODEM_BLOCK;
                var header = new ByteList();
                header.AddByte8((byte)addr);
                header.AddByte32((uint)sbin.Length);
                for (int i = 0; i <= blocks; i++)
                {
                    byte[] data = new byte[XMODEM_BLOCK];
                    if (i == 0)
                        Array.Copy(header.Buffer, data, header.Buffer.Length);
                    else
                    {
                        data.AsSpan().Fill(XMODEM_PAD);
                        int offset = (i - 1) * XMODEM_BLOCK;
                        Array.Copy(sbin, offset, data, 0, Math.Min(XMODEM_BLOCK, sbin.Length - offset));
                    }
                    var packet = new ByteList();
                    packet.AddByte8(XMODEM_SOH);
                    packet.AddByte8((byte)(i + 1));
                    packet.AddByte8((byte)~(i + 1));
                    packet.AddBuffer(data);
                    ushort crc = LinkBase.Crc16(data, 0, data.Length, 0); // CRC-16 XMODEM
                    packet.AddByte8((byte)(crc >> 8));
                    packet.AddByte8((byte)crc);
                    if (!XmodemSend(packet.Buffer)) return false;
                    if (progress != null)
                        progress.Report(new WriteSbinStatus(blocks == 0 ? 100 : i * 100.0 / blocks,
                            Application.Current.FindResource("writeFirmware").ToString() + " " + i.ToStringEx() + " / " + blocks.ToStringEx()));
                }
                return XmodemSend(new[] { XMODEM_EOT });
            }
            catch (Exception ex)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, _channel.LinkName + ": " + ex.Message);
                return false;
            }
            finally
            {
                _channel.Close();
            }
        }

        const int XMODEM_BLOCK = 128;
        const byte XMODEM_SOH = 0x01, XMODEM_EOT = 0x04, XMODEM_ACK = 0x06, XMODEM_NAK = 0x15, XMODEM_CAN = 0x18;
        const byte XMODEM_CRC_START = (byte)'C', XMODEM_PAD = 0x1A;
        const int XMODEM_START_MS = 30000;  // загрузчик просит передачу
        const int XMODEM_ANSWER_MS = 10000; // ответ на блок
        const int XMODEM_RETRIES = 10;

        bool XmodemWaitStart()
        {
            DateTime deadline = DateTime.Now.AddMilliseconds(XMODEM_START_MS);
            byte[] b = new byte[1];
            while (DateTime.Now < deadline)
            {
                if (_channel.ReceiveRaw(b, 0, 1, (int)(deadline - DateTime.Now).TotalMilliseconds + 1) == 1 && b[0] == XMODEM_CRC_START)
                    return true;
            }
            return false;
        }

        // Послать пакет и дождаться ACK; NAK или молчание - повтор, CAN - загрузчик прервал передачу.
        bool XmodemSend(byte[] packet)
        {
            byte[] b = new byte[1];
            for (int tries = 0; tries < XMODEM_RETRIES; tries++)
            {
                _channel.SendRaw(packet);
                DateTime deadline = DateTime.Now.AddMilliseconds(XMODEM_ANSWER_MS);
                while (DateTime.Now < deadline)
                {
                    if (_channel.ReceiveRaw(b, 0, 1, (int)(deadline - DateTime.Now).TotalMilliseconds + 1) != 1) continue;
                    if (b[0] == XMODEM_ACK) return true;
                    if (b[0] == XMODEM_NAK) break;
                    if (b[0] == XMODEM_CAN)
                    {
                        LastError = new ModuleError(ModuleErrorCode.Exception, _channel.LinkName + ": передача прервана прибором");
                        return false;
                    }
                    // прочее ('C' загрузчика, ждавшего первый блок) пропускается
                }
            }
            LastError = new ModuleError(ModuleErrorCode.Exception, _channel.LinkName + ": прибор не принял блок после " + XMODEM_RETRIES.ToStringEx() + " попыток");
            return false;
        }

        // Данные ответа ровно size байт; иначе null и LastError.
        byte[] Answer(int adr, int cmd, byte[] data, int size)
        {
            byte[] payload = Exchange(adr, cmd, data, 0);
            if (payload != null && payload.Length != size)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "ошибка длины принятого пакета " + payload.Length.ToStringEx());
                return null;
            }
            return payload;
        }
    }
}
