/*
 * Maps each byte of the 64-byte reply to an on/off flag, index for index, so IsOn[i] describes the
 * output whose state is in byte i.
 */
using System;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Состояние выходов: байт на выход (0 - выключен, иначе включен); проводные выходы,
    ///  затем радиовыходы, 64 в сумме: 64 bytes.
    /// </summary>
    public class MirevelDiagBlockOutputs : MirevelDiagBlockBase
    {
        public const int OUTPUTS_COUNT = 64;

        private bool[] _isOn;

        //-----------------------------------------------------------------------------------
        public bool[] IsOn
        {
            get { return _isOn; }
            set { _isOn = value; }
        }
        //-----------------------------------------------------------------------------------
        public MirevelDiagBlockOutputs()
            : base(MirevelDiagBlockTyp.Outputs)
        {
            // Every output reads as off until the first reply arrives.
            IsOn = new bool[OUTPUTS_COUNT];
        }
        //-----------------------------------------------------------------------------------
        protected override bool Write(byte[] buffer)
        {
            // The base always passes a buffer of Size = OUTPUTS_COUNT bytes, so indexes 0-63 stay
            // in range. Any non-zero byte, such as 0x01 or 0xFF, counts as on.
            for (int i = 0; i < OUTPUTS_COUNT; i++)
                IsOn[i] = buffer[i] != 0;

            return true;
        }
    }
}
