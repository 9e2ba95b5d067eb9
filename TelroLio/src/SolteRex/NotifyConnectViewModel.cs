/*
 * Builds the editing rows of a connection settings screen for one channel type. Each row is a
 * ConfgListItem that pairs a category text and a field label with a WPF control. That control is
 * bound to a property of this view model, with the view model itself as the binding Source. The
 * constructor first reads the localized labels from application resources. A switch on the channel
 * type then creates text boxes, combo boxes and small two-column grids with an add or eye button,
 * and stores each finished row in its own field. The WialonVisibility field starts at Unknown
 * before the constructor body runs.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;

namespace SolteRex
{
    public partial class NotifyConnectViewModel : ModuleNotifyBase //ViewModel for Connection
    {
        /// <summary>
        /// Builds the editing rows for one channel type, chosen by stiType. Only the row fields of
        /// the matching switch branch are assigned. Every other row field stays null, so code that
        /// shows rows has to go by _stiType before it touches a field.
        /// </summary>
        public NotifyConnectViewModel(StiType stiType)
        {
            // The index starts at zero, and nothing else in this constructor changes it.
            _stiIndex = 0;
            // _stiType is stored before the switch runs. The switch and the Ethernet checks inside
            // it read this field rather than the parameter, so moving this assignment below them
            // would make every branch test the default value.
            _stiType = stiType;
            // No model is attached at construction. Every binding below uses this view model as
            // its Source, so property paths are resolved on this object and never on _model.
            _model = null;
            // The notification type is always Device here, whatever channel type was passed in.
            _notifyType = NotifyTyp.Device;
            // A new view model starts unselected.
            _isSelected = false;
            // The collection starts empty. The constructor stores each row in its own field and
            // adds none of them to this collection.
            _stiPropViewModelColl = new ObservableCollection<ConfgListItem>();
            // Application.FindResource throws when the key is missing, so each label key below
            // must exist in the application resources or the constructor fails here.
            string tcpip = Application.Current.FindResource("conn").ToString();
            // The start and end port labels are reused by every branch that builds a server group,
            // including TCP, Mars, Ethernet and transit.
            string port1 = Application.Current.FindResource("connPortStart").ToString();
            string port2 = Application.Current.FindResource("connPortEnd").ToString();
            // The two SIM labels are the category texts that split rows between the first and
            // second SIM card in the mobile, data, SMS and voice branches.
            string sim1 = Application.Current.FindResource("connSim1").ToString(); // SIM-карта 1
            string sim2 = Application.Current.FindResource("connSim2").ToString(); // SIM-карта 2
            string addr = Application.Current.FindResource("connAddr").ToString(); // "Адрес"
            // The provider label names the provider combo row. Its TT partner below becomes that
            // combo's tooltip rather than a row label.
            string provider = Application.Current.FindResource("connProvider").ToString();
            // Every lookup that ends in TT supplies a ToolTip value. None of them is used as a
            // category or field label.
            string providerTT = Application.Current.FindResource("connProviderTT").ToString();
            string login = Application.Current.FindResource("connLogin").ToString(); // "Логин"
            string pass = Application.Current.FindResource("connPass").ToString();
            string apn = Application.Current.FindResource("connApn").ToString(); // "Имя точки доступа"
            string ussdNumber = Application.Current.FindResource("connUssdSelfNumber").ToString(); //USSD-номер SIM-карты
            // This tooltip is set on both self-number text boxes, one for each SIM.
            string ussdNumberTT = Application.Current.FindResource("connUssdSelfNumberTT").ToString();
            // One tooltip text is shared by every add button in the USSD grids. The buttons differ
            // only by their click handlers.
            string ussdFill = Application.Current.FindResource("connUssdFill").ToString();
            string balanceUssdNumber = Application.Current.FindResource("connUssdBalance").ToString(); //USSD-номер для запроса баланса
            string balanceUssdNumberTT = Application.Current.FindResource("connUssdBalanceTT").ToString(); //USSD-номер для запроса баланса
            string balanceThreshold = Application.Current.FindResource("connBalanceThreshold").ToString(); //Порог рубления баланса в копейках
            string balanceThresholdTT = Application.Current.FindResource("connBalanceThresholdTT").ToString(); //Порог рубления баланса в копейках
            // The prefix and minus labels name two separate rows in each SIM group of the
            // LinkProperties branch.
            string balancePrefix = Application.Current.FindResource("connBalancePrefix").ToString(); //Префикс баланса
            string balancePrefixTT = Application.Current.FindResource("connBalancePrefixTT").ToString(); //Префикс баланса
            string balanceMinus = Application.Current.FindResource("connBalanceMinus").ToString(); //Минус
            // This category text is reused for the period rows and the on/off control rows in
            // several branches, so those rows share a category.
            string control = Application.Current.FindResource("connCtrl").ToString(); //Управление
            // period1 labels the period text boxes of the TCP, TCP2, Ethernet and Ethernet2
            // branches.
            string period1 = Application.Current.FindResource("connPeriodSec").ToString(); //Период передачи данных подключения (сек.)
            // period2 is used only by the voice branch, as the label of its interval combo.
            string period2 = Application.Current.FindResource("connPeriodMin").ToString(); //Период передачи данных подключения (мин.)
            // The same off and on string instances are added to several combos. SelectedItem is
            // compared by string value, so a bound property must return exactly these localized
            // texts.
            string off = Application.Current.FindResource("comboOff").ToString();
            string on = Application.Current.FindResource("comboOn").ToString();
            // tel is joined with " 1" or " 2" to label phone rows. For example, if the resource
            // text is "Phone", the labels become "Phone 1" and "Phone 2".
            string tel = Application.Current.FindResource("connTel").ToString();
            // These locals are overwritten for each new row. A control created earlier stays
            // reachable through the ConfgListItem that received it, and sometimes through a field
            // as well.
            TextBox textBox;
            ComboBox comboBox;
            // ethernet is assigned only inside the Ethernet branches, just before the adapter rows
            // that use it.
            string ethernet;
            // A channel type with no case below creates no rows, and all row fields stay null.
            switch (_stiType)
            {
                // This branch builds the largest set of rows: two server groups, a full group for
                // each of the two SIMs, the control rows and the connection protocol rows.
                case StiType.LinkProperties:
                    ////Соединение TCPIP 0
                    textBox = new TextBox();
                    // MaxLength only limits what the user types. Text set through the binding can
                    // be longer than this.
                    textBox.MaxLength = 63;
                    // The binding gives no Mode. TextBox.Text binds two-way by default and pushes
                    // to the source on LostFocus, so a typed value reaches the property only after
                    // focus leaves the box.
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIp_Ip0") { Source = this });
                    // The same PreviewKeyDown handler is attached to nearly every text box in this
                    // constructor. Preview events reach it before the box itself handles the key.
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    // The category text is the connection label followed by " 1", so the address
                    // and both port rows of the first server carry the same category text.
                    _listItem_textBoxTcpIp_Ip0 = new ConfgListItem(tcpip + " 1", addr, textBox);
                    textBox = new TextBox();
                    // Five characters are enough for a port number up to 65535.
                    textBox.MaxLength = 5;
                    // The start and end ports are bound to two separate properties. Each box holds
                    // at most five characters.
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIp_PortStart0") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    // The category matches the address row above, and only the field label
                    // changes, from address to start port.
                    _listItem_textBoxTcpIp_PortStart0 = new ConfgListItem(tcpip + " 1", port1, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 5;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIp_PortEnd0") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIp_PortEnd0 = new ConfgListItem(tcpip + " 1", port2, textBox);
                    //Соединение TCPIP 1
                    textBox = new TextBox();
                    // The second server group repeats the first, with the " 2" suffix and
                    // properties that end in 1.
                    textBox.MaxLength = 63;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIp_Ip1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIp_Ip1 = new ConfgListItem(tcpip + " 2", addr, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 5;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIp_PortStart1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIp_PortStart1 = new ConfgListItem(tcpip + " 2", port1, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 5;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIp_PortEnd1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIp_PortEnd1 = new ConfgListItem(tcpip + " 2", port2, textBox);

                    //SIM1
                    _comboBoxTcpIp_Provider0 = new ComboCellProvidersEdtbl();
                    // This is a custom control, so the two-way mode is set explicitly instead of
                    // relying on the default of its dependency property.
                    _comboBoxTcpIp_Provider0.SetBinding(ComboCellProvidersEdtbl.SelectedValueProperty, new Binding("TcpIp_Provider0") { Source = this, Mode = BindingMode.TwoWay });
                    // The tooltip is set directly on the custom combo, so hovering anywhere over
                    // the provider cell shows it.
                    _comboBoxTcpIp_Provider0.ToolTip = providerTT;
                    // The combo is stored in the _comboBoxTcpIp_Provider0 field as well as in its
                    // row, so the control stays reachable outside the row.
                    _listItem_comboBoxTcpIp_Provider0 = new ConfgListItem(sim1, provider, _comboBoxTcpIp_Provider0);
                    // The login, password and APN boxes of the first SIM are kept in fields. The
                    // matching boxes of the second SIM exist only inside their rows.
                    _textBoxTcpIp_Login0 = new TextBox();
                    // Login and password are limited to 15 typed characters, and the APN to 31.
                    _textBoxTcpIp_Login0.MaxLength = 15;
                    _textBoxTcpIp_Login0.SetBinding(TextBox.TextProperty, new Binding("TcpIp_Login0") { Source = this });
                    _textBoxTcpIp_Login0.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIp_Login0 = new ConfgListItem(sim1, login, _textBoxTcpIp_Login0);
                    _textBoxTcpIp_Pass0 = new TextBox();
                    _textBoxTcpIp_Pass0.MaxLength = 15;
                    _textBoxTcpIp_Pass0.SetBinding(TextBox.TextProperty, new Binding("TcpIp_Pass0") { Source = this });
                    _textBoxTcpIp_Pass0.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIp_Pass0 = new ConfgListItem(sim1, pass, _textBoxTcpIp_Pass0);
                    _textBoxTcpIp_Apn0 = new TextBox();
                    _textBoxTcpIp_Apn0.MaxLength = 31;
                    _textBoxTcpIp_Apn0.SetBinding(TextBox.TextProperty, new Binding("TcpIp_Apn0") { Source = this });
                    _textBoxTcpIp_Apn0.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIp_Apn0 = new ConfgListItem(sim1, apn, _textBoxTcpIp_Apn0);
                    // This grid puts the self-number text box next to a fixed-width add button.
                    // The whole grid becomes the row's control.
                    _gridSelfNumberUssd0 = new System.Windows.Controls.Grid();
                    _gridSelfNumberUssd0.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
                    _gridSelfNumberUssd0.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
                    // Column 0 is the only star column, so the 0.7 factor has no effect. It takes
                    // all the width the 25-pixel button column leaves over.
                    _gridSelfNumberUssd0.ColumnDefinitions[0].Width = new GridLength(0.7, GridUnitType.Star);
                    _gridSelfNumberUssd0.ColumnDefinitions[1].Width = new GridLength(25, GridUnitType.Pixel);
                    // The text box is kept in a field, but its button is only a local. After
                    // construction the button can be reached only through the grid's children.
                    _textBoxSelfNumberUssd0 = new TextBox();
                    _textBoxSelfNumberUssd0.MaxLength = 15;
                    _textBoxSelfNumberUssd0.SetBinding(TextBox.TextProperty, new Binding("TcpIp_SelfNumberUssd0") { Source = this });
                    _textBoxSelfNumberUssd0.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _textBoxSelfNumberUssd0.ToolTip = ussdNumberTT;
                    // The text box goes in column 0 and the add button in column 1. Swapping these
                    // puts both controls in the same cell.
                    _textBoxSelfNumberUssd0.SetValue(System.Windows.Controls.Grid.ColumnProperty, 0);
                    // A 4-pixel right margin keeps the text box from touching the button.
                    _textBoxSelfNumberUssd0.Margin = new Thickness(0, 0, 4, 0);
                    // Children are added text box first and button second. Placement comes from
                    // the Grid.Column values, not from the order in which children are added.
                    _gridSelfNumberUssd0.Children.Add(_textBoxSelfNumberUssd0);
                    System.Windows.Controls.Image imageSelfNumberUssd0 = new System.Windows.Controls.Image();
                    // The image is shared as a source only. Each button gets its own Image
                    // element, because one WPF element can have only one visual parent.
                    imageSelfNumberUssd0.Source = GuiImages.IconAdd.Source;
                    imageSelfNumberUssd0.Stretch = Stretch.None;
                    // The button is local. Its click handler is the only wiring it has to the rest
                    // of the view model.
                    System.Windows.Controls.Button buttonSelfNumberUssd0 = new System.Windows.Controls.Button();
                    buttonSelfNumberUssd0.SetValue(System.Windows.Controls.Grid.ColumnProperty, 1);
                    // Each SIM has its own click handler, so the button fills the box for that SIM
                    // only.
                    buttonSelfNumberUssd0.Click += Button_Plus_SelfNumberUssd0_Click;
                    buttonSelfNumberUssd0.Content = imageSelfNumberUssd0;
                    buttonSelfNumberUssd0.ToolTip = ussdFill;
                    _gridSelfNumberUssd0.Children.Add(buttonSelfNumberUssd0);
                    // The row receives the grid, not the text box, so whatever shows rows shows
                    // the box and the button together.
                    _listItem_gridTcpIp_SelfNumberUssd0 = new ConfgListItem(sim1, ussdNumber, _gridSelfNumberUssd0);
                    // The balance USSD grid has the same layout as the self-number grid: a star
                    // column for the text and a 25-pixel column for the add button.
                    _gridBalanceUssd0 = new System.Windows.Controls.Grid();
                    _gridBalanceUssd0.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
                    _gridBalanceUssd0.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
                    _gridBalanceUssd0.ColumnDefinitions[0].Width = new GridLength(0.7, GridUnitType.Star);
                    _gridBalanceUssd0.ColumnDefinitions[1].Width = new GridLength(25, GridUnitType.Pixel);
                    // This box is kept in _textBoxBalanceUssd0. The LinkProperties2 branch assigns
                    // a new box to the same field.
                    _textBoxBalanceUssd0 = new TextBox();
                    _textBoxBalanceUssd0.MaxLength = 15;
                    _textBoxBalanceUssd0.SetBinding(TextBox.TextProperty, new Binding("TcpIp_BalanceUssd0") { Source = this });
                    _textBoxBalanceUssd0.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _textBoxBalanceUssd0.ToolTip = balanceUssdNumberTT;
                    _textBoxBalanceUssd0.SetValue(System.Windows.Controls.Grid.ColumnProperty, 0);
                    _textBoxBalanceUssd0.Margin = new Thickness(0, 0, 4, 0);
                    _gridBalanceUssd0.Children.Add(_textBoxBalanceUssd0);
                    System.Windows.Controls.Image imageBalanceUssd0 = new System.Windows.Controls.Image();
                    imageBalanceUssd0.Source = GuiImages.IconAdd.Source;
                    imageBalanceUssd0.Stretch = Stretch.None;
                    System.Windows.Controls.Button buttonBalanceUssd0 = new System.Windows.Controls.Button();
                    buttonBalanceUssd0.SetValue(System.Windows.Controls.Grid.ColumnProperty, 1);
                    // The first-SIM balance button has its own handler, separate from the
                    // self-number handler and from the second SIM's balance handler.
                    buttonBalanceUssd0.Click += Button_Plus_BalanceUssd0_Click;
                    buttonBalanceUssd0.Content = imageBalanceUssd0;
                    buttonBalanceUssd0.ToolTip = ussdFill;
                    _gridBalanceUssd0.Children.Add(buttonBalanceUssd0);
                    // Like the self-number row, this row holds the grid with both the text box and
                    // the button.
                    _listItem_gridTcpIp_BalanceUssd0 = new ConfgListItem(sim1, balanceUssdNumber, _gridBalanceUssd0);
                    // The threshold row is a plain text box bound through Text. The user types the
                    // value as text, with no numeric control.
                    textBox = new TextBox();
                    textBox.MaxLength = 15;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIp_BalanceThreshold0") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    textBox.ToolTip = balanceThresholdTT;
                    _listItem_textBoxTcpIp_BalanceThreshold0 = new ConfgListItem(sim1, balanceThreshold, textBox);
                    // The prefix and minus rows are plain 15-character boxes that exist only in
                    // their rows and are not kept in fields.
                    textBox = new TextBox();
                    textBox.MaxLength = 15;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIp_BalancePrefix0") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    textBox.ToolTip = balancePrefixTT;
                    _listItem_textBoxTcpIp_BalancePrefix0 = new ConfgListItem(sim1, balancePrefix, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 15;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIp_BalanceMinus0") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    textBox.ToolTip = balancePrefixTT;
                    _listItem_textBoxTcpIp_BalanceMinus0 = new ConfgListItem(sim1, balanceMinus, textBox);
                    //SIM2
                    _comboBoxTcpIp_Provider1 = new ComboCellProvidersEdtbl();
                    _comboBoxTcpIp_Provider1.SetBinding(ComboCellProvidersEdtbl.SelectedValueProperty, new Binding("TcpIp_Provider1") { Source = this, Mode = BindingMode.TwoWay });
                    _comboBoxTcpIp_Provider1.ToolTip = providerTT;
                    _listItem_comboBoxTcpIp_Provider1 = new ConfgListItem(sim2, provider, _comboBoxTcpIp_Provider1);
                    // Unlike the first SIM, this login box is not assigned to a field, so only its
                    // row references it.
                    textBox = new TextBox();
                    textBox.MaxLength = 15;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIp_Login1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIp_Login1 = new ConfgListItem(sim2, login, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 15;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIp_Pass1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIp_Pass1 = new ConfgListItem(sim2, pass, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 31;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIp_Apn1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIp_Apn1 = new ConfgListItem(sim2, apn, textBox);
                    // The second self-number grid is a separate object with its own text box,
                    // image and button, because one WPF element cannot sit in two grids.
                    _gridSelfNumberUssd1 = new System.Windows.Controls.Grid();
                    _gridSelfNumberUssd1.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
                    _gridSelfNumberUssd1.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
                    _gridSelfNumberUssd1.ColumnDefinitions[0].Width = new GridLength(0.7, GridUnitType.Star);
                    _gridSelfNumberUssd1.ColumnDefinitions[1].Width = new GridLength(25, GridUnitType.Pixel);
                    _textBoxSelfNumberUssd1 = new TextBox();
                    _textBoxSelfNumberUssd1.MaxLength = 15;
                    _textBoxSelfNumberUssd1.SetBinding(TextBox.TextProperty, new Binding("TcpIp_SelfNumberUssd1") { Source = this });
                    _textBoxSelfNumberUssd1.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _textBoxSelfNumberUssd1.ToolTip = ussdNumberTT;
                    _textBoxSelfNumberUssd1.SetValue(System.Windows.Controls.Grid.ColumnProperty, 0);
                    _textBoxSelfNumberUssd1.Margin = new Thickness(0, 0, 4, 0);
                    _gridSelfNumberUssd1.Children.Add(_textBoxSelfNumberUssd1);
                    System.Windows.Controls.Image imageSelfNumberUssd1 = new System.Windows.Controls.Image();
                    imageSelfNumberUssd1.Source = GuiImages.IconAdd.Source;
                    imageSelfNumberUssd1.Stretch = Stretch.None;
                    System.Windows.Controls.Button buttonSelfNumberUssd1 = new System.Windows.Controls.Button();
                    buttonSelfNumberUssd1.SetValue(System.Windows.Controls.Grid.ColumnProperty, 1);
                    // This handler is specific to the second SIM's self-number box.
                    buttonSelfNumberUssd1.Click += Button_Plus_SelfNumberUssd1_Click;
                    buttonSelfNumberUssd1.Content = imageSelfNumberUssd1;
                    buttonSelfNumberUssd1.ToolTip = ussdFill;
                    _gridSelfNumberUssd1.Children.Add(buttonSelfNumberUssd1);
                    _listItem_gridTcpIp_SelfNumberUssd1 = new ConfgListItem(sim2, ussdNumber, _gridSelfNumberUssd1);
                    _gridBalanceUssd1 = new System.Windows.Controls.Grid();
                    _gridBalanceUssd1.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
                    _gridBalanceUssd1.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
                    _gridBalanceUssd1.ColumnDefinitions[0].Width = new GridLength(0.7, GridUnitType.Star);
                    _gridBalanceUssd1.ColumnDefinitions[1].Width = new GridLength(25, GridUnitType.Pixel);
                    _textBoxBalanceUssd1 = new TextBox();
                    _textBoxBalanceUssd1.MaxLength = 15;
                    _textBoxBalanceUssd1.SetBinding(TextBox.TextProperty, new Binding("TcpIp_BalanceUssd1") { Source = this });
                    _textBoxBalanceUssd1.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _textBoxBalanceUssd1.ToolTip = balanceUssdNumberTT;
                    _textBoxBalanceUssd1.SetValue(System.Windows.Controls.Grid.ColumnProperty, 0);
                    _textBoxBalanceUssd1.Margin = new Thickness(0, 0, 4, 0);
                    _gridBalanceUssd1.Children.Add(_textBoxBalanceUssd1);
                    System.Windows.Controls.Image imageBalanceUssd1 = new System.Windows.Controls.Image();
                    imageBalanceUssd1.Source = GuiImages.IconAdd.Source;
                    imageBalanceUssd1.Stretch = Stretch.None;
                    System.Windows.Controls.Button buttonBalanceUssd1 = new System.Windows.Controls.Button();
                    buttonBalanceUssd1.SetValue(System.Windows.Controls.Grid.ColumnProperty, 1);
                    // The second SIM's balance button has its own handler, parallel to the one for
                    // the first SIM.
                    buttonBalanceUssd1.Click += Button_Plus_BalanceUssd1_Click;
                    buttonBalanceUssd1.Content = imageBalanceUssd1;
                    buttonBalanceUssd1.ToolTip = ussdFill;
                    _gridBalanceUssd1.Children.Add(buttonBalanceUssd1);
                    _listItem_gridTcpIp_BalanceUssd1 = new ConfgListItem(sim2, balanceUssdNumber, _gridBalanceUssd1);
                    // The threshold, prefix and minus rows for the second SIM follow the first
                    // SIM's layout and bind to properties ending in 1.
                    textBox = new TextBox();
                    textBox.MaxLength = 15;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIp_BalanceThreshold1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    textBox.ToolTip = balanceThresholdTT;
                    _listItem_textBoxTcpIp_BalanceThreshold1 = new ConfgListItem(sim2, balanceThreshold, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 15;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIp_BalancePrefix1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    textBox.ToolTip = balancePrefixTT;
                    _listItem_textBoxTcpIp_BalancePrefix1 = new ConfgListItem(sim2, balancePrefix, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 15;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIp_BalanceMinus1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    textBox.ToolTip = balancePrefixTT;
                    _listItem_textBoxTcpIp_BalanceMinus1 = new ConfgListItem(sim2, balanceMinus, textBox);
                    //Управление
                    textBox = new TextBox();
                    // The period box is limited to five typed characters, so a typed value can be
                    // at most 99999.
                    textBox.MaxLength = 5;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIp_Time") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIp_Time = new ConfgListItem(control, period1, textBox);
                    comboBox = new ComboBox();
                    // The items appear in the order off, on. The binding matches by value, so this
                    // order affects only how the list is displayed.
                    comboBox.Items.Add(off);
                    comboBox.Items.Add(on);
                    // SelectedItem is matched by string equality against the localized "off"/"on"
                    // texts. The bound property has to hold exactly one of those strings, or
                    // nothing is shown as selected.
                    comboBox.SetBinding(ComboBox.SelectedItemProperty, new Binding("TcpIp_CtlSuppres") { Source = this });
                    // The suppress label is looked up inline. A missing key throws here, in the
                    // middle of building the rows, just as the earlier lookups would.
                    _listItem_comboBoxTcpIp_CtlSuppres = new ConfgListItem(control, Application.Current.FindResource("connSuppress").ToString(), comboBox);
                    comboBox = new ComboBox();
                    // The long return-time list has nine items: four minute choices, three hour
                    // choices, the shared off text and an only-main-network choice.
                    comboBox.Items.Add(Application.Current.FindResource("comboMinutes5").ToString());
                    comboBox.Items.Add(Application.Current.FindResource("comboMinutes10").ToString());
                    comboBox.Items.Add(Application.Current.FindResource("comboMinutes15").ToString());
                    comboBox.Items.Add(Application.Current.FindResource("comboMinutes30").ToString());
                    comboBox.Items.Add(Application.Current.FindResource("comboHour").ToString());
                    comboBox.Items.Add(Application.Current.FindResource("comboHours2").ToString());
                    comboBox.Items.Add(Application.Current.FindResource("comboHours3").ToString());
                    // This is the same off string used in the on/off combos, so an off value is
                    // shown in both return-time combos.
                    comboBox.Items.Add(off);
                    comboBox.Items.Add(Application.Current.FindResource("comboOnlyMainNet").ToString());
                    // Both return-time combos bind to the same TcpIp_ReturnTime property with
                    // different item lists. A value that is missing from the list of the combo on
                    // screen shows as no selection.
                    comboBox.SetBinding(ComboBox.SelectedItemProperty, new Binding("TcpIp_ReturnTime") { Source = this });
                    _listItem_comboBoxTcpIp_ReturnTime = new ConfgListItem(control, Application.Current.FindResource("connReturnOnMainNet").ToString(), comboBox);
                    comboBox = new ComboBox();
                    // The short list keeps only the hour choices, off and the only-main-network
                    // entry, five items in all.
                    comboBox.Items.Add(Application.Current.FindResource("comboHour").ToString());
                    comboBox.Items.Add(Application.Current.FindResource("comboHours2").ToString());
                    comboBox.Items.Add(Application.Current.FindResource("comboHours3").ToString());
                    comboBox.Items.Add(off);
                    comboBox.Items.Add(Application.Current.FindResource("comboOnlyMainNet").ToString());
                    // This shorter list has no minute entries. A minute value picked in the longer
                    // list appears blank here.
                    comboBox.SetBinding(ComboBox.SelectedItemProperty, new Binding("TcpIp_ReturnTime") { Source = this });
                    // Both return-time rows get the same category and label. Each row is stored in
                    // its own field, so the code that shows rows decides which one appears.
                    _listItem_comboBoxTcpIp_ReturnTime2 = new ConfgListItem(control, Application.Current.FindResource("connReturnOnMainNet").ToString(), comboBox);
                    comboBox = new ComboBox();
                    comboBox.Items.Add(off);
                    comboBox.Items.Add(on);
                    // The registration notice combo uses the same off/on texts as the suppress
                    // combo.
                    comboBox.SetBinding(ComboBox.SelectedItemProperty, new Binding("TcpIp_EventReg") { Source = this });
                    // This label is a fixed literal, not a resource, so it does not change when
                    // the application resources change.
                    _listItem_comboBoxTcpIp_EventReg = new ConfgListItem(control, "Уведомление о регистрации", comboBox);
                    comboBox = new ComboBox();
                    // The protocol combo is created with no items. It keeps its reference in
                    // _comboBoxTcpIp_Prot, and until items are added through it the bound value
                    // has nothing to match.
                    comboBox.SetBinding(ComboBox.SelectedItemProperty, new Binding("TcpIp_Prot") { Source = this });
                    // The empty protocol combo is kept in a field so that items can be added to it
                    // after construction.
                    _comboBoxTcpIp_Prot = comboBox;
                    // The protocol rows use literal category and field texts rather than resource
                    // lookups.
                    _listItem_comboBoxTcpIp_Prot = new ConfgListItem("Протокол соединения", "Протокол", _comboBoxTcpIp_Prot);
                    textBox = new TextBox();
                    textBox.MaxLength = 31;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIp_ProtLogin") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    // The protocol login and password boxes are kept in fields and allow 31
                    // characters each.
                    _textBoxTcpIp_ProtLogin = textBox;
                    _listItem_textBoxTcpIp_ProtLogin = new ConfgListItem("Протокол соединения", login, _textBoxTcpIp_ProtLogin);
                    textBox = new TextBox();
                    textBox.MaxLength = 31;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIp_ProtPass") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _textBoxTcpIp_ProtPass = textBox;
                    _listItem_textBoxTcpIp_ProtPass = new ConfgListItem("Протокол соединения", pass, _textBoxTcpIp_ProtPass);
                    // LinkProperties ends here. The LinkProperties2 branch below assigns many of
                    // the same row fields, but only one case runs for a given view model.
                    break;
                // This branch reuses the same row fields as LinkProperties. Its address, port and
                // period rows bind to TcpIp2_* properties. Its login, password, APN and balance
                // USSD rows bind to the same TcpIp_* properties as LinkProperties.
                case StiType.LinkProperties2:
                    ////Соединение TCPIP 0
                    textBox = new TextBox();
                    // The address boxes keep the 63-character limit of the LinkProperties branch
                    // but bind to TcpIp2 properties.
                    textBox.MaxLength = 63;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIp2_Ip0") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    // This is the same row field the LinkProperties branch uses, so code that
                    // reads _listItem_textBoxTcpIp_Ip0 gets this row for LinkProperties2.
                    _listItem_textBoxTcpIp_Ip0 = new ConfgListItem(tcpip + " 1", addr, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 5;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIp2_PortStart0") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIp_PortStart0 = new ConfgListItem(tcpip + " 1", port1, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 5;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIp2_PortEnd0") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIp_PortEnd0 = new ConfgListItem(tcpip + " 1", port2, textBox);
                    //Соединение TCPIP 1
                    textBox = new TextBox();
                    textBox.MaxLength = 63;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIp2_Ip1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIp_Ip1 = new ConfgListItem(tcpip + " 2", addr, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 5;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIp2_PortStart1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIp_PortStart1 = new ConfgListItem(tcpip + " 2", port1, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 5;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIp2_PortEnd1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIp_PortEnd1 = new ConfgListItem(tcpip + " 2", port2, textBox);

                    //Login
                    _textBoxTcpIp_Login0 = new TextBox();
                    _textBoxTcpIp_Login0.MaxLength = 15;
                    // This row binds to TcpIp_Login0, not to a TcpIp2 property, so it edits the
                    // same value as the LinkProperties screen.
                    _textBoxTcpIp_Login0.SetBinding(TextBox.TextProperty, new Binding("TcpIp_Login0") { Source = this });
                    _textBoxTcpIp_Login0.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIp_Login0 = new ConfgListItem(sim1, login, _textBoxTcpIp_Login0);
                    _textBoxTcpIp_Pass0 = new TextBox();
                    _textBoxTcpIp_Pass0.MaxLength = 15;
                    _textBoxTcpIp_Pass0.SetBinding(TextBox.TextProperty, new Binding("TcpIp_Pass0") { Source = this });
                    _textBoxTcpIp_Pass0.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIp_Pass0 = new ConfgListItem(sim1, pass, _textBoxTcpIp_Pass0);
                    _textBoxTcpIp_Apn0 = new TextBox();
                    _textBoxTcpIp_Apn0.MaxLength = 31;
                    _textBoxTcpIp_Apn0.SetBinding(TextBox.TextProperty, new Binding("TcpIp_Apn0") { Source = this });
                    _textBoxTcpIp_Apn0.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIp_Apn0 = new ConfgListItem(sim1, apn, _textBoxTcpIp_Apn0);
                    // Only the balance USSD grid of the first SIM is built here, with the same
                    // column layout as in LinkProperties.
                    _gridBalanceUssd0 = new System.Windows.Controls.Grid();
                    _gridBalanceUssd0.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
                    _gridBalanceUssd0.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
                    _gridBalanceUssd0.ColumnDefinitions[0].Width = new GridLength(0.7, GridUnitType.Star);
                    _gridBalanceUssd0.ColumnDefinitions[1].Width = new GridLength(25, GridUnitType.Pixel);
                    _textBoxBalanceUssd0 = new TextBox();
                    _textBoxBalanceUssd0.MaxLength = 15;
                    _textBoxBalanceUssd0.SetBinding(TextBox.TextProperty, new Binding("TcpIp_BalanceUssd0") { Source = this });
                    _textBoxBalanceUssd0.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _textBoxBalanceUssd0.ToolTip = balanceUssdNumberTT;
                    _textBoxBalanceUssd0.SetValue(System.Windows.Controls.Grid.ColumnProperty, 0);
                    _textBoxBalanceUssd0.Margin = new Thickness(0, 0, 4, 0);
                    _gridBalanceUssd0.Children.Add(_textBoxBalanceUssd0);
                    // The image and button locals were declared in the LinkProperties section. A
                    // switch block is one scope, so they are assigned here without a type;
                    // declaring them again would not compile.
                    imageBalanceUssd0 = new System.Windows.Controls.Image();
                    imageBalanceUssd0.Source = GuiImages.IconAdd.Source;
                    imageBalanceUssd0.Stretch = Stretch.None;
                    buttonBalanceUssd0 = new System.Windows.Controls.Button();
                    buttonBalanceUssd0.SetValue(System.Windows.Controls.Grid.ColumnProperty, 1);
                    buttonBalanceUssd0.Click += Button_Plus_BalanceUssd0_Click;
                    buttonBalanceUssd0.Content = imageBalanceUssd0;
                    buttonBalanceUssd0.ToolTip = ussdFill;
                    _gridBalanceUssd0.Children.Add(buttonBalanceUssd0);
                    // The row uses the first SIM label, so it sits with the login, password and
                    // APN rows above.
                    _listItem_gridTcpIp_BalanceUssd0 = new ConfgListItem(sim1, balanceUssdNumber, _gridBalanceUssd0);
                    //Управление
                    textBox = new TextBox();
                    textBox.MaxLength = 5;
                    // The period binds to TcpIp2_Time, but the row goes into the same
                    // _listItem_textBoxTcpIp_Time field as in LinkProperties.
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIp2_Time") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIp_Time = new ConfgListItem(control, period1, textBox);
                    break;
                // The Mars branch has two addresses, one shared port range and a provider, login,
                // password and APN for each of two SIMs, with no control rows.
                case StiType.MarsLinkProperties:
                    ////Соединение TCPIP 0
                    textBox = new TextBox();
                    // Mars address boxes allow 16 characters, fewer than the 63 of the TCP address
                    // boxes.
                    textBox.MaxLength = 16;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIpMars_Ip0") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    // Mars rows go into their own TcpIpMars fields and share one port range for
                    // both addresses.
                    _listItem_textBoxTcpIpMars_Ip0 = new ConfgListItem(tcpip, "IP Адрес 1", textBox);
                    ////Соединение TCPIP 1
                    textBox = new TextBox();
                    textBox.MaxLength = 16;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIpMars_Ip1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    // Both Mars addresses use the same category text with no numeric suffix. The
                    // field labels are literal strings.
                    _listItem_textBoxTcpIpMars_Ip1 = new ConfgListItem(tcpip, "IP Адрес 2", textBox);
                    // Порт
                    textBox = new TextBox();
                    textBox.MaxLength = 5;
                    // There is one start and one end port for both Mars addresses, so these
                    // properties have no 0 or 1 suffix.
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIpMars_PortStart") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIpMars_PortStart = new ConfgListItem(tcpip, port1, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 5;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIpMars_PortEnd") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIpMars_PortEnd = new ConfgListItem(tcpip, port2, textBox);
                    //Mobile 1
                    _comboBoxTcpIpMars_Provider0 = new ComboCellProvidersEdtbl();
                    _comboBoxTcpIpMars_Provider0.SetBinding(ComboCellProvidersEdtbl.SelectedValueProperty, new Binding("TcpIpMars_Provider0") { Source = this, Mode = BindingMode.TwoWay });
                    _comboBoxTcpIpMars_Provider0.ToolTip = providerTT;
                    _listItem_comboBoxTcpIpMars_Provider0 = new ConfgListItem(sim1, provider, _comboBoxTcpIpMars_Provider0);
                    // The Mars login, password and APN boxes are not kept in fields, only in their
                    // rows.
                    textBox = new TextBox();
                    textBox.MaxLength = 15;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIpMars_Login0") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIpMars_Login0 = new ConfgListItem(sim1, login, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 15;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIpMars_Pass0") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIpMars_Pass0 = new ConfgListItem(sim1, pass, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 31;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIpMars_Apn0") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIpMars_Apn0 = new ConfgListItem(sim1, apn, textBox);
                    //Mobile 2
                    _comboBoxTcpIpMars_Provider1 = new ComboCellProvidersEdtbl();
                    _comboBoxTcpIpMars_Provider1.SetBinding(ComboCellProvidersEdtbl.SelectedValueProperty, new Binding("TcpIpMars_Provider1") { Source = this, Mode = BindingMode.TwoWay });
                    _comboBoxTcpIpMars_Provider1.ToolTip = providerTT;
                    _listItem_comboBoxTcpIpMars_Provider1 = new ConfgListItem(sim2, provider, _comboBoxTcpIpMars_Provider1);
                    textBox = new TextBox();
                    textBox.MaxLength = 15;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIpMars_Login1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIpMars_Login1 = new ConfgListItem(sim2, login, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 15;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIpMars_Pass1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIpMars_Pass1 = new ConfgListItem(sim2, pass, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 31;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("TcpIpMars_Apn1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTcpIpMars_Apn1 = new ConfgListItem(sim2, apn, textBox);

                    // break ends the Mars branch. It builds no USSD grids and no period row.
                    break;
                // The data branch builds a protocol combo, two phone rows for each SIM and two
                // incoming-call phone rows.
                case StiType.LinkProperties_Data://Параметры/Соединение
                    comboBox = new ComboBox();
                    // The items are display texts from Attributes.ToText. Data_Proto has to return
                    // the same text for the selection to show.
                    comboBox.Items.Add(Attributes.ToText(MirevelProto.RealTime));
                    // Exactly two protocol entries are offered, real-time and discrete, in that
                    // order.
                    comboBox.Items.Add(Attributes.ToText(MirevelProto.Discrete));
                    comboBox.SetBinding(ComboBox.SelectedItemProperty, new Binding("Data_Proto") { Source = this });
                    // The category and label are resource lookups made inside this constructor
                    // call. A missing key throws before the row is created.
                    _listItem_comboBoxData_Proto = new ConfgListItem(Application.Current.FindResource("connPara").ToString(),
                        Application.Current.FindResource("protoc").ToString(),
                        comboBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 15;
                    // In these names, the first digit is the SIM and the second is the number
                    // within it. Data_Phone00 is SIM 1, number 1, and Data_Phone10 is SIM 2,
                    // number 1.
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Data_Phone00") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxData_Phone00 = new ConfgListItem(sim1, tel + " 1", textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 15;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Data_Phone01") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxData_Phone01 = new ConfgListItem(sim1, tel + " 2", textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 15;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Data_Phone10") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxData_Phone10 = new ConfgListItem(sim2, tel + " 1", textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 15;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Data_Phone11") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxData_Phone11 = new ConfgListItem(sim2, tel + " 2", textBox);
                    // The incoming-call numbers are grouped under their own category label,
                    // separate from the per-SIM numbers.
                    string connIsn = Application.Current.FindResource("catIncReceive").ToString();
                    textBox = new TextBox();
                    textBox.MaxLength = 15;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Data_PhoneIncoming0") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    // The two incoming-call rows are numbered 1 and 2 with the same tel label as
                    // the SIM rows, but under the incoming category.
                    _listItem_textBoxData_PhoneIncoming0 = new ConfgListItem(connIsn, tel + " 1", textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 15;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Data_PhoneIncoming1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxData_PhoneIncoming1 = new ConfgListItem(connIsn, tel + " 2", textBox);
                    break;
                // The SMS branch builds one phone per SIM, then a user-notification combo and two
                // user phone rows.
                case StiType.LinkProperties_Sms://Настройки SMS-интерфейса
                    textBox = new TextBox();
                    textBox.MaxLength = 15;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Sms_Phone0") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    // Each SIM has only one SMS phone here, so both SIM rows are labelled with the
                    // " 1" suffix.
                    _listItem_textBoxSms_Phone0 = new ConfgListItem(sim1, tel + " 1", textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 15;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Sms_Phone1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxSms_Phone1 = new ConfgListItem(sim2, tel + " 1", textBox);
                    comboBox = new ComboBox();
                    comboBox.Items.Add(off);
                    comboBox.Items.Add(on);
                    comboBox.SetBinding(ComboBox.SelectedItemProperty, new Binding("Sms_UserNotify") { Source = this });
                    // The user-notification category is a literal string repeated in three rows.
                    // The combo's own label comes from a resource.
                    _listItem_comboBoxSms_UserNotify = new ConfgListItem("Телефоны оповещения пользователей", Application.Current.FindResource("noti").ToString(), comboBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 15;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Sms_UserPhone0") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxSms_UserPhone0 = new ConfgListItem("Телефоны оповещения пользователей", tel + " 1", textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 15;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Sms_UserPhone1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxSms_UserPhone1 = new ConfgListItem("Телефоны оповещения пользователей", tel + " 2", textBox);
                    break;
                // The voice branch builds two phone rows for each SIM, numbered like the data
                // branch, and an interval combo.
                case StiType.LinkProperties_Voice://Настройки голосового интерфейса
                    textBox = new TextBox();
                    textBox.MaxLength = 15;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Voice_Phone00") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxVoice_Phone00 = new ConfgListItem(sim1, tel + " 1", textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 15;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Voice_Phone01") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxVoice_Phone01 = new ConfgListItem(sim1, tel + " 2", textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 15;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Voice_Phone10") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxVoice_Phone10 = new ConfgListItem(sim2, tel + " 1", textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 15;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Voice_Phone11") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxVoice_Phone11 = new ConfgListItem(sim2, tel + " 2", textBox);
                    comboBox = new ComboBox();
                    // The loop adds twelve string items, "5", "10", up to "60". Voice_Time has to
                    // hold one of these strings, not a number, to be selected.
                    for (int sec = 5; sec <= 60; sec += 5)
                    {
                        // int.ToString gives plain digits for these small values. sec runs 5, 10,
                        // …, 60, and the loop ends when it reaches 65, after twelve items.
                        comboBox.Items.Add(sec.ToString());
                    }
                    // The bound property is compared with these item strings, so a stored number
                    // has to be turned into, for example, "15" to show as selected.
                    comboBox.SetBinding(ComboBox.SelectedItemProperty, new Binding("Voice_Time") { Source = this });
                    // This is the only row labelled with period2 and the only period row built as
                    // a combo.
                    _listItem_comboBoxVoice_Time = new ConfgListItem(control, period2, comboBox);
                    break;
                // Ethernet and Ethernet2 share the address, adapter and period rows. Only
                // Ethernet2 adds the Wi-Fi rows and uses a different category label.
                case StiType.LinkProperties_Ethernet:
                // A C# case label with no statements may fall through, so Ethernet and Ethernet2
                // run one shared body. _stiType is checked inside it for the differences.
                case StiType.LinkProperties_Ethernet2:
                    ////Соединение TCPIP 0
                    textBox = new TextBox();
                    // Server addresses here use the 63-character limit of the TCP branches but
                    // bind to Ethernet properties.
                    textBox.MaxLength = 63;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Ethernet_Ip0") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxEthernet_Ip0 = new ConfgListItem(tcpip + " 1", addr, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 5;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Ethernet_PortStart0") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxEthernet_PortStart0 = new ConfgListItem(tcpip + " 1", port1, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 5;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Ethernet_PortEnd0") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxEthernet_PortEnd0 = new ConfgListItem(tcpip + " 1", port2, textBox);
                    //Соединение TCPIP 1
                    textBox = new TextBox();
                    textBox.MaxLength = 63;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Ethernet_Ip1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxEthernet_Ip1 = new ConfgListItem(tcpip + " 2", addr, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 5;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Ethernet_PortStart1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxEthernet_PortStart1 = new ConfgListItem(tcpip + " 2", port1, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 5;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Ethernet_PortEnd1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxEthernet_PortEnd1 = new ConfgListItem(tcpip + " 2", port2, textBox);
                    //Ethernet
                    ethernet = Application.Current.FindResource("paraAda").ToString();
                    if (_stiType == StiType.LinkProperties_Ethernet2)
                    {
                        ethernet = Application.Current.FindResource("paraEth").ToString();
                    }
                    // The adapter rows follow: DHCP, local address, mask, gateway, DNS and MAC,
                    // all under the ethernet category text.
                    comboBox = new ComboBox();
                    // The DHCP combo holds the localized yes/no texts. Ethernet_Dhcp has to return
                    // one of them exactly.
                    comboBox.Items.Add(Application.Current.FindResource("yes")?.ToString());
                    comboBox.Items.Add(Application.Current.FindResource("no")?.ToString());
                    comboBox.SetBinding(ComboBox.SelectedItemProperty, new Binding("Ethernet_Dhcp") { Source = this });
                    _listItem_comboBoxEthernet_Dhcp = new ConfgListItem(ethernet, Application.Current.FindResource("ipAutoAssign").ToString(), comboBox);
                    textBox = new TextBox();
                    // Adapter address boxes allow 16 characters each, like the Mars and transit
                    // addresses.
                    textBox.MaxLength = 16;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Ethernet_LocalIp") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    // The local address, mask, gateway and DNS boxes are kept in fields as well as
                    // rows, so they can be reached after construction.
                    _textBoxEthernet_LocalIp = textBox;
                    _listItem_textBoxEthernet_LocalIp = new ConfgListItem(ethernet, Application.Current.FindResource("ipLocal").ToString(), _textBoxEthernet_LocalIp);
                    textBox = new TextBox();
                    textBox.MaxLength = 16;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Ethernet_Mask") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    // The mask box gets an extra focus handler that the other address boxes do not
                    // have.
                    textBox.GotKeyboardFocus += TextBoxEthernet_Mask_GotKeyboardFocus;
                    _textBoxEthernet_Mask = textBox;
                    _listItem_textBoxEthernet_Mask = new ConfgListItem(ethernet, Application.Current.FindResource("ipMask").ToString(), _textBoxEthernet_Mask);
                    textBox = new TextBox();
                    textBox.MaxLength = 16;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Ethernet_Gateway") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _textBoxEthernet_Gateway = textBox;
                    _listItem_textBoxEthernet_Gateway = new ConfgListItem(ethernet, Application.Current.FindResource("ipGateway").ToString(), _textBoxEthernet_Gateway);
                    textBox = new TextBox();
                    textBox.MaxLength = 16;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Ethernet_Dns") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _textBoxEthernet_Dns = textBox;
                    _listItem_textBoxEthernet_Dns = new ConfgListItem(ethernet, Application.Current.FindResource("ipDns").ToString(), _textBoxEthernet_Dns);
                    textBox = new TextBox();
                    // The MAC is shown read-only and has no MaxLength. The key handler is still
                    // attached as on the other boxes.
                    textBox.IsReadOnly = true;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Ethernet_Mac") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    // The read-only MAC box is kept in a field, like the other adapter boxes.
                    _textBoxEthernet_Mac = textBox;
                    _listItem_textBoxEthernet_Mac = new ConfgListItem(ethernet, Application.Current.FindResource("ipMac").ToString(), _textBoxEthernet_Mac);

                    //WiFi
                    if (_stiType == StiType.LinkProperties_Ethernet2)
                    {
                        // The Wi-Fi label is read only inside this check, so the paraWifi key is
                        // needed only for Ethernet2.
                        string connWifi = Application.Current.FindResource("paraWifi").ToString();
                        textBox = new TextBox();
                        textBox.MaxLength = 31;
                        textBox.SetBinding(TextBox.TextProperty, new Binding("EthernetWifi_Ssid") { Source = this });
                        textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                        _textBoxEthernetWifi_Ssid = textBox;
                        _listItem_textBoxEthernetWifi_Ssid = new ConfgListItem(connWifi, Application.Current.FindResource("ssid").ToString(), _textBoxEthernetWifi_Ssid);
                        // The password grid is local and can be reached only through its row. It
                        // uses the same star and 25-pixel column layout as the USSD grids.
                        System.Windows.Controls.Grid gridEthernetWifi_Pass = new System.Windows.Controls.Grid();
                        gridEthernetWifi_Pass.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
                        gridEthernetWifi_Pass.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
                        gridEthernetWifi_Pass.ColumnDefinitions[0].Width = new GridLength(0.7, GridUnitType.Star);
                        gridEthernetWifi_Pass.ColumnDefinitions[1].Width = new GridLength(25, GridUnitType.Pixel);
                        textBox = new TextBox();
                        textBox.MaxLength = 31;
                        textBox.SetBinding(TextBox.TextProperty, new Binding("EthernetWifi_Pass") { Source = this });
                        textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                        // Besides the binding, the password box has a TextChanged handler. It
                        // fires on every change, including values pushed from the source.
                        textBox.TextChanged += _textBoxEthernetWifi_Pass_TextChanged;
                        textBox.SetValue(System.Windows.Controls.Grid.ColumnProperty, 0);
                        textBox.Margin = new Thickness(0, 0, 4, 0);
                        // The password box is kept in a field, unlike the grid that holds it.
                        _textBoxEthernetWifi_Pass = textBox;
                        gridEthernetWifi_Pass.Children.Add(_textBoxEthernetWifi_Pass);

                        // Изображения глаза
                        // Создаем и настраиваем глаз открытый
                        _iconEyeOpen = new System.Windows.Controls.Image();
                        _iconEyeOpen.Source = GuiImages.IconEyeOpen.Source;
                        _iconEyeOpen.Stretch = Stretch.None;
                        // Создаем и настраиваем глаз закрытый
                        _iconEyeClosed = new System.Windows.Controls.Image();
                        _iconEyeClosed.Source = GuiImages.IconEyeClosed.Source;
                        _iconEyeClosed.Stretch = Stretch.None;
                        // Создаем кнопку, устанавливаем обработчик события 
                        _buttonEthernetWifi_Pass = new System.Windows.Controls.Button();
                        _buttonEthernetWifi_Pass.SetValue(System.Windows.Controls.Grid.ColumnProperty, 1);
                        _buttonEthernetWifi_Pass.Click += Button_ShowWifiPass_Click;

                        // Назначаем глаза открытые/закрытые onClick(Button_ShowWifiPass_Click)
                        UpdateEyeState(); // Устанавливаем состояние глаза
                        gridEthernetWifi_Pass.Children.Add(_buttonEthernetWifi_Pass); // Добавляем кнопку
                        // The row holds the whole grid, so the password box and the eye button are
                        // shown together.
                        _listItem_gridEthernetWifi_Pass = new ConfgListItem(connWifi, Application.Current.FindResource("wifiPass").ToString(), gridEthernetWifi_Pass);
                    }

                    //Управление
                    textBox = new TextBox();
                    textBox.MaxLength = 5;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Ethernet_Time") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxEthernet_Time = new ConfgListItem(control, period1, textBox);
                    break;
                // Ethernet3 and Ethernet4 write to the Ethernet2_* fields and properties, not to
                // the Ethernet_* ones. Ethernet4 gets only the address, port and period rows.
                case StiType.LinkProperties_Ethernet3:
                // Ethernet3 and Ethernet4 share one body through an empty case label, just like
                // Ethernet and Ethernet2.
                case StiType.LinkProperties_Ethernet4:
                    ////Соединение TCPIP 0
                    textBox = new TextBox();
                    // These server rows are built for both types and bind to the Ethernet2
                    // properties.
                    textBox.MaxLength = 63;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Ethernet2_Ip0") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxEthernet2_Ip0 = new ConfgListItem(tcpip + " 1", addr, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 5;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Ethernet2_PortStart0") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxEthernet2_PortStart0 = new ConfgListItem(tcpip + " 1", port1, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 5;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Ethernet2_PortEnd0") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxEthernet2_PortEnd0 = new ConfgListItem(tcpip + " 1", port2, textBox);
                    //Соединение TCPIP 1
                    textBox = new TextBox();
                    textBox.MaxLength = 63;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Ethernet2_Ip1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxEthernet2_Ip1 = new ConfgListItem(tcpip + " 2", addr, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 5;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Ethernet2_PortStart1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxEthernet2_PortStart1 = new ConfgListItem(tcpip + " 2", port1, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 5;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Ethernet2_PortEnd1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxEthernet2_PortEnd1 = new ConfgListItem(tcpip + " 2", port2, textBox);

                    // Only Ethernet3 gets adapter rows. This branch has no MAC row and no Wi-Fi
                    // rows.
                    if (_stiType == StiType.LinkProperties_Ethernet3)//Ethernet
                    {
                        // Ethernet3 always uses the paraAda label. This branch has no paraEth
                        // alternative.
                        ethernet = Application.Current.FindResource("paraAda").ToString();
                        comboBox = new ComboBox();
                        // The DHCP combo repeats the yes/no items of the first adapter block but
                        // binds to Ethernet2_Dhcp.
                        comboBox.Items.Add(Application.Current.FindResource("yes")?.ToString());
                        comboBox.Items.Add(Application.Current.FindResource("no")?.ToString());
                        comboBox.SetBinding(ComboBox.SelectedItemProperty, new Binding("Ethernet2_Dhcp") { Source = this });
                        _listItem_comboBoxEthernet2_Dhcp = new ConfgListItem(ethernet, Application.Current.FindResource("ipAutoAssign").ToString(), comboBox);
                        textBox = new TextBox();
                        textBox.MaxLength = 16;
                        textBox.SetBinding(TextBox.TextProperty, new Binding("Ethernet2_LocalIp") { Source = this });
                        textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                        // The Ethernet3 adapter boxes are stored in the Ethernet2 fields, separate
                        // from the Ethernet fields.
                        _textBoxEthernet2_LocalIp = textBox;
                        _listItem_textBoxEthernet2_LocalIp = new ConfgListItem(ethernet, Application.Current.FindResource("ipLocal").ToString(), _textBoxEthernet2_LocalIp);
                        textBox = new TextBox();
                        textBox.MaxLength = 16;
                        textBox.SetBinding(TextBox.TextProperty, new Binding("Ethernet2_Mask") { Source = this });
                        textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                        // This reuses the same focus handler as the first Ethernet mask box.
                        textBox.GotKeyboardFocus += TextBoxEthernet_Mask_GotKeyboardFocus;
                        _textBoxEthernet2_Mask = textBox;
                        _listItem_textBoxEthernet2_Mask = new ConfgListItem(ethernet, Application.Current.FindResource("ipMask").ToString(), _textBoxEthernet2_Mask);
                        textBox = new TextBox();
                        textBox.MaxLength = 16;
                        textBox.SetBinding(TextBox.TextProperty, new Binding("Ethernet2_Gateway") { Source = this });
                        textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                        _textBoxEthernet2_Gateway = textBox;
                        _listItem_textBoxEthernet2_Gateway = new ConfgListItem(ethernet, Application.Current.FindResource("ipGateway").ToString(), _textBoxEthernet2_Gateway);
                        textBox = new TextBox();
                        textBox.MaxLength = 16;
                        textBox.SetBinding(TextBox.TextProperty, new Binding("Ethernet2_Dns") { Source = this });
                        textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                        _textBoxEthernet2_Dns = textBox;
                        _listItem_textBoxEthernet2_Dns = new ConfgListItem(ethernet, Application.Current.FindResource("ipDns").ToString(), _textBoxEthernet2_Dns);
                    }
                    //Управление
                    textBox = new TextBox();
                    textBox.MaxLength = 5;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Ethernet2_Time") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxEthernet2_Time = new ConfgListItem(control, period1, textBox);
                    break;
                // The telecom branch builds a protocol combo, an object number box, a DTMF timing
                // combo and two phone rows.
                case StiType.LinkProperties_Telecom://Голосовой модуль
                    comboBox = new ComboBox();
                    // The items are display texts from Attributes.ToText, so Telecom_Proto has to
                    // return one of these two texts.
                    comboBox.Items.Add(Attributes.ToText(MirevelProto.TP_ASTRO_A251));
                    comboBox.Items.Add(Attributes.ToText(MirevelProto.TP_FORMOZA));
                    comboBox.SetBinding(ComboBox.SelectedItemProperty, new Binding("Telecom_Proto") { Source = this });
                    // The telecom category and field labels are literal strings, not resource
                    // lookups.
                    _listItem_comboBoxTelecom_Proto = new ConfgListItem("Общие настройки", "Протокол", comboBox);
                    textBox = new TextBox();
                    // Ten characters is the limit for the object number typed here.
                    textBox.MaxLength = 10;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Telecom_ObjectId") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTelecom_ObjectId = new ConfgListItem("Общие настройки", "Номер объекта", textBox);
                    comboBox = new ComboBox();
                    comboBox.Items.Add("50/50");
                    comboBox.Items.Add("70/70");
                    comboBox.Items.Add("100/100");
                    // The DTMF items are fixed, culture-independent strings. Telecom_DtmfTime has
                    // to match "50/50", "70/70" or "100/100" exactly.
                    comboBox.SetBinding(ComboBox.SelectedItemProperty, new Binding("Telecom_DtmfTime") { Source = this });
                    _listItem_comboBoxTelecom_DtmfTime = new ConfgListItem("Общие настройки", "Длительность DTMF cигнала (мс)", comboBox);
                    textBox = new TextBox();
                    // Telecom phone boxes allow 23 characters, more than the 15 allowed in the
                    // other phone fields.
                    textBox.MaxLength = 23;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Telecom_Phone0") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    // The phone rows use a literal category with the localized tel label plus a
                    // numeric suffix.
                    _listItem_textBoxTelecom_Phone0 = new ConfgListItem("Параметры соединения", tel + " 1", textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 23;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Telecom_Phone1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTelecom_Phone1 = new ConfgListItem("Параметры соединения", tel + " 2", textBox);
                    break;
                // Transit-server rows have their own Tranzit fields and limit addresses to 16
                // characters instead of the 63 used for other server addresses.
                case StiType.LinkProperties_TranzitServer://Входящие соединения
                    ////Соединение TCPIP 0
                    textBox = new TextBox();
                    // Transit addresses are limited to 16 characters, and the port boxes keep the
                    // 5-character limit.
                    textBox.MaxLength = 16;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Tranzit_Ip0") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTranzit_Ip0 = new ConfgListItem(tcpip + " 1", addr, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 5;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Tranzit_PortStart0") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTranzit_PortStart0 = new ConfgListItem(tcpip + " 1", port1, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 5;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Tranzit_PortEnd0") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTranzit_PortEnd0 = new ConfgListItem(tcpip + " 1", port2, textBox);
                    //Соединение TCPIP 1
                    textBox = new TextBox();
                    textBox.MaxLength = 16;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Tranzit_Ip1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTranzit_Ip1 = new ConfgListItem(tcpip + " 2", addr, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 5;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Tranzit_PortStart1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    _listItem_textBoxTranzit_PortStart1 = new ConfgListItem(tcpip + " 2", port1, textBox);
                    textBox = new TextBox();
                    textBox.MaxLength = 5;
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Tranzit_PortEnd1") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    // The second transit group binds to properties ending in 1 and uses the " 2"
                    // category suffix.
                    _listItem_textBoxTranzit_PortEnd1 = new ConfgListItem(tcpip + " 2", port2, textBox);
                    //Управление
                    textBox = new TextBox();
                    textBox.MaxLength = 5;
                    // The period here is labelled in minutes, while the other period boxes in this
                    // constructor use the seconds label.
                    textBox.SetBinding(TextBox.TextProperty, new Binding("Tranzit_ConnPeriod") { Source = this });
                    textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
                    // Both labels of the transit period row are literals, so this row sits in its
                    // own category rather than under the control label.
                    _listItem_textBoxTranzit_ConnPeriod = new ConfgListItem("Настройки соединения", "Период установки соединения, мин.", textBox);
                    break;
            }//switch (_stiType)
        }
        /// <summary>
        /// This field initializer runs before the constructor body, so every instance starts at
        /// Unknown. Nothing in the constructor changes it.
        /// </summary>
        WialonVisibility _wialonVisibility = WialonVisibility.Unknown;
        
    }
}
