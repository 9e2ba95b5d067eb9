/*
 * Describes radio sensor kinds and the first block of user keys. RieltaSensorsTypes holds a static
 * table of sensor descriptors, which GetRieltaSensorsByType searches by their ClVer, Info and Desc
 * codes. RadioSensor is a separate descriptor that carries support flags. DeviceBlockKeys takes
 * its storage and serialization from DeviceBlockKeysArray and only adds the firmware check for
 * four keys per user.
 */
using System.Xml.Serialization;
using SolteRex;

namespace SolteRex
{
    public class RieltaSensor
    {
        private RadioSensorTyp _typ;
        private int _clver;
        private int _info;
        private int _desc;

        private string _title;

        public RadioSensorTyp Typ
        {
            get { return _typ; }
        }

        public int ClVer
        {
            get { return _clver; }
        }

        public int Info
        {
            get { return _info; }
        }

        public int Desc
        {
            get { return _desc; }
        }

        public string Title
        {
            get { return _title; }
        }

        public RieltaSensor(RadioSensorTyp typ, int clver, int info, int desc, string title)
        {
            _typ = typ;
            _clver = clver;
            _info = info;
            _desc = desc;
            _title = title;
        }
    }

    public class RadioSensor
    {
        private RadioSensorTyp _typ;
        private int _clver;
        private int _info;
        private string _title;

        public RadioSensorTyp Typ
        {
            get { return _typ; }
        }

        public int ClVer
        {
            get { return _clver; }
        }

        public int Info
        {
            get { return _info; }
        }

        public string Title
        {
            get { return _title; }
            // A null assignment is ignored, so Title keeps its previous value.
            set { if (value != null) _title = value; }
        }

        public bool IsNotSupportedByFirmware { get; set; }
        public bool IsNotSupportedByHardware { get; set; }

        public RadioSensor(RadioSensorTyp typ, int clver, int info, string title)
        {
            _typ = typ;
            _clver = clver;
            _info = info;
            _title = title;
            IsNotSupportedByFirmware = false;
            IsNotSupportedByHardware = false;
        }
    }

    public static class RieltaSensorsTypes
    {
        /// <summary>
        /// Returns the first table entry whose ClVer matches in the high four bits only and whose
        /// Info and Desc match exactly; for example, clver 0x13 and 0x1F both mask to 0x10 and
        /// match the entries built with 19. With no match it returns a new Unknow descriptor rather
        /// than null, and that descriptor is not added to List. Codes with a high nibble of 0, info
        /// 0 and desc 0 hit the first table entry, which has an empty title.
        /// </summary>
        public static RieltaSensor GetRieltaSensorsByType(int clver, int info, int desc)
        {
            foreach (var sensor in List)
            {
                if ((sensor.ClVer & 0xF0) == (clver & 0xF0) && sensor.Info == info && sensor.Desc == desc)
                    return sensor;
            }

            return new RieltaSensor(RadioSensorTyp.Unknow, 0, 0, 0, "Неизвестный тип");
        }

        public static System.Collections.Generic.List<RieltaSensor> List =
            new System.Collections.Generic.List<RieltaSensor>()
            {
                new RieltaSensor(RadioSensorTyp.Unknow, 0, 0, 0, ""),

                new RieltaSensor(RadioSensorTyp.Guard, 19, 16, 16, "Фотон-Ш2-РК"),
                new RieltaSensor(RadioSensorTyp.Guard, 19, 17, 16, "Фотон-РК"),
                new RieltaSensor(RadioSensorTyp.Guard, 19, 17, 16, "Фотон-РК"),

                new RieltaSensor(RadioSensorTyp.Guard, 20, 33, 16, "МК-РК-1"),
                new RieltaSensor(RadioSensorTyp.Guard, 20, 37, 32, "МК-РК-2"),

                new RieltaSensor(RadioSensorTyp.Guard, 19, 49, 16, "Стекло-3-РК"),

                new RieltaSensor(RadioSensorTyp.Fire, 17, 65, 16, "ПД-РК"),

                new RieltaSensor(RadioSensorTyp.Fire, 17, 81, 16, "ИПР-РК"),

                new RieltaSensor(RadioSensorTyp.Guard, 49, 48, 128, "КТС-РК"),
            };
    }

    /// <summary>
    /// Ключи 1..32 (DeviceBlockKeys2 holds 33..100). With four keys per user, user u owns slots
    /// u, u + 8, u + 16 and u + 24.
    /// Layout: version byte, 7 reserved bytes, then 32 eight-byte keys: 264 bytes.
    /// </summary>
    public class DeviceBlockKeys : DeviceBlockKeysArray
    {
        public const int KEY_COUNT = 32;

        /// <summary>
        /// Exposes _keys from DeviceBlockKeysArray directly, so setting this property replaces the
        /// array rather than copying into it.
        /// </summary>
        public DallasRomId[] Keys
        {
            get { return _keys; }
            set { _keys = value; }
        }

        /// <summary>
        /// Four keys per user from firmware 1.3.1 on; an unknown version counts as new.
        /// </summary>
        [XmlIgnore]
        public bool IsPrivat4KeysSupported { get; set; }

        public DeviceBlockKeys()
            : base(DeviceBlockBaseTyp.Keys, KEY_COUNT)
        {
        }

        /// <summary>
        /// Only IsPrivat4KeysSupported is updated; IsSupportedByFirmware is left as it is and
        /// TypDevice is not consulted. Firmware 1.2.9 gives false, while 1.3.1 or an unreported
        /// 0.0.0 gives true.
        /// </summary>
        protected override void OnSetVerDevice()
        {
            IsPrivat4KeysSupported = !(IsVerKnown() && IsVerBelow(1, 3, 1));
        }
    }
}
