using System;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Внешние термодатчики DS18 (в порядке ключей блока Dallas): для каждого из 8 датчиков
    ///  температура в десятых долях градуса, 2 bytes LE со знаком
    ///  (MirevelDiagBlockTemp.NO_SENSOR - нет данных): 16 bytes.
    /// </summary>
    public class MirevelDiagBlockExDs18 : MirevelDiagBlockBase
    {
        public const int SENSORS_COUNT = 8;

        private short[] _temps;

        //-----------------------------------------------------------------------------------
        public short[] Temps
        {
            get { return _temps; }
            set { _temps = value; }
        }
        //-----------------------------------------------------------------------------------
        public MirevelDiagBlockExDs18()
            : base(MirevelDiagBlockTyp.ExDs18)
        {
            Temps = new short[SENSORS_COUNT];
            for (int i = 0; i < SENSORS_COUNT; i++)
                Temps[i] = MirevelDiagBlockTemp.NO_SENSOR;
        }
        //-----------------------------------------------------------------------------------
        protected override bool Write(byte[] buffer)
        {
            ByteList v = new ByteList(buffer);

            for (int i = 0; i < SENSORS_COUNT; i++)
                Temps[i] = (short)v.GetByte16(Endianess.Little);

            return true;
        }
    }
}
