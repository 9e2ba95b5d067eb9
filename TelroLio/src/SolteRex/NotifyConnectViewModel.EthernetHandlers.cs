/*
 * Keeps the connection page's Ethernet and modem controls in step with the device configuration
 * held in _model.Config. The duplicate check first clears, then rewrites, the warning comments on
 * the IP and port list items of whichever Ethernet interface the page shows (chosen by _stiType).
 * It compares that interface's two server points against the other interface's two points, then
 * notifies subscribers through CallbackPortDuplicateChangedEthernet. The other handlers react to
 * user actions: they refresh provider combo boxes after the providers dialog closes, toggle which
 * text boxes are editable from the DHCP and protocol settings, move focus between the page's text
 * boxes, prefill a subnet mask, and copy ISP credentials from BlockMi into BlockMi2.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolteRex
{
    public partial class NotifyConnectViewModel : ModuleNotifyBase
    {
        /// <summary>
        /// Marks IP and port list items whose server point repeats a point of the other Ethernet
        /// interface, using texts from application resources. Each point of the shown interface is
        /// compared with both points of the other interface. A match on address, port and delta
        /// gives a "full" warning, and a match on address alone gives a weaker "part" warning. Pass
        /// isSupressCallback as true to update the comments without raising
        /// CallbackPortDuplicateChangedEthernet.
        /// </summary>
        public void CheckIpPortSettingsForDuplicatingEthernet(bool isSupressCallback = false)
        {
            // Comments are cleared before any check, so a warning that no longer applies
            // disappears even when a guard below returns early.
            if (_stiType == StiType.STI_CVT_NET_STG)
            {
                // If the first point's IP item does not exist, nothing is cleared and the method
                // returns without raising the callback.
                if ( _listItem_textBoxEthernet_Ip0 == null )
                    return;
                _listItem_textBoxEthernet_Ip0.Comment = "";
                _listItem_textBoxEthernet_PortStart0.Comment = "";
                _listItem_textBoxEthernet_PortEnd0.Comment = "";
                // If the second point's IP item does not exist, only the first point's comments
                // have been cleared, and the method stops there.
                if (_listItem_textBoxEthernet_Ip1 == null)
                    return;
                _listItem_textBoxEthernet_Ip1.Comment = "";
                _listItem_textBoxEthernet_PortStart1.Comment = "";
                _listItem_textBoxEthernet_PortEnd1.Comment = "";
            }
            else if (_stiType == StiType.STI_CVT_NET_STG_2)
            {
                if (_listItem_textBoxEthernet2_Ip0 == null)
                    return;
                _listItem_textBoxEthernet2_Ip0.Comment = "";
                _listItem_textBoxEthernet2_PortStart0.Comment = "";
                _listItem_textBoxEthernet2_PortEnd0.Comment = "";
                if (_listItem_textBoxEthernet2_Ip1 == null)
                    return;
                _listItem_textBoxEthernet2_Ip1.Comment = "";
                _listItem_textBoxEthernet2_PortStart1.Comment = "";
                _listItem_textBoxEthernet2_PortEnd1.Comment = "";
            }
            else
            {
                // For any other page type no comments are touched and no callback is raised.
                return;
            }

            // These returns leave the comments cleared but skip the callback. A comparison needs
            // both interface blocks present, supported by firmware and with a non-zero Flag.
            if (_model == null)
                return;
            if ((_model.Config.BlockEth == null) || (!_model.Config.BlockEth.IsSupportedByFirmware) || (_model.Config.BlockEth.Flag == 0x00))
                return;
            if ((_model.Config.BlockEth2 == null) || (!_model.Config.BlockEth2.IsSupportedByFirmware) || (_model.Config.BlockEth2.Flag == 0x00))
                return;

            switch (_stiType)
            {
                case StiType.STI_CVT_NET_STG:

                    // In these comparisons DnsGetAddress(1, 2) and (1, 3) are paired with
                    // BlockEth.Points[0] and [1], and (2, 2) and (2, 3) with BlockEth2.Points[0]
                    // and [1]. A point with an empty address or port 0 is not checked at all.
                    if ((_model.DnsGetAddress(1, 2) != "") && (_model.Config.BlockEth.Points[0].Port != 0))
                    {
                        // The branches are tried in order and the first match wins: a full match
                        // with the other point 0, a full match with point 1, an address-only match
                        // with point 0, then with point 1. Example: this point is address A, port
                        // 5000, delta 2, the other point 0 is A with port 6000, and the other
                        // point 1 is A with port 5000 and delta 2. The first branch fails on port,
                        // and the second gives a full warning naming connection 2.
                        if ((_model.DnsGetAddress(1, 2) == _model.DnsGetAddress(2, 2)) &&
                            (_model.Config.BlockEth.Points[0].Port                               == _model.Config.BlockEth2.Points[0].Port) &&
                            (_model.Config.BlockEth.Points[0].Delta                              == _model.Config.BlockEth2.Points[0].Delta) )
                        {
                            // FindResource throws if a key is missing from the application
                            // resources, so each key used here must exist.
                            _listItem_textBoxEthernet_Ip0.Comment        = Application.Current.FindResource("connWarnDoubled1full").ToString();
                            _listItem_textBoxEthernet_PortStart0.Comment = Application.Current.FindResource("connWarnDoubled3").ToString();
                            // The end-port comment names the conflicting interface and its
                            // connection number, built as resource text + " ETHERNET/WIFI 2 " +
                            // "conn" text + " 1".
                            _listItem_textBoxEthernet_PortEnd0.Comment   = Application.Current.FindResource("connWarnDoubled2").ToString() + " ETHERNET/WIFI 2 " + Application.Current.FindResource("conn").ToString() + " 1";
                        }
                        else if ((_model.DnsGetAddress(1, 2) == _model.DnsGetAddress(2, 3)) &&
                            (_model.Config.BlockEth.Points[0].Port                               == _model.Config.BlockEth2.Points[1].Port) &&
                            (_model.Config.BlockEth.Points[0].Delta                              == _model.Config.BlockEth2.Points[1].Delta))
                        {
                            _listItem_textBoxEthernet_Ip0.Comment        = Application.Current.FindResource("connWarnDoubled1full").ToString();
                            _listItem_textBoxEthernet_PortStart0.Comment = Application.Current.FindResource("connWarnDoubled3").ToString();
                            _listItem_textBoxEthernet_PortEnd0.Comment   = Application.Current.FindResource("connWarnDoubled2").ToString() + " ETHERNET/WIFI 2 " + Application.Current.FindResource("conn").ToString() + " 2";
                        }
                        else if (_model.DnsGetAddress(1, 2) == _model.DnsGetAddress(2, 2))
                        {
                            _listItem_textBoxEthernet_Ip0.Comment        = Application.Current.FindResource("connWarnDoubled1part").ToString();
                            _listItem_textBoxEthernet_PortStart0.Comment = Application.Current.FindResource("connWarnDoubled3may").ToString();
                            _listItem_textBoxEthernet_PortEnd0.Comment   = Application.Current.FindResource("connWarnDoubled2").ToString() + " ETHERNET/WIFI 2 " + Application.Current.FindResource("conn").ToString() + " 1";
                        }
                        else if (_model.DnsGetAddress(1, 2) == _model.DnsGetAddress(2, 3))
                        {
                            _listItem_textBoxEthernet_Ip0.Comment        = Application.Current.FindResource("connWarnDoubled1part").ToString();
                            _listItem_textBoxEthernet_PortStart0.Comment = Application.Current.FindResource("connWarnDoubled3may").ToString();
                            _listItem_textBoxEthernet_PortEnd0.Comment   = Application.Current.FindResource("connWarnDoubled2").ToString() + " ETHERNET/WIFI 2 " + Application.Current.FindResource("conn").ToString() + " 2";
                        }
                    }

                    // The second point is checked on its own, whatever happened to the first
                    // point, so both points can carry warnings at once.
                    if ((_model.DnsGetAddress(1, 3) != "") && (_model.Config.BlockEth.Points[1].Port != 0))
                    {
                        if ((_model.DnsGetAddress(1, 3) == _model.DnsGetAddress(2, 2)) &&
                            (_model.Config.BlockEth.Points[1].Port                               == _model.Config.BlockEth2.Points[0].Port) &&
                            (_model.Config.BlockEth.Points[1].Delta                              == _model.Config.BlockEth2.Points[0].Delta))
                        {
                            _listItem_textBoxEthernet_Ip1.Comment        = Application.Current.FindResource("connWarnDoubled1full").ToString();
                            _listItem_textBoxEthernet_PortStart1.Comment = Application.Current.FindResource("connWarnDoubled3").ToString();
                            _listItem_textBoxEthernet_PortEnd1.Comment   = Application.Current.FindResource("connWarnDoubled2").ToString() + " ETHERNET/WIFI 2 " + Application.Current.FindResource("conn").ToString() + " 1";
                        }
                        else if ((_model.DnsGetAddress(1, 3) == _model.DnsGetAddress(2, 3)) &&
                            (_model.Config.BlockEth.Points[1].Port == _model.Config.BlockEth2.Points[1].Port) &&
                            (_model.Config.BlockEth.Points[1].Delta == _model.Config.BlockEth2.Points[1].Delta))
                        {
                            _listItem_textBoxEthernet_Ip1.Comment = Application.Current.FindResource("connWarnDoubled1full").ToString();
                            _listItem_textBoxEthernet_PortStart1.Comment = Application.Current.FindResource("connWarnDoubled3").ToString();
                            _listItem_textBoxEthernet_PortEnd1.Comment = Application.Current.FindResource("connWarnDoubled2").ToString() + " ETHERNET/WIFI 2 " + Application.Current.FindResource("conn").ToString() + " 2";
                        }
                        else if (_model.DnsGetAddress(1, 3) == _model.DnsGetAddress(2, 2))
                        {
                            _listItem_textBoxEthernet_Ip1.Comment        = Application.Current.FindResource("connWarnDoubled1part").ToString();
                            _listItem_textBoxEthernet_PortStart1.Comment = Application.Current.FindResource("connWarnDoubled3may").ToString();
                            _listItem_textBoxEthernet_PortEnd1.Comment   = Application.Current.FindResource("connWarnDoubled2").ToString() + " ETHERNET/WIFI 2 " + Application.Current.FindResource("conn").ToString() + " 1";
                        }
                        else if (_model.DnsGetAddress(1, 3) == _model.DnsGetAddress(2, 3))
                        {
                            _listItem_textBoxEthernet_Ip1.Comment        = Application.Current.FindResource("connWarnDoubled1part").ToString();
                            _listItem_textBoxEthernet_PortStart1.Comment = Application.Current.FindResource("connWarnDoubled3may").ToString();
                            _listItem_textBoxEthernet_PortEnd1.Comment   = Application.Current.FindResource("connWarnDoubled2").ToString() + " ETHERNET/WIFI 2 " + Application.Current.FindResource("conn").ToString() + " 2";
                        }
                    }

                    // Raised whenever the checks ran, even if no warning was set, so subscribers
                    // also learn that earlier warnings were cleared.
                    if ((!isSupressCallback) && (CallbackPortDuplicateChangedEthernet != null))
                        CallbackPortDuplicateChangedEthernet(this);

                    break;  //-- End case STI_CVT_NET_STG

                case StiType.STI_CVT_NET_STG_2:
                    // Mirror of the case above, seen from the second interface. The warnings name
                    // the first interface as " ETHERNET/WIFI " with connection 1 or 2.
                    if ((_model.DnsGetAddress(2, 2) != "") && (_model.Config.BlockEth2.Points[0].Port != 0))
                    {
                        if ((_model.DnsGetAddress(2, 2) == _model.DnsGetAddress(1, 2)) &&
                            (_model.Config.BlockEth2.Points[0].Port == _model.Config.BlockEth.Points[0].Port) &&
                            (_model.Config.BlockEth2.Points[0].Delta == _model.Config.BlockEth.Points[0].Delta) )
                        {
                            _listItem_textBoxEthernet2_Ip0.Comment        = Application.Current.FindResource("connWarnDoubled1full").ToString();
                            _listItem_textBoxEthernet2_PortStart0.Comment = Application.Current.FindResource("connWarnDoubled3").ToString();
                            _listItem_textBoxEthernet2_PortEnd0.Comment   = Application.Current.FindResource("connWarnDoubled2").ToString() + " ETHERNET/WIFI " + Application.Current.FindResource("conn").ToString() + " 1";
                        }
                        else if ((_model.DnsGetAddress(2, 2) == _model.DnsGetAddress(1, 3)) &&
                            (_model.Config.BlockEth2.Points[0].Port == _model.Config.BlockEth.Points[1].Port) &&
                            (_model.Config.BlockEth2.Points[0].Delta == _model.Config.BlockEth.Points[1].Delta))
                        {
                            _listItem_textBoxEthernet2_Ip0.Comment        = Application.Current.FindResource("connWarnDoubled1full").ToString();
                            _listItem_textBoxEthernet2_PortStart0.Comment = Application.Current.FindResource("connWarnDoubled3").ToString();
                            _listItem_textBoxEthernet2_PortEnd0.Comment   = Application.Current.FindResource("connWarnDoubled2").ToString() + " ETHERNET/WIFI " + Application.Current.FindResource("conn").ToString() + " 2";
                        }
                        else if (_model.DnsGetAddress(2, 2) == _model.DnsGetAddress(1, 2) )
                        {
                            _listItem_textBoxEthernet2_Ip0.Comment        = Application.Current.FindResource("connWarnDoubled1part").ToString();
                            _listItem_textBoxEthernet2_PortStart0.Comment = Application.Current.FindResource("connWarnDoubled3may").ToString();
                            _listItem_textBoxEthernet2_PortEnd0.Comment   = Application.Current.FindResource("connWarnDoubled2").ToString() + " ETHERNET/WIFI " + Application.Current.FindResource("conn").ToString() + " 1";
                        }
                        else if (_model.DnsGetAddress(2, 2) == _model.DnsGetAddress(1, 3) )
                        {
                            _listItem_textBoxEthernet2_Ip0.Comment        = Application.Current.FindResource("connWarnDoubled1part").ToString();
                            _listItem_textBoxEthernet2_PortStart0.Comment = Application.Current.FindResource("connWarnDoubled3may").ToString();
                            _listItem_textBoxEthernet2_PortEnd0.Comment   = Application.Current.FindResource("connWarnDoubled2").ToString() + " ETHERNET/WIFI " + Application.Current.FindResource("conn").ToString() + " 2";
                        }
                    }

                    if ((_model.DnsGetAddress(2, 3) != "") && (_model.Config.BlockEth2.Points[1].Port != 0))
                    {
                        if ((_model.DnsGetAddress(2, 3) == _model.DnsGetAddress(1, 2)) &&
                            (_model.Config.BlockEth2.Points[1].Port == _model.Config.BlockEth.Points[0].Port) &&
                            (_model.Config.BlockEth2.Points[1].Delta == _model.Config.BlockEth.Points[0].Delta))
                        {
                            _listItem_textBoxEthernet2_Ip1.Comment        = Application.Current.FindResource("connWarnDoubled1full").ToString();
                            _listItem_textBoxEthernet2_PortStart1.Comment = Application.Current.FindResource("connWarnDoubled3").ToString();
                            _listItem_textBoxEthernet2_PortEnd1.Comment   = Application.Current.FindResource("connWarnDoubled2").ToString() + " ETHERNET/WIFI " + Application.Current.FindResource("conn").ToString() + " 1";
                        }
                        else if ((_model.DnsGetAddress(2, 3) == _model.DnsGetAddress(1, 3)) &&
                                 (_model.Config.BlockEth2.Points[1].Port == _model.Config.BlockEth.Points[1].Port) &&
                                 (_model.Config.BlockEth2.Points[1].Delta == _model.Config.BlockEth.Points[1].Delta))
                        {
                            _listItem_textBoxEthernet2_Ip1.Comment        = Application.Current.FindResource("connWarnDoubled1full").ToString();
                            _listItem_textBoxEthernet2_PortStart1.Comment = Application.Current.FindResource("connWarnDoubled3").ToString();
                            _listItem_textBoxEthernet2_PortEnd1.Comment   = Application.Current.FindResource("connWarnDoubled2").ToString() + " ETHERNET/WIFI " + Application.Current.FindResource("conn").ToString() + " 2";
                        }
                        else if (_model.DnsGetAddress(2, 3) == _model.DnsGetAddress(1, 2) )
                        {
                            _listItem_textBoxEthernet2_Ip1.Comment        = Application.Current.FindResource("connWarnDoubled1part").ToString();
                            _listItem_textBoxEthernet2_PortStart1.Comment = Application.Current.FindResource("connWarnDoubled3may").ToString();
                            _listItem_textBoxEthernet2_PortEnd1.Comment   = Application.Current.FindResource("connWarnDoubled2").ToString() + " ETHERNET/WIFI " + Application.Current.FindResource("conn").ToString() + " 1";
                        }
                        else if (_model.DnsGetAddress(2, 3) == _model.DnsGetAddress(1, 3) )
                        {
                            _listItem_textBoxEthernet2_Ip1.Comment        = Application.Current.FindResource("connWarnDoubled1part").ToString();
                            _listItem_textBoxEthernet2_PortStart1.Comment = Application.Current.FindResource("connWarnDoubled3may").ToString();
                            _listItem_textBoxEthernet2_PortEnd1.Comment   = Application.Current.FindResource("connWarnDoubled2").ToString() + " ETHERNET/WIFI " + Application.Current.FindResource("conn").ToString() + " 2";
                        }
                    }

                    if ((!isSupressCallback) && (CallbackPortDuplicateChangedEthernet != null))
                        CallbackPortDuplicateChangedEthernet(this);

                    break;  //-- End case STI_CVT_NET_STG_2

                default:
                    break;
            }
        }

        /// <summary>
        /// Event handler for all "..." buttons within "Connect" page on "Device Configurator" window.
        /// Shows a "Providers setup" modal dialog.
        /// </summary>
        private void OnTuneProviders()
        {
            WindowProviders tempWindow = new WindowProviders();
            // The USSD column is shown only when the strings block exists and reports
            // balance-prefix support. A null _model, or a null BlockStrings, hides it.
            if ((_model != null) && (_model.Config.BlockStrings != null) && (_model.Config.BlockStrings.IsBalancePrefixSupported))
                tempWindow.IsHideUssdColumn = false;
            else
                tempWindow.IsHideUssdColumn = true;

            // ShowDialog blocks until the providers window closes, so the rebuild below sees
            // whatever the dialog changed.
            tempWindow.ShowDialog();

            //-- GUI needs update for Provider's relative comboBoxes!
            if (_comboBoxTcpIp_Provider0 != null)
            {
                // Rebuilding refreshes the list of items, and raising the property change makes
                // the binding read the selected provider again. Combo boxes that were never
                // created are skipped.
                _comboBoxTcpIp_Provider0.RebuildComboContent();
                OnPropertyChanged("TcpIp_Provider0");
            }
            if (_comboBoxTcpIp_Provider1 != null)
            {
                _comboBoxTcpIp_Provider1.RebuildComboContent();
                OnPropertyChanged("TcpIp_Provider1");
            }
            if (_comboBoxTcpIpMars_Provider0 != null)
            {
                _comboBoxTcpIpMars_Provider0.RebuildComboContent();
                OnPropertyChanged("TcpIpMars_Provider0");
            }
            if (_comboBoxTcpIpMars_Provider1 != null)
            {
                _comboBoxTcpIpMars_Provider1.RebuildComboContent();
                OnPropertyChanged("TcpIpMars_Provider1");
            }
        }

        /// <summary>
        /// Sets whether the first interface's static address fields can be edited, based on its
        /// DHCP setting. It reads _model.Config.BlockEth without a null check, so both must exist
        /// when it is called.
        /// </summary>
        private void OnDhcpChanged()
        {
            // Only the value 1 counts as DHCP on. Any other value enables all four fields.
            if (_model.Config.BlockEth.DhcpEnable == 1)
            {
                // For an STERR_ET_10 device with DHCP on, the fields keep whatever enabled state
                // they already had.
                if (_model.Typ != MirevelDeviceTyp.STERR_ET_10)
                {
                    _textBoxEthernet_LocalIp.IsEnabled  = false;
                    _textBoxEthernet_Mask.IsEnabled     = false;
                    _textBoxEthernet_Gateway.IsEnabled  = false;
                    _textBoxEthernet_Dns.IsEnabled      = false;
                }
            }
            else
            {
                _textBoxEthernet_LocalIp.IsEnabled  = true;
                _textBoxEthernet_Mask.IsEnabled     = true;
                _textBoxEthernet_Gateway.IsEnabled  = true;
                _textBoxEthernet_Dns.IsEnabled      = true;
            }
      }
        /// <summary>
        /// Same rule as OnDhcpChanged, applied to BlockEth2 and the second interface's text boxes.
        /// </summary>
        private void OnDhcpChanged2()
        {
            if (_model.Config.BlockEth2.DhcpEnable == 1)
            {
                if (_model.Typ != MirevelDeviceTyp.STERR_ET_10)
                {
                _textBoxEthernet2_LocalIp.IsEnabled  = false;
                _textBoxEthernet2_Mask.IsEnabled     = false;
                _textBoxEthernet2_Gateway.IsEnabled  = false;
                _textBoxEthernet2_Dns.IsEnabled      = false;
                }
            }
            else
            {
                _textBoxEthernet2_LocalIp.IsEnabled  = true;
                _textBoxEthernet2_Mask.IsEnabled     = true;
                _textBoxEthernet2_Gateway.IsEnabled  = true;
                _textBoxEthernet2_Dns.IsEnabled      = true;
            }
      }

        /// <summary>
        /// Enables the login and password boxes according to the protocol chosen in BlockMi. It
        /// reads _model without a null check.
        /// </summary>
        private void OnTcpIpProtChanged()
        {
            switch (_model.Config.BlockMi.Proto)
            {
                // PLEN_WEB_USER needs both login and password.
                case MirevelProto.PLEN_WEB_USER:
                    _textBoxTcpIp_ProtLogin.IsEnabled = true;
                    _textBoxTcpIp_ProtPass.IsEnabled  = true;
                    break;

                // PLEN_WEB_USER_H uses only the password, so login stays disabled. Any other
                // protocol disables both boxes.
                case MirevelProto.PLEN_WEB_USER_H:
                    _textBoxTcpIp_ProtLogin.IsEnabled = false;
                    _textBoxTcpIp_ProtPass.IsEnabled = true;
                    break;

                default:
                    _textBoxTcpIp_ProtLogin.IsEnabled = false;
                    _textBoxTcpIp_ProtPass.IsEnabled = false;
                    break;
            }
        }

        /// <summary>
        /// Moves focus between the text boxes found in _stiPropViewModelColl, in collection order,
        /// and wraps around at both ends. Up goes to the previous box, while Down, Return and Tab
        /// go to the next one. Items whose Content is not a TextBox are ignored.
        /// </summary>
        private void OnTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox tempTextBox = sender as TextBox;
            TextBox tempTextBoxUp1   = null;
            TextBox tempTextBoxUp2   = null;
            TextBox tempTextBoxDown1 = null;
            TextBox tempTextBoxDown2 = null;
            TextBox tempTextBoxLast  = null;

            if (tempTextBox != null)
            {
                // A single pass collects the following. Down2 is the first box, Last is the final
                // box, Up2 is the box just before the sender, and Down1 is the box just after it.
                // Example with boxes A, B, C and the sender B: Up2 is A and Down1 is C.
                foreach (ConfgListItem tempListItem in _stiPropViewModelColl)
                {
                    TextBox tempTextBox2 = tempListItem.Content as TextBox;
                    if (tempTextBox2 != null)
                    {
                        // The first text box is kept as the wrap-around target for moving down
                        // from the last box.
                        if (tempTextBoxDown2 == null)
                            tempTextBoxDown2 = tempTextBox2;
                        tempTextBoxLast = tempTextBox2;

                        // Up1 only records that the sender has been passed. Boxes before it keep
                        // overwriting Up2, and the first box after it fills Down1.
                        if (tempTextBox2 == tempTextBox)
                        {
                            tempTextBoxUp1 = tempTextBox2;
                        }
                        else if (tempTextBoxUp1 == null)
                        {
                            tempTextBoxUp2 = tempTextBox2;
                        }
                        else if (tempTextBoxDown1 == null)
                        {
                            tempTextBoxDown1 = tempTextBox2;
                        }
                    }
                }

                TextBox tempTextBoxNext = null;
                // With the sender A in A, B, C, Up2 stays null, so Up wraps to C. If the sender is
                // not in the collection, Up2 ends as the last box.
                if (e.Key == Key.Up)
                {
                    tempTextBoxNext = (tempTextBoxUp2   != null) ? tempTextBoxUp2 : tempTextBoxLast;
                }
                else if ((e.Key == Key.Down) || (e.Key == Key.Return) || (e.Key == Key.Tab))
                {
                    // With the sender C, Down1 stays null, so the move wraps to A.
                    tempTextBoxNext = (tempTextBoxDown1 != null) ? tempTextBoxDown1 : tempTextBoxDown2;
                }

                // With only one text box the target is the sender itself. The key is then left
                // unhandled, so its default behaviour still applies.
                if ((tempTextBoxNext != null) && (tempTextBoxNext != tempTextBox))
                {
                    // The target's text is selected, so typing replaces the whole value.
                    tempTextBoxNext.SelectAll();
                    tempTextBoxNext.Focus();
                    e.Handled = true;
                }
            }
        }
        
        private void TextBoxEthernet_Mask_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox tempTextBox = sender as TextBox;
            
            if ((tempTextBox != null) && (tempTextBox.Text == "0.0.0.0"))
            {
                tempTextBox.Text = "255.255.255.0";
            }
        }
        
        /// <summary>
        /// Copies both ISP entries' Login, Pass and Apn from BlockMi to BlockMi2. Both Isp arrays
        /// need at least two entries. If _model or either block is null, nothing happens.
        /// </summary>
        private void CopyMitoMi2()
        {
            if ((_model != null) && (_model.Config.BlockMi2 != null) && (_model.Config.BlockMi != null))
            {
                // Each field is assigned only when it differs, so IsDirty is set only if something
                // really changed. IsDirty is never cleared here.
                if (_model.Config.BlockMi2.Isp[0].Login != _model.Config.BlockMi.Isp[0].Login)
                {
                    _model.Config.BlockMi2.Isp[0].Login = _model.Config.BlockMi.Isp[0].Login;
                    _model.Config.BlockMi2.IsDirty      = true;
                }

                if (_model.Config.BlockMi2.Isp[0].Pass != _model.Config.BlockMi.Isp[0].Pass)
                {
                    _model.Config.BlockMi2.Isp[0].Pass = _model.Config.BlockMi.Isp[0].Pass;
                    _model.Config.BlockMi2.IsDirty = true;
                }
                
                if (_model.Config.BlockMi2.Isp[0].Apn != _model.Config.BlockMi.Isp[0].Apn)
                {
                    _model.Config.BlockMi2.Isp[0].Apn = _model.Config.BlockMi.Isp[0].Apn;
                    _model.Config.BlockMi2.IsDirty    = true;
                }
                
                if (_model.Config.BlockMi2.Isp[1].Login != _model.Config.BlockMi.Isp[1].Login)
                {
                    _model.Config.BlockMi2.Isp[1].Login = _model.Config.BlockMi.Isp[1].Login;
                    _model.Config.BlockMi2.IsDirty      = true;
                }
                
                if (_model.Config.BlockMi2.Isp[1].Pass != _model.Config.BlockMi.Isp[1].Pass)
                {
                    _model.Config.BlockMi2.Isp[1].Pass = _model.Config.BlockMi.Isp[1].Pass;
                    _model.Config.BlockMi2.IsDirty = true;
                }
                
                if (_model.Config.BlockMi2.Isp[1].Apn != _model.Config.BlockMi.Isp[1].Apn)
                {
                    _model.Config.BlockMi2.Isp[1].Apn = _model.Config.BlockMi.Isp[1].Apn;
                    _model.Config.BlockMi2.IsDirty    = true;
                }
            }
        }
    }   // public class NotifyConnectViewModel
}   // namespace SolteRex
