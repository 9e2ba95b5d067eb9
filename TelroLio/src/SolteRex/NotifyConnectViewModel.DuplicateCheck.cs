/*
 * Marks TCP/IP connection settings that repeat between two configuration blocks by writing warning
 * texts into the Comment of six list items: an IP, start-port and end-port item for each of two
 * connections. The method first clears every comment. It stops early when the items, the model or
 * either block is missing, unsupported by firmware or has a zero Flag. Otherwise _stiType decides
 * which block is checked against the other, and each of its two points is compared by address,
 * Port and Delta. Finally CallbackPortDuplicateChanged is raised unless the caller suppresses it.
 */
using System.Windows;
using System.Windows.Controls;
using org.s_lib.wpf;
using SolteRex.MirevelDevice;
using SolteRex.MirevelDevice.Params;

namespace SolteRex
{
    public partial class NotifyConnectViewModel : ModuleNotifyBase
    {
        /// <summary>
        /// Check IP and port for double
        /// </summary>
        /// <param name="isSupressCallback">If true - callback CallbackPortDuplicateChanged is not ivoked</param>
        public void CheckIpPortSettingsForDuplicating(bool isSupressCallback = false)
        {
            // Comments are cleared before any model check, so old warnings disappear even when a
            // later guard returns. If Ip0 is null nothing is cleared. If only Ip1 is null, row 0
            // is cleared but row 1 keeps its old texts.
            if (_listItem_textBoxTcpIp_Ip0 == null) return;
            _listItem_textBoxTcpIp_Ip0.Comment = "";
            // Only Ip0 is tested for null, so PortStart0 and PortEnd0 are expected to exist
            // whenever Ip0 does. Row 1 below follows the same rule with Ip1.
            _listItem_textBoxTcpIp_PortStart0.Comment = "";
            _listItem_textBoxTcpIp_PortEnd0.Comment = "";

            if (_listItem_textBoxTcpIp_Ip1 == null) return;
            _listItem_textBoxTcpIp_Ip1.Comment = "";
            _listItem_textBoxTcpIp_PortStart1.Comment = "";
            _listItem_textBoxTcpIp_PortEnd1.Comment = "";

            if (_model == null) return;
            // Both blocks must exist, be supported by firmware and have a nonzero Flag. For
            // example, if BlockMi2.Flag is 0, the method returns with every comment empty and no
            // callback raised.
            if (_model.Config.BlockMi == null || !_model.Config.BlockMi.IsSupportedByFirmware || _model.Config.BlockMi.Flag == 0) return;
            if (_model.Config.BlockMi2 == null || !_model.Config.BlockMi2.IsSupportedByFirmware || _model.Config.BlockMi2.Flag == 0) return;

            // The first argument of DnsGetAddress is 1 or 2, matching BlockMi or BlockMi2 in the
            // comparisons. The second is the point index, 0 or 1. Tms3 checks BlockMi's points
            // against BlockMi2, and Tms3sc does the reverse. Any other _stiType leaves the
            // comments cleared and raises no callback.
            switch (_stiType)
            {
                case StiType.Tms3:
                    // A point is checked only when its address is non-empty and its port is
                    // nonzero, so an unset connection never gets a warning. The other block's
                    // point is not screened this way. Its port of 0 can never produce a full
                    // match, but an equal address can still produce a partial one.
                    if (_model.DnsGetAddress(1, 0) != "" && _model.Config.BlockMi.Points[0].Port != 0)
                    {
                        // Branch order matters: both full matches (address, Port and Delta equal)
                        // are tried before the address-only matches. For example, suppose own
                        // point 0 is "a", port 5000, delta 10. Other point 0 is "a", port 6000,
                        // and other point 1 is "a", port 5000, delta 10. Then the second branch
                        // wins and reports a full match with connection 2, not a partial match
                        // with connection 1. String equality here is exact and case-sensitive.
                        if (_model.DnsGetAddress(1, 0) == _model.DnsGetAddress(2, 0) && _model.Config.BlockMi.Points[0].Port == _model.Config.BlockMi2.Points[0].Port && _model.Config.BlockMi.Points[0].Delta == _model.Config.BlockMi2.Points[0].Delta)
                        {
                            // For a full match the IP and start-port items get the "full" and
                            // "connWarnDoubled3" texts. The end-port item names the other block
                            // and its connection number, built as "connWarnDoubled2" + " TCP/IP -
                            // GPRS 2 " + "conn" + " 1".
                            _listItem_textBoxTcpIp_Ip0.Comment = Application.Current.FindResource("connWarnDoubled1full").ToString();
                            _listItem_textBoxTcpIp_PortStart0.Comment = Application.Current.FindResource("connWarnDoubled3").ToString();
                            _listItem_textBoxTcpIp_PortEnd0.Comment = Application.Current.FindResource("connWarnDoubled2").ToString() + " TCP/IP - GPRS 2 " + Application.Current.FindResource("conn").ToString() + " 1";
                        }
                        else if (_model.DnsGetAddress(1, 0) == _model.DnsGetAddress(2, 1) && _model.Config.BlockMi.Points[0].Port == _model.Config.BlockMi2.Points[1].Port && _model.Config.BlockMi.Points[0].Delta == _model.Config.BlockMi2.Points[1].Delta)
                        {
                            // Same full-match texts, but the trailing number is 2 because the
                            // match is with the other block's second point.
                            _listItem_textBoxTcpIp_Ip0.Comment = Application.Current.FindResource("connWarnDoubled1full").ToString();
                            _listItem_textBoxTcpIp_PortStart0.Comment = Application.Current.FindResource("connWarnDoubled3").ToString();
                            _listItem_textBoxTcpIp_PortEnd0.Comment = Application.Current.FindResource("connWarnDoubled2").ToString() + " TCP/IP - GPRS 2 " + Application.Current.FindResource("conn").ToString() + " 2";
                        }
                        else if (_model.DnsGetAddress(1, 0) == _model.DnsGetAddress(2, 0))
                        {
                            // Address-only match: the addresses are equal but Port or Delta
                            // differs. The IP and start-port items get the "part" and "may"
                            // resource texts instead of the full-match ones.
                            _listItem_textBoxTcpIp_Ip0.Comment = Application.Current.FindResource("connWarnDoubled1part").ToString();
                            _listItem_textBoxTcpIp_PortStart0.Comment = Application.Current.FindResource("connWarnDoubled3may").ToString();
                            _listItem_textBoxTcpIp_PortEnd0.Comment = Application.Current.FindResource("connWarnDoubled2").ToString() + " TCP/IP - GPRS 2 " + Application.Current.FindResource("conn").ToString() + " 1";
                        }
                        else if (_model.DnsGetAddress(1, 0) == _model.DnsGetAddress(2, 1))
                        {
                            // Address-only match with the other block's second point. This is
                            // reached only when no earlier branch applied, so a full match on
                            // either point always takes priority.
                            _listItem_textBoxTcpIp_Ip0.Comment = Application.Current.FindResource("connWarnDoubled1part").ToString();
                            _listItem_textBoxTcpIp_PortStart0.Comment = Application.Current.FindResource("connWarnDoubled3may").ToString();
                            _listItem_textBoxTcpIp_PortEnd0.Comment = Application.Current.FindResource("connWarnDoubled2").ToString() + " TCP/IP - GPRS 2 " + Application.Current.FindResource("conn").ToString() + " 2";
                        }
                    }
                    // Own point 1 goes through the same four-way check, and its results go into
                    // the row 1 items. Row 0 only ever reflects point 0, and row 1 only point 1,
                    // so the two rows are independent.
                    if (_model.DnsGetAddress(1, 1) != "" && _model.Config.BlockMi.Points[1].Port != 0)
                    {
                        // The tuple is compared first with the other block's point 0, then with
                        // point 1. The two full-match tests come before the two address-only
                        // tests.
                        if (_model.DnsGetAddress(1, 1) == _model.DnsGetAddress(2, 0) && _model.Config.BlockMi.Points[1].Port == _model.Config.BlockMi2.Points[0].Port && _model.Config.BlockMi.Points[1].Delta == _model.Config.BlockMi2.Points[0].Delta)
                        {
                            _listItem_textBoxTcpIp_Ip1.Comment = Application.Current.FindResource("connWarnDoubled1full").ToString();
                            _listItem_textBoxTcpIp_PortStart1.Comment = Application.Current.FindResource("connWarnDoubled3").ToString();
                            _listItem_textBoxTcpIp_PortEnd1.Comment = Application.Current.FindResource("connWarnDoubled2").ToString() + " TCP/IP - GPRS 2 " + Application.Current.FindResource("conn").ToString() + " 1";
                        }
                        else if (_model.DnsGetAddress(1, 1) == _model.DnsGetAddress(2, 1) && _model.Config.BlockMi.Points[1].Port == _model.Config.BlockMi2.Points[1].Port && _model.Config.BlockMi.Points[1].Delta == _model.Config.BlockMi2.Points[1].Delta)
                        {
                            _listItem_textBoxTcpIp_Ip1.Comment = Application.Current.FindResource("connWarnDoubled1full").ToString();
                            _listItem_textBoxTcpIp_PortStart1.Comment = Application.Current.FindResource("connWarnDoubled3").ToString();
                            _listItem_textBoxTcpIp_PortEnd1.Comment = Application.Current.FindResource("connWarnDoubled2").ToString() + " TCP/IP - GPRS 2 " + Application.Current.FindResource("conn").ToString() + " 2";
                        }
                        else if (_model.DnsGetAddress(1, 1) == _model.DnsGetAddress(2, 0))
                        {
                            _listItem_textBoxTcpIp_Ip1.Comment = Application.Current.FindResource("connWarnDoubled1part").ToString();
                            _listItem_textBoxTcpIp_PortStart1.Comment = Application.Current.FindResource("connWarnDoubled3may").ToString();
                            _listItem_textBoxTcpIp_PortEnd1.Comment = Application.Current.FindResource("connWarnDoubled2").ToString() + " TCP/IP - GPRS 2 " + Application.Current.FindResource("conn").ToString() + " 1";
                        }
                        else if (_model.DnsGetAddress(1, 1) == _model.DnsGetAddress(2, 1))
                        {
                            _listItem_textBoxTcpIp_Ip1.Comment = Application.Current.FindResource("connWarnDoubled1part").ToString();
                            _listItem_textBoxTcpIp_PortStart1.Comment = Application.Current.FindResource("connWarnDoubled3may").ToString();
                            _listItem_textBoxTcpIp_PortEnd1.Comment = Application.Current.FindResource("connWarnDoubled2").ToString() + " TCP/IP - GPRS 2 " + Application.Current.FindResource("conn").ToString() + " 2";
                        }
                    }
                    // actualize
                    if (!isSupressCallback && CallbackPortDuplicateChanged != null)
                        CallbackPortDuplicateChanged(this);
                    // Unless isSupressCallback is true, the callback above runs once per call
                    // whether or not any warning was written. This lets listeners react to cleared
                    // warnings as well as new ones.
                    break;

                // Here BlockMi2 and address block 2 are the checked side, compared against BlockMi
                // and address block 1. Warnings still land in the row 0 and row 1 items, chosen by
                // the index of the checked point.
                case StiType.Tms3sc:
                    if (_model.DnsGetAddress(2, 0) != "" && _model.Config.BlockMi2.Points[0].Port != 0)
                    {
                        // Same priority as the Tms3 case: full matches with BlockMi point 0 and
                        // then point 1 are tried before address-only matches.
                        if (_model.DnsGetAddress(2, 0) == _model.DnsGetAddress(1, 0) && _model.Config.BlockMi2.Points[0].Port == _model.Config.BlockMi.Points[0].Port && _model.Config.BlockMi2.Points[0].Delta == _model.Config.BlockMi.Points[0].Delta)
                        {
                            _listItem_textBoxTcpIp_Ip0.Comment = Application.Current.FindResource("connWarnDoubled1full").ToString();
                            _listItem_textBoxTcpIp_PortStart0.Comment = Application.Current.FindResource("connWarnDoubled3").ToString();
                            // In this case the end-port text reads " TCP/IP - GPRS " without the
                            // 2, since the matching point belongs to BlockMi. The trailing number
                            // is the matched BlockMi point, 1 or 2.
                            _listItem_textBoxTcpIp_PortEnd0.Comment = Application.Current.FindResource("connWarnDoubled2").ToString() + " TCP/IP - GPRS " + Application.Current.FindResource("conn").ToString() + " 1";
                        }
                        else if (_model.DnsGetAddress(2, 0) == _model.DnsGetAddress(1, 1) && _model.Config.BlockMi2.Points[0].Port == _model.Config.BlockMi.Points[1].Port && _model.Config.BlockMi2.Points[0].Delta == _model.Config.BlockMi.Points[1].Delta)
                        {
                            _listItem_textBoxTcpIp_Ip0.Comment = Application.Current.FindResource("connWarnDoubled1full").ToString();
                            _listItem_textBoxTcpIp_PortStart0.Comment = Application.Current.FindResource("connWarnDoubled3").ToString();
                            _listItem_textBoxTcpIp_PortEnd0.Comment = Application.Current.FindResource("connWarnDoubled2").ToString() + " TCP/IP - GPRS " + Application.Current.FindResource("conn").ToString() + " 2";
                        }
                        else if (_model.DnsGetAddress(2, 0) == _model.DnsGetAddress(1, 0))
                        {
                            // Address-only match with BlockMi point 0: the "part" and "may" texts,
                            // followed by connection 1.
                            _listItem_textBoxTcpIp_Ip0.Comment = Application.Current.FindResource("connWarnDoubled1part").ToString();
                            _listItem_textBoxTcpIp_PortStart0.Comment = Application.Current.FindResource("connWarnDoubled3may").ToString();
                            _listItem_textBoxTcpIp_PortEnd0.Comment = Application.Current.FindResource("connWarnDoubled2").ToString() + " TCP/IP - GPRS " + Application.Current.FindResource("conn").ToString() + " 1";
                        }
                        else if (_model.DnsGetAddress(2, 0) == _model.DnsGetAddress(1, 1))
                        {
                            _listItem_textBoxTcpIp_Ip0.Comment = Application.Current.FindResource("connWarnDoubled1part").ToString();
                            _listItem_textBoxTcpIp_PortStart0.Comment = Application.Current.FindResource("connWarnDoubled3may").ToString();
                            _listItem_textBoxTcpIp_PortEnd0.Comment = Application.Current.FindResource("connWarnDoubled2").ToString() + " TCP/IP - GPRS " + Application.Current.FindResource("conn").ToString() + " 2";
                        }
                    }
                    // BlockMi2 point 1 is skipped when its address is empty or its port is 0. Its
                    // row 1 comments then stay as cleared at the top.
                    if (_model.DnsGetAddress(2, 1) != "" && _model.Config.BlockMi2.Points[1].Port != 0)
                    {
                        // For example, suppose BlockMi2 point 1 is "b", port 7000, delta 3. If
                        // BlockMi point 0 is "b", port 7000, delta 3, this branch writes
                        // full-match texts ending in connection 1. If that point's delta were 4
                        // instead, the third branch would write partial texts, also ending in
                        // connection 1.
                        if (_model.DnsGetAddress(2, 1) == _model.DnsGetAddress(1, 0) && _model.Config.BlockMi2.Points[1].Port == _model.Config.BlockMi.Points[0].Port && _model.Config.BlockMi2.Points[1].Delta == _model.Config.BlockMi.Points[0].Delta)
                        {
                            _listItem_textBoxTcpIp_Ip1.Comment = Application.Current.FindResource("connWarnDoubled1full").ToString();
                            _listItem_textBoxTcpIp_PortStart1.Comment = Application.Current.FindResource("connWarnDoubled3").ToString();
                            _listItem_textBoxTcpIp_PortEnd1.Comment = Application.Current.FindResource("connWarnDoubled2").ToString() + " TCP/IP - GPRS " + Application.Current.FindResource("conn").ToString() + " 1";
                        }
                        else if (_model.DnsGetAddress(2, 1) == _model.DnsGetAddress(1, 1) && _model.Config.BlockMi2.Points[1].Port == _model.Config.BlockMi.Points[1].Port && _model.Config.BlockMi2.Points[1].Delta == _model.Config.BlockMi.Points[1].Delta)
                        {
                            _listItem_textBoxTcpIp_Ip1.Comment = Application.Current.FindResource("connWarnDoubled1full").ToString();
                            _listItem_textBoxTcpIp_PortStart1.Comment = Application.Current.FindResource("connWarnDoubled3").ToString();
                            _listItem_textBoxTcpIp_PortEnd1.Comment = Application.Current.FindResource("connWarnDoubled2").ToString() + " TCP/IP - GPRS " + Application.Current.FindResource("conn").ToString() + " 2";
                        }
                        else if (_model.DnsGetAddress(2, 1) == _model.DnsGetAddress(1, 0))
                        {
                            _listItem_textBoxTcpIp_Ip1.Comment = Application.Current.FindResource("connWarnDoubled1part").ToString();
                            _listItem_textBoxTcpIp_PortStart1.Comment = Application.Current.FindResource("connWarnDoubled3may").ToString();
                            _listItem_textBoxTcpIp_PortEnd1.Comment = Application.Current.FindResource("connWarnDoubled2").ToString() + " TCP/IP - GPRS " + Application.Current.FindResource("conn").ToString() + " 1";
                        }
                        else if (_model.DnsGetAddress(2, 1) == _model.DnsGetAddress(1, 1))
                        {
                            // Last case: only the address matches BlockMi point 1. If none of the
                            // four tests match, the row 1 comments stay empty.
                            _listItem_textBoxTcpIp_Ip1.Comment = Application.Current.FindResource("connWarnDoubled1part").ToString();
                            _listItem_textBoxTcpIp_PortStart1.Comment = Application.Current.FindResource("connWarnDoubled3may").ToString();
                            _listItem_textBoxTcpIp_PortEnd1.Comment = Application.Current.FindResource("connWarnDoubled2").ToString() + " TCP/IP - GPRS " + Application.Current.FindResource("conn").ToString() + " 2";
                        }
                    }
                    // actualize
                    if (!isSupressCallback && CallbackPortDuplicateChanged != null)
                        CallbackPortDuplicateChanged(this);
                    // As in the Tms3 case, the callback has already fired once here unless it was
                    // suppressed. The early guards at the top skip it entirely.
                    break;
            }
        }
    }
}
