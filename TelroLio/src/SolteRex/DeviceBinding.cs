/*
 * Provides "absolute" lookups that let callers treat the device's separate sensor, diagnostic and
 * relay blocks as one continuous index range. Configuration lookups split an index into fixed
 * 64-slot blocks (BlockDvn to BlockDvn4) and relays into 32-slot blocks. Diagnostic lookups
 * instead walk the stored Count of each diagnostic block in turn. GetRadioSensorsAbsoluteCount and
 * GetRadioSensorsListAbsolute produce the indices the other methods accept, and every lookup
 * returns null, an empty string or 0.0 rather than throwing when a block is absent. The rest of
 * the file holds plain classes that keep tree view state, relay group names and radio statistics,
 * with array sizes fixed by their constructors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace SolteRex
{
    #region MirevelModuleDeviceModel
    public partial class MirevelDeviceModel : ModuleNotifyBase, IComparable
    {
        #region Get device fully abstracted values

        /// <summary>
        /// Returns the exclusive upper bound on absolute radio sensor indices used by the range
        /// checks in the lookups below. It returns 0 when no first sensor block is configured, so
        /// every index is then out of range.
        /// </summary>
        public int GetRadioSensorsAbsoluteCount()
        {
            if (Config.BlockDvn == null) return 0;

            // These two types report a fixed 256-1 = 255, so indices 0..254 pass the range check
            // and can reach the fourth block (192..254) without consulting the first block's own
            // maximum.
            if (Typ == MirevelDeviceTyp.BR158PRO || Typ == MirevelDeviceTyp.BR158PRO_3) return 256-1;
            else if (Typ == MirevelDeviceTyp.BR64IP)
            {
                // For BR64IP the second block counts only when the remote config sets
                // Is2Supported, giving 128 (two 64-slot blocks). Otherwise the first block's own
                // maximum is the limit.
                if (Config.BlockShlsRemote.Is2Supported)
                {
                    return 128;
                }
                else
                {
                    return Config.BlockDvn.GetRadioSensorsMaxCount();
                }
            }
            else return Config.BlockDvn.GetRadioSensorsMaxCount();
        }

        /// <summary>
        /// Maps an absolute index to a sensor. Indices 0..63 go straight to the first block, and
        /// higher ones are split into block number idx/64 and slot idx%64. Example: idx 130 gives
        /// block 2, slot 2, so the result is BlockDvn3.Livi.Sensors[2]. It returns null for a
        /// negative index, an index at or past the absolute count, or a target block that is not
        /// configured.
        /// </summary>
        public DeviceBlockLiviSensor GetRadioSensorAbsolute(int idx)
        {
            if (Config.BlockDvn == null) return null;

            if (idx < 0) return null;

            if (idx >= 64)
            {
                int iRadioSensorsCount = GetRadioSensorsAbsoluteCount();

                // The check uses the per-type count, so on a BR64IP without Is2Supported every
                // index of 64 or more beyond the first block's maximum is rejected here.
                if (idx >= iRadioSensorsCount) return null;

                int iBlock = idx / 64;
                int iRadioSensorIndex = idx % 64;

                if (iBlock == 1 && Config.BlockDvn2 != null) return Config.BlockDvn2.Livi.Sensors[iRadioSensorIndex];
                if (iBlock == 2 && Config.BlockDvn3 != null) return Config.BlockDvn3.Livi.Sensors[iRadioSensorIndex];
                if (iBlock == 3 && Config.BlockDvn4 != null) return Config.BlockDvn4.Livi.Sensors[iRadioSensorIndex];

                return null;
            }

            // Indices below 64 skip the count check and index the first block's Sensors array
            // directly.
            return Config.BlockDvn.Livi.Sensors[idx];

        }

        /// <summary>
        /// Uses the same block/slot split as GetRadioSensorAbsolute and passes the slot index to
        /// the owning block's Livi.GetStateInfo. An unconfigured first block, a negative index or a
        /// missing target block give an empty string, while an index at or past the absolute count
        /// gives null, so callers see both values.
        /// </summary>
        public string GetStateInfoAbsolute(DiagShlState state, int idx)
        {
            if (Config.BlockDvn == null) return "";

            if (idx < 0) return "";

            if (idx >= 64)
            {
                int iRadioSensorsCount = GetRadioSensorsAbsoluteCount();

                if (idx >= iRadioSensorsCount) return null;

                int iBlock = idx / 64;
                int iRadioSensorIndex = idx % 64;

                if (iBlock == 1 && Config.BlockDvn2 != null) return Config.BlockDvn2.Livi.GetStateInfo(state, iRadioSensorIndex);
                if (iBlock == 2 && Config.BlockDvn3 != null) return Config.BlockDvn3.Livi.GetStateInfo(state, iRadioSensorIndex);
                if (iBlock == 3 && Config.BlockDvn4 != null) return Config.BlockDvn4.Livi.GetStateInfo(state, iRadioSensorIndex);

                return "";
            }

            return Config.BlockDvn.Livi.GetStateInfo(state, idx);
        }

        /// <summary>
        /// Marks sensor blocks as changed after a sensor edit. The first block is always marked.
        /// Blocks 2 to 4 are marked when present, except on a BR64IP without Is2Supported, which
        /// follows the same rule as GetRadioSensorsAbsoluteCount.
        /// </summary>
        public void SetDirtyRadioSensorAbsolute(int idx)
        {
            if (Config.BlockDvn == null) return;

            Config.BlockDvn.IsDirty = true;

            if (Typ == MirevelDeviceTyp.BR64IP && !Config.BlockShlsRemote.Is2Supported) return;

            if (Config.BlockDvn2 != null) Config.BlockDvn2.IsDirty = true;
            if (Config.BlockDvn3 != null) Config.BlockDvn3.IsDirty = true;
            if (Config.BlockDvn4 != null) Config.BlockDvn4.IsDirty = true;
        }

        /// <summary>
        /// Checks the blocks in order and returns true as soon as a present block reports
        /// IsOutletExist. Among blocks 2 to 4 it stops with false at the first absent one. Example:
        /// if the first block has no outlet and BlockDvn2 is null, the result is false without
        /// BlockDvn3 being examined.
        /// </summary>
        public bool IsOutletExistAbsolute()
        {
            if (Config.BlockDvn != null && Config.BlockDvn.IsOutletExist) return true;
            if (Config.BlockDvn2 != null) { if (Config.BlockDvn2.IsOutletExist) return true; } else return false;
            if (Config.BlockDvn3 != null) { if (Config.BlockDvn3.IsOutletExist) return true; } else return false;
            if (Config.BlockDvn4 != null) { if (Config.BlockDvn4.IsOutletExist) return true; } else return false;
            return false;
        }

        /// <summary>
        /// Collects absolute indices, not sensor objects, from each block's GetRadioSensorsList.
        /// Block 2 entries are offset by 64, block 3 by 128 and block 4 by 192, so the values can
        /// be passed back to the other Absolute methods. Example: relative index 5 in BlockDvn3 is
        /// listed as 133.
        /// </summary>
        public List<int> GetRadioSensorsListAbsolute(bool isIncludeHidden = false)
        { //! Не возвращает ссылки на датчики
            List<int> list = new List<int>();

            if (Config.BlockDvn == null) return list;

            // The first block's list becomes the result and is appended to below. Blocks are
            // appended in order, and collection stops at the first absent block.
            list = Config.BlockDvn.GetRadioSensorsList(isIncludeHidden);

            if (Config.BlockDvn2 == null) return list;

            // This applies the same BR64IP rule as the count: without Is2Supported only the first
            // block's sensors are listed.
            if (Typ == MirevelDeviceTyp.BR64IP && !Config.BlockShlsRemote.Is2Supported) return list;

            foreach (int curr in Config.BlockDvn2.GetRadioSensorsList(isIncludeHidden))
            {
                list.Add(64 + curr);
            }

            if (Config.BlockDvn3 == null) return list;

            foreach (int curr in Config.BlockDvn3.GetRadioSensorsList(isIncludeHidden))
            {
                list.Add(128 + curr);
            }

            if (Config.BlockDvn4 == null) return list;

            foreach (int curr in Config.BlockDvn4.GetRadioSensorsList(isIncludeHidden))
            {
                list.Add(192 + curr);
            }

            return list;
        }

        /// <summary>
        /// Diagnostic numbering differs from the config lookups because indices run cumulatively
        /// through each diag block's Count instead of fixed 64-slot blocks. Example: with counts
        /// 10, 5 and 8, idx 17 reaches BlockRielta3.Devs[2] (17-10=7, then 7-5=2). Past the first
        /// block only Livi-protocol devices are searched, and otherwise the result is null.
        /// </summary>
        public MirevelDiagRieltaDevice GetRadioSensorDiagAbsolute(int idx)
        {
            if (Config.BlockDvn == null) return null;

            // The first diag block is read without a null check, so this method and the opacity
            // getters need Diag.BlockRielta set whenever Config.BlockDvn is.
            int iRielta1Stored = Diag.BlockRielta.Count;

            if (idx >= iRielta1Stored)
            {
                if (Config.BlockDvn.Proto == MirevelProto.Livi)
                {
                    int iIdxMod = idx - iRielta1Stored;

                    if (Diag.BlockRielta2 != null)
                    {
                        int iRieltaCount2 = Diag.BlockRielta2.Count;

                        if (iIdxMod >= iRieltaCount2)
                        {
                            iIdxMod -= iRieltaCount2;
                            if (Diag.BlockRielta3 != null)
                            {
                                int iRieltaCount3 = Diag.BlockRielta3.Count;
                                if (iIdxMod >= iRieltaCount3)
                                {
                                    iIdxMod -= iRieltaCount3;
                                    if (Diag.BlockRielta4 != null)
                                    {
                                        int iRieltaCount4 = Diag.BlockRielta4.Count;
                                        // An index past the fourth block's count matches no branch
                                        // and falls through to the null return below, as does one
                                        // that runs past a missing block.
                                        if (iIdxMod >= iRieltaCount4)
                                        {
                                        }
                                        else return Diag.BlockRielta4.Devs[iIdxMod];
                                    }
                                }
                                else return Diag.BlockRielta3.Devs[iIdxMod];
                            }
                        }
                        else return Diag.BlockRielta2.Devs[iIdxMod];
                    }
                }

                return null;
            }

            return Diag.BlockRielta.Devs[idx];
        }

        /// <summary>
        /// Uses the cumulative walk of GetRadioSensorDiagAbsolute and passes the local index plus
        /// strTypDetailed to the matching diag block's GetOpacityAlarm. An index that finds no
        /// block, or any index past the first block on a non-Livi device, yields 0.0.
        /// </summary>
        public double GetOpacityAlarmAbsolute(int idx, string strTypDetailed)
        {
            if (Config.BlockDvn == null) return 0.0;

            // With a first-block count of 10, idx 3 is served directly below, and idx 12 moves on
            // as local index 2 of the second block.
            int iRielta1Stored = Diag.BlockRielta.Count;

            if (idx >= iRielta1Stored)
            {
                if (Config.BlockDvn.Proto == MirevelProto.Livi)
                {
                    int iIdxMod = idx - iRielta1Stored;

                    if (Diag.BlockRielta2 != null)
                    {
                        int iRieltaCount2 = Diag.BlockRielta2.Count;

                        if (iIdxMod >= iRieltaCount2)
                        {
                            iIdxMod -= iRieltaCount2;
                            if (Diag.BlockRielta3 != null)
                            {
                                int iRieltaCount3 = Diag.BlockRielta3.Count;
                                if (iIdxMod >= iRieltaCount3)
                                {
                                    iIdxMod -= iRieltaCount3;
                                    if (Diag.BlockRielta4 != null)
                                    {
                                        int iRieltaCount4 = Diag.BlockRielta4.Count;
                                        if (iIdxMod >= iRieltaCount4)
                                        {
                                        }
                                        else return Diag.BlockRielta4.GetOpacityAlarm(iIdxMod, strTypDetailed);
                                    }
                                }
                                else return Diag.BlockRielta3.GetOpacityAlarm(iIdxMod, strTypDetailed);
                            }
                        }
                        else return Diag.BlockRielta2.GetOpacityAlarm(iIdxMod, strTypDetailed);
                    }
                }

                return 0.0;
            }

            return Diag.BlockRielta.GetOpacityAlarm(idx, strTypDetailed);
        }

        /// <summary>
        /// Same cumulative walk as GetOpacityAlarmAbsolute, forwarding to GetOpacityGuard.
        /// Unmatched indices give 0.0.
        /// </summary>
        public double GetOpacityGuardAbsolute(int idx, string strTypDetailed)
        {
            if (Config.BlockDvn == null) return 0.0;

            int iRielta1Stored = Diag.BlockRielta.Count;

            if (idx >= iRielta1Stored)
            {
                if (Config.BlockDvn.Proto == MirevelProto.Livi)
                {
                    int iIdxMod = idx - iRielta1Stored;

                    if (Diag.BlockRielta2 != null)
                    {
                        int iRieltaCount2 = Diag.BlockRielta2.Count;

                        if (iIdxMod >= iRieltaCount2)
                        {
                            iIdxMod -= iRieltaCount2;
                            if (Diag.BlockRielta3 != null)
                            {
                                int iRieltaCount3 = Diag.BlockRielta3.Count;
                                if (iIdxMod >= iRieltaCount3)
                                {
                                    iIdxMod -= iRieltaCount3;
                                    if (Diag.BlockRielta4 != null)
                                    {
                                        int iRieltaCount4 = Diag.BlockRielta4.Count;
                                        if (iIdxMod >= iRieltaCount4)
                                        {
                                        }
                                        else return Diag.BlockRielta4.GetOpacityGuard(iIdxMod, strTypDetailed);
                                    }
                                }
                                else return Diag.BlockRielta3.GetOpacityGuard(iIdxMod, strTypDetailed);
                            }
                        }
                        else return Diag.BlockRielta2.GetOpacityGuard(iIdxMod, strTypDetailed);
                    }
                }

                return 0.0;
            }

            return Diag.BlockRielta.GetOpacityGuard(idx, strTypDetailed);
        }

        /// <summary>
        /// Same cumulative walk, forwarding to GetOpacityDischargeSec. Unmatched indices and
        /// non-Livi devices past the first block give 0.0.
        /// </summary>
        public double GetOpacityDischargeSecAbsolute(int idx, string strTypDetailed)
        {
            if (Config.BlockDvn == null) return 0.0;

            int iRielta1Stored = Diag.BlockRielta.Count;

            if (idx >= iRielta1Stored)
            {
                if (Config.BlockDvn.Proto == MirevelProto.Livi)
                {
                    int iIdxMod = idx - iRielta1Stored;

                    if (Diag.BlockRielta2 != null)
                    {
                        int iRieltaCount2 = Diag.BlockRielta2.Count;

                        if (iIdxMod >= iRieltaCount2)
                        {
                            iIdxMod -= iRieltaCount2;
                            if (Diag.BlockRielta3 != null)
                            {
                                int iRieltaCount3 = Diag.BlockRielta3.Count;
                                if (iIdxMod >= iRieltaCount3)
                                {
                                    iIdxMod -= iRieltaCount3;
                                    if (Diag.BlockRielta4 != null)
                                    {
                                        int iRieltaCount4 = Diag.BlockRielta4.Count;
                                        if (iIdxMod >= iRieltaCount4)
                                        {
                                        }
                                        else return Diag.BlockRielta4.GetOpacityDischargeSec(iIdxMod, strTypDetailed);
                                    }
                                }
                                else return Diag.BlockRielta3.GetOpacityDischargeSec(iIdxMod, strTypDetailed);
                            }
                        }
                        else return Diag.BlockRielta2.GetOpacityDischargeSec(iIdxMod, strTypDetailed);
                    }
                }

                return 0.0;
            }

            return Diag.BlockRielta.GetOpacityDischargeSec(idx, strTypDetailed);
        }

        /// <summary>
        /// Same cumulative walk, forwarding to GetOpacityDischargePrim with the local index and
        /// strTypDetailed.
        /// </summary>
        public double GetOpacityDischargePrimAbsolute(int idx, string strTypDetailed)
        {
            if (Config.BlockDvn == null) return 0.0;

            int iRielta1Stored = Diag.BlockRielta.Count;

            if (idx >= iRielta1Stored)
            {
                if (Config.BlockDvn.Proto == MirevelProto.Livi)
                {
                    int iIdxMod = idx - iRielta1Stored;

                    if (Diag.BlockRielta2 != null)
                    {
                        int iRieltaCount2 = Diag.BlockRielta2.Count;

                        if (iIdxMod >= iRieltaCount2)
                        {
                            iIdxMod -= iRieltaCount2;
                            if (Diag.BlockRielta3 != null)
                            {
                                int iRieltaCount3 = Diag.BlockRielta3.Count;
                                if (iIdxMod >= iRieltaCount3)
                                {
                                    iIdxMod -= iRieltaCount3;
                                    if (Diag.BlockRielta4 != null)
                                    {
                                        int iRieltaCount4 = Diag.BlockRielta4.Count;
                                        if (iIdxMod >= iRieltaCount4)
                                        {
                                        }
                                        else return Diag.BlockRielta4.GetOpacityDischargePrim(iIdxMod, strTypDetailed);
                                    }
                                }
                                else return Diag.BlockRielta3.GetOpacityDischargePrim(iIdxMod, strTypDetailed);
                            }
                        }
                        else return Diag.BlockRielta2.GetOpacityDischargePrim(iIdxMod, strTypDetailed);
                    }
                }

                return 0.0;
            }

            return Diag.BlockRielta.GetOpacityDischargePrim(idx, strTypDetailed);
        }

        /// <summary>
        /// Same cumulative walk, forwarding to GetOpacityDefect_1. Only the first diag block is
        /// used for non-Livi devices.
        /// </summary>
        public double GetOpacityDefect_1Absolute(int idx, string strTypDetailed)
        {
            if (Config.BlockDvn == null) return 0.0;

            int iRielta1Stored = Diag.BlockRielta.Count;

            if (idx >= iRielta1Stored)
            {
                if (Config.BlockDvn.Proto == MirevelProto.Livi)
                {
                    int iIdxMod = idx - iRielta1Stored;

                    if (Diag.BlockRielta2 != null)
                    {
                        int iRieltaCount2 = Diag.BlockRielta2.Count;

                        if (iIdxMod >= iRieltaCount2)
                        {
                            iIdxMod -= iRieltaCount2;
                            if (Diag.BlockRielta3 != null)
                            {
                                int iRieltaCount3 = Diag.BlockRielta3.Count;
                                if (iIdxMod >= iRieltaCount3)
                                {
                                    iIdxMod -= iRieltaCount3;
                                    if (Diag.BlockRielta4 != null)
                                    {
                                        int iRieltaCount4 = Diag.BlockRielta4.Count;
                                        if (iIdxMod >= iRieltaCount4)
                                        {
                                        }
                                        else return Diag.BlockRielta4.GetOpacityDefect_1(iIdxMod, strTypDetailed);
                                    }
                                }
                                else return Diag.BlockRielta3.GetOpacityDefect_1(iIdxMod, strTypDetailed);
                            }
                        }
                        else return Diag.BlockRielta2.GetOpacityDefect_1(iIdxMod, strTypDetailed);
                    }
                }

                return 0.0;
            }

            return Diag.BlockRielta.GetOpacityDefect_1(idx, strTypDetailed);
        }


        /// <summary>
        /// Same cumulative walk, forwarding to GetOpacityDefect_2. An index past every present
        /// block gives 0.0.
        /// </summary>
        public double GetOpacityDefect_2Absolute(int idx, string strTypDetailed)
        {
            if (Config.BlockDvn == null) return 0.0;

            int iRielta1Stored = Diag.BlockRielta.Count;

            if (idx >= iRielta1Stored)
            {
                if (Config.BlockDvn.Proto == MirevelProto.Livi)
                {
                    int iIdxMod = idx - iRielta1Stored;

                    if (Diag.BlockRielta2 != null)
                    {
                        int iRieltaCount2 = Diag.BlockRielta2.Count;

                        if (iIdxMod >= iRieltaCount2)
                        {
                            iIdxMod -= iRieltaCount2;
                            if (Diag.BlockRielta3 != null)
                            {
                                int iRieltaCount3 = Diag.BlockRielta3.Count;
                                if (iIdxMod >= iRieltaCount3)
                                {
                                    iIdxMod -= iRieltaCount3;
                                    if (Diag.BlockRielta4 != null)
                                    {
                                        int iRieltaCount4 = Diag.BlockRielta4.Count;
                                        if (iIdxMod >= iRieltaCount4)
                                        {
                                        }
                                        else return Diag.BlockRielta4.GetOpacityDefect_2(iIdxMod, strTypDetailed);
                                    }
                                }
                                else return Diag.BlockRielta3.GetOpacityDefect_2(iIdxMod, strTypDetailed);
                            }
                        }
                        else return Diag.BlockRielta2.GetOpacityDefect_2(iIdxMod, strTypDetailed);
                    }
                }

                return 0.0;
            }

            return Diag.BlockRielta.GetOpacityDefect_2(idx, strTypDetailed);
        }

        /// <summary>
        /// Same cumulative walk, forwarding to GetOpacitySabotage with the remaining local index.
        /// </summary>
        public double GetOpacitySabotageAbsolute(int idx, string strTypDetailed)
        {
            if (Config.BlockDvn == null) return 0.0;

            int iRielta1Stored = Diag.BlockRielta.Count;

            if (idx >= iRielta1Stored)
            {
                if (Config.BlockDvn.Proto == MirevelProto.Livi)
                {
                    int iIdxMod = idx - iRielta1Stored;

                    if (Diag.BlockRielta2 != null)
                    {
                        int iRieltaCount2 = Diag.BlockRielta2.Count;

                        if (iIdxMod >= iRieltaCount2)
                        {
                            iIdxMod -= iRieltaCount2;
                            if (Diag.BlockRielta3 != null)
                            {
                                int iRieltaCount3 = Diag.BlockRielta3.Count;
                                if (iIdxMod >= iRieltaCount3)
                                {
                                    iIdxMod -= iRieltaCount3;
                                    if (Diag.BlockRielta4 != null)
                                    {
                                        int iRieltaCount4 = Diag.BlockRielta4.Count;
                                        if (iIdxMod >= iRieltaCount4)
                                        {
                                        }
                                        else return Diag.BlockRielta4.GetOpacitySabotage(iIdxMod, strTypDetailed);
                                    }
                                }
                                else return Diag.BlockRielta3.GetOpacitySabotage(iIdxMod, strTypDetailed);
                            }
                        }
                        else return Diag.BlockRielta2.GetOpacitySabotage(iIdxMod, strTypDetailed);
                    }
                }

                return 0.0;
            }

            return Diag.BlockRielta.GetOpacitySabotage(idx, strTypDetailed);
        }

        /// <summary>
        /// Same cumulative walk, forwarding to GetOpacityOffline. Unmatched indices give 0.0.
        /// </summary>
        public double GetOpacityOfflineAbsolute(int idx, string strTypDetailed)
        {
            if (Config.BlockDvn == null) return 0.0;

            int iRielta1Stored = Diag.BlockRielta.Count;

            if (idx >= iRielta1Stored)
            {
                if (Config.BlockDvn.Proto == MirevelProto.Livi)
                {
                    int iIdxMod = idx - iRielta1Stored;

                    if (Diag.BlockRielta2 != null)
                    {
                        int iRieltaCount2 = Diag.BlockRielta2.Count;

                        if (iIdxMod >= iRieltaCount2)
                        {
                            iIdxMod -= iRieltaCount2;
                            if (Diag.BlockRielta3 != null)
                            {
                                int iRieltaCount3 = Diag.BlockRielta3.Count;
                                if (iIdxMod >= iRieltaCount3)
                                {
                                    iIdxMod -= iRieltaCount3;
                                    if (Diag.BlockRielta4 != null)
                                    {
                                        int iRieltaCount4 = Diag.BlockRielta4.Count;
                                        if (iIdxMod >= iRieltaCount4)
                                        {
                                        }
                                        else return Diag.BlockRielta4.GetOpacityOffline(iIdxMod, strTypDetailed);
                                    }
                                }
                                else return Diag.BlockRielta3.GetOpacityOffline(iIdxMod, strTypDetailed);
                            }
                        }
                        else return Diag.BlockRielta2.GetOpacityOffline(iIdxMod, strTypDetailed);
                    }
                }

                return 0.0;
            }

            return Diag.BlockRielta.GetOpacityOffline(idx, strTypDetailed);
        }

        /// <summary>
        /// A config-side lookup in fixed 64-slot blocks, but only Livi-protocol devices are split.
        /// For other protocols every index, even 64 or more, goes to the first block. On Livi
        /// devices, indices of 256 or more (block 4 and up) return null.
        /// </summary>
        public DeviceBlockShl GetRadioSensorsBlockShlAbsolute(int idx)
        {
            if (Config.BlockDvn == null) return null;

            if (idx >= 64 && Config.BlockDvn.Proto == MirevelProto.Livi)
            {
                int iBlock = idx / 64;
                // Example: idx 70 gives block 1, slot 6, and is answered by BlockDvn2 at index 6.
                int iMod = idx % 64;
                if (iBlock == 1)
                {
                    if (Config.BlockDvn2 != null) return Config.BlockDvn2.GetRadioSensorsBlockShl(iMod);
                }
                else if (iBlock == 2)
                {
                    if (Config.BlockDvn3 != null) return Config.BlockDvn3.GetRadioSensorsBlockShl(iMod);
                }
                else if (iBlock == 3)
                {
                    if (Config.BlockDvn4 != null) return Config.BlockDvn4.GetRadioSensorsBlockShl(iMod);
                }
                else
                {
                    return null;
                }
            }

            return Config.BlockDvn.GetRadioSensorsBlockShl(idx);
        }

        /// <summary>
        /// Same split as GetRadioSensorsBlockShlAbsolute, but returns the type text. Indices of 256
        /// or more on a Livi device give an empty string.
        /// </summary>
        public string GetRadioSensorsTypeStrAbsolute(int idx)
        {
            if (Config.BlockDvn == null) return "";

            if (idx >= 64 && Config.BlockDvn.Proto == MirevelProto.Livi)
            {
                int iBlock = idx / 64;
                int iMod = idx % 64;
                if (iBlock == 1)
                {
                    if (Config.BlockDvn2 != null) return Config.BlockDvn2.GetRadioSensorsTypeStr(iMod);
                }
                else if (iBlock == 2)
                {
                    if (Config.BlockDvn3 != null) return Config.BlockDvn3.GetRadioSensorsTypeStr(iMod);
                }
                else if (iBlock == 3)
                {
                    if (Config.BlockDvn4 != null) return Config.BlockDvn4.GetRadioSensorsTypeStr(iMod);
                }
                else
                {
                    return "";
                }
            }

            return Config.BlockDvn.GetRadioSensorsTypeStr(idx);
        }

        /// <summary>
        /// Searches the first block, then blocks 2 to 4 when present, and returns the first sensor
        /// matching both serial and channel. If a serial appears in more than one block, the
        /// earliest block wins. It returns null when nothing matches, when there is no first block,
        /// or when the device is not on the Livi protocol.
        /// </summary>
        public DeviceBlockLiviSensor GetChannelBySerialAbsolute(uint lSerial, int ch)
        {
            if (Config.BlockDvn != null && Config.BlockDvn.Proto == MirevelProto.Livi)
            {
                DeviceBlockLiviSensor sensor = Config.BlockDvn.Livi.GetChannelBySerial(lSerial, ch);

                if (sensor != null) return sensor;

                if (Config.BlockDvn2 != null)
                {
                    sensor = Config.BlockDvn2.Livi.GetChannelBySerial(lSerial, ch);
                    if (sensor != null) return sensor;
                }

                if (Config.BlockDvn3 != null)
                {
                    sensor = Config.BlockDvn3.Livi.GetChannelBySerial(lSerial, ch);
                    if (sensor != null) return sensor;
                }

                if (Config.BlockDvn4 != null)
                {
                    sensor = Config.BlockDvn4.Livi.GetChannelBySerial(lSerial, ch);
                    if (sensor != null) return sensor;
                }

                // This is reached only when every searched block returned null, so the value here
                // is null.
                return sensor;
            }

            return null;
        }

        /// <summary>
        /// Relays use 32 slots per block: 0..31 map to BlockRelays and 32..63 to BlockRelays2 at
        /// idx-32, so idx 40 gives Relays2[8]. Any other index, or an absent block, gives null.
        /// </summary>
        public DeviceBlockRelay GetRelayAbsolute(int idx)
        {
            if (idx >= 0 && idx < 32)
            {
                if (Config.BlockRelays != null) return Config.BlockRelays.Relays[idx];
                else return null;
            }

            if (idx >= 32 && idx < 64)
            {
                if (Config.BlockRelays2 != null) return Config.BlockRelays2.Relays[idx - 32];
                else return null;
            }

            return null;
        }

        /// <summary>
        /// Uses the same 32-slot split to mark the relay block holding idx as changed. Indices
        /// outside 0..63 change nothing.
        /// </summary>
        public void SetRelaysDirtyAbsolute(int idx)
        {
            if (idx >= 0 && idx < 32)
            {
                Config.BlockRelays.IsDirty = true;
            }

            if (idx >= 32 && idx < 64)
            {
                if (Config.BlockRelays2 != null) Config.BlockRelays2.IsDirty = true;
            }
        }

        /// <summary>
        /// Finds this device's entry in the Ze table held by the device returned by DeviceSti.
        /// Address 1..15 maps to Zes[Addr-1], so Addr 1 reads Zes[0]. It returns null when
        /// DeviceSti is null, that device has no BlockDvnZe, or Addr is outside 1..15.
        /// </summary>
        public ZeDevice GetZeDeviceFromSti()
        {
            MirevelDeviceModel dvSti = DeviceSti;
            if (dvSti == null) return null;

            if (dvSti.Config.BlockDvnZe != null) { if (Addr > 0 && Addr <= 15) return dvSti.Config.BlockDvnZe.Ze.Zes[Addr - 1]; else return null; }
            else return null;
        }

        /// <summary>
        /// True when either source has a RazTm setting. The Rcd block qualifies when it supports
        /// RazTm and its value is positive. The Ze block qualifies when firmware supports it and
        /// IzZeRazTm is set, provided at least one of its 15 entries qualifies below.
        /// </summary>
        public bool IsZeExistWithRazTmSpecified()
        {
            if (Config.BlockRcd != null && Config.BlockRcd.IsRazTmSupported() && Config.BlockRcd.RazTm > 0) return true;

            if (Config.BlockDvnZe != null && Config.BlockDvnZe.IsSupportedByFirmware == true && Config.BlockDvnZe.IzZeRazTm == true)
            {
                for (int i = 0; i < 15; i++)
                {
                    // An entry counts only if it has a nonzero ZeAdr485 and a ZeRazTm other than
                    // 255. Entries with address 0 are skipped whatever their RazTm.
                    if (Config.BlockDvnZe.Ze.Zes[i].ZeAdr485 != 0 && Config.BlockDvnZe.Ze.Zes[i].ZeRazTm != 255) return true;
                }
            }

            return false;
        }

        #endregion
    }
    #endregion

    #region DeviceBlockSerializable
    /// <summary>
    /// Keeps tree expansion, selection and tab-name state in a form XmlSerializer can write and
    /// read. That requires the public parameterless constructor and the read-write properties
    /// below. The array lengths set in the constructor are the ones the change methods index into.
    /// </summary>
    public class DeviceTreeStructure
    {
        private bool _stiExpanded;
        private bool _stiSelected;

        private bool[] _razdelExpanded;
        private bool[] _razdelSelected;

        private bool[] _rcdSelected;

        private bool _groupReleSelected;
        private bool _slotSelected;

        private string[] _objNameRazdel;

		private StiType _stiTypeSaved;
		private StiType _stiTypeSavedForSlot;
		private TaskType _taskTypeSaved;

        private string _stiTabName;
        private string[] _razdelTabName;
        private string[] _rcdTabName;

        private bool[] _smkuSelected;

        private bool[] _moduleSelected;

        private bool[] _upsSelected;


        public bool StiExpanded { get { return _stiExpanded; } set { _stiExpanded = value; } }
        public bool StiSelected { get { return _stiSelected; } set { _stiSelected = value; } }

        public bool[] RazdelExpanded { get { return _razdelExpanded; } set { _razdelExpanded = value; } }
        public bool[] RazdelSelected { get { return _razdelSelected; } set { _razdelSelected = value; } }

        public bool[] RcdSelected { get { return _rcdSelected; } set { _rcdSelected = value; } }

        public bool GroupReleSelected { get { return _groupReleSelected; } set { _groupReleSelected = value; } }
        public bool SlotSelected { get { return _slotSelected; } set { _slotSelected = value; } }

        public string[] ObjNameRazdel { get { return _objNameRazdel; } set { _objNameRazdel = value; } }

		/// <summary>
		/// These three XmlIgnore properties are not written. After deserialization they keep the
		/// values the constructor assigned.
		/// </summary>
		[XmlIgnore] public StiType StiTypeSaved { get { return _stiTypeSaved; } set {_stiTypeSaved = value; } }
		[XmlIgnore]  public StiType StiTypeSavedForSlot { get { return _stiTypeSavedForSlot; } set { _stiTypeSavedForSlot = value; } }
		[XmlIgnore]  public TaskType TaskTypeSaved { get { return _taskTypeSaved; } set { _taskTypeSaved = value; } }

        public string StiTabName { get { return _stiTabName; } set { _stiTabName = value; } }
        public string[] RazdelTabName { get { return _razdelTabName; } set { _razdelTabName = value; } }
        public string[] RcdTabName { get { return _rcdTabName; } set { _rcdTabName = value; } }

        public bool[] SmkuSelected { get { return _smkuSelected; } set { _smkuSelected = value; } }

        public bool[] ModuleSelected { get { return _moduleSelected; } set { _moduleSelected = value; } }

        public bool[] UpsSelected { get { return _upsSelected; } set { _upsSelected = value; } }

        /// <summary>
        /// Defaults leave the root and all 16 razdel nodes expanded and only the root selected.
        /// Names and tab names start as empty strings, not null. RcdSelected has 17 entries and
        /// RcdTabName 272, the same lengths CheckAfterDeserialize enforces.
        /// </summary>
        public DeviceTreeStructure()
        {
            StiExpanded = true;
            StiSelected = true;

            RazdelExpanded = new bool[16];
            RazdelSelected = new bool[16];

            RcdSelected = new bool[17];

            // Only expansion is preset here. RazdelSelected, RcdSelected and the other selection
            // arrays stay all false.
            for (int i = 0; i < 16; i++) RazdelExpanded[i] = true;

            GroupReleSelected = false;
            SlotSelected = false;

            ObjNameRazdel = new string[16];

            for (int i = 0; i < 16; i++) ObjNameRazdel[i] = "";

            StiTypeSaved = StiType.STI2NDS;

            StiTypeSavedForSlot = StiType.STI2NDS;
            TaskTypeSaved = TaskType.FirmwareUpd;

            StiTabName = "";

            RazdelTabName = new string[16];
            for (int i = 0; i < 16; i++) RazdelTabName[i] = "";

            RcdTabName = new string[272];
            for (int i = 0; i < 272; i++) RcdTabName[i] = "";

            SmkuSelected = new bool[4];

            ModuleSelected = new bool[2];

            UpsSelected = new bool[8];
        }

        /// <summary>
        /// Every change method ignores the update while MirevelDeviceModel.TreeStructureBlocked is
        /// set, so the stored tree state stays fixed during that time.
        /// </summary>
        public void StiSelectedChange(bool val)
        {
            if (!MirevelDeviceModel.TreeStructureBlocked) StiSelected = val;
        }

        /// <summary>
        /// razdel must be 0..15 to fit the 16-entry array; the value is used as given.
        /// </summary>
        public void RazdelSelectedChange(int razdel, bool val)
        {
            if (!MirevelDeviceModel.TreeStructureBlocked) RazdelSelected[razdel] = val;
        }

        /// <summary>
        /// Routes one number to two arrays: 0..16 set RcdSelected, and 20..23 set
        /// SmkuSelected[0..3] (rcd 22 sets SmkuSelected[2]). Values 17..19 and above 23 are
        /// ignored, and nothing changes while the tree is blocked.
        /// </summary>
        public void RcdSelectedChange(int rcd, bool val)
        {
            if (!MirevelDeviceModel.TreeStructureBlocked)
            {
                if (rcd < 17)
                {
                    RcdSelected[rcd] = val;
                }
                else
                {
                    if (rcd >= 20 && rcd <= 23)
                    {
                        SmkuSelected[rcd - 20] = val;
                    }
                }
            }
        }

        public void GroupReleSelectedChange(bool val)
        {
            if (!MirevelDeviceModel.TreeStructureBlocked) GroupReleSelected = val;
        }

        public void SlotSelectedChange(bool val)
        {
            if (!MirevelDeviceModel.TreeStructureBlocked) SlotSelected = val;
        }

        /// <summary>
        /// Only addresses 129 and 130 are stored, at ModuleSelected[0] and [1]. Every other address
        /// leaves the state unchanged.
        /// </summary>
        public void ModuleSelectedChange(int adr, bool val)
        {
            if (!MirevelDeviceModel.TreeStructureBlocked)
            {
                if (adr >= 129 && adr < (129 + 2))
                {
                    ModuleSelected[adr - 129] = val;
                }
            }
        }

        /// <summary>
        /// To be called after loading. If RcdSelected or RcdTabName was read with a length other
        /// than 17 or 272, it is replaced by a fresh default array, discarding the loaded values.
        /// This keeps later indexing by RcdSelectedChange and tab lookups in range.
        /// </summary>
        public void CheckAfterDeserialize()
        {
            if (RcdSelected.Length != 17) RcdSelected = new bool[17];
            if (RcdTabName.Length != 272)
            {
                RcdTabName = new string[272];
                for (int i = 0; i < 272; i++) RcdTabName[i] = "";
            }
        }
    }

    /// <summary>
    /// Holds a relay group's count and up to 32 device and output names. RelaysCount starts at 0,
    /// and the name entries start null.
    /// </summary>
    public class DeviceReleGroup
    {
        private int _relaysCount;
        private string[] _namesDevices;
        private string[] _namesOutputs;

        public int RelaysCount { get { return _relaysCount; } set { _relaysCount = value; } }
        public string[] NamesDevices { get { return _namesDevices; } set { _namesDevices = value; } }
        public string[] NamesOutputs { get { return _namesOutputs; } set { _namesOutputs = value; } }

        public DeviceReleGroup()
        {
            NamesDevices = new string[32];
            NamesOutputs = new string[32];
        }
    }

    /// <summary>
    /// One radio statistics record. Both arrays hold 64+2 = 66 entries, and Dt takes the local time
    /// when the record is created.
    /// </summary>
    public class RadioStatisticSample
    {
        public byte[] StatisticAdrLog; // журнал адресов на вход статистики
        public sbyte[] StatisticRssi; // уровень сигнала в каждом приеме

        /// <summary>
        /// SensorValid takes 0 for never registered, 1 for registered but lost, and 2 for currently
        /// available.
        /// </summary>
        public int SensorValid; // 0=никогда не регистрировался, 1=регистрировался, потерян, 2==сейчас доступен
        public DateTime Dt;         // Последний раз здесь были изменения

        public RadioStatisticSample()
        {
            StatisticAdrLog = new byte[64+2];
            StatisticRssi = new sbyte[64+2];
            Dt = DateTime.Now;
        }
    }
    #endregion
}
