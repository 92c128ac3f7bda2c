// Stand-in for Xamarin.Essentials' FileSystem and file types (device build): the app's folders are
// folders on this machine, under the device folder ($GALLENEX_DEVICE_DIR, default
// <local application data>/gallenex-device): files/ and cache/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>Environment variable naming the folder that holds this device's storage.</summary>
        public const string DeviceFolderVariable = "GALLENEX_DEVICE_DIR";

        /// <summary>The device's storage root; read on every call so a test can point it elsewhere.</summary>
        internal static string Root
        {
            get
            {
                var root = Environment.GetEnvironmentVariable(DeviceFolderVariable);
                if (string.IsNullOrWhiteSpace(root))
                {
                    root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "gallenex-device");
                }

                return Directory.CreateDirectory(root).FullName;
            }
        }

        public static string AppDataDirectory => Directory.CreateDirectory(Path.Combine(Root, "files")).FullName;

        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(Root, "cache")).FullName;
    }

    public class FileBase
    {
        static readonly Dictionary<string, string> ContentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [".jpg"] = "image/jpeg", [".jpeg"] = "image/jpeg", [".png"] = "image/png", [".gif"] = "image/gif",
            [".pdf"] = "application/pdf", [".txt"] = "text/plain", [".htm"] = "text/html", [".html"] = "text/html",
        };

        string fileName;

        public FileBase(string fullPath) : this(fullPath, null) { }

        public FileBase(string fullPath, string contentType)
        {
            FullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));
            // The content type comes from the fixed table above, with application/octet-stream for
            // any other extension; Xamarin.Essentials instead asks the platform for the
            // extension's type, so it knows many more extensions.
            ContentType = contentType
                ?? (ContentTypes.TryGetValue(Path.GetExtension(fullPath), out var type) ? type : "application/octet-stream");
        }

        public string FullPath { get; }

        public string ContentType { get; set; }

        public string FileName
        {
            get => fileName ?? Path.GetFileName(FullPath);
            set => fileName = value;
        }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class ReadOnlyFile : FileBase
    {
        public ReadOnlyFile(string fullPath) : base(fullPath) { }

        public ReadOnlyFile(string fullPath, string contentType) : base(fullPath, contentType) { }
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath) { }

        public FileResult(string fullPath, string contentType) : base(fullPath, contentType) { }
    }
}
