using System;
using System.Collections.Generic;
using System.Windows;

namespace SolteRex
{
    public partial class MirevelDeviceModel : ModuleNotifyBase, IComparable
    {
        #region KeyFob||Parts||Relays||StSP

        /// <summary>
        /// Builds the key-fob output choices for this device type: entry 0 is the "no" resource
        /// text, then local outputs named by the "out" resource text plus a letter, then remote
        /// outputs named "E1", "E2" and so on. The order must match the numbers used by
        /// GetKeyFobOutControlSelected and SetKeyFobOutControlSelected, because the stored value is
        /// the position of the local output in its group (1 for the first letter) or the remote
        /// number shifted past the local outputs.
        /// </summary>
        public List<string> GetKeyFobOutControlItems()
        {
            var items = new List<string>();
            // The "no" entry sits first so that stored output number 0 lines up with it; the
            // getter returns the same text for 0.
            items.Add(Application.Current.FindResource("no")?.ToString());
            var oStr = Application.Current.FindResource("out").ToString();
            // These types expose four local outputs in the order F, R, D, L, so "out F" is number
            // 1 and "out L" is number 4.
            if (Typ == MirevelDeviceTyp.StSP2 || Typ == MirevelDeviceTyp.Relay18 || Typ == MirevelDeviceTyp.Relay2Rs ||
                Typ == MirevelDeviceTyp.Relay2RsPlus || Typ == MirevelDeviceTyp.StSP1 || Typ == MirevelDeviceTyp.SharkDvnMp)
            {
                items.Add(oStr + " F");
                items.Add(oStr + " R");
                items.Add(oStr + " D");
                items.Add(oStr + " L");
            }
            else if (Typ == MirevelDeviceTyp.RelayC || Typ == MirevelDeviceTyp.Relay8Rs2C || Typ == MirevelDeviceTyp.Relay8RsC)
            {
                // The C group uses the same four positions as the F group, with C taking number 1.
                items.Add(oStr + " C");
                items.Add(oStr + " R");
                items.Add(oStr + " D");
                items.Add(oStr + " L");
            }
            else if (Typ == MirevelDeviceTyp.Relay4Rs3 || Typ == MirevelDeviceTyp.Relay6Rs3 || Typ == MirevelDeviceTyp.Relay8Rs ||
                     Typ == MirevelDeviceTyp.ShGsmR6 || Typ == MirevelDeviceTyp.SpPro3)
            {
                // Three local outputs, R, D, L, numbered 1 to 3.
                items.Add(oStr + " R");
                items.Add(oStr + " D");
                items.Add(oStr + " L");
            }
            else if (Typ == MirevelDeviceTyp.Relay8Rs1 || Typ == MirevelDeviceTyp.Relay8Rs1C || Typ == MirevelDeviceTyp.RelayCPlus ||
                     Typ == MirevelDeviceTyp.Codelock2)
            {
                //доп 4 реле
                items.Add(oStr + " F");
                // This group has six local outputs: F, R, D and L as numbers 1 to 4, then P1 and
                // P2 as 5 and 6.
                items.Add(oStr + " R");
                items.Add(oStr + " D");
                items.Add(oStr + " L");
                items.Add(oStr + " P1");
                items.Add(oStr + " P2");
            }
            else if (Typ == MirevelDeviceTyp.Relay8Rs3Power || Typ == MirevelDeviceTyp.Relay12Rs3Power)
            {
                //реле силовые
            }
            else if (Typ == MirevelDeviceTyp.RelayZe)
            {
                // RelayZe has only two local choices, R as 1 and L as 2.
                items.Add(oStr + " R");
                items.Add(oStr + " L");
            }
            else
            {
                // Any type not listed above falls back to the R, D, L set, numbered 1 to 3.
                items.Add(oStr + " R");
                items.Add(oStr + " D");
                items.Add(oStr + " L");
            }

            // Remote "E" entries are only appended for the types in this list; other types end
            // with their local outputs.
            if (Typ == MirevelDeviceTyp.Relay4Rs3 || Typ == MirevelDeviceTyp.Relay6Rs3 || Typ == MirevelDeviceTyp.Relay8Rs ||
                Typ == MirevelDeviceTyp.Relay8Rs3Power || Typ == MirevelDeviceTyp.Relay12Rs3Power || Typ == MirevelDeviceTyp.RelayZe ||
                Typ == MirevelDeviceTyp.ShGsmR6 || Typ == MirevelDeviceTyp.Relay2Rs || Typ == MirevelDeviceTyp.Relay2RsPlus ||
                Typ == MirevelDeviceTyp.RelayC || Typ == MirevelDeviceTyp.SharkDvnMp || Typ == MirevelDeviceTyp.Relay8Rs2C ||
                Typ == MirevelDeviceTyp.Relay8RsC || Typ == MirevelDeviceTyp.Relay8Rs1 || Typ == MirevelDeviceTyp.Relay8Rs1C ||
                Typ == MirevelDeviceTyp.SpPro3 || Typ == MirevelDeviceTyp.RelayCPlus || Typ == MirevelDeviceTyp.StSP1 ||
                Typ == MirevelDeviceTyp.Codelock2)
            {
                // Remote outputs are offered only when the remote-outputs block exists and its
                // firmware supports it, and the radio block uses the nRF24 protocol.
                if (Config.BlockOutputs2Remote != null && Config.BlockOutputs2Remote.IsSupportedByFirmware &&
                    Config.BlockDvn != null && Config.BlockDvn.Proto == MirevelProto.nRF24)
                {
                    // The count comes from GetOutCountRemoteExcludingZe, which is fixed at 11 for
                    // StSP1 and Codelock2.
                    int outCount = GetOutCountRemoteExcludingZe();
                    for (int i = 0; i < outCount; i++)
                    {
                        // Unused remote outputs are skipped but the numbering is not closed up, so
                        // with outputs 0 and 2 used the list gets "E1" and "E3" and no "E2".
                        if (OutRemoteIsUsed(i))
                        {
                            items.Add(oStr + " E" + (i + 1).ToString());
                        }
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Returns the list string for a stored output number, choosing the letter table by
        /// protocol first and device type second; returns "" when the number has no match.
        /// </summary>
        public string GetKeyFobOutControlSelected(byte outIdx)
        {
            // Number 0 always means no output, whatever the protocol or type.
            if (outIdx == 0)
            {
                return Application.Current.FindResource("no")?.ToString();
            }

            var oStr = Application.Current.FindResource("out").ToString();
            // Without the radio block the protocol is unknown, so every non-zero number maps to
            // "".
            if (Config.BlockDvn == null)
            {
                return "";
            }

            // The DA protocol only ever maps local outputs; no "E" strings are produced here, so a
            // remote number under DA returns "".
            if (Config.BlockDvn.Proto == MirevelProto.DA)
            {
                if (Typ == MirevelDeviceTyp.StSP2 || Typ == MirevelDeviceTyp.Relay18 || Typ == MirevelDeviceTyp.SharkDvnMp)
                {
                    if (outIdx == 1)
                    {
                        return oStr + " F";
                    }

                    if (outIdx == 2)
                    {
                        return oStr + " R";
                    }

                    if (outIdx == 3)
                    {
                        return oStr + " D";
                    }

                    if (outIdx == 4)
                    {
                        return oStr + " L";
                    }
                }
                else if (Typ == MirevelDeviceTyp.RelayC || Typ == MirevelDeviceTyp.Relay8Rs2C ||
                         Typ == MirevelDeviceTyp.Relay8RsC)
                {
                    if (outIdx == 1)
                    {
                        return oStr + " C";
                    }

                    if (outIdx == 2)
                    {
                        return oStr + " R";
                    }

                    if (outIdx == 3)
                    {
                        return oStr + " D";
                    }

                    if (outIdx == 4)
                    {
                        return oStr + " L";
                    }
                }
                else
                {
                    if (outIdx == 1)
                    {
                        return oStr + " R";
                    }

                    if (outIdx == 2)
                    {
                        return oStr + " D";
                    }

                    if (outIdx == 3)
                    {
                        return oStr + " L";
                    }
                }
            }
            else if (Config.BlockDvn.Proto == MirevelProto.nRF24)
            {
                // Under nRF24 the type groups differ from the DA ones; for example a RelayC with
                // outIdx 3 gets the "out" text plus " D", and a Relay8Rs1 with outIdx 6 gets "
                // P2".
                if (Typ == MirevelDeviceTyp.RelayC || Typ == MirevelDeviceTyp.Relay8Rs2C || Typ == MirevelDeviceTyp.Relay8RsC)
                {
                    if (outIdx == 1)
                    {
                        return oStr + " C";
                    }

                    if (outIdx == 2)
                    {
                        return oStr + " R";
                    }

                    if (outIdx == 3)
                    {
                        return oStr + " D";
                    }

                    if (outIdx == 4)
                    {
                        return oStr + " L";
                    }
                }
                else if (Typ == MirevelDeviceTyp.Relay8Rs1 || Typ == MirevelDeviceTyp.Relay8Rs1C || Typ == MirevelDeviceTyp.RelayCPlus ||
                         Typ == MirevelDeviceTyp.Codelock2)
                {
                    //доп 4 реле
                    if (outIdx == 1)
                    {
                        return oStr + " F";
                    }

                    if (outIdx == 2)
                    {
                        return oStr + " R";
                    }

                    if (outIdx == 3)
                    {
                        return oStr + " D";
                    }

                    if (outIdx == 4)
                    {
                        return oStr + " L";
                    }

                    if (outIdx == 5)
                    {
                        return oStr + " P1";
                    }

                    if (outIdx == 6)
                    {
                        return oStr + " P2";
                    }
                }
                else if (Typ == MirevelDeviceTyp.Relay2Rs || Typ == MirevelDeviceTyp.Relay2RsPlus || Typ == MirevelDeviceTyp.StSP1 ||
                         Typ == MirevelDeviceTyp.SharkDvnMp)
                {
                    if (outIdx == 1)
                    {
                        return oStr + " F";
                    }

                    if (outIdx == 2)
                    {
                        return oStr + " R";
                    }

                    if (outIdx == 3)
                    {
                        return oStr + " D";
                    }

                    if (outIdx == 4)
                    {
                        return oStr + " L";
                    }
                }
                else if (Typ == MirevelDeviceTyp.Relay8Rs3Power || Typ == MirevelDeviceTyp.Relay12Rs3Power)
                {
                    //реле силовые
                }
                else if (Typ == MirevelDeviceTyp.RelayZe)
                {
                    if (outIdx == 1)
                    {
                        return oStr + " R";
                    }

                    if (outIdx == 2)
                    {
                        return oStr + " L";
                    }
                }
                else
                {
                    if (outIdx == 1)
                    {
                        return oStr + " R";
                    }

                    if (outIdx == 2)
                    {
                        return oStr + " D";
                    }

                    if (outIdx == 3)
                    {
                        return oStr + " L";
                    }
                }

                // Numbers that no local case matched may be remote outputs; this check runs only
                // after the local tables failed to return.
                if (Typ == MirevelDeviceTyp.RelayC || Typ == MirevelDeviceTyp.SharkDvnMp || Typ == MirevelDeviceTyp.Relay8Rs2C ||
                    Typ == MirevelDeviceTyp.Relay8RsC || Typ == MirevelDeviceTyp.Relay4Rs3 || Typ == MirevelDeviceTyp.Relay6Rs3 ||
                    Typ == MirevelDeviceTyp.Relay8Rs || Typ == MirevelDeviceTyp.Relay8Rs3Power || Typ == MirevelDeviceTyp.Relay12Rs3Power ||
                    Typ == MirevelDeviceTyp.RelayZe || Typ == MirevelDeviceTyp.ShGsmR6 || Typ == MirevelDeviceTyp.Relay2Rs ||
                    Typ == MirevelDeviceTyp.Relay2RsPlus || Typ == MirevelDeviceTyp.Relay8Rs1 || Typ == MirevelDeviceTyp.Relay8Rs1C ||
                    Typ == MirevelDeviceTyp.SpPro3 || Typ == MirevelDeviceTyp.RelayCPlus || Typ == MirevelDeviceTyp.StSP1 ||
                    Typ == MirevelDeviceTyp.Codelock2)
                {
                    // Remote numbers start right after the local outputs: with 4 local outputs,
                    // outIdx 6 gives 6 - 4 = 2, so the text ends in " E2". A number inside the
                    // local range that had no letter falls through to "".
                    int outputsCount = MirevelDeviceModelConst.GetOutputsCount(Typ);
                    if (outIdx > outputsCount)
                    {
                        return oStr + " E" + (outIdx - outputsCount).ToString();
                    }
                }
            }

            // Reached when no table matched, including any protocol other than DA and nRF24.
            return "";
        }

        /// <summary>
        /// Inverse of GetKeyFobOutControlSelected: compares the chosen text against the same
        /// per-protocol, per-type tables and returns the stored output number, or 0 for "no" or an
        /// unknown string. When a number is found it may warn about the output's tactic and about
        /// partitions, using shlIndex to find the key fob's own partition; the warnings do not
        /// change the result.
        /// </summary>
        public byte SetKeyFobOutControlSelected(string outStr, int shlIndex)
        {
            // Stays 0 unless a table matches, so the "no" entry and any text not in the tables
            // both give 0.
            byte selectedOutIdx = 0;
            var oStr = Application.Current.FindResource("out").ToString();
            // A missing Config.BlockDvn gives 0, as GetKeyFobOutControlSelected gives "".
            if (Config.BlockDvn == null)
            {
                return selectedOutIdx;
            }

            // The DA tables here mirror the ones in the getter, so a value written by this method
            // reads back as the same string.
            if (Config.BlockDvn.Proto == MirevelProto.DA)
            {
                if (Typ == MirevelDeviceTyp.StSP2 || Typ == MirevelDeviceTyp.Relay18 || Typ == MirevelDeviceTyp.SharkDvnMp)
                {
                    if (outStr == oStr + " F")
                    {
                        selectedOutIdx = 1;
                    }
                    else if (outStr == oStr + " R")
                    {
                        selectedOutIdx = 2;
                    }
                    else if (outStr == oStr + " D")
                    {
                        selectedOutIdx = 3;
                    }
                    else if (outStr == oStr + " L")
                    {
                        selectedOutIdx = 4;
                    }
                }
                else if (Typ == MirevelDeviceTyp.RelayC || Typ == MirevelDeviceTyp.Relay8Rs2C ||
                         Typ == MirevelDeviceTyp.Relay8RsC)
                {
                    if (outStr == oStr + " C")
                    {
                        selectedOutIdx = 1;
                    }
                    else if (outStr == oStr + " R")
                    {
                        selectedOutIdx = 2;
                    }
                    else if (outStr == oStr + " D")
                    {
                        selectedOutIdx = 3;
                    }
                    else if (outStr == oStr + " L")
                    {
                        selectedOutIdx = 4;
                    }
                }
                else
                {
                    if (outStr == oStr + " R")
                    {
                        selectedOutIdx = 1;
                    }
                    else if (outStr == oStr + " D")
                    {
                        selectedOutIdx = 2;
                    }
                    else if (outStr == oStr + " L")
                    {
                        selectedOutIdx = 3;
                    }
                }
            }
            else if (Config.BlockDvn.Proto == MirevelProto.nRF24)
            {
                // The nRF24 tables mirror the getter's nRF24 tables; local letters are tried
                // first, and the remote check below may override the result only if the text is an
                // "E" entry.
                if (Typ == MirevelDeviceTyp.RelayC || Typ == MirevelDeviceTyp.Relay8Rs2C || Typ == MirevelDeviceTyp.Relay8RsC)
                {
                    if (outStr == oStr + " C")
                    {
                        selectedOutIdx = 1;
                    }
                    else if (outStr == oStr + " R")
                    {
                        selectedOutIdx = 2;
                    }
                    else if (outStr == oStr + " D")
                    {
                        selectedOutIdx = 3;
                    }
                    else if (outStr == oStr + " L")
                    {
                        selectedOutIdx = 4;
                    }
                }
                else if (Typ == MirevelDeviceTyp.Relay8Rs1 || Typ == MirevelDeviceTyp.Relay8Rs1C || Typ == MirevelDeviceTyp.RelayCPlus ||
                         Typ == MirevelDeviceTyp.Codelock2)
                {
                    //доп 4 реле
                    if (outStr == oStr + " F")
                    {
                        selectedOutIdx = 1;
                    }
                    else if (outStr == oStr + " R")
                    {
                        selectedOutIdx = 2;
                    }
                    else if (outStr == oStr + " D")
                    {
                        selectedOutIdx = 3;
                    }
                    else if (outStr == oStr + " L")
                    {
                        selectedOutIdx = 4;
                    }
                    else if (outStr == oStr + " P1")
                    {
                        selectedOutIdx = 5;
                    }
                    else if (outStr == oStr + " P2")
                    {
                        selectedOutIdx = 6;
                    }
                }
                else if (Typ == MirevelDeviceTyp.Relay2Rs || Typ == MirevelDeviceTyp.Relay2RsPlus || Typ == MirevelDeviceTyp.StSP1 ||
                         Typ == MirevelDeviceTyp.SharkDvnMp)
                {
                    if (outStr == oStr + " F")
                    {
                        selectedOutIdx = 1;
                    }
                    else if (outStr == oStr + " R")
                    {
                        selectedOutIdx = 2;
                    }
                    else if (outStr == oStr + " D")
                    {
                        selectedOutIdx = 3;
                    }
                    else if (outStr == oStr + " L")
                    {
                        selectedOutIdx = 4;
                    }
                }
                else if (Typ == MirevelDeviceTyp.RelayZe)
                {
                    if (outStr == oStr + " R")
                    {
                        selectedOutIdx = 1;
                    }
                    else if (outStr == oStr + " L")
                    {
                        selectedOutIdx = 2;
                    }
                }
                else
                {
                    if (outStr == oStr + " R")
                    {
                        selectedOutIdx = 1;
                    }
                    else if (outStr == oStr + " D")
                    {
                        selectedOutIdx = 2;
                    }
                    else if (outStr == oStr + " L")
                    {
                        selectedOutIdx = 3;
                    }
                }

                if (Typ == MirevelDeviceTyp.RelayC || Typ == MirevelDeviceTyp.SharkDvnMp || Typ == MirevelDeviceTyp.Relay8Rs2C ||
                    Typ == MirevelDeviceTyp.Relay8RsC || Typ == MirevelDeviceTyp.Relay4Rs3 || Typ == MirevelDeviceTyp.Relay6Rs3 ||
                    Typ == MirevelDeviceTyp.Relay8Rs || Typ == MirevelDeviceTyp.Relay8Rs3Power || Typ == MirevelDeviceTyp.Relay12Rs3Power ||
                    Typ == MirevelDeviceTyp.RelayZe || Typ == MirevelDeviceTyp.ShGsmR6 || Typ == MirevelDeviceTyp.Relay2Rs ||
                    Typ == MirevelDeviceTyp.Relay2RsPlus || Typ == MirevelDeviceTyp.Relay8Rs1 || Typ == MirevelDeviceTyp.Relay8Rs1C ||
                    Typ == MirevelDeviceTyp.SpPro3 || Typ == MirevelDeviceTyp.RelayCPlus || Typ == MirevelDeviceTyp.StSP1 ||
                    Typ == MirevelDeviceTyp.Codelock2)
                {
                    // Every remote number is tried, used or not, so any "E" text from the list can
                    // be matched.
                    int outputsCount = MirevelDeviceModelConst.GetOutputsCount(Typ);
                    int outCount = GetOutCountRemoteExcludingZe();
                    for (int i = 0; i < outCount; i++)
                    {
                        // Example: with 4 local outputs, "E2" is found at i = 1, giving 4 + 1 + 1
                        // = 6, which the getter maps back to "E2".
                        int comStart = outputsCount + i + 1;
                        if (outStr == oStr + " E" + (i + 1).ToString())
                        {
                            selectedOutIdx = (byte)comStart;
                            break;
                        }
                    }
                }
            }
            else
            {
                // Any protocol other than DA or nRF24 returns 0 at once and skips the warnings
                // below.
                return selectedOutIdx;
            }

            // The checks run only for a real output; number 0 shows no warnings.
            if (selectedOutIdx > 0)
            {
                var outputsCount = MirevelDeviceModelConst.GetOutputsCount(Typ);
                var outIdx = selectedOutIdx - 1;
                // Converts the 1-based number to a 0-based output index and a remote offset: with
                // 4 local outputs, number 6 gives outIdx 5 and outIdxEx 1, while number 2 gives
                // outIdx 1 and outIdxEx -1, meaning a local output.
                var outIdxEx = outIdx < outputsCount ? -1 : outIdx - outputsCount;
                // Warns, via the "outSetRemote" resource, when the chosen output's tactic is not
                // CLevel; the selection is still returned.
                if (OutCommonBlockGet(outIdx, outIdxEx).Tactic != OutputTactic.CLevel)
                {
                    WindowMessageBox.ShowWarning(Application.Current.FindResource("outSetRemote").ToString());
                }

                // The partition check applies only when the protocol is not nRF24 and the
                // partitions block exists and is supported by the firmware.
                if (Config.BlockDvn.Proto != MirevelProto.nRF24 && Config.BlockPartite != null && Config.BlockPartite.IsSupportedByFirmware)
                {
                    bool partSame = true;
                    // Scans the 16 partition bits; a bit counts only if it is set in the device's
                    // own partition mask and in the chosen output's partition mask, and only
                    // outputs 0 to 7 are checked.
                    for (int i = 0; i < 16; i++)
                    {
                        if ((Config.BlockPartite.SelfRazdelMask & (1 << i)) != 0 && outIdx < 8 &&
                            (Config.BlockPartite.Outputs[outIdx].MaskRazdel & (1 << i)) != 0)
                        {
                            // The key fob's entry in the partition tables sits after the device's
                            // own entries: with shlIndex 10 and a type count of 8, sShl is 18 and
                            // is read from BlockPartite.Shls.
                            var sShl = shlIndex + MirevelDeviceModelConst.GetShlsCount(Typ);
                            if (sShl < 64)
                            {
                                if (i == Config.BlockPartite.Shls[sShl].Razdel)
                                {
                                    partSame = false;
                                    break;
                                }
                            }
                            else if (Config.BlockPartite3 != null)
                            {
                                // Entries from 64 on live in BlockPartite3: the next 191 in Shls
                                // and the rest in ShlsEx, so sShl 300 becomes 236, which is past
                                // 191, and reads ShlsEx[45]. If BlockPartite3 is missing these
                                // entries are not checked.
                                if (sShl - 64 < 191)
                                {
                                    if (i == Config.BlockPartite3.Shls[sShl - 64].Razdel)
                                    {
                                        partSame = false;
                                        break;
                                    }
                                }
                                else
                                {
                                    if (i == Config.BlockPartite3.ShlsEx[sShl - 64 - 191].Razdel)
                                    {
                                        partSame = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // The "outPartNotSame" warning appears when no shared partition bit equals the
                    // key fob's partition, including when the output shares no bit with the device
                    // at all.
                    if (partSame)
                    {
                        WindowMessageBox.ShowWarning(Application.Current.FindResource("outPartNotSame").ToString());
                    }
                }
            }

            return selectedOutIdx;
        }

        #endregion


        #region RadioSensor

        /// <summary>
        /// Number of radio sensors to show from diagnostics, 0 when the first diagnostics block is
        /// missing, capped at a limit that depends on device type and protocol.
        /// </summary>
        public int GetDiagRadioSensorsCount()
        {
            if (Diag.BlockRielta == null)
            {
                return 0;
            }

            int count = Diag.BlockRielta.Count;
            // ClusterYuT3M is checked first and capped at 66, whatever its protocol.
            if (Typ == MirevelDeviceTyp.ClusterYuT3M)
            {
                if (count > 66)
                {
                    count = 66;
                }
            }
            else if (Config.BlockDvn != null && Config.BlockDvn.Proto == MirevelProto.nRF24)
            {
                // Under nRF24 the first block counts for at most 64, then the later blocks are
                // added in full; for example 80, 100 and 100 give 64 + 100 + 100 = 264, which the
                // cap below cuts to 255.
                if (count > 64)
                {
                    count = 64;
                }

                if (Diag.BlockRielta2 != null)
                {
                    count += Diag.BlockRielta2.Count;
                }

                if (Diag.BlockRielta3 != null)
                {
                    count += Diag.BlockRielta3.Count;
                }

                if (Diag.BlockRielta4 != null)
                {
                    count += Diag.BlockRielta4.Count;
                }

                if (count > 255)
                {
                    count = 255;
                }
            }
            else if (Config.BlockDvn != null && Config.BlockDvn.Proto == MirevelProto.nRF24E)
            {
                // nRF24E uses only the first block, capped at 99.
                if (count > 99)
                {
                    count = 99;
                }
            }
            else
            {
                // Every other case, including a missing radio block, uses the first block capped
                // at 32.
                if (count > 32)
                {
                    count = 32;
                }
            }

            return count;
        }

        //   TEMPERATURE Sensor
        public string TemperatureSensorGetStrDallas(ulong romId)
        {
            // A ROM id of 0 is an empty slot and is shown as "".
            if (romId == 0)
            {
                return "";
            }

            var romIdArr = new byte[8];
            // The 64-bit id is written into 8 bytes lowest byte first, and those bytes are passed
            // to Conv.BufferToAscii with a space as separator.
            Mem.PutByte64(romIdArr, 0, romId, Endianess.Little);
            return Conv.BufferToAscii(romIdArr, " ");
        }

        /// <summary>
        /// Builds the label for a radio sensor channel from a packed id, or "" when the id,
        /// protocol, sensor or channel is not valid.
        /// </summary>
        public string TemperatureSensorGetStrLivi(ulong romId)
        {
            if (romId == 0)
            {
                return "";
            }

            // The id packs the radio sensor index in bits 8 to 15 and the channel in bits 0 to 7;
            // for example 0x0204 means sensor 2, channel 4.
            int radioSensorIndex = (int)((romId >> 8) & 0xff);
            int liviComIndex = (int)(romId & 0xff);
            // Only nRF24 devices qualify, the sensor index must be below
            // GetRadioSensorsAbsoluteCount, and only channels 3, 4 and 5 are accepted.
            if (Config.BlockDvn==null || radioSensorIndex < 0 || radioSensorIndex >= GetRadioSensorsAbsoluteCount() ||
                liviComIndex < 3 || liviComIndex > 5 || Config.BlockDvn.Proto != MirevelProto.nRF24)
            {
                return "";
            }

            // A sensor with LSrl 0 has no serial number and gets "".
            var rs = GetRadioSensorAbsolute(radioSensorIndex);
            if (rs.LSrl == 0)
            {
                return "";
            }

            string sStr = "";
            // For a TS sensor, channel 3 is labelled with the "temperInt" resource and channels 4
            // and 5 with "temperExt" plus 1 or 2.
            if (rs.LiviIsTS)
            {
                sStr = "Livi TS " + Application.Current.FindResource("num") + rs.LSrl;
                if (liviComIndex == 3)
                {
                    sStr += " (" + Application.Current.FindResource("temperInt") + ")";
                }
                else if (liviComIndex == 4)
                {
                    sStr += " (" + Application.Current.FindResource("temperExt") + " 1)";
                }
                else if (liviComIndex == 5)
                {
                    sStr += " (" + Application.Current.FindResource("temperExt") + " 2)";
                }
                else
                {
                    return "";
                }
            }

            // For an HTS sensor, channel 3 is temperature and 4 is humidity; channel 5 returns "".
            // This check runs after the TS one, so if both flags are set the HTS label replaces
            // the TS label, and a sensor with neither flag gives "".
            if (rs.LiviIsHTS)
            {
                sStr = "Livi HTS " + Application.Current.FindResource("num") + rs.LSrl;
                if (liviComIndex == 3)
                {
                    sStr += " (" + Application.Current.FindResource("temper") + ")";
                }
                else if (liviComIndex == 4)
                {
                    sStr += " (" + Application.Current.FindResource("humi") + ")";
                }
                else
                {
                    return "";
                }
            }

            return sStr;
        }

        /// <summary>
        /// True only for the device types listed here; TemperatureSensorGetID uses it for slot 0.
        /// </summary>
        public bool IsTemperatureSensorExist()
        {

            if (Typ == MirevelDeviceTyp.StSP2 || Typ == MirevelDeviceTyp.ShGsmR16 || Typ == MirevelDeviceTyp.ShGsmU2 ||
                  Typ == MirevelDeviceTyp.Relay18 || Typ == MirevelDeviceTyp.Relay2Rs || Typ == MirevelDeviceTyp.ShGsmD ||
                  Typ == MirevelDeviceTyp.SpPro2K || Typ == MirevelDeviceTyp.Relay8Rs3C)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Slot count for the temperature list: 32 when either telemetry block exists, otherwise 5,
        /// matching the index limits in the get, add and delete methods (slot 0 plus 1 to 4, or 0
        /// to 31).
        /// </summary>
        public int TemperatureSensorGetMaxCount()
        {
            int count;
            if (Config.BlockTelemEx != null || Config.BlockTelemEasy != null)
            {
                count = 32;
            }
            else
            {
                count = 5;
            }

            return count;
        }

        /// <summary>
        /// Returns the label for temperature slot idx, or "" when the slot is empty, out of range
        /// or of an unknown kind.
        /// </summary>
        public string TemperatureSensorGetID(int idx)
        {
            // Slot 0 is the built-in sensor and is labelled only for types where
            // IsTemperatureSensorExist is true.
            if (idx == 0)
            {
                if (IsTemperatureSensorExist())
                {
                    return Application.Current.FindResource("builtIn").ToString();
                }

                return "";
            }

            // Without telemetry blocks, slots 1 to 4 map straight to Dallas ROMs 0 to 3.
            if (Config.BlockTelemEx == null && Config.BlockTelemEasy == null)
            {
                if (idx < 1 || idx >= 5)
                {
                    return "";
                }

                if (Config.BlockDallas == null)
                {
                    return "";
                }

                return TemperatureSensorGetStrDallas(Config.BlockDallas.Roms[idx - 1].Value64);
            }
            else
            {
                // With telemetry, slots 1 to 31 are valid but only the easy telemetry block is
                // read; with only BlockTelemEx present the result is "".
                if (idx < 1 || idx >= 32)
                {
                    return "";
                }

                if (Config.BlockTelemEasy != null)
                {
                    // The slot number indexes the easy channel table directly, and the channel's
                    // Gid selects how IndexChannelEasy is read.
                    var ch = Config.BlockTelemEasy.TelemChannelsEasy[idx];
                    if (ch.Gid == 30)
                    {
                        // For Gid 30, IndexChannelEasy is a Dallas ROM slot, and only slots 0 to 7
                        // holding a non-zero id produce a label.
                        if (Config.BlockDallas == null || ch.IndexChannelEasy >= 8 || Config.BlockDallas.Roms[ch.IndexChannelEasy].Value64 == 0)
                        {
                            return "";
                        }

                        return TemperatureSensorGetStrDallas(Config.BlockDallas.Roms[ch.IndexChannelEasy].Value64);
                    }
                    else if (ch.Gid == 107)
                    {
                        // For Gid 107, IndexChannelEasy holds the packed sensor and channel id
                        // that TemperatureSensorGetStrLivi decodes.
                        return TemperatureSensorGetStrLivi(ch.IndexChannelEasy);
                    }
                    else
                    {
                        return "";
                    }
                }

                return "";
            }
        }

        /// <summary>
        /// Stores a temperature sensor for slot idx; returns true when stored, false after an error
        /// message or when a needed block is missing. Out-of-range indexes end at the
        /// "tempIndexOutOfRange" error below.
        /// </summary>
        public bool TemperatureSensorAdd(int idx, byte gid, ulong romId)
        {
            if (Config.BlockTelemEx == null && Config.BlockTelemEasy == null)
            {
                // Without telemetry blocks only Gid 30 is accepted, and slot idx writes ROM idx -
                // 1.
                if (idx > 0 && idx < 5)
                {
                    if (gid == 30)
                    {
                        if (Config.BlockDallas == null)
                        {
                            return false;
                        }

                        Config.BlockDallas.Roms[idx - 1].Value64 = romId;
                        Config.BlockDallas.IsDirty = true;
                    }
                    else
                    {
                        WindowMessageBox.ShowError(Application.Current.FindResource("tempNotSuppType").ToString());
                        return false;
                    }

                    return true;
                }
            }
            else
            {
                if (idx > 0 && idx < 32)
                {
                    // With telemetry, a Gid 30 sensor is not tied to idx: it goes into the first
                    // of ROMs 0 to 3 whose value is 0, and no telemetry channel is changed.
                    if (gid == 30)
                    {
                        if (Config.BlockDallas == null)
                        {
                            return false;
                        }

                        int iF = -1;
                        for (int i = 0; i < 4; i++)
                        {
                            if (Config.BlockDallas.Roms[i].Value64 == 0)
                            {
                                iF = i;
                                break;
                            }
                        }

                        // When all four ROMs hold non-zero ids the error names the limit 4.
                        if (iF == -1)
                        {
                            WindowMessageBox.ShowError(Application.Current.FindResource("tempMaxReach").ToString() + " " + 4.ToString());
                            return false;
                        }

                        Config.BlockDallas.Roms[iF].Value64 = romId;
                        Config.BlockDallas.IsDirty = true;
                    }
                    else if (gid == 107) //Livi
                    {
                        // Gid 107 sensors need the nRF24 protocol, as the label lookup does.
                        if (Config.BlockDvn == null || Config.BlockDvn.Proto != MirevelProto.nRF24)
                        {
                            WindowMessageBox.ShowError(Application.Current.FindResource("tempErrAddRadio").ToString());
                            return false;
                        }

                        if (Config.BlockTelemEasy != null)
                        {
                            // The channel is reset with Factory before Gid and index are set, so
                            // no fields from an earlier sensor remain; only the low 32 bits of
                            // romId are kept, which still covers the 16 bits the label lookup
                            // reads.
                            Config.BlockTelemEasy.TelemChannelsEasy[idx].Factory();
                            Config.BlockTelemEasy.TelemChannelsEasy[idx].Gid = 107;
                            Config.BlockTelemEasy.TelemChannelsEasy[idx].IndexChannelEasy = (uint)romId;
                            Config.BlockTelemEasy.IsDirty = true;
                        }

                    }
                    else
                    {
                        WindowMessageBox.ShowError(Application.Current.FindResource("tempNotSuppType").ToString());
                        return false;
                    }

                    return true;
                }
            }

            // Shared end for both modes when idx is outside the valid range.
            WindowMessageBox.ShowError(Application.Current.FindResource("tempIndexOutOfRange").ToString());
            return false;
        }

        /// <summary>
        /// Clears temperature slot idx; returns true on success and shows an error for unknown
        /// kinds or out-of-range indexes.
        /// </summary>
        public bool TemperatureSensorDelete(int idx)
        {
            if (Config.BlockTelemEx == null && Config.BlockTelemEasy == null)
            {
                if (idx > 0 && idx < 5)
                {
                    if (Config.BlockDallas == null)
                    {
                        return false;
                    }

                    // Setting the ROM to 0 marks it free, which is the test TemperatureSensorAdd
                    // uses to find a slot.
                    Config.BlockDallas.Roms[idx - 1].Value64 = 0;
                    Config.BlockDallas.IsDirty = true;
                    return true;
                }
            }
            else
            {
                if (idx > 0 && idx < 32)
                {
                    // The kind is read from the easy channel; with only BlockTelemEx present it
                    // stays 0 and ends at the unsupported-type error.
                    byte telType = 0;
                    if (Config.BlockTelemEasy != null)
                    {
                        telType = Config.BlockTelemEasy.TelemChannelsEasy[idx].Gid;
                    }

                    // A Gid 30 channel only needs BlockDallas to exist; the method then returns
                    // true without writing any block.
                    if (telType == 30)
                    {
                        if (Config.BlockDallas == null)
                        {
                            return false;
                        }
                    }
                    else if (telType == 107)
                    {
                        if (Config.BlockDvn == null || Config.BlockDvn.Proto != MirevelProto.nRF24)
                        {
                            WindowMessageBox.ShowError(Application.Current.FindResource("tempErrDelRadio").ToString());
                            return false;
                        }

                        if (Config.BlockTelemEasy != null)
                        {
                            // Factory resets the channel, which also clears its Gid, so the slot
                            // no longer reads as a Livi sensor.
                            Config.BlockTelemEasy.TelemChannelsEasy[idx].Factory();
                            Config.BlockTelemEasy.IsDirty = true;
                        }
                    }
                    else
                    {
                        WindowMessageBox.ShowError(Application.Current.FindResource("tempNotSuppType").ToString());
                        return false;
                    }

                    return true;
                }
            }

            // Shared end for both modes when idx is outside the valid range.
            WindowMessageBox.ShowError(Application.Current.FindResource("tempIndexOutOfRange").ToString());
            return false;
        }

        #endregion


        #region RADIUS DNS

        /// <summary>
        /// Returns the text for one server address: bas 1 or 2 picks the first or second set of
        /// blocks, and index 0 and 1 read points 0 and 1 of the Mi block while 2 and 3 read points
        /// 0 and 1 of the Eth block. Any other bas or index, or a missing block, gives "".
        /// </summary>
        public string DnsGetAddress(int bas, int index)
        {
            IpAddr ipEdit = new IpAddr();
            DeviceBlockDnsBase blockDns = null;
            if (index == 0)
            {
                if (bas == 1)
                {
                    if (Config.BlockMi == null)
                    {
                        return "";
                    }

                    ipEdit = Config.BlockMi.Points[0].Ip;
                    blockDns = Config.BlockDns;
                }
                else if (bas == 2)
                {
                    if (Config.BlockMi2 == null)
                    {
                        return "";
                    }

                    ipEdit = Config.BlockMi2.Points[0].Ip;
                    blockDns = Config.BlockDns2;
                }
                else
                {
                    return "";
                }
            }
            else if (index == 1)
            {
                if (bas == 1)
                {
                    if (Config.BlockMi == null)
                    {
                        return "";
                    }

                    ipEdit = Config.BlockMi.Points[1].Ip;
                    blockDns = Config.BlockDns;
                }
                else if (bas == 2)
                {
                    if (Config.BlockMi2 == null)
                    {
                        return "";
                    }

                    ipEdit = Config.BlockMi2.Points[1].Ip;
                    blockDns = Config.BlockDns2;
                }
                else
                {
                    return "";
                }
            }
            else if (index == 2)
            {
                if (bas == 1)
                {
                    if (Config.BlockEth == null)
                    {
                        return "";
                    }

                    ipEdit = Config.BlockEth.Points[0].Ip;
                    blockDns = Config.BlockDns;
                }
                else if (bas == 2)
                {
                    if (Config.BlockEth2 == null)
                    {
                        return "";
                    }

                    ipEdit = Config.BlockEth2.Points[0].Ip;
                    blockDns = Config.BlockDns2;
                }
                else
                {
                    return "";
                }
            }
            else if (index == 3)
            {
                if (bas == 1)
                {
                    if (Config.BlockEth == null)
                    {
                        return "";
                    }

                    ipEdit = Config.BlockEth.Points[1].Ip;
                    blockDns = Config.BlockDns;
                }
                else if (bas == 2)
                {
                    if (Config.BlockEth2 == null)
                    {
                        return "";
                    }

                    ipEdit = Config.BlockEth2.Points[1].Ip;
                    blockDns = Config.BlockDns2;
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }

            // The DNS block chosen with the address decides how the stored IP is shown; when it is
            // missing or not supported by the firmware the raw IP text is returned as is.
            if (blockDns != null && blockDns.IsSupportedByFirmware)
            {
                string ipStr = ipEdit.Text;
                if (ipStr == "255.255.255.255")
                {
                    return blockDns.Dns[index].DnsName;
                }

                if (ipStr == "0.0.0.0")
                {
                    return "";
                }

                return ipEdit.Text;
            }

            return ipEdit.Text;
        }

        /// <summary>
        /// Stores text typed into an address field, picking the IP point, its block and the DNS
        /// block with the same bas and index rules as DnsGetAddress. With DNS support, a dotted
        /// quad goes into the IP and clears the name, while anything else becomes a name with the
        /// IP set to the marker 255.255.255.255. Blocks are marked dirty only when a value changes.
        /// </summary>
        public void DnsSetAddress(int bas, int index, string value)
        {
            IpAddr ipEdit = null;
            DeviceBlockBase blockBase = null;
            DeviceBlockDnsBase blockDns = null;

            if (index == 0)
            {
                if (bas == 1)
                {
                    if (Config.BlockMi == null)
                    {
                        return;
                    }

                    ipEdit = Config.BlockMi.Points[0].Ip;
                    blockBase = Config.BlockMi;
                    blockDns = Config.BlockDns;
                }
                else if (bas == 2)
                {
                    if (Config.BlockMi2 == null)
                    {
                        return;
                    }

                    ipEdit = Config.BlockMi2.Points[0].Ip;
                    blockBase = Config.BlockMi2;
                    blockDns = Config.BlockDns2;
                }
                else
                {
                    return;
                }
            }
            else if (index == 1)
            {
                if (bas == 1)
                {
                    if (Config.BlockMi == null)
                    {
                        return;
                    }

                    ipEdit = Config.BlockMi.Points[1].Ip;
                    blockBase = Config.BlockMi;
                    blockDns = Config.BlockDns;
                }
                else if (bas == 2)
                {
                    if (Config.BlockMi2 == null)
                    {
                        return;
                    }

                    ipEdit = Config.BlockMi2.Points[1].Ip;
                    blockBase = Config.BlockMi2;
                    blockDns = Config.BlockDns2;
                }
                else
                {
                    return;
                }
            }
            else if (index == 2)
            {
                if (bas == 1)
                {
                    if (Config.BlockEth == null)
                    {
                        return;
                    }

                    ipEdit = Config.BlockEth.Points[0].Ip;
                    blockBase = Config.BlockEth;
                    blockDns = Config.BlockDns;
                }
                else if (bas == 2)
                {
                    if (Config.BlockEth2 == null)
                    {
                        return;
                    }

                    ipEdit = Config.BlockEth2.Points[0].Ip;
                    blockBase = Config.BlockEth2;
                    blockDns = Config.BlockDns2;
                }
                else
                {
                    return;
                }
            }
            else if (index == 3)
            {
                if (bas == 1)
                {
                    if (Config.BlockEth == null)
                    {
                        return;
                    }

                    ipEdit = Config.BlockEth.Points[1].Ip;
                    blockBase = Config.BlockEth;
                    blockDns = Config.BlockDns;
                }
                else if (bas == 2)
                {
                    if (Config.BlockEth2 == null)
                    {
                        return;
                    }

                    ipEdit = Config.BlockEth2.Points[1].Ip;
                    blockBase = Config.BlockEth2;
                    blockDns = Config.BlockDns2;
                }
                else
                {
                    return;
                }
            }
            else
            {
                return;
            }

            if (blockDns != null && blockDns.IsSupportedByFirmware)
            {
                var ipStr = value;
                // Names are cut to 63 characters.
                if (ipStr.Length > 63)
                {
                    ipStr = ipStr.Substring(0, 63);
                }

                // Lowering case and turning commas into dots let "10,0,0,1" be read as an IP, and
                // "localhost" is stored as 127.0.0.1.
                ipStr = ipStr.ToLower();
                ipStr = ipStr.Replace(',', '.');
                if (ipStr == "localhost")
                {
                    ipStr = "127.0.0.1";
                }

                if (ipStr == "")
                {
                    ipStr = "0.0.0.0";
                }

                if (ipStr == "255.255.255.255")
                {
                    ipStr = "0.0.0.0";
                }

                //далее распознается доменное имя
                bool isAddrDns = true;
                var arr = ipStr.Split('.');
                if (arr.Length == 4)
                {
                    var a0 = ExtensionString.ToIntEx(arr[0]);
                    var a1 = ExtensionString.ToIntEx(arr[1]);
                    var a2 = ExtensionString.ToIntEx(arr[2]);
                    var a3 = ExtensionString.ToIntEx(arr[3]);
                    if (a0 + "." + a1 + "." + a2 + "." + a3 == ipStr)
                    {
                        isAddrDns = false;
                    }
                }

                // A name is stored by putting the marker in the IP, which DnsGetAddress reads as
                // "use the name at this index".
                if (isAddrDns)
                {
                    //это доменное имя
                    if (ipEdit.Text != "255.255.255.255")
                    {
                        ipEdit.Text = "255.255.255.255";
                        blockBase.IsDirty = true;
                    }

                    if (blockDns.Dns[index].DnsName != ipStr)
                    {
                        blockDns.Dns[index].DnsName = ipStr;
                        blockDns.IsDirty = true;
                    }

                    // Indexes 2 and 3 also copy the name into DNS entries 4 and 5, so those
                    // entries stay equal to the Eth names.
                    if (index == 2)
                    {
                        if (blockDns.Dns[4].DnsName != ipStr)
                        {
                            blockDns.Dns[4].DnsName = ipStr;
                            blockDns.IsDirty = true;
                        }
                    }
                    else if (index == 3)
                    {
                        if (blockDns.Dns[5].DnsName != ipStr)
                        {
                            blockDns.Dns[5].DnsName = ipStr;
                            blockDns.IsDirty = true;
                        }
                    }
                }
                else
                {
                    // For an IP, the name is cleared at its index and, for indexes 2 and 3, in
                    // entries 4 and 5 too, so the getter does not return an old name.
                    if (ipEdit.Text != ipStr)
                    {
                        ipEdit.Text = ipStr;
                        blockBase.IsDirty = true;
                    }

                    if (blockDns.Dns[index].DnsName != "")
                    {
                        blockDns.Dns[index].DnsName = "";
                        blockDns.IsDirty = true;
                    }

                    if (index == 2)
                    {
                        if (blockDns.Dns[4].DnsName != "")
                        {
                            blockDns.Dns[4].DnsName = "";
                            blockDns.IsDirty = true;
                        }
                    }
                    else if (index == 3)
                    {
                        if (blockDns.Dns[5].DnsName != "")
                        {
                            blockDns.Dns[5].DnsName = "";
                            blockDns.IsDirty = true;
                        }
                    }
                }
            }
            else
            {
                var ipStr = value;
                if (ipStr.Length > 15)
                {
                    ipStr = ipStr.Substring(0, 15);
                }

                if (ipEdit != null)
                {
                    ipEdit.Text = ipStr;
                }

                if (blockBase != null)
                {
                    blockBase.IsDirty = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// Number of remote outputs: the per-type constant, replaced by the remote-outputs block's
        /// version limit whenever that block exists.
        /// </summary>
        public int GetOutCountRemote()
        {

            int count = MirevelDeviceModelConst.GetOutputsCountRemote(Typ);

            if (Config.BlockOutputs2Remote != null)
            {
                count = Config.BlockOutputs2Remote.GetOutCountLimitByVersion();
            }

            return count;
        }

        /// <summary>
        /// StSP1 and Codelock2 always report 11 remote outputs; every other type uses
        /// GetOutCountRemote. The key-fob list and setter both use this count for the "E" entries.
        /// </summary>
        public int GetOutCountRemoteExcludingZe()
        {
            if (Typ == MirevelDeviceTyp.StSP1 || Typ == MirevelDeviceTyp.Codelock2)
            {
                return 11;
            }

            return GetOutCountRemote();
        }
    }
}
