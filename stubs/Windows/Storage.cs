// Stand-in for Windows.Storage: files and folders on the real file system, the app's data folders
// under a setting, pickers whose choice comes from the console, and streams over System.IO streams.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Stubs;
using Windows.Foundation;
using Windows.Storage.FileProperties;
using Windows.Storage.Streams;
using IOPath = System.IO.Path;

namespace Windows.Storage
{
    public enum FileAccessMode
    {
        Read = 0,
    }

    public enum NameCollisionOption
    {
        GenerateUniqueName = 0,
    }

    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        public StorageFolder LocalFolder => Folder("LocalState");
        public StorageFolder LocalCacheFolder => Folder("LocalCache");

        /// <summary>
        /// A folder under EVDERIA_APPDATA (default ~/.local/share/EVDERIA), created on use.
        /// </summary>
        private static StorageFolder Folder(string name)
        {
            var root = Environment.GetEnvironmentVariable("EVDERIA_APPDATA");
            if (string.IsNullOrEmpty(root))
            {
                root = IOPath.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EVDERIA");
            }
            return new StorageFolder(Directory.CreateDirectory(IOPath.Combine(root, name)).FullName);
        }
    }

    public sealed class StorageFolder
    {
        internal StorageFolder(string path) { Path = path; }
        public string Path { get; }
        public string Name => IOPath.GetFileName(Path);
    }

    public sealed class StorageFile
    {
        private static readonly Dictionary<string, string> contentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [".png"] = "image/png",
            [".jpg"] = "image/jpeg",
            [".jpeg"] = "image/jpeg",
            [".gif"] = "image/gif",
            [".pdf"] = "application/pdf",
            [".txt"] = "text/plain",
            [".json"] = "application/json",
        };

        internal StorageFile(string path) { Path = path; }

        public string Path { get; }
        public string Name => IOPath.GetFileName(Path);
        public string ContentType => contentTypes.TryGetValue(IOPath.GetExtension(Path), out var type) ? type : "application/octet-stream";

        /// <summary>
        /// Any existing path is opened here, while the real method throws
        /// UnauthorizedAccessException for paths the app has no access to.
        /// </summary>
        public static IAsyncOperation<StorageFile> GetFileFromPathAsync(string path) => AsyncInfo.Run(async _ => Existing(path));

        /// <summary>
        /// ms-appdata:///local/... and ms-appdata:///localcache/... name files in the app's folders.
        /// </summary>
        public static IAsyncOperation<StorageFile> GetFileFromApplicationUriAsync(Uri uri) => AsyncInfo.Run(async _ =>
        {
            var parts = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/').Split('/', 2);
            var folder = parts[0] switch
            {
                "local" => ApplicationData.Current.LocalFolder,
                "localcache" => ApplicationData.Current.LocalCacheFolder,
                _ => throw new ArgumentException("Value does not fall within the expected range.", nameof(uri)),
            };
            return Existing(IOPath.Combine(folder.Path, parts[1]));
        });

        public IAsyncOperation<StorageFile> CopyAsync(StorageFolder destinationFolder, string desiredNewName, NameCollisionOption option) => AsyncInfo.Run(async _ =>
        {
            var target = IOPath.Combine(destinationFolder.Path, desiredNewName);
            for (var n = 2; File.Exists(target); n++)
            {
                target = IOPath.Combine(destinationFolder.Path, $"{IOPath.GetFileNameWithoutExtension(desiredNewName)} ({n}){IOPath.GetExtension(desiredNewName)}");
            }
            File.Copy(Path, target);
            return new StorageFile(target);
        });

        public IAsyncOperation<BasicProperties> GetBasicPropertiesAsync() => AsyncInfo.Run(async _ => new BasicProperties((ulong)new FileInfo(Path).Length));

        public IAsyncOperation<IRandomAccessStream> OpenAsync(FileAccessMode accessMode) => OpenReadAsync();

        public IAsyncOperation<IRandomAccessStream> OpenReadAsync() => AsyncInfo.Run(async _ => (IRandomAccessStream)new InMemoryRandomAccessStream(File.OpenRead(Path)));

        private static StorageFile Existing(string path)
        {
            return File.Exists(path) ? new StorageFile(path) : throw new FileNotFoundException("The system cannot find the file specified.", path);
        }
    }

    public static class FileIO
    {
        public static IAsyncOperation<string> ReadTextAsync(StorageFile file) => AsyncInfo.Run(async _ => File.ReadAllText(file.Path));
    }
}

namespace Windows.Storage.FileProperties
{
    public sealed class BasicProperties
    {
        internal BasicProperties(ulong size) { Size = size; }
        public ulong Size { get; }
    }
}

namespace Windows.Storage.Pickers
{
    public enum PickerViewMode
    {
        Thumbnail = 1,
    }

    public enum PickerLocationId
    {
        PicturesLibrary = 6,
    }

    /// <summary>
    /// The person's choice is the next "pick" input on the console; none queued is a cancel.
    /// </summary>
    public sealed class FileOpenPicker
    {
        public PickerViewMode ViewMode { get; set; }
        public PickerLocationId SuggestedStartLocation { get; set; }
        /// <summary>
        /// The filter is never read, so picked files of any type come back and an empty filter is
        /// allowed, while the real picker lists only matching types and throws when the filter is
        /// empty.
        /// </summary>
        public IList<string> FileTypeFilter { get; } = new List<string>();

        public IAsyncOperation<StorageFile> PickSingleFileAsync() => AsyncInfo.Run(async _ => Picked().FirstOrDefault());

        public IAsyncOperation<IReadOnlyList<StorageFile>> PickMultipleFilesAsync() => AsyncInfo.Run(async _ => (IReadOnlyList<StorageFile>)Picked());

        private static List<StorageFile> Picked()
        {
            return HostConsole.Next("pick")?["files"]?.Select(file => new StorageFile((string)file)).ToList() ?? new List<StorageFile>();
        }
    }

    /// <summary>
    /// The person's choice is the next "pickFolder" input on the console; none queued is a cancel.
    /// </summary>
    public sealed class FolderPicker
    {
        public IAsyncOperation<StorageFolder> PickSingleFolderAsync() => AsyncInfo.Run(async _ =>
        {
            var folder = (string)HostConsole.Next("pickFolder")?["folder"];
            return folder == null ? null : new StorageFolder(folder);
        });
    }
}

namespace Windows.Storage.Streams
{
    public interface IInputStream : IDisposable
    {
    }

    public interface IRandomAccessStream : IDisposable
    {
        ulong Size { get; }
        IInputStream GetInputStreamAt(ulong position);
    }

    /// <summary>
    /// Every stand-in stream is one of these over a System.IO stream: memory, or a file opened
    /// for reading.
    /// </summary>
    public sealed class InMemoryRandomAccessStream : IRandomAccessStream, IInputStream
    {
        public InMemoryRandomAccessStream() : this(new MemoryStream()) { }
        internal InMemoryRandomAccessStream(Stream stream) { Stream = stream; }

        internal Stream Stream { get; }
        public ulong Size => (ulong)Stream.Length;

        public IInputStream GetInputStreamAt(ulong position)
        {
            // This moves the shared stream and returns the same object, unlike the real method,
            // which gives a separate input stream and leaves the random-access stream's own
            // position alone.
            Stream.Position = (long)position;
            return this;
        }

        public void Dispose() => Stream.Dispose();
    }

    public sealed class DataReader : IDisposable
    {
        private readonly Stream stream;
        private byte[] loaded = Array.Empty<byte>();

        public DataReader(IInputStream inputStream) { stream = ((InMemoryRandomAccessStream)inputStream).Stream; }

        public IAsyncOperation<uint> LoadAsync(uint count) => AsyncInfo.Run(async _ =>
        {
            var more = new byte[count];
            var read = stream.ReadAtLeast(more, more.Length, false);
            loaded = loaded.Concat(more.Take(read)).ToArray();
            return (uint)read;
        });

        public void ReadBytes(byte[] value)
        {
            Array.Copy(loaded, value, value.Length);
            loaded = loaded[value.Length..];
        }

        /// <summary>
        /// Closes the input stream the reader reads.
        /// </summary>
        public void Dispose() => stream.Dispose();
    }

    public sealed class RandomAccessStreamReference
    {
        private RandomAccessStreamReference() { }
        /// <summary>
        /// The uri is not kept and the reference has nothing to open, while the real one opens a
        /// stream from it.
        /// </summary>
        public static RandomAccessStreamReference CreateFromUri(Uri uri) => new RandomAccessStreamReference();
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStreamExtensions
    {
        public static Stream AsStream(this IRandomAccessStream windowsRuntimeStream) => ((InMemoryRandomAccessStream)windowsRuntimeStream).Stream;

        public static IRandomAccessStream AsRandomAccessStream(this Stream stream) => new InMemoryRandomAccessStream(stream);
    }
}
