/*
 * Keeps branding texts as XML under App_Data: Load reads them, or gives empty defaults when no
 * file exists, and SaveSettings writes the current values back, creating the folder if needed.
 */
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Web.Hosting;
using System.Xml.Serialization;

namespace WebPAv2.Models
{
    /// <summary>
    /// Оформление кабинета (App_Data/Settings.xml); логотип - Images/logo.png
    /// </summary>
    public class SettingsModel
    {
        [Display(Name = "Название компании")]
        public string NameCompany { get; set; } = "";

        [Display(Name = "Телефон")]
        public string Phone { get; set; } = "";

        [Display(Name = "Техническая поддержка")]
        public string Support { get; set; } = "";

        [Display(Name = "Обратная связь")]
        public string Feedback { get; set; } = "";

        static string FilePath => HostingEnvironment.MapPath("~/App_Data/Settings.xml");

        public static SettingsModel Load()
        {
            // When there is no file yet, the instance's four texts are empty strings, not null.
            if (!File.Exists(FilePath))
                return new SettingsModel();
            using (var stream = File.OpenRead(FilePath))
                return (SettingsModel)new XmlSerializer(typeof(SettingsModel)).Deserialize(stream);
        }

        public void SaveSettings()
        {
            // CreateDirectory does nothing if App_Data already exists, and File.Create then
            // overwrites any earlier file.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            using (var stream = File.Create(FilePath))
                new XmlSerializer(typeof(SettingsModel)).Serialize(stream, this);
        }
    }
}
