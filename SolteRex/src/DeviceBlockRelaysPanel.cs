/*
 * Converts the settings of the relay on the device board to and from a 3-byte block. OnRead writes
 * the version, the tactic and the invert flag in that order, and OnWrite reads them back in the
 * same order.
 */
using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Реле на плате прибора.
    /// Layout: version byte, tactic byte, invert byte (1 - inverted): 3 bytes.
    /// </summary>
    public class DeviceBlockRelaysPanel : DeviceBlockBase
    {
        private PanelRelayTactic _tactic;
        private bool _invert;
        //-----------------------------------------------------------------------------------
        public PanelRelayTactic Tactic
        {
            get { return _tactic; }
            set { _tactic = value; }
        }
        //-----------------------------------------------------------------------------------
        public bool Invert
        {
            get { return _invert; }
            set { _invert = value; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockRelaysPanel()
            : base(DeviceBlockBaseTyp.RelaysPanel)
        {
        }
        //-----------------------------------------------------------------------------------
        protected override void OnFactory()
        {
            // The imported configurations give 255 for a relay without a tactic.
            Tactic = PanelRelayTactic.Undef;
            Invert = false;
        }
        //-----------------------------------------------------------------------------------
        protected override byte[] OnRead()
        {
            ByteList bl = new ByteList();

            bl.AddByte8(Version);
            // The enum is written as its raw byte value.
            bl.AddByte8((byte)Tactic);
            // Stored as 1 for true and 0 for false.
            bl.AddByte8((byte)(Invert ? 1 : 0));

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        protected override bool OnWrite(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            Version = bl.GetByte8();
            // The cast accepts any byte, including values that have no named tactic.
            Tactic = (PanelRelayTactic)bl.GetByte8();
            // Any nonzero byte reads as inverted, so 2 becomes true and is sent back as 1.
            Invert = bl.GetByte8() != 0;

            return true;
        }
    }
}
