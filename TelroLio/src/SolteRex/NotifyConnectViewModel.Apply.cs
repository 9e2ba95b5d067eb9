/*
 * Rebuilds the bindable collection of setting rows for one device entry. Which rows appear depends
 * on the connection type held in _stiType, on the device type, and on capability flags in the
 * device configuration. ApplyViewModel stores its arguments in fields and relabels the address
 * rows according to DNS support. It then adds rows branch by branch, raising a property-change
 * notification for each one so bound controls reread their values. Helper calls such as
 * OnTcpIpProtChanged or OnDhcpChanged run only after the rows they work with have been added. The
 * finished collection's default view is grouped by Category, and the address and port settings are
 * then checked for duplicates.
 */
using System.Windows.Data;
using System.ComponentModel;
using System.Windows;


namespace SolteRex
{
    //-----------------------------------------------------------------------------

    public partial class NotifyConnectViewModel : ModuleNotifyBase
    {
        //-----------------------------------------------------------------------------
        // Отрисовка вкладки в главном окне + контроллы ввода
        //-----------------------------------------------------------------------------
        public void ApplyViewModel(int stiIndex, MirevelDeviceModel model, NotifyTyp notifyType, bool isSelected)
        {
            // The collection is emptied first so that rows from a previously shown connection type
            // never remain. Everything added below defines the new list, and the add order becomes
            // the display order inside each Category group. If _stiType matches no case of the
            // switch, the list stays empty. _stiType is read here but never assigned by this
            // method, so it must already hold the intended type before the call.
            _stiPropViewModelColl.Clear();

            //-----------------------------------------------------------------------------
            string domainName = Application.Current.FindResource("connDomainAddr").ToString();

            // From here on, _model and model are the same reference. The version checks further
            // down read model while the capability checks read _model, and both see the same
            // configuration.
            _stiIndex = stiIndex;
            _model = model;
            _notifyType = notifyType;
            _isSelected = isSelected;

            //-----------------------------------------------------------------------------
            bool isDnsSupported = false;

            // Only these six network-style types touch the address row labels. For any other type
            // the labels keep whatever name an earlier call left on them.
            if (_stiType == StiType.TcpIp ||
                _stiType == StiType.TcpIp_MinakGRpc ||
                _stiType == StiType.Ethernet ||
                _stiType == StiType.Ethernet_MinakGRpc ||
                _stiType == StiType.Ethernet_Wifi ||
                _stiType == StiType.Ethernet_GRpc)
            {
                // Either DNS block is enough: firmware support reported by BlockDns or by
                // BlockDns2 switches every address row to the domain label. A null block counts as
                // unsupported rather than being dereferenced.
                if ((((_model.Config.BlockDns != null) && (_model.Config.BlockDns.IsSupportedByFirmware)))
                    ||
                    (((_model.Config.BlockDns2 != null) && (_model.Config.BlockDns2.IsSupportedByFirmware))))
                {
                    // Each row is relabelled only if its field is not null. All six rows, for
                    // TcpIp, Ethernet and Ethernet2, get the same label whichever of the six types
                    // is active.
                    if (_listItem_textBoxTcpIp_Ip0 != null) { _listItem_textBoxTcpIp_Ip0.Name = domainName; }
                    if (_listItem_textBoxTcpIp_Ip1 != null) { _listItem_textBoxTcpIp_Ip1.Name = domainName; }

                    if (_listItem_textBoxEthernet_Ip0 != null) { _listItem_textBoxEthernet_Ip0.Name = domainName; }
                    if (_listItem_textBoxEthernet_Ip1 != null) { _listItem_textBoxEthernet_Ip1.Name = domainName; }

                    if (_listItem_textBoxEthernet2_Ip0 != null) { _listItem_textBoxEthernet2_Ip0.Name = domainName; }
                    if (_listItem_textBoxEthernet2_Ip1 != null) { _listItem_textBoxEthernet2_Ip1.Name = domainName; }

                    isDnsSupported = true;
                }
                else
                {
                    // Without DNS support the labels are set to the fixed "IP Адрес" text. This
                    // also undoes a domain label left by an earlier call made with a DNS-capable
                    // model.
                    if (_listItem_textBoxTcpIp_Ip0 != null) { _listItem_textBoxTcpIp_Ip0.Name = "IP Адрес"; }
                    if (_listItem_textBoxTcpIp_Ip1 != null) { _listItem_textBoxTcpIp_Ip1.Name = "IP Адрес"; }

                    if (_listItem_textBoxEthernet_Ip0 != null) { _listItem_textBoxEthernet_Ip0.Name = "IP Адрес"; }
                    if (_listItem_textBoxEthernet_Ip1 != null) { _listItem_textBoxEthernet_Ip1.Name = "IP Адрес"; }

                    if (_listItem_textBoxEthernet2_Ip0 != null) { _listItem_textBoxEthernet2_Ip0.Name = "IP Адрес"; }
                    if (_listItem_textBoxEthernet2_Ip1 != null) { _listItem_textBoxEthernet2_Ip1.Name = "IP Адрес"; }
                }
            }
            //-----------------------------------------------------------------------------
            switch (_stiType)
            {
                // For TcpIp, the first SIM's provider, login, password and APN controls are
                // enabled unconditionally whenever this type is applied. This happens even when
                // the device-type check below keeps those rows out of the list.
                case StiType.TcpIp:
                    _comboBoxTcpIp_Provider0.IsEnabled = true;
                    _textBoxTcpIp_Login0.IsEnabled = true;
                    _textBoxTcpIp_Pass0.IsEnabled = true;
                    _textBoxTcpIp_Apn0.IsEnabled = true;

                    // Two server entries, indexes 0 and 1, each get an address row plus a start
                    // and an end port row. They always come first, before any model-specific rows.
                    _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_Ip0);
                    OnPropertyChanged("TcpIp_Ip0");
                    _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_PortStart0);
                    OnPropertyChanged("TcpIp_PortStart0");
                    _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_PortEnd0);
                    OnPropertyChanged("TcpIp_PortEnd0");

                    _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_Ip1);
                    OnPropertyChanged("TcpIp_Ip1");
                    _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_PortStart1);
                    OnPropertyChanged("TcpIp_PortStart1");
                    _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_PortEnd1);
                    OnPropertyChanged("TcpIp_PortEnd1");
                    //-----------------------------
                    if (_model.Typ != MirevelDeviceTyp.Burevestnik_GRPC)
                    {
                        // Burevestnik_GRPC devices skip the first SIM's provider, login, password
                        // and APN rows. Every other device type shows them.
                        _stiPropViewModelColl.Add(_listItem_comboBoxTcpIp_Provider0);
                        OnPropertyChanged("TcpIp_Provider0");
                        _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_Login0);
                        OnPropertyChanged("TcpIp_Login0");
                        _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_Pass0);
                        OnPropertyChanged("TcpIp_Pass0");
                        _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_Apn0);
                        OnPropertyChanged("TcpIp_Apn0");
                    }
                    //-----------------------------
                    if ((_model.Config.BlockSti != null) && (_model.Config.BlockSti.IsSelfNumberSupported))
                    {
                        // The self-number USSD row appears only when BlockSti exists and reports
                        // support. Its state helper is called only in that case, after the row is
                        // already in the list.
                        _stiPropViewModelColl.Add(_listItem_gridTcpIp_SelfNumberUssd0);
                        OnPropertyChanged("TcpIp_SelfNumberUssd0");
                        UpdateSelfNumberUssd0State();
                    }

                    // The balance group (USSD request, threshold, prefix and minus rows) is gated
                    // on BlockStrings, not BlockSti. A device can therefore show the self-number
                    // row without the balance rows, or the reverse.
                    if ((_model.Config.BlockStrings != null) && (_model.Config.BlockStrings.IsBalancePrefixSupported))
                    {
                        _stiPropViewModelColl.Add(_listItem_gridTcpIp_BalanceUssd0);
                        OnPropertyChanged("TcpIp_BalanceUssd0");
                        UpdateBalanceUssd0State();

                        _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_BalanceThreshold0);
                        OnPropertyChanged("TcpIp_BalanceThreshold0");
                        _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_BalancePrefix0);
                        OnPropertyChanged("TcpIp_BalancePrefix0");
                        _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_BalanceMinus0);
                        OnPropertyChanged("TcpIp_BalanceMinus0");
                    }
                    //-----------------------------
                    if (_model.Typ != MirevelDeviceTyp.MayakMini)
                    {
                        // Every second-SIM row is skipped for MayakMini, including that SIM's own
                        // self-number and balance rows.
                        _stiPropViewModelColl.Add(_listItem_comboBoxTcpIp_Provider1);
                        OnPropertyChanged("TcpIp_Provider1");
                        _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_Login1);
                        OnPropertyChanged("TcpIp_Login1");
                        _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_Pass1);
                        OnPropertyChanged("TcpIp_Pass1");
                        _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_Apn1);
                        OnPropertyChanged("TcpIp_Apn1");

                        // The second SIM's self-number and balance rows repeat the first SIM's
                        // capability checks, so the two SIMs always agree on which of these rows
                        // exist.
                        if ((_model.Config.BlockSti != null) && (_model.Config.BlockSti.IsSelfNumberSupported))
                        {
                            _stiPropViewModelColl.Add(_listItem_gridTcpIp_SelfNumberUssd1);
                            OnPropertyChanged("TcpIp_SelfNumberUssd1");
                            UpdateSelfNumberUssd1State();
                        }

                        if ((_model.Config.BlockStrings != null) && (_model.Config.BlockStrings.IsBalancePrefixSupported))
                        {
                            _stiPropViewModelColl.Add(_listItem_gridTcpIp_BalanceUssd1);
                            OnPropertyChanged("TcpIp_BalanceUssd1");
                            UpdateBalanceUssd1State();

                            _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_BalanceThreshold1);
                            OnPropertyChanged("TcpIp_BalanceThreshold1");
                            _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_BalancePrefix1);
                            OnPropertyChanged("TcpIp_BalancePrefix1");
                            _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_BalanceMinus1);
                            OnPropertyChanged("TcpIp_BalanceMinus1");
                        }
                    }
                    //-----------------------------
                    if ((_model.Typ != MirevelDeviceTyp.FrknVista3G)
                       && (_model.Typ != MirevelDeviceTyp.Averest_GPS_GPRS_3G)
                       && (_model.Typ != MirevelDeviceTyp.Burevestnik_GRPC))
                    {
                        // The three device types that receive the protocol rows at the end of this
                        // case are also the ones excluded from the time row.
                        _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_Time);
                        OnPropertyChanged("TcpIp_Time");
                    }
                    //-----------------------------
                    if ((_model.Typ != MirevelDeviceTyp.RadioTrack)
                        && (_model.Typ != MirevelDeviceTyp.FrknTechnoline)
                        && (_model.Typ != MirevelDeviceTyp.Mayak)
                        && (_model.Typ != MirevelDeviceTyp.FrknVista3G)
                        && (_model.Typ != MirevelDeviceTyp.Averest_GPS_GPRS_3G)
                        && (_model.Typ != MirevelDeviceTyp.Burevestnik_GRPC))
                    {
                        // The CtlSuppres row is hidden for six device types: the three 3G/GRPC
                        // types plus RadioTrack, FrknTechnoline and Mayak.
                        _stiPropViewModelColl.Add(_listItem_comboBoxTcpIp_CtlSuppres);
                        OnPropertyChanged("TcpIp_CtlSuppres");
                    }
                    //-----------------------------
                    if ((_model.Typ != MirevelDeviceTyp.Drozd)
                        && (_model.Typ != MirevelDeviceTyp.FrknVista3G)
                        && (_model.Typ != MirevelDeviceTyp.Averest_GPS_GPRS_3G)
                        && (_model.Typ != MirevelDeviceTyp.Burevestnik_GRPC))
                    {
                        // ReturnTime is hidden for Drozd and the three 3G/GRPC types. FrknVista3G
                        // and Averest_GPS_GPRS_3G get the alternative ReturnTime2 row instead, so
                        // Drozd and Burevestnik_GRPC end up with neither return time row.
                        _stiPropViewModelColl.Add(_listItem_comboBoxTcpIp_ReturnTime);
                        OnPropertyChanged("TcpIp_ReturnTime");
                    }
                    //-----------------------------
                    if ((_model.Typ == MirevelDeviceTyp.FrknVista3G)
                        || (_model.Typ == MirevelDeviceTyp.Averest_GPS_GPRS_3G))
                    {
                        _stiPropViewModelColl.Add(_listItem_comboBoxTcpIp_ReturnTime2);
                        OnPropertyChanged("TcpIp_ReturnTime");
                    }
                    //-----------------------------
                    if ((_model.Typ == MirevelDeviceTyp.FrknVista3G)
                        || (_model.Typ == MirevelDeviceTyp.Averest_GPS_GPRS_3G)
                        || (_model.Typ == MirevelDeviceTyp.Burevestnik_GRPC))
                    {
                        // needVisible controls the event-registration row. For FrknVista3G it is
                        // set unless the version is known and IsVerBelow(1, 6, 2) returns true, so
                        // an unknown version shows the row. Averest_GPS_GPRS_3G follows the same
                        // rule with the threshold 0, 0, 2, and Burevestnik_GRPC always shows the
                        // row.
                        bool needVisible = false;

                        if (model.Typ == MirevelDeviceTyp.FrknVista3G)
                        {
                            // For example, a FrknVista3G with a known version for which
                            // IsVerBelow(1, 6, 2) is false passes the second test and shows the
                            // row. One with a known version for which it is true leaves
                            // needVisible false.
                            if ((model.Config.BlockSti.IsVerKnown() == false)
                                ||
                                (model.Config.BlockSti.IsVerBelow(1, 6, 2) == false))
                            {
                                needVisible = true;
                            }
                        }

                        if (model.Typ == MirevelDeviceTyp.Averest_GPS_GPRS_3G)
                        {
                            if ((model.Config.BlockSti.IsVerKnown() == false)
                                ||
                                (model.Config.BlockSti.IsVerBelow(0, 0, 2) == false))
                            {
                                needVisible = true;
                            }
                        }

                        if (model.Typ == MirevelDeviceTyp.Burevestnik_GRPC)
                        {
                            // Burevestnik_GRPC needs no version check; it always gets the row.
                            needVisible = true;
                        }
                        //-----------------------------
                        if (needVisible)
                        {
                            // When needVisible is false the row is simply absent from the list;
                            // nothing is hidden or disabled in its place.
                            _stiPropViewModelColl.Add(_listItem_comboBoxTcpIp_EventReg);
                            OnPropertyChanged("TcpIp_EventReg");
                        }

                        //-------------------
                        bool needVisible2 = false;

                        // needVisible2 uses the same pattern with a lower threshold for
                        // FrknVista3G: 1, 5, 3 instead of 1, 6, 2. A known version for which
                        // IsVerBelow(1, 6, 2) is true but IsVerBelow(1, 5, 3) is false therefore
                        // gets the extra protocol option without the event-registration row.
                        // Averest_GPS_GPRS_3G uses 0, 0, 2 in both checks, so its two flags always
                        // agree.
                        if (model.Typ == MirevelDeviceTyp.FrknVista3G)
                        {
                            if ((model.Config.BlockSti.IsVerKnown() == false)
                                ||
                                (model.Config.BlockSti.IsVerBelow(1, 5, 3) == false))
                            {
                                needVisible2 = true;
                            }
                        }

                        if (model.Typ == MirevelDeviceTyp.Averest_GPS_GPRS_3G)
                        {
                            if ((model.Config.BlockSti.IsVerKnown() == false)
                                ||
                                (model.Config.BlockSti.IsVerBelow(0, 0, 2) == false))
                            {
                                needVisible2 = true;
                            }
                        }

                        if (model.Typ == MirevelDeviceTyp.Burevestnik_GRPC)
                        {
                            needVisible2 = true;
                        }

                        //-------------------
                        if ((_wialonVisibility == WialonVisibility.Unknown)
                            ||
                            ((_wialonVisibility == WialonVisibility.InVisible)
                             && (needVisible2 == true))
                            ||
                            ((_wialonVisibility == WialonVisibility.Visible)
                             && (needVisible2 == false)))
                        {
                            // The protocol combo items are rebuilt only when the cached
                            // _wialonVisibility is Unknown or disagrees with needVisible2. On a
                            // first call with needVisible2 true, the state is Unknown, so three
                            // items are built and Visible is cached. A later call with true again
                            // skips the rebuild and leaves the existing items in place. A call
                            // with false clears the list back to two items and caches InVisible.
                            _comboBoxTcpIp_Prot.Items.Clear();
                            // This order fixes the item indexes: the fixed text entry at 0, Wialon
                            // at 1, and Wialon2 at 2 when it is present.
                            _comboBoxTcpIp_Prot.Items.Add("MIRAGE Drive");
                            _comboBoxTcpIp_Prot.Items.Add(MirevelProto.Wialon.ToText());

                            if (needVisible2)
                            {
                                _comboBoxTcpIp_Prot.Items.Add(MirevelProto.Wialon2.ToText());
                                _wialonVisibility = WialonVisibility.Visible;
                            }
                            else
                            {
                                _wialonVisibility = WialonVisibility.InVisible;
                            }
                        }

                        // The protocol, login and password rows are added for all three device
                        // types whatever needVisible2 is; only the combo's item list differs.
                        _stiPropViewModelColl.Add(_listItem_comboBoxTcpIp_Prot);
                        OnPropertyChanged("TcpIp_Prot");
                        _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_ProtLogin);
                        OnPropertyChanged("TcpIp_ProtLogin");
                        _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_ProtPass);
                        OnPropertyChanged("TcpIp_ProtPass");

                        // OnTcpIpProtChanged runs last in this block, once the protocol rows are
                        // in the collection and the combo's item list is final.
                        OnTcpIpProtChanged();
                    }

                    break;
                // TcpIp_MinakGRpc reuses the same server address and port row objects as TcpIp, so
                // the relabelling above applies to them too. Here, though, the notifications use
                // the TcpIp2_ property names.
                case StiType.TcpIp_MinakGRpc:
                    _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_Ip0);
                    OnPropertyChanged("TcpIp2_Ip0");
                    _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_PortStart0);
                    OnPropertyChanged("TcpIp2_PortStart0");
                    _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_PortEnd0);
                    OnPropertyChanged("TcpIp2_PortEnd0");

                    _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_Ip1);
                    OnPropertyChanged("TcpIp2_Ip1");
                    _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_PortStart1);
                    OnPropertyChanged("TcpIp2_PortStart1");
                    _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_PortEnd1);
                    OnPropertyChanged("TcpIp2_PortEnd1");
                    //-----------------------------
                    if ((_model.Typ == MirevelDeviceTyp.MinakGRPC_RMg323217)
                        || (_model.Typ == MirevelDeviceTyp.MinakGRPC_PM350223))
                    {
                        // Only the two listed Minak models get login, password, APN and balance
                        // USSD rows. Unlike TcpIp, no provider row is added, and the balance row
                        // is not gated on BlockStrings.
                        _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_Login0);
                        OnPropertyChanged("TcpIp_Login0");
                        _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_Pass0);
                        OnPropertyChanged("TcpIp_Pass0");
                        _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_Apn0);
                        OnPropertyChanged("TcpIp_Apn0");

                        _stiPropViewModelColl.Add(_listItem_gridTcpIp_BalanceUssd0);
                        OnPropertyChanged("TcpIp_BalanceUssd0");
                        UpdateBalanceUssd0State();
                    }
                    //-----------------------------
                    _stiPropViewModelColl.Add(_listItem_textBoxTcpIp_Time);
                    // The time row object is the same one TcpIp uses. In this case it is added on
                    // every call, as the last row.
                    OnPropertyChanged("TcpIp2_Time");
                    //-----------------------------
                    break;
                // Mars uses its own rows: two server addresses but a single start and end port
                // pair shared by both.
                case StiType.Mars:
                    _stiPropViewModelColl.Add(_listItem_textBoxTcpIpMars_Ip0);
                    OnPropertyChanged("TcpIpMars_Ip0");
                    _stiPropViewModelColl.Add(_listItem_textBoxTcpIpMars_Ip1);
                    OnPropertyChanged("TcpIpMars_Ip1");

                    _stiPropViewModelColl.Add(_listItem_textBoxTcpIpMars_PortStart);
                    OnPropertyChanged("TcpIpMars_PortStart");
                    _stiPropViewModelColl.Add(_listItem_textBoxTcpIpMars_PortEnd);
                    OnPropertyChanged("TcpIpMars_PortEnd");
                    //-----------------------------
                    if ((_model.Typ != MirevelDeviceTyp.Fora14GT260RZ420)
                        && (_model.Typ != MirevelDeviceTyp.Fora2))
                    {
                        // Fora14GT260RZ420 and Fora2 get no first provider row. Login, password
                        // and APN for the first SIM are still added for every Mars device.
                        _stiPropViewModelColl.Add(_listItem_comboBoxTcpIpMars_Provider0);
                        OnPropertyChanged("TcpIpMars_Provider0");
                    }

                    _stiPropViewModelColl.Add(_listItem_textBoxTcpIpMars_Login0);
                    OnPropertyChanged("TcpIpMars_Login0");
                    _stiPropViewModelColl.Add(_listItem_textBoxTcpIpMars_Pass0);
                    OnPropertyChanged("TcpIpMars_Pass0");
                    _stiPropViewModelColl.Add(_listItem_textBoxTcpIpMars_Apn0);
                    OnPropertyChanged("TcpIpMars_Apn0");


                    // Second-SIM rows are limited to these five Fora models. Within them, Fora2
                    // again gets no provider row.
                    if ((_model.Typ == MirevelDeviceTyp.Fora3G500RZ)
                        || (_model.Typ == MirevelDeviceTyp.Fora2)
                        || (_model.Typ == MirevelDeviceTyp.Fora14GT240RZ420)
                        || (_model.Typ == MirevelDeviceTyp.Fora14GT180RZ420)
                        || (_model.Typ == MirevelDeviceTyp.Fora14GT240RZ)
                        )
                    {
                        if (_model.Typ != MirevelDeviceTyp.Fora2)
                        {
                            _stiPropViewModelColl.Add(_listItem_comboBoxTcpIpMars_Provider1);
                            OnPropertyChanged("TcpIpMars_Provider1");
                        }

                        _stiPropViewModelColl.Add(_listItem_textBoxTcpIpMars_Login1);
                        OnPropertyChanged("TcpIpMars_Login1");
                        _stiPropViewModelColl.Add(_listItem_textBoxTcpIpMars_Pass1);
                        OnPropertyChanged("TcpIpMars_Pass1");
                        _stiPropViewModelColl.Add(_listItem_textBoxTcpIpMars_Apn1);
                        OnPropertyChanged("TcpIpMars_Apn1");
                    }
                    //-----------------------------
                    break;
                case StiType.Data:

                    if ((_model.Typ != MirevelDeviceTyp.FrknVista3G)
                        && (_model.Typ != MirevelDeviceTyp.Averest_GPS_GPRS_3G)
                        && (_model.Typ != MirevelDeviceTyp.Burevestnik_GRPC))
                    {
                        // The Data case applies two independent filters. The protocol and phone
                        // rows skip the three 3G/GRPC types, while the incoming-phone rows below
                        // use an allow list, so a device can show both sets, one, or neither.
                        _stiPropViewModelColl.Add(_listItem_comboBoxData_Proto);
                        OnPropertyChanged("Data_Proto");
                        _stiPropViewModelColl.Add(_listItem_textBoxData_Phone00);
                        OnPropertyChanged("Data_Phone00");
                        _stiPropViewModelColl.Add(_listItem_textBoxData_Phone01);
                        OnPropertyChanged("Data_Phone01");
                        //-----------------------------
                        if (_model.Typ != MirevelDeviceTyp.MayakMini)
                        {
                            // MayakMini gets only the first phone pair, matching its single-SIM
                            // handling in the other cases.
                            _stiPropViewModelColl.Add(_listItem_textBoxData_Phone10);
                            OnPropertyChanged("Data_Phone10");
                            _stiPropViewModelColl.Add(_listItem_textBoxData_Phone11);
                            OnPropertyChanged("Data_Phone11");
                        }
                    }
                    //-----------------------------
                    if ((_model.Typ == MirevelDeviceTyp.Sentry) 
                        || (_model.Typ == MirevelDeviceTyp.RadioTrack2)
                        || (_model.Typ == MirevelDeviceTyp.Bird)
                        || (_model.Typ == MirevelDeviceTyp.Shpion)
                        || (_model.Typ == MirevelDeviceTyp.Shpion2) 
                        || (_model.Typ == MirevelDeviceTyp.Garant)
                        || (_model.Typ == MirevelDeviceTyp.Vigilant)
                        || (_model.Typ == MirevelDeviceTyp.Vigilant_Firef)
                        || (_model.Typ == MirevelDeviceTyp.Frk)
                        || (_model.Typ == MirevelDeviceTyp.Megafon)
                        || (_model.Typ == MirevelDeviceTyp.Mayak2)
                        || (_model.Typ == MirevelDeviceTyp.FrknVista)
                        || (_model.Typ == MirevelDeviceTyp.UMKA)
                        || (_model.Typ == MirevelDeviceTyp.UMKAv2)
                        || (_model.Typ == MirevelDeviceTyp.Guard)
                        || (_model.Typ == MirevelDeviceTyp.Raven)
                        || (_model.Typ == MirevelDeviceTyp.Mstar)
                        || (_model.Typ == MirevelDeviceTyp.Haven)
                        || (_model.Typ == MirevelDeviceTyp.Havn)
                        || (_model.Typ == MirevelDeviceTyp.Haven2)
                        || (_model.Typ == MirevelDeviceTyp.Fenix)
                        || (_model.Typ == MirevelDeviceTyp.Fenix_Firef)
                        || (_model.Typ == MirevelDeviceTyp.Fortpost)
                        || (_model.Typ == MirevelDeviceTyp.FrknTechnoline)
                        || (_model.Typ == MirevelDeviceTyp.Mayak)
                        )
                    {
                        // Incoming phone rows are added only for device types on the allow list
                        // above. Any type missing from it never shows them for this connection
                        // type.
                        _stiPropViewModelColl.Add(_listItem_textBoxData_PhoneIncoming0);
                        OnPropertyChanged("Data_PhoneIncoming0");
                        _stiPropViewModelColl.Add(_listItem_textBoxData_PhoneIncoming1);
                        OnPropertyChanged("Data_PhoneIncoming1");
                    }

                    break;
                // For Sms, the three 3G/GRPC types always get both user phone rows. All other
                // types get the standard phone rows, with the second one dropped for MayakMini.
                case StiType.Sms:
                    //-----------------------------
                    if ((_model.Typ == MirevelDeviceTyp.FrknVista3G)
                        || (_model.Typ == MirevelDeviceTyp.Averest_GPS_GPRS_3G)
                        || (_model.Typ == MirevelDeviceTyp.Burevestnik_GRPC))
                    {
                        _stiPropViewModelColl.Add(_listItem_textBoxSms_UserPhone0);
                        OnPropertyChanged("Sms_UserPhone0");
                        _stiPropViewModelColl.Add(_listItem_textBoxSms_UserPhone1);
                        OnPropertyChanged("Sms_UserPhone1");
                    }
                    else
                    {
                        _stiPropViewModelColl.Add(_listItem_textBoxSms_Phone0);
                        OnPropertyChanged("Sms_Phone0");

                        if (_model.Typ != MirevelDeviceTyp.MayakMini)
                        {
                            _stiPropViewModelColl.Add(_listItem_textBoxSms_Phone1);
                            OnPropertyChanged("Sms_Phone1");
                        }
                    }

                    break;
                // For Voice, both phone pairs follow the same MayakMini rule as Data, and the time
                // combo is hidden for the three 3G/GRPC types.
                case StiType.Voice:
                    _stiPropViewModelColl.Add(_listItem_textBoxVoice_Phone00);
                    OnPropertyChanged("Voice_Phone00");
                    _stiPropViewModelColl.Add(_listItem_textBoxVoice_Phone01);
                    OnPropertyChanged("Voice_Phone01");
                    //-----------------------------
                    if (_model.Typ != MirevelDeviceTyp.MayakMini)
                    {
                        _stiPropViewModelColl.Add(_listItem_textBoxVoice_Phone10);
                        OnPropertyChanged("Voice_Phone10");
                        _stiPropViewModelColl.Add(_listItem_textBoxVoice_Phone11);
                        OnPropertyChanged("Voice_Phone11");
                    }
                    //-----------------------------
                    if ((_model.Typ != MirevelDeviceTyp.FrknVista3G)
                        && (_model.Typ != MirevelDeviceTyp.Averest_GPS_GPRS_3G)
                        && (_model.Typ != MirevelDeviceTyp.Burevestnik_GRPC))
                    {
                        _stiPropViewModelColl.Add(_listItem_comboBoxVoice_Time);
                        OnPropertyChanged("Voice_Time");
                    }

                    break;
                // Ethernet and Ethernet_Wifi share one case. The SSID and password rows, added
                // after MAC, are the only difference.
                case StiType.Ethernet:
                case StiType.Ethernet_Wifi:
                    
                    _stiPropViewModelColl.Add(_listItem_textBoxEthernet_Ip0);
                    OnPropertyChanged("Ethernet_Ip0");
                    _stiPropViewModelColl.Add(_listItem_textBoxEthernet_PortStart0);
                    OnPropertyChanged("Ethernet_PortStart0");
                    _stiPropViewModelColl.Add(_listItem_textBoxEthernet_PortEnd0);
                    OnPropertyChanged("Ethernet_PortEnd0");

                    _stiPropViewModelColl.Add(_listItem_textBoxEthernet_Ip1);
                    OnPropertyChanged("Ethernet_Ip1");
                    _stiPropViewModelColl.Add(_listItem_textBoxEthernet_PortStart1);
                    OnPropertyChanged("Ethernet_PortStart1");
                    _stiPropViewModelColl.Add(_listItem_textBoxEthernet_PortEnd1);
                    OnPropertyChanged("Ethernet_PortEnd1");
                    //-----------------------------
                    bool isDhcpSupported = false;
                    // The DHCP row is shown only when BlockEth exists and reports DHCP support; a
                    // null BlockEth hides it rather than throwing.
                    if ((_model.Config.BlockEth != null) && (_model.Config.BlockEth.IsDhcpSupported == true))
                    {
                        isDhcpSupported = true;
                    }
                    //-----------------------------
                    if (isDhcpSupported)
                    {
                        _stiPropViewModelColl.Add(_listItem_comboBoxEthernet_Dhcp);
                        OnPropertyChanged("Ethernet_Dhcp");
                    }
                    //-----------------------------
                    _stiPropViewModelColl.Add(_listItem_textBoxEthernet_LocalIp);
                    // The local address, mask and gateway rows sit outside the isDhcpSupported
                    // check, so they are added whether or not the DHCP row is.
                    OnPropertyChanged("Ethernet_LocalIp");
                    _stiPropViewModelColl.Add(_listItem_textBoxEthernet_Mask);
                    OnPropertyChanged("Ethernet_Mask");
                    _stiPropViewModelColl.Add(_listItem_textBoxEthernet_Gateway);
                    OnPropertyChanged("Ethernet_Gateway");

                    // The DNS row depends on the DNS firmware flags computed before the switch,
                    // not on BlockEth.
                    if (isDnsSupported)
                    {
                        _stiPropViewModelColl.Add(_listItem_textBoxEthernet_Dns);
                        OnPropertyChanged("Ethernet_Dns");
                    }

                    _stiPropViewModelColl.Add(_listItem_textBoxEthernet_Mac);
                    OnPropertyChanged("Ethernet_Mac");
                    //-----------------------------
                    if (_stiType == StiType.Ethernet_Wifi)
                    {
                        _stiPropViewModelColl.Add(_listItem_textBoxEthernetWifi_Ssid);
                        OnPropertyChanged("EthernetWifi_Ssid");
                        _stiPropViewModelColl.Add(_listItem_gridEthernetWifi_Pass);
                        OnPropertyChanged("EthernetWifi_Pass");
                    }
                    //-----------------------------
                    OnDhcpChanged();

                    // The time row is added last for both Ethernet types.
                    _stiPropViewModelColl.Add(_listItem_textBoxEthernet_Time);
                    OnPropertyChanged("Ethernet_Time");

                    break;
                // Ethernet_MinakGRpc and Ethernet_GRpc share the Ethernet2 address and port rows.
                // Only Ethernet_GRpc can add the local-network rows.
                case StiType.Ethernet_MinakGRpc:
                case StiType.Ethernet_GRpc:

                    _stiPropViewModelColl.Add(_listItem_textBoxEthernet2_Ip0);
                    OnPropertyChanged("Ethernet2_Ip0");
                    _stiPropViewModelColl.Add(_listItem_textBoxEthernet2_PortStart0);
                    OnPropertyChanged("Ethernet2_PortStart0");
                    _stiPropViewModelColl.Add(_listItem_textBoxEthernet2_PortEnd0);
                    OnPropertyChanged("Ethernet2_PortEnd0");

                    _stiPropViewModelColl.Add(_listItem_textBoxEthernet2_Ip1);
                    OnPropertyChanged("Ethernet2_Ip1");
                    _stiPropViewModelColl.Add(_listItem_textBoxEthernet2_PortStart1);
                    OnPropertyChanged("Ethernet2_PortStart1");
                    _stiPropViewModelColl.Add(_listItem_textBoxEthernet2_PortEnd1);
                    OnPropertyChanged("Ethernet2_PortEnd1");

                    if (_stiType == StiType.Ethernet_GRpc)
                    {
                        // The two Minak models get no DHCP, local-network or DNS rows, even on
                        // Ethernet_GRpc. OnDhcpChanged2 still runs for them.
                        if ((_model.Typ != MirevelDeviceTyp.MinakGRPC_RMg323217) 
                            && (_model.Typ != MirevelDeviceTyp.MinakGRPC_PM350223))
                        {
                            //-----------------------------
                            bool isDhcpSupported2 = false;
                            // On this path DHCP support is read from BlockEth2 rather than
                            // BlockEth; a null BlockEth2 hides the row.
                            if ((_model.Config.BlockEth2 != null) && (_model.Config.BlockEth2.IsDhcpSupported == true))
                            {
                                isDhcpSupported2 = true;
                            }
                            //-----------------------------
                            if (isDhcpSupported2)
                            {
                                _stiPropViewModelColl.Add(_listItem_comboBoxEthernet2_Dhcp);
                                OnPropertyChanged("Ethernet2_Dhcp");
                            }
                            //-----------------------------
                            _stiPropViewModelColl.Add(_listItem_textBoxEthernet2_LocalIp);
                            OnPropertyChanged("Ethernet2_LocalIp");
                            _stiPropViewModelColl.Add(_listItem_textBoxEthernet2_Mask);
                            OnPropertyChanged("Ethernet2_Mask");
                            _stiPropViewModelColl.Add(_listItem_textBoxEthernet2_Gateway);
                            OnPropertyChanged("Ethernet2_Gateway");

                            if (isDnsSupported)
                            {
                                _stiPropViewModelColl.Add(_listItem_textBoxEthernet2_Dns);
                                OnPropertyChanged("Ethernet2_Dns");
                            }
                        }
                        //-----------------------------
                        OnDhcpChanged2();
                    }

                    // The Ethernet2 time row is added last for both types in this case.
                    _stiPropViewModelColl.Add(_listItem_textBoxEthernet2_Time);
                    OnPropertyChanged("Ethernet2_Time");

                    break;
                // Telecom adds a fixed set of five rows with no device-type or capability checks.
                case StiType.Telecom:
                    _stiPropViewModelColl.Add(_listItem_comboBoxTelecom_Proto);
                    OnPropertyChanged("Telecom_Proto");
                    _stiPropViewModelColl.Add(_listItem_textBoxTelecom_ObjectId);
                    OnPropertyChanged("Telecom_ObjectId");
                    _stiPropViewModelColl.Add(_listItem_comboBoxTelecom_DtmfTime);
                    OnPropertyChanged("Telecom_DtmfTime");

                    _stiPropViewModelColl.Add(_listItem_textBoxTelecom_Phone0);
                    OnPropertyChanged("Telecom_Phone0");
                    _stiPropViewModelColl.Add(_listItem_textBoxTelecom_Phone1);
                    OnPropertyChanged("Telecom_Phone1");
                    break;
                // Tranzit adds two address and port triples plus a connection period row, again
                // without any checks.
                case StiType.Tranzit:
                    _stiPropViewModelColl.Add(_listItem_textBoxTranzit_Ip0);
                    OnPropertyChanged("Tranzit_Ip0");
                    _stiPropViewModelColl.Add(_listItem_textBoxTranzit_PortStart0);
                    OnPropertyChanged("Tranzit_PortStart0");
                    _stiPropViewModelColl.Add(_listItem_textBoxTranzit_PortEnd0);
                    OnPropertyChanged("Tranzit_PortEnd0");

                    _stiPropViewModelColl.Add(_listItem_textBoxTranzit_Ip1);
                    OnPropertyChanged("Tranzit_Ip1");
                    _stiPropViewModelColl.Add(_listItem_textBoxTranzit_PortStart1);
                    OnPropertyChanged("Tranzit_PortStart1");
                    _stiPropViewModelColl.Add(_listItem_textBoxTranzit_PortEnd1);
                    OnPropertyChanged("Tranzit_PortEnd1");

                    _stiPropViewModelColl.Add(_listItem_textBoxTranzit_ConnPeriod);
                    OnPropertyChanged("Tranzit_ConnPeriod");
                    break;
            }

            // GetDefaultView returns the view WPF keeps for this collection instance, so every
            // call works on the same view object.
            ICollectionView view = CollectionViewSource.GetDefaultView(_stiPropViewModelColl);
            if (view != null)
            {
                // Clearing the group descriptions first stops repeated calls from stacking extra
                // Category grouping levels onto that shared view.
                view.GroupDescriptions.Clear();
                // Rows are grouped by their Category property. Inside each group they keep the
                // order in which they were added above.
                view.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
            }
            //-----
            CheckIpPortSettingsForDuplicating(false);
            CheckIpPortSettingsForDuplicatingEthernet(false);
        }

        //-----------------------------------------------------------------------------
    }

    //-----------------------------------------------------------------------------

}
