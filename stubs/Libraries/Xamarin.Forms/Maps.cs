// Stands in for Xamarin.Forms.Maps (headless): a map holds its pins and visible region; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms.Maps
{
    public enum MapType { Street, Satellite, Hybrid }
    public enum PinType { Generic, Place, SavedPin, SearchResult }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }
        public double Latitude { get; }
        public double Longitude { get; }
        public static bool operator ==(Position a, Position b) => a.Equals(b);
        public static bool operator !=(Position a, Position b) => !a.Equals(b);
        public override bool Equals(object obj) => obj is Position p && p.Latitude == Latitude && p.Longitude == Longitude;
        public override int GetHashCode() => (Latitude, Longitude).GetHashCode();
        public override string ToString() => Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public struct Distance
    {
        const double MetersPerMile = 1609.344, MetersPerKilometer = 1000.0;
        public Distance(double meters) { Meters = meters; }
        public double Meters { get; }
        public double Miles => Meters / MetersPerMile;
        public double Kilometers => Meters / MetersPerKilometer;
        public static Distance FromMeters(double meters) => new Distance(meters);
        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * MetersPerKilometer);
    }

    public sealed class MapSpan
    {
        const double EarthCircumferenceKm = 40075.0;
        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        { Center = center; LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, 8.993216059693639E-06), 90.0); LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, 8.993216059693639E-06), 180.0); }
        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }
        public Distance Radius => new Distance(1000 * Math.Min(LatitudeDegrees * EarthCircumferenceKm / 360, LongitudeDegrees * EarthCircumferenceKm * Math.Cos(Center.Latitude * Math.PI / 180) / 360) / 2);
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double lat = 2 * radius.Kilometers / (EarthCircumferenceKm / 360);
            double lon = 2 * radius.Kilometers / (EarthCircumferenceKm * Math.Cos(center.Latitude * Math.PI / 180) / 360);
            return new MapSpan(center, lat, lon);
        }
        public override string ToString() => Center + " ±" + Math.Round(Radius.Meters) + "m";
    }

    public class Pin : Element
    {
        public static readonly BindableProperty TypeProperty = BindableProperty.Create("Type", typeof(PinType), typeof(Pin), PinType.Generic);
        public static readonly BindableProperty PositionProperty = BindableProperty.Create("Position", typeof(Position), typeof(Pin), default(Position));
        public static readonly BindableProperty AddressProperty = BindableProperty.Create("Address", typeof(string), typeof(Pin), null);
        public static readonly BindableProperty LabelProperty = BindableProperty.Create("Label", typeof(string), typeof(Pin), null);
        public PinType Type { get => (PinType)GetValue(TypeProperty); set => SetValue(TypeProperty, value); }
        public Position Position { get => (Position)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public string Address { get => (string)GetValue(AddressProperty); set => SetValue(AddressProperty, value); }
        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public object MarkerId { get; set; }
        /// <summary>
        /// Nothing here raises Clicked, whereas Xamarin.Forms raises it when the platform reports a
        /// tap on the pin.
        /// </summary>
        public event EventHandler Clicked;
        public override string ToString() => (Label ?? "pin") + " @ " + Position;
    }

    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty = BindableProperty.Create("MapType", typeof(MapType), typeof(Map), MapType.Street);
        public static readonly BindableProperty IsShowingUserProperty = BindableProperty.Create("IsShowingUser", typeof(bool), typeof(Map), false);

        readonly ObservableCollection<Pin> pins = new ObservableCollection<Pin>();
        MapSpan visibleRegion;

        public Map()
        {
            pins.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (Pin p in e.OldItems) RemoveLogical(p);
                if (e.NewItems != null) foreach (Pin p in e.NewItems) AddLogical(p);
            };
        }

        public IList<Pin> Pins => pins;
        public MapType MapType { get => (MapType)GetValue(MapTypeProperty); set => SetValue(MapTypeProperty, value); }
        public bool IsShowingUser { get => (bool)GetValue(IsShowingUserProperty); set => SetValue(IsShowingUserProperty, value); }
        public MapSpan VisibleRegion => visibleRegion;
        /// <summary>
        /// Here VisibleRegion is set at once and a null span is accepted; Xamarin.Forms throws on
        /// null and leaves VisibleRegion to be updated by the platform map once it has moved.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan)
        {
            visibleRegion = mapSpan;
            OnPropertyChanged(nameof(VisibleRegion));
        }
        public override IEnumerable<Element> LogicalChildren => pins.Cast<Element>().Concat(base.LogicalChildren);
    }
}
