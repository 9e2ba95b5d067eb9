/*
 * Holds the SIM balance text: the base class assembles the 160-byte reply and calls Write, which
 * turns the whole buffer into one string.
 */
using System;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Баланс SIM-карты: ответ оператора на USSD-запрос баланса, строка 160 байт.
    /// </summary>
    public class MirevelDiagBlockBalance : MirevelDiagBlockBase
    {
        public const int TOTAL_SIZE = 160;

        private string _balance;

        //-----------------------------------------------------------------------------------
        public string Balance
        {
            get { return _balance; }
            set { _balance = value; }
        }
        //-----------------------------------------------------------------------------------
        public MirevelDiagBlockBalance()
            : base(MirevelDiagBlockTyp.Balance)
        {
            // Stays empty until the first successful read, so a view shows no text before then.
            Balance = "";
        }
        //-----------------------------------------------------------------------------------
        protected override bool Write(byte[] buffer)
        {
            // The base always passes its whole assembled reply of TOTAL_SIZE bytes, so one
            // 160-byte string request covers the entire block.
            Balance = new ByteList(buffer).GetString(TOTAL_SIZE, null);
            return true;
        }
    }
}
