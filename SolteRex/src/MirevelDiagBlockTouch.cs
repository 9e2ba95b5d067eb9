/*
 * Holds the last Touch Memory key reported in a diagnostic block. Write reads a one-byte new-key
 * flag and then the next eight bytes, which it assigns to the existing Key's Buffer.
 */
using System;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Последний ключ Touch Memory, приложенный к считывателю. Layout: new-key flag (not 0 -
    ///  ключ приложен после прошлого чтения), 8-byte key: 9 bytes.
    /// </summary>
    public class MirevelDiagBlockTouch : MirevelDiagBlockBase
    {
        private byte _isNewKey;
        private DallasRomId _key;

        //-----------------------------------------------------------------------------------
        public byte IsNewKey
        {
            get { return _isNewKey; }
            set { _isNewKey = value; }
        }
        //-----------------------------------------------------------------------------------
        public DallasRomId Key
        {
            get { return _key; }
            set { _key = value; }
        }
        //-----------------------------------------------------------------------------------
        public MirevelDiagBlockTouch()
            : base(MirevelDiagBlockTyp.Touch)
        {
            IsNewKey = 0;
            // Key exists from construction, so Write can assign its Buffer directly, and the same
            // object is reused for every parsed block.
            Key = new DallasRomId();
        }
        //-----------------------------------------------------------------------------------
        protected override bool Write(byte[] buffer)
        {
            ByteList v = new ByteList(buffer);

            // Any nonzero value means a key was applied since the previous read.
            IsNewKey = v.GetByte8();
            // GetByte8 has already consumed byte 0, so the key comes from bytes 1-8 of the 9-byte
            // block.
            Key.Buffer = v.GetBuffer(8);

            return true;
        }
    }
}
