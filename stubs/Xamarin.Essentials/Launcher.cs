// Stand-in for Xamarin.Essentials' Launcher (device build): nothing is opened on this machine; the
// request is announced through Opened (the device screen shows what would open).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class OpenFileRequest
    {
        public string Title { get; set; }

        public ReadOnlyFile File { get; set; }
    }

    /// <summary>Stand-in only: what an app asked the launcher to open.</summary>
    public class LauncherEventArgs : EventArgs
    {
        public LauncherEventArgs(string target, string title, bool isFile)
        {
            Target = target;
            Title = title;
            IsFile = isFile;
        }

        /// <summary>The URI, or the full path of the file.</summary>
        public string Target { get; }

        public string Title { get; }

        public bool IsFile { get; }
    }

    public static class Launcher
    {
        /// <summary>Stand-in only: raised for every URI or file an app opens.</summary>
        public static event EventHandler<LauncherEventArgs> Opened;

        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            Opened?.Invoke(null, new LauncherEventArgs(uri.OriginalString, null, false));
            return Task.CompletedTask;
        }

        public static Task OpenAsync(OpenFileRequest request)
        {
            if (request?.File == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (!System.IO.File.Exists(request.File.FullPath))
            {
                throw new System.IO.FileNotFoundException("The file to open does not exist.", request.File.FullPath);
            }

            Opened?.Invoke(null, new LauncherEventArgs(request.File.FullPath, request.Title, true));
            return Task.CompletedTask;
        }
    }
}
