// Stand-in of the Windows Phone platform (not a phone): the local folder is the app's isolated store.
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Threading.Tasks;

namespace Windows.Storage
{
    public enum CreationCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists, OpenIfExists }

    public class ApplicationData
    {
        private static readonly ApplicationData _current = new ApplicationData();

        public static ApplicationData Current
        {
            get { return _current; }
        }

        public StorageFolder LocalFolder
        {
            get { return new StorageFolder(StoreRoot()); }
        }

        private static string StoreRoot()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var root = typeof(IsolatedStorageFile).GetProperty("RootDirectory", BindingFlags.NonPublic | BindingFlags.Instance);
                return ((string)root.GetValue(store)).TrimEnd('/', '\\');
            }
        }
    }

    public interface IStorageFile
    {
        string Path { get; }
    }

    public class StorageFile : IStorageFile
    {
        internal StorageFile(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public string Name
        {
            get { return System.IO.Path.GetFileName(Path); }
        }

        public Task<FileProperties.BasicProperties> GetBasicPropertiesAsync()
        {
            var info = new FileInfo(Path);
            return Task.FromResult(new FileProperties.BasicProperties { Size = (ulong)info.Length, DateModified = info.LastWriteTime });
        }
    }

    public class StorageFolder
    {
        internal StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        /// <summary>Names use the phone's backslashes or slashes alike.</summary>
        internal string Full(string name)
        {
            return System.IO.Path.Combine(Path, name.Replace('\\', '/').TrimStart('/'));
        }

        public Task<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            var full = Full(desiredName);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full));
            if (File.Exists(full) && options == CreationCollisionOption.FailIfExists)
                throw new IOException("The file exists: " + desiredName);
            if (!File.Exists(full) || options == CreationCollisionOption.ReplaceExisting)
                File.WriteAllBytes(full, new byte[0]);
            return Task.FromResult(new StorageFile(full));
        }

        public Task<StorageFile> GetFileAsync(string name)
        {
            var full = Full(name);
            if (!File.Exists(full))
                throw new FileNotFoundException(name);
            return Task.FromResult(new StorageFile(full));
        }
    }
}

namespace Windows.Storage.FileProperties
{
    public class BasicProperties
    {
        public ulong Size { get; internal set; }
        public DateTimeOffset DateModified { get; internal set; }
    }
}

namespace Windows.Storage.Streams
{
    public interface IRandomAccessStream : IDisposable
    {
        ulong Size { get; set; }
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStorageExtensions
    {
        public static Task<Stream> OpenStreamForWriteAsync(this global::Windows.Storage.IStorageFile windowsRuntimeFile)
        {
            return Task.FromResult<Stream>(new FileStream(windowsRuntimeFile.Path, FileMode.OpenOrCreate, FileAccess.ReadWrite));
        }

        public static Task<Stream> OpenStreamForReadAsync(this global::Windows.Storage.IStorageFile windowsRuntimeFile)
        {
            return Task.FromResult<Stream>(File.OpenRead(windowsRuntimeFile.Path));
        }
    }
}
