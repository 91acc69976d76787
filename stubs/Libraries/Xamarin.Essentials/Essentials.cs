// Stands in for Xamarin.Essentials: the device APIs the app calls, answered by the headless phone (Xamarin.Forms.Headless).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms.Headless;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;
        public static void SetNetworkAccess(NetworkAccess access) => NetworkAccess = access; // the phone's network switch
    }

    public static class SecureStorage
    {
        static readonly ConcurrentDictionary<string, string> values = new ConcurrentDictionary<string, string>();
        public static Task<string> GetAsync(string key) => Task.FromResult(values.TryGetValue(key ?? throw new ArgumentNullException(nameof(key)), out var v) ? v : null);
        public static Task SetAsync(string key, string value)
        {
            values[key ?? throw new ArgumentNullException(nameof(key))] = value ?? throw new ArgumentNullException(nameof(value));
            return Task.CompletedTask;
        }
        public static bool Remove(string key) => values.TryRemove(key, out _);
        public static void RemoveAll() => values.Clear();
        public static void Reset() => values.Clear();
    }

    public static class Preferences
    {
        static readonly ConcurrentDictionary<string, object> values = new ConcurrentDictionary<string, object>();
        static T Get<T>(string key, T defaultValue) => values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
        static void Set<T>(string key, T value) { if (value == null) values.TryRemove(key, out _); else values[key] = value; }
        public static string Get(string key, string defaultValue) => Get<string>(key, defaultValue);
        public static bool Get(string key, bool defaultValue) => Get<bool>(key, defaultValue);
        public static int Get(string key, int defaultValue) => Get<int>(key, defaultValue);
        public static long Get(string key, long defaultValue) => Get<long>(key, defaultValue);
        public static double Get(string key, double defaultValue) => Get<double>(key, defaultValue);
        public static DateTime Get(string key, DateTime defaultValue) => Get<DateTime>(key, defaultValue);
        public static void Set(string key, string value) => Set<string>(key, value);
        public static void Set(string key, bool value) => Set<bool>(key, value);
        public static void Set(string key, int value) => Set<int>(key, value);
        public static void Set(string key, long value) => Set<long>(key, value);
        public static void Set(string key, double value) => Set<double>(key, value);
        public static void Set(string key, DateTime value) => Set<DateTime>(key, value);
        public static bool ContainsKey(string key) => values.ContainsKey(key);
        public static void Remove(string key) => values.TryRemove(key, out _);
        public static void Clear() => values.Clear();
        public static void Reset() => values.Clear();
    }

    public static class Launcher
    {
        static readonly List<Uri> opened = new List<Uri>();
        public static Uri LastOpened { get { lock (opened) return opened.Count == 0 ? null : opened[opened.Count - 1]; } }
        public static IReadOnlyList<Uri> Opened { get { lock (opened) return opened.ToArray(); } }
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));
        public static Task OpenAsync(Uri uri)
        {
            lock (opened) opened.Add(uri ?? throw new ArgumentNullException(nameof(uri)));
            return Task.CompletedTask;
        }
        /// <summary>
        /// Any non-null URI counts as openable here, while the real call asks the platform whether
        /// some app can handle it.
        /// </summary>
        public static Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(uri != null);
        public static void Reset() { lock (opened) opened.Clear(); }
    }

    public enum GeolocationAccuracy { Default = 0, Lowest = 1, Low = 2, Medium = 3, High = 4, Best = 5 }

    public class GeolocationRequest
    {
        public GeolocationRequest() { Timeout = TimeSpan.Zero; DesiredAccuracy = GeolocationAccuracy.Default; }
        public GeolocationRequest(GeolocationAccuracy accuracy) { Timeout = TimeSpan.Zero; DesiredAccuracy = accuracy; }
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout) { Timeout = timeout; DesiredAccuracy = accuracy; }
        public TimeSpan Timeout { get; set; }
        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public class Location
    {
        public Location() { }
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; Timestamp = DateTimeOffset.UtcNow; }
        public Location(double latitude, double longitude, double altitude) : this(latitude, longitude) { Altitude = altitude; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
        public double? Accuracy { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public bool IsFromMockProvider { get; set; }
        public override string ToString() => $"Latitude: {Latitude}, Longitude: {Longitude}, Altitude: {Altitude?.ToString() ?? "null"}";
    }

    public static class Geolocation
    {
        // A device without a fix answers null, as the real one does.
        static Location Current() => DeviceState.Latitude is double lat && DeviceState.Longitude is double lon ? new Location(lat, lon) { Accuracy = 5 } : null;
        public static Task<Location> GetLocationAsync() => Task.FromResult(Current());
        /// <summary>
        /// The request is ignored: no timeout applies and accuracy is always the fixed 5, while the
        /// real call uses the requested accuracy and timeout.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(Current());
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Current());
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;
        DevicePlatform(string name) => this.name = name;
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");
        public static DevicePlatform Create(string platform) => new DevicePlatform(platform);
        public bool Equals(DevicePlatform other) => string.Equals(name, other.name, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name ?? string.Empty;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        readonly string name;
        DeviceIdiom(string name) => this.name = name;
        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");
        public static DeviceIdiom Unknown { get; } = new DeviceIdiom("Unknown");
        public bool Equals(DeviceIdiom other) => string.Equals(name, other.name, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is DeviceIdiom i && Equals(i);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name ?? string.Empty;
        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);
        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Create(Xamarin.Forms.Device.RuntimePlatform);
        /// <summary>
        /// These are fixed answers, unlike Xamarin.Essentials, which reads the version, name,
        /// manufacturer and model from the device.
        /// </summary>
        public static string VersionString => Platform == DevicePlatform.iOS ? "14.4" : "11";
        public static string Name => "Headless phone";
        public static string Manufacturer => "ZALTALIA";
        public static string Model => "Headless";
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
    }

    public static class AppInfo
    {
        static Version Version => (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version ?? new Version(1, 0, 0, 0);
        public static string VersionString => $"{Version.Major}.{Version.Minor}.{Math.Max(Version.Build, 0)}";
        public static string BuildString => Math.Max(Version.Revision, 0).ToString();
    }

    public static class Vibration
    {
        public static void Vibrate() => Vibrate(TimeSpan.FromMilliseconds(500));
        public static void Vibrate(TimeSpan duration) { } // no motor on the headless phone
    }

    public static class Clipboard
    {
        static string text;
        public static Task SetTextAsync(string value) { text = value; return Task.CompletedTask; }
        public static Task<string> GetTextAsync() => Task.FromResult(text);
        public static bool HasText => !string.IsNullOrEmpty(text);
    }

    public static class Battery
    {
        public static double ChargeLevel => 1.0; // the headless phone is on mains power
    }

    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }
    }

    /// <summary>
    /// Empty here, whereas the real Permissions class checks and requests platform permissions.
    /// </summary>
    public static class Permissions { }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException() { }
        public FeatureNotSupportedException(string message) : base(message) { }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException() { }
        public FeatureNotEnabledException(string message) : base(message) { }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }
}
