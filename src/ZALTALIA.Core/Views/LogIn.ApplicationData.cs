/*
 * Prepares the login page for a job application. LoadApplicationData pulls the application
 * profiles from the portal API and narrows Settings.ApplicationProfile to one profile, chosen by
 * the default flag, by the user's pick from an action sheet, or by elimination. It also stores a
 * GDPR document on the device, then fetches questions, counties and countries into Settings. One
 * loading dialog spans all these steps and is hidden before each return, and the StopApplication
 * flag marks that the form should not go on. Geolocate records the device position in Settings and
 * audits each failure, and OnBackButtonPressed swallows the hardware back button.
 */
using ZALTALIA.Core.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Essentials;
using Plugin.Geolocator.Abstractions;
using Plugin.Geolocator;

namespace ZALTALIA.Core
{
    public partial class LogIn : ContentPage
    {
        /// <summary>
        /// Fallback assistance text; Geolocate writes it when no location is obtained, except on
        /// the blocked-location path, which leaves it as it was.
        /// </summary>
        string AssistanceNumber;
        string PDFLink;
        
        /// <summary>
        /// Runs the load in sequence: profiles, then questions, then counties and countries.
        /// IsDefault true skips the role prompt and keeps only a profile flagged IsDefault; CoShort
        /// becomes the last path segment of the profile URL. Each later stage runs only if
        /// StopApplication is not set, and results go to Settings rather than being returned.
        /// </summary>
        public async Task LoadApplicationData(bool IsDefault , string CoShort = "Ignore")
        {
            //*********
            //This function loads application profile data and questions, and also load counties and countries.

            try
            {
                // The crash breadcrumb is best-effort; any failure getting or calling the service
                // is swallowed so loading continues.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("LoadApplication, LogIn");
            }
            catch
            {
                //Always throws error in UWP can be ignored
            }

            // Shown at once (the show argument is true), hidden around the role prompt and again
            // before every return below.
            IProgressDialog Loading = UserDialogs.Instance.Loading("Starting Application", null, null, true, null);
                
            try
            {
                // Holds the labels offered in the role prompt; entries are only added when the
                // server returns more than one profile.
                List<string> ProfileNames = new List<string>();
                string Url = "https://www.portal.example/api/Application/GetApplicationProfileApp2020/" + Settings.CoDB + "/" + CoShort;
                HttpResponseMessage ApplicationProfileApp2020 = await LetsGetData.GetData(Url);
                // The body is read synchronously before the status check, so the error path also
                // waits for it.
                string Result = ApplicationProfileApp2020.Content.ReadAsStringAsync().Result;
                
                if (ApplicationProfileApp2020.IsSuccessStatusCode == true)
                {
                    JArray ProfileArray = JArray.Parse(Result);
                    // The raw array is stored first; later steps parse it again from Settings and
                    // may overwrite it with a one-element array. If an exception is thrown after
                    // this point, the catch below leaves this raw text in place.
                    Settings.ApplicationProfile = Result;
                    
                    //Loop through profiles gathered
                    foreach (JObject Profile in ProfileArray.Children<JObject>())
                    {
                        // Decisions use the typed AProfile, but the JObject is what gets written
                        // back, so changes to AProfile such as the rename below never reach
                        // Settings.
                        ApplicationProfile AProfile = Profile.ToObject<ApplicationProfile>();

                        //if default, return default
                        if (IsDefault == true && AProfile.IsDefault == true)
                        {
                            // With IsDefault requested, a matching profile replaces the stored
                            // list with just itself; enumeration continues over ProfileArray, so
                            // if several are flagged default the last one wins.
                            JArray DefaultArray = new JArray();
                            DefaultArray.Add(Profile);
                            Settings.ApplicationProfile = DefaultArray.ToString(); 
                        }
                        
                        //have multiple profiles to choose from?
                        if (ProfileArray.Count > 1)
                        {
                            // A default profile enters the prompt only when named Default, Custom
                            // or Editable, and then as General; a default profile with another
                            // name is not offered. Non-default profiles are offered unless named
                            // Editable. Example: Default (default), Sales, Editable gives the
                            // prompt General and Sales.
                            if(AProfile.IsDefault == true)
                            {
                                //default is named default rename as general!
                                if (AProfile.ProfileName == "Default" || AProfile.ProfileName == "Custom" || AProfile.ProfileName == "Editable")
                                {
                                    AProfile.ProfileName = "General";
                                    ProfileNames.Add(AProfile.ProfileName);
                                }
                            }
                            else if(AProfile.ProfileName != "Editable" && AProfile.IsDefault == false)
                            {
                                 ProfileNames.Add(AProfile.ProfileName);
                            }
                        }

                        //Get GDPR file locally

                        Settings.WebsiteLink = "";
                        // Both links are reset for every profile, so after the loop they reflect
                        // only the last profile processed.
                        Settings.PDFLink = "";

                        if (AProfile.GDPRRaw != null && AProfile.GDPRRaw != "") //pdf link given
                        {
                            // A GDPRRaw containing .pdf is treated as a document link: iOS keeps
                            // the URL in Settings.PDFLink, while other platforms download the
                            // bytes and save them under ApplicationGDPRStatement, ignoring any
                            // failure.
                            if (AProfile.GDPRRaw.Contains(".pdf"))
                            {
                                if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                                {
                                    Settings.PDFLink = AProfile.GDPRRaw;
                                }
                                else
                                {
                                    //get byte[] data - and save locally

                                    try
                                    {
                                        byte[] ApplicationDataByteArray = await LetsGetData.GetByteArray(AProfile.GDPRRaw); //app2020gdpr
                                        DependencyService.Get<ISaveAndLoad>().Save("ApplicationGDPRStatement", ApplicationDataByteArray);
                                    }
                                    catch { }

                                }
                            }
                            else if (AProfile.gdprstatement.Contains(" ") == false && AProfile.gdprstatement != "") //website link given need to download to device!
                            {
                                // Reached when GDPRRaw is set without .pdf and gdprstatement is
                                // non-empty with no spaces; GDPRRaw becomes the website link and a
                                // fixed privacy policy PDF is fetched and saved as
                                // GDPRPrivacyPolicy.pdf, ignoring failures.
                                Settings.WebsiteLink = AProfile.GDPRRaw;

                                //get byte[] data - and save locally
                                try
                                {
                                    byte[] ApplicationDataByteArray = await LetsGetData.GetByteArray("https://files.example/UploadedFile/PrivacyStatement/GDPRPrivacyPolicy.pdf"); //app2020gdpr
                                    DependencyService.Get<ISaveAndLoad>().SaveC247GDPR("GDPRPrivacyPolicy.pdf", ApplicationDataByteArray);
                                }
                                catch { }
                                                                
                            }
                        }
                        else
                        {
                            // With GDPRRaw null or empty, WebsiteLink takes that same value and
                            // the fixed policy PDF is still fetched and saved.
                            Settings.WebsiteLink = AProfile.GDPRRaw;

                            //get byte[] data - and save locally
                            try
                            {
                                byte[] ApplicationDataByteArray = await LetsGetData.GetByteArray("https://files.example/UploadedFile/PrivacyStatement/GDPRPrivacyPolicy.pdf"); //app2020gdpr
                                DependencyService.Get<ISaveAndLoad>().SaveC247GDPR("GDPRPrivacyPolicy.pdf", ApplicationDataByteArray);
                            }
                            catch { }
                        }
                    }
                    
                    //have select the correct profile if many profiles to choose from
                    if (ProfileNames.Count > 1 && IsDefault == false)
                    {
                        // The dialog is hidden so the action sheet is visible and shown again
                        // after the choice. The prompt appears only with at least two names and
                        // IsDefault false; with IsDefault true the step above has already narrowed
                        // the stored profile when one is flagged default.
                        Loading.Hide();

                        string ProfileSelected = await UserDialogs.Instance.ActionSheetAsync("Please select the role you are applying for:", "Cancel", null, null, ProfileNames.ToArray());
                        Loading.Show();

                        // Cancelling returns at once with StopApplication still true, since the
                        // reset further down is not reached; the flag stays set after the method
                        // ends.
                        if(ProfileSelected == "Cancel")
                        {
                            Loading.Hide();
                            StopApplication = true;
                            return;
                        }

                        //with app profile selected - adapt settings accordingly
                        foreach (JObject Profile in JArray.Parse(Settings.ApplicationProfile).Children<JObject>())
                        {
                            // The JArray is parsed once before the loop, so overwriting
                            // Settings.ApplicationProfile inside it does not change what is
                            // enumerated. General selects the profile flagged IsDefault, because
                            // the rename never reached the JSON; any other choice must equal
                            // ProfileName exactly.
                            ApplicationProfile AProfile = Profile.ToObject<ApplicationProfile>();
                                
                            if(ProfileSelected == "General" && AProfile.IsDefault == true)
                            {
                                JArray DefaultArray = new JArray();
                                DefaultArray.Add(Profile);
                                Settings.ApplicationProfile = DefaultArray.ToString(); 
                            }
                            else if (ProfileSelected == AProfile.ProfileName)
                            {
                                JArray SelectedArray = new JArray();
                                SelectedArray.Add(Profile);
                                Settings.ApplicationProfile = SelectedArray.ToString();
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                    else if(ProfileNames.Count == 1) //only one profile for application use it
                    {
                        // One name means exactly one profile qualified; this loop keeps the last
                        // profile not named Editable. Example: Editable and Sales, neither
                        // default, give ProfileNames = [Sales] and the stored list becomes just
                        // Sales. With no names (a single-profile response) neither branch runs and
                        // the stored array stays as returned.
                        foreach (JObject Profile in JArray.Parse(Settings.ApplicationProfile).Children<JObject>())
                        {
                            ApplicationProfile AProfile = Profile.ToObject<ApplicationProfile>();

                            if (AProfile.ProfileName != "Editable")
                            {
                                JArray OneOnlyArray = new JArray();
                                OneOnlyArray.Add(Profile);
                                Settings.ApplicationProfile = OneOnlyArray.ToString();
                            }
                        }
                    }
                    
                                         
                }
                else
                {
                    // A failed status stops the load: the flag is set, the user is alerted, and
                    // the method returns with the flag still set.
                    Loading.Hide();
                    StopApplication = true;
                    await DisplayAlert("Alert", "There was an issue loading the applcation form, please try again later.", "Ok");
                    return;
                }

            }
            catch
            {
                //Do nothing application profile settings left unchanged
            }







            // Each path above that sets StopApplication returns immediately, so this only fires
            // when the flag was already true on entry; it then clears the flag and ends the load.
            if (StopApplication == true)
            {
                Loading.Hide();
                StopApplication = false;
                return;
            }

            // Questions are requested with a fixed 0 as the last path segment. The empty array
            // text [] is stored as an empty string; an exception is swallowed and keeps the
            // previous Settings value.
            try
            {
                //Then Questions
                var AppQuestionsResult = await LetsGetData.GetData("https://www.portal.example/api/Application/GetApplicationQuestionsApp/" + Settings.CoDB  + "/" + 0.ToString());
                string Result = AppQuestionsResult.Content.ReadAsStringAsync().Result;
                if(AppQuestionsResult.IsSuccessStatusCode == true)
                {
                    if(Result != "[]")
                    {
                        Settings.ApplicationQuestions = Result;
                    }
                    else
                    {
                        Settings.ApplicationQuestions = "";
                    }
                }
                else
                {
                    // Unlike an exception, a failed status halts the load and leaves
                    // StopApplication set.
                    Loading.Hide();
                    StopApplication = true;
                    await DisplayAlert("Alert", "There was an issue loading the applcation form, please try again later.", "Ok");
                    return;
                }
            }
            catch
            {
                //Do nothing - Do not force user to add job questions
            }



            // Same guard as above; given the returns above, it only reacts to a flag that was set
            // before the call.
            if (StopApplication == true)
            {
                Loading.Hide();
                StopApplication = false;
                return;
            }


            // A failed status keeps whatever Counties held before, and an exception is written to
            // the audit log instead of stopping the load or alerting the user.
            try
            {
                //Rather than risk user see load issues in the application gather these here!
                HttpResponseMessage CountiesResponse = await LetsGetData.GetData("https://www.portal.example/api/staff/Counties/" + Settings.CoDB);
                String CountiesResponse2 = await CountiesResponse.Content.ReadAsStringAsync();
                if (CountiesResponse.IsSuccessStatusCode == true)
                {
                    Settings.Counties = CountiesResponse2;
                }

            }
            catch (Exception ex)
            {
                //Do not force user to enter an address - but keep a record!
                string outputMsg = "There was a critical error whilst gathering Counties (Login): " + ex.Message;
                Audit AuditLog = new Audit();
                AuditLog.AuditLog(outputMsg);
            }

            // Same pattern as counties, in its own try so a failure in one does not skip the
            // other.
            try
            {
                //Rather than risk user see load issues in the application gather these here!
                HttpResponseMessage CountriesResponse = await LetsGetData.GetData("https://www.portal.example/api/staff/Countries/" + Settings.CoDB);
                String CountriesResponse2 = await CountriesResponse.Content.ReadAsStringAsync();
                if (CountriesResponse.IsSuccessStatusCode == true)
                {
                    Settings.Countries = CountriesResponse2;
                }
            }
            catch (Exception ex)
            {
                //Do not force user to enter an address - but keep a record!
                string outputMsg = "There was a critical error whilst gathering Countries (Login): " + ex.Message;
                Audit AuditLog = new Audit();
                AuditLog.AuditLog(outputMsg);
            }

            // Reached whether or not counties and countries loaded; StopApplication is always
            // false here.
            Loading.Hide();
            return;
        }

        /// <summary>
        /// Refreshes the device position into Settings. Each failure is audited, and every failure
        /// path except the blocked-location one sets AssistanceNumber to the fallback text.
        /// </summary>
        async Task Geolocate()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("Geolocate, LogIn");
            }
            catch
            {
                //Always throws error in UWP can be ignored
            }

            try
            {

                //always get fresh co ordinates as company may have changed!
                DateTime CheckTime = Settings.StaffLatLongTime;
                DateTime RightNow = DateTime.Now;

                // Site coordinates older than ten minutes are zeroed before any lookup, so they
                // stay zero even if this lookup fails. Example: stamp 09:45, now 10:00, cutoff
                // 09:50; 09:45 is earlier, so both are reset.
                if (CheckTime < RightNow.AddMinutes(-10)) //refresh staff long lat every 10 minutes whilst in app!
                {
                    Settings.SiteLat = 0;
                    Settings.SiteLong = 0;
                }

                //Always get GPS locaiton on each log in!

                //added for prevent issue where user is restricting permissions to lat long!
                var locator = CrossGeolocator.Current;
                // The plugin check runs first, so a device with location unavailable or off takes
                // the blocked-location path instead of requesting a high-accuracy fix.
                if (locator.IsGeolocationAvailable && locator.IsGeolocationEnabled)
                {
                    var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.High));

                    if (location != null)
                    {
                        // Coordinates go through decimal and are rounded to six places, e.g.
                        // 51.50735142 becomes 51.507351; the page fields and Settings get the same
                        // values.
                        Latitude = Math.Round(Convert.ToDecimal(location.Latitude), 6);
                        Longitude = Math.Round(Convert.ToDecimal(location.Longitude), 6);

                        // The timestamp is set only on success, and it is what the ten-minute
                        // check above compares against.
                        Settings.StaffLatLongTime = DateTime.Now;
                        Settings.Latitude = Latitude;
                        Settings.Longitude = Longitude;

                        UpdateAssistanceNumber();
                    }
                    else
                    {
                        // A null result is audited, but no alert is shown.
                        AssistanceNumber = "Error location not found - \nFor assistance within the UK call: 0800 000 0000\nFor assistance within the USA call: 555 000 0000";
                        string outputMsg = "Error getting location, location came back as null (login).";

                        // With Settings.CoDB null the audit goes through DOHLog with the text of
                        // the password entry and the message; otherwise AuditLog is used. Every
                        // failure branch below repeats this choice.
                        if (Settings.CoDB != null)
                        {
                            Audit AuditLog = new Audit();
                            AuditLog.AuditLog(outputMsg);
                        }
                        else
                        {
                            Audit AuditLog = new Audit();
                            AuditLog.DOHLog(password.Text, outputMsg);
                        }
                    }

                }
                else
                {
                    // This branch leaves AssistanceNumber unchanged, alerts the user and returns.
                    string outputMsg = "Location is being blocked. (login).";
                    if (Settings.CoDB != null)
                    {
                        Audit AuditLog = new Audit();
                        AuditLog.AuditLog(outputMsg);
                    }
                    else
                    {
                        Audit AuditLog = new Audit();
                        AuditLog.DOHLog(password.Text, outputMsg);
                    }
                    await DisplayAlert("Location Blocked", "Your phone is not allowing full permissions." + Environment.NewLine + Environment.NewLine + "It is vital location is given full permission as some features including safety features rely on accurate location.", "Ok");
                    return;
                }

            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // C# requires these specific catches to sit before catch (Exception), which takes
                // every remaining case.
                AssistanceNumber = "Error location not found - \nFor assistance within the UK call: 0800 000 0000\nFor assistance within the USA call: 555 000 0000";
                // Handle not supported on device exception
                string outputMsg = "Error getting location, not supported on device (login): " + fnsEx.Message + ".";

                if (Settings.CoDB != null)
                {
                    Audit AuditLog = new Audit();
                    AuditLog.AuditLog(outputMsg);
                }
                else
                {
                    Audit AuditLog = new Audit();
                    AuditLog.DOHLog(password.Text, outputMsg);
                }
            }
            catch (FeatureNotEnabledException fneEx)
            {
                AssistanceNumber = "Error location not found - \nFor assistance within the UK call: 0800 000 0000\nFor assistance within the USA call: 555 000 0000";
                // Handle not enabled on device exception
                string outputMsg = "Error getting location, not enabled on device (login): " + fneEx.Message + ".";

                if (Settings.CoDB != null)
                {
                    Audit AuditLog = new Audit();
                    AuditLog.AuditLog(outputMsg);
                }
                else
                {
                    Audit AuditLog = new Audit();
                    AuditLog.DOHLog(password.Text, outputMsg);
                }
            }
            catch (PermissionException pEx)
            {
                // Only the permission case shows an alert, and it does so before logging.
                AssistanceNumber = "Error location not found - \nFor assistance within the UK call: 0800 000 0000\nFor assistance within the USA call: 555 000 0000";
                // Handle permission exception
                await DisplayAlert("Location Blocked", "Your phone is set to block location." + Environment.NewLine + Environment.NewLine + "It is vital location is permitted as some features including safety features such as duress." + Environment.NewLine + Environment.NewLine + "A note has been made of this.", "Ok");

                string outputMsg = "Error getting location, permission exception (login): " + pEx.Message + ".";

                if (Settings.CoDB != null)
                {
                    Audit AuditLog = new Audit();
                    AuditLog.AuditLog(outputMsg);
                }
                else
                {
                    Audit AuditLog = new Audit();
                    AuditLog.DOHLog(password.Text, outputMsg);
                }
            }
            catch (Exception ex)
            {
                // Any other failure lands here with the same fallback text and audit choice.
                AssistanceNumber = "Error location not found - \nFor assistance within the UK call: 0800 000 0000\nFor assistance within the USA call: 555 000 0000";
                // Unable to get location
                string outputMsg = "Error getting location, unable to get location (login): " + ex.Message + ".";

                if (Settings.CoDB != null)
                {
                    Audit AuditLog = new Audit();
                    AuditLog.AuditLog(outputMsg);
                }
                else
                {
                    Audit AuditLog = new Audit();
                    AuditLog.DOHLog(password.Text, outputMsg);
                }
            }
        }

        /// <summary>
        /// Returning true tells Xamarin.Forms the press was handled, so no default back navigation
        /// runs; the crash breadcrumb is still attempted first.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            //Did this to prevent android devices back button from closing the log in screen - we do NOT want details exposed

            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnBackButtonPressed, LogIn");
            }
            catch
            {
                //Always throws error in UWP can be ignored
            }


            return true;
        }

    }
}
