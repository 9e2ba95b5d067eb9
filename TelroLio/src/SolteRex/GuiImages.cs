/*
 * Hands out the interface's pictures as static properties, each of which builds a new Image
 * element around the single shared bitmap Blank on every read. All properties go through Picture,
 * so they differ only by name, and every read costs one new element, not a new bitmap.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SolteRex
{
    /// <summary>
    /// Картинки интерфейса. Каждое обращение дает новый Image, чтобы его можно было вставить
    /// в любое место дерева элементов. Рисунков программы в репозитории нет, поэтому все они -
    /// одна прозрачная заготовка 16x16.
    /// </summary>
    public static class GuiImages
    {
        /// <summary>
        /// Прозрачная заготовка 16x16 (ее же дает ResourcesWpf вместо отсутствующего рисунка).
        /// </summary>
        internal static readonly BitmapSource Blank = CreateBlank();

        /// <summary>
        /// Builds the blank in Bgra32, 4 bytes per pixel: the buffer holds 16 × 16 × 4 = 1024
        /// bytes, and each row is 16 × 4 = 64 bytes wide, which is the stride passed last.
        /// </summary>
        private static BitmapSource CreateBlank()
        {
            BitmapSource b = BitmapSource.Create(16, 16, 96, 96, PixelFormats.Bgra32, null, new byte[16 * 16 * 4], 16 * 4);
            // Freezing makes the bitmap read-only, which lets the one instance serve as Source for
            // many Image elements and be used from any thread.
            b.Freeze();
            return b;
        }

        private static Image Picture()
        {
            // A fresh element is needed because a WPF element can have only one parent; the bitmap
            // behind it is shared.
            return new Image { Source = Blank };
        }

        public static Image IconAdd => Picture();
        public static Image IconEyeOpen => Picture();
        public static Image IconEyeClosed => Picture();
        public static Image ShlGuardQuick => Picture();
        public static Image ShlGuardPause => Picture();
        public static Image ShlGuardAuto => Picture();
        public static Image ShlGuardAlways => Picture();
        public static Image ShlGuardQuiet => Picture();
        public static Image ShlGuardNight => Picture();
        public static Image ShlGuardSched => Picture();
        public static Image ShlInvert => Picture();
        public static Image ShlFireTwoSmoke => Picture();
        public static Image ShlFireOneSmoke => Picture();
        public static Image ShlFireTwoHot => Picture();
        public static Image ShlFireOne => Picture();
        public static Image Lvl020 => Picture();
        public static Image Lvl040 => Picture();
        public static Image Lvl060 => Picture();
        public static Image Lvl080 => Picture();
        public static Image Lvl100 => Picture();
        public static Image IconRefresh => Picture();
        public static Image IconPrevious => Picture();
        public static Image IconNext => Picture();
        public static Image KeyFob => Picture();
        public static Image ShlKtsModeOnOffForce => Picture();
        public static Image ShlKtsAlarmShortPress => Picture();
        public static Image UsrSms => Picture();
        public static Image UsrVoice => Picture();
        public static Image OutConst => Picture();
        public static Image OutPulse => Picture();
        public static Image IconDelete => Picture();
        public static Image IconSettings => Picture();
        public static Image IconDeleteLight => Picture();
    }
}
