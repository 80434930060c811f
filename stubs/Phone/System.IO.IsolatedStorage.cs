// Stand-in of the Windows Phone platform (not a phone): the application settings, kept in the isolated store.
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// A dictionary of settings, read from the app's store at first use and written back on Save,
    /// each value with its type (DataContractSerializer, as on the phone).
    /// </summary>
    public sealed class IsolatedStorageSettings : Dictionary<string, object>
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings _applicationSettings;

        private IsolatedStorageSettings()
        {
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return _applicationSettings ?? (_applicationSettings = Load()); }
        }

        public bool Contains(string key)
        {
            return ContainsKey(key);
        }

        public void Save()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.OpenFile(FileName, FileMode.Create, FileAccess.Write))
            using (var writer = XmlWriter.Create(stream))
            {
                writer.WriteStartElement("Settings");
                foreach (var entry in this)
                {
                    writer.WriteStartElement("Entry");
                    writer.WriteAttributeString("Key", entry.Key);
                    if (entry.Value != null)
                    {
                        var type = entry.Value.GetType();
                        writer.WriteAttributeString("Type", type.AssemblyQualifiedName);
                        new DataContractSerializer(type).WriteObject(writer, entry.Value);
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        private static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                    return settings;
                using (var stream = store.OpenFile(FileName, FileMode.Open, FileAccess.Read))
                using (var reader = XmlReader.Create(stream))
                {
                    reader.ReadToFollowing("Settings");
                    if (reader.IsEmptyElement)
                        return settings;
                    reader.Read();
                    while (reader.MoveToContent() == XmlNodeType.Element && reader.Name == "Entry")
                    {
                        var key = reader.GetAttribute("Key");
                        var typeName = reader.GetAttribute("Type");
                        if (typeName == null || reader.IsEmptyElement)
                        {
                            settings[key] = null;
                            reader.Read();
                            continue;
                        }
                        reader.Read();
                        reader.MoveToContent();
                        settings[key] = new DataContractSerializer(Type.GetType(typeName, true)).ReadObject(reader);
                        reader.MoveToContent();
                        reader.ReadEndElement();
                    }
                }
            }
            return settings;
        }
    }
}
