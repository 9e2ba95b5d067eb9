/*
 * Exposes the guard state of each of the 16 partitions as a raw byte, one byte per partition, in
 * partition order.
 */
using System;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Состояние охраны разделов: байт на раздел (0 - снят с охраны, 1 - под охраной,
    ///  2 - тревога), 16 разделов: 16 bytes.
    /// </summary>
    public class MirevelDiagBlockRcd : MirevelDiagBlockBase
    {
        public const int RAZDEL_COUNT = 16;

        private byte[] _guardStates;

        //-----------------------------------------------------------------------------------
        public byte[] GuardStates
        {
            get { return _guardStates; }
            set { _guardStates = value; }
        }
        //-----------------------------------------------------------------------------------
        public MirevelDiagBlockRcd()
            : base(MirevelDiagBlockTyp.Rcd)
        {
            // All bytes are zero until the first read, which by the state codes means every
            // partition is disarmed.
            GuardStates = new byte[RAZDEL_COUNT];
        }
        //-----------------------------------------------------------------------------------
        protected override bool Write(byte[] buffer)
        {
            // Stores the array passed in by the base class itself, so after a read GuardStates is
            // that 16-byte array, whose length matches RAZDEL_COUNT.
            GuardStates = buffer;
            return true;
        }
    }
}
