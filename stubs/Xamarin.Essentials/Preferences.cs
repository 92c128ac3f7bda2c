// Stand-in for Xamarin.Essentials' Preferences and SecureStorage (device build): key/value pairs kept
// in text files in the device folder (shared_prefs/<name>.txt, secure_storage.txt). Nothing is
// encrypted: this machine plays a phone, it is not one.
using System;
using System.Collections.Generic;
using System.Globalization;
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
        static string FileOf(string sharedName) => KeyValueFile.PathFor(Path.Combine("shared_prefs", (string.IsNullOrEmpty(sharedName) ? "default" : sharedName) + ".txt"));

        static T Read<T>(string key, T defaultValue, string sharedName, Func<string, T> parse)
            => KeyValueFile.Read(FileOf(sharedName)).TryGetValue(key, out var text) ? parse(text) : defaultValue;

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

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static bool ContainsKey(string key) => ContainsKey(key, null);

        public static bool ContainsKey(string key, string sharedName) => KeyValueFile.Read(FileOf(sharedName)).ContainsKey(key);

        public static void Remove(string key) => Remove(key, null);

        public static void Remove(string key, string sharedName) => Put(key, null, sharedName);

        public static void Clear() => Clear(null);

        public static void Clear(string sharedName) => KeyValueFile.Change(FileOf(sharedName), pairs => pairs.Clear());

        public static string Get(string key, string defaultValue) => Get(key, defaultValue, null);
        public static bool Get(string key, bool defaultValue) => Get(key, defaultValue, null);
        public static int Get(string key, int defaultValue) => Get(key, defaultValue, null);
        public static long Get(string key, long defaultValue) => Get(key, defaultValue, null);
        public static double Get(string key, double defaultValue) => Get(key, defaultValue, null);
        public static float Get(string key, float defaultValue) => Get(key, defaultValue, null);
        public static DateTime Get(string key, DateTime defaultValue) => Get(key, defaultValue, null);

        public static void Set(string key, string value) => Set(key, value, null);
        public static void Set(string key, bool value) => Set(key, value, null);
        public static void Set(string key, int value) => Set(key, value, null);
        public static void Set(string key, long value) => Set(key, value, null);
        public static void Set(string key, double value) => Set(key, value, null);
        public static void Set(string key, float value) => Set(key, value, null);
        public static void Set(string key, DateTime value) => Set(key, value, null);

        public static string Get(string key, string defaultValue, string sharedName) => Read(key, defaultValue, sharedName, t => t);
        public static bool Get(string key, bool defaultValue, string sharedName) => Read(key, defaultValue, sharedName, bool.Parse);
        public static int Get(string key, int defaultValue, string sharedName) => Read(key, defaultValue, sharedName, t => int.Parse(t, Inv));
        public static long Get(string key, long defaultValue, string sharedName) => Read(key, defaultValue, sharedName, t => long.Parse(t, Inv));
        public static double Get(string key, double defaultValue, string sharedName) => Read(key, defaultValue, sharedName, t => double.Parse(t, Inv));
        public static float Get(string key, float defaultValue, string sharedName) => Read(key, defaultValue, sharedName, t => float.Parse(t, Inv));
        public static DateTime Get(string key, DateTime defaultValue, string sharedName) => Read(key, defaultValue, sharedName, t => DateTime.FromBinary(long.Parse(t, Inv)));

        public static void Set(string key, string value, string sharedName) => Put(key, value, sharedName);
        public static void Set(string key, bool value, string sharedName) => Put(key, value.ToString(), sharedName);
        public static void Set(string key, int value, string sharedName) => Put(key, value.ToString(Inv), sharedName);
        public static void Set(string key, long value, string sharedName) => Put(key, value.ToString(Inv), sharedName);
        public static void Set(string key, double value, string sharedName) => Put(key, value.ToString("R", Inv), sharedName);
        public static void Set(string key, float value, string sharedName) => Put(key, value.ToString("R", Inv), sharedName);
        public static void Set(string key, DateTime value, string sharedName) => Put(key, value.ToBinary().ToString(Inv), sharedName);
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

        public static void RemoveAll() => KeyValueFile.Change(File, pairs => pairs.Clear());
    }
}
