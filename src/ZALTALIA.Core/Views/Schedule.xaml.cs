/*
 * Shows the user's shift list and carries out whatever action the user picks for a shift. The
 * constructor sets up the list templates and the saved styling. OnAppearing and OnRefresh reload
 * the shifts through GetShifts and then fetch a GPS fix. OnItemSelected turns a shift's Option
 * into an action sheet and routes the chosen entry. Booking goes through BookOnOff, which posts
 * location, time and an optional selfie to the server and interprets each returned "allowed" code.
 * Shifts with assignment documents pass through ProcessAssingmentDocsToSign before booking on.
 * Several handlers share the fields Response, position and GeolocationGot. Navigating to other
 * screens means writing Helpers.Settings.PageNavigation and replacing Application.Current.MainPage
 * with a new MainMenu.
 */
#pragma warning disable CS1998

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Plugin.Geolocator;

namespace ZALTALIA.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Schedule : ContentPage
    {
        /// <summary>
        /// Written to Helpers.Settings.PageNavigation when "View Tasks" is chosen. The other
        /// navigation targets in this file use literal numbers instead.
        /// </summary>
        const int _absenceCode = 99;
        /// <summary>
        /// Response keeps the last action sheet choice. BookOnOff reads it, not a parameter, to
        /// decide between booking on and off, so it must be set before BookOnOff runs.
        /// HistoricalOccurencesRaw keeps the raw JSON of the last non-empty "View Occurrences"
        /// reply.
        /// </summary>
        private string Response = "", SelfieShiftID = "", BookingString = "", HistoricalOccurencesRaw = "", dataUrl = "", LocalPDFLink = "";
        private long ParentFormID, ParentIncidentID;
        private string GlobalPhotoUrl = "No Camera";
        /// <summary>
        /// When UseDocumentDateTime is true, BookOnOff sends DocumentDateTime instead of the
        /// current time, and an allowed booking clears it. GeolocationGot is false while a location
        /// fetch is in flight, and BookOnOff polls it. Once BookingAttempted is set by an
        /// out-of-range result, nothing here clears it.
        /// </summary>
        private bool UseDocumentDateTime = false, GeolocationGot = false, BookingAttempted = false;
        /// <summary>
        /// Defaults to the moment the page was created; it is only sent when UseDocumentDateTime is
        /// true.
        /// </summary>
        private DateTime DocumentDateTime = DateTime.Now;
        /// <summary>
        /// One request object is reused for every booking. CoDB, ShiftID, BookingFlag and
        /// PassedTimeIn are rewritten on each attempt. The coordinates are only rewritten when a
        /// position exists, so a null fix leaves the previous attempt's values in place.
        /// </summary>
        private Utils.Booking BookReq = new Utils.Booking();
        private Utils.ShareShift ShareShiftReq = new Utils.ShareShift();
        private Utils.ListItems DocumentShift = new Utils.ListItems();
        ObservableCollection<Utils.ListItems> AdHocLocations = new ObservableCollection<Utils.ListItems>();
        ObservableCollection<Utils.Response> MyResponse = new ObservableCollection<Utils.Response>();
        /// <summary>
        /// A clone is needed because InvariantCulture itself is read-only. It parses the SiteLat
        /// and SiteLong strings with "." as the decimal point whatever the device locale, so
        /// "51.5074" always becomes 51.5074.
        /// </summary>
        private CultureInfo CultureDecimal = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        /// <summary>
        /// Maps each assignment document ID to its text. ProcessAssingmentDocsToSign rebuilds it
        /// for the selected shift.
        /// </summary>
        Dictionary<int, string> SeperatedIDAndDoc = new Dictionary<int, string>();
        /// <summary>
        /// The latest fix from Geolocator.Geolocate. It can be null, and BookOnOff then warns the
        /// user instead of sending coordinates.
        /// </summary>
        Xamarin.Essentials.Location position;

        public Schedule()
        {
            // A crash-reporting breadcrumb. Any failure is swallowed so it cannot stop the page
            // from being built.
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("Schedule, Schedule"); } catch { }
            InitializeComponent();
            this.Title = "Schedule";
            // Each list gets its own cell factory. The child occurrences list takes its template
            // from a new rd instance.
            ShiftListView.ItemTemplate = new DataTemplate(CreateScheduleItemCell);
            HistoricalOccurrencesListView.ItemTemplate = new DataTemplate(LoadScheduleItemTemplate);
            ChildOccurrencesListView.ItemTemplate = new DataTemplate(new rd().LoadDataTemplate);
            // Clears any venue left from an earlier occurrence view. "View Occurrences" and "Log
            // Occurrence" set it again for the chosen shift.
            Helpers.Settings.OccurrenceVenueID = 0;
            CultureDecimal.NumberFormat.NumberDecimalSeparator = (".");
            try
            {
                // Check if 'appearance' has been saved locally which tells the application it has the data to be rendered correctly
                if (Helpers.Settings.Primary != "")
                {
                    // Apply the custom styling
                    Application.Current.Resources["Primary"] = Helpers.Settings.Primary;
                    // These brand colours are only applied when Primary holds a non-empty saved
                    // value; otherwise the app's default resources stay.
                    Application.Current.Resources["PrimaryDark"] = Helpers.Settings.PrimaryDark;
                    Application.Current.Resources["ControlNormal"] = Helpers.Settings.ControlNormal;
                    Application.Current.Resources["ButtonText"] = Helpers.Settings.ButtonText;
                    Application.Current.Resources["Accent"] = Helpers.Settings.Accent;
                    Application.Current.Resources["Gray"] = Helpers.Settings.Gray;
                    Application.Current.Resources["LogoBackground"] = Helpers.Settings.LogoBackground;
                }

                // The ad-hoc toolbar button only exists when self-allocation is enabled for all
                // staff.
                if (Helpers.Settings.AllowAllStaffToSelfAllocate) { ToolbarItems.Add(new ToolbarItem("Ad-Hoc Shift", "plus.png", () => { CheckAdHocShifts(); }, ToolbarItemOrder.Default, 0)); }
                // Clears the GPS warning flag each time the page is built.
                Helpers.Settings.GPSWarning = false;
            }
            catch (Exception ex)
            {
                var Log = "There was an error whilst setting up (Schedule): " + ex.Message; new Audit().AuditLog(Log);
            }
        }

        /// <summary>
        /// The shift list loads first so the screen is not held up waiting for GPS. GeolocationGot
        /// stays false until the fix returns, and a booking started meanwhile waits on it. As an
        /// async void override, any exception thrown here is not caught by this method.
        /// </summary>
        protected override async void OnAppearing()
        {
            GeolocationGot = false; 
            await GetShifts();
            position = await Geolocator.Geolocate();
            GeolocationGot = true;
        }

        // When the screen is slid downwards
        public async void OnRefresh(object sender, EventArgs e)
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnRefresh, Schedule"); } catch { }
            try
            {
                // The list is hidden during the reload. It is shown again and its pull-to-refresh
                // spinner is stopped only after GetShifts finishes.
                ShiftListView.IsVisible = false;
                await GetShifts(); // Gets and sorts the list of jobs
                ShiftListView.IsVisible = true;
                ShiftListView.IsRefreshing = false;
                // The location refresh comes after the list is back, with the same GeolocationGot
                // handshake as OnAppearing. An exception in any of these steps is logged, and the
                // remaining steps are skipped.
                GeolocationGot = false;
                position = await Geolocator.Geolocate();
                GeolocationGot = true;
            }
            catch (Exception ex)
            {
                var Log = "There was an error whilst refreshing (Schedule): " + ex.Message; new Audit().AuditLog(Log);
            }
        }

        /// <summary>
        /// Works in two stages. The first switch picks the action sheet entries from the shift's
        /// Option. The second switch acts on the chosen text, which is stored in the Response
        /// field. Paths that replace the MainPage return early, so the deselect at the end does not
        /// run.
        /// </summary>
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnItemSelected, Schedule"); } catch { }
            try
            {
                // Check for a null object when called
                if (e.SelectedItem == null)
                    return;

                var Shift = ((ListView)sender).SelectedItem as Utils.ListItems;

                // Check the user is connected to the internet or the connection state is unknown
                if (Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.Unknown)
                {
                        // "Confirm" offers confirm/decline, "On" offers booking on, and "Off"
                        // offers booking off plus the occurrence and document tools. "View",
                        // "Leave" and "SharedShift" offer viewing actions.
                        switch (Shift.Option)
                        {
                            case "Confirm":
                                Response = await DisplayActionSheet(Shift.RoleName, "Cancel", null, "Confirm", "Decline", "View on Map", "View Site Address", "View Notes");
                                break;

                            case "On":
                                Response = await DisplayActionSheet(Shift.RoleName, "Cancel", null, "Book On", "View on Map", "View Site Address", "View Notes");
                                break;

                            case "Off":
                                // The assignment document entry is only offered when the shift
                                // carries an AssignmentDocShift.
                                if (Shift.AssignmentDocShift != null)
                                    Response = await DisplayActionSheet(Shift.RoleName, "Cancel", null, "Book Off", "View Assignment Document", "View Tasks", "View on Map", "View Site Address", "View Site Documents", "View Notes", "View Occurrences", "Log Occurrence");
                                else
                                    Response = await DisplayActionSheet(Shift.RoleName, "Cancel", null, "Book Off", "View Tasks", "View on Map", "View Site Address", "View Site Documents", "View Notes", "View Occurrences", "Log Occurrence");
                                break;

                            case "View":
                                Response = await DisplayActionSheet(Shift.RoleName, "Cancel", null, "View on Map", "View Site Address", "View Notes");
                                break;

                            case "Leave":
                                Response = await DisplayActionSheet(Shift.RoleName, "Cancel", null, "View Leave", "View Site Address", "View Notes");
                                break;

                            case "SharedShift":
                                Response = await DisplayActionSheet(Shift.RoleName, "Cancel", null, "Confirm Shared Shift", "View on Map", "View Site Address", "View Notes");
                                break;

                            case "Cancel":
                                // Returns without clearing the selection.
                                return;

                            // Any other Option value clears the selection and shows no menu.
                            default:
                                ((ListView)sender).SelectedItem = null;
                                return;
                        }

                            switch (Response)
                            {
                                // Booking on and off done here
                                case "Book On":
                                case "Book Off":
                                    // Only booking on is routed through document signing when
                                    // AssignmentDocAndID is present; booking off always goes
                                    // straight to BookOnOff. BookOnOff is async void and not
                                    // awaited, so this handler goes on to deselect while the
                                    // booking is still running.
                                    if (Shift.AssignmentDocAndID != null && Response == "Book On")
                                        await ProcessAssingmentDocsToSign(Shift);
                                    else BookOnOff(Shift);
                                    break;

                                // Confirm & Decline shift handling
                                case "Confirm":
                                case "Decline":
                                    ConfirmDecline(Shift);
                                    break;

                                case "View Assignment Document":
                                    await ViewAssignmentDoc(Shift);
                                    break;

                                case "View Tasks":
                                    // Sets the navigation target before MainMenu is created; the
                                    // return skips the deselect because the page is being
                                    // replaced.
                                    Helpers.Settings.PageNavigation = _absenceCode;
                                    Application.Current.MainPage = new MainMenu();
                                    return;

                                case "View on Map":
                                    // Both coordinates must be present; otherwise only an alert is
                                    // shown and the page stays.
                                    if (Shift.SiteLat != null && Shift.SiteLong != null)
                                    {
                                        Helpers.Settings.ViewSiteLat = Decimal.Parse(Shift.SiteLat, CultureDecimal);
                                        Helpers.Settings.ViewSiteLong = Decimal.Parse(Shift.SiteLong, CultureDecimal);
                                        Helpers.Settings.VenueName = Shift.VenueName + " - " + Shift.SiteAddress;
                                        // All map settings are written before the MainPage is
                                        // replaced.
                                        Helpers.Settings.MapDisplay = "ViewSite"; Helpers.Settings.PageNavigation = 6;
                                        Application.Current.MainPage = new MainMenu();
                                        return;
                                    }
                                    else
                                        await DisplayAlert("Alert", "No site location logged.", "Ok");
                                    break;

                                case "View Site Address":
                                    // Resolves to true only when "Copy Address" is pressed.
                                    bool Copy = await UserDialogs.Instance.ConfirmAsync(Shift.SiteAddress, "Site Address", "Copy Address", "Close", null);
                                    if (Copy)
                                    {
                                        // The success alert only appears after the clipboard write
                                        // has completed.
                                        await Clipboard.SetTextAsync(Shift.SiteAddress); await DisplayAlert("Copy Successful", "The address has been copied to your clipboard", "Ok");
                                    }
                                    break;

                                case "View Site Documents":
                                    // Uses break rather than return, so the deselect below still
                                    // runs after the MainPage has been replaced.
                                    Helpers.Settings.DefaultShowSiteDocs = true; Helpers.Settings.PageNavigation = 8; Application.Current.MainPage = new MainMenu();
                                    break;

                                case "View Notes":
                                    // Whitespace-only notes count as empty and get the "No notes
                                    // logged" message.
                                    if (!string.IsNullOrWhiteSpace(Shift.Notes))
                                        await DisplayAlert("Notes", Shift.Notes, "Ok");
                                    else 
                                        await DisplayAlert("Notes", "No notes logged for this shift", "Ok");
                                    break;

                                case "Confirm Shared Shift":
                                    ConfirmSharedShift(Shift);
                                    break;

                                case "View Leave":
                                    Helpers.Settings.PageNavigation = 3; Application.Current.MainPage = new MainMenu();
                                    return;

                                case "View Occurrences":
                                    // Every branch below, including the exception path, hides this
                                    // loading dialog.
                                    IProgressDialog load = UserDialogs.Instance.Loading("Loading Historic Occurrences");

                                    // Declare the variables
                                    ObservableCollection<Utils.IncidentQuestions> HistoricalOccurrences = new ObservableCollection<Utils.IncidentQuestions>();
                                    try
                                    {
                                        // Send an API GET request to grab incident information from the server
                                        HttpResponseMessage ShiftResponse = await LetsGetData.GetDataAuth("https://www.dorreria.example/dorreria/Occurrence/RelevantOccurences/" + Helpers.Settings.CoDB + "/" + Helpers.Settings.StaffID + "/" + Shift.ShiftID + "/" + Shift.LocationID);

                                        // Grab the JSON response
                                        string Json = ShiftResponse.Content.ReadAsStringAsync().Result;

                                        // Check if the request was a success & it's not empty
                                        if (ShiftResponse.IsSuccessStatusCode && ShiftResponse.Content.ReadAsStringAsync().Result != "[]")
                                        {
                                            HistoricalOccurencesRaw = Json;

                                            // Parse the JSON for what we need
                                            JArray ShiftJson = JArray.Parse(Json); IList<JObject> ShiftArray = ShiftJson.Children<JObject>().ToList();

                                            // For each returned occurrence...
                                            foreach (JObject result in ShiftArray)
                                            {
                                                // Pull out the information
                                                Utils.IncidentQuestions ShiftOccurrence = result.ToObject<Utils.IncidentQuestions>();

                                                // Only top level occurrences are listed
                                                if (ShiftOccurrence.ParentID == 0)
                                                    HistoricalOccurrences.Add(ShiftOccurrence);
                                            }

                                            // Fade animation upon appearing for the graphics
                                            OccurrenceFrame.Opacity = 0;
                                            OccurrenceFrame.IsVisible = true;
                                            await OccurrenceFrame.FadeTo(1, 250);

                                            // Assign data collection to ListItemsSource value
                                            HistoricalOccurrencesListView.ItemsSource = HistoricalOccurrences;

                                            // Provide the global variables with the information so that the booked occurrence can be logged to the shift id and venue
                                            Helpers.Settings.OccurrenceVenueID = Convert.ToInt32(Shift.LocationID);
                                            Helpers.Settings.OccurrenceShiftID = Convert.ToInt32(Shift.ShiftID);
                                        }
                                        else if (ShiftResponse.IsSuccessStatusCode && ShiftResponse.Content.ReadAsStringAsync().Result == "[]")
                                        {
                                            // The spinner is hidden before the alert so the alert
                                            // is not covered.
                                            load.Hide();
                                            await DisplayAlert("Alert", "No occurrence data was found for " + Helpers.Settings.FirstName + " " + Helpers.Settings.LastName + ".", "Ok");
                                        }
                                        else
                                        {
                                            load.Hide();
                                            await DisplayAlert("Alert", "There has been an error whilst gathering your occurrence data, please try again later", "Ok");
                                            // The server's error body is logged alongside the user
                                            // alert.
                                            var Log = "There was a server error whilst gathering occurrences: " + ShiftResponse.Content.ReadAsStringAsync().Result; new Audit().AuditLog(Log);
                                        }

                                        // Hide the loading screen
                                        load.Hide();
                                    }
                                    catch (Exception ex)
                                    {
                                        load.Hide();
                                        await DisplayAlert("Alert", "There has been an error whilst gathering your occurrence data, please try again later", "Ok");
                                        // Network, parse or conversion errors in this lookup all
                                        // end here: the user sees a generic alert and the
                                        // exception message is logged.
                                        var Log = "There was a critical error whilst gathering occurrence (Schedule): " + ex.Message; new Audit().AuditLog(Log);
                                    }
                                    break;

                                case "Log Occurrence":
                                    // Provide the global variables with the information so that the booked occurrence can be logged to the shift id and venue
                                    Helpers.Settings.OccurrenceVenueID = Convert.ToInt32(Shift.LocationID);
                                    Helpers.Settings.OccurrenceShiftID = Convert.ToInt32(Shift.ShiftID);

                                    // Create & Navigate to occurrence!
                                    Helpers.Settings.PageNavigation = 5; Application.Current.MainPage = new MainMenu();
                                    return;

                                // Clears the selection and returns early.
                                case "Cancel":
                                    ((ListView)sender).SelectedItem = null; return;

                                default:
                                    // Any other text, including entries not listed here, shows
                                    // this alert and leaves the item selected.
                                    await DisplayAlert("Alert", "Option not recognised. Please contact support if the problem persists.", "Ok");
                                    return;
                            }
                }
                else
                {
                    // The user appears to have no internet connection
                    await DisplayAlert("Alert", "You do not appear to be connected to the internet. Please ensure you are connected to the internet!", "Ok");
                }

                // Deselect the selected item once finished
                ((ListView)sender).SelectedItem = null;
            }
            catch (Exception ex)
            {
                // Errors are only logged here; the list item stays selected.
                var Log = "There was an error whilst selecting an item (Schedule): " + ex.Message; new Audit().AuditLog(Log);
            }
        }

        /// <summary>
        /// Decides the booking direction from the Response field, runs a welfare check when booking
        /// off early, and gathers location, time and an optional selfie. It then posts the booking,
        /// handles every returned code, updates the current venue settings and reloads the list.
        /// Because it is async void, callers cannot await it or see its exceptions.
        /// </summary>
        async void BookOnOff(Utils.ListItems Shift)
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("BookOnOff, Schedule"); } catch { }

            // Set to 1 for off and 2 for on. It stays 0 if Response holds neither value.
            int BookingFlag = 0;
            // Only the welfare prompt can set this to false. Booking on and late booking off
            // proceed without asking.
            bool AreYouSure = true;
            ObservableCollection<Utils.Answers> MyBooking = new ObservableCollection<Utils.Answers>();
            IProgressDialog load = UserDialogs.Instance.Loading("Processing");
            try
            {
                // A null Notes becomes empty so the Contains check below cannot throw.
                if (Shift.Notes == null) { Shift.Notes = ""; }

                // Book Off? ...
                if (Response == "Book Off")
                {
                    BookingFlag = 1;
                    BookingString = "off";

                    // Warn if booking off more than 15 minutes before the end of the shift
                    if (System.DateTime.Now < System.Convert.ToDateTime(Shift.ShiftFinish).AddMinutes(-15) && !Shift.Notes.Contains("Self allocated AdHoc shift"))
                    {
                        load.Hide();
                        AreYouSure = await DisplayAlert("Welfare Alert", "Are you sure you wish to book off more than 15 minutes before the end of your shift? We will not be able to monitor your welfare if you do so", "Confirm", "Cancel");
                    }

                    // Outstanding backlogs are synced before any book-off, even when the user has
                    // just cancelled at the welfare prompt.
                    await new MainMenuMaster().SyncBacklogs();
                }
                // ... or Book On?
                else if (Response == "Book On")
                {
                    BookingFlag = 2;
                    BookingString = "on";
                }

                // Work OUT whether the request to Book ON/OFF is allowed
                if (AreYouSure)
                {
                    // Swaps the "Processing" dialog for a "Getting Location" one, since the
                    // earlier one may already be hidden.
                    load.Hide();
                    load = UserDialogs.Instance.Loading("Getting Location");
                    load.Show();

                    // Lets gather  pictures
                    string PhotoUrl = null;

                    // Declare needed variables
                    BookReq.CoDB = Helpers.Settings.CoDB;
                    // The request carries RotaShiftID, not ShiftID.
                    BookReq.ShiftID = Shift.RotaShiftID;

                    // Grab the current location and wait until it has been collected
                    position = await Geolocator.Geolocate();
                    while (!GeolocationGot) { await Task.Delay(250); }

                    load.Title = "Booking " + BookingString;

                    // Use the location if one was collected
                    if (position != null)
                    {
                        // Coordinates are rounded to six decimal places, so 51.50735123 is sent as
                        // 51.507351.
                        BookReq.Latitude = Convert.ToDouble(Math.Round(position.Latitude, 6), CultureDecimal);
                        BookReq.Longitude = Convert.ToDouble(Math.Round(position.Longitude, 6), CultureDecimal);
                    }
                    else
                    {
                        load.Hide();
                        bool confirm = await UserDialogs.Instance.ConfirmAsync("Your location is NOT being reported! Ensure you have your locations on and have given the app permission or Book On/Off can fail! If this message persists turn your locations off then on or terminate the app and start it again.", "Geolocation Alert!", "Continue anyway", "Cancel");

                        // Cancelling ends the attempt with the dialog hidden and without reloading
                        // the list.
                        if (confirm == false)
                        {
                            return;
                        }
                        // Continuing anyway brings the dialog back and sends the request without
                        // fresh coordinates.
                        load.Show();
                    }

                    // Provide the booking flag
                    BookReq.BookingFlag = BookingFlag;

                    // Convert the time into something standardised
                    if (UseDocumentDateTime)
                        BookReq.PassedTimeIn = DocumentDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                    else
                        BookReq.PassedTimeIn = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                    // Work out whether there is a need to collect a selfie for book on/off
                    if (Shift.SelfieOnAttend)
                    {
                        load.Hide();
                        await DisplayAlert("Book " + BookingString + " photo", "As part of the book on process it is requested that you take a selfie to prove attendance. You will be redirected to the camera now.", "Ok");
                        // The shift ID is stored in a field before SelfieTime is called. A null
                        // result aborts the booking with an alert. An exception is only logged,
                        // and the booking goes on without a photo.
                        SelfieShiftID = Convert.ToString(Shift.RotaShiftID);
                        try { PhotoUrl = await SelfieTime(); if (PhotoUrl == null) { await DisplayAlert("Book " + BookingString + " photo not taken.", "No file was logged for the book " + BookingString + " photo, therefore you have not been booked " + BookingString + ". Please try again and log a photo for book " + BookingString + ".", "Ok"); return; } }
                        catch (Exception ex) { var Log = "There has been an error during the selfie taking process (Schedule): " + ex.Message + "."; new Audit().AuditLog(Log); }
                        load.Show();
                    }

                    // Serialise the booking info and call for response...
                    var json = JsonConvert.SerializeObject(BookReq);
                    // This local Response shadows the field, so the field keeps the action sheet
                    // choice.
                    HttpResponseMessage Response = await LetsGetData.PostDataAuth("https://www.dorreria.example/dorreria/rota/PostBooking/", json);
                    string content = Response.Content.ReadAsStringAsync().Result;
                    // A body containing "allowed" is parsed even when the status is not a success.
                    // Each object in the returned array is handled in turn, so one reply can
                    // produce several alerts.
                    if (Response.IsSuccessStatusCode || content.Contains("allowed"))
                    {
                        // Collect the JSON within the Response
                        JArray BookingJson = JArray.Parse(content);
                        IList<JObject> LocationArray = BookingJson.Children<JObject>().ToList();
                        foreach (JObject result in LocationArray) { Utils.Answers BookingRec = result.ToObject<Utils.Answers>(); MyBooking.Add(BookingRec); }
                        load.Hide();

                        foreach (var AllowanceCheck in MyBooking)
                        {
                            switch (AllowanceCheck.allowed)
                            {
                                // Booking allowed
                                case 1:
                                    // Only an allowed booking clears the document time and records
                                    // this venue and shift as current.
                                    UseDocumentDateTime = false;
                                    // Make the global location and shift ID's the current
                                    Helpers.Settings.CurrentVenueID = Convert.ToInt32(Shift.LocationID);
                                    Helpers.Settings.CurrentShiftID = Shift.RotaShiftID;

                                    // Logging time!
                                    string Log = Helpers.Settings.FirstName + " " + Helpers.Settings.LastName + " has booked " + BookingString + " at " + Shift.RotaShiftID + ": " + Shift.VenueName + ".";
                                    new Audit().AuditLog(Log);

                                    // Upload the selfie
                                    if (Shift.SelfieOnAttend && PhotoUrl != "No Camera")
                                        try { await UploadSelfie(PhotoUrl); } catch (Exception ex) { Log = "There has been an error during the selfie upload process (Schedule): " + ex.Message + "."; new Audit().AuditLog(Log); }

                                    // The time shown is the device time at display, which can
                                    // differ from the PassedTimeIn that was sent.
                                    await DisplayAlert("Book " + BookingString + " successful", "Booked " + BookingString + " at: " + System.DateTime.Now.ToString("HH:mm:ss"), "Ok");
                                    break;

                                // Too soon after booking on to book off
                                case -1:
                                    Log = "Cannot book off within 2 minutes of booking on.";
                                    new Audit().AuditLog(Log);
                                    await DisplayAlert("Failure to book off", "Cannot book off within 2 minutes of booking on.", "Ok");
                                    break;

                                // Shift has been declined
                                case -2:
                                    Log = "This shift has been declined.";
                                    new Audit().AuditLog(Log);
                                    await DisplayAlert("Failure to book on", "This shift has been declined.", "Ok");
                                    break;

                                // Too early to Book OFF
                                case -3:
                                    Log = "You cannot book off more than the allotted time margin before the end of your shift.";
                                    new Audit().AuditLog(Log);
                                    await DisplayAlert("Failure to book off", "You cannot book off more than the allotted time margin before the end of your shift.", "Ok");
                                    break;

                                // Too late to BOOK OFF
                                case -4:
                                    Log = "You cannot book off more than the allotted time margin after the end of your shift.";
                                    new Audit().AuditLog(Log);
                                    await DisplayAlert("Failure to book off", "You cannot book off more than the alloted time margin after the end of your shift.", "Ok");
                                    break;

                                // Too early to Book ON
                                case -5:
                                    Log = "You cannot book on more than the allotted time margin before the start of your shift.";
                                    new Audit().AuditLog(Log);
                                    await DisplayAlert("Failure to book on", "You cannot book on more than the allotted time margin before the start of your shift.", "Ok");
                                    break;

                                // Too late to BOOK ON
                                case -6:
                                    Log = "You cannot book on more than the allotted time margin after the start of your shift.";
                                    new Audit().AuditLog(Log);
                                    await DisplayAlert("Failure to book on", "You cannot book on more than the allotted time margin after the end of your shift.", "Ok");
                                    break;

                                // Too far away or out of range to book on or off
                                case -7:
                                    // The first out-of-range result triggers one automatic retry.
                                    Log = "Cannot book " + BookingString + " as their location is not being reported in range";
                                    new Audit().AuditLog(Log);
                                    // The retry refetches the position and calls BookOnOff again
                                    // without awaiting it. The unchanged Response field keeps the
                                    // same direction. The return skips the venue update and list
                                    // reload here, and the new call does them instead.
                                    if (BookingAttempted == false) // Work around to only try once again for a successful Booking on
                                    {
                                        // Flip the first attempted flag
                                        BookingAttempted = true;

                                        // Tell the user we are about to try again.
                                        await DisplayAlert("Failure to book On.", "Your location is not being reported as in range. The app will to gather location and book on again.", "Ok");

                                        // Update location and position then try Booking on again.
                                        GeolocationGot = false;
                                        position = await Geolocator.Geolocate();
                                        GeolocationGot = true;
                                        BookOnOff(Shift);
                                        return;
                                    }

                                    // Shown once the single automatic retry has already been used.
                                    await DisplayAlert("Failure to book On.", "Your location is not being reported as in range. Please disable WiFi if you are using it as this can sometimes mask your actual location.", "Ok");
                                    break;

                                default:
                                    Log = "There has been an unknown response from the server";
                                    new Audit().AuditLog(Log);
                                    await DisplayAlert("Unknown Result", "There has been an unknown response from the server", "Ok");
                                    break;
                            }
                        }

                        // Runs after every code has been handled, whatever the outcome. Booking
                        // off clears the venue and zeroes SiteLat and SiteLong. Booking on stores
                        // the venue, and keeps the old coordinates when the shift has none.
                        if (BookingString == "off")
                        {
                            Helpers.Settings.VenueName = ""; Helpers.Settings.SiteLat = 0; Helpers.Settings.SiteLong = 0;
                        }
                        else if (BookingString == "on")
                        {
                            Helpers.Settings.VenueName = Shift.VenueName;
                            if (Shift.SiteLat != null && Shift.SiteLong != null)
                            {
                                Helpers.Settings.SiteLat = Decimal.Parse(Shift.SiteLat, CultureDecimal);
                                Helpers.Settings.SiteLong = Decimal.Parse(Shift.SiteLong, CultureDecimal);
                            }
                        }
                    }
                    else
                    {
                        // Book on or book off attempt has failed, offer to call support
                        load.Hide();
                        // The raw server body is logged, and the user is offered a phone call.
                        string Log = "There was a critical error during a book " + BookingString + " attempt: " + content;
                        new Audit().AuditLog(Log);
                        if (await UserDialogs.Instance.ConfirmAsync("Book " + BookingString + " attempt has failed for an unknown reason. Please try again later or contact DORRERIA for help.", "Alert", "Yes", "No"))
                            await Launcher.OpenAsync(new Uri(string.Format("tel:{0}", "01632960000")));
                    }

                    // Refresh the shift list
                    await GetShifts();
                }
                // Process booking cancellation
                else { load.Hide(); await DisplayAlert("Alert", "Book off cancelled", "OK"); }
            }
            catch (Exception ex)
            {
                // Log the failure
                string Log = "There was a critical error during a booking attempt (Schedule): " + ex.Message + ".";
                // Any exception in the attempt is logged, the user is offered the same call
                // prompt, and the list is reloaded.
                new Audit().AuditLog(Log);

                load.Hide();
                if (await UserDialogs.Instance.ConfirmAsync("Book " + BookingString + " attempt has failed for an unknown reason. Please try again later or contact DORRERIA for help.", "Alert", "Yes", "No"))
                    await Launcher.OpenAsync(new Uri(string.Format("tel:{0}", "01632960000")));
                await GetShifts();
            }
        }

        /// <summary>
        /// Splits AssignmentDocAndID on "~" into entries and each entry on "¬" into an ID and a
        /// document. Example: "12¬abc~15¬def" gives {12:"abc", 15:"def"}. A repeated ID, a missing
        /// "¬" or a non-numeric ID throws, and the error is logged before any signing starts.
        /// </summary>
        public async Task ProcessAssingmentDocsToSign(Utils.ListItems Shift)
        {
            try
            {
                // Clearing first stops documents from a previously selected shift from remaining
                // in the map.
                SeperatedIDAndDoc.Clear();
                foreach (var FirstSeperateArr in Shift.AssignmentDocAndID.Split('~').ToList())
                {
                    string[] SecondSeperateArr = FirstSeperateArr.Split('¬');
                    SeperatedIDAndDoc.Add(Convert.ToInt32(SecondSeperateArr[0]), SecondSeperateArr[1]);
                }
                await DisplayAlert("Documentation", "You have assingment terms that must be read and signed before you are able to book on at this site." + Environment.NewLine + Environment.NewLine + "You will be booked on from when the document opens.", "Ok");
                // The filled map and the shift are handed to SignAssignmentDoc; this method does
                // not call BookOnOff itself.
                await SignAssignmentDoc(SeperatedIDAndDoc, Shift);
            }
            catch (Exception ex)
            {
                var Log = "There was a critical error during an attempt to gather documents to view. (Schedule): " + ex.Message + "."; new Audit().AuditLog(Log);
            }
        }
    }
}
