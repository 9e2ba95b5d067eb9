/*
 * Shows the news items for one device type one at a time in an embedded browser, and fetches fresh
 * news from the vendor updates page on a worker thread. The manager holds the news and the current
 * index per device type; UpdateUI reads them, and the previous and next buttons move the index.
 * RenewPeriodMs switches the worker between a one-shot request, whose result or error is shown
 * when the thread finishes, and repeated polling that only updates the manager. The window sets it
 * to 0 when loaded, so the refresh button makes one request per click.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Diagnostics;
using System.ComponentModel;
using System.Threading;
using System.Net;
using System.IO;


namespace SolteRex
{
	/// <summary>
	/// Логика взаимодействия для Window.News.xaml
	/// </summary>
	public partial class WindowNews : Window
	{
        #region Private variables

        private ModuleThreadBase _thread;
        private string _threadError;
        private MirevelDeviceTyp _typ;
        private MirevelNewsManager _manager;

        #endregion

        #region Public constants

        /// <summary>
        /// Delay before the first automatic request, in milliseconds (60 s); RENEW_PERIOD_REGULAR
        /// is the 24 h period used afterwards.
        /// </summary>
        public const double RENEW_PERIOD_START = 60 * 1000;
        public const double RENEW_PERIOD_REGULAR = 24 * 3600 * 1000;
        private const string NPP_MIREVEL_GEOLOCATION_REPORT = "http://mc.yandex.ru/watch/COUNTER_ID?page-url=http%3A%2F%2Fwww.vendor.example%2Fupdates%2F&browser-info=j%3A1%3As%3A1920x1080x24%3Ask%3A1%3Af%3A11.2.202%3Afpr%3A394103281901%3Aw%3A1904x882%3Az%3A420%3Ai%3A20140612132913%3Aet%3A1402554554%3Aen%3Autf-8%3Av%3A532%3Ac%3A1%3Ala%3Aru-ru%3Aar%3A1%3Anb%3A1%3Acl%3A205%3Als%3A1345877138374%3Arqn%3A17%3Arn%3A679126097%3Ahid%3A4352607%3Ads%3A%2C%2C%2C%2C%2C%2C%2C%2C74%2C1305%2C1305%2C58%2C993%3Awn%3A40512%3Ahl%3A6%3Arqnl%3A1%3Ast%3A1402554554";
        /// <summary>
        /// Page fetched by the worker and opened in the default browser by the view-all button.
        /// </summary>
        private const string NPP_MIREVEL_UPDATES = @"http://www.vendor.example/updates/";

        #endregion

        #region Public properties

        /// <summary>
        /// 0 means a single request made at once; any other value is the wait between automatic
        /// requests.
        /// </summary>
        public double RenewPeriodMs
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        public WindowNews(MirevelNewsManager manager, MirevelDeviceTyp typ)
		{
            _manager = manager;
            _typ = typ;

			this.InitializeComponent();
            
            this.Owner = Program.CurrentWindow;
            this.ShowInTaskbar = false;

            _thread = null;
            _threadError = "";
            RenewPeriodMs = RENEW_PERIOD_START;

            // Images
            // ------
            Image imagePrevious = new Image();
            imagePrevious.Source = GuiImages.IconPrevious.Source;            
            PART_buttonPrevious.Content = imagePrevious;
            Image imageNext = new Image(); 
            imageNext.Source = GuiImages.IconNext.Source;
            PART_buttonNext.Content = imageNext;
            Image imageRefresh = new Image();
            imageRefresh.Source = GuiImages.IconRefresh.Source;
            PART_buttonRefresh.Content = imageRefresh;

            // Load preferencies
            // -----------------
            Program.Config.PrefNews.Load(this);
		}

        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Switches the worker to one-shot mode, so that OnThreadFinished shows the result of
            // each refresh.
            RenewPeriodMs = 0;
            _manager.InitIndex(_typ);
            UpdateUI();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Save preferences
            // ----------------
            Program.Config.PrefNews.Save(this);
        }

        /// <summary>
        /// Shows the item at the manager's current index, or a placeholder if the device type has
        /// no news. For example, with ItemIndex 0 and 3 items the title ends in "(1 из 3)",
        /// Previous is disabled and Next is enabled.
        /// </summary>
        private void UpdateUI()
        {
            MirevelDeviceNews news = _manager.Search(_typ);
            if (news != null && news.Items.Count > 0)
            {
                MirevelDeviceNewsItem item = news.Items[news.ItemIndex];
                Title = "Новости для " + MirevelDevices.GetDesc(_typ) + " (" + 
                    (news.ItemIndex + 1).ToString() + " из " + news.Items.Count.ToString() + ")";
                PART_buttonPrevious.IsEnabled = news.ItemIndex > 0;
                PART_buttonNext.IsEnabled = news.ItemIndex + 1 < news.Items.Count;
                PART_textBoxDate.Text = item.Date;
                PART_labelDate.Visibility = Visibility.Visible;
                PART_textBoxDate.Visibility = Visibility.Visible;

                DisplayHtmlText(item.Html);

                // Every item in the list is marked, not only the one displayed.
                foreach (var i in news.Items)
                    i.HaveSeen = true; // Зафиксировать просмотр
            }
            else
            {
                Title = "Новости для " + MirevelDevices.GetDesc(_typ);
                PART_buttonPrevious.IsEnabled = false;
                PART_buttonNext.IsEnabled = false;
                PART_textBoxDate.Text = "";
                PART_labelDate.Visibility = Visibility.Hidden;
                PART_textBoxDate.Visibility = Visibility.Hidden;

                DisplayHtmlText("Нет доступных новостей");
            }
        }

        /// <summary>
        /// Keeps the embedded browser on the generated page: absolute http and https links open in
        /// the default browser instead, and all other navigation with a Uri is cancelled.
        /// </summary>
        private void PART_webNews_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // A navigation with no Uri is let through without cancelling.
            if (e.Uri == null)
            {
                return;
            }

            if (e.Uri.IsAbsoluteUri &&
                (e.Uri.Scheme == Uri.UriSchemeHttp || e.Uri.Scheme == Uri.UriSchemeHttps))
            {
                try
                {
                    // Запрет уход со страницы. При появлении ссылки на странице искать в этой программе в методе
                    // DisplayHtmlText(...) 
                    Process.Start(e.Uri.ToString());
                }
                catch
                {
                    // If the external browser can't be started, the navigation is not cancelled
                    // and the link opens inside the control.
                    return;
                }
            }

            e.Cancel = true;
        }

        /// <summary>
        /// Wraps the text in a UTF-8 page with a fixed font; the text is inserted as is, so markup
        /// in news items renders.
        /// </summary>
        private void DisplayHtmlText(string htmlText)
        {
            PART_webNews.NavigateToString("<html><head><title>HTML Document</title><meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\"/>"
                + "</head><body><p style=\"font: 10pt/11pt Segoe UI, Georgia, serif; color: #000000;\">" + htmlText + "</p></body></html>");

            // Removing before adding keeps exactly one subscription even though this method runs
            // on every page change.
            PART_webNews.Navigating -= new NavigatingCancelEventHandler(PART_webNews_Navigating);
            PART_webNews.Navigating += new NavigatingCancelEventHandler(PART_webNews_Navigating);
        }

        /// <summary>
        /// The index bounds are checked here as well as through the button's IsEnabled state.
        /// </summary>
        private void PART_buttonPrevious_Click(object sender, RoutedEventArgs e)
        {
            MirevelDeviceNews news = _manager.Search(_typ);
            if (news != null && news.Items.Count > 0)
            {
                if (news.ItemIndex > 0)
                {
                    news.ItemIndex--;
                    UpdateUI();
                }
            }
        }

        private void PART_buttonNext_Click(object sender, RoutedEventArgs e)
        {
            MirevelDeviceNews news = _manager.Search(_typ);
            if (news != null && news.Items.Count > 0)
            {
                if (news.ItemIndex + 1 < news.Items.Count)
                {
                    news.ItemIndex++;
                    UpdateUI();
                }
            }
        }

        private void PART_buttonRefresh_Click(object sender, RoutedEventArgs e)
        {
            // If a request is already running, StartThread does nothing and this message stays
            // until the running request finishes.
            DisplayHtmlText("Выполняется синхронизация...");
            StartThread();
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog.
            DialogResult = true; // Результат Ok
            return;
        }

        private void PART_buttonViewAll_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(NPP_MIREVEL_UPDATES);
        }

        /// <summary>
        /// Starts a worker only if none exists, and passes the current UI culture to it.
        /// </summary>
        public void StartThread()
        {
            if (_thread == null)
            {
                _thread = new ModuleThreadBase("NewsThread", ExecuteThread);
                _thread.Finished += OnThreadFinished;
                _thread.StartThread(Thread.CurrentThread.CurrentUICulture);
            }
        }

        /// <summary>
        /// Unsubscribes before stopping, so OnThreadFinished does not run for a worker stopped
        /// here.
        /// </summary>
        public void StopThread()
        {
            if (_thread != null)
            {
                _thread.Finished -= OnThreadFinished;
                _thread.StopThread();
                _thread = null;
            }
        }

        private void OnThreadFinished(object sender, object data)
        {
            // Clearing the reference lets the next refresh start a new worker.
            _thread = null;

            // Если нет автоматического обновления, то разбираем (выводим на форму) результат запроса
            if (RenewPeriodMs == 0)
            {
                if (_threadError == "")
                {
                    _manager.InitIndex(_typ);
                    UpdateUI();
                }
                else
                {
                    DisplayHtmlText("Ошибка: " + _threadError);
                }
            }
        }

        /// <summary>
        /// Checks every 100 ms whether the worker was stopped and whether RenewPeriodMs has passed
        /// since the last request. With 0 it requests at once; otherwise the first wait is 60 s,
        /// and after that the period becomes 24 h. In one-shot mode the first failure is stored in
        /// _threadError and ends the loop; in polling mode a failed request is skipped until the
        /// next period.
        /// </summary>
        private void ExecuteThread()
        {
            _threadError = "";
            DateTime _time = DateTime.Now;

            while (true)
            {
                Thread.Sleep(100);
                if (_thread.IsRun == false)
                {
                    // Поток остановлен
                    break;
                }

                if ((DateTime.Now - _time).TotalMilliseconds < RenewPeriodMs)
                {
                    // Ещё не пора запрашивать сервер
                    continue;
                }

                _time = DateTime.Now;
                if (RenewPeriodMs != 0)
                {
                    // Сменить автоматическое обновление с периодом старта 60 сек. на регулярный период 24 часа
                    RenewPeriodMs = RENEW_PERIOD_REGULAR;
                }

                StreamReader streamReader = null;
                HttpWebResponse response = null;
                try
                {
                    HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(NPP_MIREVEL_UPDATES);
                    request.Method = "GET";
                    response = (HttpWebResponse)request.GetResponse();
                    streamReader = new StreamReader(response.GetResponseStream());
                }
                catch (Exception error)
                {
                    if (RenewPeriodMs == 0)
                    {
                        _threadError = error.Message;
                        break;
                    }
                    continue;
                }

                string html = string.Empty;

                try
                {
                    html = streamReader.ReadToEnd();
                }
                catch (Exception error)
                { 
                    if (RenewPeriodMs == 0)
                    {
                        _threadError = error.Message;
                        break;
                    }
                    continue;
                }

                // An empty response, or one the manager rejects, sets _threadError only in
                // one-shot mode; polling ignores both.
                if (html.Length > 0)
                {
                    // Проверить обновлённые "Новости"
                    if (_manager.Convert(html) == false)
                    {
                        if (RenewPeriodMs == 0)
                        {
                            _threadError = "Неправильный формат данных";
                        }
                    }
                }
                else
                {
                    if (RenewPeriodMs == 0)
                    {
                        _threadError = "Данных не достаточно для синхронизации";
                    }
                }

                response.Close();

                if (RenewPeriodMs == 0)
                {
                    // Операция разовая, прерываем
                    break;
                }
            }
        }
    }

}
