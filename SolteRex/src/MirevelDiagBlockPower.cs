/*
 * Decodes the 8-byte power reply into a flag byte and two voltages; the reserved bytes are skipped
 * and not kept. Write reads through one ByteList cursor in wire order, so each read depends on the
 * reads before it having consumed the right number of bytes.
 */
using System;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Состояние источников питания. Layout: flags byte (POWER_FLAGS_*), reserved byte,
    ///  mains-side and battery voltages in millivolts (2 bytes LE each), 2 reserved bytes:
    ///  8 bytes.
    /// </summary>
    public class MirevelDiagBlockPower : MirevelDiagBlockBase
    {
        /// <summary>
        /// Several bits may be set at once; for example, 0x03 means mains is in order and a battery
        /// is connected.
        /// </summary>
        public const byte POWER_FLAGS_MAINS = 0x01;     // сеть 220 В в норме
        public const byte POWER_FLAGS_BAT = 0x02;       // батарея подключена
        public const byte POWER_FLAGS_BAT_LOW = 0x04;   // батарея разряжена

        private byte _powerFlags;
        private ushort _voltageMain;
        private ushort _voltageBat;

        //-----------------------------------------------------------------------------------
        public byte PowerFlags
        {
            get { return _powerFlags; }
            set { _powerFlags = value; }
        }
        //-----------------------------------------------------------------------------------
        public ushort VoltageMain
        {
            get { return _voltageMain; }
            set { _voltageMain = value; }
        }
        //-----------------------------------------------------------------------------------
        public ushort VoltageBat
        {
            get { return _voltageBat; }
            set { _voltageBat = value; }
        }
        //-----------------------------------------------------------------------------------
        public MirevelDiagBlockPower()
            : base(MirevelDiagBlockTyp.Power)
        {
            // Flags and voltages are zero until the first read, which shows as no mains and no
            // battery.
            PowerFlags = 0;
            VoltageMain = 0;
            VoltageBat = 0;
        }
        //-----------------------------------------------------------------------------------
        protected override bool Write(byte[] buffer)
        {
            ByteList v = new ByteList(buffer);

            PowerFlags = v.GetByte8();
            // Skips the reserved byte so that both voltages start at offset 2.
            v.GetByte8();
            // Little-endian: bytes 0xE0 0x2E give 0x2EE0 = 12000 mV. The last two reserved bytes
            // are left unread.
            VoltageMain = v.GetByte16(Endianess.Little);
            VoltageBat = v.GetByte16(Endianess.Little);

            return true;
        }
    }
}
