/*
 * Keeps two flags, Sms and Voice, in step with two bit masks, MaskSms and MaskVoice, for the bits
 * held in Typ. A click on an image flips the matching flag and then sets or clears the Typ bits in
 * that mask. Each mask change runs a callback that works the flag out again from the new mask, so
 * a write to a mask from outside also updates the flag. Typ should be set before the masks or any
 * clicks, since every test and update uses its bits.
 */
namespace SolteRex
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for UsersNotifyControl.xaml
    /// </summary>
    public partial class UserNotifyControl : UserControl
    {
        #region PROPERTIES
        /// <summary>
        /// Passes the image source from GuiImages through for binding; it is read-only, so there is
        /// no dependency property or change notification behind it.
        /// </summary>
        public ImageSource UsrSmsPng
        {
            get { return GuiImages.UsrSms.Source; }
        }

        public ImageSource UsrVoicePng
        {
            get { return GuiImages.UsrVoice.Source; }
        }
        #endregion PROPERTIES

        #region DependencyProperties
        /// <summary>
        /// Typ has no change callback, so setting it later does not update Sms or Voice until one
        /// of the masks changes.
        /// </summary>
        public static DependencyProperty TypProperty =
        DependencyProperty.Register("Typ"
        , typeof(DeviceBlockUserFlags)
        , typeof(UserNotifyControl));

        public DeviceBlockUserFlags Typ
        {
            get { return (DeviceBlockUserFlags)this.GetValue(TypProperty); }
            set { this.SetValue(TypProperty, value); }
        }

        public static DependencyProperty SmsProperty =
        DependencyProperty.Register("Sms"
        , typeof(bool)
        , typeof(UserNotifyControl));

        public bool Sms
        {
            get { return (bool)this.GetValue(SmsProperty); }
            set { this.SetValue(SmsProperty, value); }
        }

        public static DependencyProperty VoiceProperty =
        DependencyProperty.Register("Voice"
        , typeof(bool)
        , typeof(UserNotifyControl));

        public bool Voice
        {
            get { return (bool)this.GetValue(VoiceProperty); }
            set { this.SetValue(VoiceProperty, value); }
        }

        /// <summary>
        /// Defaults to zero. WPF runs the callback only when the value really changes, so writing
        /// the same mask again leaves Sms as it is.
        /// </summary>
        public static DependencyProperty MaskSmsProperty =
        DependencyProperty.Register("MaskSms"
        , typeof(uint)
        , typeof(UserNotifyControl)
        , new PropertyMetadata(new PropertyChangedCallback(OnMaskSmsPropertyChanged)));

        public uint MaskSms
        {
            get { return (uint)this.GetValue(MaskSmsProperty); }
            set { this.SetValue(MaskSmsProperty, value); }
        }

        public static DependencyProperty MaskVoiceProperty =
        DependencyProperty.Register("MaskVoice"
        , typeof(uint)
        , typeof(UserNotifyControl)
        , new PropertyMetadata(new PropertyChangedCallback(OnMaskVoicePropertyChanged)));

        public uint MaskVoice
        {
            get { return (uint)this.GetValue(MaskVoiceProperty); }
            set { this.SetValue(MaskVoiceProperty, value); }
        }

        public static DependencyProperty VoiceVisibilityProperty =
        DependencyProperty.Register("VoiceVisibility"
        , typeof(Visibility)
        , typeof(UserNotifyControl)
        , new PropertyMetadata(new PropertyChangedCallback(OnVoiceVisibilityPropertyChanged)));

         public Visibility VoiceVisibility
        {
            get { return (Visibility)this.GetValue(VoiceVisibilityProperty); }
            set { this.SetValue(VoiceVisibilityProperty, value); }
        }
        #endregion DependencyProperties

        #region CONSTRUCTOR
        public UserNotifyControl()
        {
            InitializeComponent();
        }
        #endregion CONSTRUCTOR

        #region EVENT_CONTROL_HANDLER
        /// <summary>
        /// Any Image other than PART_sms counts as the voice image. Example with Typ 4 and MaskSms
        /// 1: a click sets Sms true and MaskSms to 5, then the callback sees 5 &amp; 4 != 0 and
        /// keeps Sms true. A second click gives 5 &amp; ~4 = 1, and Sms becomes false.
        /// </summary>
        private void ImageMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is Image)
            {
                if (sender == PART_sms)
                {
                    Sms = !Sms;
                    if (Sms)
                        MaskSms |= (uint)Typ;
                    else
                        MaskSms &= ~(uint)Typ;

                    // Returning here stops the same click from also toggling Voice.
                    return;
                }
                Voice = !Voice;
                if (Voice)
                    MaskVoice |= (uint)Typ;
                else
                    MaskVoice &= ~(uint)Typ;
            }
        }
        #endregion EVENT_CONTROL_HANDLER

        #region EVENT_PROPERTIES_CHANGED
        private static void OnMaskSmsPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var v = (uint)e.NewValue;
            (sender as UserNotifyControl).UpdateVisualSms(v);
        }

        private static void OnMaskVoicePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var v = (uint)e.NewValue;
            (sender as UserNotifyControl).UpdateVisualVoice(v);
        }

        private static void OnVoiceVisibilityPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var v = (Visibility)e.NewValue;
            (sender as UserNotifyControl).UpdateVoiceVisibility(v);
        }
        #endregion EVENT_PROPERTIES_CHANGED

        #region METHODS
        /// <summary>
        /// If Typ has several bits, the flag is on when any one of them is set in the mask, while a
        /// click sets or clears all of them at once.
        /// </summary>
        private void UpdateVisualSms(uint mask)
        {
            if ((mask & (uint)Typ) != 0)
                Sms = true;
            else
                Sms = false;
        }

        /// <summary>
        /// Uses the same rule as UpdateVisualSms, applied to MaskVoice and the Voice flag.
        /// </summary>
        private void UpdateVisualVoice(uint mask)
        {
            if ((mask & (uint)Typ) != 0)
                Voice = true;
            else
                Voice = false;
        }

        private void UpdateVoiceVisibility(Visibility vis)
        {
            VoiceVisibility = vis;
        }
        #endregion METHODS
    }
}
