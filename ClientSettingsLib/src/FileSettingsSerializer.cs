using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace CustomSerializer
{
    /// <summary>
    /// Base of a settings class: LoadSettings reads the derived type's public fields from the XML
    /// file Folder/TypeName.xml (e.g. ~/.config/ClientSettings.xml under Mono).
    /// </summary>
    public class FileSettingsSerializer
    {
        public static string Folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        /// <summary>
        /// Returns false, leaving the fields as they are, when there is no file.
        /// </summary>
        public bool LoadSettings()
        {
            string path = Path.Combine(Folder, GetType().Name + ".xml");
            if (!File.Exists(path))
                return false;

            object loaded;
            using (FileStream stream = File.OpenRead(path))
            {
                loaded = new XmlSerializer(GetType()).Deserialize(stream);
            }
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                field.SetValue(this, field.GetValue(loaded));
            }
            return true;
        }
    }
}
