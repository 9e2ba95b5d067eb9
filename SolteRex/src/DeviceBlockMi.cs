/*
 * Converts the settings of TCP/IP (GPRS) channel 1 between a 352-byte device image and editable
 * properties, built from two nested record types. DeviceBlockMi writes its header fields, then its
 * two server records and two SIM access point records through their Buffer properties, then the
 * protocol login and password. OnWrite reads them back in the same order using fixed sizes. The
 * server and access point records each encode themselves and have their own Factory, which the
 * block's OnFactory calls for each element. The protected constructor lets a derived block reuse
 * this layout under another block type.
 */
using System;
using System.Xml.Serialization;
using SolteRex;

namespace SolteRex
{
    /// <summary>
    /// Сервер канала TCP/IP: IP address (32 bits), first port (16 bits), port range width Delta
    /// (the last port is Port + Delta), 1 reserved byte: 8 bytes.
    /// </summary>
    public class DeviceBlockMiPoint
    {
        /// <summary>
        /// 4 bytes of IP + 2 bytes of port + 1 byte of delta + 1 reserved byte.
        /// </summary>
        public const int TOTAL_SIZE = 8;

        private IpAddr _ip;
        public IpAddr Ip
        {
            get { return _ip; }
            set { _ip = value; }
        }

        private ushort _port;
        public ushort Port
        {
            get { return _port; }
            set { _port = value; }
        }

        /// <summary>
        /// Width of the port range: Port 5000 with Delta 3 covers ports 5000 to 5003.
        /// </summary>
        private byte _delta;
        public byte Delta
        {
            get { return _delta; }
            set { _delta = value; }
        }

        [XmlIgnore]
        public byte[] Buffer
        {
            get { return this.Read(); }
            set { this.Write(value); }
        }

        public DeviceBlockMiPoint()
        {
            // Ip is created here so that Read can take Ip.Value even before Factory or Write runs.
            Ip = new IpAddr();
        }

        public void Factory()
        {
            Ip = new IpAddr();
            Port = 0;
            Delta = 0;
        }

        private byte[] Read()
        {
            var bl = new ByteList();
            bl.AddByte32(Ip.Value);
            bl.AddByte16(Port);
            bl.AddByte8(Delta);
            // The reserved byte is always written as 0.
            bl.AddByte8(0);
            return bl.Buffer;
        }

        private void Write(byte[] buffer)
        {
            var bl = new ByteList(buffer);
            // A new IpAddr is assigned rather than the old one changed, so an object obtained
            // earlier from Ip keeps its value. The trailing reserved byte is not read; OnWrite
            // hands each record a slice of exactly 8 bytes.
            Ip = new IpAddr();
            Ip.Value = bl.GetByte32();
            Port = bl.GetByte16();
            Delta = bl.GetByte8();
        }
    }

    /// <summary>
    /// Точка доступа оператора связи (SIM-карта): 32-byte login, 32-byte password, 64-byte APN:
    /// 128 bytes.
    /// </summary>
    public class DeviceBlockMiIsp
    {
        public const int LOGIN_SIZE = 32;
        public const int PASS_SIZE = 32;
        public const int APN_SIZE = 64;
        /// <summary>
        /// 32 + 32 + 64 = 128 bytes.
        /// </summary>
        public const int TOTAL_SIZE = LOGIN_SIZE + PASS_SIZE + APN_SIZE;

        private string _login;
        public string Login
        {
            get { return _login; }
            set { _login = value; }
        }

        private string _pass;
        public string Pass
        {
            get { return _pass; }
            set { _pass = value; }
        }

        private string _apn;
        public string Apn
        {
            get { return _apn; }
            set { _apn = value; }
        }

        [XmlIgnore]
        public byte[] Buffer
        {
            get { return this.Read(); }
            set { this.Write(value); }
        }

        public DeviceBlockMiIsp()
        {
            Factory();
        }

        public void Factory()
        {
            Login = "";
            Pass = "";
            Apn = "";
        }

        private byte[] Read()
        {
            var bl = new ByteList();
            // Per the layout, Pass begins at byte 32 of the record and Apn at byte 64.
            bl.AddString(Login, LOGIN_SIZE);
            bl.AddString(Pass, PASS_SIZE);
            bl.AddString(Apn, APN_SIZE);
            return bl.Buffer;
        }

        private void Write(byte[] buffer)
        {
            var bl = new ByteList(buffer);
            Login = bl.GetString(LOGIN_SIZE, null);
            Pass = bl.GetString(PASS_SIZE, null);
            Apn = bl.GetString(APN_SIZE, null);
        }
    }

    /// <summary>
    /// Канал TCP/IP (GPRS) 1.
    /// Layout: version byte, flag (1 - channel on), protocol byte, control suppression byte, test
    /// period in seconds (16 bits), return to the main network (the choice's number), event
    /// registration notice (1 - on), 8 reserved bytes, two 8-byte servers, two 128-byte SIM access
    /// points, the protocol's 32-byte login and password: 352 bytes.
    /// </summary>
    public class DeviceBlockMi : DeviceBlockBase
    {
        const int RESERVED_SIZE = 8;
        public const int PROT_STR_SIZE = 32;
        const int POINT_COUNT = 2;
        const int ISP_COUNT = 2;
        // A test message every ten minutes.
        const ushort TIME_DEFAULT = 600;

        private byte _flag;
        public byte Flag
        {
            get { return _flag; }
            set { _flag = value; }
        }

        private MirevelProto _proto;
        public MirevelProto Proto
        {
            get { return _proto; }
            set { _proto = value; }
        }

        private byte _ctlSuppres;
        public byte CtlSuppres
        {
            get { return _ctlSuppres; }
            set { _ctlSuppres = value; }
        }

        private ushort _time;
        public ushort Time
        {
            get { return _time; }
            set { _time = value; }
        }

        private byte _returnTime;
        public byte ReturnTime
        {
            get { return _returnTime; }
            set { _returnTime = value; }
        }

        private byte _eventReg;
        public byte EventReg
        {
            get { return _eventReg; }
            set { _eventReg = value; }
        }

        private byte[] _reserved;
        public byte[] Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

        private DeviceBlockMiPoint[] _points;
        public DeviceBlockMiPoint[] Points
        {
            get { return _points; }
            set { _points = value; }
        }

        private DeviceBlockMiIsp[] _isp;
        public DeviceBlockMiIsp[] Isp
        {
            get { return _isp; }
            set { _isp = value; }
        }

        private string _protLogin;
        public string ProtLogin
        {
            get { return _protLogin; }
            set { _protLogin = value; }
        }

        private string _protPass;
        public string ProtPass
        {
            get { return _protPass; }
            set { _protPass = value; }
        }

        public DeviceBlockMi()
            : this(DeviceBlockBaseTyp.Mi)
        {
        }

        /// <summary>
        /// Shared by DeviceBlockMi and derived blocks. Only the array slots and reserved bytes are
        /// created here; the scalar settings get their values in OnFactory or OnWrite.
        /// </summary>
        protected DeviceBlockMi(DeviceBlockBaseTyp typ)
            : base(typ)
        {
            Reserved = new byte[RESERVED_SIZE];
            // Point and access point objects are created once, reset in place by OnFactory and
            // refilled in place by OnWrite. References to them held elsewhere therefore stay
            // attached to this block.
            Points = new DeviceBlockMiPoint[POINT_COUNT];
            for (int i = 0; i < POINT_COUNT; i++)
                Points[i] = new DeviceBlockMiPoint();
            Isp = new DeviceBlockMiIsp[ISP_COUNT];
            for (int i = 0; i < ISP_COUNT; i++)
                Isp[i] = new DeviceBlockMiIsp();
        }

        protected override void OnFactory()
        {
            Flag = 0;
            // Factory settings: channel off, protocol V110, a test every 600 s, and servers and
            // access points emptied.
            Proto = MirevelProto.V110;
            CtlSuppres = 0;
            Time = TIME_DEFAULT;
            ReturnTime = 0;
            EventReg = 0;
            Reserved = new byte[RESERVED_SIZE];
            for (int i = 0; i < POINT_COUNT; i++)
                Points[i].Factory();
            for (int i = 0; i < ISP_COUNT; i++)
                Isp[i].Factory();
            ProtLogin = "";
            ProtPass = "";
        }

        protected override byte[] OnRead()
        {
            var bl = new ByteList();

            // Header offsets are version 0, flag 1, protocol 2, suppression 3, test period 4-5,
            // return 6, event notice 7 and reserved 8-15. Servers follow at 16 and 24, access
            // points at 32 and 160, the login at 288 and the password at 320, ending at 352.
            bl.AddByte8(Version);
            bl.AddByte8(Flag);
            // Proto is stored as one byte, so only the enum's low eight bits reach the device.
            bl.AddByte8((byte)Proto);
            bl.AddByte8(CtlSuppres);
            bl.AddByte16(Time);
            bl.AddByte8(ReturnTime);
            bl.AddByte8(EventReg);
            bl.AddBufferLimited(Reserved, RESERVED_SIZE);
            for (int i = 0; i < POINT_COUNT; i++)
                bl.AddBuffer(Points[i].Buffer);
            for (int i = 0; i < ISP_COUNT; i++)
                bl.AddBuffer(Isp[i].Buffer);
            bl.AddString(ProtLogin, PROT_STR_SIZE);
            bl.AddString(ProtPass, PROT_STR_SIZE);

            return bl.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            var bl = new ByteList(buffer);

            Version = bl.GetByte8();
            Flag = bl.GetByte8();
            // Any byte value is cast to MirevelProto, whether it names a member or not.
            Proto = (MirevelProto)bl.GetByte8();
            CtlSuppres = bl.GetByte8();
            Time = bl.GetByte16();
            ReturnTime = bl.GetByte8();
            EventReg = bl.GetByte8();
            Reserved = bl.GetBuffer(RESERVED_SIZE);
            for (int i = 0; i < POINT_COUNT; i++)
                Points[i].Buffer = bl.GetBuffer(DeviceBlockMiPoint.TOTAL_SIZE);
            for (int i = 0; i < ISP_COUNT; i++)
                Isp[i].Buffer = bl.GetBuffer(DeviceBlockMiIsp.TOTAL_SIZE);
            ProtLogin = bl.GetString(PROT_STR_SIZE, null);
            ProtPass = bl.GetString(PROT_STR_SIZE, null);

            return true;
        }
    }
}
