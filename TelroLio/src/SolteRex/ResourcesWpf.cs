using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace SolteRex
{
    /// <summary>
    /// Ресурсы программы: тексты и картинки, вложенные в сборку (pack://application:,,,/...).
    /// Путь задаётся полным pack-адресом или относительно корня сборки.
    /// </summary>
    public static class ResourcesWpf
    {
        /// <summary>
        /// Текст ресурса; пустая строка, если такого ресурса нет.
        /// </summary>
        public static string ReadText(string path)
        {
            try
            {
                var info = Application.GetResourceStream(ToUri(path));
                if (info == null) return "";
                using (var reader = new StreamReader(info.Stream))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (IOException)
            {
                return "";
            }
        }

        /// <summary>
        /// Картинка ресурса. Рисунков программы в репозитории нет: для отсутствующего ресурса
        /// - прозрачная заготовка GuiImages.Blank.
        /// </summary>
        public static Image LoadImage(string path)
        {
            try
            {
                var bitmap = new BitmapImage(ToUri(path));
                bitmap.Freeze();
                return new Image { Source = bitmap };
            }
            catch (IOException)
            {
                return new Image { Source = GuiImages.Blank };
            }
        }

        private static Uri ToUri(string path)
        {
            if (path.StartsWith("pack:", StringComparison.OrdinalIgnoreCase))
                return new Uri(path, UriKind.Absolute);
            return new Uri("pack://application:,,,/" + path.Replace('\\', '/'), UriKind.Absolute);
        }
    }
}
