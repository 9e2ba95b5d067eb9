/*
 * Converts the notification system's SIM-card settings between object fields and the device's byte
 * block. DeviceBlockStiNet holds one card and packs or parses a fixed 108-byte record through its
 * Buffer property. DeviceBlockSti owns an array of two such records, writes its version byte
 * followed by each record's bytes, and on parse hands consecutive 108-byte slices back to each
 * record. Field order in Read and Write defines the layout, so both must change together.
 */
using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Параметры одной SIM-карты (сети GSM): PIN-код, оператор связи, USSD-номера запроса
    /// собственного номера и баланса, разбор ответа о балансе (префикс суммы, признак минуса) и
    /// порог баланса в копейках.
    /// Layout: PIN code (8-byte string), operator name (32-byte string), own-number and balance
    /// USSD codes, balance prefix and minus sign (16-byte strings), balance threshold (32 bits):
    /// 108 bytes.
    /// </summary>
    public class DeviceBlockStiNet
    {
        public const int PIN_SIZE = 8;
        public const int PROVIDER_SIZE = 32;
        public const int STR_SIZE = 16;
        /// <summary>
        /// Four 16-byte strings plus PIN, operator and the 32-bit threshold: 8 + 32 + 4 * 16 + 4 =
        /// 108 bytes.
        /// </summary>
        public const int TOTAL_SIZE = PIN_SIZE + PROVIDER_SIZE + 4 * STR_SIZE + 4;

        public string Pin { get; set; }
        public string Provider { get; set; }
        public string SelfNumberUssd { get; set; }
        public string BalanceUssd { get; set; }
        public string BalancePrefix { get; set; }
        public string BalanceMinus { get; set; }
        public uint BalanceThreshold { get; set; }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public byte[] Buffer
        {
            // Each get builds a fresh array from the current fields, and each set reparses every
            // field, so edits to a returned array do not reach the object.
            get { return Read(); }
            set { Write(value); }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockStiNet()
        {
            // Strings start as empty text rather than null before the first Read.
            Factory();
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            Pin = "";
            Provider = "";
            SelfNumberUssd = "";
            BalanceUssd = "";
            BalancePrefix = "";
            BalanceMinus = "";
            BalanceThreshold = 0;
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            // This order is the record layout; Write reads the same sequence, so moving one line
            // here shifts every later field.
            bl.AddString(Pin, PIN_SIZE);
            bl.AddString(Provider, PROVIDER_SIZE);
            bl.AddString(SelfNumberUssd, STR_SIZE);
            bl.AddString(BalanceUssd, STR_SIZE);
            bl.AddString(BalancePrefix, STR_SIZE);
            bl.AddString(BalanceMinus, STR_SIZE);
            // The threshold fills the last four bytes of the record.
            bl.AddByte32(BalanceThreshold);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            Pin = bl.GetString(PIN_SIZE, null);
            Provider = bl.GetString(PROVIDER_SIZE, null);
            SelfNumberUssd = bl.GetString(STR_SIZE, null);
            BalanceUssd = bl.GetString(STR_SIZE, null);
            BalancePrefix = bl.GetString(STR_SIZE, null);
            BalanceMinus = bl.GetString(STR_SIZE, null);
            // Fields are parsed in the order Read writes them, so the two methods must stay in
            // step.
            BalanceThreshold = bl.GetByte32();
        }
    }

    //***********************************************************************************
    /// <summary>
    /// Система передачи извещений: параметры SIM-карт.
    /// Layout: version byte, then NETS_COUNT SIM records of 108 bytes: 217 bytes.
    /// </summary>
    public class DeviceBlockSti : DeviceBlockBase
    {
        public const int NETS_COUNT = 2;

        /// <summary>
        /// OnFactory, OnRead and OnWrite index this array from 0 to NETS_COUNT - 1, so an array
        /// given through Nets needs at least that many non-null entries.
        /// </summary>
        private DeviceBlockStiNet[] _nets;
        //-----------------------------------------------------------------------------------
        public DeviceBlockStiNet[] Nets
        {
            get { return _nets; }
            set { _nets = value; }
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Whether the device takes the USSD request for its own number. No firmware limit is
        /// known here, so every device with this block offers it.
        /// </summary>
        [XmlIgnore]
        public bool IsSelfNumberSupported
        {
            get { return IsSupportedByFirmware; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockSti()
            : base(DeviceBlockBaseTyp.Sti)
        {
            // Records are created once here; OnFactory and OnWrite then reuse them in place.
            Nets = new DeviceBlockStiNet[NETS_COUNT];
            for (int i = 0; i < NETS_COUNT; i++)
                Nets[i] = new DeviceBlockStiNet();
        }
        //-----------------------------------------------------------------------------------
        protected override void OnFactory()
        {
            // Resets the existing records instead of replacing them, so references held to Nets
            // elements stay valid.
            for (int i = 0; i < NETS_COUNT; i++)
                Nets[i].Factory();
        }
        //-----------------------------------------------------------------------------------
        protected override byte[] OnRead()
        {
            ByteList bl = new ByteList();

            // Version byte first, then the records: 1 + 2 * 108 = 217 bytes.
            bl.AddByte8(Version);
            for (int i = 0; i < NETS_COUNT; i++)
                bl.AddBufferLimited(Nets[i].Buffer, DeviceBlockStiNet.TOTAL_SIZE);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        protected override bool OnWrite(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            Version = bl.GetByte8();
            // Each 108-byte slice goes to the record's Buffer setter, which parses it.
            for (int i = 0; i < NETS_COUNT; i++)
                Nets[i].Buffer = bl.GetBuffer(DeviceBlockStiNet.TOTAL_SIZE);

            // No length check is made here; the result is always true.
            return true;
        }
    }
}
