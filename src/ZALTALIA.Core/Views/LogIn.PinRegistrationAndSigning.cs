/*
 * Handles parts of the login page: pin regeneration, the entry into a job application, the
 * remember-me setting, closing overlays, and signing the privacy policy and company documents on a
 * signature pad. Pin regeneration runs ForgottenPinClick, then a company lookup, then
 * CompanySelectionAsync, then RegenPinRequest. Starting an application checks the company code,
 * stores company settings and opens ApplicationPage. SaveClicked first reveals the pad, and on a
 * second press turns the signature into a PNG data URL and posts either the policy acceptance or a
 * document read. CompanyDocs then shows the next queued document. Failures are written with
 * Audit.AuditLog when Settings.CoDB is set, and with DOHLog plus the password field text when it
 * is not.
 */
using Acr.UserDialogs;
using ZALTALIA.Core.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Iconize;
using Rg.Plugins.Popup.Extensions;
using SignaturePad.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
	public partial class LogIn : ContentPage
	{
        /// <summary>
        /// The mobile number typed in userNameInput must be at least this long before a pin
        /// regeneration is attempted.
        /// </summary>
        int _minimumPhoneNoLength;
        /// <summary>
        /// RegenPinRequest reads CompanyName from this field to build its success message.
        /// </summary>
        StaffDetails _shiftDetails;
        /// <summary>
        /// This is set to an empty string when a document is shown or when signing fails.
        /// </summary>
        string LocalPDFLink;

        /// <summary>
        /// This starts pin regeneration. It requires a network connection and a long enough mobile
        /// number, looks up the companies linked to that number, asks for confirmation, lets the
        /// user pick a company, and then posts the regeneration request. The loading dialog is
        /// shared with the helpers it calls.
        /// </summary>
        async void ForgottenPinClick(object sender, EventArgs e)
        {
            IProgressDialog loadingText = UserDialogs.Instance.Loading("Regenerating Pin");
            // The null-coalescing makes an empty userNameInput count as length 0, so it fails the
            // length check instead of throwing.
            if (await IsNetworkConnectedAsync(loadingText) && (userNameInput.Text ?? "").Length >= _minimumPhoneNoLength)
            {
                HttpResponseMessage response = null;
                try
                {
                    response = await LetsGetData.GetData("https://fieldportal.example/api/login/GetPossibleCompany/" + userNameInput.Text);
                    // EnsureSuccessStatusCode throws HttpRequestException on a non-2xx status,
                    // which sends control to the outer catch.
                    response.EnsureSuccessStatusCode();

                    if (response != null)
                    {
                        var responseContent = response.Content.ReadAsStringAsync().Result;
                        try
                        {
                            // JArray.Parse throws when the body is not a JSON array. The inner
                            // catch turns that, or any later error, into a generic failure alert.
                            JArray parsedCompanyResponse = JArray.Parse(responseContent);

                            bool regenPin = await UserDialogs.Instance.ConfirmAsync("Are you sure you want to regenerate your pin, this is permanent?", "Regenerate Pin", "Yes", "No");

                            if (regenPin)
                            {
                                // The lookup result, the shared dialog and true are passed to
                                // CompanySelectionAsync. A null result means no regeneration
                                // request is sent.
                                StaffDetails shiftDetails = await CompanySelectionAsync(parsedCompanyResponse, loadingText, true);

                                if (shiftDetails != null)
                                {
                                    // The regeneration payload carries only the chosen company
                                    // database and staff ID.
                                    RegenPin regenPinData = new RegenPin();
                                    regenPinData.CoDB = shiftDetails.CoDB;
                                    regenPinData.StaffID = shiftDetails.StaffID;

                                    await RegenPinRequest(regenPinData, loadingText);
                                }
                            }
                            else
                            {
                                await DisplayAlert("Regeneration Cancelled", "Your pin regeneration has been cancelled.", "Ok");
                                loadingText.Hide();
                            }
                        }
                        catch (Exception)
                        {
                            loadingText.Hide();
                            await DisplayAlert("Failure", "There has been an unknown error during the regeneration process and your pin has failed to regenerate. Please try again later or contact DORRERIA for support", "Ok");
                        }
                    }
                    else
                    {
                        await DisplayAlert("Failure", "There has been an error during the regeneration process and your pin has not been regenerated. If you have tried to regenerate your pin multiple times you may have exceeded your allowed regenerations. Please try again later, contact your manager or DORRERIA for support", "Ok");
                        loadingText.Hide();
                    }
                }
                catch (HttpRequestException httpRequestException)
                {
                    loadingText.Hide();

                    string Message = "There was a critical error regenerating a pin: " + httpRequestException.Message + ".";

                    // When no company is known yet (CoDB is null), the error goes through DOHLog
                    // together with the password field text instead of AuditLog.
                    if (Settings.CoDB != null)
                    {
                        Audit audit = new Audit();
                        audit.AuditLog(Message);
                    }
                    else
                    {
                        Audit audit = new Audit();
                        audit.DOHLog(password.Text, Message);
                    }
                }
            }
            else
            {
                loadingText.Hide();
                await DisplayAlert("Alert", "Please enter the mobile number associated with your staff account into the 'Mobile Number' box above before attempting to regenerate your pin.", "Ok");
                string Message = "User attempted to regenerate their pin with a mobile number shorter than 9 digits (login): " + userNameInput.Text + ".";

                if (Settings.CoDB != null)
                {
                    Audit audit = new Audit();
                    audit.AuditLog(Message);
                }
                else
                {
                    Audit audit = new Audit();
                    audit.DOHLog(password.Text, Message);
                }
            }
        }

        /// <summary>
        /// This serializes the request and posts it. The body is read before the status check, and
        /// any non-2xx status throws into the catch, which shows a failure alert and logs the
        /// error.
        /// </summary>
        async Task RegenPinRequest(RegenPin regenPinData, IProgressDialog loadingText)
        {
            string regenPinJSON = JsonConvert.SerializeObject(regenPinData);

            try
            {
                HttpResponseMessage regenPinResponse = await LetsGetData.PostData("https://fieldportal.example/api/login/RegenPin", regenPinJSON);

                var regenPinResponseContent = regenPinResponse.Content.ReadAsStringAsync().Result;

                regenPinResponse.EnsureSuccessStatusCode();

                // The success text names the company from _shiftDetails and the number typed in
                // userNameInput.
                await DisplayAlert("Success", "You have successfully regenerated your pin for " + _shiftDetails.CompanyName + ". A text will be sent shortly to " + userNameInput.Text + " with the pin. If you do not recieve this please contact your manager.", "Ok");
                loadingText.Hide();
            }
            catch (Exception regenPinException)
            {
                await DisplayAlert("Failure", "There has been an unknown error during the regeneration process and your pin has failed to regenerate. Please try again later or contact DORRERIA for support", "Ok");
                loadingText.Hide();

                string Message = "There was a critical error regenerating a pin: " + regenPinException.Message + ".";

                if (Settings.CoDB != null)
                {
                    Audit audit = new Audit();
                    audit.AuditLog(Message);
                }
                else
                {
                    Audit audit = new Audit();
                    audit.DOHLog(password.Text, Message);
                }
            }
        }

        /// <summary>
        /// The application grid is shown only when the network check passes and the user picks "Ok"
        /// on the notice. The login, register and forgotten-pin buttons are disabled while the grid
        /// is open; CloseClicked, CancelClicked and the stop path in RegisterButtonClicked
        /// re-enable them.
        /// </summary>
        async void RegistrationClick(object sender, EventArgs e)
        {
            try
            {
                // Check to see whether the device has an active network connection
                if (await IsNetworkConnectedAsync(null))
                {

                    if (await DisplayAlert("Applying", "To apply you must:" + Environment.NewLine + "- Have been given a company code by the company you are wishing to apply for." + Environment.NewLine + "- Have all your details to hand for your application." + Environment.NewLine + "On successful application your details will be stored with DORRERIA on behalf of the company." + Environment.NewLine + "Note: DORRERIA is not a security company and does not employ security staff", "Ok", "Not now"))
                    {
                        // Opacity is set to 0 before the grid is made visible, so the fade starts
                        // from fully transparent instead of flashing.
                        FullRegistrationGrid.Opacity = 0;
                        FullRegistrationGrid.IsVisible = true;
                        await FullRegistrationGrid.FadeTo(1, 250);
                        FullRegistrationGrid.IsVisible = true;

                        LoginButton.IsEnabled = false;
                        Register.IsEnabled = false;
                        ForgottenPinButton.IsEnabled = false;
                    }
                }
            }
            catch (Exception exc)
            {
                string Message = "There was an error on registration click (Login): " + exc.Message;
                Audit audit = new Audit();
                audit.AuditLog(Message);
            }
        }

        /// <summary>
        /// This stores the toggle, clears the saved credentials once 30 days have passed since the
        /// last login, and stores the current credentials again when the toggle is on. It then
        /// rechecks the login details and persists the application properties.
        /// </summary>
        async void RememberMeToggle(object sender, ToggledEventArgs e)
        {
            try
            {
                rememberMe = e.Value;

                // Credentials expire on a rolling basis: with LogInDate on day 0, any time from
                // day 30 onwards removes the stored username and password and clears BookedOn.
                if (DateTime.Now >= Settings.LogInDate.AddDays(30))
                {
                    SecureStorage.Remove("UserName");
                    SecureStorage.Remove("Password");
                    Settings.BookedOn = false;
                }

                // When the toggle is on, the credentials are written back straight after any
                // expiry removal above, and the reveal-password control is hidden with the field
                // masked.
                if (rememberMe)
                {
                    Settings.RememberMe = true;
                    await SecureStorage.SetAsync("UserName", userNameInput.Text);
                    await SecureStorage.SetAsync("Password", password.Text);
                    ViewPassword.IsVisible = false;
                    password.IsPassword = true;
                }
                else
                {
                    Settings.RememberMe = false;
                    ViewPassword.IsVisible = true;
                    ViewPassword.Opacity = 1;
                    // Turning remember-me off also sets Settings.PageNavigation to 1.
                    Settings.PageNavigation = 1;
                }

                await CheckLogInDetails();
                await Application.Current.SavePropertiesAsync();
            }
            catch (Exception exc)
            {
                await DisplayAlert("Alert", "There was an error whilst checking your remember me settings.", "Ok");
                string Message = "Remember me setting check has failed (login): " + exc.Message + ".";

                if (Settings.CoDB != null)
                {
                    Audit audit = new Audit();
                    audit.AuditLog(Message);
                }
                else
                {
                    Audit audit = new Audit();
                    audit.DOHLog(password.Text, Message);
                }
            }
        }

        /// <summary>
        /// This toggles whether the password is shown. It only reveals a non-empty password, and it
        /// uses an opacity of 0.5 on the control to mark the revealed state.
        /// </summary>
        public void OnPasswordTapped(object sender, EventArgs args)
        {
            try
            {
                if (password.IsPassword && password.Text != "")
                {
                    ViewPassword.Opacity = 0.5;
                    password.IsPassword = false;
                }
                else
                {
                    ViewPassword.Opacity = 1;
                    password.IsPassword = true;
                }
            }
            catch (Exception exc)
            {
                string Message = "There was an error whilst tappin password (Login): " + exc.Message;
                Audit audit = new Audit();
                audit.AuditLog(Message);
            }
        }
        /// <summary>
        /// The sender's ClassId chooses which overlay to fade out and hide. The three main buttons
        /// are re-enabled after any ClassId, including ones not listed. If the sender is not an
        /// IconButton, the cast gives null and the exception is swallowed before the buttons are
        /// re-enabled.
        /// </summary>
        public async void CloseClicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("CloseClicked, LogIn");
            }
            catch
            {
            }
            try
            {
                var senderEle = (sender as IconButton).ClassId;
                switch (senderEle)
                {
                    case "RegistrationClose":
                        await FullRegistrationGrid.FadeTo(0, 250);
                        FullRegistrationGrid.IsVisible = false;
                        break;
                    case "HelpClose":
                        await HelpGuideView.FadeTo(0, 250);
                        HelpGuideView.IsVisible = false;
                        break;
                    // Closing the GDPR frame also hides the pad and resets the button to "Sign",
                    // so the next press of that button reveals the pad again.
                    case "GDPRStatement":
                        await GDPRFrame.FadeTo(0, 250);
                        GDPRFrame.IsVisible = false;
                        PadView.IsVisible = false;
                        SaveSignButton.Text = "Sign";
                        break;
                }
                LoginButton.IsEnabled = true;
                Register.IsEnabled = true;
                ForgottenPinButton.IsEnabled = true;
            }
            catch
            {
            }            
        }

        /// <summary>
        /// This works like CloseClicked but for plain Buttons, handling the GDPR frame and the
        /// admin login grid.
        /// </summary>
        public async void CancelClicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("CancelClicked, LogIn");
            }
            catch
            {
            }
            try
            {
                var senderEle = (sender as Button).ClassId;
                switch (senderEle)
                {
                    case "GDPRStatement":
                        await GDPRFrame.FadeTo(0, 250);
                        GDPRFrame.IsVisible = false;
                        PadView.IsVisible = false;
                        SaveSignButton.Text = "Sign";
                        break;
                    case "AdminCancel":
                        await AdminLogInGrid.FadeTo(0, 250);
                        AdminLogInGrid.IsVisible = false;
                        break;
                }
                LoginButton.IsEnabled = true;
                Register.IsEnabled = true;
                ForgottenPinButton.IsEnabled = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// This is the queue of documents still to be signed. CompanyDocs displays the first entry
        /// and removes it, and SaveClicked goes to the main menu once the queue is empty.
        /// </summary>
        ObservableCollection<Utils.Documents> DocumentsToSign = new ObservableCollection<Utils.Documents>();

        /// <summary>
        /// This validates the four application fields and checks the company code with the server.
        /// For each company returned it stores company settings, loads the theme and application
        /// data, saves the applicant's name and number, waits for lookup settings, and opens the
        /// application page.
        /// </summary>
        public async void RegisterButtonClicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("RegisterButton, LogIn");
            }
            catch
            {
            }
            IProgressDialog loadingText = UserDialogs.Instance.Loading("Starting Application");
            try
            {
                if (await IsNetworkConnectedAsync(loadingText))
                {
                    // Only null is rejected here. An empty string in any of the four fields passes
                    // this check.
                    if ((coShortNameInput.Text != null) && (firstNameInput.Text != null) && (lastNameInput.Text != null) && (mobileNumberInput.Text != null))
                    {
                        HttpResponseMessage checkResponse = await LetsGetData.GetData("https://fieldportal.example/api/staff/CheckCompanyFromCoShort/" + coShortNameInput.Text);
                        string cResponse = checkResponse.Content.ReadAsStringAsync().Result;
                        
                        // A non-success response hides the loading dialog without showing any
                        // alert.
                        if(!checkResponse.IsSuccessStatusCode)
                        {
                            loadingText.Hide();
                        }
                        else
                        {
                            JArray arr = JArray.Parse(cResponse);

                            if (arr != null && arr.Count > 0)
                            {
                                foreach (JObject jsonObject in arr.Children<JObject>())
                                {
                                    Utils.Company comp = jsonObject.ToObject<Utils.Company>();
                                    // Each returned company is accepted only if it has a
                                    // CompanyName and the typed code is not the reserved code
                                    // compared in lowercase. Otherwise the invalid-code alert is
                                    // shown once for that entry.
                                    if (coShortNameInput.Text.ToLower() != "dorreria" && comp.CompanyName != null)
                                    {
                                        Settings.CoID = comp.CoID;
                                        Settings.CoDB = comp.CoDB;
                                        Settings.CompanyName = comp.CompanyName;
                                        // StaffID is set to 0 because the applicant has no staff
                                        // record yet.
                                        Settings.StaffID = 0;
                                        loadingText.Hide();

                                        await GetTheme();

                                        await LoadApplicationData(false, coShortNameInput.Text);

                                        // If StopApplication is set after the data load, the flag
                                        // is cleared, the registration grid is closed, the main
                                        // buttons are re-enabled, and the method stops before any
                                        // applicant details are stored.
                                        if (StopApplication)
                                        {
                                            loadingText.Hide();
                                            StopApplication = false;
                                            await FullRegistrationGrid.FadeTo(0, 250);
                                            FullRegistrationGrid.IsVisible = false;
                                            LoginButton.IsEnabled = true;
                                            Register.IsEnabled = true;
                                            ForgottenPinButton.IsEnabled = true;
                                            return;
                                        }

                                        Settings.FirstName = firstNameInput.Text;
                                        Settings.LastName = lastNameInput.Text;
                                        Settings.MobNo = mobileNumberInput.Text;


                                        // This polls every 250 ms until Counties, Countries and
                                        // ApplicationProfile are all non-empty. It does not time
                                        // out.
                                        while (Settings.Counties == "" || Settings.Countries == "" || Settings.ApplicationProfile == "")
                                        {
                                            await Task.Delay(250);
                                        }

                                        Application.Current.MainPage = new NavigationPage(new ApplicationPage());
                                    }
                                    else
                                    {
                                        loadingText.Hide();
                                        await DisplayAlert("Alert", "That is not a valid company code. Please ensure you enter the correct company code for the company you are applying to.", "Ok");
                                    }
                                }
                            }
                            else
                            {
                                loadingText.Hide();

                                await DisplayAlert("Alert", "That is not a valid company code. Please ensure you enter the correct company code for the company you are applying to.", "Ok");
                            }
                        }
                    }
                    else
                    {
                        loadingText.Hide();
                        await DisplayAlert("Alert", "You must fill out all of the fields to continue", "Ok");
                    }

                }
            }
            catch(Exception exc)
            {
                loadingText.Hide();
                await DisplayAlert("Alert", "There was an error whilst starting your application. Please ensure you have a strong connection and try again.", "Ok");
                string Message = "Checking Co Short has failed (login): " + exc.Message + ".";

                if (Settings.CoDB != null)
                {
                    Audit audit = new Audit();
                    audit.AuditLog(Message);
                }
                else
                {
                    Audit audit = new Audit();
                    audit.DOHLog(password.Text, Message);
                }
            }
        }
        

        /// <summary>
        /// This is a two-press flow driven by the button text. On "Sign", it reveals the pad and
        /// changes the text to "Save". On "Save", it encodes the signature and posts either the
        /// policy acceptance (when PrivacyPolicyConfirmed is null) or a read record for the
        /// document in DocID, then moves to the next document or to the main menu.
        /// </summary>
        public async void SaveClicked(object sender, EventArgs e)
        {
            _logInStarted = true;
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SaveClicked, LogIn");
            }
            catch
            {
            }
            if (SaveSignButton.Text == "Sign")
            {
                PadView.Opacity = 0;
                PadView.IsVisible = true;
                await PadView.FadeTo(1, 250);
                SaveSignButton.Text = "Save";
            }
            else
            {
                try
                {
                    string base64String;
                    // On Android the pad's stream is cast straight to MemoryStream. Other
                    // platforms copy the stream into a new MemoryStream first. Both paths build
                    // the same "data:image/png;base64,..." URL in dataUrl.
                    if (Device.RuntimePlatform == "Android")
                    {
                        base64String = System.Convert.ToBase64String((await PadView.GetImageStreamAsync(SignatureImageFormat.Png) as MemoryStream).ToArray());
                        this.dataUrl = "data:image/png;base64," + base64String;
                    }
                    else
                    {
                        System.IO.Stream image = await PadView.GetImageStreamAsync(SignatureImageFormat.Png);
                        using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                        {
                            image.CopyTo(ms);
                            base64String = System.Convert.ToBase64String(ms
                            .ToArray());
                            this.dataUrl = "data:image/png;base64," + base64String;
                        }
                    }
                }
                catch (Exception exc)
                {
                    string Message = "There was an error whilst converting the signature (LogIn): " + exc.Message;
                    Audit audit = new Audit();
                    audit.AuditLog(Message);
                    await DisplayAlert("Alert", "There was an error whilst converting your signature and it may not have saved properly.", "Ok");
                    // If the signature cannot be encoded, nothing is posted and the pad stays as
                    // it is.
                    return;
                }

                if (Settings.PrivacyPolicyConfirmed == null)
                {
                    try
                    {
                        StaffDetails policyAcceptance = new StaffDetails();
                        policyAcceptance.CoDB = Settings.CoDB;
                        policyAcceptance.StaffID = Settings.StaffID;
                        // Timestamps are sent as local time in "yyyy-MM-dd HH:mm:ss" format.
                        policyAcceptance.PrivacyPolicyConfirmed = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        var policyJson = JsonConvert.SerializeObject(policyAcceptance); ;
                        var postResponse = await LetsGetData.PostDataAuth("https://fieldportal.example/api/Document/PostPolicy/", policyJson);
                        var responseContent = postResponse.Content.ReadAsStringAsync().Result;

                        if (postResponse.IsSuccessStatusCode)
                        {
                            Settings.PrivacyPolicyConfirmed = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else
                        {
                            await DisplayAlert("Alert", "There was an error whilst accepting the document. Please try again later", "Ok");
                            // PrivacyPolicyConfirmed is set locally even when the post fails, so
                            // the next save goes down the document-read branch instead.
                            Settings.PrivacyPolicyConfirmed = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        }

                        // If any company documents are queued, the next one is shown. Otherwise
                        // the GDPR frame closes and the app moves to the main menu.
                        if (DocumentsToSign.Count > 0)
                        {
                            CompanyDocs();
                        }
                        else
                        {
                            await GDPRFrame.FadeTo(0, 250);
                            GDPRFrame.IsVisible = false;
                            PadView.IsVisible = false;
                            SaveSignButton.Text = "Sign";

                            Application.Current.MainPage = new MainMenu();
                        }
                    }
                    catch
                    {
                        // Any exception in the policy branch only clears LocalPDFLink, with no
                        // alert and no audit entry.
                        LocalPDFLink = "";
                    }
                }
                else
                {
                    try
                    {
                        Utils.Documents documentRead = new Utils.Documents();
                        documentRead.CoDB = Settings.CoDB;
                        documentRead.StaffID = Settings.StaffID;
                        documentRead.Signature = this.dataUrl;
                        documentRead.ID = this.DocID;
                        documentRead.DateRead = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        // This field stores a " - "-joined string of IP address, OS, browser,
                        // browser version, latitude and longitude.
                        documentRead.IPAddress = Settings.IPAddress+" - "+Settings.OS+" - "+Settings.Browser+" - "+Settings.BrowserVersion + " - "+Settings.Latitude+" - "+Settings.Longitude;
                        var policyJson = JsonConvert.SerializeObject(documentRead); ;
                        var postResponse = await LetsGetData.PostDataAuth("https://fieldportal.example/api/Document/UpdateDocReads", policyJson);
                        var responseContent = postResponse.Content.ReadAsStringAsync().Result;

                        // The save counts as successful only on a 2xx status with a body of
                        // exactly "1".
                        if (postResponse.IsSuccessStatusCode && responseContent == "1")
                        {
                            _loadingDialog.Hide();
                            await DisplayAlert("Success", "You have successfully signed this document", "Ok");
                            SaveSignButton.Text = "Sign";
                        }
                        else
                        {
                            string Message = "There was an error whilst saving the users signature;";
                            Audit audit = new Audit();
                            audit.AuditLog(Message);
                            _loadingDialog.Hide();
                            await DisplayAlert("Alert", "There was an error whilst saving your signature and it may not have saved properly.", "Ok");
                            // After a failed save the PDF view is shown again and the pad is
                            // hidden, so the same document can be signed again. DocID is not
                            // advanced.
                            PDFView.IsVisible = true;
                            PadView.IsVisible = false;
                            SaveSignButton.Text = "Sign";
                            return;
                        }
                    }
                    catch (Exception exc)
                    {
                        string Message = "There was an error whilst saving the users signature (LogIn): "+exc.Message;
                        Audit audit = new Audit();
                        audit.AuditLog(Message);
                        await DisplayAlert("Alert", "There was an error whilst saving your signature and it may not have saved properly.", "Ok");
                        PDFView.IsVisible = true;
                        PadView.IsVisible = false;
                        SaveSignButton.Text = "Sign";
                        LocalPDFLink = "";
                        _loadingDialog.Hide();
                        return;
                    }
                    // This runs only after a successful document save, because both failure
                    // branches above return first.
                    if (DocumentsToSign.Count > 0)
                    {
                        CompanyDocs();
                    }
                    else
                    {
                        await GDPRFrame.FadeTo(0, 250);
                        GDPRFrame.IsVisible = false;

                        Application.Current.MainPage = new MainMenu();
                    }
                }
            }
            _logInStarted = false;
            return;
        }

        /// <summary>
        /// This resets the pad and the button, then loads the first queued document into PDFView
        /// and stores its ID in DocID for the next save. Each entry whose FileName matches the
        /// first entry is removed from the queue, and any exception is swallowed.
        /// </summary>
        public async void CompanyDocs()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("CompanyDocs, LogIn");
            }
            catch
            {
            }
            try
            {
                LocalPDFLink = "";
                await PadView.FadeTo(0, 250);
                PadView.IsVisible = false;
                SaveSignButton.Text = "Sign";
                // The pad is cleared so that the signature for the previous document is not
                // carried over to the next one.
                PadView.Clear();
                foreach (var docGroup in DocumentsToSign)
                {
                    if (docGroup.FileName == DocumentsToSign.First().FileName)
                    {
                        // The view is hidden while its Uri changes and shown again afterwards.
                        PDFView.IsVisible = false;
                            PDFView.Uri = docGroup.LocalPath;
                            DocID = docGroup.ID;
                            PDFView.IsVisible = true;
                        DocumentsToSign.Remove(docGroup);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
