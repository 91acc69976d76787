// Stands in for Plugin.Geolocator: the headless phone has a GPS, switched on; its fix comes from Xamarin.Forms.Headless.DeviceState.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms.Headless;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position() { }
        public Position(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; Timestamp = DateTimeOffset.UtcNow; }
        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Accuracy { get; set; }
        public double AltitudeAccuracy { get; set; }
        public double Heading { get; set; }
        public double Speed { get; set; }
    }

    public interface IGeolocator
    {
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static bool IsSupported => true;
        public static IGeolocator Current { get; } = new GeolocatorImplementation();
    }

    sealed class GeolocatorImplementation : IGeolocator
    {
        /// <summary>
        /// Both flags are fixed at true here. The plugin instead reports whether the device has
        /// location hardware and whether location is switched on. GetPositionAsync below also
        /// ignores its timeout, token and includeHeading arguments and answers at once rather than
        /// waiting for a fix.
        /// </summary>
        public bool IsGeolocationAvailable => true;
        public bool IsGeolocationEnabled => true;

        // Without a fix the request times out, as on a device (a cancelled task).
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false) =>
            DeviceState.Latitude is double lat && DeviceState.Longitude is double lon
                ? Task.FromResult(new Position(lat, lon) { Accuracy = 5 })
                : Task.FromCanceled<Position>(new CancellationToken(true));
    }
}
