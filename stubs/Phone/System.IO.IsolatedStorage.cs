// Stand-in of the Windows Phone platform (not a phone): the app's isolated store (a folder of this machine, where
// a backslash in a name is a folder separator, as on the phone) and the application settings kept in it.
using System.Collections.Generic;
using System.Linq;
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

        /// <summary>The phone writes the settings back when the app closes.</summary>
        internal static void SaveOnClose()
        {
            if (_applicationSettings != null)
                _applicationSettings.Save();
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

    /// <summary>The phone's store of the app: LocalApplicationData/PhoneStandIn/Store; names are relative to it.</summary>
    public sealed class IsolatedStorageFile : IDisposable
    {
        private IsolatedStorageFile()
        {
        }

        internal static string Root
        {
            get
            {
                var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "PhoneStandIn", "Store");
                Directory.CreateDirectory(root);
                return root;
            }
        }

        public static IsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorageFile();
        }

        public long AvailableFreeSpace
        {
            get { return new DriveInfo(Root).AvailableFreeSpace; }
        }

        /// <summary>A name of the store as a path of this machine: backslashes and slashes are folder separators.</summary>
        internal static string Full(string name)
        {
            return Path.Combine(Root, name.Replace('\\', '/').TrimStart('/'));
        }

        public bool FileExists(string path)
        {
            return File.Exists(Full(path));
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(Full(path));
        }

        public void CreateDirectory(string dir)
        {
            Directory.CreateDirectory(Full(dir));
        }

        public void DeleteFile(string file)
        {
            File.Delete(Full(file));
        }

        public void DeleteDirectory(string dir)
        {
            // Failures come as the System.IO exceptions of File and Directory, such as IOException
            // for a folder that is not empty. The platform store raises IsolatedStorageException
            // instead.
            Directory.Delete(Full(dir));
        }

        public void CopyFile(string sourceFileName, string destinationFileName, bool overwrite)
        {
            File.Copy(Full(sourceFileName), Full(destinationFileName), overwrite);
        }

        public DateTimeOffset GetCreationTime(string path)
        {
            return File.GetCreationTime(Full(path));
        }

        /// <summary>The names (without folder) of the files the pattern's folder holds that match its last part.</summary>
        public string[] GetFileNames(string searchPattern)
        {
            return Names(searchPattern, (dir, pattern) => Directory.GetFiles(dir, pattern));
        }

        public string[] GetDirectoryNames(string searchPattern)
        {
            return Names(searchPattern, (dir, pattern) => Directory.GetDirectories(dir, pattern));
        }

        private static string[] Names(string searchPattern, Func<string, string, string[]> list)
        {
            var full = Full(searchPattern);
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir))
                return new string[0];
            // Names come sorted in ordinal order in this stub, while the platform store promises
            // no order.
            return list(dir, Path.GetFileName(full)).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        public IsolatedStorageFileStream CreateFile(string path)
        {
            return OpenFile(path, FileMode.Create, FileAccess.ReadWrite);
        }

        public IsolatedStorageFileStream OpenFile(string path, FileMode mode)
        {
            return OpenFile(path, mode, mode == FileMode.Append ? FileAccess.Write : FileAccess.ReadWrite);
        }

        public IsolatedStorageFileStream OpenFile(string path, FileMode mode, FileAccess access)
        {
            return new IsolatedStorageFileStream(Full(path), mode, access);
        }

        /// <summary>
        /// Dispose does nothing in this stub, and each GetUserStoreForApplication call makes a new
        /// object, so a disposed store still works. The platform's store throws
        /// ObjectDisposedException once it is disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class IsolatedStorageFileStream : FileStream
    {
        internal IsolatedStorageFileStream(string fullPath, FileMode mode, FileAccess access)
            : base(fullPath, mode, access, access == FileAccess.Read ? FileShare.Read : FileShare.None)
        {
        }
    }
}
