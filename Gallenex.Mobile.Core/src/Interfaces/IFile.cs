using System.IO;

namespace Gallenex.Mobile.Core.Interfaces
{
    /// <summary>Files in the app's data folder.</summary>
    public interface IFile
    {
        bool Exists(string path);

        Stream OpenRead(string path);

        void Delete(string path);

        /// <summary>Writes <paramref name="contents"/> to a new file named after <paramref name="name"/> in the app's data folder and returns its path.</summary>
        string GetNewFile(string name, byte[] contents);

        string GetFileName(string path);

        string Combine(string path1, string path2);

        string AppDataDirectory { get; }
    }
}
