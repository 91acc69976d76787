/*
 * Shows a map that marks the user's saved position and can also mark one venue. The user's pin is
 * placed when Settings.Latitude or Settings.Longitude is non-zero. When Settings.MapDisplay is
 * "ViewSite", a venue pin is added, the map is centred on it and its name is shown. MapDisplay is
 * then cleared, so the next opening shows only the user's own position. Any error is written to
 * the audit log instead of being thrown.
 */
using System;
using System.Globalization;
using ZALTALIA.Core.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    // Shows the site the Schedule page chose ("View on Map" sets MapDisplay = "ViewSite"), else the user's own position
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Locations : ContentPage
    {
        /// <summary>
        /// A clone is needed because CultureInfo.InvariantCulture is read-only; setting a separator
        /// on it directly would throw. Parsing with this culture keeps "." as the decimal point
        /// whatever the device's locale.
        /// </summary>
        private CultureInfo CultureDecimal = (CultureInfo)CultureInfo.InvariantCulture.Clone();

        public Locations()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("Locations, Locations");
            }
            catch
            {

            }

            InitializeComponent();

            CultureDecimal.NumberFormat.NumberDecimalSeparator = ".";

            ShowLocations();
        }

        public void ShowLocations()
        {
            try
            {
                // A position of exactly 0,0 counts as "no saved position", so no user pin is
                // placed for it.
                if (Settings.Latitude != 0 || Settings.Longitude != 0)
                {
                    Position User = new Position(Convert.ToDouble(Settings.Latitude, CultureDecimal), Convert.ToDouble(Settings.Longitude, CultureDecimal));
                    myMap.Pins.Add(new Pin { Type = PinType.Generic, Position = User, Label = "Your location" });
                    myMap.MoveToRegion(MapSpan.FromCenterAndRadius(User, Distance.FromMiles(0.5)));
                }

                if (Settings.MapDisplay == "ViewSite")
                {
                    Position Site = new Position(Convert.ToDouble(Settings.ViewSiteLat, CultureDecimal), Convert.ToDouble(Settings.ViewSiteLong, CultureDecimal));
                    myMap.Pins.Add(new Pin { Type = PinType.Place, Position = Site, Label = Settings.VenueName });
                    // This second move overrides the one above, so when both pins exist the map
                    // opens centred on the venue.
                    myMap.MoveToRegion(MapSpan.FromCenterAndRadius(Site, Distance.FromMiles(0.5)));
                    VenueLabel.Text = Settings.VenueName;
                    // Clearing the flag makes the site view a one-time request; reopening the page
                    // falls back to "Your location".
                    Settings.MapDisplay = "";
                }
                else
                {
                    VenueLabel.Text = "Your location";
                }
            }
            catch (Exception ex)
            {
                // Pins and moves made before the failure stay on the map, and only the exception
                // message is logged.
                var Log = "There was an error whilst showing the map (Locations): " + ex.Message; new Audit().AuditLog(Log);
            }
        }
    }
}
