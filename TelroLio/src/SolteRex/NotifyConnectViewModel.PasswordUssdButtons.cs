/*
 * Handles the masked Wi-Fi password box, its show/hide button, and the plus buttons beside the
 * self-number and balance USSD fields of two provider slots, 0 and 1. Typed text goes into
 * `_model.Config.BlockWifi.WifiPass`, and when the value changes the handler sets flags on the
 * config and on the model. Each plus button copies the code of the first entry in
 * `ThisAppCellProviders.ProvidersColl` whose `NameLocalized` equals the slot's provider name. Its
 * paired Update…State method then shows or hides the button column, depending on whether the field
 * still differs from that provider's code.
 */
using System.Windows.Controls;

namespace SolteRex
{
    public partial class NotifyConnectViewModel : ModuleNotifyBase
    {
        /// <summary>
        /// Rebuilds the real password from the box's change list, because in masked mode the box
        /// holds only bullets and the model holds the text.
        /// </summary>
        private void _textBoxEthernetWifi_Pass_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Also skips the call when the model or its Wi-Fi block is not yet set, so nothing is
            // written before a config exists.
            if (_textBoxEthernetWifi_Pass.Text == null || _model == null || _model.Config.BlockWifi == null)
                return;

            // submit this only because of charing symbol replacent to •
            // so updated props of character will not be caled, because of oveerwriting semi-edited text
            if (_isTextChangedInProgress)
                return;
            // Setting `Text` further down raises this handler again while it is still running;
            // this flag makes that nested call return at once.
            _isTextChangedInProgress = true;

            string wifiPass = "";
            if (_isEyeOpen)
            {
                wifiPass = _textBoxEthernetWifi_Pass.Text;
            }
            else
            {
                // In masked mode, each reported change removes its range from the stored password
                // and inserts the added text there. A typed character is kept and an added bullet
                // is replaced by the stored character at the same index; a bullet past the stored
                // length is dropped. A value pushed from the model for another password (the first
                // fill, another device) replaces bullets of another length; the box then shows the
                // stored password, which stays as it is.
                string storedPass = _model.Config.BlockWifi.WifiPass;
                string boxText = _textBoxEthernetWifi_Pass.Text;
                // Recovers the box length before the changes: the current length, plus each
                // removed count, minus each added count. Typing 'd' after "•••" gives 4 + 0 − 1 =
                // 3, which matches a stored "abc".
                int shownLength = boxText.Length;
                foreach (TextChange change in e.Changes)
                    shownLength += change.RemovedLength - change.AddedLength;
                // Starts from the stored password, so if the loop stops early the result is the
                // stored value unchanged.
                wifiPass = storedPass;
                foreach (TextChange change in e.Changes)
                {
                    // The check sits inside the loop, so a length mismatch stops it before the
                    // first change is applied.
                    if (shownLength != storedPass.Length)
                        break;
                    // Clamps offset and removed count to the working string, so `Remove` and
                    // `Insert` stay in range. For example, stored "abcd" and a backspace at the
                    // end give offset 3 and removed min(1, 4 − 3) = 1, which yields "abc".
                    int start = System.Math.Min(change.Offset, wifiPass.Length);
                    int removed = System.Math.Min(change.RemovedLength, wifiPass.Length - start);
                    string added = "";
                    // Reads the added characters from the box at their new positions, stopping at
                    // the box end so an offset beyond it adds nothing.
                    for (int i = change.Offset; i < change.Offset + change.AddedLength && i < boxText.Length; i++)
                    {
                        if (boxText[i] != '•')
                            added += boxText[i].ToString();
                        else
                        {
                            // impossible happen case - when error with differentiting saved pass and field value
                            if (i < storedPass.Length)
                                added += storedPass[i].ToString();
                        }
                    }
                    // Changes are applied in the order reported, each one to the result of the
                    // previous one.
                    wifiPass = wifiPass.Remove(start, removed).Insert(start, added);
                }
                string showMasked = "";
                foreach (char c in wifiPass)
                    showMasked += '•';
                // Shows one bullet per password character, so the box length again matches the
                // stored length on the next edit.
                _textBoxEthernetWifi_Pass.Text = showMasked;
                // Moves the caret to the end after the text is replaced.
                _textBoxEthernetWifi_Pass.CaretIndex = _textBoxEthernetWifi_Pass.Text.Length + 1;
            }

            // Writes only on a real change, so an edit that leaves the password the same does not
            // set `IsDirty` or `IsReloadBkgndIo`.
            if (_model.Config.BlockWifi.WifiPass != wifiPass)
            {
                _model.Config.BlockWifi.WifiPass = wifiPass;
                _model.Config.BlockWifi.IsDirty = true;
                _model.IsReloadBkgndIo = true;
            }

            // Reset only on this normal path; the early returns above leave the flag as they found
            // it.
            _isTextChangedInProgress = false;
        }

        /// <summary>
        /// Toggles between plain and masked display.
        /// </summary>
        private void Button_ShowWifiPass_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _isEyeOpen = !_isEyeOpen;
            UpdateEyeState();

            // Notifies `EthernetWifi_Pass` so that bindings read it again after the flag flips.
            OnPropertyChanged(nameof(EthernetWifi_Pass));
        }
        /// <summary>
        /// `FindResource` throws if the "passHide" or "passShow" key is missing from the
        /// application resources.
        /// </summary>
        private void UpdateEyeState()
        {
            if (_isEyeOpen)
            {
                _buttonEthernetWifi_Pass.Content = _iconEyeOpen;
                _buttonEthernetWifi_Pass.ToolTip = System.Windows.Application.Current.FindResource("passHide").ToString();
            }
            else
            {
                _buttonEthernetWifi_Pass.Content = _iconEyeClosed;
                _buttonEthernetWifi_Pass.ToolTip = System.Windows.Application.Current.FindResource("passShow").ToString();
            }
        }


        /// <summary>
        /// Fills slot 0's self-number field from the matching provider. With no match, or with no
        /// model, the field is left as it is.
        /// </summary>
        private void Button_Plus_SelfNumberUssd0_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_model != null)
            {
                foreach (CellProvider cellProvider in ThisAppCellProviders.ProvidersColl)
                {
                    // Matching is exact and by localized name, and only the first match counts. A
                    // null provider name matches only a provider whose `NameLocalized` is null.
                    if (TcpIp_Provider0 == cellProvider.NameLocalized)
                    {
                        TcpIp_SelfNumberUssd0 = cellProvider.UssdSelfNumber;
                        OnPropertyChanged(nameof(TcpIp_SelfNumberUssd0));
                        break;
                    }
                }
            }
            // Runs even without a model, so the button's visibility always follows the field's
            // current value.
            UpdateSelfNumberUssd0State();
        }
        /// <summary>
        /// The plus column is shown whenever the field differs from the provider's code, or when no
        /// provider matches the name.
        /// </summary>
        private void UpdateSelfNumberUssd0State()
        {
            // Stays true unless a matching provider is found whose code equals the field.
            var differs = true;
            foreach (CellProvider cellProvider in ThisAppCellProviders.ProvidersColl)
            {
                if (TcpIp_Provider0 == cellProvider.NameLocalized)
                {
                    if (TcpIp_SelfNumberUssd0 != cellProvider.UssdSelfNumber)
                        break;
                    differs = false;
                    break;
                }
            }
            if (differs)
            {
                // Gives the plus button a 25-pixel column and a 4-pixel gap, and shrinks the text
                // box to a 0.7 star share.
                _gridSelfNumberUssd0.ColumnDefinitions[0].Width = new System.Windows.GridLength(0.7, System.Windows.GridUnitType.Star);
                _gridSelfNumberUssd0.ColumnDefinitions[1].Width = new System.Windows.GridLength(25, System.Windows.GridUnitType.Pixel);
                _textBoxSelfNumberUssd0.Margin = new System.Windows.Thickness(0, 0, 4, 0);
            }
            else
            {
                // Collapses the plus column to zero width, so the text box takes the full row and
                // loses its right margin.
                _gridSelfNumberUssd0.ColumnDefinitions[0].Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                _gridSelfNumberUssd0.ColumnDefinitions[1].Width = new System.Windows.GridLength(0, System.Windows.GridUnitType.Pixel);
                _textBoxSelfNumberUssd0.Margin = new System.Windows.Thickness(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Same as the slot 0 handler, but for provider slot 1 and its self-number field.
        /// </summary>
        private void Button_Plus_SelfNumberUssd1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_model != null)
            {
                foreach (CellProvider cellProvider in ThisAppCellProviders.ProvidersColl)
                {
                    if (TcpIp_Provider1 == cellProvider.NameLocalized)
                    {
                        TcpIp_SelfNumberUssd1 = cellProvider.UssdSelfNumber;
                        OnPropertyChanged(nameof(TcpIp_SelfNumberUssd1));
                        break;
                    }
                }
            }
            UpdateSelfNumberUssd1State();
        }
        /// <summary>
        /// Same rule as slot 0, applied to slot 1's self-number grid and text box.
        /// </summary>
        private void UpdateSelfNumberUssd1State()
        {
            var differs = true;
            foreach (CellProvider cellProvider in ThisAppCellProviders.ProvidersColl)
            {
                if (TcpIp_Provider1 == cellProvider.NameLocalized)
                {
                    if (TcpIp_SelfNumberUssd1 != cellProvider.UssdSelfNumber)
                        break;
                    differs = false;
                    break;
                }
            }
            if (differs)
            {
                _gridSelfNumberUssd1.ColumnDefinitions[0].Width = new System.Windows.GridLength(0.7, System.Windows.GridUnitType.Star);
                _gridSelfNumberUssd1.ColumnDefinitions[1].Width = new System.Windows.GridLength(25, System.Windows.GridUnitType.Pixel);
                _textBoxSelfNumberUssd1.Margin = new System.Windows.Thickness(0, 0, 4, 0);
            }
            else
            {
                _gridSelfNumberUssd1.ColumnDefinitions[0].Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                _gridSelfNumberUssd1.ColumnDefinitions[1].Width = new System.Windows.GridLength(0, System.Windows.GridUnitType.Pixel);
                _textBoxSelfNumberUssd1.Margin = new System.Windows.Thickness(0, 0, 0, 0);
            }
        }


        /// <summary>
        /// Copies the matching provider's balance code, `Ussd`, into slot 0's balance field.
        /// </summary>
        private void Button_Plus_BalanceUssd0_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_model != null)
            {
                foreach (CellProvider cellProvider in ThisAppCellProviders.ProvidersColl)
                {
                    if (TcpIp_Provider0 == cellProvider.NameLocalized)
                    {
                        TcpIp_BalanceUssd0 = cellProvider.Ussd;
                        OnPropertyChanged(nameof(TcpIp_BalanceUssd0));
                        break;
                    }
                }
            }
            UpdateBalanceUssd0State();
        }
        /// <summary>
        /// Compares slot 0's balance field with the provider's `Ussd` and toggles the plus column
        /// the same way.
        /// </summary>
        private void UpdateBalanceUssd0State()
        {
            var differs = true;
            foreach (CellProvider cellProvider in ThisAppCellProviders.ProvidersColl)
            {
                if (TcpIp_Provider0 == cellProvider.NameLocalized)
                {
                    if (TcpIp_BalanceUssd0 != cellProvider.Ussd)
                        break;
                    differs = false;
                    break;
                }
            }
            if (differs)
            {
                _gridBalanceUssd0.ColumnDefinitions[0].Width = new System.Windows.GridLength(0.7, System.Windows.GridUnitType.Star);
                _gridBalanceUssd0.ColumnDefinitions[1].Width = new System.Windows.GridLength(25, System.Windows.GridUnitType.Pixel);
                _textBoxBalanceUssd0.Margin = new System.Windows.Thickness(0, 0, 4, 0);
            }
            else
            {
                _gridBalanceUssd0.ColumnDefinitions[0].Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                _gridBalanceUssd0.ColumnDefinitions[1].Width = new System.Windows.GridLength(0, System.Windows.GridUnitType.Pixel);
                _textBoxBalanceUssd0.Margin = new System.Windows.Thickness(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Slot 1 counterpart of the balance plus handler.
        /// </summary>
        private void Button_Plus_BalanceUssd1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_model != null)
            {
                foreach (CellProvider cellProvider in ThisAppCellProviders.ProvidersColl)
                {
                    if (TcpIp_Provider1 == cellProvider.NameLocalized)
                    {
                        TcpIp_BalanceUssd1 = cellProvider.Ussd;
                        OnPropertyChanged(nameof(TcpIp_BalanceUssd1));
                        break;
                    }
                }
            }
            UpdateBalanceUssd1State();
        }
        /// <summary>
        /// Slot 1 counterpart of the balance state update.
        /// </summary>
        private void UpdateBalanceUssd1State()
        {
            var differs = true;
            foreach (CellProvider cellProvider in ThisAppCellProviders.ProvidersColl)
            {
                if (TcpIp_Provider1 == cellProvider.NameLocalized)
                {
                    if (TcpIp_BalanceUssd1 != cellProvider.Ussd)
                        break;
                    differs = false;
                    break;
                }
            }
            if (differs)
            {
                _gridBalanceUssd1.ColumnDefinitions[0].Width = new System.Windows.GridLength(0.7, System.Windows.GridUnitType.Star);
                _gridBalanceUssd1.ColumnDefinitions[1].Width = new System.Windows.GridLength(25, System.Windows.GridUnitType.Pixel);
                _textBoxBalanceUssd1.Margin = new System.Windows.Thickness(0, 0, 4, 0);
            }
            else
            {
                _gridBalanceUssd1.ColumnDefinitions[0].Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                _gridBalanceUssd1.ColumnDefinitions[1].Width = new System.Windows.GridLength(0, System.Windows.GridUnitType.Pixel);
                _textBoxBalanceUssd1.Margin = new System.Windows.Thickness(0, 0, 0, 0);
            }
        }
    }
}
