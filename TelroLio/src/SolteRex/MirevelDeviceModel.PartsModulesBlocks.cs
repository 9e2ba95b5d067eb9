/*
 * Keeps a container device's list of child devices (Devices) and the configuration blocks tied to
 * them. AddRcd and AddOrReplaceModule insert new children at ordered positions. DeleteRcd and
 * DeleteRazdel remove children and undo what was set up for them. The approval methods find a free
 * address before a child is added. For a Dvnzep child, AddRcd takes up to three free remote
 * outputs of the container and DeleteRcd hands them back. Accessor pairs pick which of several
 * optional Config blocks to read and which one to mark IsDirty, so edited blocks can be found
 * later.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace SolteRex
{
    public partial class MirevelDeviceModel : ModuleNotifyBase, IComparable
    {
        #region Other... Methods

        #region Операции с разделами устройств

        /// <summary>
        /// Удаляет все приборы внутри заданного раздела.
        /// Возвращает индекс первого встреченного прибора, который был расположен в это разделе.
        /// </summary>
        /// <param name="razdel">Раздел приборов которые следует удалить</param>
        /// <returns>Индекс первого встреченного прибора, который был расположен в это разделе. Иначе -1.</returns>
        public int DeleteRazdel(int razdel)
        {
            // foundIndex is read from Devices before anything is removed, so it is the position
            // the first match held on entry; e.g. Razdel values [0,1,1,2] with razdel 1 give 1,
            // and no match leaves -1.
            int foundIndex = -1;
            List<MirevelDeviceModel> deletion = new List<MirevelDeviceModel>();
            foreach (MirevelDeviceModel mod in Devices)
            {
                if (razdel == mod.Razdel)
                {
                    deletion.Add(mod);
                    if (foundIndex == -1)
                    {
                        foundIndex = Devices.IndexOf(mod);
                    }
                }
            }
            // Deletion runs as a second pass so Devices is not changed while the first loop
            // enumerates it; going through DeleteRcd lets the S2000 and Dvnzep cleanup run for
            // each removed child.
            foreach (MirevelDeviceModel mod in deletion)
            {
                DeleteRcd(mod);
            }
            return foundIndex;
        }

        #endregion

        #region Операции с ДУ


        /// <summary>
        /// Creates a child of type typ at addr in partition razdel and clears its tab name. For a
        /// Dvnzep child it also assigns remote outputs of this container. It then inserts the child
        /// so Devices stays ordered by Razdel and then by Addr, and returns the new child.
        /// </summary>
        public MirevelDeviceModel AddRcd(MirevelDeviceTyp typ, int razdel, int addr, bool isMaster)
        {
            // Setting DeviceSti to this in the initializer links the child to its container;
            // GetZeDeviceFromSti below and the Dvnzep branches of later methods read through that
            // link.
            MirevelDeviceModel modelNewRcd = new MirevelDeviceModel(typ, 0)
            {
                Addr = addr,
                Razdel = razdel,
                IsMaster = isMaster,
                DeviceSti = this
            };

            // Each partition owns 17 name slots, one for each addr from 0 to 16, so razdel 2 with
            // addr 3 clears slot 37; addresses of 17 and above have no slot and are skipped.
            if (addr < 17)
            {
                TreeStructure.RcdTabName[17 * razdel + addr] = "";
            }

            #region configure output tactics

            // only for Ze:
            if (typ == MirevelDeviceTyp.Dvnzep)
            {
                // Needs DeviceSti to be set already, which the object initializer above has done.
                ZeDevice zeDevice = modelNewRcd.GetZeDeviceFromSti();
                if (zeDevice != null)
                {
                    // The Ze record is first reset with Factory and then given this child's
                    // address, so values from an earlier use of the record do not carry over.
                    zeDevice.Factory();
                    zeDevice.ZeAdr485 = (byte)addr;

                    // Both counts come from the container's Typ, not from the child's typ, because
                    // the outputs being handed out belong to the container.
                    int outCountRemote = MirevelDeviceModelConst.GetOutputsCountRemote(Typ);
                    int outCount = MirevelDeviceModelConst.GetOutputsCount(Typ);

                    int i = 0;
                    // run from the end. count < 45 for safety
                    for (byte indexRemote = (byte)(outCountRemote - 1); indexRemote > 0; indexRemote--)
                    {
                        // Counts iterations so the cap in the existing comment can stop the loop;
                        // the downward walk stops at 1, so remote output 0 is never picked here.
                        i++;
                        if (i > 45) break;
                        // Skips outputs the container already reports as used, whether by a radio
                        // sensor or by another Dvnzep child; this child is not yet in Devices, and
                        // each pass moves to a lower index, so it cannot take the same output
                        // twice.
                        if (OutRemoteIsUsed(indexRemote)) continue;

                        // The Ze record stores the container-wide output number, which is the
                        // local outputs followed by the remote ones; e.g. outCount 4 and
                        // indexRemote 10 give 14, and DeleteRcd subtracts outCount again to get
                        // back to 10.
                        byte fullIndex = (byte)(outCount + indexRemote);
                        // A zero index means the slot is unassigned. Each free output fills the
                        // first empty slot in the order L, D, R, so three free outputs found
                        // top-down get L, D and R in that order.
                        if (zeDevice.Out2RIdxL == 0)
                        {
                            // {L} output
                            zeDevice.Out2RIdxL = fullIndex;
                            // Both the Ze record block and the remote outputs block are marked
                            // dirty, because each of them changed.
                            Config.BlockDvnZe.IsDirty = true;
                            Config.BlockOutputs2Remote.Outputs[indexRemote].Factory();
                            Config.BlockOutputs2Remote.Outputs[indexRemote].Name = "L";
                            Config.BlockOutputs2Remote.Outputs[indexRemote].ApplyTactic(OutputTactic.L);
                            Config.BlockOutputs2Remote.Outputs[indexRemote].ControlBreak = 1;
                            Config.BlockOutputs2Remote.Outputs[indexRemote].ControlShort = 1;
                            Config.BlockOutputs2Remote.Outputs[indexRemote].ControlBreakVisible = Visibility.Visible;
                            Config.BlockOutputs2Remote.Outputs[indexRemote].ControlShortVisible = Visibility.Visible;
                            Config.BlockOutputs2Remote.Outputs[indexRemote].ControlWhenActiveVisible = Visibility.Visible;
                            Config.BlockOutputs2Remote.Outputs[indexRemote].RestartOnNewEventVisible = Visibility.Visible;
                            Config.BlockOutputs2Remote.Outputs[indexRemote].InvertVisible = Visibility.Visible;
                            Config.BlockOutputs2Remote.IsDirty = true;
                        }
                        else if (zeDevice.Out2RIdxD == 0)
                        {
                            // {D} output
                            zeDevice.Out2RIdxD = fullIndex;
                            Config.BlockDvnZe.IsDirty = true;
                            Config.BlockOutputs2Remote.Outputs[indexRemote].Name = "D";
                            Config.BlockOutputs2Remote.Outputs[indexRemote].ApplyTactic(OutputTactic.DL);
                            Config.BlockOutputs2Remote.Outputs[indexRemote].ControlBreak = 1;
                            Config.BlockOutputs2Remote.Outputs[indexRemote].ControlShort = 1;
                            Config.BlockOutputs2Remote.Outputs[indexRemote].ControlBreakVisible = Visibility.Visible;
                            Config.BlockOutputs2Remote.Outputs[indexRemote].ControlShortVisible = Visibility.Visible;
                            Config.BlockOutputs2Remote.Outputs[indexRemote].ControlWhenActiveVisible = Visibility.Visible;
                            Config.BlockOutputs2Remote.Outputs[indexRemote].RestartOnNewEventVisible = Visibility.Visible;
                            Config.BlockOutputs2Remote.Outputs[indexRemote].InvertVisible = Visibility.Visible;
                            Config.BlockOutputs2Remote.IsDirty = true;
                        }
                        else if (zeDevice.Out2RIdxR == 0)
                        {
                            // {R} output
                            zeDevice.Out2RIdxR = fullIndex;
                            Config.BlockDvnZe.IsDirty = true;
                            Config.BlockOutputs2Remote.Outputs[indexRemote].Name = "R";
                            Config.BlockOutputs2Remote.Outputs[indexRemote].ApplyTactic(OutputTactic.T);
                            Config.BlockOutputs2Remote.Outputs[indexRemote].WorkTime = 300000;
                            Config.BlockOutputs2Remote.Outputs[indexRemote].ControlBreak = 1;
                            Config.BlockOutputs2Remote.Outputs[indexRemote].ControlShort = 1;
                            Config.BlockOutputs2Remote.Outputs[indexRemote].ControlBreakVisible = Visibility.Visible;
                            Config.BlockOutputs2Remote.Outputs[indexRemote].ControlShortVisible = Visibility.Visible;
                            Config.BlockOutputs2Remote.Outputs[indexRemote].ControlWhenActiveVisible = Visibility.Visible;
                            Config.BlockOutputs2Remote.Outputs[indexRemote].RestartOnNewEventVisible = Visibility.Visible;
                            Config.BlockOutputs2Remote.Outputs[indexRemote].InvertVisible = Visibility.Visible;
                            Config.BlockOutputs2Remote.IsDirty = true;
                            // The loop ends once R is set; if fewer than three free outputs exist,
                            // the remaining slots stay at zero.
                            break;
                        }
                    }
                }
            }
            #endregion

            // ищем место для вставки
            int indexToInsert = Devices.Count;
            // Walks back from the end past every device whose partition is higher, e.g.
            // Razdel/Addr list (0,3),(1,2),(1,7),(2,1) with razdel 1 stops at index 3.
            if (indexToInsert > 0)
            {
                while (Devices[indexToInsert - 1].Razdel > razdel)
                {
                    indexToInsert--;
                    if (indexToInsert == 0) break;
                }
            }
            if (indexToInsert > 0)
            {
                // Then walks back past devices of the same partition with an equal or higher
                // address; the example above moves from 3 to 2 because (1,7) has addr 7 ≥ 5,
                // giving (0,3),(1,2),(1,5),(1,7),(2,1).
                while (Devices[indexToInsert - 1].Addr >= addr && Devices[indexToInsert - 1].Razdel >= razdel)
                {
                    indexToInsert--;
                    if (indexToInsert == 0) break;
                }
            }

            // Runs while the new child is not yet part of Devices.
            SetShlsStartIndex(modelNewRcd);

            Devices.Insert(indexToInsert, modelNewRcd);
            return modelNewRcd;
        }
        /// <summary>
        /// Checks the addresses of all non-SOUU children and reports a free one. Returns false and
        /// shows an error if any address is out of range or repeated. On true, countRcd holds how
        /// many addresses are still free and addr holds the lowest free one, or 0 when none is
        /// free.
        /// </summary>
        public bool GetRcdAddSkpApproval(out int addr, out int countRcd, out bool[] rcdUsed)
        {
            addr = 0;
            countRcd = 16; // всего у нас 16 шлейфов
            // rcdUsed is indexed by address directly, 0 to 16; slot 0 is pre-marked so it is never
            // offered.
            rcdUsed = new bool[17];
            rcdUsed[0] = true; // нулевой - не нужен

            #region count rcd

            // For these two types slot 16 is pre-marked and only 15 addresses count, so valid
            // addresses become 1 to 15.
            if (Typ == MirevelDeviceTyp.Lonta02P || Typ == MirevelDeviceTyp.Lonta02MUlia)// если лонта, то 15 шлейфов
            {
                countRcd = 15; // количество шлейфов
                rcdUsed[16] = true;
            }

            #endregion

            foreach (var mod in Devices)
            {
                // SOUU children use the separate 20 to 23 range checked by GetRcdAddSmkuApproval
                // and are ignored here.
                if (mod.Typ != MirevelDeviceTyp.SOUU)
                {
                    // Rejects addresses below 1 or above 16, and also 16 itself for the two
                    // 15-slot types; e.g. an address of 16 under Lonta02P fails here before the
                    // duplicate check.
                    if (mod.Addr < 1 || mod.Addr >= 17
                        ||
                        ((Typ == MirevelDeviceTyp.Lonta02P || Typ == MirevelDeviceTyp.Lonta02MUlia)
                         && (mod.Addr >= 16)))
                    {
                        WindowMessageBox.ShowError(
                            Application.Current.FindResource("periphErrAdd").ToString() + ", " +
                            Application.Current.FindResource("partNoAddAddrOutOf").ToString());
                        return false;
                    }
                    // A second child on an already-marked address is a duplicate and aborts the
                    // check with an error.
                    if (rcdUsed[mod.Addr])
                    {
                        WindowMessageBox.ShowError(
                            Application.Current.FindResource("periphErrAdd").ToString() + ", " +
                            Application.Current.FindResource("partNoAddAddrRepeat").ToString());
                        return false;
                    }
                    rcdUsed[mod.Addr] = true;
                    countRcd--;
                }
            }

            // A full set still returns true with addr left at 0, so callers must look at countRcd
            // rather than the return value to know whether an address is free.
            if (countRcd <= 0)
            {
                return true;
            }


            #region Ищем свободный адрес
            {
                // Scanning from 0 is harmless because slot 0 is always marked; e.g. children at 1
                // and 2 leave countRcd 14 and give addr 3.
                for (int i = 0; i < 17; i++)
                {
                    if (!rcdUsed[i])
                    {
                        addr = i;
                        break;
                    }
                }
            }
            #endregion
            return true;
        }
        /// <summary>
        /// Same check as GetRcdAddSkpApproval but only for SOUU children, whose four valid
        /// addresses are 20 to 23. addr defaults to 20 even when all four are taken.
        /// </summary>
        public bool GetRcdAddSmkuApproval(out int addr, out int countRcd, out bool[] rcdUsed)
        {
            addr = 20;
            countRcd = 4; // всего у нас 4 адреса
            rcdUsed = new bool[4];

            foreach (var mod in Devices)
            {
                if (mod.Typ == MirevelDeviceTyp.SOUU)
                {
                    if (mod.Addr < 20 || mod.Addr > 23)
                    {
                        WindowMessageBox.ShowError(Application.Current.FindResource("periphErrAdd").ToString() + ", " + Application.Current.FindResource("smkuAddrOutOf").ToString());
                        return false;
                    }
                    // The array holds slots 0 to 3, so an address is shifted down by 20 before
                    // use; address 22 uses slot 2.
                    if (rcdUsed[mod.Addr - 20])
                    {
                        WindowMessageBox.ShowError(Application.Current.FindResource("periphErrAdd").ToString() + ", " + Application.Current.FindResource("smkuAddrRepeat").ToString());
                        return false;
                    }
                    rcdUsed[mod.Addr - 20] = true;

                    countRcd--;
                }
            }

            // As in the other check, true together with countRcd 0 means no free address; children
            // at 20 and 22 give countRcd 2 and addr 21.
            if (countRcd <= 0)
            {
                return true;
            }


            #region Ищем свободный адрес
            for (int i = 0; i < 4; i++)
            {
                if (!rcdUsed[i])
                {
                    addr = 20 + i;
                    break;
                }
            }
            #endregion
            return true;
        }
        #endregion

        #region Операции с РЗЭ
        /// <summary>
        /// Returns the address of the first S2000 child in list order, or 0 when there is none.
        /// </summary>
        public int GetRzeAddr()
        {
            foreach (var mod in Devices)
            {
                if (mod.Typ == MirevelDeviceTyp.S2000)
                {
                    return mod.Addr;
                }
            }
            return 0;
        }
        #endregion

        #region Общие операции для устройств
        /// <summary>
        /// Удаляет устройство из системы
        /// </summary>
        /// <param name="modelRcd">Удаляемое устройство</param>
        public void DeleteRcd(MirevelDeviceModel modelRcd)
        {
            // Removing an S2000 device puts the protocol back to Mirevel1.
            if (modelRcd.Typ == MirevelDeviceTyp.S2000)
            {
                // Если удаляется 2000СП4, сбросить протокол
                if (Config.BlockDvn != null)
                {
                    // The protocol is reset only when BlockDvn exists; without it, removing an
                    // S2000 changes nothing but the list.
                    Config.BlockDvn.Proto = MirevelProto.Mirevel1;
                    Config.BlockDvn.IsDirty = true;
                }
            }

            #region ZE

            if (modelRcd.Typ == MirevelDeviceTyp.Dvnzep)
            {
                // The Ze record is read through the child before the child leaves Devices, since
                // all cleanup below depends on it.
                ZeDevice zeDevice = modelRcd.GetZeDeviceFromSti();
                if (zeDevice != null)
                {
                    //удаляем ЛС:
                    for (int i = 0; i < 10; i++)
                    {
                        // Ten consecutive sensor numbers starting at the record's IndexInt are
                        // released.
                        int shlIdxFull = zeDevice.IndexInt + i;
                        ResetPartitionAndFlexIndexForDeletedSensor(shlIdxFull);
                    }

                    // Subtracting the container's local output count turns the stored
                    // container-wide number back into the remote index assigned by AddRcd.
                    int outCount = MirevelDeviceModelConst.GetOutputsCount(Typ);

                    if (zeDevice.Out2RIdxL != 0)
                    {
                        // Each assigned output has its partition mask reset and its remote output
                        // settings returned to defaults; slots still at zero are left alone.
                        ResetPartitionOfZeOutput(zeDevice.Out2RIdxL);
                        modelRcd.DeviceSti.Config.BlockOutputs2Remote.Outputs[zeDevice.Out2RIdxL - outCount].Factory();
                    }

                    if (zeDevice.Out2RIdxD != 0)
                    {
                        ResetPartitionOfZeOutput(zeDevice.Out2RIdxD);
                        modelRcd.DeviceSti.Config.BlockOutputs2Remote.Outputs[zeDevice.Out2RIdxD - outCount].Factory();
                    }

                    if (zeDevice.Out2RIdxR != 0)
                    {
                        ResetPartitionOfZeOutput(zeDevice.Out2RIdxR);
                        modelRcd.DeviceSti.Config.BlockOutputs2Remote.Outputs[zeDevice.Out2RIdxR - outCount].Factory();
                    }

                    // Resetting the record clears all three output indexes, so a later
                    // OutRemoteIsUsed no longer counts these outputs.
                    zeDevice.Factory();
                    modelRcd.DeviceSti.Config.BlockDvnZe.IsDirty = true;
                    modelRcd.DeviceSti.Config.BlockOutputs2Remote.IsDirty = true;

                }
            }

            #endregion

            // The child is removed last, after all cleanup that reads its data has run.
            Devices.Remove(modelRcd);
        }
        /// <summary>
        /// Sets the partition mask of a container-wide output to 2 and marks the block dirty only
        /// when the value actually changes.
        /// </summary>
        private void ResetPartitionOfZeOutput(int idx)
        {
            uint mask = 2;

            // Outputs 0 to 7 are held in BlockPartite; higher numbers go to BlockPartite3 shifted
            // by 8, so idx 10 maps to BlockPartite3.Outputs[2].
            if (idx < 8)
            {
                DeviceBlockPartiteOutput outn;
                outn = Config.BlockPartite.Outputs[idx];


                if (outn.MaskRazdel != mask)
                {
                    outn.MaskRazdel = mask;
                    Config.BlockPartite.IsDirty = true;
                }
            }
            else
            {
                // When BlockPartite3 is absent or not supported by firmware, outputs from 8 up are
                // left unchanged.
                if (Config.BlockPartite3 != null && Config.BlockPartite3.IsSupportedByFirmware)
                {
                    DeviceBlockPartiteOutput outn;
                    outn = Config.BlockPartite3.Outputs[idx - 8];

                    if (outn.MaskRazdel != mask)
                    {
                        outn.MaskRazdel = mask;
                        Config.BlockPartite3.IsDirty = true;
                        // A change in BlockPartite3 also marks BlockPartite dirty.
                        Config.BlockPartite.IsDirty = true;
                    }
                }
            }
        }
        #endregion


        #region RemotePlugins

        /// <summary>
        /// Only addresses 129 and 130 are accepted; any other returns null without touching
        /// Devices.
        /// </summary>
        public MirevelDeviceModel AddOrReplaceModule(MirevelDeviceTyp typ, int addr)
        {
            #region valid argument

            if (addr != 129 && addr != 130)
            {
                return null;
            }

            #endregion

            #region remove old

            MirevelDeviceModel modelAlready = GetModelByModule(addr);
            if (modelAlready != null)
            {
                // The same type already at that address is returned as is, so repeated calls do
                // not create duplicates.
                if (modelAlready.Typ == typ)
                {
                    // the same
                    return modelAlready;
                }

                // A different type is removed with Devices.Remove directly, so the S2000 and
                // Dvnzep cleanup in DeleteRcd does not run for it.
                Devices.Remove(modelAlready);
            }

            #endregion

            #region add new

            MirevelDeviceModel modelNewRcd = new MirevelDeviceModel(typ, 0)
            {
                Addr = addr,
                DeviceSti = this
            };

            // ищем место для вставки
            int indexToInsert = Devices.Count;
            if (indexToInsert > 0)
            {
                // Unlike AddRcd, placement uses Addr alone, walking back past every child whose
                // address is equal or higher.
                while (Devices[indexToInsert - 1].Addr >= addr)
                {
                    indexToInsert--;
                    if (indexToInsert == 0) break;
                }
            }

            Devices.Insert(indexToInsert, modelNewRcd);

            #endregion

            return modelNewRcd;
        }

        /// <summary>
        /// True when either password block exists; LinkPassGet and LinkPassSet use the same order
        /// of preference.
        /// </summary>
        public bool LinkPassIsSupported()
        {
            if (Config.BlockPass != null)
            {
                return true;
            }

            if (Config.BlockPassMars != null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// BlockPass wins over BlockPassMars when both exist.
        /// </summary>
        public string LinkPassGet()
        {
            if (Config.BlockPass != null)
            {
                return Config.BlockPass.Pass;
            }

            if (Config.BlockPassMars != null)
            {
                return Config.BlockPassMars.Pass;
            }
            // Without either block a fixed default is returned, and LinkPassSet has nowhere to
            // store a value.
            return "11111";
        }
        /// <summary>
        /// When neither block exists the call does nothing.
        /// </summary>
        public void LinkPassSet(string pass)
        {
            if (Config.BlockPass != null)
            {
                Config.BlockPass.Pass = pass;
                return;
            }

            if (Config.BlockPassMars != null)
            {
                Config.BlockPassMars.Pass = pass;
            }
        }

        #endregion

        /// <summary>
        /// Decides whether partitions are shown for this device type. For Dvnz, ZEV and Potok they
        /// are hidden only when the firmware version is known and below the given threshold, so an
        /// unknown version shows them.
        /// </summary>
        public bool IsPartitionsVisible()
        {
            if (Typ == MirevelDeviceTyp.Dvnz
                || Typ == MirevelDeviceTyp.ZEV)
            {
                if (Config.BlockVersion.IsVerKnown() && Config.BlockVersion.IsVerBelow(1, 8, 97))
                {
                    return false;
                }
                return true;
            }
            if (Typ == MirevelDeviceTyp.Potok)
            {
                if (Config.BlockVersion.IsVerKnown() && Config.BlockVersion.IsVerBelow(1, 5, 1))
                {
                    return false;
                }
                return true;
            }
            // These types always show partitions; any type not listed anywhere in this method
            // hides them.
            if (Typ == MirevelDeviceTyp.Lonta
                || Typ == MirevelDeviceTyp.GrowlPs
                || Typ == MirevelDeviceTyp.P2Bi
                || Typ == MirevelDeviceTyp.N2000S
                || Typ == MirevelDeviceTyp.Mk2
                || Typ == MirevelDeviceTyp.Lonta02P
                || Typ == MirevelDeviceTyp.Lonta02MUlia
                || Typ == MirevelDeviceTyp.Interface
                || Typ == MirevelDeviceTyp.InterfaceBu1
                || Typ == MirevelDeviceTyp.InterfaceBu2
                || Typ == MirevelDeviceTyp.RstoP
                || Typ == MirevelDeviceTyp.S2000SpBi
                || Typ == MirevelDeviceTyp.RstoPv
                || Typ == MirevelDeviceTyp.Nurs
                || Typ == MirevelDeviceTyp.SUP2
                || Typ == MirevelDeviceTyp.ASPT
                || Typ == MirevelDeviceTyp.EUrsv
                || Typ == MirevelDeviceTyp.RupodPs
                || Typ == MirevelDeviceTyp.RupodPsF
                || Typ == MirevelDeviceTyp.RupodPsI
                || Typ == MirevelDeviceTyp.Ksb2000
                || Typ == MirevelDeviceTyp.Igla
                || Typ == MirevelDeviceTyp.Ksuc
                || Typ == MirevelDeviceTyp.Ksus
                || Typ == MirevelDeviceTyp.VdSu
                || Typ == MirevelDeviceTyp.Dvnzep
                )
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Mk1 and ASPTK keep an editable partition number in RazdelSelfVariable; other types use
        /// the fixed default for their type.
        /// </summary>
        public int PartiteGetSelfNumber()
        {
            if (Typ == MirevelDeviceTyp.Mk1 || Typ == MirevelDeviceTyp.ASPTK)
            {
                return RazdelSelfVariable;
            }

            return MirevelDeviceModelConst.GetPartitionStartDefault(Typ);
        }
        /// <summary>
        /// Ignored unless devCode matches this device's own Typ.
        /// </summary>
        public void PartiteSetSelfNumber(MirevelDeviceTyp devCode, int devRazdel)
        {
            if (devCode != Typ)
            {
                return;
            }

            if (Typ == MirevelDeviceTyp.Mk1 || Typ == MirevelDeviceTyp.ASPTK)
            {
                // Only 0 and 1 are stored; any other devRazdel leaves RazdelSelfVariable as it
                // was, and the ASPTK block below still re-applies that current value.
                if (devRazdel == 0)
                {
                    RazdelSelfVariable = 0;
                }
                if (devRazdel == 1)
                {
                    RazdelSelfVariable = 1;
                }
            }

            if (Config.BlockPartite != null && Typ == MirevelDeviceTyp.ASPTK)
            {
                // For ASPTK, partition 0 maps to mask 1 and anything else to mask 2; the block is
                // marked dirty only on a change.
                uint maskSelfRazdel = 1;
                if (RazdelSelfVariable == 0)
                {
                    maskSelfRazdel = 1;
                }
                else
                {
                    maskSelfRazdel = 2;
                }
                if (Config.BlockPartite.SelfRazdelMask != maskSelfRazdel)
                {
                    Config.BlockPartite.SelfRazdelMask = maskSelfRazdel;
                    Config.BlockPartite.IsDirty = true;
                }
                // выставить начальный номер раздела в блоках разделов:
                Config.BlockPartite.ApplyPartitionStartDigit(RazdelSelfVariable);
                // The start digit is pushed into all three partition blocks; only BlockPartite is
                // null-checked before this.
                Config.BlockPartite2.ApplyPartitionStartDigit(RazdelSelfVariable);
                Config.BlockPartite3.ApplyPartitionStartDigit(RazdelSelfVariable);
            }
        }

        /// <summary>
        /// Picks the loop block in a fixed order: BlockShls, then BlockShlsMars, then a Dvnzep's Ze
        /// record. Returns null if none applies; TypStrGet and TypDetailedStrGet treat null as an
        /// empty label.
        /// </summary>
        public DeviceBlockShl ShlCommonBlockGet(int index)
        {
            DeviceBlockShl ret = null;
            if (Config.BlockShls != null)
            {
                ret = Config.BlockShls.Shls[index];
            }
            else if (Config.BlockShlsMars != null)
            {
                ret = Config.BlockShlsMars.Shls[index];
            }
            else if (Typ == MirevelDeviceTyp.Dvnzep)
            {
                ZeDevice zeDevice = GetZeDeviceFromSti();
                if (zeDevice != null)
                {
                    ret = zeDevice.Shls[index];
                }
            }
            return ret;
        }
        /// <summary>
        /// Follows the same order as ShlCommonBlockGet so the block that was read is the one
        /// marked; for Dvnzep that is the container's BlockDvnZe.
        /// </summary>
        public void ShlCommonBlockSetDirty(bool isDirty)
        {
            if (Config.BlockShls != null)
            {
                Config.BlockShls.IsDirty = isDirty;
            }
            else if (Config.BlockShlsMars != null)
            {
                Config.BlockShlsMars.IsDirty = isDirty;
            }
            else if (Typ == MirevelDeviceTyp.Dvnzep)
            {
                ZeDevice zeDevice = GetZeDeviceFromSti();
                if (zeDevice != null)
                {
                    DeviceSti.Config.BlockDvnZe.IsDirty = isDirty;
                }
            }
        }

        /// <summary>
        /// Builds a display label for the loop at index, and the order of checks matters. Guard
        /// inputs marked as panic button, water or gas win first. Then come type-specific wordings,
        /// then the general mapping by loop type. Attributes.ToText is the fallback.
        /// </summary>
        public string TypStrGet(int index)
        {
            var shl = ShlCommonBlockGet(index);
            if (shl == null)
            {
                return "";
            }
            if (shl.Typ == MirevelShlTyp.GuardInput && shl.IsMark_Kts)
            {
                return Application.Current.FindResource("shlsTypPanicButton").ToString();
            }
            if (shl.Typ == MirevelShlTyp.GuardInput && shl.IsMark_Water)
            {
                return Application.Current.FindResource("shlsTypWaterLeak").ToString();
            }
            if (shl.Typ == MirevelShlTyp.GuardInput && shl.IsMark_Gas)
            {
                return Application.Current.FindResource("shlsTypGasLeak").ToString();
            }

            // For these types a guard input gets its own label before the general guard label
            // further down.
            if (Typ == MirevelDeviceTyp.Lonta02
                || Typ == MirevelDeviceTyp.Lonta02M
                || Typ == MirevelDeviceTyp.Lonta02Ulia
                || Typ == MirevelDeviceTyp.VdSu)
            {
                if (shl.Typ == MirevelShlTyp.GuardInput)
                {
                    return Application.Current.FindResource("shlsTypGuardInput").ToString();
                }
            }

            if (Typ == MirevelDeviceTyp.Nurs || Typ == MirevelDeviceTyp.SUP2 || Typ == MirevelDeviceTyp.ASPT || Typ == MirevelDeviceTyp.EUrsv
                || Typ == MirevelDeviceTyp.RupodPs || Typ == MirevelDeviceTyp.RupodPsF || Typ == MirevelDeviceTyp.RupodPsI || Typ == MirevelDeviceTyp.Ksb2000 || Typ == MirevelDeviceTyp.Lonta02P
                || Typ == MirevelDeviceTyp.Igla || Typ == MirevelDeviceTyp.Ksuc || Typ == MirevelDeviceTyp.Ksus || Typ == MirevelDeviceTyp.ZvezdochkaEvel || Typ == MirevelDeviceTyp.Dvnzep)
            {
                if (shl.Typ == MirevelShlTyp.FireInput)
                {
                    // For these types a fire input uses the shlsTypFire resource with a trailing
                    // space; other types fall through to shlsTypFireInput below.
                    return Application.Current.FindResource("shlsTypFire").ToString()+" ";
                }
            }

            if (shl.Typ == MirevelShlTyp.FireInput)
            {
                return Application.Current.FindResource("shlsTypFireInput").ToString();
            }
            if (shl.Typ == MirevelShlTyp.TechInput)
            {
                return Application.Current.FindResource("shlsTypTech").ToString();
            }
            if (shl.Typ == MirevelShlTyp.Off)
            {
                return Application.Current.FindResource("typOff").ToString();
            }
            if (shl.Typ == MirevelShlTyp.GuardInput)
            {
                return Application.Current.FindResource("shlsTypGuard").ToString();
            }
            if (shl.Typ == MirevelShlTyp.FireOut)
            {
                return Application.Current.FindResource("shlsTypFire").ToString();
            }
            if (shl.Typ == MirevelShlTyp.Emerg)
            {
                return Application.Current.FindResource("shlsTypEmerg").ToString();
            }
            if (shl.Typ == MirevelShlTyp.DefectIn)
            {
                return Application.Current.FindResource("shlsTypDefectIn").ToString();
            }
            if (shl.Typ == MirevelShlTyp.FireIn)
            {
                return Application.Current.FindResource("shlsTypFireIn").ToString();
            }
            if (shl.Typ == MirevelShlTyp.Birp)
            {
                return Application.Current.FindResource("shlsTypBirp").ToString();
            }
            // Any loop type not matched above is converted to text by Attributes.ToText.
            return Attributes.ToText(shl.Typ);
        }
        /// <summary>
        /// Same null handling as TypStrGet; for the four listed types the GuardInput override gets
        /// a fixed Russian label, and every other case goes to Attributes.ToText.
        /// </summary>
        public string TypDetailedStrGet(int index)
        {
            var shl = ShlCommonBlockGet(index);
            if (shl == null)
            {
                return "";
            }
            if (Typ == MirevelDeviceTyp.Lonta02
                || Typ == MirevelDeviceTyp.Lonta02M
                || Typ == MirevelDeviceTyp.Lonta02Ulia
                || Typ == MirevelDeviceTyp.VdSu)
            {
                if (shl.TypDetailedOverride == MirevelShlTypDetailed.GuardInput)
                {
                    return "Охранный вход";
                }
            }
            return Attributes.ToText(shl.TypDetailedOverride);
        }

        /// <summary>
        /// With indexRemote at -1 it reads local output index from BlockOutputs, BlockOutputsMars
        /// or BlockOutputs2, in that order. Otherwise it reads remote output indexRemote and
        /// ignores index. Returns null when the chosen block is missing.
        /// </summary>
        public CommonBlockOutput OutCommonBlockGet(int index, int indexRemote = -1)
        {
            CommonBlockOutput ret = null;

            if (indexRemote == -1)
            {
                if (Config.BlockOutputs != null)
                {
                    ret = Config.BlockOutputs.Outputs[index].CommonDataBlock;
                }
                else if (Config.BlockOutputsMars != null)
                {
                    ret = Config.BlockOutputsMars.Outputs[index].CommonDataBlock;
                }
                else if (Config.BlockOutputs2 != null)
                {
                    ret = Config.BlockOutputs2.Outputs[index].CommonDataBlock;
                }
            }
            else
            {
                // A Dvnzep child has no remote outputs of its own, so it reads them from its
                // container's BlockOutputs2Remote.
                if (Typ == MirevelDeviceTyp.Dvnzep)
                {
                    if (DeviceSti.Config.BlockOutputs2Remote != null)
                    {
                        ret = DeviceSti.Config.BlockOutputs2Remote.Outputs[indexRemote].CommonDataBlock;
                    }
                }
                else
                {
                    if (Config.BlockOutputs2Remote != null)
                    {
                        ret = Config.BlockOutputs2Remote.Outputs[indexRemote].CommonDataBlock;
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Marks dirty the same block OutCommonBlockGet would read for this indexRemote.
        /// </summary>
        public void OutCommonBlockSetDirty(int indexRemote)
        {
            if (indexRemote == -1)
            {
                if (Config.BlockOutputs != null)
                {
                    Config.BlockOutputs.IsDirty = true;
                }
                else if (Config.BlockOutputsMars != null)
                {
                    Config.BlockOutputsMars.IsDirty = true;
                }
                else if (Config.BlockOutputs2 != null)
                {
                    Config.BlockOutputs2.IsDirty = true;
                }
            }
            else
            {
                if (Typ == MirevelDeviceTyp.Dvnzep)
                {
                    if (DeviceSti.Config.BlockOutputs2Remote != null)
                    {
                        DeviceSti.Config.BlockOutputs2Remote.IsDirty = true;
                    }
                }
                else
                {
                    if (Config.BlockOutputs2Remote != null)
                    {
                        Config.BlockOutputs2Remote.IsDirty = true;
                    }
                }
            }
        }

        /// <summary>
        /// Reports whether a remote output is already taken, checking radio sensors first, then
        /// this Dvnzep's Ze record, then every Dvnzep child of a Lonta02P or Lonta02MUlia.
        /// isCountOnlyRadio limits the check to radio sensors.
        /// </summary>
        public bool OutRemoteIsUsed(int indexRemote, bool isCountOnlyRadio = false)
        {
            // По радиолевелу

            if (Config.BlockDvn != null && Config.BlockDvn.Proto == MirevelProto.PotokP)
            {
                var radioIdxes = GetRadioSensorsListAbsolute(false);
                int outCount = MirevelDeviceModelConst.GetOutputsCount(Typ);

                foreach (int radioIdx in radioIdxes)
                {
                    DeviceBlockLiviSensor radioSens = GetRadioSensorAbsolute(radioIdx);
                    if (radioSens != null)
                    {
                        // Only sensors flagged as outlet, siren or relay, or with LTyp 4118, can
                        // hold an output.
                        if (radioSens.LiviIsOutlet || radioSens.LiviIsSiren || radioSens.LiviIsRelay || radioSens.LTyp == 4118)
                        {
                            // The low six bits of LPrm give an output number from 0 to 63, where 0
                            // means no output.
                            byte num = (byte)(radioSens.LPrm & 63);
                            if (num != 0)
                            {
                                // Numbers up to outCount point at local outputs; higher numbers
                                // point at remote ones, starting at 1. With outCount 4, num 7
                                // gives remote index 2.
                                if (num > outCount)
                                {
                                    int localOutIdx = num - outCount - 1;

                                    if (localOutIdx == indexRemote / 1)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Local assignments count only when the caller has not asked for radio use alone.
            if (!isCountOnlyRadio)
            {
                // По локальному
                if (Typ == MirevelDeviceTyp.Dvnzep)
                {
                    // The Ze record stores container-wide numbers, so the container's local count
                    // is subtracted before comparing.
                    int outCount = MirevelDeviceModelConst.GetOutputsCount(DeviceSti.Typ);
                    ZeDevice zeDevice = GetZeDeviceFromSti();
                    if (zeDevice != null)
                    {
                        if (zeDevice.Out2RIdxR - outCount == indexRemote)
                        {
                            return true;
                        }
                        if (zeDevice.Out2RIdxD - outCount == indexRemote)
                        {
                            return true;
                        }
                        if (zeDevice.Out2RIdxL - outCount == indexRemote)
                        {
                            return true;
                        }
                    }
                }
            }

            if (!isCountOnlyRadio)
            {
                if (Typ == MirevelDeviceTyp.Lonta02P || Typ == MirevelDeviceTyp.Lonta02MUlia)
                {
                    foreach (MirevelDeviceModel mod in Devices)
                    {
                        if (mod.Typ == MirevelDeviceTyp.Dvnzep)
                        {
                            // The recursive call runs the Dvnzep branch on each child; its Config
                            // may also add radio matches of its own.
                            if (mod.OutRemoteIsUsed(indexRemote, isCountOnlyRadio))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// On a non-Dvnzep device whose remote outputs block is present and supported, sets every
        /// remote output not held by a radio sensor to Unknown. Only outputs below
        /// GetOutCountRemoteExcludingZe are touched.
        /// </summary>
        public void SetAllUnusedRemoteOutsToUnknown()
        {
            if (Typ != MirevelDeviceTyp.Dvnzep && Config.BlockOutputs2Remote != null && Config.BlockOutputs2Remote.IsSupportedByFirmware)
            {
                int outCount = GetOutCountRemoteExcludingZe();
                for (var i = 0; i < outCount; i++)
                {
                    // Passing true means only radio-sensor use protects an output here; local Ze
                    // assignments are not consulted.
                    if (!OutRemoteIsUsed(i, true))
                    {
                        if (Config.BlockOutputs2Remote.Outputs[i].Tactic != OutputTactic.Unknown)
                        {
                            Config.BlockOutputs2Remote.Outputs[i].Tactic = OutputTactic.Unknown;
                            Config.BlockOutputs2Remote.IsDirty = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same radio scan as OutRemoteIsUsed but matches only sensors with LTyp 4118.
        /// </summary>
        public bool OutRemoteIsRLC(int indexRemote)
        {
            if (Config.BlockDvn != null && Config.BlockDvn.Proto == MirevelProto.PotokP)
            {
                var radioIdxes = GetRadioSensorsListAbsolute(false);
                int outCount = MirevelDeviceModelConst.GetOutputsCount(Typ);

                foreach (int radioIdx in radioIdxes)
                {
                    DeviceBlockLiviSensor radioSens = GetRadioSensorAbsolute(radioIdx);
                    if (radioSens.LTyp == 4118)
                    {
                        byte num = (byte)(radioSens.LPrm & 63);
                        if (num != 0)
                        {
                            if (num > outCount)
                            {
                                int localOutIdx = num - outCount - 1;

                                if (localOutIdx == indexRemote / 1)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// idx is a container-wide output number: values below the local count select
        /// BlockOutputs2, higher ones select the remote block at idx minus that count. With
        /// outCount 4, idx 6 gives remote output 2. Null when the needed block is missing.
        /// </summary>
        public DeviceBlockOutput2 DeviceBlockOutput2Get(int idx)
        {
            int outCount = MirevelDeviceModelConst.GetOutputsCount(Typ);
            if (idx < outCount)
            {
                if (Config.BlockOutputs2 != null)
                {
                    return Config.BlockOutputs2.Outputs[idx];
                }
            }
            else
            {
                if (Typ == MirevelDeviceTyp.Dvnzep)
                {
                    // For a Dvnzep child the local count and the remote block both come from the
                    // container.
                    outCount = MirevelDeviceModelConst.GetOutputsCount(DeviceSti.Typ);
                    if (DeviceSti.Config.BlockOutputs2Remote != null)
                    {
                        return DeviceSti.Config.BlockOutputs2Remote.Outputs[idx - outCount];
                    }
                }
                else
                {
                    if (Config.BlockOutputs2Remote != null)
                    {
                        return Config.BlockOutputs2Remote.Outputs[idx - outCount];
                    }
                }
            }
            return null;
        }

        public bool IsSensorNumbersFlexible()
        {
            // A child with a container answers for the container's block; a top-level model
            // answers for itself.
            MirevelDeviceModel modelOptimized = DeviceSti == null ? this : DeviceSti;

            if (modelOptimized.Config.BlockShlsRemote != null
                && modelOptimized.Config.BlockShlsRemote.IsSupportedByFirmware)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// True only when BlockDvnEx exists and the firmware supports it.
        /// </summary>
        public bool IsRubezhRazNumbersFlexible()
        {
            if (Config.BlockDvnEx != null && Config.BlockDvnEx.IsSupportedByFirmware)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// The highest loop number is 511 when the remote loop block supports the second format,
        /// otherwise 255.
        /// </summary>
        public int GetShlMaxCount()
        {
            if (Config.BlockShlsRemote != null && Config.BlockShlsRemote.Is2Supported)
            {
                return 511;
            }
            return 255;
        }
        /// <summary>
        /// Returns flags of the loop numbers already taken, sized 511 whatever GetShlMaxCount would
        /// return.
        /// </summary>
        public bool[] GetShlsUsed(int razdel, bool isSensorNumbersTreatAsFixed = false)
        {
            // занятые шлейфы в данном разделе
            bool[] shlsUsed = new bool[511];

            if (Typ == MirevelDeviceTyp.Lonta02P || Typ == MirevelDeviceTyp.Lonta02MUlia)
            {

                // Uses non-short-circuit |, so IsSensorNumbersFlexible always runs. With fixed
                // numbering every child counts regardless of partition; with flexible numbering
                // only numbers in razdel count.
                if (!IsSensorNumbersFlexible() | isSensorNumbersTreatAsFixed)
                {
                    GetShlsUsedByModel(this, ref shlsUsed);
                    foreach (var model in Devices)
                    {
                        GetShlsUsedByModel(model, ref shlsUsed);
                    }
                }
                else
                {
                    GetShlsUsedByModelAndRazdel(this, ref shlsUsed, razdel);
                    foreach (var model in Devices)
                    {
                        GetShlsUsedByModelAndRazdel(model, ref shlsUsed, razdel);
                    }
                }
            }
            else
            {
                // For other types the container's own loops belong to partition 0, and each child
                // counts only when its Razdel equals razdel.
                if (razdel == 0)
                {
                    GetShlsUsedByModel(this, ref shlsUsed);
                }
                foreach (var model in Devices)
                {
                    if (model.Razdel == razdel)
                    {
                        GetShlsUsedByModel(model, ref shlsUsed);
                    }
                }
            }
            return shlsUsed;
        }
        private void GetShlsUsedByModel(MirevelDeviceModel model, ref bool[] shlsUsed)
        {

            // Marks shlsCount numbers starting at the model's block Index; BlockShls wins over
            // BlockShlsMars, and a Dvnzep uses its Ze record's IndexInt instead.
            int shlsCount = MirevelDeviceModelConst.GetShlsCount(model.Typ);


            if (model.Config.BlockShls != null)
            {
                for (int j = 0; j < shlsCount; j++)
                {
                    shlsUsed[model.Config.BlockShls.Index + j] = true;
                }
            }
            else if (model.Config.BlockShlsMars != null)
            {
                for (int j = 0; j < shlsCount; j++)
                {
                    shlsUsed[model.Config.BlockShlsMars.Index + j] = true;
                }
            }

            if (model.Typ == MirevelDeviceTyp.Dvnzep)
            {
                ZeDevice zeDevice = model.GetZeDeviceFromSti();
                if (zeDevice != null)
                {
                    for (int j = 0; j < shlsCount; j++)
                    {
                        shlsUsed[zeDevice.IndexInt + j] = true;
                    }
                }
            }

            // For these types radio sensors are numbered straight after the local loops. E.g.
            // ShleifsIndex 0, shlsCount 16 and 5 radio sensors mark 16 to 20, capped at
            // GetShlMaxCount.
            if (model.Typ == MirevelDeviceTyp.Rubezh
                || model.Typ == MirevelDeviceTyp.RubezhNiP
                || model.Typ == MirevelDeviceTyp.Lonta02P
                || model.Typ == MirevelDeviceTyp.Lonta02MUlia
                )
            {
                int countLiViSens = model.GetRadioSensorsAbsoluteCount();
                int allLocalReadouts = model.ShleifsIndex + shlsCount;
                int allLocalLiviReadouts = allLocalReadouts + countLiViSens;
                int max = model.GetShlMaxCount();
                if (allLocalLiviReadouts > max)
                {
                    allLocalLiviReadouts = max;
                }
                for (int j = allLocalReadouts; j < allLocalLiviReadouts; j++)
                {
                    shlsUsed[j] = true;
                }
            }
        }
        #endregion
    }
}
