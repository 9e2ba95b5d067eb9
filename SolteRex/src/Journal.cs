using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Чтение и очистка журнала событий прибора (банк JournalBank) через соединение Device,
    ///  в рабочем потоке окна: ход работы уходит в поток как JournalStatus, прочитанные
    ///  события - в List и в файл записи журнала.
    ///  Запись журнала (RECORD_SIZE = 64 байта): номер события у прибора (4 байта LE,
    ///  0xFFFFFFFF - прибор события не нумерует), время (секунды, минуты, часы, день, месяц,
    ///  год от 2000), код события (2 байта LE, JournalIDEventCode/EventCode2/EventCode),
    ///  параметр (2 байта LE: номер шлейфа, пользователя, выхода; 0 - нет), широта и долгота
    ///  (4 байта LE со знаком, миллионные доли градуса; обе 0 - координат нет), текст
    ///  события 42 байта (сервисные записи; пустой - текст берется по коду).
    ///  Записи нумеруются от старой (0) к новой; читаются последние JournalMaxEvents.
    /// </summary>
    public class Journal
    {
        public const int RECORD_SIZE = 64;
        private const int TEXT_SIZE = 42;
        private const int RECORDS_PER_READ = 8;
        private const uint NO_COUNTER = 0xFFFFFFFF;

        private readonly int _adr;
        private readonly ModuleThreadBase _thread;
        private readonly MirevelDeviceTyp _typ;
        private TextWriter _writer;

        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Сколько последних событий читать; 65535 - все.
        /// </summary>
        public int JournalMaxEvents { get; set; }
        public byte JournalBank { get; set; }
        public MirevelDeviceConnect Device { get; set; }
        public List<JournalLogEvent> List { get; private set; }
        public string JournalError { get; private set; }

        //-----------------------------------------------------------------------------------
        public Journal(int adr, ModuleThreadBase thread, MirevelDeviceTyp typ)
        {
            _adr = adr;
            _thread = thread;
            _typ = typ;
            _writer = null;
            JournalMaxEvents = 65535;
            JournalBank = 0;
            List = new List<JournalLogEvent>();
            JournalError = "";
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Открыть файл записи журнала в папке данных пользователя (Journals); в него
        /// пишется каждый успешно прочитанный журнал.
        /// </summary>
        public bool JournalWriterOpen()
        {
            try
            {
                string dir = Path.Combine(LibFs.DirAppData, "Journals");
                Directory.CreateDirectory(dir);
                string name = _typ.ToString() + "_" + _adr.ToString() + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt";
                _writer = new StreamWriter(Path.Combine(dir, name), false, Encoding.UTF8);
                return true;
            }
            catch (Exception ex)
            {
                JournalError = ex.Message;
                return false;
            }
        }
        //-----------------------------------------------------------------------------------
        public void JournalWriterClose()
        {
            if (_writer != null)
            {
                _writer.Close();
                _writer = null;
            }
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Прочитать последние JournalMaxEvents событий банка JournalBank в List (старые
        /// первыми). false - ошибка обмена или остановка потока, причина в JournalError.
        /// </summary>
        public bool JournalLoad()
        {
            List = new List<JournalLogEvent>();

            int count;
            if (!Device.JournalCountGet(_adr, JournalBank, out count))
            {
                JournalError = Device.LastError.Message;
                return false;
            }

            int n = Math.Min(count, JournalMaxEvents);
            int first = count - n;
            string read = Application.Current.FindResource("read").ToString();
            for (int i = 0; i < n; i += RECORDS_PER_READ)
            {
                if (!_thread.IsRun)
                {
                    JournalError = Application.Current.FindResource("operInterrupted").ToString();
                    return false;
                }

                int k = Math.Min(RECORDS_PER_READ, n - i);
                byte[] data = Device.JournalRead(_adr, JournalBank, first + i, k);
                if (data == null)
                {
                    JournalError = Device.LastError.Message;
                    return false;
                }
                for (int j = 0; j < k; j++)
                {
                    byte[] record = new byte[RECORD_SIZE];
                    Array.Copy(data, j * RECORD_SIZE, record, 0, RECORD_SIZE);
                    List.Add(Parse(i + j + 1, record));
                }

                // 1..100: a percentage; 0 is kept for the connecting stage.
                _thread.RaiseCallbackAsync(new JournalStatus(Math.Max(1, (i + k) * 100 / n),
                    read + " " + (i + k).ToString() + " / " + n.ToString()));
            }

            if (_writer != null)
            {
                foreach (JournalLogEvent ev in List)
                    _writer.Write((ev.PrependCounter ? ev.Counter : "") + ev.Time + " - " + ev.Text + "\r\n");
                _writer.Flush();
            }
            return true;
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Очистить банк JournalBank; List становится пустым.
        /// </summary>
        public bool JournalClear()
        {
            _thread.RaiseCallbackAsync(new JournalStatus(0, Application.Current.FindResource("cleaning").ToString() + "..."));
            if (!Device.JournalClear(_adr, JournalBank))
            {
                JournalError = Device.LastError.Message;
                return false;
            }

            List = new List<JournalLogEvent>();
            _thread.RaiseCallbackAsync(new JournalStatus(100, Application.Current.FindResource("cleaning").ToString()));
            return true;
        }
        //-----------------------------------------------------------------------------------
        private static JournalLogEvent Parse(int index, byte[] record)
        {
            ByteList v = new ByteList(record);

            uint counter = v.GetByte32(Endianess.Little);
            byte sec = v.GetByte8(), min = v.GetByte8(), hour = v.GetByte8();
            byte day = v.GetByte8(), month = v.GetByte8(), year = v.GetByte8();
            ushort code = v.GetByte16(Endianess.Little);
            ushort param = v.GetByte16(Endianess.Little);
            int lat = (int)v.GetByte32(Endianess.Little);
            int lon = (int)v.GetByte32(Endianess.Little);
            string text = v.GetString(TEXT_SIZE, null);

            JournalLogEvent ev = new JournalLogEvent();
            ev.Index = index;
            ev.PrependCounter = counter != NO_COUNTER;
            ev.Counter = counter.ToString() + ". ";
            ev.Time = day.ToString("D2") + "." + month.ToString("D2") + "." + (2000 + year).ToString() + " " +
                hour.ToString("D2") + ":" + min.ToString("D2") + ":" + sec.ToString("D2");
            ev.Text = text != "" ? text : EventText(code) + (param != 0 ? " " + param.ToString() : "");
            ev.Gps = (lat != 0 || lon != 0) ?
                (lat / 1000000.0).ToString("F6", CultureInfo.InvariantCulture) + ", " + (lon / 1000000.0).ToString("F6", CultureInfo.InvariantCulture) : "";
            return ev;
        }
        //-----------------------------------------------------------------------------------
        // Текст по коду на языке интерфейса (как у реакций выходов); неизвестный код - числом.
        private static string EventText(ushort code)
        {
            IList<JournalIDMessage.JournalIDMessageStruct> l;
            string culture = Thread.CurrentThread.CurrentUICulture.Name;
            if (culture == "ru-RU")
                l = JournalIDMessage.EvRu;
            else if (culture == "tr-TR")
                l = JournalIDMessage.EvTr;
            else
                l = JournalIDMessage.EvEn;

            foreach (JournalIDMessage.JournalIDMessageStruct m in l)
            {
                if (m._nEventID == code)
                    return m._szMessage;
            }
            return "#" + code.ToString();
        }
    }
}
