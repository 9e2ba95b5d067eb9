/*
 * Holds the enclosure tamper state from a device diagnostic block. Write copies the first byte of
 * the received buffer into State, and StateLocalized turns that byte into text from the
 * application's resources.
 */
using System;
using System.Windows;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Состояние тампера (датчика вскрытия корпуса). Layout: state byte (0 - корпус закрыт,
    ///  иначе вскрыт), reserved byte: 2 bytes.
    /// </summary>
    public class MirevelDiagBlockTamper : MirevelDiagBlockBase
    {
        private byte _state;

        //-----------------------------------------------------------------------------------
        public byte State
        {
            get { return _state; }
            set { _state = value; }
        }
        //-----------------------------------------------------------------------------------
        public string StateLocalized
        {
            get
            {
                // State 0 picks "enclosureNorm"; any other value, such as 1 or 255, picks
                // "enclosureOpened".
                return Application.Current.FindResource(State == 0 ? "enclosureNorm" : "enclosureOpened").ToString();
            }
        }
        //-----------------------------------------------------------------------------------
        public MirevelDiagBlockTamper()
            : base(MirevelDiagBlockTyp.Tamper)
        {
            // Until a block is parsed, the enclosure reads as closed.
            State = 0;
        }
        //-----------------------------------------------------------------------------------
        protected override bool Write(byte[] buffer)
        {
            // Only the first byte is read; the second, reserved byte is skipped.
            State = buffer[0];
            return true;
        }
    }
}
