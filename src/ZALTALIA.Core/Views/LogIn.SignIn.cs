/*
 * Runs the sign-in page. When the page appears, it copies stored theme colours into app resources
 * and records device details for error logs. It also picks an assistance phone number from stored
 * or freshly geolocated coordinates, refills or clears the credential fields according to
 * remember-me, and resets session state unless a login is under way. Pressing log in checks
 * connectivity and calls Verify, which AES-encrypts the password with a fresh salt, posts it, and
 * passes the returned JSON array of staff records to CompanySelectionAsync. A record with a
 * non-zero staff ID continues to Verified. HandlePolicys downloads the privacy policy and unsigned
 * company documents to local files, and failures go to AuditLog when a company database is set, or
 * to DOHLog otherwise.
 */
using Acr.UserDialogs;
using ZALTALIA.Core.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ZALTALIA.Core.Utils;
using Xamarin.Essentials;
using System.Linq;

namespace ZALTALIA.Core
{
    /// <summary>
    /// Login interface
    /// </summary>
    public partial class LogIn : ContentPage
    {
        /// <summary>
        /// When the page appears
        /// </summary>
        /// <returns></returns>
        protected async override void OnAppearing()
        {
            // The breadcrumb call sits in an empty catch, so a missing or failing crash-reporting
            // service cannot stop the page from loading.
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnAppearing, LogIn"); } catch { }

            try
            {
                PhotoSelection.Add("LoggingIn.png");
                PhotoSelection.Add("LoggingInTwo.png");
                // Binds the image list to the photo control after both names have been appended.
                PhotoList.ItemsSource = PhotoSelection;
            }
            catch { }

            try
            {
                // The switch update is queued on the main thread, so it may be applied after the
                // lines below have already run.
                Device.BeginInvokeOnMainThread(() =>
                {
                    rMeSwitch.IsToggled = Settings.RememberMe;
                });

                // set login date for PIN / Otp expiry
                Settings.LogInDate = DateTime.Now;

                // Add throws if the key already exists, hence the guard. Because the value is
                // overwritten straight after the Add, the stored PDFLink is an empty string
                // whatever the PDFLink field held.
                if (!Application.Current.Properties.ContainsKey("PDFLink"))
                {
                    Application.Current.Properties.Add("PDFLink", PDFLink);
                    Application.Current.Properties["PDFLink"] = "";
                }
                // Each stored hex string is parsed with Color.FromHex and written into the
                // application resource dictionary, so views bound to these keys as dynamic
                // resources pick up the new colours.
                Application.Current.Resources["Primary"] = Color.FromHex(Settings.Primary);
                Application.Current.Resources["PrimaryDark"] = Color.FromHex(Settings.PrimaryDark);
                if (Device.RuntimePlatform == "Android")
                {
                    // On Android the dark primary and accent colours are also passed to a platform
                    // service, because native colours are not driven by the resource dictionary.
                    DependencyService.Get<IUpdateNativeColours>().UpdateColour(Settings.PrimaryDark, Settings.Accent);
                }
                Application.Current.Resources["ControlNormal"] = Color.FromHex(Settings.ControlNormal);
                Application.Current.Resources["ButtonText"] = Color.FromHex(Settings.ButtonText);
                Application.Current.Resources["Accent"] = Color.FromHex(Settings.Accent);
                Application.Current.Resources["Gray"] = Color.FromHex(Settings.Gray);
                Application.Current.Resources["LogoBackground"] = Color.FromHex(Settings.LogoBackground);

                // Add some basic information about device for error logging
                Settings.IPAddress = "-";
                // The OS and Browser settings are reused to carry platform and OS version, then
                // device name, manufacturer and model, for the error logs.
                Settings.OS = Xamarin.Essentials.DeviceInfo.Platform.ToString() + ", " + Xamarin.Essentials.DeviceInfo.VersionString;
                Settings.Browser = Xamarin.Essentials.DeviceInfo.Name + ", " + Xamarin.Essentials.DeviceInfo.Manufacturer + ", " + Xamarin.Essentials.DeviceInfo.Model;

                Settings.BrowserVersion = Xamarin.Essentials.AppInfo.VersionString + ", " + Xamarin.Essentials.AppInfo.BuildString;

                // A zero in either coordinate is treated as no stored location, so the page awaits
                // Geolocate instead of picking a number straight away.
                if (Settings.Latitude != 0 && Settings.Longitude != 0)
                {
                    UpdateAssistanceNumber();
                }
                else await Geolocate();

                // The credential fields are filled or cleared before the reset below. That reset
                // clears session identifiers and the auth token but leaves the typed fields alone.
                await CheckLogInDetails();

                //Resetting all the values if the login process hasn't started.
                if (!_logInStarted && !GDPRFrame.IsVisible)
                {
                    // The reset is skipped while Verified is running or while the GDPR frame is
                    // showing, so coming back to this page partway through sign-in or policy
                    // acceptance keeps the chosen company and staff state.
                    Settings.LogOut = true;
                    Settings.BookedOn = false;
                    Settings.CurrentShiftID = 0;
                    Settings.CoID = 0;
                    Settings.StaffID = 0;
                    SecureStorage.Remove("AuthToken");
                    Settings.OccurrenceShiftID = 0;
                    Settings.CurrentVenueID = 0;
                }
            }
            catch (Exception e)
            {
                // In this catch and the ones like it, a null CoDB means no company has been chosen
                // yet, so the message goes to DOHLog with the password field text instead of
                // AuditLog.
                await DisplayAlert("Alert", "There was an error during the initial loading of this page.", "Ok");
                string msg = $"'On Appearing' has failed (login): " + e.Message + ".";
                if (Settings.CoDB != null) { new Audit().AuditLog(msg); }
                else { new Audit().DOHLog(password.Text, msg); }
            }
        }

        /// <summary>
        /// Update Assistance Number
        /// </summary>
        /// <returns></returns>
        public void UpdateAssistanceNumber()
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("UpdateAssistanceNumber, LogIn"); } catch { }

            try
            {
                // Check the location: the USA gets the USA number, the UK gets the UK 0800 number.
                if (Convert.ToDouble(Settings.Latitude) > 15.695184 && Convert.ToDouble(Settings.Latitude, CultureDecimal) < 71.822738 && Convert.ToDouble(Settings.Longitude) > -168.113732 && Convert.ToDouble(Settings.Longitude, CultureDecimal) < -44.954606)
                {
                    AssistanceNumber = "For assistance call 555 010 0100";
                    AssistanceNumericOnly = "555 010 0100";
                }
                else if (Convert.ToDouble(Settings.Latitude) > 49.842837 && Convert.ToDouble(Settings.Latitude, CultureDecimal) < 60.060279 && Convert.ToDouble(Settings.Longitude) > -14.037746 && Convert.ToDouble(Settings.Longitude, CultureDecimal) < 3.185832)
                {
                    AssistanceNumber = "For assistance call 0800 000 0100";
                    AssistanceNumericOnly = "0800 000 0100";
                }
                else
                {
                    // Outside both boxes only the display text changes, and AssistanceNumericOnly
                    // keeps whatever value it already had. That value is what the dial buttons
                    // use.
                    AssistanceNumber = "Error location not found - " + "\nFor assistance within the UK call: 0800 000 0100" + "\nFor assistance within the USA call: 555 010 0100";
                }
                // The label is updated through the main thread because this method can run after
                // an await in OnAppearing.
                Device.BeginInvokeOnMainThread(() => { AssistanceNumberLabel.Text = AssistanceNumber; AssistanceNumberLabel.IsEnabled = true; AssistanceNumberLabel.IsVisible = true; });
            }
            catch (Exception e)
            {
                string msg = $"'Update Assistance Number' has failed (login): " + e.Message + ".";
                if (Settings.CoDB != null) { new Audit().AuditLog(msg); }
                else { new Audit().DOHLog(password.Text, msg); }
            }
        }

        /// <summary>
        /// Start staright into dashboard if login info is saved in Secure Storage
        /// </summary>
        /// <param name="userName">The staff's mobile numebr</param>
        /// <param name="pword">The entered password</param>
        private async void Verify(string userName, string pword)
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("Verify, LogIn"); } catch { }

            // A null password skips the whole attempt without any message or dialog.
            if (pword != null)
            {
                await SecureStorage.SetAsync("pword", pword); //Added so Shift class can access these values should they be needed
                // The loading dialog is kept in a field so the retry branch, the error handlers
                // and CompanySelectionAsync can all hide it.
                _loadingDialog = UserDialogs.Instance.Loading("Logging In");
                try
                {
                    // Get the OS
                    int os = GetDeviceOSID();

                    // Use a session granted key to encrypt the payload, this is all possible due to the reciever being able to reproduce that random key
                    string passCore = Settings.PassNew;
 
                    // A new 16-byte random salt is made for each attempt and sent with the
                    // ciphertext, so the receiver can repeat the key derivation from PassNew and
                    // the salt.
                    byte[] salt = Crypto.CreateSalt(16);
                    byte[] encrypted = Crypto.EncryptAes(pword, passCore, salt);

                    MemoryStream mStream = new MemoryStream(salt);
                    MemoryStream encryptedStream = new MemoryStream(encrypted);

                    // The salt and the AES output are each sent as base64 strings in the JSON
                    // body.
                    string saltBase64 = Convert.ToBase64String(mStream.ToArray());

                    string encryptedPassword = Convert.ToBase64String(encryptedStream.ToArray());

                    // OS is 1 for Android, 2 for iOS and 0 otherwise, as set by GetDeviceOSID.
                    string dataJson = JsonConvert.SerializeObject(new LogInObj { UserName = userName, Password = encryptedPassword, Salty = saltBase64, AppVersion = AppInfo.VersionString, OS = os });

                    string url = "https://www.portal.example/api/login/PassportLogIn";

                    try
                    {
                        // EnsureSuccessStatusCode turns any non-success status into an
                        // HttpRequestException, which is handled by the inner catch below.
                        HttpResponseMessage httpResponseMessage = await LetsGetData.LogIn(url, dataJson);
                        //if it wasn't successful then throw an exception stating the response status code.
                        httpResponseMessage.EnsureSuccessStatusCode();

                        // The body must be a JSON array; anything else makes JArray.Parse throw,
                        // and the outer catch handles it.
                        JArray companyListJson = JArray.Parse(httpResponseMessage.Content.ReadAsStringAsync().Result);
                        StaffDetails staffDetails = await CompanySelectionAsync(companyListJson, _loadingDialog);
                        // A null result means the user cancelled, chose a contact option, or no
                        // visible record came back. Each of those branches in
                        // CompanySelectionAsync hides the dialog itself.
                        if (staffDetails != null)
                        {
                            if (staffDetails.StaffID != 0)
                            {
                                // The flag is set only while Verified runs, which is what makes
                                // OnAppearing skip its session reset during that window.
                                _logInStarted = true;
                                await Verified(staffDetails);
                                _logInStarted = false;
                            }
                            else
                            {
                                // A record with staff ID zero triggers a retry with the current
                                // field values. Starting from a counter of 0, the user gets two
                                // silent retries; on a third zero result the counter returns to 0,
                                // the message is logged and an alert is shown.
                                if (_loginAttempts < 2)
                                {
                                    _loginAttempts++;
                                    userName = (userNameInput).Text;
                                    pword = (password).Text;
                                    _loadingDialog.Hide();
                                    Verify(userName, pword);
                                }
                                else
                                {
                                    _loginAttempts = 0;
                                    string msg = $"There was an error with the sign-in process. StaffID is set to {staffDetails.StaffID}.";
                                    new Audit().DOHLog(password.Text, msg);
                                    _loadingDialog.Hide();

                                    await DisplayAlert("Alert", "There was an error signing you in, please try again.", "Ok");
                                }
                            }
                        }
                    }
                    catch (HttpRequestException elox)
                    {
                        // CoID is taken from the first two characters of the password field. If
                        // the field is shorter than two characters or those characters are not
                        // digits, this line throws, and the outer catch handles the error instead.
                        Settings.CoID = Convert.ToInt16(password.Text.Substring(0, 2));
                        string msg = "There was an error during the log in process, exception: " + elox.Message + ".";
                        if (Settings.CoDB != null)
                        { new Audit().AuditLog(msg); }
                        else
                        { new Audit().DOHLog(password.Text, msg); }
                        _loadingDialog.Hide();
                        if (await UserDialogs.Instance.ConfirmAsync("There has been an error during the log in process, would you like to view help documentation?", "Alert", "Yes", "No"))
                        {
                            HelpGuideView.Opacity = 0;
                            HelpGuideView.IsVisible = true;
                            await HelpGuideView.FadeTo(1, 250);
                        }
                    }
                }
                catch (Exception eleg)
                {
                    // A failed host lookup is recognised only by its message text and gets a
                    // connection-refresh prompt. Every other exception offers the help guide
                    // instead.
                    if (eleg.Message.Contains("Unable to resolve host"))
                    {
                        string msg = "There was an error during a log on attempt (login) for a staff memmber using Mobile Number: " + userName + ": " + eleg.Message + ".";
                        if (Settings.CoDB != null) { new Audit().AuditLog(msg); }
                        else { new Audit().DOHLog(password.Text, msg); }
                        _loadingDialog.Hide();
                        await UserDialogs.Instance.AlertAsync("There has been an error with your data connection, please refresh your connection by turning off then on your mobile data/wifi. If the problem persists please call our support line.", "Refresh Connection", "Ok");
                    }
                    else
                    {
                        string msg = "There was an error during a log on attempt (login) for a staff memmber using Mobile Number: " + userName + ": " + eleg.Message + ".";
                        if (Settings.CoDB != null) { new Audit().AuditLog(msg); }
                        else { new Audit().DOHLog(password.Text, msg); }
                        _loadingDialog.Hide();
                        if (await UserDialogs.Instance.ConfirmAsync("There has been an error during the log in process, would you like to view help documentation?", "Alert", "Yes", "No"))
                        {
                            HelpGuideView.Opacity = 0;
                            HelpGuideView.IsVisible = true;
                            await HelpGuideView.FadeTo(1, 250);
                        }
                    }
                }
            }
        }

        private static int GetDeviceOSID()
        {
            // Any platform other than Android or iOS is reported as 0.
            int os = 0;// 0 is a default
            if (Device.RuntimePlatform == "Android")
            {
                os = 1;
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                os = 2;
            }
            return os;
        }

        private bool IsSettingAllowed(string userSetting)
        {
            bool toggled = false;
            // The match ignores case: only "true" or "yes" give true, any other text gives false,
            // and a null setting throws.
            if (userSetting.ToLower() == "true" || userSetting.ToLower() == "yes")
            {
                toggled = true;
            }
            else
            {
                toggled = false;
            }
            return toggled;
        }

        /// <summary>
        /// Handle Policy
        /// </summary>
        /// <returns></returns>
        public async Task HandlePolicys()
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("HandlePolicys, LogIn"); } catch { }

            // Reset the link
            LocalPDFLink = "";
            DocumentsToSign.Clear();

            // Reset
            Settings.PolicyDocument = false;

            try
            {
                // The privacy policy is downloaded only while PrivacyPolicyConfirmed is still
                // null.
                if (Settings.PrivacyPolicyConfirmed == null)
                {
                    byte[] Bytes = await LetsGetData.GetByteArray("https://www.documents.example/UploadedFile/PrivacyStatement/GDPRPrivacyPolicy.pdf");
                    LocalPDFLink = DependencyService.Get<ISaveAndLoad>().SaveReturn("GDPRPrivacyPolicy.pdf", Bytes);
                }
            }
            catch (Exception e)
            {
                await DisplayAlert("Alert", "There was an error loading the privacy policy. Please ensure you have viewed the privacy policy and agree with the terms.", "Ok");
                string msg = "Privacy Policy loading has failed (login): " + e.Message;
                if (Settings.CoDB != null) { new Audit().AuditLog(msg); }
                else { new Audit().DOHLog(password.Text, msg); }
            }

            try
            {
                // CoDB and StaffID form the request path, so this must run after company selection
                // has set them.
                var dataJson = await LetsGetData.GetDataAuth("https://www.portal.example/api/login/GetRequiredDocs/" + Settings.CoDB + "/" + Settings.StaffID);

                var refDataContent = dataJson.Content.ReadAsStringAsync().Result;

                // A non-success status or an empty "[]" body means there is nothing to sign, and
                // the method ends without a message.
                if (dataJson.IsSuccessStatusCode && dataJson.Content.ReadAsStringAsync().Result != "[]")
                {
                    JArray parsedReasons = JArray.Parse(refDataContent);
                    foreach (var item in parsedReasons.Children<JObject>())
                    {
                        Documents Document = item.ToObject<Documents>();

                        // Only documents without a signature are downloaded, and spaces are
                        // removed from the file name before it is saved locally.
                        if ((Document).Signature == null)
                        {
                            try
                            {
                                byte[] Bytes = await LetsGetData.GetByteArray($"https://www.documents.example/PolicyDocs/{Settings.CoID}/{Document.FileName}");
                                string path = DependencyService.Get<ISaveAndLoad>().SaveReturn(Document.FileName.Replace(" ", ""), Bytes);
                                if (LocalPDFLink == "")
                                {
                                    LocalPDFLink = path;
                                    DocID = Document.ID;
                                }
                                else
                                {
                                    Document.LocalPath = path;
                                    DocumentsToSign.Add(Document);
                                }
                            }
                            catch (Exception e)
                            {
                                // A failed download only alerts and logs for that document, and
                                // the loop moves on to the next one.
                                await DisplayAlert("Alert", "There was an error loading the company documents. Please ensure you have viewed the required company documents and agree with the terms.", "Ok");

                                string msg = "Company Policies loading has failed: " + e.Message + ".";

                                if (Settings.CoDB != null) { new Audit().AuditLog(msg); }
                                else { new Audit().DOHLog(password.Text, msg); }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string msg = "Company Policys loading has failed (login): " + e.Message + ".";
                if (Settings.CoDB != null)
                { new Audit().AuditLog(msg); }
                else
                { new Audit().DOHLog(password.Text, msg); }
            }
        }

        /// <summary>
        /// Clear log in details asp er remember me settings
        /// </summary>
        /// <returns></returns>
        public async Task CheckLogInDetails()
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("CheckLogInDetails, LogIn"); } catch { }

            try
            {
                // With remember-me on, the fields are refilled from the stored UserName and
                // Password keys. With it off, both the fields and the stored copies are cleared.
                if (Settings.RememberMe)
                {
                    userNameInput.Text = await SecureStorage.GetAsync("UserName");
                    password.Text = await SecureStorage.GetAsync("Password");
                }
                else
                {
                    userNameInput.Text = "";
                    password.Text = "";
                    SecureStorage.Remove("UserName");
                    SecureStorage.Remove("Password");
                }

                // Saves the application properties dictionary, including the PDFLink key added in
                // OnAppearing.
                await Application.Current.SavePropertiesAsync();
            }
            catch (Exception e)
            {
                await DisplayAlert("Alert", "There was an error whilst checking your log in details", "Ok");

                string msg = "Log in details check has failed (login): " + e.Message + ".";

                if (Settings.CoDB != null) { new Audit().AuditLog(msg); }
                else { new Audit().DOHLog(password.Text, msg); }
            }
        }

        /// <summary>
        /// If GD is not active show the patch to support link
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void PatchToSupportButton_Clicked(object sender, EventArgs e)
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("PatchToSupportButton, LogIn"); } catch { }

            var load = UserDialogs.Instance.Loading("Getting Number");
            // Dials AssistanceNumericOnly, which UpdateAssistanceNumber sets only when the
            // location falls inside one of its two boxes.
            await Launcher.OpenAsync(new System.Uri(String.Format("tel:{0}", AssistanceNumericOnly)));
            load.Hide();
        }

        private async void AdminButton_Clicked(object sender, EventArgs e)
        {
            // Opacity is set to zero before the grid is made visible, so FadeTo animates it from 0
            // to 1 over 250 ms instead of flashing in.
            AdminLogInGrid.Opacity = 0;
            AdminLogInGrid.IsVisible = true;
            await AdminLogInGrid.FadeTo(1, 250);
        }

        private async void HelpButton_Clicked(object sender, EventArgs e)
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("HelpButtonClicked, LogIn"); } catch { }

            HelpGuideView.Opacity = 0;
            HelpGuideView.IsVisible = true;
            await HelpGuideView.FadeTo(1, 250);
        }

        /// <summary>
        /// Handle the log in
        /// </summary>
        private async void LogInClick(object sender, EventArgs e)
        {
            try
            {
                if (await IsNetworkConnectedAsync())
                {
                    // The click does anything only while the button reads "Log In".
                    if (LoginButton.Text == "Log In")
                    {
                        try
                        {
                            // Only the password length gates the call; the username is passed on
                            // exactly as typed.
                            if (password.Text.Length > 0)
                            {
                                userName = userNameInput.Text;
                                pword = password.Text;

                                Verify(userName, pword);
                            }
                            else
                            {
                                await DisplayAlert("Alert!", "You must enter a Mobile Number and Password before trying to log in.", "Ok");
                            }
                        }
                        catch (Exception)
                        {
                            await DisplayAlert("Alert!", "Failed to Log In", "Ok");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Alert", "There was an error during the Log In click process", "Ok");

                string msg = $"Log In Click has failed (login): " + ex.Message + ".";

                if (Settings.CoDB != null)
                {
                    new Audit().AuditLog(msg);
                }
                else
                {
                    new Audit().DOHLog(password.Text, msg);
                }
            }
        }

        /// <summary>
        /// Check if the user has an internet connection
        /// </summary>
        /// <returns></returns>
        private async Task<bool> IsNetworkConnectedAsync(IProgressDialog loadingText = null)
        {
            var isConnected = false;
            // An Unknown network state counts as connected, so the alert and vibration happen only
            // when access is known to be missing or limited.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.Unknown)
            {
                isConnected = true;
            }
            else
            {
                loadingText?.Hide();
                Vibration.Vibrate();
                await DisplayAlert("Alert", "You do not appear to be connected to the internet! Please ensure you have a good connection.", "Ok");
            }
            return isConnected;
        }

        /// <summary>
        /// Method for displaying company names for the selected mobile number.
        /// </summary>
        /// <param name="companyListJson">Json array of shift details</param>
        /// <param name="loadingText">Loading dialog</param>
        /// <param name="showSupportOptions">Flag for showing support options in alert - false = not on initial company selection, true = initial selection</param>
        /// <returns></returns>
        private async Task<StaffDetails> CompanySelectionAsync(JArray companyListJson, IProgressDialog loadingText = null, bool showSupportOptions = false)
        {
            StaffDetails staffDetails = null;
            List<StaffDetails> companyList = new List<StaffDetails>();
            List<string> possibleCompanies = new List<string>();

            //Need to check if the item has already been listed
            foreach (var item in companyListJson.Children<JObject>())
            {
                //do not put hide = 1 record
                _shiftDetails = item.ToObject<StaffDetails>();

                // Records flagged Hide are skipped. Each visible record gets a display string of
                // company name, a colon and space, then staff ID (a staff ID of 42 ends in ":
                // 42"). This string is stored in IndexString so the chosen action-sheet entry can
                // be mapped back to its record.
                if (!(_shiftDetails.Hide))
                {
                    string displayStrings = _shiftDetails.CompanyName + ": " + _shiftDetails.StaffID;

                    //Adding the display string to the object so it can be easily referenced later.
                    _shiftDetails.IndexString = displayStrings;

                    companyList.Add(_shiftDetails);
                    possibleCompanies.Add(displayStrings);
                }
            }

            // Exactly one visible record is returned without asking the user. With several,
            // _shiftDetails is left holding the last record parsed until a choice is made.
            if (companyList.Count == 1)
            {
                //If only one staffID is active then go to the staff set up
                staffDetails = _shiftDetails = companyList[0];
            }
            else if (companyList.Count > 1)
            {
                // The two contact entries are added only when the flag is true; Verify leaves it
                // at its default of false.
                if(showSupportOptions)
                {
                    possibleCompanies.Add("Contact your manager");
                    possibleCompanies.Add("Contact DORRERIA for support");
                }

                string userChoice = await DisplayActionSheet("Select one of the following: ", "Cancel", null, possibleCompanies.ToArray());

                if (userChoice == "Contact your manager")
                {
                    // Opens the dialler with an empty tel: URI, so no number is filled in.
                    await Launcher.OpenAsync(new System.Uri(String.Format("tel:")));
                    loadingText.Hide();
                }
                else if (userChoice == "Contact DORRERIA for support")
                {
                    await Launcher.OpenAsync(new System.Uri(String.Format("tel:{0}", AssistanceNumericOnly)));
                    loadingText.Hide();
                }
                else if (userChoice == null || userChoice == "Cancel")
                {
                    loadingText.Hide();
                }
                else
                {
                    // Find returns the first record whose IndexString matches. If two visible
                    // records share the same company name and staff ID, the first of them is used.
                    staffDetails = _shiftDetails = companyList.Find(item => item.IndexString == userChoice);
                }
            }
            else
            {
                // With no visible records, the user is alerted and the dialog is hidden. This
                // needs a non-null loadingText, which Verify supplies by passing the dialog it
                // created.
                await DisplayAlert("Alert", "Invalid mobile number or PIN entered, please try again or contact DORRERIA for support", "Ok");
                loadingText.Hide();
            }
            return staffDetails;
        }
    }
}
