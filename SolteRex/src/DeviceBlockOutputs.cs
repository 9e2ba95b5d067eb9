using System;
using System.Windows;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Выходы прибора.
    /// Layout: version byte, then OUTPUTS_COUNT common output records (CommonBlockOutput, 56
    /// bytes): 449 bytes.
    /// </summary>
    public class DeviceBlockOutputs : DeviceBlockBase
    {
        /// <summary>
        /// The block has a fixed size, so it holds as many outputs of its own as a device can
        /// have: 8, the own outputs the partition block keeps masks for (MirevelDeviceModelConst
        /// .GetOutputsCount gives at most 4 today). A device with fewer leaves the rest at
        /// factory values.
        /// </summary>
        public const int OUTPUTS_COUNT = 8;

        // Тактики, которые выполняет сам прибор.
        private static readonly OutputTactic[] TACTICS =
        {
            OutputTactic.Hand,
            OutputTactic.HandPower,
            OutputTactic.HandOneImpulse,
            OutputTactic.Quick,
            OutputTactic.Fast,
            OutputTactic.On,
            OutputTactic.CLevel,
            OutputTactic.Management,
        };

        private DeviceBlockOutput2[] _outputs;
        //-----------------------------------------------------------------------------------
        public DeviceBlockOutput2[] Outputs
        {
            get { return _outputs; }
            set { _outputs = value; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockOutputs()
            : this(DeviceBlockBaseTyp.Outputs)
        {
        }
        //-----------------------------------------------------------------------------------
        protected DeviceBlockOutputs(DeviceBlockBaseTyp typ)
            : base(typ)
        {
            Outputs = new DeviceBlockOutput2[OUTPUTS_COUNT];
            for (int i = 0; i < OUTPUTS_COUNT; i++)
            {
                Outputs[i] = new DeviceBlockOutput2();
                Outputs[i].Index = i + 1;
            }
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Fills every output's choice of tactics. The list is not saved with the configuration,
        /// so it is filled again after loading one.
        /// </summary>
        public void UpdateTacticItems()
        {
            for (int i = 0; i < Outputs.Length; i++)
            {
                Outputs[i].TacticItems.Clear();
                foreach (OutputTactic tactic in TACTICS)
                    Outputs[i].TacticItems.Add(tactic.ToText());
            }
        }
        //-----------------------------------------------------------------------------------
        protected override void OnFactory()
        {
            for (int i = 0; i < Outputs.Length; i++)
            {
                Outputs[i].Factory();
                Outputs[i].Name = "Выход " + (i + 1).ToString();
                Outputs[i].InvertVisible = Visibility.Visible;
            }
            UpdateTacticItems();
        }
        //-----------------------------------------------------------------------------------
        protected virtual int GetOutputsCountOnWire()
        {
            return OUTPUTS_COUNT;
        }
        //-----------------------------------------------------------------------------------
        protected override byte[] OnRead()
        {
            ByteList bl = new ByteList();

            bl.AddByte8(Version);
            int count = GetOutputsCountOnWire();
            for (int i = 0; i < count; i++)
                bl.AddBufferLimited(Outputs[i].CommonDataBlock.Buffer, CommonBlockOutput.TOTAL_SIZE);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        protected override bool OnWrite(byte[] buffer)
        {
            // An empty answer is not this layout; nothing is taken.
            if (buffer.Length < 1)
                return false;

            ByteList bl = new ByteList(buffer);

            Version = bl.GetByte8();
            // The Mars block arrives at the device's own length: only the whole records present
            // are taken, the rest keep their values.
            int count = Math.Min(Outputs.Length, (buffer.Length - 1) / CommonBlockOutput.TOTAL_SIZE);
            for (int i = 0; i < count; i++)
                Outputs[i].CommonDataBlock.Buffer = bl.GetBuffer(CommonBlockOutput.TOTAL_SIZE);

            return true;
        }
    }

    //***********************************************************************************
    /// <summary>
    /// Выходы приборов "Марс": the DeviceBlockOutputs layout, but sent at the device's own
    /// length, 1 + 56 bytes per output of MirevelDeviceModelConst.GetOutputsCount(TypDevice) (at
    /// most OUTPUTS_COUNT outputs, 449 bytes).
    /// </summary>
    public class DeviceBlockOutputsMars : DeviceBlockOutputs
    {
        public DeviceBlockOutputsMars()
            : base(DeviceBlockBaseTyp.OutputsMars)
        {
        }
        //-----------------------------------------------------------------------------------
        protected override int GetOutputsCountOnWire()
        {
            return Math.Min(OUTPUTS_COUNT, MirevelDeviceModelConst.GetOutputsCount(TypDevice));
        }
    }
}
