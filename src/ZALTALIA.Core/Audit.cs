/*
 * Sends audit records to a remote API without the caller waiting. AuditLog builds a PhoneData from
 * values stored in Settings (company database, staff ID, device, browser and coordinates) and
 * posts it as JSON through LetsGetData.PostDataAuth. DOHLog builds a Utils.Audit holding a text
 * description and the current time, and posts it through LetsGetData.PostData. Each method first
 * leaves a breadcrumb with the platform Crashlytics service and ignores any failure from it. Both
 * methods are async void, so callers cannot await them or see their exceptions.
 */
using ZALTALIA.Core.Helpers;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Net.Http;
using Xamarin.Forms;


namespace ZALTALIA.Core
{
    public class Audit
    {
        /// <summary>
        /// A clone of InvariantCulture is used because InvariantCulture itself is read-only and its
        /// separator could not be set.
        /// </summary>
        private CultureInfo CultureDecimal = (CultureInfo)CultureInfo.InvariantCulture.Clone();

        public async void AuditLog(string AuditString)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("AuditLog, Audit");
            }

            catch { }

            CultureDecimal.NumberFormat.NumberDecimalSeparator = ".";

            try
            {

                // Coordinates are converted with "." as the decimal separator, so the text "51.5"
                // gives 51.5 even on a device whose locale uses commas. Text that is not a number
                // throws FormatException, which the catch below handles.
                var data = new Utils.PhoneData
                {
                    CoDB = Settings.CoDB,
                    UserID = Settings.StaffID,
                    IPAddress = Settings.IPAddress,
                    OS = Settings.OS,
                    Browser = Settings.Browser,
                    BrowserVersion = Settings.BrowserVersion,
                    ActionLat = Convert.ToDouble(Settings.Latitude, CultureDecimal),
                    ActionLong = Convert.ToDouble(Settings.Longitude, CultureDecimal),

                };
                // A nonzero UserID selects the "User:" wording; otherwise the text names the staff
                // member. The UserID field is set to StaffID in both cases. With version "2.1",
                // AuditString "Login" and UserID 7, the result is "[App: 2.1] Login User: 7:
                // FirstName LastName".
                if (Settings.UserID != 0) { data.Description = "[App: " + Settings.BrowserVersion + "] " + AuditString + " User: " + Settings.UserID.ToString() + ": " + Settings.FirstName + " " + Settings.LastName; }
                else { data.Description = "[App: " + Settings.BrowserVersion + "] " + AuditString + " Staff member: " + Settings.StaffID.ToString() + ": " + Settings.FirstName + " " + Settings.LastName; }

                var isourceJson = JsonConvert.SerializeObject(data);
                var isourceResponse = await LetsGetData.PostDataAuth("https://api.example/app/Audit/AuditLog/", isourceJson);
                var markerResponse = isourceResponse.Content.ReadAsStringAsync().Result;
            }
            catch (Exception ex)
            {
                var data = new Utils.PhoneData
                {
                    CoDB = Settings.CoDB,
                    UserID = Settings.StaffID,
                    Description = "[App: " + Settings.BrowserVersion + "] Audit Logging failed, " + ex.Message + ", Audit Log: " + AuditString + ", Staff member: " + Settings.StaffID.ToString() + ": " + Settings.FirstName + " " + Settings.LastName,
                };
            }


        }

        /// <summary>
        /// CoIDString must be "" or a numeric string of at least 5 characters. A shorter string
        /// makes Substring throw, and null throws at Length because null != "". Each of these
        /// failures is swallowed by the empty catch, and nothing is posted.
        /// </summary>
        public async void DOHLog(string CoIDString, string AuditString)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("DOHLog, Audit");
            }

            catch { }

            CultureDecimal.NumberFormat.NumberDecimalSeparator = ".";

            try
            {
                var data = new Utils.Audit
                {
                    ErrorDescription = "[App: " + Settings.BrowserVersion + "] " + AuditString + 
                                             " OS: " + Settings.OS + 
                                             " Lat: " + Settings.Latitude.ToString() + 
                                             " Long: " + Settings.Longitude.ToString() + ".",
                    OccureDate = System.DateTime.Now,
                };

                if (CoIDString != "")
                {
                    var CoIDLast5 = CoIDString.Substring(CoIDString.Length - 5);

                    // "12345" becomes 12345. Text that is not a number throws FormatException
                    // before anything is sent.
                    data.CoID = Convert.ToInt64(CoIDString);
                }
                var isourceJson = JsonConvert.SerializeObject(data);
                var isourceResponse = await LetsGetData.PostData("https://api.example/app/Audit/SuperAdminAudit/", isourceJson);
                var markerResponse = isourceResponse.Content.ReadAsStringAsync().Result;
            }
            catch { }
        }

    }
}
