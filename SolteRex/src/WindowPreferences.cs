namespace SolteRex
{
    /// <summary>
    /// Положение и размер окна, запомненные в настройках программы (AppConfig.Pref*).
    /// Окно берёт их при открытии (Load) и запоминает при закрытии (Save).
    /// </summary>
    public class WindowPreferences
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Width { get; set; }       // 0 - окно ещё не запоминалось
        public double Height { get; set; }
        public bool Maximized { get; set; }

#if WINDOWS
        public void Load(System.Windows.Window w)
        {
            if (Width <= 0) return;
            w.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            w.Left = Left;
            w.Top = Top;
            // Окно, подгоняемое под содержимое или без изменения размера, свой размер не берёт.
            if (w.SizeToContent == System.Windows.SizeToContent.Manual && w.ResizeMode != System.Windows.ResizeMode.NoResize)
            {
                w.Width = Width;
                w.Height = Height;
            }
            if (Maximized) w.WindowState = System.Windows.WindowState.Maximized;
        }

        public void Save(System.Windows.Window w)
        {
            var r = w.RestoreBounds;    // размер в обычном (не развёрнутом) состоянии
            if (r.IsEmpty) return;
            Left = r.Left;
            Top = r.Top;
            Width = r.Width;
            Height = r.Height;
            Maximized = w.WindowState == System.Windows.WindowState.Maximized;
        }
#endif
    }
}
