using System;
using System.IO;
using System.Xml.Serialization;

namespace SolteRex
{
    /// <summary>
    /// Сохранение объектов в XML-файлы и чтение из них (XmlSerializer).
    /// </summary>
    public static class Xmler
    {
        /// <summary>false, если файл не записан.</summary>
        public static bool SaveSerialize(string fileName, object obj)
        {
            try
            {
                using (var stream = File.Create(fileName))
                    new XmlSerializer(obj.GetType()).Serialize(stream, obj);
                return true;
            }
            catch (Exception ex)
            {
                Program.TraceMod(DebugLevel.Error, "Xmler", "Ошибка записи " + fileName + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>Объект из файла или null, если файл не читается.</summary>
        public static object LoadSerialize(string fileName, Type type)
        {
            try
            {
                using (var stream = File.OpenRead(fileName))
                    return new XmlSerializer(type).Deserialize(stream);
            }
            catch (Exception ex)
            {
                Program.TraceMod(DebugLevel.Warning, "Xmler", "Ошибка чтения " + fileName + ": " + ex.Message);
                return null;
            }
        }
    }
}
