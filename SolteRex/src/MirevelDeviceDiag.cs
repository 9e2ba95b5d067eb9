/*
 * Collects the diagnostic blocks read from one panel during monitoring, sized to its device type.
 * The constructor takes the type's configuration block list from
 * MirevelDeviceModelConst.GetBaseBlocks and creates the second to fourth radio-sensor pages only
 * when Dvn2, Dvn3 or Dvn4 is in that list. It creates the zone-extender radio page only for
 * RIELTA_5ZE and MirajG2. Every other block is created whatever the type.
 */
using System;
using System.Collections.Generic;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Диагностические данные прибора, которые читаются с него при мониторинге (не
    ///  конфигурация и в файл не пишутся). Блоки, которых у типа прибора нет, равны null:
    ///  вторая-четвертая страницы радиодатчиков (по блокам Dvn2-Dvn4 конфигурации) и
    ///  радиоустройства расширителя зон; остальные блоки есть всегда.
    /// </summary>
    public class MirevelDeviceDiag
    {
        public MirevelDiagBlockRieltaBase BlockRielta { get; set; }
        public MirevelDiagBlockRieltaBase BlockRielta2 { get; set; }
        public MirevelDiagBlockRieltaBase BlockRielta3 { get; set; }
        public MirevelDiagBlockRieltaBase BlockRielta4 { get; set; }
        public MirevelDiagBlockRieltaBase BlockRielta5_Ze { get; set; }
        public MirevelDiagBlockTamper BlockTamper { get; set; }
        public MirevelDiagBlockTouch BlockTouch { get; set; }
        public MirevelDiagBlockEth BlockDiagEth { get; set; }
        public MirevelDiagBlockWiFi BlockDiagWiFi { get; set; }
        public MirevelDiagBlockModem BlockModem1 { get; set; }
        public MirevelDiagBlockModem BlockModem2 { get; set; }
        public MirevelDiagBlockBalance BlockBalance { get; set; }
        public MirevelDiagBlockRcd BlockRcd { get; set; }
        public MirevelDiagBlockShls BlockShls { get; set; }
        public MirevelDiagBlockOutputs BlockOutputs { get; set; }
        public MirevelDiagBlockPower BlockPower { get; set; }
        public MirevelDiagBlockTemp BlockTemp { get; set; }
        public MirevelDiagBlockExDs18 BlockExDs18 { get; set; }

        /// <summary>
        /// Поле, а не свойство: MirevelDeviceConnect.GetTelemExDiag получает его по ссылке.
        /// </summary>
        public MirevelDiagBlockTelemEx TelemExDiag;
        /// <summary>
        /// Starts false in the constructor, while TelemExDiag still holds only a freshly
        /// constructed block; nothing in this class sets it to true.
        /// </summary>
        public bool TelemExDiagIsReadAtLeastOnce { get; set; }

        //-----------------------------------------------------------------------------------
        public MirevelDeviceDiag(MirevelDeviceTyp typ)
        {
            // Only membership of Dvn2 to Dvn4 is tested, so the order of the list and any repeated
            // entries make no difference.
            List<DeviceBlockBaseTyp> blocks = MirevelDeviceModelConst.GetBaseBlocks(typ);

            // The first radio-sensor page has no check against the block list, so BlockRielta is
            // never null after construction.
            BlockRielta = new MirevelDiagBlockRieltaBase(MirevelDiagBlockTyp.Rielta);
            if (blocks.Contains(DeviceBlockBaseTyp.Dvn2))
                BlockRielta2 = new MirevelDiagBlockRieltaBase(MirevelDiagBlockTyp.Rielta2);
            if (blocks.Contains(DeviceBlockBaseTyp.Dvn3))
                BlockRielta3 = new MirevelDiagBlockRieltaBase(MirevelDiagBlockTyp.Rielta3);
            if (blocks.Contains(DeviceBlockBaseTyp.Dvn4))
                BlockRielta4 = new MirevelDiagBlockRieltaBase(MirevelDiagBlockTyp.Rielta4);
            // The zone extender itself shows its radio devices, and the MirajG2 at its address
            // asks the panel for them.
            if (typ == MirevelDeviceTyp.RIELTA_5ZE || typ == MirevelDeviceTyp.MirajG2)
                BlockRielta5_Ze = new MirevelDiagBlockRieltaBase(MirevelDiagBlockTyp.Rielta5_Ze);

            // From here to the end, every block is created unconditionally, so these properties
            // are non-null right after construction.
            BlockTamper = new MirevelDiagBlockTamper();
            BlockTouch = new MirevelDiagBlockTouch();
            BlockDiagEth = new MirevelDiagBlockEth();
            BlockDiagWiFi = new MirevelDiagBlockWiFi();
            // Both modem slots use one class, and only the MirevelDiagBlockTyp argument tells the
            // two instances apart.
            BlockModem1 = new MirevelDiagBlockModem(MirevelDiagBlockTyp.Modem1);
            BlockModem2 = new MirevelDiagBlockModem(MirevelDiagBlockTyp.Modem2);
            BlockBalance = new MirevelDiagBlockBalance();
            BlockRcd = new MirevelDiagBlockRcd();
            BlockShls = new MirevelDiagBlockShls();
            BlockOutputs = new MirevelDiagBlockOutputs();
            BlockPower = new MirevelDiagBlockPower();
            BlockTemp = new MirevelDiagBlockTemp();
            BlockExDs18 = new MirevelDiagBlockExDs18();
            // A new TelemExDiag instance is assigned per panel object, so a ReadDiag into it fills
            // this panel's copy only.
            TelemExDiag = new MirevelDiagBlockTelemEx();
            TelemExDiagIsReadAtLeastOnce = false;
        }
    }
}
