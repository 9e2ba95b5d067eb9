using System;
using System.Collections.Generic;
using System.IO;

namespace SolteRex
{
    /// <summary>
    /// Шаблоны конфигурации одного типа прибора для одного вида объекта дерева (прибор, раздел, ППК,
    /// модуль): файлы templates/[тип прибора]/[вид объекта]/[имя шаблона].xml в папке программы.
    /// Шаблон - модель прибора с заданными TemplateName и TemplateTyp; применяется ApplyTemplate.
    /// </summary>
    public class MirevelTemplatesManager
    {
        private const string XML_DIR_NAME = "templates";

        private MirevelDeviceTyp _typ;
        private DeviceTreeItemTyp _templateTyp;

        /// <summary>
        /// Шаблоны, прочитанные из папки, по имени.
        /// </summary>
        public List<MirevelDeviceModel> Models { get; }

        public MirevelTemplatesManager(MirevelDeviceTyp typ, DeviceTreeItemTyp templateTyp)
        {
            _typ = typ;
            _templateTyp = templateTyp;
            Models = new List<MirevelDeviceModel>();
            Load();
        }

        private string GetTemplatesDir()
        {
            return Path.Combine(SLibX.DirName, XML_DIR_NAME, _typ.ToString(), _templateTyp.ToString());
        }

        private string GetTemplateFileName(string templateName)
        {
            return Path.Combine(GetTemplatesDir(), templateName + ".xml");
        }

        private void Load()
        {
            Models.Clear();
            string dir = GetTemplatesDir();
            if (!Directory.Exists(dir)) return;

            foreach (string file in Directory.GetFiles(dir, "*.xml"))
            {
                MirevelDeviceModel model = (MirevelDeviceModel)Xmler.LoadSerialize(file, typeof(MirevelDeviceModel));
                if (model == null) continue;
                model.ProcessAfterDeserialize();
                // All blocks of a template count as changed, so whatever is made from it writes the
                // template's whole configuration to the device.
                model.ProcessAfterDeserializeTemplate();
                Models.Add(model);
            }
            Models.Sort((a, b) => string.Compare(a.TemplateName, b.TemplateName, StringComparison.CurrentCulture));
        }

        public MirevelDeviceModel Search(string templateName)
        {
            foreach (MirevelDeviceModel model in Models)
            {
                if (model.TemplateName == templateName) return model;
            }
            return null;
        }

        /// <summary>
        /// Записывает модель как шаблон под её TemplateName (шаблон с тем же именем заменяется).
        /// </summary>
        public void Save(MirevelDeviceModel model)
        {
            string dir = GetTemplatesDir();
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

            if (!Xmler.SaveSerialize(GetTemplateFileName(model.TemplateName), model))
                WindowMessageBox.ShowError("Шаблон '" + model.TemplateName + "' не сохранён");
            Load();
        }

        public void Delete(string templateName)
        {
            Files.DeleteFile(GetTemplateFileName(templateName));
            Load();
        }
    }
}
