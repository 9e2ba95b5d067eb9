/*
 * Edits one device user in a modal dialog: the caller sets the public properties, Window_Loaded
 * copies them into the controls, and OkClick checks the key text and copies everything back before
 * setting DialogResult. Keys are held as byte arrays. KeyToText turns them into text and TextToKey
 * turns text back into keys, and both pick the format from Ident and DevTyp, so those two must be
 * set before ShowDialog. IsFourKeysVisible chooses between the single-key layout and the four-key
 * layout, which never show together. Keys are read through the optional callback, with one read
 * button per key field.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SolteRex
{
    /// <summary>
    /// Карточка пользователя прибора: имя, телефон, ключ (или четыре ключа), пароль и флаги.
    /// Вызывающий заполняет свойства до ShowDialog и после OK забирает их обратно.
    /// Ключ показывается и вводится так же, как в таблице ключей: при идентификации паролем
    /// и для кодов сенсорной клавиатуры - десятичным кодом, иначе - 16 шестнадцатеричными
    /// цифрами.
    /// </summary>
    public partial class WindowUser : Window
    {
        /// <summary>
        /// Reads a key for the field whose index it is given; when it is null, Window_Loaded hides
        /// every read button.
        /// </summary>
        private readonly ReadKeyCommandHandler _callback;

        public string UserName { get; set; }
        public string Phone { get; set; }
        public string Pass { get; set; }
        /// <summary>
        /// Ident and DevTyp set the key text format in both directions, in KeyToText and in
        /// TextToKey, so they must be set before the window loads.
        /// </summary>
        public IdentTyp Ident { get; set; }
        public MirevelDeviceTyp DevTyp { get; set; }
        /// <summary>Сервисный код прибора: код пользователя с ним совпадать не может.</summary>
        public string ServCode { get; set; }
        /// <summary>
        /// Used only when IsFourKeysVisible is false; OK replaces it with the parsed key.
        /// </summary>
        public byte[] RomId { get; set; }
        /// <summary>Четыре ключа пользователя, если IsFourKeysVisible.</summary>
        public List<byte[]> RomIds { get; set; }

        /// <summary>
        /// Each Is...Visible flag only shows or hides its check box. The matching Is...Checked flag
        /// sets the box on load and receives its state on OK, even when the box is hidden.
        /// </summary>
        public bool IsFourKeysVisible { get; set; }
        public bool IsSmsForPcnVisible { get; set; }
        public bool IsSmsForPcnChecked { get; set; }
        public bool IsAdminVisible { get; set; }
        public bool IsAdminChecked { get; set; }
        public bool IsGetSMSFromOperatorVisible { get; set; }
        public bool IsGetSMSFromOperatorChecked { get; set; }
        public bool IsTimeInSMSVisible { get; set; }
        public bool IsTimeInSMSChecked { get; set; }

        /// <summary>
        /// callback считывает ключ со считывателя (data - номер ключа от 0); null - кнопок
        /// считывания нет.
        /// </summary>
        public WindowUser(ReadKeyCommandHandler callback)
        {
            InitializeComponent();
            Owner = Program.CurrentWindow;
            ShowInTaskbar = false;
            _callback = callback;
            // These defaults keep the properties non-null when the caller sets only some of them;
            // RomId starts as an 8-byte array.
            UserName = "";
            Phone = "";
            Pass = "";
            ServCode = "";
            RomId = new byte[8];
        }

        /// <summary>
        /// Index i here matches the key number that a read button sends and entry i of RomIds.
        /// </summary>
        private TextBox[] FourKeyBoxes
        {
            get { return new[] { PART_textBoxKey1, PART_textBoxKey2, PART_textBoxKey3, PART_textBoxKey4 }; }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PART_textBoxName.Text = UserName;
            PART_textBoxPhone.Text = Phone;
            PART_textBoxPass.Text = Pass;

            // With IsFourKeysVisible the single label, box and read button are collapsed and the
            // four sets are shown; without it, the reverse.
            Visibility one = IsFourKeysVisible ? Visibility.Collapsed : Visibility.Visible;
            Visibility four = IsFourKeysVisible ? Visibility.Visible : Visibility.Collapsed;
            PART_labelKey.Visibility = PART_textBoxKey.Visibility = one;
            foreach (UIElement el in new UIElement[] { PART_labelKey1, PART_labelKey2, PART_labelKey3, PART_labelKey4,
                                                       PART_textBoxKey1, PART_textBoxKey2, PART_textBoxKey3, PART_textBoxKey4 })
                el.Visibility = four;
            // Read buttons follow the layout's visibility only when a callback exists. For
            // example, four keys with a callback show the four buttons and hide the single one;
            // with no callback, all five are collapsed.
            PART_buttonReadKey.Visibility = _callback != null ? one : Visibility.Collapsed;
            foreach (Button b in new[] { PART_buttonReadKey1, PART_buttonReadKey2, PART_buttonReadKey3, PART_buttonReadKey4 })
                b.Visibility = _callback != null ? four : Visibility.Collapsed;

            if (IsFourKeysVisible)
            {
                // In four-key mode RomIds must hold at least four entries, because indexes 0 to 3
                // are read.
                for (int i = 0; i < 4; i++)
                    FourKeyBoxes[i].Text = KeyToText(RomIds[i]);
            }
            else
            {
                PART_textBoxKey.Text = KeyToText(RomId);
            }

            ShowCheckBox(PART_checkBoxSmsForPcn, IsSmsForPcnVisible, IsSmsForPcnChecked);
            ShowCheckBox(PART_checkBoxAdmin, IsAdminVisible, IsAdminChecked);
            ShowCheckBox(PART_checkBoxGetSMSFromOperator, IsGetSMSFromOperatorVisible, IsGetSMSFromOperatorChecked);
            ShowCheckBox(PART_checkBoxTimeInSMS, IsTimeInSMSVisible, IsTimeInSMSChecked);
        }

        private static void ShowCheckBox(CheckBox checkBox, bool isVisible, bool isChecked)
        {
            checkBox.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            checkBox.IsChecked = isChecked;
        }

        private string KeyToText(byte[] key)
        {
            // Format 1 is the decimal code, used for password identification or for touch-keyboard
            // codes; every other key uses format 0, the hexadecimal form.
            int format = (Ident == IdentTyp.Password || DallasRomId.IsKeyTouchKeyboardCode(key, DevTyp)) ? 1 : 0;
            string text = DallasRomId.KeyToStr(key, 0, format);
            // Нулевой ключ (не записан) показывается пустым.
            return text == "0000000000000000" ? "" : text;
        }

        /// <summary>
        /// Проверить набранный ключ; null и сообщение об ошибке, если он неверен.
        /// </summary>
        private byte[] TextToKey(string text)
        {
            // An empty ServCode turns this check off. The typed text is trimmed before it is
            // compared, so surrounding spaces do not slip past.
            if (ServCode != "" && text.Trim() == ServCode)
            {
                WindowMessageBox.ShowError(Application.Current.FindResource("codeNotCorrectSameAsService").ToString());
                return null;
            }
            if (Ident == IdentTyp.Password)
            {
                // CheckPassword can rewrite text through ref, so the checks and the conversion
                // below work on its result.
                if (DallasRomId.CheckPassword(ref text) == false)
                {
                    // A rejected code that starts with a zero gets its own message.
                    if (text[0] == '0') WindowMessageBox.ShowError(Application.Current.FindResource("codeNotCorrectZero").ToString());
                    else WindowMessageBox.ShowError(Application.Current.FindResource("codeNotCorrect").ToString());
                    return null;
                }
                // An empty code passes (length 0), but one to three characters are rejected. For
                // example, "123" fails and "1234" goes on to TextToKey in format 1.
                if (text.Length > 0 && text.Length < 4)
                {
                    WindowMessageBox.ShowError(Application.Current.FindResource("codeNotCorrect4Min").ToString());
                    return null;
                }
                return DallasRomId.TextToKey(text, 1);
            }
            // CheckKey can normalize text through ref. The format then follows the normalized
            // text: a touch-keyboard string is parsed as format 1, anything else as format 0.
            if (DallasRomId.CheckKey(ref text, DevTyp) == false)
            {
                WindowMessageBox.ShowError(Application.Current.FindResource("keyNotCorrect").ToString());
                return null;
            }
            return DallasRomId.TextToKey(text, DallasRomId.IsKeyTouchKeyboardString(text, DevTyp) ? 1 : 0);
        }

        private void ButtonReadKey_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds the key index as text, and that index is passed to the
            // callback as the key number.
            int index = int.Parse((string)((Button)sender).Tag);
            string err = "";
            byte[] key = _callback(index, ref err);
            // A non-empty error is shown instead of using any returned key; a null key with no
            // error leaves the field unchanged.
            if (err != "")
            {
                WindowMessageBox.ShowError(err);
                return;
            }
            if (key == null) return;
            if (IsFourKeysVisible) FourKeyBoxes[index].Text = KeyToText(key);
            else PART_textBoxKey.Text = KeyToText(key);
        }

        /// <summary>
        /// Окно закрывается, только если все ключи набраны верно.
        /// </summary>
        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Keys are checked first, and nothing is copied back until every key passes, so a
            // failure leaves all properties unchanged and the window open.
            if (IsFourKeysVisible)
            {
                var keys = new List<byte[]>();
                foreach (TextBox box in FourKeyBoxes)
                {
                    byte[] key = TextToKey(box.Text);
                    // The first invalid box takes focus and ends the check; RomIds is replaced
                    // only after all four boxes convert.
                    if (key == null) { box.Focus(); return; }
                    keys.Add(key);
                }
                RomIds = keys;
            }
            else
            {
                byte[] key = TextToKey(PART_textBoxKey.Text);
                if (key == null) { PART_textBoxKey.Focus(); return; }
                RomId = key;
            }

            // A check box that is unchecked or indeterminate is stored as false.
            UserName = PART_textBoxName.Text;
            Phone = PART_textBoxPhone.Text;
            Pass = PART_textBoxPass.Text;
            IsSmsForPcnChecked = PART_checkBoxSmsForPcn.IsChecked == true;
            IsAdminChecked = PART_checkBoxAdmin.IsChecked == true;
            IsGetSMSFromOperatorChecked = PART_checkBoxGetSMSFromOperator.IsChecked == true;
            IsTimeInSMSChecked = PART_checkBoxTimeInSMS.IsChecked == true;
            // Setting DialogResult closes the dialog and makes ShowDialog return true.
            DialogResult = true;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
