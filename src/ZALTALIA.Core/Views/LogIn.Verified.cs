/*
 * Applies a verified staff login to the app and chooses where the user goes next. Verified copies
 * the staff record into Settings and secure storage and applies the company colours to the app
 * resources. It then reads the company and staff IDs just stored. With both non-zero, it fetches
 * the first-page entries, audits the device permission statuses, may save credentials, and checks
 * required documents before opening MainMenu or the documents overlay. Otherwise, or when anything
 * in the main block throws, it writes an audit entry and shows an error dialog.
 */
using ZALTALIA.Core.Helpers;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Utils;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;

namespace ZALTALIA.Core
{
    public partial class LogIn : ContentPage
    {
        /// <summary>
        /// Takes the StaffDetails returned for a successful credential check. Every path hides
        /// _loadingDialog before showing a dialog, so the caller is expected to have shown it
        /// first.
        /// </summary>
        public async Task Verified(StaffDetails shift)
        {
            // Crash-reporting calls sit in their own empty catch blocks, so a failing ICrashlytics
            // service cannot stop the login from going on.
            try

            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("Verified, LogIn");
            }

            catch
            {
            }

            // Any exception from here on, including a null shift or a failed request, falls
            // through to the catch at the end. There it is audited and reported to the user.
            try
            {

                //ASSIGN SETTINGS
                Settings.IsApplicationPage = false;
                // Clears any application-profile state before the staff values below are stored.
                Settings.ApplicationProfile = "";
                // These Settings values must be set before the first-page request further down,
                // because that request URL is built from Settings.CoDB and Settings.StaffID.
                Settings.CoID = shift.CoID;
                Settings.StaffID = shift.StaffID;
                Settings.CompanyName = shift.CompanyName;
                Settings.AreaManager = shift.AreaManager;
                Settings.EnableExpenseLogs = shift.EnableExpenseLogs;
                Settings.CoDB = shift.CoDB;
                Settings.FirstName = shift.FirstName;
                Settings.LastName = shift.LastName;
                Settings.PrivacyPolicyConfirmed = shift.PrivacyPolicyConfirmed;
                // The token goes to SecureStorage rather than Settings; if SetAsync throws, the
                // outer catch handles it as a login error.
                await SecureStorage.SetAsync("AuthToken", shift.Token);
                Settings.PhotoID = shift.FaceKitID;
                Settings.ListenerDeferralDistance = shift.AppListenerDeferralDistance;
                Settings.ListenerDeferralTime = shift.AppListenerDeferralTime;
                Settings.PreLoadOccurrenceForms = shift.PreLoadOccurrenceForms;
                Settings.UseCustomGPSOnApp = shift.UseCustomGPSOnApp;
                Settings.UsesMIT = shift.UsesMIT;

                try
                {
                    if (Xamarin.Forms.Device.RuntimePlatform == Device.Android)
                    {

                        DependencyService.Get<ICrashlytics>().UpdateCrashlyticsLogIn(shift.FirstName + " " + shift.LastName, shift.CoDB + " " + shift.StaffID, "Verify PostLogIn, LogIn");


                    }
                }

                catch
                {
                }

                // Each of the seven colour keys below follows the same rule: a non-null, non-empty
                // value from shift wins, otherwise the page's own default of the same name is
                // used. The chosen hex is written both to Application resources, so
                // DynamicResource bindings pick it up, and to Settings.
                if (shift.Primary != null && shift.Primary != "")
                {
                    Application.Current.Resources["Primary"] = Color.FromHex(shift.Primary);
                    Settings.Primary = shift.Primary;
                }

                else
                {
                    Application.Current.Resources["Primary"] = Color.FromHex(Primary);
                    Settings.Primary = Primary;

                }

                if (shift.PrimaryDark != null && shift.PrimaryDark != "")
                {
                    Application.Current.Resources["PrimaryDark"] = Color.FromHex(shift.PrimaryDark);
                    Settings.PrimaryDark = shift.PrimaryDark;
                    // On Android the native colours are also updated through IUpdateNativeColours.
                    if (Xamarin.Forms.Device.RuntimePlatform == Device.Android)
                    {
                        DependencyService.Get<IUpdateNativeColours>().UpdateColour(shift.PrimaryDark, shift.Accent);
                    }
                }

                else
                {
                    Application.Current.Resources["PrimaryDark"] = Color.FromHex(PrimaryDark);
                    Settings.PrimaryDark = PrimaryDark;
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        DependencyService.Get<IUpdateNativeColours>().UpdateColour(PrimaryDark, Accent);
                    }
                }

                if (shift.ControlNormal != null && shift.ControlNormal != "")
                {
                    Application.Current.Resources["ControlNormal"] = Color.FromHex(shift.ControlNormal);
                    Settings.ControlNormal = shift.ControlNormal;
                }

                else
                {
                    Application.Current.Resources["ControlNormal"] = Color.FromHex(ControlNormal);
                    Settings.ControlNormal = ControlNormal;
                }


                if (shift.ButtonText != null && shift.ButtonText != "")
                {
                    Application.Current.Resources["ButtonText"] = Color.FromHex(shift.ButtonText);
                    Settings.ButtonText = shift.ButtonText;
                }

                else
                {
                    Application.Current.Resources["ButtonText"] = Color.FromHex(ButtonText);
                    Settings.ButtonText = ButtonText;
                }


                if (shift.Accent != null && shift.Accent != "")
                {
                    Application.Current.Resources["Accent"] = Color.FromHex(shift.Accent);
                    Settings.Accent = shift.Accent;
                }

                else
                {
                    Application.Current.Resources["Accent"] = Color.FromHex(Accent);
                    Settings.Accent = Accent;
                }

                if (shift.Gray != null && shift.Gray != "")
                {
                    Application.Current.Resources["Gray"] = Color.FromHex(shift.Gray);
                    Settings.Gray = shift.Gray;
                }

                else
                {
                    Application.Current.Resources["Gray"] = Color.FromHex(Gray);
                    Settings.Gray = Gray;
                }

                if (shift.LogoBackground != null && shift.LogoBackground != "")
                {
                    Application.Current.Resources["LogoBackground"] = Color.FromHex(shift.LogoBackground);
                    Settings.LogoBackground = shift.LogoBackground;
                }

                else
                {
                    Application.Current.Resources["LogoBackground"] = Color.FromHex(LogoBackground);
                    Settings.LogoBackground = LogoBackground;
                }

                // The logo is only stored in Settings and is not added to the resource dictionary.
                if (shift.CompanyLogo != null && shift.CompanyLogo != "")
                {

                    Settings.CompanyLogo = shift.CompanyLogo;
                }

                else
                {

                    Settings.CompanyLogo = CompanyLogo;
                }


                // The flag strings are matched case-sensitively; null or any other text takes the
                // default branch. Here "Yes" or "True" gives true, while "yes" or "true" gives
                // false.
                switch (shift.DoNotAllowAbsenceByStaff)
                {

                    case "False":
                    case "No":
                        Settings.DoNotAllowAbsenceByStaff = false;
                        break;
                    case "True":
                    case "Yes":
                        Settings.DoNotAllowAbsenceByStaff = true;
                        break;
                    default:
                        Settings.DoNotAllowAbsenceByStaff = false;
                        break;

                }

                switch (shift.AllowUpdateBankDetails)
                {

                    case "False":
                    case "No":
                        Settings.AllowUpdateBankDetails = false;
                        break;
                    case "True":
                    case "Yes":
                        Settings.AllowUpdateBankDetails = true;
                        break;
                    default:
                        Settings.AllowUpdateBankDetails = false;
                        break;

                }

                // Only the exact strings "True" and "False" are recognised here, so "Yes" falls to
                // the default of false.
                switch (shift.AllowAllStaffToSelfAllocate)
                {
                    case "False":
                        Settings.AllowAllStaffToSelfAllocate = false;
                        break;
                    case "True":
                        Settings.AllowAllStaffToSelfAllocate = true;
                        break;
                    default:
                        Settings.AllowAllStaffToSelfAllocate = false;
                        break;
                }

                switch (shift.HidePaymentAdvice)
                {
                    case "False":
                        Settings.HidePaymentAdvice = false;
                        break;
                    case "True":
                        Settings.HidePaymentAdvice = true;
                        break;
                    default:
                        Settings.HidePaymentAdvice = false;
                        break;
                }

                Settings.AppPagesToShow = shift.AppPagesToShow;
                Settings.ShiftConfirmationMessage = shift.ShiftConfirmationWarningForStaff;

                // Unlike the flags above, an unrecognised or null value enables offline position
                // logs by default.
                switch (shift.AllowOfflinePosLogs)
                {
                    case "False":
                        Settings.AllowOfflinePosLogs = false;
                        break;
                    case "True":
                        Settings.AllowOfflinePosLogs = true;
                        break;
                    default:
                        Settings.AllowOfflinePosLogs = true;
                        break;

                }

                // Accepts lower- and title-case spellings; anything else, including null, turns
                // document chasing on.
                switch (shift.ChaseMissingDocuments)
                {

                    case "false":
                    case "False":
                        Settings.ChaseDocuments = false;
                        break;
                    case "true":
                    case "True":
                        Settings.ChaseDocuments = true;
                        break;
                    default:
                        Settings.ChaseDocuments = true;
                        break;

                }

                // Runs with the push token already held in Settings, after all staff settings
                // above are stored.
                ProcessPushToken.PushProcesses(Settings.OneSigToken);

                // A zero company or staff ID is treated as a failed login and goes to the else
                // branch below, not to the catch.
                if (Settings.CoID != 0 && Settings.StaffID != 0)

                {

                    var QueryResultData = await LetsGetData.GetDataAuth("https://www.portal.example/app/login/GetAppFirstPage/" + Settings.CoDB + "/" + Settings.StaffID);

                    // A failed status or empty body skips the first-page step and leaves
                    // Settings.PageNavigation unchanged.
                    if (QueryResultData.IsSuccessStatusCode && QueryResultData.Content.ReadAsStringAsync().Result != "" && QueryResultData.Content.ReadAsStringAsync().Result != null)
                    {
                        string subsequentOutput = QueryResultData.Content.ReadAsStringAsync().Result;
                        JArray jsonVal = JArray.Parse(subsequentOutput) as JArray;

                        // Each returned entry is checked in order. A value of 7 awaits
                        // LoadApplicationData(true), and any value other than 1 overwrites
                        // PageNavigation, so the last such value wins. For entries 3, 1, 7, the
                        // loader runs once and PageNavigation ends as 7.
                        foreach (JObject root in jsonVal.Children<JObject>())
                        {
                            Utils.Page page = root.ToObject<Utils.Page>();
                            if (page.PageToDisplay == 7)
                            {


                                await LoadApplicationData(true);
                            }

                                if (page.PageToDisplay != 1)
                            {
                                Settings.PageNavigation = page.PageToDisplay;
                            }
                        }

                    }

                    // These calls only read the current permission statuses; nothing is requested
                    // here. The results are used solely in the audit text below.
                    var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
                    var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                    var locationAlwaysStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationAlwaysPermission>();
                    var locationStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();
                    var locationWIUStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationWhenInUsePermission>();
                    var microStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<MicrophonePermission>();



                    // The audit names the login by the userName field, not by the text box read
                    // further down.
                    var auditLogon = Settings.FirstName + " " + Settings.LastName + " logged in using username " + userName + " with the following permissions, Camera:" + cameraStatus + ", Storage: " + storageStatus + ", Location/Always/WhenInUse: " + locationStatus + "/" + locationAlwaysStatus + "/" + locationWIUStatus + ", Microphone: " + microStatus + ".";

                    new Audit().AuditLog(auditLogon);


                    // Stored in device local time.
                    Settings.LogInDate = DateTime.Now;


                    // Credentials are saved when rememberMe is true and either the username text
                    // has at least 9 characters or the password at least 5. For example, an
                    // 8-character username with a 6-character password is still saved.
                    if (rememberMe == true && (userNameInput.Text.Length >= 9 || password.Text.Length >= 5))

                    {

                        await SecureStorage.SetAsync("UserName", userNameInput.Text);
                        await SecureStorage.SetAsync("Password", password.Text);
                    }



                    // Awaited before the document check, so its work finishes before the user is
                    // routed anywhere.
                    await CheckLogInDetails();

                    //NOW LETS SEE IF THERE ARE ANY DOCUMENTS THAT THE STAFF MEMBER NEEDS TO ATTEND TO

                    int docsFailed = 0;

                    // Any exception from HandlePolicys is turned into a flag so the user can still
                    // continue to the menu after a warning.
                    try
                    {

                        await HandlePolicys();
                    }

                    catch
                    {
                        docsFailed = 1;
                    }

                    // On failure the user is warned and sent to MainMenu anyway, without the
                    // document overlay.
                    if (docsFailed == 1)
                    {
                        _loadingDialog.Hide();

                        await DisplayAlert("Error", "There was an error whilst loading your required documents. Please ensure you have reviewed your companies documentation before continuing.", "Ok");
                        Application.Current.MainPage = new MainMenu();
                    }


                    else
                    {
                        _loadingDialog.Hide();

                        // The overlay is shown if the privacy policy confirmation is null,
                        // DocumentsToSign holds any entries, or LocalPDFLink is non-empty. These
                        // values are read only after HandlePolicys has completed.
                        if (Settings.PrivacyPolicyConfirmed == null || DocumentsToSign.Count > 0 || LocalPDFLink != "")
                        {
                            await DisplayAlert("Documents", "You have documents that must be signed before continuing. You will be redirected to the documents now.", "Ok");


                            // Set even when LocalPDFLink is empty, which happens when only the
                            // other two conditions triggered the overlay.
                            PDFView.Uri = LocalPDFLink;

                            // Opacity is set to zero before the frame becomes visible so it fades
                            // in over 250 ms instead of appearing at full opacity.
                            GDPRFrame.Opacity = 0;
                            GDPRFrame.IsVisible = true;
                            await GDPRFrame.FadeTo(1, 250);
                        }

                        else
                        {

                            // With no documents outstanding, the menu replaces the login page as
                            // the main page.
                            Application.Current.MainPage = new MainMenu();
                        }

                    }

                }

                else

                {

                    // This path means the server answered but gave no usable company or staff ID.
                    var authError = "A staff member has attempted and failed to log on using Mobile Number: " + userName;

                    // The audit route depends on whether a company database name is held in
                    // Settings. Without one, DOHLog is given the password box text along with the
                    // message.
                    if (Settings.CoDB != null)
                    {
                        new Audit().AuditLog(authError);
                    }

                    else
                    {
                        new Audit().DOHLog(password.Text, authError);
                    }

                    _loadingDialog.Hide();

                    // The user stays on the login page and can retry.
                    await DisplayAlert("Failed to log in", "Your details have not been recognised. Please ensure you have entered the correct details and try again.", "Ok");
                }

            }

            catch (Exception ex)
            {

                // A host-resolution failure is told apart from other errors only by its message
                // text. It gets a connection-refresh message instead of the help prompt.
                if (ex.Message.Contains("Unable to resolve host"))
                {
                    var logInErrorPatternTwo = "There was an error during a log on attempt (login) for a staff member using Mobile Number: " + userName + ": " + ex.Message + ".";

                    // Settings.CoDB may still hold an earlier value here if the exception happened
                    // before it was reassigned above.
                    if (Settings.CoDB != null)
                    {
                        new Audit().AuditLog(logInErrorPatternTwo);
                    }

                    else
                    {
                        new Audit().DOHLog(password.Text, logInErrorPatternTwo);
                    }

                    _loadingDialog.Hide();
                    await UserDialogs.Instance.AlertAsync("There has been an error with your data connection, please refresh your connection by turning off then on your mobile data/wifi. If the problem persists please call our support line.", "Refresh Connection", "Ok");
                }
                else
                {
                    var logInError = "There was an error during a log on attempt (login) for a staff member using Mobile Number: " + userName + ": " + ex.Message + ".";

                    if (Settings.CoDB != null)
                    {
                        new Audit().AuditLog(logInError);
                    }

                    else
                    {
                        new Audit().DOHLog(password.Text, logInError);
                    }

                    _loadingDialog.Hide();

                    // Choosing No just closes the dialog and leaves the user on the login page.
                    bool answer = await UserDialogs.Instance.ConfirmAsync("There has been an error during the log in process, would you like to view help documentation?", "Alert", "Yes", "No");

                    if (answer)
                    {

                        // The help view is faded in the same way as the documents frame.
                        HelpGuideView.Opacity = 0;
                        HelpGuideView.IsVisible = true;
                        await HelpGuideView.FadeTo(1, 250);
                    }

                }

            }
        }

    }

    }
