// Stand-in for Xamarin.Essentials' Preferences and SecureStorage (device build): key/value pairs kept
// in text files in the device folder (shared_prefs/<name>.txt, secure_storage.txt). Nothing is
// encrypted: this machine plays a phone, it is not one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>A file of key/value lines; values escaped so one pair stays on one line.</summary>
    internal static class KeyValueFile
    {
        static readonly object Gate = new object();

        public static string PathFor(string relative) => Path.Combine(FileSystem.Root, relative);

        public static Dictionary<string, string> Read(string path)
        {
            var pairs = new Dictionary<string, string>();
            lock (Gate)
            {
                if (!File.Exists(path))
                {
                    return pairs;
                }

                foreach (var line in File.ReadAllLines(path))
                {
                    var cut = line.IndexOf('=');
                    if (cut > 0)
                    {
                        pairs[Unescape(line.Substring(0, cut))] = Unescape(line.Substring(cut + 1));
                    }
                }
            }

            return pairs;
        }

        public static void Change(string path, Action<Dictionary<string, string>> change)
        {
            lock (Gate)
            {
                var pairs = Read(path);
                change(pairs);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllLines(path, pairs.Select(p => Escape(p.Key) + "=" + Escape(p.Value)));
            }
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("=", "\\e");

        static string Unescape(string s)
        {
            var sb = new System.Text.StringBuilder(s.Length);
            for (var i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    var c = s[++i];
                    sb.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c == 'e' ? '=' : c);
                }
                else
                {
                    sb.Append(s[i]);
                }
            }

            return sb.ToString();
        }
    }

    public static class Preferences
    {
        /// <summary>
        /// Each shared name is its own text file, and every Get rereads and every Set rewrites that
        /// whole file. Xamarin.Essentials instead goes through Android's SharedPreferences for that
        /// name.
        /// </summary>
        static string FileOf(string sharedName) => KeyValueFile.PathFor(Path.Combine("shared_prefs", (string.IsNullOrEmpty(sharedName) ? "default" : sharedName) + ".txt"));

        // Setting null removes the key, as on Android.
        static void Put(string key, string text, string sharedName)
            => KeyValueFile.Change(FileOf(sharedName), pairs =>
            {
                if (text == null)
                {
                    pairs.Remove(key);
                }
                else
                {
                    pairs[key] = text;
                }
            });

        public static string Get(string key, string defaultValue) => Get(key, defaultValue, null);

        public static void Set(string key, string value) => Set(key, value, null);

        public static string Get(string key, string defaultValue, string sharedName)
            => KeyValueFile.Read(FileOf(sharedName)).TryGetValue(key, out var text) ? text : defaultValue;

        public static void Set(string key, string value, string sharedName) => Put(key, value, sharedName);
    }

    public static class SecureStorage
    {
        static string File => KeyValueFile.PathFor("secure_storage.txt");

        public static Task<string> GetAsync(string key)
            => Task.FromResult(KeyValueFile.Read(File).TryGetValue(key, out var value) ? value : null);

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            KeyValueFile.Change(File, pairs => pairs[key] = value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var removed = false;
            KeyValueFile.Change(File, pairs => removed = pairs.Remove(key));
            return removed;
        }
    }
}
