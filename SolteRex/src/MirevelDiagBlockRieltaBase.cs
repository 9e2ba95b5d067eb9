/*
 * Reads the radio device table of the panel or of one zone expander and turns each device's flag
 * byte into icon opacities for a view. ZeAdr must be set before the request is built, because Read
 * sends it as the request data. The 1028-byte reply spans five PART_SIZE parts: four of 256 bytes
 * and one of 4. The base calls Write after every part with its whole assembled buffer, so records
 * not yet received keep their earlier or zero bytes. Count decides which records the opacity
 * getters show.
 */
using System;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Диагностика радиоустройств (радиодатчиков, радиоустройств расширителя зон Ze).
    ///  Запрос: адрес расширителя зон ZeAdr (0 - сам прибор). Ответ: число записей (байт),
    ///  3 резервных байта, затем DEVS_COUNT записей MirevelDiagRieltaDevice по 8 байт,
    ///  первые Count из них действительны: 4 + 128 * 8 = 1028 байт.
    /// </summary>
    public class MirevelDiagBlockRieltaBase : MirevelDiagBlockBase
    {
        /// <summary>
        /// The table length is fixed: the reply always carries all 128 record slots, whether or not
        /// they are used.
        /// </summary>
        public const int DEVS_COUNT = 128;
        public const int TOTAL_SIZE = 4 + DEVS_COUNT * MirevelDiagRieltaDevice.TOTAL_SIZE;

        /// <summary>
        /// Биты MirevelDiagRieltaDevice.Flags.
        /// </summary>
        public const byte FLAG_ALARM = 0x01;
        /// <summary>
        /// The flags are independent bits; a Flags value of 0x41, for example, has both FLAG_ALARM
        /// and FLAG_SABOTAGE set.
        /// </summary>
        public const byte FLAG_GUARD = 0x02;
        public const byte FLAG_DISCHARGE_SEC = 0x04;    // разряд резервной батареи
        public const byte FLAG_DISCHARGE_PRIM = 0x08;   // разряд основной батареи
        public const byte FLAG_DEFECT_1 = 0x10;
        public const byte FLAG_DEFECT_2 = 0x20;
        public const byte FLAG_SABOTAGE = 0x40;
        public const byte FLAG_OFFLINE = 0x80;          // нет связи с датчиком

        // Значок установленного признака виден полностью, снятого - притушен, как значки
        // режимов шлейфа (Shl.Control).
        private const double OPACITY_ON = 1.0;
        private const double OPACITY_OFF = 0.3;
        /// <summary>
        /// OPACITY_NONE hides an icon. It is used outside the valid records, and for alarm and
        /// guard on devices that are not zones.
        /// </summary>
        private const double OPACITY_NONE = 0.0;

        private byte _zeAdr;
        private int _count;
        private MirevelDiagRieltaDevice[] _devs;

        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Адрес RS-485 расширителя зон, чьи радиоустройства запрашиваются у прибора.
        /// </summary>
        public byte ZeAdr
        {
            get { return _zeAdr; }
            set { _zeAdr = value; }
        }
        //-----------------------------------------------------------------------------------
        public int Count
        {
            get { return _count; }
        }
        //-----------------------------------------------------------------------------------
        public MirevelDiagRieltaDevice[] Devs
        {
            get { return _devs; }
        }
        //-----------------------------------------------------------------------------------
        public MirevelDiagBlockRieltaBase(MirevelDiagBlockTyp typ)
            : base(typ)
        {
            _zeAdr = 0;
            // Count is 0 until the first read, so every icon stays hidden before then.
            _count = 0;
            // The records live for the whole life of the block, so counters kept in them
            // (BadLevelCounter) survive each new read.
            _devs = new MirevelDiagRieltaDevice[DEVS_COUNT];
            for (int i = 0; i < DEVS_COUNT; i++)
                _devs[i] = new MirevelDiagRieltaDevice();
        }
        //-----------------------------------------------------------------------------------
        public double GetOpacityAlarm(int idx, string strTypDetailed)
        {
            // Alarm and guard icons depend on device type: for a radio console, terminal, tag or
            // key the result is 0.0, whatever the flags.
            return IsZone(strTypDetailed) ? GetOpacity(idx, FLAG_ALARM) : OPACITY_NONE;
        }
        //-----------------------------------------------------------------------------------
        public double GetOpacityGuard(int idx, string strTypDetailed)
        {
            return IsZone(strTypDetailed) ? GetOpacity(idx, FLAG_GUARD) : OPACITY_NONE;
        }
        //-----------------------------------------------------------------------------------
        public double GetOpacityDischargeSec(int idx, string strTypDetailed)
        {
            // This getter and the ones after it ignore strTypDetailed and show their flag for any
            // device type.
            return GetOpacity(idx, FLAG_DISCHARGE_SEC);
        }
        //-----------------------------------------------------------------------------------
        public double GetOpacityDischargePrim(int idx, string strTypDetailed)
        {
            return GetOpacity(idx, FLAG_DISCHARGE_PRIM);
        }
        //-----------------------------------------------------------------------------------
        public double GetOpacityDefect_1(int idx, string strTypDetailed)
        {
            return GetOpacity(idx, FLAG_DEFECT_1);
        }
        //-----------------------------------------------------------------------------------
        public double GetOpacityDefect_2(int idx, string strTypDetailed)
        {
            return GetOpacity(idx, FLAG_DEFECT_2);
        }
        //-----------------------------------------------------------------------------------
        public double GetOpacitySabotage(int idx, string strTypDetailed)
        {
            return GetOpacity(idx, FLAG_SABOTAGE);
        }
        //-----------------------------------------------------------------------------------
        public double GetOpacityOffline(int idx, string strTypDetailed)
        {
            return GetOpacity(idx, FLAG_OFFLINE);
        }
        //-----------------------------------------------------------------------------------
        // Тревога и охрана есть только у датчиков зон; радиопульт, радиотерминал, радиометка
        // и радиоключ в охране не стоят.
        private static bool IsZone(string strTypDetailed)
        {
            // Compares against the text form of each excluded type, so the caller must pass that
            // same text. Any other string, null included, counts as a zone.
            return strTypDetailed != Attributes.ToText(MirevelShlTypDetailed.ShlRadioDisp) &&
                strTypDetailed != Attributes.ToText(MirevelShlTypDetailed.ShlRadioTerm) &&
                strTypDetailed != Attributes.ToText(MirevelShlTypDetailed.ShlRadioMap) &&
                strTypDetailed != Attributes.ToText(MirevelShlTypDetailed.ShlRadioKey);
        }
        //-----------------------------------------------------------------------------------
        // За пределами прочитанных записей значка нет.
        private double GetOpacity(int idx, byte flag)
        {
            // For example, with Count 3, idx 3 returns 0.0 even though record 3 holds bytes.
            if (idx < 0 || idx >= _count)
                return OPACITY_NONE;

            // Flags 0x41 give 1.0 for FLAG_ALARM and 0.3 for FLAG_GUARD.
            return (_devs[idx].Flags & flag) != 0 ? OPACITY_ON : OPACITY_OFF;
        }
        //-----------------------------------------------------------------------------------
        protected override byte[] Read()
        {
            // The request carries one data byte after the offset and length: the expander address.
            return new byte[] { ZeAdr };
        }
        //-----------------------------------------------------------------------------------
        protected override bool Write(byte[] buffer)
        {
            ByteList v = new ByteList(buffer);

            // Clamps a count byte above 128, such as 200, to 128 so that indexes stay within Devs.
            _count = Math.Min((int)v.GetByte8(), DEVS_COUNT);
            // Skips the three reserved bytes, so the records start at offset 4.
            v.GetBuffer(3);
            // Every slot is refilled, not only the first Count, so each record stays aligned with
            // its 8-byte slot.
            for (int i = 0; i < DEVS_COUNT; i++)
                _devs[i].Buffer = v.GetBuffer(MirevelDiagRieltaDevice.TOTAL_SIZE);

            return true;
        }
    }
}
