/*
 * Holds the 32 Easy telemetry channel readings from a diagnostic block. The constructor allocates
 * the array, and Write decodes the buffer into it in channel order, four bytes per float.
 */
using System;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Измеренные значения 32 каналов телеметрии Easy (в порядке каналов
    ///  DeviceBlockTelemEasy), по 4-байтному float LE: 128 bytes.
    /// </summary>
    public class MirevelDiagBlockTelemEx : MirevelDiagBlockBase
    {
        public const int CHANNELS_COUNT = 32;

        private float[] _values;

        //-----------------------------------------------------------------------------------
        public float[] Values
        {
            get { return _values; }
            set { _values = value; }
        }
        //-----------------------------------------------------------------------------------
        public MirevelDiagBlockTelemEx()
            : base(MirevelDiagBlockTyp.TelemEx)
        {
            // Write fills this array in place, so whatever array Values holds needs at least
            // CHANNELS_COUNT elements.
            Values = new float[CHANNELS_COUNT];
        }
        //-----------------------------------------------------------------------------------
        protected override bool Write(byte[] buffer)
        {
            ByteList v = new ByteList(buffer);

            // The ByteList reader advances after each float, so channel i comes from bytes 4*i to
            // 4*i+3. For example, channel 2 is bytes 8-11.
            for (int i = 0; i < CHANNELS_COUNT; i++)
                Values[i] = v.GetFloat();

            return true;
        }
    }
}
