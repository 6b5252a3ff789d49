// Stand-in for Xamarin.Essentials Preferences, SecureStorage and FileSystem.AppDataDirectory: values are kept in
// small files under the app's data folder, so a restart keeps them (the saved sign-in token among them).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>The setting LANNETRA_DATA_DIR, else LocalApplicationData/Lannetra.</summary>
        public static string AppDataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("LANNETRA_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lannetra");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }

    /// <summary>A key/value file, one escaped "key=value" per line, read again when the data folder changes.</summary>
    class KeyValueFile
    {
        readonly string _name;
        string _path;
        Dictionary<string, string> _values;

        public KeyValueFile(string name) { _name = name; }

        Dictionary<string, string> Values
        {
            get
            {
                var path = Path.Combine(FileSystem.AppDataDirectory, _name);
                if (path != _path)
                {
                    _path = path;
                    _values = File.Exists(path)
                        ? File.ReadAllLines(path).Select(l => l.Split('=')).Where(p => p.Length == 2)
                            .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => Uri.UnescapeDataString(p[1]))
                        : new Dictionary<string, string>();
                }
                return _values;
            }
        }

        public string Get(string key) { lock (this) return Values.TryGetValue(key, out var v) ? v : null; }

        public void Set(string key, string value) { lock (this) { Values[key] = value; Save(); } }

        public bool Remove(string key) { lock (this) { var removed = Values.Remove(key); Save(); return removed; } }

        void Save() => File.WriteAllLines(_path, _values.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
    }

    public static class Preferences
    {
        static readonly KeyValueFile _file = new KeyValueFile("preferences");
        static readonly CultureInfo _inv = CultureInfo.InvariantCulture;

        public static string Get(string key, string defaultValue) => _file.Get(key) ?? defaultValue;
        public static bool Get(string key, bool defaultValue) => bool.TryParse(_file.Get(key), out var v) ? v : defaultValue;
        public static int Get(string key, int defaultValue) => int.TryParse(_file.Get(key), NumberStyles.Integer, _inv, out var v) ? v : defaultValue;
        public static DateTime Get(string key, DateTime defaultValue) => long.TryParse(_file.Get(key), NumberStyles.Integer, _inv, out var v) ? DateTime.FromBinary(v) : defaultValue;

        public static void Set(string key, string value) { if (value == null) _file.Remove(key); else _file.Set(key, value); }
        public static void Set(string key, bool value) => _file.Set(key, value.ToString());
        public static void Set(string key, int value) => _file.Set(key, value.ToString(_inv));
        public static void Set(string key, DateTime value) => _file.Set(key, value.ToBinary().ToString(_inv));
    }

    /// <summary>
    /// Unlike Essentials, which encrypts values with a key held in the Android KeyStore, this stub
    /// keeps them as plain escaped text in its own file, stored the same way as Preferences.
    /// </summary>
    public static class SecureStorage
    {
        static readonly KeyValueFile _file = new KeyValueFile("securestorage");

        public static Task<string> GetAsync(string key) => Task.FromResult(_file.Get(key));

        public static Task SetAsync(string key, string value)
        {
            _file.Set(key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => _file.Remove(key);
    }
}
