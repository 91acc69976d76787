using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Com.OneSignal;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    /// <summary>
    /// Gets one position fix, stores it in Settings and returns it. Every failure is audited and
    /// returns null, so callers must handle a null Location.
    /// </summary>
    internal class Geolocator
    {
        //Async method that returns a Task object containing the current location
        public async static Task<Location> Geolocate()
        {
            try //Update the crashlytics file with current page incase of crash
            {
                DependencyService
                    .Get<ICrashlytics>()
                    .UpdateCrashlytics(pageName: "Geolocate, MainMenu");
            }
            catch //Keep native code certain of result
            {
            }
            
            try
            {
                // Only the site position is cleared here. StaffLatLongTime is refreshed only after
                // a successful fix further down, so a run of failures leaves it old.
                if (Helpers.Settings.StaffLatLongTime < DateTime.Now.AddMinutes(-10)) //If last location is older than 10 minutes
                {
                    Helpers.Settings.SiteLat = 0; //Reset the site lat to blank
                    Helpers.Settings.SiteLong = 0; //Reset the site long to blank
                }
                
                var geolocator = Plugin.Geolocator.CrossGeolocator.Current;
                // Either check failing ends the call before any request for a position is made.
                if (!geolocator.IsGeolocationAvailable || !geolocator.IsGeolocationEnabled) //if no location access
                {
                    var auditMessage = "The geolocator is being denied permissions to operate (Main Menu)";
                    var audit = new Audit();
                    audit.AuditLog(auditMessage);
                    return null; //Return null
                }
                // Waits at most ten seconds for a fix at best accuracy.
                var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10))); //Get the current location

                if (location != null) //If a location has been gathered
                {
                    // A mocked fix is reported to the server but is still stored and returned like
                    // a real one. ChargeLevel is a fraction, so the battery is sent as a
                    // percentage, e.g. 0.42 gives 42.
                    if (location.IsFromMockProvider) //If the location has been altered
                    {
                        var serialisedData = JsonConvert.SerializeObject(new Utils.MockLocation //Serialise the data
                        {
                            CoDB = Helpers.Settings.CoDB,
                            StaffID = Helpers.Settings.StaffID,
                            RotaShiftID = Helpers.Settings.CurrentShiftID,
                            Latitude = location.Latitude,
                            Longitude = location.Longitude,
                            Altitude = location.Altitude,
                            BattLevel = Battery.ChargeLevel * 100,
                            IsMockLocation = true,
                            TimeStamp = DateTime.Now
                        });
                        var responsePosition = await LetsGetData.PostDataAuth(url: "https://api.example/app/position/PostMockLocation",
                                                                              data: serialisedData);
                        // The body is read and not used. An exception from the post lands in the
                        // catch-all, and the call then returns null without storing the fix.
                        var result = responsePosition.Content.ReadAsStringAsync().Result;
                    }

                    Helpers.Settings.StaffLatLongTime = DateTime.Now;
                    // Stored as decimals rounded to six places, e.g. 51.50735089 becomes
                    // 51.507351.
                    Helpers.Settings.Latitude = Math.Round(Convert.ToDecimal(location.Latitude), 6); //Get the current user latitude
                    Helpers.Settings.Longitude = Math.Round(Convert.ToDecimal(location.Longitude), 6); //Get the current user longitude
                    // The returned Location is rounded the same way, so it matches the values kept
                    // in Settings.
                    location.Latitude = Math.Round(location.Latitude, 6);
                    location.Longitude = Math.Round(location.Longitude, 6);
                    return location;
                }
                else //If nlo location found
                {
                    var auditMessage = "Error getting location, location came back as null (Geolocator).";
                    var audit = new Audit(); //Add to audit file
                    audit.AuditLog(auditMessage);
                    return null; //Return null
                }
            }
            catch (FeatureNotSupportedException n)
            {
                // Only this failure leaves a lasting flag in Settings. The other catches just
                // audit and return null.
                Helpers.Settings.LocationNotSupported = true;
                var auditMessage = "Error getting location, not supported on device (Geolocator): " + n.Message + ".";
                var audit = new Audit(); //Add to audit file
                audit.AuditLog(auditMessage);
                return null; //Return null
            }
            catch (FeatureNotEnabledException e) //If not enabled
            {
                var auditMessage = "Error getting location, not enabled on device (Geolocator): " + e.Message + ".";
                var audit = new Audit(); //Add to audit file
                audit.AuditLog(auditMessage);
                return null; //Return null
            }
            catch (PermissionException p) //If permission not allowed
            {
                var auditMessage = "Error getting location, permission exception (Geolocator): " + p.Message + ".";
                var audit = new Audit(); //Add to audit file
                audit.AuditLog(auditMessage);
                return null; //Return null
            }
            catch (Exception error) //Catch all
            {
                var auditMessage = "Error getting location, unable to get location (Geolocator): " + error.Message + ".";
                var audit = new Audit(); //Add to audit file
                audit.AuditLog(auditMessage);
                return null; //Return null
            }
        }
    }
}
