/*
 * Applies a template model's configuration blocks to this device model, repairs a model's state
 * after it is deserialized, and answers partition-related queries and radio-statistic inserts.
 * ApplyTemplate first checks that the template matches this model's template kind, device type and
 * structure version. It then replaces only the blocks that belong to the requested tree level.
 * ProcessAfterDeserialize is the entry point after loading: it runs the block, task, diagnostic
 * and key-owner repairs on this model, and the block repair on each child in Devices. The Strelec
 * helpers read and write slots of BlockDvn.Strelec.RazS. The IsAllInOne* checks compare each
 * partition assignment against PartiteGetSelfNumber.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace SolteRex
{
    public partial class MirevelDeviceModel : ModuleNotifyBase, IComparable
    {
        /// <summary>
        /// Stops after showing the first mismatch message, so nothing is changed unless all three
        /// checks pass. Each branch replaces a block only when both this model and the template
        /// have it, so blocks that this device lacks are never added.
        /// </summary>
        public void ApplyTemplate(MirevelDeviceModel modelTemplate, DeviceTreeItemTyp templateTyp)
        {
            // Проверка совместимости
            if (modelTemplate.TemplateTyp != templateTyp)
            {
                WindowMessageBox.ShowError(Application.Current.FindResource("templTypeWrong").ToString());
                return;
            }
            if (modelTemplate.Typ != this.Typ)
            {
                WindowMessageBox.ShowError(Application.Current.FindResource("templDevWrong").ToString());
                return;
            }
            if (modelTemplate.StructureVersion != this.StructureVersion)
            {
                WindowMessageBox.ShowError(Application.Current.FindResource("templVerWrong").ToString());
                return;
            }

            // Применяем шаблон к этому объекту, при этом для разделов какие-то параметры надо оставить - имя, адрес
            // Блоки полностью, потому что уже сами в себе учли для каких разделов данные
            if (templateTyp == DeviceTreeItemTyp.Sti)
            {
                // Sti level: the communication-related blocks of this group are swapped whole.
                if (this.Config.BlockSti != null && modelTemplate.Config.BlockSti != null) { this.Config.BlockSti = modelTemplate.Config.BlockSti; }
                if (this.Config.BlockMi != null && modelTemplate.Config.BlockMi != null) { this.Config.BlockMi = modelTemplate.Config.BlockMi; }
                if (this.Config.BlockMi2 != null && modelTemplate.Config.BlockMi2 != null) { this.Config.BlockMi2 = modelTemplate.Config.BlockMi2; }
                if (this.Config.BlockDns != null && modelTemplate.Config.BlockDns != null) { this.Config.BlockDns = modelTemplate.Config.BlockDns; }
                if (this.Config.BlockDns2 != null && modelTemplate.Config.BlockDns2 != null) { this.Config.BlockDns2 = modelTemplate.Config.BlockDns2; }
                if (this.Config.BlockData != null && modelTemplate.Config.BlockData != null) { this.Config.BlockData = modelTemplate.Config.BlockData; }
                if (this.Config.BlockSms != null && modelTemplate.Config.BlockSms != null) { this.Config.BlockSms = modelTemplate.Config.BlockSms; }
                if (this.Config.BlockVoice != null && modelTemplate.Config.BlockVoice != null) { this.Config.BlockVoice = modelTemplate.Config.BlockVoice; }
                if (this.Config.BlockEth != null && modelTemplate.Config.BlockEth != null) { this.Config.BlockEth = modelTemplate.Config.BlockEth; }
                if (this.Config.BlockWifi != null && modelTemplate.Config.BlockWifi != null) { this.Config.BlockWifi = modelTemplate.Config.BlockWifi; }
                if (this.Config.BlockEth2 != null && modelTemplate.Config.BlockEth2 != null) { this.Config.BlockEth2 = modelTemplate.Config.BlockEth2; }
                if (this.Config.BlockTranzit != null && modelTemplate.Config.BlockTranzit != null) { this.Config.BlockTranzit = modelTemplate.Config.BlockTranzit; }
            }
            else if (templateTyp == DeviceTreeItemTyp.Razdel)
            {
                // Razdel level: a partition block is taken from the template only when this
                // model's own copy reports IsSupportedByFirmware. KeyOwners is replaced with no
                // null checks.
                if (this.Config.BlockRcd != null && modelTemplate.Config.BlockRcd != null) { this.Config.BlockRcd = modelTemplate.Config.BlockRcd; }
                if (this.Config.BlockPresence != null && modelTemplate.Config.BlockPresence != null) { this.Config.BlockPresence = modelTemplate.Config.BlockPresence; }
                if (this.Config.BlockKeysTransCod != null && modelTemplate.Config.BlockKeysTransCod != null) { this.Config.BlockKeysTransCod = modelTemplate.Config.BlockKeysTransCod; }
                if (this.Config.BlockRcdMars != null && modelTemplate.Config.BlockRcdMars != null) { this.Config.BlockRcdMars = modelTemplate.Config.BlockRcdMars; }

                if (this.Config.BlockKeys != null && modelTemplate.Config.BlockKeys != null) { this.Config.BlockKeys = modelTemplate.Config.BlockKeys; }
                if (this.Config.BlockKeys2 != null && modelTemplate.Config.BlockKeys2 != null) { this.Config.BlockKeys2 = modelTemplate.Config.BlockKeys2; }
                if (this.Config.BlockKeysMars != null && modelTemplate.Config.BlockKeysMars != null) { this.Config.BlockKeysMars = modelTemplate.Config.BlockKeysMars; }
                if (this.Config.BlockKts != null && modelTemplate.Config.BlockKts != null) { this.Config.BlockKts = modelTemplate.Config.BlockKts; }

                if (this.Config.BlockPartite != null && modelTemplate.Config.BlockPartite != null && this.Config.BlockPartite.IsSupportedByFirmware) { this.Config.BlockPartite = modelTemplate.Config.BlockPartite; }
                if (this.Config.BlockPartite2 != null && modelTemplate.Config.BlockPartite2 != null && this.Config.BlockPartite2.IsSupportedByFirmware) { this.Config.BlockPartite2 = modelTemplate.Config.BlockPartite2; }
                if (this.Config.BlockPartite3 != null && modelTemplate.Config.BlockPartite3 != null && this.Config.BlockPartite3.IsSupportedByFirmware) { this.Config.BlockPartite3 = modelTemplate.Config.BlockPartite3; }

                this.KeyOwners = modelTemplate.KeyOwners;
            }
            else if (templateTyp == DeviceTreeItemTyp.Rcd)
            {
                // The loop blocks take the template's content but keep this model's own Index,
                // which is saved before the assignment and written back after it.
                if (this.Config.BlockShls != null && modelTemplate.Config.BlockShls != null) { var locIndex = this.Config.BlockShls.Index; this.Config.BlockShls = modelTemplate.Config.BlockShls; this.Config.BlockShls.Index = locIndex; }
                if (this.Config.BlockShlsMars != null && modelTemplate.Config.BlockShlsMars != null) { var locIndex = this.Config.BlockShlsMars.Index; this.Config.BlockShlsMars = modelTemplate.Config.BlockShlsMars; this.Config.BlockShlsMars.Index = locIndex; }

                if (this.Config.BlockRelaysPanel != null && modelTemplate.Config.BlockRelaysPanel != null) { this.Config.BlockRelaysPanel = modelTemplate.Config.BlockRelaysPanel; }
                if (this.Config.BlockTamper != null && modelTemplate.Config.BlockTamper != null) { this.Config.BlockTamper = modelTemplate.Config.BlockTamper; }
                if (this.Config.BlockTamperMars != null && modelTemplate.Config.BlockTamperMars != null) { this.Config.BlockTamperMars = modelTemplate.Config.BlockTamperMars; }
                if (this.Config.BlockOutputs != null && modelTemplate.Config.BlockOutputs != null) { this.Config.BlockOutputs = modelTemplate.Config.BlockOutputs; }
                if (this.Config.BlockOutputs2 != null && modelTemplate.Config.BlockOutputs2 != null) { this.Config.BlockOutputs2 = modelTemplate.Config.BlockOutputs2; }
                if (this.Config.BlockOutputs2Remote != null && modelTemplate.Config.BlockOutputs2Remote != null) { this.Config.BlockOutputs2Remote = modelTemplate.Config.BlockOutputs2Remote; }
                if (this.Config.BlockOutputsMars != null && modelTemplate.Config.BlockOutputsMars != null) { this.Config.BlockOutputsMars = modelTemplate.Config.BlockOutputsMars; }
                if (this.Config.BlockPower != null && modelTemplate.Config.BlockPower != null) { this.Config.BlockPower = modelTemplate.Config.BlockPower; }
                if (this.Config.BlockPartite != null && modelTemplate.Config.BlockPartite != null && this.Config.BlockPartite.IsSupportedByFirmware) { this.Config.BlockPartite = modelTemplate.Config.BlockPartite; }

                if (this.Config.BlockSmku != null && modelTemplate.Config.BlockSmku != null) { this.Config.BlockSmku = modelTemplate.Config.BlockSmku; }

                // After the swap, a Livi-protocol BlockDvn whose SnChange is still 0 gets the
                // template's Serial. This assumes the Livi sub-object exists whenever Proto is
                // Livi.
                if (this.Config.BlockDvn != null && modelTemplate.Config.BlockDvn != null)
                {
                    this.Config.BlockDvn = modelTemplate.Config.BlockDvn;
                    if (this.Config.BlockDvn.Proto == MirevelProto.Livi && this.Config.BlockDvn.Livi.SnChange == 0)
                    {
                        this.Config.BlockDvn.Livi.SnChange = modelTemplate.Serial;
                    }
                }
                if (this.Config.BlockDvnEx != null && modelTemplate.Config.BlockDvnEx != null) { this.Config.BlockDvnEx = modelTemplate.Config.BlockDvnEx; }
                if (this.Config.BlockDvn2 != null && modelTemplate.Config.BlockDvn2 != null) { this.Config.BlockDvn2 = modelTemplate.Config.BlockDvn2; }
                if (this.Config.BlockDvn3 != null && modelTemplate.Config.BlockDvn3 != null) { this.Config.BlockDvn3 = modelTemplate.Config.BlockDvn3; }
                if (this.Config.BlockDvn4 != null && modelTemplate.Config.BlockDvn4 != null) { this.Config.BlockDvn4 = modelTemplate.Config.BlockDvn4; }

                if (this.Config.BlockDallas != null && modelTemplate.Config.BlockDallas != null) { this.Config.BlockDallas = modelTemplate.Config.BlockDallas; }

                if (this.Config.BlockTelem != null && modelTemplate.Config.BlockTelem != null) { this.Config.BlockTelem = modelTemplate.Config.BlockTelem; }
                if (this.Config.BlockTelemEasy != null && modelTemplate.Config.BlockTelemEasy != null) { this.Config.BlockTelemEasy = modelTemplate.Config.BlockTelemEasy; }
            }
            else if (templateTyp == DeviceTreeItemTyp.Module)
            {
                if (this.Config.BlockMiMars != null && modelTemplate.Config.BlockMiMars != null) { this.Config.BlockMiMars = modelTemplate.Config.BlockMiMars; }
            }
            else
            {
                // Reached for any other tree item type; the message is shown and nothing is
                // applied.
                WindowMessageBox.ShowError(Application.Current.FindResource("templTypeNotSup").ToString());
            }
        }

        /// <summary>
        /// The order matters: the child loop sets DeviceSti on each child before running its block
        /// check, so any child logic that uses DeviceSti sees the parent. Returns true if the block
        /// check on this model or on any direct child reported a warning; the other steps never
        /// change the result.
        /// </summary>
        public bool ProcessAfterDeserialize()
        {
            bool retVal = false;

            if (CheckBlocksAfterDeserialize())
            {
                retVal = true;
            }

            CheckTasksAfterDeserialize();

            CheckDiagAfterDeserialize();

            CheckKeyOwnersAfterDeserialize();

            if (TreeStructure != null)
            {
                TreeStructure.CheckAfterDeserialize();
            }

            // Only direct children are visited here, so grandchildren (if any) get neither
            // DeviceSti nor a block check from this method.
            foreach (MirevelDeviceModel device in this.Devices)
            {
                device.DeviceSti = this;
                if (device.CheckBlocksAfterDeserialize())
                {
                    retVal = true;
                }
            }

            if (this.Config.BlockDvn != null && this.Config.BlockDvn.Rubezh != null)
            {
                // Pads or trims MaskTypeZone to exactly 256 bytes. Existing bytes are copied to
                // the front and any added bytes stay zero, so a 200-byte array becomes 256 bytes
                // with 56 trailing zeros.
                if (this.Config.BlockDvn.Rubezh.MaskTypeZone.Length != 256)
                {
                    byte[] newArr = new byte[256];
                    Mem.Copy(newArr, 0, this.Config.BlockDvn.Rubezh.MaskTypeZone, 0, this.Config.BlockDvn.Rubezh.MaskTypeZone.Length);
                    this.Config.BlockDvn.Rubezh.MaskTypeZone = newArr;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns true for exactly four device types: RCD_SPVL, RIP_MARS, PSU_RS_MARS and
        /// MIR_MARS. Every other type returns false.
        /// </summary>
        public static bool IsForbiddenRazdelTyp(MirevelDeviceTyp typ)
        {
            if (typ == MirevelDeviceTyp.RCD_SPVL || typ == MirevelDeviceTyp.RIP_MARS || typ == MirevelDeviceTyp.PSU_RS_MARS || typ == MirevelDeviceTyp.MIR_MARS)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Scans direct children for forbidden types that are flagged IsMaster. str is always reset
        /// first. The first hit writes a full sentence containing this model's serial, and each
        /// later hit appends ", [addr] - description". For example, masters at addresses 3 and 7
        /// give one sentence followed by ", [7] - ...". Returns true if at least one master was
        /// found.
        /// </summary>
        public bool IsForbiddenRazdelMasterTyp(ref string str)
        {
            bool retVal = false;

            str = "";
            foreach (MirevelDeviceModel device in this.Devices)
            {
                if (MirevelDeviceModel.IsForbiddenRazdelTyp(device.Typ))
                {
                    if (device.IsMaster)
                    {
                        if (str == "")
                        {
                            str = Application.Current.FindResource("inDev").ToString() + " S/N " + this.Serial.ToString() + " " + Application.Current.FindResource("cannotBeMaster").ToString() +
                                " [" + device.Addr.ToString() + "] - " + MirevelDevices.GetDesc(device.Typ);
                        }
                        else
                        {
                            str += ", [" + device.Addr.ToString() + "] - " + MirevelDevices.GetDesc(device.Typ);
                        }
                        retVal = true;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Wraps IsForbiddenRazdelMasterTyp and shows the built text in a warning box unless
        /// isSilent is set. The return value is the same either way.
        /// </summary>
        public bool IsForbiddenRazdelMasterTypMB(bool isSilent = false)
        {
            string notSupInfo = "";
            bool isForb = this.IsForbiddenRazdelMasterTyp(ref notSupInfo);
            if (isForb && !isSilent)
            {
                MessageBox.Show(notSupInfo, Application.Current.FindResource("configNotSup").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return isForb;
        }

        /// <summary>
        /// Config.Typ must be set before Config.CheckBlocksAfterDeserialize runs, because the
        /// config's own check then sees the current device type. Afterwards every block in
        /// Config.Blocks gets the version fields of BlockVersion. If BlockVersion is null, the
        /// blocks keep whatever version they already had. Returns the config check's warning flag
        /// unchanged.
        /// </summary>
        public bool CheckBlocksAfterDeserialize()
        {
            this.Config.Typ = this.Typ;
            bool isWarning = this.Config.CheckBlocksAfterDeserialize();

            DeviceBlockVersion ver = this.Config.BlockVersion;
            if (ver != null)
            {
                foreach (DeviceBlockBase b in this.Config.Blocks)
                {
                    b.SetVerDevice(ver.Hi, ver.Lo, ver.Lit, ver.HwRev, ver.SwRev, ver.ProcRev);
                }
            }

            return isWarning;
        }

        public void CheckKeyOwnersAfterDeserialize()
        {
            // Grows KeyOwners to 100 entries only when BlockKeys2 exists. Old entries are copied
            // to the front and new slots stay null. An array already of 100 or more entries is
            // left as is.
            if (this.KeyOwners.Length < 100 && this.Config.BlockKeys2 != null)
            {
                string[] str = this.KeyOwners; this.KeyOwners = new string[100];
                for (int i = 0; i < str.Length; i++) { this.KeyOwners[i] = str[i]; }
            }
        }

        /// <summary>
        /// Each padding line adds one task only if the collection is still shorter than its
        /// position. A collection loaded with 4 tasks therefore gains tasks 5 through 9 in the
        /// listed order, and after this block it always holds at least 9 entries.
        /// </summary>
        public void CheckTasksAfterDeserialize()
        {
            if (this._taskColl.Count < 1) { this._taskColl.Add(new MirevelDeviceTask(TaskType.FirmwareUpd)); }
            if (this._taskColl.Count < 2) { this._taskColl.Add(new MirevelDeviceTask(TaskType.ClearJWork)); }
            if (this._taskColl.Count < 3) { this._taskColl.Add(new MirevelDeviceTask(TaskType.ClearJService)); }
            if (this._taskColl.Count < 4) { this._taskColl.Add(new MirevelDeviceTask(TaskType.BaseAllWrite)); }
            if (this._taskColl.Count < 5) { this._taskColl.Add(new MirevelDeviceTask(TaskType.BaseAllRead)); }
            if (this._taskColl.Count < 6) { this._taskColl.Add(new MirevelDeviceTask(TaskType.BaseVerRead)); }
            if (this._taskColl.Count < 7) { this._taskColl.Add(new MirevelDeviceTask(TaskType.ClearJTelem)); }
            if (this._taskColl.Count < 8) { this._taskColl.Add(new MirevelDeviceTask(TaskType.ClearJCoord)); }
            if (this._taskColl.Count < 9) { this._taskColl.Add(new MirevelDeviceTask(TaskType.DevReboot)); }

            // Overwrites TaskTyp of the first nine slots with the enum value whose number equals
            // the slot position, so the stored type follows the position rather than the
            // deserialized value.
            for (int i = 0; i < 9; i++)
            {
                this._taskColl[i].TaskTyp = (TaskType)i;
            }

            int j = 0;
            // Rebuilds the display-ordered list from the typed tasks. RIP_M gets 5 entries
            // (firmware, three base tasks, reboot). ST01, MT02 and MT01 get all 9. Every other
            // type gets 7, without the two ClearJTelem/ClearJCoord entries. If a type were
            // missing, GetTaskByType would add null, and the TaskIndex loop below would then fail.
            this._taskCollOrdered.Clear();
            this._taskCollOrdered.Add(GetTaskByType(TaskType.FirmwareUpd));
            if (Typ != MirevelDeviceTyp.RIP_M)
            {
                this._taskCollOrdered.Add(GetTaskByType(TaskType.ClearJWork));
                this._taskCollOrdered.Add(GetTaskByType(TaskType.ClearJService));
                if (Typ == MirevelDeviceTyp.ST01 || Typ == MirevelDeviceTyp.MT02 || Typ == MirevelDeviceTyp.MT01)
                {
                    this._taskCollOrdered.Add(GetTaskByType(TaskType.ClearJTelem));
                    this._taskCollOrdered.Add(GetTaskByType(TaskType.ClearJCoord));
                }
            }
            this._taskCollOrdered.Add(GetTaskByType(TaskType.BaseAllWrite));
            this._taskCollOrdered.Add(GetTaskByType(TaskType.BaseAllRead));
            this._taskCollOrdered.Add(GetTaskByType(TaskType.BaseVerRead));
            this._taskCollOrdered.Add(GetTaskByType(TaskType.DevReboot));

            j = 0;
            // TaskIndex becomes the 0-based position in the ordered list. For RIP_M, DevReboot
            // therefore ends up with index 4.
            foreach (MirevelDeviceTask task in this._taskCollOrdered)
            {
                task.TaskIndex = j;
                j++;
            }
        }

        /// <summary>
        /// Creates the diagnostic object only when it is missing, then recurses into every child.
        /// Unlike the block check, this reaches all levels of Devices.
        /// </summary>
        public void CheckDiagAfterDeserialize()
        {
            if (this._diag == null)
            {
                this._diag = new MirevelDeviceDiag(this.Typ);
            }

            foreach (MirevelDeviceModel device in this.Devices)
            {
                device.CheckDiagAfterDeserialize();
            }
        }

        /// <summary>
        /// Linear search of the unordered collection that returns the first task with a matching
        /// type, or null if there is none.
        /// </summary>
        public MirevelDeviceTask GetTaskByType(TaskType typ)
        {
            foreach (MirevelDeviceTask task in this._taskColl)
            {
                if (task.TaskTyp == typ)
                {
                    return task;
                }
            }

            return null;
        }

        /// <summary>
        /// Same search over the ordered list. This returns null for a type that the device type
        /// leaves out of that list, such as ClearJTelem on RIP_M.
        /// </summary>
        public MirevelDeviceTask GetTaskOrderedByType(TaskType typ)
        {
            foreach (MirevelDeviceTask task in this._taskCollOrdered)
            {
                if (task.TaskTyp == typ)
                {
                    return task;
                }
            }

            return null;
        }

        /// <summary>
        /// Marks every block of this model and of its direct children as dirty after a template is
        /// loaded. Deeper children are not touched.
        /// </summary>
        public void ProcessAfterDeserializeTemplate()
        {
            foreach (DeviceBlockBase block in this.Config.Blocks)
            {
                block.IsDirty = true;
            }
            foreach (MirevelDeviceModel device in this.Devices)
            {
                foreach (DeviceBlockBase block in device.Config.Blocks)
                {
                    block.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Resets both the IsRead and IsWrite flags on blocks of this model and its direct children
        /// only.
        /// </summary>
        public void RecursiveBlockOperationClear()
        {
            foreach (DeviceBlockBase block in this.Config.Blocks)
            {
                block.IsRead = false;
                block.IsWrite = false;
            }
            foreach (MirevelDeviceModel device in this.Devices)
            {
                foreach (DeviceBlockBase block in device.Config.Blocks)
                {
                    block.IsRead = false;
                    block.IsWrite = false;
                }
            }
        }

        /// <summary>
        /// Global positions live after the local area, at RazS[256 + i]. For example, i = 5 reads
        /// slot 261. An unused slot, a null model or a missing BlockDvn yields an empty string. The
        /// code assumes Strelec is non-null whenever BlockDvn exists.
        /// </summary>
        public static string GetStrelecRazdelGlobal(MirevelDeviceModel model, int i)   // postion 0..31
        {
            if (model != null && model.Config.BlockDvn != null && model.Config.BlockDvn.Strelec.RazS[256+i].Used == true)
            {
                return model.Config.BlockDvn.Strelec.RazS[256+i].RazM.ToString();
            }
            else { return ""; }
        }
        /// <summary>
        /// Text that converts to a value above 0, or that is exactly "0", marks the slot used with
        /// that value. Any other text, including an empty string, clears the slot to unused with
        /// RazM 0. BlockDvn is flagged dirty in both cases.
        /// </summary>
        public static void SetStrelecRazdelGlobal(MirevelDeviceModel model, int i, string str)  // postion 0..31
        {
            if (model != null && model.Config.BlockDvn != null)
            {
                bool isUsed = false;
                byte razM = 0;
                if (ExtensionString.ToByteEx(str, 10) > 0 || str == "0")
                {
                    isUsed = true;
                    razM = ExtensionString.ToByteEx(str, 10);
                }

                model.Config.BlockDvn.Strelec.RazS[256+i].Used = isUsed;
                model.Config.BlockDvn.Strelec.RazS[256+i].RazM = razM;

                model.Config.BlockDvn.IsDirty = true;
            }
        }

        /// <summary>
        /// Local slots are grouped 16 per rrop at RazS[16 * rrop + i]. For example, rrop 3 and i 5
        /// read slot 53. Returns an empty string under the same conditions as the global getter.
        /// </summary>
        public static string GetStrelecRazdelLocal(MirevelDeviceModel model, int rrop, int i)   // postion 0..12
        {
            if (model != null && model.Config.BlockDvn != null && model.Config.BlockDvn.Strelec.RazS[(16 * rrop) + i].Used == true)
            {
                return model.Config.BlockDvn.Strelec.RazS[(16 * rrop) + i].RazM.ToString();
            }
            else { return ""; }
        }
        /// <summary>
        /// Uses the same used/cleared rule as SetStrelecRazdelGlobal, applied to slot 16 * rrop +
        /// i. BlockDvn is marked dirty afterwards.
        /// </summary>
        public static void SetStrelecRazdelLocal(MirevelDeviceModel model, int rrop, int i, string str)  // postion 0..12
        {
            if (model != null && model.Config.BlockDvn != null)
            {
                bool isUsed = false;
                byte razM = 0;
                if (ExtensionString.ToByteEx(str, 10) > 0 || str == "0")
                {
                    isUsed = true;
                    razM = ExtensionString.ToByteEx(str, 10);
                }

                model.Config.BlockDvn.Strelec.RazS[(16 * rrop) + i].Used = isUsed;
                model.Config.BlockDvn.Strelec.RazS[(16 * rrop) + i].RazM = razM;

                model.Config.BlockDvn.IsDirty = true;
            }
        }

        /// <summary>
        /// Only Livi-protocol devices are checked; any other protocol, or a missing BlockDvn,
        /// counts as all-in-one. Each absolute radio sensor number is shifted past the wired loops.
        /// The result below 64 indexes BlockPartite.Shls, 64 to 254 index BlockPartite3.Shls, and
        /// higher values index BlockPartite3.ShlsEx. For example, with 8 wired loops, sensor 250
        /// becomes 258, which maps to ShlsEx[3].
        /// </summary>
        public bool IsAllInOneLiviSensors()
        {
            if (this.Config.BlockDvn != null && this.Config.BlockDvn.Proto == MirevelProto.Livi)
            {
                int selfRazNumber = this.PartiteGetSelfNumber();
                List<int> abs = this.GetRadioSensorsListAbsolute();
                foreach (int absIn in abs)
                {
                    int shlAbsoluteIndex = absIn + MirevelDeviceModelConst.GetShlsCount(this.Typ);
                    // Sensors in this range are skipped, not failed, when BlockPartite is missing.
                    // The same holds for the higher ranges when BlockPartite3 is missing.
                    if (shlAbsoluteIndex < 64)  // индивидуальный раздел шлейфа
                    {
                        if (this.Config.BlockPartite == null)  // Невозможно
                        {
                            continue;
                        }
                        if (this.Config.BlockPartite.Shls[shlAbsoluteIndex].Razdel != selfRazNumber)
                        {
                            return false;
                        }
                    }
                    else  // радиодатчики, разделы в BlockPartite3
                    {
                        if (this.Config.BlockPartite3 != null)
                        {
                            if (shlAbsoluteIndex - 64 < 191)
                            {
                                if (this.Config.BlockPartite3.Shls[shlAbsoluteIndex - 64].Razdel != selfRazNumber)
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                if (this.Config.BlockPartite3.ShlsEx[shlAbsoluteIndex - 64 - 191].Razdel != selfRazNumber)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// True unless a firmware-supported BlockPartite assigns one of the device's wired loops
        /// (count taken from the device type) to a partition other than this device's own. With no
        /// supported partition block, the answer is true.
        /// </summary>
        public bool IsAllInOneShls()
        {
            if (this.Config.BlockPartite != null && this.Config.BlockPartite.IsSupportedByFirmware)
            {
                var shls = this.Config.BlockPartite.Shls;
                int selfRazNumber = this.PartiteGetSelfNumber();
                for (int i = 0; i < MirevelDeviceModelConst.GetShlsCount(this.Typ); i++)
                {
                    if (shls[i].Razdel != selfRazNumber)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks both key tables. The main keys come from BlockPartite. When BlockKeys2 is
        /// supported and BlockPartite2 exists, a fixed 68 entries of RazdelKeys2 must also equal
        /// the device's own partition.
        /// </summary>
        public bool IsAllInOneKeys()
        {
            if (this.Config.BlockPartite != null && this.Config.BlockPartite.IsSupportedByFirmware)
            {
                var keys = this.Config.BlockPartite.Keys;
                int selfRazNumber = this.PartiteGetSelfNumber();
                for (int i = 0; i < MirevelDeviceModelConst.GetKeysCount(this.Typ); i++)
                {
                    if (keys[i].Razdel != selfRazNumber)
                    {
                        return false;
                    }
                }
            }

            if (this.Config.BlockKeys2 != null && this.Config.BlockKeys2.IsSupportedByFirmware && this.Config.BlockPartite2 != null)
            {
                var keys = this.Config.BlockPartite2.RazdelKeys2;
                int selfRazNumber = this.PartiteGetSelfNumber();
                for (int i = 0; i < 68; i++)
                {
                    if (keys[i] != selfRazNumber)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Walks the built-in outputs first, then any remote ones. Remote outputs count only when
        /// BlockOutputs2Remote is supported, BlockDvn exists and the outlet is present, and unused
        /// remote outputs are skipped. An output passes if its partition mask holds exactly its own
        /// bit, for example 4 when the own number is 2. Otherwise it passes only if
        /// IsOutputCanBeSharedBtwSkp allows sharing. The first output that fails returns false,
        /// with versionLimit left holding the reason.
        /// </summary>
        public bool IsAllInOneOuts(ref string versionLimit)
        {
            if (this.Config.BlockPartite != null && this.Config.BlockPartite.IsSupportedByFirmware)
            {
                var outs = this.Config.BlockPartite.Outputs;
                int selfRazNumber = this.PartiteGetSelfNumber();
                int outsRemoteCount = 0; if (this.Config.BlockOutputs2Remote != null && this.Config.BlockOutputs2Remote.IsSupportedByFirmware && this.Config.BlockDvn != null && this.IsOutletExistAbsolute()) { outsRemoteCount = this.GetOutCountRemote(); }
                int outsBlockedCount = MirevelDeviceModelConst.GetOutputsCount(this.Typ);
                int outsCount = outsBlockedCount + outsRemoteCount;
                for (int j = 0; j < outsCount; j++)
                {
                    if (j < outsBlockedCount || this.OutRemoteIsUsed(j - outsBlockedCount))
                    {
                        var outCommon = this.OutCommonBlockGet(j, j < outsBlockedCount ? -1 : j - outsBlockedCount);
                        // Outputs 0 to 7 use BlockPartite.Outputs, and output j from 8 upward uses
                        // BlockPartite3.Outputs[j - 8]. When BlockPartite3 is missing, outputs 8
                        // and above are not checked.
                        if (j < 8)
                        {
                            if (outs[j].MaskRazdel != (1 << selfRazNumber))
                            {
                                if (!this.IsOutputCanBeSharedBtwSkp(outCommon.Tactic == OutputTactic.On, ref versionLimit))
                                {
                                    return false;
                                }
                            }
                        }
                        else if (this.Config.BlockPartite3 != null)
                        {
                            if (this.Config.BlockPartite3.Outputs[j - 8].MaskRazdel != (1 << selfRazNumber))
                            {
                                if (!this.IsOutputCanBeSharedBtwSkp(outCommon.Tactic == OutputTactic.On, ref versionLimit))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// versionLimit is cleared first and is set only when sharing is refused. The guard tactic
        /// is always refused. RIZ_A, R022 and SMART always allow sharing. R08, R028 and R18 allow
        /// it only from versions 1.6.1, 1.3.1 and 0.0.7 respectively, and assume BlockVersion is
        /// non-null. The message differs depending on whether the version is known. Any other type
        /// is refused with an empty versionLimit.
        /// </summary>
        public bool IsOutputCanBeSharedBtwSkp(bool isTacticGuardMode, ref string versionLimit)
        {
            versionLimit = "";

            if (isTacticGuardMode)
            {
                versionLimit = Application.Current.FindResource("outInPartNotForOnGuard").ToString();
                return false;
            }

            if (this.Typ == MirevelDeviceTyp.RIZ_A)
            {
                return true;
            }
            if (this.Typ == MirevelDeviceTyp.R08)
            {
                if (this.Config.BlockVersion.IsVerKnown() && !this.Config.BlockVersion.IsVerBelow(1, 6, 1))
                {
                    return true;
                }
                else
                {
                    if (this.Config.BlockVersion.IsVerKnown())
                    {
                        versionLimit = Application.Current.FindResource("outInPartAtt").ToString() + " " + Application.Current.FindResource("outInPartVerNotBelow").ToString() + " 1.6.1";
                    }
                    else
                    {
                        versionLimit = Application.Current.FindResource("outInPartAtt").ToString() + " " + Application.Current.FindResource("outInPartAfterVer").ToString();
                    }
                }
            }
            if (this.Typ == MirevelDeviceTyp.R028)
            {
                if (this.Config.BlockVersion.IsVerKnown() && !this.Config.BlockVersion.IsVerBelow(1, 3, 1))
                {
                    return true;
                }
                else
                {
                    if (this.Config.BlockVersion.IsVerKnown())
                    {
                        versionLimit = Application.Current.FindResource("outInPartAtt").ToString() + " " + Application.Current.FindResource("outInPartVerNotBelow").ToString() + " 1.3.1";
                    }
                    else
                    {
                        versionLimit = Application.Current.FindResource("outInPartAtt").ToString() + " " + Application.Current.FindResource("outInPartAfterVer").ToString();
                    }
                }
            }
            if (this.Typ == MirevelDeviceTyp.R18)
            {
                if (this.Config.BlockVersion.IsVerKnown() && !this.Config.BlockVersion.IsVerBelow(0, 0, 7))
                {
                    return true;
                }
                else
                {
                    if (this.Config.BlockVersion.IsVerKnown())
                    {
                        versionLimit = Application.Current.FindResource("outInPartAtt").ToString() + " " + Application.Current.FindResource("outInPartVerNotBelow").ToString() + " 0.0.7";
                    }
                    else
                    {
                        versionLimit = Application.Current.FindResource("outInPartAtt").ToString() + " " + Application.Current.FindResource("outInPartAfterVer").ToString();
                    }
                }
            }
            if (this.Typ == MirevelDeviceTyp.R022 || this.Typ == MirevelDeviceTyp.SMART)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// R022 and SMART never prohibit the change. Devices other than PersonalCom whose
        /// partitions are hidden don't either. Otherwise the change is prohibited as soon as one
        /// child is of a type other than RCD_SPVL or MIR_MARS, and a model with no children returns
        /// false.
        /// </summary>
        public bool IsSkpProhibitsSelfRazdelChange()
        {
            if (this.Typ == MirevelDeviceTyp.R022 || this.Typ == MirevelDeviceTyp.SMART)
            {
                return false;
            }
            if (this.Typ != MirevelDeviceTyp.PersonalCom && !this.IsPartitionsVisible())
            {
                return false;
            }
            foreach (MirevelDeviceModel device in this.Devices)
            {
                if (device.Typ != MirevelDeviceTyp.RCD_SPVL && device.Typ != MirevelDeviceTyp.MIR_MARS)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Works on the Sti model: the parent from DeviceSti, or this model itself at the top. The
        /// partition number is made relative to the Sti's own number, so raz 5 with own number 2
        /// asks for position 3. Loop numbers are 1-based, so shl 5 matches shlsUsed[4]. Always
        /// false when sensor numbers are not flexible.
        /// </summary>
        public bool IsSameFlexibleSensorExistInRazdel(int shl, int raz)     // shl 1..255 ; raz 0..                                               
        {
            if (this.IsSensorNumbersFlexible())
            {
                MirevelDeviceModel sti = this.DeviceSti != null ? this.DeviceSti : this;
                int razPos = raz - sti.PartiteGetSelfNumber();

                bool[] shlsUsed = sti.GetShlsUsed(razPos);
                int shlMaxCount = sti.GetShlMaxCount();
                for (int i = 0; i < shlMaxCount; i++)
                {
                    if (shlsUsed[i] && i + 1 == shl)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the hour bucket whose range [DtBeg, DtEnd) contains the sample time. If there is
        /// none, it creates a bucket starting at the whole hour. For example, 14:37:12.500 gives
        /// 14:00 to 15:00. The new bucket is inserted before the first bucket that starts later,
        /// keeping the collection sorted, and RadioStatHourPtr is moved to it.
        /// </summary>
        public void RadioStatSampleInsert(RadioStatisticSample sample)
        {
            RadioStatisticHour hour = null;
            int hClm = 0;
            foreach (RadioStatisticHour h in this.RadioStatHourColl)
            {
                if (h.DtBeg.CompareTo(sample.Dt) <= 0 && h.DtEnd.CompareTo(sample.Dt) > 0)
                {
                    hour = h;
                    break;
                }
                hClm++;
            }
            if (hour == null)
            {
                hour = new RadioStatisticHour();
                hour.DtBeg = sample.Dt;
                hour.DtBeg = hour.DtBeg.AddMilliseconds(-sample.Dt.Millisecond); hour.DtBeg = hour.DtBeg.AddSeconds(-sample.Dt.Second); hour.DtBeg = hour.DtBeg.AddMinutes(-sample.Dt.Minute);
                hour.DtEnd = hour.DtBeg.AddHours(1);

                hClm = 0;
                while (hClm < this.RadioStatHourColl.Count)
                {
                    if (this.RadioStatHourColl[hClm].DtBeg.CompareTo(hour.DtBeg) > 0)
                    {
                        break;
                    }
                    hClm++;
                }

                this.RadioStatHourColl.Insert(hClm, hour);
                this.RadioStatHourPtr = hClm;
            }

            // A sample whose time equals an existing one down to the second is dropped. Otherwise
            // it is inserted after all earlier samples, which keeps the list sorted if it was
            // sorted before. RadioStatIsChanged is raised only when the bucket is the one
            // RadioStatHourPtr points at, which is always true for a newly created bucket.
            bool suit = true;
            int clm = 0;
            foreach (RadioStatisticSample s in hour.RadioStatColl)
            {
                if (s.Dt.Year == sample.Dt.Year && s.Dt.Month == sample.Dt.Month && s.Dt.Day == sample.Dt.Day &&
                    s.Dt.Hour == sample.Dt.Hour && s.Dt.Minute == sample.Dt.Minute && s.Dt.Second == sample.Dt.Second)
                {
                    suit = false;
                    break;
                }
                if (s.Dt.CompareTo(sample.Dt) < 0)
                {
                    clm++;
                }
            }
            if (suit)
            {
                hour.RadioStatColl.Insert(clm, sample);
                if (this.RadioStatHourPtr == hClm)
                {
                    this.RadioStatIsChanged = true;
                }
            }
        }
    }
}
