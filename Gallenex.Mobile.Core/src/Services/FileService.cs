using System;
using System.IO;
using System.Linq;
using Gallenex.Mobile.Core.Interfaces;
using Xamarin.Essentials;

namespace Gallenex.Mobile.Core.Services
{
    /// <summary>Files in the app's data folder (Xamarin.Essentials FileSystem.AppDataDirectory).</summary>
    public class FileService : IFile
    {
        public string AppDataDirectory => FileSystem.AppDataDirectory;

        public bool Exists(string path) => !string.IsNullOrEmpty(path) && File.Exists(path);

        public Stream OpenRead(string path) => File.OpenRead(path);

        public void Delete(string path)
        {
            if (Exists(path))
                File.Delete(path);
        }

        /// <summary>Writes the bytes to a new file named after the file-name part of <paramref name="name"/>; an existing file of that name gets a numbered sibling.</summary>
        public string GetNewFile(string name, byte[] contents)
        {
            var fileName = SanitiseFileName(Path.GetFileName(name));
            var path = Combine(AppDataDirectory, fileName);
            for (var i = 1; File.Exists(path); i++)
                path = Combine(AppDataDirectory, $"{Path.GetFileNameWithoutExtension(fileName)} ({i}){Path.GetExtension(fileName)}");
            File.WriteAllBytes(path, contents ?? Array.Empty<byte>());
            return path;
        }

        public string GetFileName(string path) => Path.GetFileName(path);

        public string Combine(string path1, string path2) => Path.Combine(path1, path2);

        /// <summary>The name with the characters no file name may hold replaced by '_'; "file" when nothing is left.</summary>
        public static string SanitiseFileName(string name)
        {
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            var clean = new string((name ?? "").Select(c => invalid.Contains(c) || char.IsControl(c) ? '_' : c).ToArray()).Trim();
            return clean.Length == 0 || clean.Trim('.').Length == 0 ? "file" : clean;
        }
    }
}
