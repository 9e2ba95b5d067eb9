/*
 * Parses the modem diagnostic reply into signal level, registration state, flags and three
 * fixed-width strings. The same class serves both modems: the constructor's type argument, Modem1
 * or Modem2, picks the read command from the base table, and both share the 51-byte size. Write
 * reads the fields strictly in wire order through one ByteList cursor.
 */
using System;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Диагностика GSM модема (первого или второго). Layout: CSQ byte (0-31, 99 - неизвестно),
    ///  registration byte (коды +CREG: 0 - нет, 1 - домашняя сеть, 2 - поиск, 3 - отказ,
    ///  5 - роуминг), flags byte (MODEM_FLAGS_*), operator, IMEI and IMSI as 16-byte strings:
    ///  51 bytes.
    /// </summary>
    public class MirevelDiagBlockModem : MirevelDiagBlockBase
    {
        /// <summary>
        /// Three single-byte fields plus three 16-byte strings give 3 + 48 = 51 bytes, which is the
        /// reply length FromBuffer requires through the base table.
        /// </summary>
        public const int TOTAL_SIZE = 3 + 3 * STR_SIZE;
        private const int STR_SIZE = 16;

        /// <summary>
        /// These are bits of ModemFlags and are tested with a mask; for example, 0x03 has both the
        /// SIM bit and the GPRS bit set.
        /// </summary>
        public const byte MODEM_FLAGS_SIM = 0x01;
        public const byte MODEM_FLAGS_GPRS = 0x02;

        private byte _csq;
        private byte _reg;
        private byte _modemFlags;
        private string _operator;
        private string _imei;
        private string _imsi;

        //-----------------------------------------------------------------------------------
        public byte Csq
        {
            get { return _csq; }
            set { _csq = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte Reg
        {
            get { return _reg; }
            set { _reg = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte ModemFlags
        {
            get { return _modemFlags; }
            set { _modemFlags = value; }
        }
        //-----------------------------------------------------------------------------------
        public string Operator
        {
            get { return _operator; }
            set { _operator = value; }
        }
        //-----------------------------------------------------------------------------------
        public string Imei
        {
            get { return _imei; }
            set { _imei = value; }
        }
        //-----------------------------------------------------------------------------------
        public string Imsi
        {
            get { return _imsi; }
            set { _imsi = value; }
        }
        //-----------------------------------------------------------------------------------
        public MirevelDiagBlockModem(MirevelDiagBlockTyp typ)
            : base(typ)
        {
            // 99 is the "unknown" CSQ value, so an unread block does not show a signal level of 0.
            Csq = 99;
            Reg = 0;
            ModemFlags = 0;
            Operator = "";
            Imei = "";
            Imsi = "";
        }
        //-----------------------------------------------------------------------------------
        protected override bool Write(byte[] buffer)
        {
            ByteList v = new ByteList(buffer);

            Csq = v.GetByte8();
            Reg = v.GetByte8();
            ModemFlags = v.GetByte8();
            // By the layout, Operator occupies bytes 3-18, Imei bytes 19-34 and Imsi bytes 35-50
            // of the reply.
            Operator = v.GetString(STR_SIZE, null);
            Imei = v.GetString(STR_SIZE, null);
            Imsi = v.GetString(STR_SIZE, null);

            return true;
        }
    }
}
