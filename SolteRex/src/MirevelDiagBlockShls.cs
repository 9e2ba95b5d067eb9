/*
 * Decodes the 96-byte loop reply into parallel arrays, where States[i] and Resistances[i] describe
 * the same loop i. Each loop takes three consecutive bytes, read in order through one ByteList
 * cursor.
 */
using System;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Состояние проводных шлейфов. Layout: for each of 32 loops a state byte (DiagShlState)
    ///  and its resistance in ohms, 2 bytes LE (65535 - обрыв): 96 bytes.
    /// </summary>
    public class MirevelDiagBlockShls : MirevelDiagBlockBase
    {
        public const int SHLS_COUNT = 32;
        /// <summary>
        /// One state byte plus a two-byte resistance per loop gives 3 × 32 = 96, the reply length
        /// the base class expects.
        /// </summary>
        public const int TOTAL_SIZE = 3 * SHLS_COUNT;

        private DiagShlState[] _states;
        private ushort[] _resistances;

        //-----------------------------------------------------------------------------------
        public DiagShlState[] States
        {
            get { return _states; }
            set { _states = value; }
        }
        //-----------------------------------------------------------------------------------
        public ushort[] Resistances
        {
            get { return _resistances; }
            set { _resistances = value; }
        }
        //-----------------------------------------------------------------------------------
        public MirevelDiagBlockShls()
            : base(MirevelDiagBlockTyp.Shls)
        {
            States = new DiagShlState[SHLS_COUNT];
            Resistances = new ushort[SHLS_COUNT];
        }
        //-----------------------------------------------------------------------------------
        protected override bool Write(byte[] buffer)
        {
            ByteList v = new ByteList(buffer);

            for (int i = 0; i < SHLS_COUNT; i++)
            {
                // The byte is cast to DiagShlState without a check, so a code with no named member
                // keeps its numeric value.
                States[i] = (DiagShlState)v.GetByte8();
                // Bytes 0xE8 0x03 give 1000 ohms; 0xFF 0xFF give 65535, a break.
                Resistances[i] = v.GetByte16(Endianess.Little);
            }

            return true;
        }
    }
}
