/*
 * Keeps 32 reserved bytes and 66 sensor records and moves them to and from one flat byte image
 * through Buffer: the getter runs Read and the setter runs Write, both in the same order, reserved
 * bytes first and then sensors 1 to 66.
 */
using System.Xml.Serialization;
using System;
using System.Runtime.CompilerServices;
using System.Windows;

namespace SolteRex
{
    public class DeviceBlockPyronix : ModuleNotifyBase
    {
        private const int RESERVED_SIZE = 32;
        private byte[] _reserved;
        private DeviceBlockPyronixSensor[] _pyronixDev;

        public byte[] Reserved { 
            get { return _reserved; }
            set { _reserved = value; }
        }

        public DeviceBlockPyronixSensor[] Sensors {
            get { return _pyronixDev; }
            set { _pyronixDev = value; }
        }

        /// <summary>
        /// Excluded from XML so the data is serialized once, through Reserved and Sensors, not a
        /// second time as raw bytes.
        /// </summary>
        [XmlIgnore]
        public byte[] Buffer
        {
            get { return this.Read(); }
            set { this.Write(value); }
        }

        public DeviceBlockPyronix()
        {
            this.Reserved = new byte[RESERVED_SIZE];
            this.Sensors = new DeviceBlockPyronixSensor[66];

            // Sensor indices are 1-based: slot 0 gets Index 1 and slot 65 gets Index 66.
            for (int n = 0; n < 66; n++)
            {
                DeviceBlockPyronixSensor sen = new DeviceBlockPyronixSensor();
                sen.Index = (n+1);

                this.Sensors[n] = sen;
            }
        }

        public void Factory()
        {
            this.Reserved = new byte[RESERVED_SIZE];

            // Resets the existing sensor objects in place, so it relies on the 66-entry array the
            // constructor built.
            for (int n = 0; n < 66; n++)
            {
                this.Sensors[n].Factory();
            }
        }

        private void Write(byte[] buffer)
        {
            ByteList buf = new ByteList(buffer);
            this.Reserved = buf.GetBuffer(RESERVED_SIZE);

            // Each sensor takes the next 8 bytes, so with the reserved block a full image is 32 +
            // 66 × 8 = 560 bytes.
            for (int n = 0; n < 66; n++)
            {
                this.Sensors[n].Buffer = buf.GetBuffer(8);
            }
        }

        private byte[] Read()
        {
            ByteList buf = new ByteList();
            buf.AddBufferLimited(this.Reserved, RESERVED_SIZE);

            for (int n = 0; n < 66; n++)
            {
                buf.AddBuffer(this.Sensors[n].Buffer);
            }

            return buf.Buffer;
        }
    }
}
