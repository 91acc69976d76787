/*
 * Hosts the signed-in app shell: a popover menu whose detail pane is picked from the stored
 * Settings.PageNavigation number when the page is built, and replaced by menu selections
 * afterwards. Construction also starts location consent and, when needed, background loads of
 * application-form data into Settings, none of which the constructor waits for. Each time the page
 * appears it asks the server for the current live shift, which turns the shift service on or off
 * by message. It then checks for outstanding vetting documents while the static flag is still
 * false. Server failures are written to the audit log or discarded rather than shown.
 */
using System;
using System.Linq;
using System.Net.Http;
using Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using ZALTALIA.Core.Helpers;
using Newtonsoft.Json.Linq;
using System.Globalization;
using System.Threading.Tasks;
using System.Collections.Generic;
using Plugin.Geolocator.Abstractions;
using Acr.UserDialogs;
using ZALTALIA.Core.Messages;
using System.Collections.ObjectModel;

namespace ZALTALIA.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenu : MasterDetailPage
	{
        int Counter;
        String PhotoUrl, DOB;
        readonly ObservableCollection<Answers> MyBooking = new ObservableCollection<Answers>();
        /// <summary>
        /// InvariantCulture is read-only, so a clone is taken; the constructor then sets its
        /// decimal separator.
        /// </summary>
        readonly CultureInfo CultureDecimal = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        ILocationConsent locationConsent;
        /// <summary>
        /// Static, so the outstanding-document prompt is shared across MainMenu instances;
        /// CheckForOutstandingDocs can rebuild MainMenu, and this flag stops the new page from
        /// asking again.
        /// </summary>
        public static bool OutstandingDocumentsChecked;

        public MainMenu()
		{
            // Any exception from the UpdateCrashlytics call is discarded, so it cannot stop the
            // page from being built; the same pattern opens each method below.
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("MainMenu, MainMenu");
            }
            catch { }

            InitializeComponent();

            // Async void: it runs until its first await, then the constructor carries on, so the
            // disclosure and consent prompts may still be open while the detail page is set up.
            LocationConsentWithDisclosure();

            CultureDecimal.NumberFormat.NumberDecimalSeparator = ".";

            // Loads profile, questions, counties and countries when LogOut is false or no
            // application profile is cached yet; like the consent call it is not awaited, so the
            // Settings values it fills arrive later.
            if (Settings.LogOut == false || Settings.ApplicationProfile == "")
            {
                LoadApplicationData();
            }

            // Maps the stored page number to a detail page. Values without a case fall to the
            // default, Schedule. Restricted pages check AreaManager first. Example: PageNavigation
            // 12 gives HR for an area manager. For anyone else the value is reset to 1 and
            // Schedule is shown, so the stored number no longer points at the restricted page.
            switch (Settings.PageNavigation)
            {
                case 0:
                    Detail = new NavigationPage((new Schedule()));
                    break;
                case 1:
                    Detail = new NavigationPage((new Schedule()));
                    break;
                case 2:
                    Detail = new NavigationPage((new History()));
                    break;
                case 3:
                    Detail = new NavigationPage((new BookLeave()));
                    break;
                case 4:
                    if (!Settings.HidePaymentAdvice)
                    {
                        Detail = new NavigationPage((new PaymentAdvice()));
                    }
                    break;
                case 5:
                    Detail = new NavigationPage((new OccurrencesForms()));
                    break;
                case 6:
                    Detail = new NavigationPage((new Locations()));
                    break;
                case 7:
                    Detail = new NavigationPage((new ApplicationPage()));
                    break;
                case 8:
                    Detail = new NavigationPage((new Documentation()));
                    break;
                case 9:
                    if (Settings.AreaManager)
                    {
                        Detail = new NavigationPage((new FormDefinitions()));
                    }
                    else
                    {
                        Settings.PageNavigation = 1;
                        Detail = new NavigationPage((new Schedule()));
                    }
                    break;
                case 10:
                    // Task management is open to area managers and also to anyone whose QuickTag
                    // is non-empty.
                    if (Settings.AreaManager || Settings.QuickTag != "")
                    {
                        Detail = new NavigationPage((new ManageTasking()));
                    }
                    else
                    {
                        Settings.PageNavigation = 1;
                        Detail = new NavigationPage((new Schedule()));
                    }
                    break;
                case 11:
                    if (Settings.AreaManager)
                    {
                        Detail = new NavigationPage((new AnomalousShifts()));
                    }
                    else
                    {
                        Settings.PageNavigation = 1;
                        Detail = new NavigationPage((new Schedule()));
                    }
                    break;
                case 12:
                    if (Settings.AreaManager)
                    {
                        Detail = new NavigationPage((new HR()));
                    }
                    else
                    {
                        Settings.PageNavigation = 1;
                        Detail = new NavigationPage((new Schedule()));
                    }
                    break;
                case 13:
                    if (Settings.AreaManager)
                    {
                        Detail = new NavigationPage((new ManageStaff()));
                    }
                    else
                    {
                        Settings.PageNavigation = 1;
                        Detail = new NavigationPage((new Schedule()));
                    }

                    break;
                case 14:
                    if (Settings.AreaManager)
                    {
                        Detail = new NavigationPage((new Overview()));
                    }
                    else
                    {
                        Settings.PageNavigation = 1;
                        Detail = new NavigationPage((new Schedule()));
                    }
                    break;
                case 16:
                    Detail = new NavigationPage((new HelpPDF()));
                    break;
                case 17:
                    Detail = new NavigationPage((new Expenses()));
                    break;
                case 99:
                    Detail = new NavigationPage((new Tasking()));
                    break;
                case 15:
                    break;

                default:
                    Detail = new NavigationPage((new Schedule()));
                    break;
            }
				
			// From here on, menu taps replace whatever detail page the switch chose.
			MasterPage.ListView.ItemSelected += ListView_ItemSelected;

			// Runs the post-login set-up. LogOut is cleared first, so a MainMenu rebuilt later,
			// for example by CheckForOutstandingDocs, skips this block unless LogOut is set true
			// again.
			if (Settings.LogOut == true)
			{
				Settings.LogOut = false;
                if(Settings.PreLoadOccurrenceForms == true)
                {
                    PreLoadOccurrenceData();
                }
                else
                {
                    // With preloading turned off, both cached occurrence strings are emptied, so
                    // nothing cached earlier is left behind.
                    Settings.OccurrenceFormsPreLoad = string.Empty;
                    Settings.OccurrenceQuestionsPreLoad = string.Empty;
                }
                // NFC tag listening is started on Android only.
                if(Device.RuntimePlatform == Device.Android)
                {
                    HandleTaskNFC HandleTask = new HandleTaskNFC();
                    HandleTask.StartListeningForTag();
                }
            }

			// Popover keeps the menu hidden until it is opened; opening or closing it raises
			// IsPresentedChanged, which WarnOfLeavingApplication handles.
			MasterBehavior = MasterBehavior.Popover;
            IsPresentedChanged += WarnOfLeavingApplication;
        }

        /// <summary>
        /// Shows the prominent location disclosure on Android the first time only, remembered
        /// through ProminentDisclosureDisplayed. It then requests consent through the
        /// ILocationConsent service on every platform. The alert is awaited first, so the
        /// disclosure is dismissed before the consent request appears.
        /// </summary>
        private async void LocationConsentWithDisclosure()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                if (Settings.ProminentDisclosureDisplayed == false)
                {
                    await DisplayAlert("Location Permissions", "This app collects location data to enable the welfare monitoring only when booked on to a shift even when the app is closed or not in use. Your location data is NOT gathered when you are not booked on to a shift. Please be aware that it may be a condition of your engagement by your employer to have this facility enabled for your welfare as per your health and safety at work obligations.", "OK");
                    Settings.ProminentDisclosureDisplayed = true;
                }
            }

            locationConsent = DependencyService.Get<ILocationConsent>();
            await locationConsent.GetLocationConsent();
        }

        /// <summary>
        /// Raised both when the menu opens and when it closes. Only an opening, with IsPresented
        /// true, while IsApplicationPage is set gives the unsaved-changes alert. The flag is
        /// cleared after the alert, so it shows once until something sets the flag again.
        /// </summary>
        async void WarnOfLeavingApplication(object sender, EventArgs args)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("WarnOfLeavingApplication, MainMenu");
            }
            catch { }
            if (Settings.IsApplicationPage == true && IsPresented)
            {
                await UserDialogs.Instance.AlertAsync("Please ensure you have gone to the update tab and saved your changes before you navigate away. All of your changes will be lost if you have not saved your changes!", "Alert", "Ok");
                Settings.IsApplicationPage = false;
            }
        }

        protected override async void OnAppearing()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the swipe gesture that opens the menu is turned off.
                IsGestureEnabled = false;
            }

            // The live-shift check is awaited first, so any document prompt appears only after
            // BookedOn and CurrentShiftID have been refreshed.
            await CheckCurrentLiveShift();

            if(OutstandingDocumentsChecked == false)
            {
                // The flag is set before the check runs. A failing check, which is audited below,
                // is therefore not retried on later appearances, and the MainMenu it may create
                // does not prompt again.
                OutstandingDocumentsChecked = true;
                try
                {
                    await CheckForOutstandingDocs();
                }
                catch (Exception ex)
                {
                    string err = "There was en error whilst checking outstanding documents (Main Menu): " + ex.Message + ".";
                    Audit Auditing = new Audit();
                    Auditing.AuditLog(err);
                }
            }
        }

        /// <summary>
        /// Acts only on MainMenuMenuItem selections. Resetting SelectedItem to null at the end
        /// raises this event again with null, which the null check ignores. The reset also lets the
        /// same item be chosen twice in a row.
        /// </summary>
        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("ListView_ItemSelected, MainMenu");
            }
            catch { }

            try
            {
                var item = e.SelectedItem as MainMenuMenuItem;
                if (item == null)
                    return;

                // These flags are reset so the new page starts without any vetting-document,
                // staff-inspection or audio-only state that an earlier page or prompt set.
                Settings.IsApplicationPage = false;
                Settings.InspectStaffID = 0;
                Settings.OpenVettingDoc = false;
                Settings.AudioOccurrenceOnly = false;

                // TargetType must be a Page with a public parameterless constructor. Otherwise
                // Activator throws and the error is audited below.
                var page = (Page)Activator.CreateInstance(item.TargetType);
                page.Title = item.Title;

                Detail = new NavigationPage(page);

                // Closes the popover so the newly chosen page is visible.
                IsPresented = false;

                MasterPage.ListView.SelectedItem = null;
            }
            catch(Exception ex)
            {
                string err = "There was an error whilst selecting item (Main Menu): " + ex.Message;
                Audit Auditing = new Audit();
                Auditing.AuditLog(err);
            }
        }

        /// <summary>
        /// Asks the server for this staff member's current live shift and starts or stops the shift
        /// service to match. The last non-zero LiveShift in the returned array wins, and each
        /// non-zero TaskToDoID is passed to HandleTaskNFC.GetTaskToDo. Example:
        /// [{LiveShift:0,TaskToDoID:5},{LiveShift:42}] fetches task 5, sets BookedOn true and
        /// CurrentShiftID 42, and sends ServiceStarted. An empty array sets BookedOn false, clears
        /// the shift ID and sends ServiceStopped.
        /// </summary>
        public async Task CheckCurrentLiveShift()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("CheckCurrentLiveShift, MainMenu");
            }
            catch { }

            try
            {
                HttpResponseMessage Response = await LetsGetData.GetDataAuth("https://www.workforce.example/api/rota/GetCurrentLiveShift/" + Settings.CoDB + "/" + Settings.StaffID);
                var content = Response.Content.ReadAsStringAsync().Result;

                if (Response.IsSuccessStatusCode)
                {
                    long CurrentShiftID = 0;
                    JArray JsonContentArray = JArray.Parse(content);
                    foreach (JObject jsonObject in JsonContentArray.Children<JObject>())
                    {
                        LiveShiftItems LiveShiftResult = jsonObject.ToObject<LiveShiftItems>();
                        if(LiveShiftResult.LiveShift != 0)
                        {
                            CurrentShiftID = LiveShiftResult.LiveShift;
                        }
                        if(LiveShiftResult.TaskToDoID != 0)
                        {
                            HandleTaskNFC HandleTaskNFC = new HandleTaskNFC();
                            HandleTaskNFC.GetTaskToDo(LiveShiftResult.TaskToDoID);
                        }
                    }

                    // Settings are written only after the whole array is read, so a parse failure
                    // part-way leaves the earlier shift state in place.
                    if (CurrentShiftID != 0)
                    {
                        Settings.BookedOn = true;

                        Settings.CurrentShiftID = CurrentShiftID;
                        MessagingCenter.Send(new StartServiceMessage(), "ServiceStarted");
                        CurrentShiftID = 0;
                    }
                    else
                    {
                        Settings.BookedOn = false;
                        
                        Settings.CurrentShiftID = 0;
                        MessagingCenter.Send(new StopServiceMessage(), "ServiceStopped");
                    }
                }
                else
                {
                    // A non-success response leaves BookedOn and CurrentShiftID as they were and
                    // logs the response body.
                    string err = "There was en error whilst getting current shift (Main Menu): " + Response.Content.ReadAsStringAsync().Result + ".";
                    Audit Auditing = new Audit();
                    Auditing.AuditLog(err);
                }
            }
            catch (Exception ex)
            {
                // Network and JSON errors end up here and likewise change no shift state.
                string err = "There was en error whilst getting current shift (Main Menu): " + ex.Message + ".";
                Audit Auditing = new Audit();
                Auditing.AuditLog(err);
            }
        }

        /// <summary>
        /// Lists required documents that have not been received and whose last request falls within
        /// the past three months, then offers to open the application page to upload them.
        /// Documents that have a DateReceived or were never requested are skipped, and so is every
        /// document when ChaseDocuments is off. Exceptions are not caught here and go to the
        /// caller; OnAppearing audits them.
        /// </summary>
        public async Task CheckForOutstandingDocs()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("CheckForOutstandingDocs, MainMenu");
            }
            catch { }

            HttpResponseMessage Response = await LetsGetData.GetDataAuth("https://www.workforce.example/api/Document/VettingDocs/" + Settings.CoDB + "/" + Settings.StaffID);
            var content = Response.Content.ReadAsStringAsync().Result;

            // A non-success response ends the check without any message.
            if (Response.IsSuccessStatusCode)
            {
                List<String> StoreDocs = new List<String>();
                // An empty JSON array body skips parsing and any prompt.
                if (Response.Content.ReadAsStringAsync().Result != "[]")
                {
                    JArray DocsArray = JArray.Parse(content);
                    foreach (JObject jsonObject in DocsArray.Children<JObject>())
                    {
                        Utils.VettingDocuments VettingDoc = jsonObject.ToObject<Utils.VettingDocuments>();

                        if(VettingDoc.DateReceived != null)
                        {
                            VettingDoc.IsUploaded = true;
                            continue;
                        }

                        if(VettingDoc.LastRequest == "NOT REQUESTED")
                        {
                            VettingDoc.IsUploaded = false;
                            continue;
                        }

                        if (Settings.ChaseDocuments == false)
                        {
                            VettingDoc.IsUploaded = false;
                            continue;
                        }
                        
                        // LastRequest must match dd/MM/yyyy HH:mm:ss; any other text throws out of
                        // the method. Example: a required document last requested two months ago
                        // is on or after now minus three months and is listed; one requested four
                        // months ago is not.
                        DateTime ThreeMonthsPrior = DateTime.ParseExact(VettingDoc.LastRequest, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                        DateTime CurrentDate = DateTime.Now.AddMonths(-3);

                        if (ThreeMonthsPrior >= CurrentDate)
                        {
                            if(VettingDoc.Required == true)
                            {
                                VettingDoc.IsUploaded = false;
                                StoreDocs.Add(VettingDoc.DocumentName);
                            }
                            else
                            {
                                VettingDoc.IsUploaded = false;
                            }
                        }
                        else
                        {
                            VettingDoc.IsUploaded = false;
                        }  
                    }

                    // The names are joined with commas into one prompt, so several documents give
                    // a single dialog.
                    if (StoreDocs.Count != 0)
                    {
                        string OutstandingDocs = string.Join(", ", StoreDocs.ToArray());
                        bool answer = await UserDialogs.Instance.ConfirmAsync("You have outstanding documentation! Please navigate to the user details section of the app to upload the following documents: " + OutstandingDocs, "Outstanding Documents", "Update Docs", "Not Now");
                        // Accepting flags the vetting document for opening and rebuilds MainMenu
                        // with PageNavigation 7, whose constructor switch shows ApplicationPage.
                        // OutstandingDocumentsChecked is already true, so the new menu does not
                        // ask again.
                        if (answer == true)
                        {
                            Settings.OpenVettingDoc = true;
                            Settings.PageNavigation = 7;
                            Application.Current.MainPage = new MainMenu();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills Settings with the editable application profile, the privacy statement, application
        /// questions, counties and countries. Each fetch sits in its own try block, so one failure
        /// does not stop the others. Profile and question failures are discarded silently, while
        /// county and country failures are audited. Being async void, its callers cannot await it
        /// or see its errors.
        /// </summary>
        public async void LoadApplicationData()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("LoadApplicationData, MainMenu");
            }
            catch { }

            try
            {
                String ComCode = "Ignore";
                HttpResponseMessage ResponseProfile = await LetsGetData.GetData("https://www.workforce.example/api/Application/GetApplicationProfileApp2020/" + Settings.CoDB + "/" + ComCode);
                var contentapp = ResponseProfile.Content.ReadAsStringAsync().Result;

                if (ResponseProfile.IsSuccessStatusCode)
                {
                    JArray JsonContentArray = JArray.Parse(contentapp);
                    foreach (JObject jsonObject in JsonContentArray.Children<JObject>())
                    {
                        ApplicationProfile ResponseProfileResult = jsonObject.ToObject<ApplicationProfile>();

                        // Both links are cleared before each profile object is handled, so
                        // WebsiteLink ends up reflecting the last object processed.
                        Settings.WebsiteLink = "";
                        Settings.PDFLink = "";

                        // A GDPRRaw containing .pdf is downloaded and saved as
                        // ApplicationGDPRStatement. Otherwise, when gdprstatement is non-empty
                        // with no spaces, GDPRRaw becomes the website link and the fallback policy
                        // PDF is saved. An empty or null GDPRRaw also becomes the link and saves
                        // the fallback PDF. A gdprstatement containing spaces matches neither
                        // inner branch, so nothing is saved.
                        if (ResponseProfileResult.GDPRRaw != null && ResponseProfileResult.GDPRRaw != "")
                        {
                            if (ResponseProfileResult.GDPRRaw.Contains(".pdf"))
                            {
                                //GDPR Contains a pdf link
                                byte[] PDF = await LetsGetData.GetByteArray(ResponseProfileResult.GDPRRaw);
                                // A failed download or save here has no local catch, so it
                                // abandons the remaining profile objects through the outer empty
                                // catch.
                                DependencyService.Get<ISaveAndLoad>().Save("ApplicationGDPRStatement", PDF);
                            }
                            else if (!ResponseProfileResult.gdprstatement.Contains(" ") && ResponseProfileResult.gdprstatement != "")
                            {
                                Settings.WebsiteLink = ResponseProfileResult.GDPRRaw;

                                // The fallback download has its own empty catch, so a failure
                                // still lets the profile be stored below.
                                try
                                {
                                    byte[] PDFCopy = await LetsGetData.GetByteArray("https://www.shiftportal.example/UploadedFile/PrivacyStatement/GDPRPrivacyPolicy.pdf");
                                    DependencyService.Get<ISaveAndLoad>().SaveC247GDPR("GDPRPrivacyPolicy.pdf", PDFCopy);
                                }
                                catch { }
                            }
                        }
                        else
                        {
                            Settings.WebsiteLink = ResponseProfileResult.GDPRRaw;

                            try
                            {
                                byte[] PDFCopy = await LetsGetData.GetByteArray("https://www.shiftportal.example/UploadedFile/PrivacyStatement/GDPRPrivacyPolicy.pdf");
                                DependencyService.Get<ISaveAndLoad>().SaveC247GDPR("GDPRPrivacyPolicy.pdf", PDFCopy);
                            }
                            catch { }
                        }

                    	// Only the profile named Editable is kept. It is re-wrapped as a
                    	// one-element JSON array, so ApplicationProfile holds the same array shape
                    	// the endpoint returns.
                    	if (ResponseProfileResult.ProfileName == "Editable")
                        {
                            JArray jArray = new JArray();
                            jArray.Add(jsonObject);
                            Settings.ApplicationProfile = jArray.ToString();
                        }
                    }
                }
            }
            catch
            {

            }

            try
            {
                HttpResponseMessage Response = await LetsGetData.GetData("https://www.workforce.example/api/Application/GetApplicationQuestionsApp/" + Settings.CoDB + "/" + Settings.StaffID);
                var content = Response.Content.ReadAsStringAsync().Result;

                if (Response.IsSuccessStatusCode)
                {
                    // The raw questions JSON is stored without parsing.
                    Settings.ApplicationQuestions = content;
                }
            }
            catch
            {

            }

            try
            {
                HttpResponseMessage countiesresponse = await LetsGetData.GetData("https://www.workforce.example/api/staff/Counties/" + Settings.CoDB);
                var countiescontent = await countiesresponse.Content.ReadAsStringAsync();

                if (countiesresponse.IsSuccessStatusCode)
                {
                    // Stored only on success, so a failed call keeps any counties cached earlier;
                    // the countries block below works the same way.
                    Settings.Counties = countiescontent;
                }
            }
            catch(Exception ex)
            {
                string err = "There was a critical error whilst gathering Counties (Login): " + ex.Message;
                Audit Auditing = new Audit();
                Auditing.AuditLog(err);
            }

            try
            {
                HttpResponseMessage countiesresponse = await LetsGetData.GetData("https://www.workforce.example/api/staff/Countries/" + Settings.CoDB);
                var countiescontent = await countiesresponse.Content.ReadAsStringAsync();

                if (countiesresponse.IsSuccessStatusCode)
                {
                    Settings.Countries = countiescontent;
                }
            }
            catch(Exception ex)
            {
                string err = "There was a critical error whilst gathering Countries (Login): " + ex.Message;
                Audit Auditing = new Audit();
                Auditing.AuditLog(err);
            }
        }

        /// <summary>
        /// Caches the raw occurrence forms for this staff member and the occurrence questions in
        /// Settings. Both bodies are stored as returned, whatever the status code. If the first
        /// request throws, the second is not made and both cached values keep what they held
        /// before; errors are audited.
        /// </summary>
        public async void PreLoadOccurrenceData()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("StoreOccurrenceForms, MainMenu");
            }
            catch { }

            try
            {
                HttpResponseMessage OccurrenceFormResponse = await LetsGetData.GetDataAuth("https://www.workforce.example/api/Occurrence/IncidentForms032019/" + Settings.CoDB + "/" + Settings.StaffID);
                var content = OccurrenceFormResponse.Content.ReadAsStringAsync().Result;
                Settings.OccurrenceFormsPreLoad = content;

                var ContentQuestions = await LetsGetData.GetDataAuth("https://www.workforce.example/api/Occurrence/IncidentQuestions/" + Settings.CoDB + "/" + 0);
                var QuestionsResult = ContentQuestions.Content.ReadAsStringAsync().Result;
                Settings.OccurrenceQuestionsPreLoad = QuestionsResult;
            }
            catch (Exception ex)
            {
                string err = "There was en error whilst preloading occurrence forms/questions (Main Menu): " + ex.Message + ".";
                Audit Auditing = new Audit();
                Auditing.AuditLog(err);
            }
        }
    }
}
