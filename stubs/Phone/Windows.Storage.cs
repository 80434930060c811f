// Stand-in of the Windows Phone platform (not a phone): the local folder is the app's isolated store; the camera roll is a folder of this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Storage
{
    public enum CreationCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists, OpenIfExists }

    public enum FileAccessMode { Read, ReadWrite }

    public enum StorageDeleteOption { Default, PermanentDelete }

    public class ApplicationData
    {
        private static readonly ApplicationData _current = new ApplicationData();

        public static ApplicationData Current
        {
            get { return _current; }
        }

        public StorageFolder LocalFolder
        {
            get { return new StorageFolder(IsolatedStorageFile.Root); }
        }
    }

    public static class KnownFolders
    {
        /// <summary>The phone's Pictures\Camera Roll: a folder under this user's local application data.</summary>
        public static StorageFolder CameraRoll
        {
            get
            {
                var path = global::System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                    "PhoneStandIn", "Pictures", "Camera Roll");
                Directory.CreateDirectory(path);
                return new StorageFolder(path);
            }
        }
    }

    public interface IStorageFile
    {
        string Path { get; }
    }

    public interface IStorageFolder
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

        public DateTimeOffset DateCreated
        {
            get { return File.GetCreationTime(Path); }
        }

        public Task<FileProperties.BasicProperties> GetBasicPropertiesAsync()
        {
            var info = new FileInfo(Path);
            return Task.FromResult(new FileProperties.BasicProperties { Size = (ulong)info.Length, DateModified = info.LastWriteTime });
        }

        public Task<IRandomAccessStream> OpenAsync(FileAccessMode accessMode)
        {
            var access = accessMode == FileAccessMode.Read ? FileAccess.Read : FileAccess.ReadWrite;
            return Task.FromResult<IRandomAccessStream>(new FileRandomAccessStream(new FileStream(Path, FileMode.Open, access, FileShare.Read)));
        }

        public Task DeleteAsync()
        {
            return DeleteAsync(StorageDeleteOption.Default);
        }

        /// <summary>The phone has no recycle bin: both options delete the file.</summary>
        public Task DeleteAsync(StorageDeleteOption option)
        {
            if (!File.Exists(Path))
                throw new FileNotFoundException("The file does not exist.", Path);
            File.Delete(Path);
            return Task.CompletedTask;
        }
    }

    public class StorageFolder : IStorageFolder
    {
        internal StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        /// <summary>Names use the phone's backslashes or slashes alike.</summary>
        internal string Full(string name)
        {
            return global::System.IO.Path.Combine(Path, name.Replace('\\', '/').TrimStart('/'));
        }

        public Task<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            var full = Full(desiredName);
            Directory.CreateDirectory(global::System.IO.Path.GetDirectoryName(full));
            if (File.Exists(full))
            {
                if (options == CreationCollisionOption.FailIfExists)
                    throw new IOException("The file exists: " + desiredName);
                if (options == CreationCollisionOption.GenerateUniqueName)
                    full = UniqueName(full);
            }
            if (!File.Exists(full) || options == CreationCollisionOption.ReplaceExisting)
                File.WriteAllBytes(full, new byte[0]);
            return Task.FromResult(new StorageFile(full));
        }

        public Task<StorageFile> GetFileAsync(string name)
        {
            var full = Full(name);
            // In this stub a missing file throws at the call itself, and so do the checks in
            // CreateFileAsync, GetFolderAsync and DeleteAsync, whereas the platform reports such
            // failures through the operation it returns; code that awaits the call inside a try
            // catches the exception either way.
            if (!File.Exists(full))
                throw new FileNotFoundException(name);
            return Task.FromResult(new StorageFile(full));
        }

        public Task<StorageFolder> GetFolderAsync(string name)
        {
            var full = Full(name);
            if (!Directory.Exists(full))
                throw new FileNotFoundException(name);
            return Task.FromResult(new StorageFolder(full));
        }

        public Task<IReadOnlyList<StorageFile>> GetFilesAsync()
        {
            IReadOnlyList<StorageFile> files = Directory.GetFiles(Path).OrderBy(f => f, StringComparer.Ordinal).Select(f => new StorageFile(f)).ToList();
            return Task.FromResult(files);
        }

        /// <summary>"name (2).ext", "name (3).ext", ... : the first that does not exist.</summary>
        private static string UniqueName(string full)
        {
            var folder = global::System.IO.Path.GetDirectoryName(full);
            var stem = global::System.IO.Path.GetFileNameWithoutExtension(full);
            var extension = global::System.IO.Path.GetExtension(full);
            for (int n = 2; ; n++)
            {
                var candidate = global::System.IO.Path.Combine(folder, stem + " (" + n + ")" + extension);
                if (!File.Exists(candidate))
                    return candidate;
            }
        }
    }

    internal sealed class FileRandomAccessStream : IRandomAccessStream
    {
        internal FileRandomAccessStream(FileStream stream)
        {
            Stream = stream;
        }

        internal FileStream Stream { get; private set; }

        public async Task<bool> FlushAsync()
        {
            await Stream.FlushAsync();
            return true;
        }

        public void Dispose()
        {
            Stream.Dispose();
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
    public interface IOutputStream : IDisposable
    {
        Task<bool> FlushAsync();
    }

    public interface IRandomAccessStream : IOutputStream
    {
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

        public static async Task<Stream> OpenStreamForReadAsync(this global::Windows.Storage.IStorageFolder rootDirectory, string relativePath)
        {
            var file = await Folder(rootDirectory).GetFileAsync(relativePath);
            return await file.OpenStreamForReadAsync();
        }

        /// <summary>The stream starts at the file's beginning, whatever the option.</summary>
        public static async Task<Stream> OpenStreamForWriteAsync(this global::Windows.Storage.IStorageFolder rootDirectory, string relativePath,
            global::Windows.Storage.CreationCollisionOption creationCollisionOption)
        {
            var file = await Folder(rootDirectory).CreateFileAsync(relativePath, creationCollisionOption);
            return await file.OpenStreamForWriteAsync();
        }

        private static global::Windows.Storage.StorageFolder Folder(global::Windows.Storage.IStorageFolder folder)
        {
            return folder as global::Windows.Storage.StorageFolder ?? new global::Windows.Storage.StorageFolder(folder.Path);
        }
    }

    public static class WindowsRuntimeStreamExtensions
    {
        /// <summary>The stream under the runtime stream: disposing either closes both.</summary>
        public static Stream AsStreamForWrite(this global::Windows.Storage.Streams.IOutputStream windowsRuntimeStream)
        {
            var stream = windowsRuntimeStream as global::Windows.Storage.FileRandomAccessStream;
            if (stream == null)
                throw new NotSupportedException("Only the phone's file streams can be used as .NET streams.");
            return stream.Stream;
        }
    }
}
