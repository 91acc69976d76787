/*
 * Finishes a staff login. Verified copies the StaffDetails profile into the static Settings store,
 * then awaits GetTheme and GetMasterSettings in that order, so server values can overwrite fields
 * it has just copied. It then works out which privacy or company policy documents must be shown or
 * signed, and only then sends the user to the profile or shifts page. GetTheme reads the first
 * theme entry into colours and feature flags, and falls back to fixed defaults when the response
 * fails or is an empty array. GetMasterSettings maps name/value pairs onto single Settings fields
 * and retries once on a failed response. The methods share state through Settings and the page
 * fields LocalPDFLink, DocID, DocumentsToSign, _logInStarted and _loadingDialog, and they log
 * their failures through Audit instead of rethrowing them.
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
    // Another app's post-login and theme code (StaffProfile, Shifts, GetThemeList...): kept beside LogIn, left out of the build.
    public partial class LogIn : ContentPage
    {
        /// <summary>
        /// Builds its URLs from Settings.API and Settings.CoDB as they stand when it is called. If
        /// shift is null, the first property read throws into the outer catch. That catch logs the
        /// error, clears _logInStarted, hides the loading dialog and shows an alert.
        /// </summary>
        public async Task Verified(StaffDetails shift)
        {
            // Crashlytics breadcrumb. The empty catch around it keeps a missing or failing
            // dependency service from stopping the login.
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("Verified, LogIn"); } catch { }

            try
            {
                // These values are copied before the awaits below because the theme,
                // master-settings and document URLs read StaffID, CoID and CoDB back out of
                // Settings.
                Settings.StaffID = shift.StaffID;
                Settings.StaffNumber = shift.StaffNumber;
                Settings.CoID = shift.CoID;
                Settings.Title = shift.Title;
                Settings.FirstName = shift.FirstName;
                Settings.Surname = shift.Surname;
                Settings.Postcode = shift.Postcode;
                Settings.LineManagerContact = shift.LineManagerContact;
                Settings.LineManagerName = shift.LineManagerName;
                
                // DoNotAllowAbsenceByStaff, AllowUpdateBankDetails and AllowAllStaffToSelfAllocate
                // can be overwritten again by GetMasterSettings if the server returns parameters
                // with those names.
                Settings.DoNotAllowAbsenceByStaff = shift.DoNotAllowAbsenceByStaff;
                
                Settings.AllowUpdateBankDetails = shift.AllowUpdateBankDetails;
                Settings.AllowAllStaffToSelfAllocate = shift.AllowAllStaffToSelfAllocate;
                Settings.TeamLeader = (shift.TeamLeader);
                // HomeTown is replaced only by a non-empty town, so an empty value keeps whatever
                // was stored earlier.
                if (!string.IsNullOrEmpty(shift.TownCity))
                {
                    Settings.HomeTown = shift.TownCity;
                }
                // Coordinates are stored only when both parts are non-zero. A pair like (51.5, 0)
                // is ignored and the previous home location is kept.
                if (shift.HomeLatitude != 0 && shift.HomeLongitude != 0)
                {
                    Settings.HomeLatitude = Convert.ToDecimal(shift.HomeLatitude);
                    Settings.HomeLongitude = Convert.ToDecimal(shift.HomeLongitude);
                }
                // The inner catch swallows invalid base64 text, which leaves the old picture in
                // place and lets the login carry on.
                if ((shift).ProfilePic != null)
                {
                    try
                    {
                        Settings.ProfilePic = Convert.FromBase64String(shift.ProfilePic);
                    }
                    catch (Exception) { }
                }
                Settings.RegionID = shift.RegionID;
                Settings.Rating = shift.Rating;
                Settings.ChangePIN = shift.ShowPINChange;
                // ShowProfile chooses the landing page further down. ChangePIN false with Rating
                // 40 gives true, so the profile page opens. Rating 50 or more, or a pending PIN
                // change, gives false and the shifts page.
                if (!(bool)Settings.ChangePIN && Settings.Rating < 50)
                {
                    Settings.ShowProfile = true;
                }
                else
                {
                    Settings.ShowProfile = false;
                }
                // Both calls are awaited so their Settings values exist before the document checks
                // and navigation. Each one catches its own errors, so a failure in either does not
                // stop the login.
                await GetTheme();
                await GetMasterSettings();
                // An empty LocalPDFLink means no document is waiting to be shown. HandlePolicys
                // and the required-documents loop below fill it.
                LocalPDFLink = "";

                // Set to true before the document checks. The privacy-policy branch below runs
                // only if the value is false by the time it is tested.
                Settings.PrivacyPolicyConfirmed = true;

                // A non-empty PolicyDoc marks the company as having a policy document. If it is
                // not yet confirmed, HandlePolicys runs. If LocalPDFLink holds a path afterwards,
                // the GDPR frame fades in over 250 ms showing that file; otherwise the privacy
                // policy counts as confirmed.
                if (!string.IsNullOrEmpty(shift.PolicyDoc))
                {
                    Settings.PolicyDocument = true;
                    if (Settings.PolicyConfirmed == false)
                    {
                        await HandlePolicys();

                        if (LocalPDFLink != "")
                        {
                            // Opacity goes to 0 before IsVisible so the frame does not appear
                            // fully opaque before FadeTo animates it up to 1.
                            GDPRFrame.Opacity = 0;
                            GDPRFrame.IsVisible = true;
                            PDFFrame.Source = LocalAddress();
                            await GDPRFrame.FadeTo(1, 250);
                        }
                        else
                        {
                            Settings.PrivacyPolicyConfirmed = true;
                        }
                    }
                }

                // Clearing PolicyDocument here makes the navigation gate at the end depend only on
                // PrivacyPolicyConfirmed.
                if (Settings.PrivacyPolicyConfirmed == false)
                {
                    Settings.PolicyDocument = false;

                    try
                    {
                        if (Settings.PrivacyPolicyConfirmed == null)
                        {
                            byte[] Bytes = await LetsGetData.GetByteArray("https://www.documents.example/UploadedFile/PrivacyStatement/GDPRPrivacyPolicy.pdf");
                            LocalPDFLink = DependencyService.Get<ISaveAndLoad>().SaveReturn("GDPRPrivacyPolicy.pdf", Bytes);
                        }
                        else
                        {
                            // A false value is turned into confirmed. The frame is shown only if a
                            // document path is already held in LocalPDFLink.
                            Settings.PrivacyPolicyConfirmed = true;

                            if (LocalPDFLink != "")
                            {
                                GDPRFrame.Opacity = 0;
                                GDPRFrame.IsVisible = true;
                                PDFFrame.Source = LocalAddress();
                                await GDPRFrame.FadeTo(1, 250);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // On a download or save failure the user is warned. The error goes to
                        // AuditLog when a company database name is known, otherwise to DOHLog
                        // together with the password field's text.
                        await DisplayAlert("Alert", "There was an error loading the privacy policy. Please ensure you have viewed the privacy policy and agree with the terms.", "Ok");
                        string msg = "Privacy Policy loading has failed (login): " + e.Message;
                        if (Settings.CoDB != null) { new Audit().AuditLog(msg); }
                        else { new Audit().DOHLog(password.Text, msg); }
                    }
                }
                else
                {
                    try
                    {
                        // Fetches the required documents for this company and staff member. The
                        // body is parsed only when the status is a success and the body is not the
                        // literal "[]".
                        var dataJson = await LetsGetData.GetDataAuth(Settings.API + "login/GetRequiredDocs/" + Settings.CoDB + "/" + Settings.StaffID);

                        var refDataContent = dataJson.Content.ReadAsStringAsync().Result;

                        // A body such as null passes this check but makes JArray.Parse throw. The
                        // outer catch then logs it without alerting the user.
                        if (dataJson.IsSuccessStatusCode && dataJson.Content.ReadAsStringAsync().Result != "[]")
                        {
                            JArray parsedReasons = JArray.Parse(refDataContent);
                            foreach (var item in parsedReasons.Children<JObject>())
                            {
                                Documents Document = item.ToObject<Documents>();

                                // Only unsigned documents are downloaded. The first one saved
                                // becomes LocalPDFLink, with its ID stored in DocID. Each later
                                // one gets its path in LocalPath and is queued in DocumentsToSign.
                                // If LocalPDFLink already holds a path, for example from
                                // HandlePolicys, every unsigned document is queued.
                                if ((Document).Signature == null)
                                {
                                    try
                                    {
                                        byte[] Bytes = await LetsGetData.GetByteArray($"https://www.documents.example/PolicyDocs/{Settings.CoID}/{Document.FileName}");
                                        // Spaces are removed from the local file name, so "Staff
                                        // Handbook.pdf" is saved as "StaffHandbook.pdf". A null
                                        // FileName throws here and is handled by the per-document
                                        // catch.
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
                                        // This catch covers a single document, so one failed
                                        // download alerts and logs but the loop moves on to the
                                        // next item.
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
                        // A failed request or parse is only logged. The user sees no alert from
                        // this path.
                        string msg = "Company Policys loading has failed (login): " + e.Message + ".";
                        if (Settings.CoDB != null)
                        { new Audit().AuditLog(msg); }
                        else
                        { new Audit().DOHLog(password.Text, msg); }
                    }
                }

                // Navigation gate: the privacy policy must be confirmed, and there must be either
                // no policy document or a confirmed one. For example, PrivacyPolicyConfirmed true,
                // PolicyDocument true and PolicyConfirmed false leave the user on this page, and
                // this method does not hide _loadingDialog.
                if (Settings.PrivacyPolicyConfirmed == true && (Settings.PolicyDocument == false || Settings.PolicyConfirmed == true))
                {
                    //Get CoreSettings - Welfare Checks, Settings, etc.
                    Settings.HideStaffCertificates = shift.HideStaffCertificates;
                    // The discards start these loads without awaiting them. Navigation does not
                    // wait for them, and faults in the returned tasks are not observed here.
                    _ = LetsGetData.GetWelCheck(Settings.CoDB + "/" + Settings.StaffID);
                    _ = LetsGetData.GetOccurrences();
                    _ = LetsGetData.GetAction();
                    _ = LetsGetData.GetCertificate(true, Settings.StaffID);
                    _ = LetsGetData.GetExpenses(Settings.StaffID);

                    //Need to ensure users bank details are inputed into the application so they can book shifdts without warnings.
                    Settings.BankDetails = shift.CompletedBankDetails;

                    // A value of 2 lets the user in with entitlement alerts on. The page opened
                    // depends on the ShowProfile value worked out earlier.
                    if (Settings.CompletedRightToWorkCheck == 2)
                    {
                        Settings.EntitlementAlerts = true;
                        //go to shift page
                        var mainPage = (Application.Current.MainPage as MasterDetailPage);
                        if (Settings.ShowProfile)
                        {
                            mainPage.Detail = new NavigationPage(new StaffProfile(true));
                        }
                        else
                        {
                            mainPage.Detail = new NavigationPage(new Shifts());
                        }
                    }
                    else if (shift.IDSignatureDone == 0 && Settings.CoID == 4)
                    {
                        // For CoID 4 with IDSignatureDone 0, the check is stored as complete (2)
                        // and alerts are turned off. While that value is kept, a later call takes
                        // the first branch.
                        Settings.EntitlementAlerts = false;
                        //go ahead and let them in then
                        Settings.CompletedRightToWorkCheck = 2;
                        var mainPage = (Application.Current.MainPage as MasterDetailPage);
                        if (Settings.ShowProfile)
                        {
                            mainPage.Detail = new NavigationPage(new StaffProfile(true));
                        }
                        else
                        {
                            mainPage.Detail = new NavigationPage(new Shifts());
                        }
                    }
                    else if (Settings.CompletedRightToWorkCheck == 0)
                    {
                        // CompletedRightToWorkCheck 0 and every other value apart from 2 show the
                        // same alert and leave the user on this page without navigating.
                        await DisplayAlert("Alert", "You need to open the Profile Tab and confirm your Identifications status at the bottom of the page.", "Ok");
                    }
                    else
                    {
                        await DisplayAlert("Alert", "You need to open the Profile Tab and confirm your Identifications status at the bottom of the page.", "Ok");
                    }

                    //Resetting all the values if the login process hasn't started.
                    if (!_logInStarted)
                    {
                        // This runs after Detail has already been replaced, so the new page is
                        // shown while StaffID, CoID and the shift IDs are zeroed and no AuthToken
                        // remains in secure storage.
                        Settings.LogOut = true;
                        Settings.BookedOn = false;
                        Settings.CurrentShiftID = 0;
                        Settings.CoID = 0;
                        Settings.StaffID = 0;
                        SecureStorage.Remove("AuthToken");
                        Settings.OccurrenceShiftID = 0;
                        Settings.CurrentVenueID = 0;
                    }

                    // The dialog is hidden only on this gated path. When the gate fails, this
                    // method leaves it as the caller left it.
                    _loadingDialog.Hide();
                }
            }
                
            catch (Exception e)
            {
                // Every exception not caught further in lands here, from profile copying through
                // navigation. It is logged to AuditLog when CoDB is set, otherwise to DOHLog.
                string msg = $"'Verified' has failed (login): " + e.Message + ".";
                if (Settings.CoDB != null)
                {
                    new Audit().AuditLog(msg);
                }
                else
                {
                    new Audit().DOHLog(password.Text, msg);
                }
                _logInStarted = false;
                // The dialog is copied to a local and null-checked so hiding it cannot throw
                // inside the handler.
                var loading = _loadingDialog;
                if (loading != null)
                {
                    loading.Hide();
                }

                // The user sees a general alert, and the page stays where it was.
                await UserDialogs.Instance.AlertAsync("Your log in wasn't quite successful. To get a better idea of why this may be, please call DORRERIA who will be happy to help.", "There was a problem triggering Verified on Login", "Ok");
            }
        }

        /// <summary>
        /// Maps each known ParameterName onto one Settings field. Unknown names are ignored, and
        /// settings whose name is absent keep their current value. Unrecognised values fall back to
        /// false, except AllowOfflinePosLogs and ChaseMissingDocuments, which fall back to true.
        /// </summary>
        public async Task GetMasterSettings()
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("GetMasterSettings, LogIn"); } catch { }
            try
            {
                var masterSettingsJson = await LetsGetData.GetDataAuth("https://www.portal.example/api/login/GetMasterSettings/" + Settings.CoDB + "/" + Settings.StaffID);

                var refDataContent = masterSettingsJson.Content.ReadAsStringAsync().Result;
                // Items are applied in array order, so if a name appears twice the later item
                // wins.
                if (masterSettingsJson.IsSuccessStatusCode && masterSettingsJson.Content.ReadAsStringAsync().Result != "[]")
                {
                    JArray parsedReasons = JArray.Parse(refDataContent);
                    foreach (var item in parsedReasons.Children<JObject>())
                    {
                        MasterSettings ReceivedData = item.ToObject<MasterSettings>();
                        // Matching is case-sensitive. ParameterValue "yes" sets false, because
                        // only "Yes" gives true.
                        if (ReceivedData.ParameterName == "DoNotAllowAbsenceByStaff")
                        {
                            switch (ReceivedData.ParameterValue)
                            {
                                case "Yes":
                                    Settings.DoNotAllowAbsenceByStaff = true;
                                    break;
                                case "No":
                                    Settings.DoNotAllowAbsenceByStaff = false;
                                    break;
                                default:
                                    Settings.DoNotAllowAbsenceByStaff = false;
                                    break;
                            }
                        }

                        // This flag, like AllowAllStaffToSelfAllocate and AllowOfflinePosLogs,
                        // uses "1" and "0" rather than Yes and No.
                        if (ReceivedData.ParameterName == "AllowUpdateBankDetails")
                        {
                            switch (ReceivedData.ParameterValue)
                            {
                                case "1":
                                    Settings.AllowUpdateBankDetails = true;
                                    break;
                                case "0":
                                    Settings.AllowUpdateBankDetails = false;
                                    break;
                                default:
                                    Settings.AllowUpdateBankDetails = false;
                                    break;
                            }
                        }

                        if (ReceivedData.ParameterName == "AllowAllStaffToSelfAllocate")
                        {
                            switch (ReceivedData.ParameterValue)
                            {
                                case "1":
                                    Settings.AllowAllStaffToSelfAllocate = true;
                                    break;
                                case "0":
                                    Settings.AllowAllStaffToSelfAllocate = false;
                                    break;
                                default:
                                    Settings.AllowAllStaffToSelfAllocate = false;
                                    break;
                            }
                        }

                        // Only lowercase "true" enables this flag; "True" falls to the default,
                        // false. ChaseMissingDocuments below accepts both casings.
                        if (ReceivedData.ParameterName == "HidePaymentAdvice")
                        {
                            switch (ReceivedData.ParameterValue)
                            {
                                case "true":
                                    Settings.HidePaymentAdvice = true;
                                    break;
                                case "false":
                                    Settings.HidePaymentAdvice = false;
                                    break;
                                default:
                                    Settings.HidePaymentAdvice = false;
                                    break;
                            }
                        }
                        //Application Pages To Show
                        if (ReceivedData.ParameterName == "AppPagesToShow")
                        {
                            // The page list is kept as the raw string, with no parsing here.
                            Settings.AppPagesToShow = ReceivedData.ParameterValue;
                        }

                        if (ReceivedData.ParameterName == "ShiftConfirmationWarningForStaff")
                        {
                            Settings.ShiftConfirmationMessage = (ReceivedData.ParameterValue);
                        }
                        // Any value other than "0", including null or an empty string, enables
                        // offline logs.
                        if (ReceivedData.ParameterName == "AllowOfflinePosLogs")
                        {
                            switch (ReceivedData.ParameterValue)
                            {
                                case "1":
                                    Settings.AllowOfflinePosLogs = true; 
                                    break;
                                case "0":
                                    Settings.AllowOfflinePosLogs = false;
                                    break;
                                default:
                                    Settings.AllowOfflinePosLogs = true;
                                    break;
                            }
                        }
                        // Both casings of true and false are matched. Anything else turns document
                        // chasing on.
                        if (ReceivedData.ParameterName == "ChaseMissingDocuments")
                        {
                            switch (ReceivedData.ParameterValue)
                            {
                                case "false":
                                case "False":
                                    Settings.ChaseDocuments = false;
                                    break;
                                case "True":
                                case "true":
                                    Settings.ChaseDocuments = true;
                                    break;
                                default:
                                    Settings.ChaseDocuments = true;
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    // A failed status or an "[]" body is logged, and then the method calls itself.
                    // MasterSettingsFailed is set before that call and is not reset in this
                    // method, so there is at most one retry while the flag stays true.
                    string msg = "There was a server error whilst gathering Master Settings: " + masterSettingsJson.Content.ReadAsStringAsync().Result;
                    new Audit().AuditLog(msg);
                    if (!MasterSettingsFailed)
                    {
                        MasterSettingsFailed = true;
                        await GetMasterSettings();
                    }
                }
            }
            catch (Exception e)
            {
                // Network, parse and conversion errors are logged and swallowed, so Verified
                // carries on with the settings it already has.
                string msg = $"There was a critical error whilst gathering Master Settings (Login): " + e.Message;
                new Audit().AuditLog(msg);
            }
        }

        /// <summary>
        /// Get the master theme from azure
        /// </summary>
        public async Task GetTheme()
        {
            // Only the first element of the returned array is read. A missing property gives a
            // null token: Convert.ToBoolean turns that into false, but ToString on it throws into
            // the catch.
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("GetTheme, LogIn"); } catch { }

            try
            {
                var jsonThemeList = await LetsGetData.GetDataAuth(Settings.API + "login/GetThemeList/" + Settings.CoDB);
                var masterDataContent = jsonThemeList.Content.ReadAsStringAsync().Result;
                if (jsonThemeList.IsSuccessStatusCode && jsonThemeList.Content.ReadAsStringAsync().Result != "[]")
                {
                    JObject ReceivedData = new JObject();
                    // The cast throws if the first element is not a JSON object, and the catch
                    // logs it.
                    ReceivedData = (JObject)JArray.Parse(masterDataContent)[0];

                    //Update variables
                    Settings.LogoBackground = ReceivedData["BackgroundColour"].ToString();
                    // Colours are stored as the server's strings without checking.
                    // BackgroundColour goes to LogoBackground and ButtonColour to ButtonText.
                    Settings.Primary = ReceivedData["PrimaryColour"].ToString();
                    Settings.ControlNormal = ReceivedData["ControlNormalColour"].ToString();
                    Settings.ButtonText = ReceivedData["ButtonColour"].ToString();
                    Settings.Accent = ReceivedData["AccentColour"].ToString();
                    Settings.Gray = ReceivedData["GrayColour"].ToString();
                    //Feature Flags
                    Settings.ClockingWIFIOnly = Convert.ToBoolean(ReceivedData["ClockingWIFIOnly"]);
                    Settings.ClockinGeolocation = Convert.ToBoolean(ReceivedData["ClockingGeo"]);
                    Settings.Clocking = Convert.ToBoolean(ReceivedData["Clocking"]);
                    Settings.Training = Convert.ToBoolean(ReceivedData["CoreTraining"]);
                    // assume that if they're online then they're on clocking as opposed to being on jobs (which always have a shift ID of 0)
                    if
                    (
                        ((Settings.CurrentShiftID > 0
                        && Settings.OccurrenceShiftID == 0)
                        && Settings.EmergencyStaff != true
                        && Settings.TellaLioComms != true)
                        || (Settings.CoID == 4 && Settings.StaffID == 7531)
                    )
                    {
                        // When the condition holds, the seven rating flags are fixed (all on
                        // except ADDTORED_50) whatever the server sends. For example,
                        // CurrentShiftID 12, OccurrenceShiftID 0 and both EmergencyStaff and
                        // TellaLioComms false give this set, while OccurrenceShiftID 5 uses the
                        // server values. One fixed CoID and StaffID pair also matches, whatever
                        // its shift state.
                        Settings.RATING_20Enabled = Convert.ToBoolean(true);
                        Settings.WARN_25Enabled = Convert.ToBoolean(true);
                        Settings.UNSUITABLE_30Enabled = Convert.ToBoolean(true);
                        Settings.PROBATION_40Enabled = Convert.ToBoolean(true);
                        Settings.ADDTORED_50Enabled = Convert.ToBoolean(false);
                        Settings.AMENDMENTS_60Enabled = Convert.ToBoolean(true);
                        Settings.AMENDMENTS_65Enabled = Convert.ToBoolean(true);
                    }
                    else
                    {
                        // Each rating flag is read from its own property, and an absent property
                        // gives false.
                        Settings.RATING_20Enabled = Convert.ToBoolean(ReceivedData["Rating20"]);
                        Settings.WARN_25Enabled = Convert.ToBoolean(ReceivedData["WARN_25"]);
                        Settings.UNSUITABLE_30Enabled = Convert.ToBoolean(ReceivedData["UNSUITABLE_30"]);
                        Settings.PROBATION_40Enabled = Convert.ToBoolean(ReceivedData["PROBATION_40"]);
                        Settings.ADDTORED_50Enabled = Convert.ToBoolean(ReceivedData["ADDTORED_50"]);
                        Settings.AMENDMENTS_60Enabled = Convert.ToBoolean(ReceivedData["AMENDMENTS_60"]);
                        Settings.AMENDMENTS_65Enabled = Convert.ToBoolean(ReceivedData["AMENDMENTS_65"]);
                    }
                    Settings.Calling247Active = Convert.ToBoolean(ReceivedData["AutoCallOut"]);

                    Settings.IDCheckNeededViaEntries = Convert.ToBoolean(ReceivedData["IDCheckNeededViaEntries"]);
                    Settings.IncreaseProfilePercentageByCertificates = Convert.ToBoolean(ReceivedData["IncreaseProfilePercentageByCertificates"]);
                    Settings.MRLReportingAPI1Enabled = Convert.ToBoolean(ReceivedData["MRLReportingAPI1Enabled"]);
                    Settings.ReferralLinkSent = Convert.ToBoolean(ReceivedData["ReferralLinkSent"]);
                    Settings.DisableClocking = Convert.ToBoolean(ReceivedData["DisableClocking"]);
                    Settings.DisableFill = Convert.ToBoolean(ReceivedData["DisableFill"]);
                    Settings.DisableServices = Convert.ToBoolean(ReceivedData["DisableServices"]);
                    Settings.DisableExpenses = Convert.ToBoolean(ReceivedData["DisableExpenses"]);
                    Settings.DisableDocuments = Convert.ToBoolean(ReceivedData["DisableDocuments"]);
                    Settings.DisableAbsence = Convert.ToBoolean(ReceivedData["DisableAbsence"]);
                    Settings.DisableNoticeBoard = Convert.ToBoolean(ReceivedData["DisableNoticeBoard"]);
                    Settings.HideOccurredShifts = Convert.ToBoolean(ReceivedData["HideOccurredShifts"]);
                    // Raw string, not parsed here. An absent SpecialFlags property throws on
                    // ToString and ends the assignments at this point.
                    Settings.Special = (ReceivedData["SpecialFlags"].ToString());
                    Settings.DisableBilling = Convert.ToBoolean(ReceivedData["BillingDisableBookFromApp"]);

                    // Convert.ToString returns an empty string for an absent property, the same ""
                    // the default branch assigns.
                    Settings.ExpenseTypeOneForcedAlt = Convert.ToString(ReceivedData["ExpenseTypeOneForcedAlt"]);
                    Settings.ExpenseTypeTwoForcedAlt = Convert.ToString(ReceivedData["ExpenseTypeTwoForcedAlt"]);
                    Settings.ExpenseTypeThreeForcedAlt = Convert.ToString(ReceivedData["ExpenseTypeThreeForcedAlt"]);

                    Settings.IsNHSW = Convert.ToBoolean(ReceivedData["NHSWLogin"]);

                    Settings.RevealUserLocation = Convert.ToBoolean(ReceivedData["RevealUserLocation"]);

                    if (Settings.ShowReferrals)
                    {
                        Settings.ShowReferrals = true;
                    }
                    else
                    {
                        Settings.ShowReferrals = false;
                    }
                }
                else
                {
                    // Used when the request fails or returns "[]". The colours are fixed, and
                    // every feature flag is off except the rating flags, which follow the same
                    // shift condition as above. LogoBackground, HideOccurredShifts and
                    // DisableBilling are not touched and keep their previous values.
                    string msg = "There are no themes loaded in the backed: " + masterDataContent;
                    new Audit().AuditLog(msg);
                    //Default settings
                    Settings.Primary = "#006633";
                    Settings.ControlNormal = "#eeeeee";
                    Settings.ButtonText = "#ffffff";
                    Settings.Accent = "#f8c028";
                    Settings.Gray = "#999999";
                    // Currency is set only on this path, formatted in the device's current
                    // culture, so 123.45 becomes "123,45" where a comma is the decimal separator.
                    Settings.Currency = string.Format(CultureInfo.CurrentCulture, "{0}", 123.45);
                    Settings.ClockingWIFIOnly = false;
                    Settings.ClockinGeolocation = false;
                    Settings.Clocking = false;
                    Settings.Training = false;
                    if (
                            ((Settings.CurrentShiftID > 0
                            && Settings.OccurrenceShiftID == 0)
                            && Settings.EmergencyStaff != true
                            && Settings.TellaLioComms != true)
                            || (Settings.CoID == 4 && Settings.StaffID == 7531)
                        )
                    {
                        Settings.RATING_20Enabled = true;
                        Settings.WARN_25Enabled = true;
                        Settings.UNSUITABLE_30Enabled = true;
                        Settings.PROBATION_40Enabled = true;
                        Settings.ADDTORED_50Enabled = false;
                        Settings.AMENDMENTS_60Enabled = true;
                        Settings.AMENDMENTS_65Enabled = true;
                    }
                    else
                    {
                        Settings.RATING_20Enabled = false;
                        Settings.WARN_25Enabled = false;
                        Settings.UNSUITABLE_30Enabled = false;
                        Settings.PROBATION_40Enabled = false;
                        Settings.ADDTORED_50Enabled = false;
                        Settings.AMENDMENTS_60Enabled = false;
                        Settings.AMENDMENTS_65Enabled = false;
                    }
                    Settings.Calling247Active = false;

                    Settings.IDCheckNeededViaEntries = false;
                    Settings.IncreaseProfilePercentageByCertificates = false;
                    Settings.MRLReportingAPI1Enabled = false;
                    Settings.ReferralLinkSent = false;
                    Settings.DisableClocking = false;
                    Settings.DisableFill = false;
                    Settings.DisableServices = false;
                    Settings.DisableExpenses = false;
                    Settings.DisableDocuments = false;
                    Settings.DisableAbsence = false;
                    Settings.DisableNoticeBoard = false;
                    Settings.Special = "";

                    Settings.ExpenseTypeOneForcedAlt = "";
                    Settings.ExpenseTypeTwoForcedAlt = "";
                    Settings.ExpenseTypeThreeForcedAlt = "";

                    Settings.IsNHSW = false;
                    Settings.RevealUserLocation = false;
                }
            }
            catch (Exception e)
            {
                // The error is only logged. Fields assigned before the exception keep their new
                // values and later ones keep their old values, so a response that lacks a later
                // property can leave a partly updated theme.
                string msg = $"There was an error whilst grabbing themes: " + e.Message + ".";
                new Audit().AuditLog(msg);
            }
        }
    }
}
