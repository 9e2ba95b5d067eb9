/*
 * Shows a splash window on its own STA thread with its own dispatcher, and closes it when another
 * thread asks. SplashWindowShow starts that thread, which builds the window, binds it to the
 * single static model and runs the dispatcher loop until the window closes. Percent and Text write
 * to that shared model, so callers can change the shown values while the splash is up.
 * SplashWindowHide only clears a static flag; the window's 50 ms timer sees it and closes the
 * window on its own thread.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Threading;


namespace SolteRex
{
    /// <summary>
    /// Логика взаимодействия для Window.Loading.xaml
    /// </summary>
    public partial class WindowLoading : Window
    {
        #region Public propertyes

        public static int Percent
        {
            get { return _model.Percent; }
            set { _model.Percent = value; }
        }

        public static string Text
        {
            get { return _model.Text; }
            set { _model.Text = value; }
        }

        #endregion

        #region Constructors

        static WindowLoading()
        {
            _splashActive = false;
            _model = new WindowLoadingModel();
        }

        public WindowLoading()
        {
            InitializeComponent();

            _timerUpdateToUI = new DispatcherTimer();
        }

        #endregion

        #region Event handlers

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PART_waitIndicator.Start();

            _timerUpdateToUI.Interval = new TimeSpan(0, 0, 0, 0, 50);
            _timerUpdateToUI.Tick += OnTimer;
            _timerUpdateToUI.Start();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _timerUpdateToUI.Stop();
            _timerUpdateToUI.Tick -= OnTimer;
        }

        #endregion

        #region Static methods

        public static void SplashWindowShow(string text)
        {
            // A second call while a splash is active does nothing, so only one splash thread
            // exists at a time.
            if (_splashActive == false)
            {
                _splashActive = true;
                Thread tSplash = new Thread(delegate()
                {
                    WindowLoading wndSplash = new WindowLoading();
                    wndSplash.DataContext = _model;
                    wndSplash.Title = Application.Current.FindResource("wait").ToString();
                    Text = text;
                    Percent = -1;
                    wndSplash.Show();
                    // Shutting down this dispatcher ends Dispatcher.Run below, which lets the
                    // splash thread finish.
                    wndSplash.Closed += new EventHandler(
                        delegate(object sender1, EventArgs e1)
                        { wndSplash.Dispatcher.InvokeShutdown(); });
                    System.Windows.Threading.Dispatcher.Run();
                });
            
                // WPF windows need an STA thread, and as a background thread it does not keep the
                // process alive.
                tSplash.SetApartmentState(ApartmentState.STA);
                tSplash.IsBackground = true;
                tSplash.Start();
            }
        }

        public static void SplashWindowHide()
        {
            _splashActive = false;
            // Gives the splash timer, which ticks every 50 ms, time to see the cleared flag and
            // close.
            Thread.Sleep(250);            
        }

        #endregion

        #region Private methods

        private void OnTimer(object sender, EventArgs e)
        {
            if (_splashActive == false)
            {
                Close();
            }
        }

        #endregion

        #region Private variables

        private static bool _splashActive;
        private DispatcherTimer _timerUpdateToUI;
        private static WindowLoadingModel _model;

        #endregion
    }
}
