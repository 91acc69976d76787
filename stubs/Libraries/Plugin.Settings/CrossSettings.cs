// Stands in for Plugin.Settings (Xam.Plugins.Settings): the app's settings kept in the headless phone's memory.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        long GetValueOrDefault(string key, long defaultValue, string fileName = null);
        double GetValueOrDefault(string key, double defaultValue, string fileName = null);
        decimal GetValueOrDefault(string key, decimal defaultValue, string fileName = null);
        DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null);
        Guid GetValueOrDefault(string key, Guid defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
        bool AddOrUpdateValue(string key, long value, string fileName = null);
        bool AddOrUpdateValue(string key, double value, string fileName = null);
        bool AddOrUpdateValue(string key, decimal value, string fileName = null);
        bool AddOrUpdateValue(string key, DateTime value, string fileName = null);
        bool AddOrUpdateValue(string key, Guid value, string fileName = null);
        void Remove(string key, string fileName = null);
        void Clear(string fileName = null);
        bool Contains(string key, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static readonly Lazy<ISettings> current = new Lazy<ISettings>(() => new MemorySettings());
        public static ISettings Current => current.Value;
        /// <summary>
        /// Reset is not in the public CrossSettings; here it empties the single in-memory store
        /// across every file name, while the real plugin keeps its settings in platform storage
        /// that outlasts the process.
        /// </summary>
        public static void Reset() => ((MemorySettings)Current).Reset();
    }

    sealed class MemorySettings : ISettings
    {
        readonly ConcurrentDictionary<string, object> values = new ConcurrentDictionary<string, object>();
        static string Key(string key, string fileName) => (fileName ?? string.Empty) + "\n" + key;

        T Get<T>(string key, T defaultValue, string fileName)
        {
            if (!values.TryGetValue(Key(key, fileName), out var value)) return defaultValue;
            if (value is T t) return t;
            try
            {
                if (typeof(T) == typeof(Guid)) return (T)(object)Guid.Parse(Convert.ToString(value, CultureInfo.InvariantCulture));
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException) { return defaultValue; }
        }

        bool Set<T>(string key, T value, string fileName)
        {
            if (value == null) { Remove(key, fileName); return true; }
            values[Key(key, fileName)] = value;
            return true;
        }

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public int GetValueOrDefault(string key, int defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public long GetValueOrDefault(string key, long defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public double GetValueOrDefault(string key, double defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public decimal GetValueOrDefault(string key, decimal defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public Guid GetValueOrDefault(string key, Guid defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public bool AddOrUpdateValue(string key, string value, string fileName = null) => Set(key, value, fileName);
        public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Set(key, value, fileName);
        public bool AddOrUpdateValue(string key, int value, string fileName = null) => Set(key, value, fileName);
        public bool AddOrUpdateValue(string key, long value, string fileName = null) => Set(key, value, fileName);
        public bool AddOrUpdateValue(string key, double value, string fileName = null) => Set(key, value, fileName);
        public bool AddOrUpdateValue(string key, decimal value, string fileName = null) => Set(key, value, fileName);
        public bool AddOrUpdateValue(string key, DateTime value, string fileName = null) => Set(key, value, fileName);
        public bool AddOrUpdateValue(string key, Guid value, string fileName = null) => Set(key, value, fileName);
        public void Remove(string key, string fileName = null) => values.TryRemove(Key(key, fileName), out _);
        public void Clear(string fileName = null)
        {
            foreach (var key in values.Keys) if (key.StartsWith((fileName ?? string.Empty) + "\n", StringComparison.Ordinal)) values.TryRemove(key, out _);
        }
        public bool Contains(string key, string fileName = null) => values.ContainsKey(Key(key, fileName));
        public void Reset() => values.Clear();
    }
}
