/*
 * Holds the device's internal temperature in tenths of a degree from a diagnostic block. Write
 * reads a signed 16-bit little-endian value into Temp.
 */
using System;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Внутренний термодатчик прибора: температура в десятых долях градуса, 2 bytes LE
    ///  со знаком (NO_SENSOR - датчика нет).
    /// </summary>
    public class MirevelDiagBlockTemp : MirevelDiagBlockBase
    {
        public const short NO_SENSOR = short.MaxValue;

        private short _temp;

        //-----------------------------------------------------------------------------------
        public short Temp
        {
            get { return _temp; }
            set { _temp = value; }
        }
        //-----------------------------------------------------------------------------------
        public MirevelDiagBlockTemp()
            : base(MirevelDiagBlockTyp.Temp)
        {
            // Starting at NO_SENSOR rather than 0 keeps an unparsed block from looking like a real
            // reading of 0.0 degrees.
            Temp = NO_SENSOR;
        }
        //-----------------------------------------------------------------------------------
        protected override bool Write(byte[] buffer)
        {
            // The cast to short makes the 16 bits signed. For example, bytes F6 FF give 0xFFF6,
            // which becomes -10, that is -1.0 degrees.
            Temp = (short)new ByteList(buffer).GetByte16(Endianess.Little);
            return true;
        }
    }
}
