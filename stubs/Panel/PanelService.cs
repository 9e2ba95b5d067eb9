// Stand-in for an alarm panel (device): its journal, diagnostics, service requests and control commands as
// MirevelDeviceConnect asks for them (SolteRex/src/MirevelDeviceConnect.Journal.cs and .Service.cs): a clock
// running from 01.01.2020 until the configurator sets it, partitions' guard states, outputs, a battery hour counter,
// a journal of 64-byte records, the radio and 1-Wire sensors it "hears" when asked to search, and the Touch Memory
// key held to its reader (--tm).
// The hub's state answers at every RS-485 address; only the hub (address 0, bank 0) has journal events.
using SolteRex;

namespace PanelStandIn;

partial class Panel
{
    const byte RESULT_RELE_WRONG_NUM = 5, RESULT_CMD_EXECUTE = 7, RESULT_RAZDEL_NOT_PRESENT = 8, RESULT_DATA_WRONG = 12;
    const int SEARCH_MS = 500; // a search, routing or binding runs this long in the panel

    TimeSpan _clock = new DateTime(2020, 1, 1) - DateTime.Now; // panel time = now + _clock
    readonly byte[] _guard = new byte[MirevelDiagBlockRcd.RAZDEL_COUNT];
    readonly bool[] _outputs = new bool[MirevelDiagBlockOutputs.OUTPUTS_COUNT];
    int _batteryHours = 1234;
    bool _keysSecretPrepared;
    uint _eventNo = 4;
    readonly Dictionary<byte, DateTime> _started = new Dictionary<byte, DateTime>(); // long operation -> its start
    readonly Dictionary<(byte adr, byte bank), List<byte[]>> _journal = new Dictionary<(byte, byte), List<byte[]>>
    {
        [(0, 0)] = new List<byte[]>
        {
            Record(1, new DateTime(2019, 12, 31, 18, 2, 10), (ushort)JournalIDEventCode.SetGuardStateOnByKey, 1, ""),
            Record(2, new DateTime(2019, 12, 31, 22, 47, 3), (ushort)JournalIDEventCode.AlarmZone, 3, ""),
            Record(3, new DateTime(2019, 12, 31, 22, 51, 40), (ushort)JournalIDEventCode.SetGuardStateOffByKey, 1, ""),
            Record(4, new DateTime(2019, 12, 31, 23, 15, 0), (ushort)JournalIDEventCode.FaultBat, 0, ""),
        }
    };
    // heard in search mode: two LiVi sensors, two DS18 on the 1-Wire bus
    static readonly DeviceBlockLiviSensor[] LiviHeard =
    {
        new DeviceBlockLiviSensor { LTyp = 4098, LSrl = 700101 },
        new DeviceBlockLiviSensor { LTyp = 4101, LSrl = 700102 },
    };
    static readonly ulong[] Ds18Heard = { 0x3C00000A1B2C3D28, 0x5E00000A1B2C4E28 };

    byte RunService(byte adr, byte cmd, byte[] data, ref byte[] payload)
    {
        if (cmd >= 0xB0 && cmd <= 0xC2)
        {
            payload = Slice(Diag(cmd), data);
            return RESULT_OK;
        }
        byte result;
        switch (cmd)
        {
            case 0xC4: // TM key at the power unit's reader: none
                payload = Enumerable.Repeat((byte)0xFF, 8).ToArray();
                return RESULT_OK;
            case 0xC5: // tamper, loops, outputs through the service request: the diag block's bytes
                payload = Fit(Diag(0xB5), 2);
                return RESULT_OK;
            case 0xC6:
                payload = Fit(Diag(0xBD), MirevelDiagBlockShls.TOTAL_SIZE);
                return RESULT_OK;
            case 0xC7:
                payload = Fit(Diag(0xBE), MirevelDiagBlockOutputs.OUTPUTS_COUNT);
                return RESULT_OK;

            case 0xC8: // journal: bank -> count
                payload = BitConverter.GetBytes((ushort)Journal(adr, data[0]).Count);
                return RESULT_OK;
            case 0xC9: // bank, first record (LE16), count -> records
            {
                var records = Journal(adr, data[0]);
                int first = BitConverter.ToUInt16(data, 1), count = data[3];
                if (first + count > records.Count) return RESULT_DATA_WRONG;
                payload = records.Skip(first).Take(count).SelectMany(r => r).ToArray();
                return RESULT_OK;
            }
            case 0xCA: // bank
                Journal(adr, data[0]).Clear();
                return RESULT_OK;

            case 0xCC: // restart: outputs come up off
                Array.Clear(_outputs);
                Log("Перезапуск по команде");
                return RESULT_OK;
            case 0xCD: // sec, min, hour, day, month, year from 2000
                _clock = new DateTime(2000 + data[5], data[4], data[3], data[2], data[1], data[0]) - DateTime.Now;
                Log("Установка времени");
                return RESULT_OK;
            case 0xCE: // partition, 1 arm / 0 disarm
                if (data[0] >= _guard.Length) return RESULT_RAZDEL_NOT_PRESENT;
                _guard[data[0]] = data[1];
                return RESULT_OK;
            case 0xCF: // output, 1 on / 0 off
                if (data[0] >= _outputs.Length) return RESULT_RELE_WRONG_NUM;
                _outputs[data[0]] = data[1] != 0;
                return RESULT_OK;
            case 0xD0: // secret key: step 0 to a peripheral, 1 prepare, 2 write 8 bytes
                if (data[0] == 1) _keysSecretPrepared = true;
                else if (data[0] == 2 && (!_keysSecretPrepared || data.Length != 9)) return RESULT_DATA_WRONG;
                return RESULT_OK;
            case 0xD1:
                payload = BitConverter.GetBytes(_batteryHours);
                return RESULT_OK;
            case 0xD2:
                _batteryHours = BitConverter.ToInt32(data, 0);
                return RESULT_OK;
            case 0xD3: // 8 ROM places, empty ones zero
                payload = Ds18Heard.SelectMany(BitConverter.GetBytes).Concat(new byte[8 * (8 - Ds18Heard.Length)]).ToArray();
                return RESULT_OK;

            case 0xD4: // first, physical and logical address, link time (LE16) -> the Rielta sensor found there
                if ((result = LongOperation(cmd, data[0])) != RESULT_OK) return result;
                payload = new DeviceBlockRieltaSensor { AdrPhy = data[1], AdrLog = data[2], Clver = 19, Info = 17, Desc = 16 }.Buffer;
                return RESULT_OK;
            case 0xD5: // first, sensor, router, 1 add / 0 remove -> ReltaRouteState
                if ((result = LongOperation(cmd, data[0])) != RESULT_OK) return result;
                payload = new[] { (byte)(data[3] == 1 ? ReltaRouteState.CompleteAdd : ReltaRouteState.CompleteRemove) };
                return RESULT_OK;
            case 0xD6: // first, category (from 1), place, key (LE16) -> the Pyronix sensor registered
                if ((result = LongOperation(cmd, data[0])) != RESULT_OK) return result;
                payload = new DeviceBlockPyronixSensor { PyroCategory = (byte)(data[1] - 1), PyroType = 1 }.Buffer;
                return RESULT_OK;
            case 0xD7: // first -> count, LiVi channels heard
                if ((result = LongOperation(cmd, data[0])) != RESULT_OK) return result;
                payload = new[] { (byte)LiviHeard.Length }.Concat(LiviHeard.SelectMany(s => s.Buffer)).ToArray();
                return RESULT_OK;
            case 0xD8: // first, category (1 bind), place, key (LE16), serial (LE32) -> the channel as written
            {
                if (data[1] != 1)
                {
                    payload = new DeviceBlockLiviSensor().Buffer; // the place is emptied
                    return RESULT_OK;
                }
                var sensor = LiviHeard.FirstOrDefault(s => s.LSrl == BitConverter.ToUInt32(data, 5));
                if (sensor == null) return RESULT_DEV_NO_ANSWER;
                payload = sensor.Buffer;
                return RESULT_OK;
            }
            case 0xD9: // vibro motor power, %
                return data[0] > 100 ? RESULT_DATA_WRONG : RESULT_OK;
            case 0xDA: // input -> ADC code, volts
            {
                if (data[0] >= 8) return RESULT_DATA_WRONG;
                float code = 2048 + 100 * data[0];
                payload = BitConverter.GetBytes(code).Concat(BitConverter.GetBytes(code * 3.3f / 4096)).ToArray();
                return RESULT_OK;
            }
            case 0xDB: // group, input -> value
                payload = BitConverter.GetBytes(10f * data[0] + data[1]);
                return RESULT_OK;
        }
        return RESULT_CMD_UNKNOWN;
    }

    // "first" starts the operation; until SEARCH_MS has passed the panel answers "command executing";
    // a poll with nothing started is an error.
    byte LongOperation(byte cmd, byte first)
    {
        if (first == 1) _started[cmd] = DateTime.Now;
        if (!_started.TryGetValue(cmd, out var start)) return RESULT_ERROR;
        return (DateTime.Now - start).TotalMilliseconds < SEARCH_MS ? RESULT_CMD_EXECUTE : RESULT_OK;
    }

    List<byte[]> Journal(byte adr, byte bank)
    {
        if (!_journal.TryGetValue((adr, bank), out var records)) _journal[(adr, bank)] = records = new List<byte[]>();
        return records;
    }

    // a service record of the hub, at the panel's time
    void Log(string text) => Journal(0, 0).Add(Record(++_eventNo, DateTime.Now + _clock, 0, 0, text));

    // number (LE32), sec, min, hour, day, month, year from 2000, code (LE16), parameter (LE16), latitude and
    // longitude (LE32 each, none), text (42 bytes)
    static byte[] Record(uint no, DateTime t, ushort code, ushort param, string text)
    {
        var r = new byte[SolteRex.Journal.RECORD_SIZE];
        BitConverter.GetBytes(no).CopyTo(r, 0);
        new[] { (byte)t.Second, (byte)t.Minute, (byte)t.Hour, (byte)t.Day, (byte)t.Month, (byte)(t.Year - 2000) }.CopyTo(r, 4);
        BitConverter.GetBytes(code).CopyTo(r, 10);
        BitConverter.GetBytes(param).CopyTo(r, 12);
        Conv.DeviceEncoding.GetBytes(text).CopyTo(r, 22);
        return r;
    }

    // A diag block's meaningful bytes (MirevelDiagBlock* layouts); the rest, and the blocks not named, are zeros.
    byte[] Diag(byte cmd)
    {
        var b = new List<byte>();
        switch (cmd)
        {
            case 0xB9: // modem: CSQ, registered at home, SIM + GPRS, operator, IMEI, IMSI
            case 0xBA:
                b.AddRange(new byte[] { 18, 1, MirevelDiagBlockModem.MODEM_FLAGS_SIM | MirevelDiagBlockModem.MODEM_FLAGS_GPRS });
                b.AddRange(Fit(Conv.DeviceEncoding.GetBytes("TestNet"), 16));
                b.AddRange(Fit(Conv.DeviceEncoding.GetBytes("356938035643809"), 16));
                b.AddRange(Fit(Conv.DeviceEncoding.GetBytes("250011234567890"), 16));
                break;
            case 0xB6: // Touch Memory: new-key flag, key; a key held to the reader is touched anew at every read
                if (_tm != null) b.AddRange(new byte[] { 1 }.Concat(_tm));
                break;
            case 0xBB:
                b.AddRange(Conv.DeviceEncoding.GetBytes("Баланс 150.00 р."));
                break;
            case 0xBC:
                b.AddRange(_guard);
                break;
            case 0xBD: // loops 1-2 normal, 3 broken, 4 in alarm
                foreach (var (state, ohm) in new[] { (DiagShlState.Norm, 4700), (DiagShlState.Norm, 4700), (DiagShlState.Break, 65535), (DiagShlState.Alarm, 9100) })
                    b.AddRange(new[] { (byte)state }.Concat(BitConverter.GetBytes((ushort)ohm)));
                break;
            case 0xBE:
                b.AddRange(_outputs.Select(o => (byte)(o ? 1 : 0)));
                break;
            case 0xBF: // mains and battery present, 13.8 V, 12.6 V
                b.AddRange(new byte[] { MirevelDiagBlockPower.POWER_FLAGS_MAINS | MirevelDiagBlockPower.POWER_FLAGS_BAT, 0 });
                b.AddRange(BitConverter.GetBytes((ushort)13800).Concat(BitConverter.GetBytes((ushort)12600)));
                break;
            case 0xC0: // 23.5 °C
                b.AddRange(BitConverter.GetBytes((short)235));
                break;
            case 0xC1: // one external DS18 at 21.5 °C
                b.AddRange(BitConverter.GetBytes((short)215));
                for (int i = 1; i < MirevelDiagBlockExDs18.SENSORS_COUNT; i++) b.AddRange(BitConverter.GetBytes(MirevelDiagBlockTemp.NO_SENSOR));
                break;
            case 0xC2: // telemetry channels 1-2
                b.AddRange(BitConverter.GetBytes(21.5f).Concat(BitConverter.GetBytes(48f)));
                break;
        }
        return b.ToArray();
    }

    static byte[] Fit(byte[] bytes, int size)
    {
        Array.Resize(ref bytes, size);
        return bytes;
    }
}
