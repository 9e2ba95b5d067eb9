using System;
using System.IO;

namespace SolteRex
{
    /// <summary>
    /// Папка программы (рядом с ней лежат ini-файлы, devices, шаблоны выходов, новости).
    /// </summary>
    public static class SLibX
    {
        public static string DirName { get; set; } = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
    }

    /// <summary>
    /// Папка данных пользователя программы; создаётся при первом обращении.
    /// </summary>
    public static class LibFs
    {
        public static string DirAppData
        {
            get
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SolteRex");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }

    public static class Files
    {
        /// <summary>false, если файл удалить не удалось.</summary>
        public static bool DeleteFile(string fileName)
        {
            try
            {
                File.Delete(fileName);
                return true;
            }
            catch (Exception ex)
            {
                Program.TraceMod(DebugLevel.Error, "Files", "Ошибка удаления " + fileName + ": " + ex.Message);
                return false;
            }
        }
    }
}
