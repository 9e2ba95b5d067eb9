using System;
using System.Diagnostics;
using System.IO;

namespace SolteRex
{
    /// <summary>
    /// Общее для всей программы: настройки, папка программы, журнал трассировки.
    /// </summary>
    public static partial class Program
    {
        /// <summary>Настройки программы; программа при запуске ставит прочитанные из файла.</summary>
        public static AppConfig Config { get; set; } = new AppConfig();

        public static string DirName => SLibX.DirName;

        /// <summary>Строка журнала трассировки: время, уровень, модуль, текст.</summary>
        public static void TraceMod(DebugLevel level, string module, string text)
        {
            Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " [" + level + "] " + module + ": " + text);
        }

        /// <summary>
        /// Папка, запомненная в Config.FolderPaths[index] для диалога выбора файла, или "Мои документы",
        /// если её нет. Список дополняется до index, чтобы после диалога туда можно было записать папку.
        /// </summary>
        public static string GetInitialFolderOrDefault(uint index)
        {
            while (Config.FolderPaths.Count <= index)
                Config.FolderPaths.Add("");
            string dir = Config.FolderPaths[(int)index];
            return Directory.Exists(dir) ? dir : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

#if WINDOWS
        // Ставит программа WPF: главное окно (владелец диалогов) и команда справки для меню.
        // Части partial-класса не переходят из сборки в сборку, поэтому свойства здесь.
        public static System.Windows.Window CurrentWindow { get; set; }
        public static System.Windows.Input.ICommand HelpCommand { get; set; }
#endif
    }
}
