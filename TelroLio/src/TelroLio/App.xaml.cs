using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using SolteRex;

namespace TelroLio
{
    /// <summary>
    /// Программа: язык интерфейса, настройки (Program.Config) и список приборов на время работы.
    /// При запуске читает их из файлов в папке программы, при выходе записывает.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>Настройки программы (AppConfig) в папке программы.</summary>
        private const string CONFIG_FILE_NAME = "TelroLio.xml";

        /// <summary>
        /// Файл выбора языка в папке программы: пока он есть, окно настроек предлагает язык
        /// (WindowConfig), а в файле хранится имя выбранного языка ("en-US").
        /// </summary>
        private const string LANG_FILE_NAME = "lang.ini";

        private const string LANG_DICTIONARY_PATH = "/src/TelroLio/Languages/lang.";

        private static readonly List<CultureInfo> _languages = new List<CultureInfo>
        {
            new CultureInfo("ru-RU"),   // язык кода программы, словарь App.xaml
            new CultureInfo("en-US")
        };

        private static CultureInfo _language;

        /// <summary>Языки интерфейса, для каждого - словарь Languages/lang.[имя].xaml.</summary>
        public static List<CultureInfo> Languages
        {
            get { return _languages; }
        }

        public static event EventHandler LanguageChanged;

        /// <summary>Список приборов программы (папка devices/), его показывает главное окно.</summary>
        public static MirevelDeviceManager DeviceManager { get; private set; }

        /// <summary>
        /// Язык интерфейса. Новый язык становится языком интерфейса потоков программы
        /// (CurrentUICulture, его читают списки приборов и окна) и меняет словарь строк.
        /// </summary>
        public static CultureInfo Language
        {
            get { return _language; }
            set
            {
                if (value.Equals(_language)) return;
                _language = value;

                Thread.CurrentThread.CurrentUICulture = value;
                CultureInfo.DefaultThreadCurrentUICulture = value;

                // Словарь прежнего языка - единственный словарь App.xaml - заменяется словарём нового.
                ResourceDictionary dict = new ResourceDictionary();
                dict.Source = new Uri("pack://application:,,," + LANG_DICTIONARY_PATH + value.Name + ".xaml", UriKind.Absolute);
                Current.Resources.MergedDictionaries[0] = dict;

                if (LanguageChanged != null) LanguageChanged(Current, EventArgs.Empty);
            }
        }

        private static string ConfigFileName
        {
            get { return Path.Combine(Program.DirName, CONFIG_FILE_NAME); }
        }

        private static string LangFileName
        {
            get { return Path.Combine(Program.DirName, LANG_FILE_NAME); }
        }

        /// <summary>
        /// До главного окна (StartupUri): настройки, язык, показ сообщений ядра, команда справки
        /// (её берёт главное меню при создании).
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Нет файла или он не читается - настройки по умолчанию.
            AppConfig config = null;
            if (File.Exists(ConfigFileName))
                config = Xmler.LoadSerialize(ConfigFileName, typeof(AppConfig)) as AppConfig;
            Program.Config = config ?? new AppConfig();

            // Сообщения ядра (и при чтении приборов) - диалогом программы.
            WindowMessageBox.Handler = WindowMessageBoxWpf.Show;
            Program.HelpCommand = ApplicationCommands.Help;

            Language = LoadLanguage();
            // Приборы берут канал связи из настроек.
            DeviceManager = new MirevelDeviceManager();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            DeviceManager.Save();
            Xmler.SaveSerialize(ConfigFileName, Program.Config);
            if (File.Exists(LangFileName))
                File.WriteAllText(LangFileName, Language.Name);
        }

        /// <summary>
        /// Язык из lang.ini, если там назван один из Languages; иначе русский.
        /// </summary>
        private static CultureInfo LoadLanguage()
        {
            if (File.Exists(LangFileName))
            {
                string name = File.ReadAllText(LangFileName).Trim();
                foreach (CultureInfo culture in _languages)
                {
                    if (culture.Name == name) return culture;
                }
            }
            return _languages[0];
        }
    }
}
