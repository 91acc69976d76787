/*
 * Shows the signed-in staff member's absence requests and lets them file a new one, when the
 * settings allow staff to book absences. GetLeave fetches the absences, labels and colours each
 * one by AuthStatus, and appends them to the list. A booking runs in steps: SelectDates takes a
 * start and an end date from two pickers and stores them in RangeFrom and RangeTo, then loads the
 * leave types and shows TypeView. Picking a type in OnTypeSelected sets Type and calls
 * RequestLeave, which posts these three fields and then reloads the list. Each handler first
 * records its name for crash reporting, and errors are written through Audit.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core {
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BookLeave : ContentPage	{
        DatePromptResult DateResult;
        string TempDateTime;
        /// <summary>
        /// Formatted as day-month-year strings when the page object is created.
        /// </summary>
        string TempStartDate = DateTime.Now.ToString("dd-MM-yyyy");
        string TempEndDate = DateTime.Now.ToString("dd-MM-yyyy");
        /// <summary>
        /// StartDate and EndDate hold the picked dates as universal sortable ("u") strings, which
        /// are written to the console.
        /// </summary>
        string StartDate;
        string EndDate;
        DateTime PassedTimeStart;
        DateTime PassedTimeEnd;
        /// <summary>
        /// RangeFrom and RangeTo are whole seconds since 1970-01-01, set by SelectDates and sent
        /// unchanged by RequestLeave.
        /// </summary>
        int RangeFrom;
        int RangeTo;
        /// <summary>
        /// Holds the chosen leave type ID that RequestLeave sends; it keeps 99 until OnTypeSelected
        /// assigns an item's ID.
        /// </summary>
        int Type = 99;
        /// <summary>
        /// Bound to TypeViewList and refilled on each pass through SelectDates.
        /// </summary>
        ObservableCollection<LeaveType> MyTypes = new ObservableCollection<LeaveType>();
        /// <summary>
        /// Bound to ShiftListView; GetLeave only appends, so callers clear it before reloading.
        /// </summary>
        ObservableCollection<Absences> MyItems = new ObservableCollection<Absences>();

        /// <summary>
        /// Builds the page, then starts HandleBookLeave without awaiting it, so the absence list
        /// keeps loading after the constructor returns.
        /// </summary>
        public BookLeave () {
            try {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("BookLeave, BookLeave");
            } catch (Exception ignoredEx) { } // HEY CRASHLYTICS!!! this is for automatic crash reportings only, this should never crash, yet if it does, it should be ignored and allowed to attempt to continue
            // Must run before HandleBookLeave, because that method and GetLeave use ShiftListView,
            // which the XAML creates.
            InitializeComponent();
            HandleBookLeave();
        }

        /// <summary>
        /// Offers the toolbar booking button only when staff may book absences, then does the first
        /// load of the list. It is async void, so every exception is caught and audited here rather
        /// than passed to a caller.
        /// </summary>
        public async void HandleBookLeave() {
            try {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("HandleBookLeave, BookLeave");
            } catch (Exception ignoredEx) { } // HEY CRASHLYTICS!!! this is for automatic crash reportings only, this should never crash, yet if it does, it should be ignored and allowed to attempt to continue
            try {
                if (!Helpers.Settings.DoNotAllowAbsenceByStaff && Helpers.Settings.CanBookAbsences) {
                    // The toolbar button starts the same date-selection flow as the prompt in
                    // OnAppearing.
                    ToolbarItems.Add(new ToolbarItem("Book Leave", "bookleave.png", () =>
                    {
                        AbsenseType();
                    }));
                }
                await GetLeave();
            } catch (Exception ex) {
                var audittrackheader = "There was an error whilst setting up toolbar items (Book Leave): " + ex.Message;
                Audit Audit = new Audit();
                Audit.AuditLog(audittrackheader);
            }
        }

        /// <summary>
        /// Each time the page appears it asks whether to request leave, using the same settings
        /// check as the toolbar button. Answering yes starts the date flow. This can run while the
        /// constructor's GetLeave is still loading.
        /// </summary>
        protected override async void OnAppearing() {
            try {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnAppearing, BookLeave");
            } catch (Exception ignoredEx) { } // HEY CRASHLYTICS!!! this is for automatic crash reportings only, this should never crash, yet if it does, it should be ignored and allowed to attempt to continue
            try {
                if (!Helpers.Settings.DoNotAllowAbsenceByStaff && Helpers.Settings.CanBookAbsences) {
                    bool confirmed = await UserDialogs.Instance.ConfirmAsync("Do you wish to request leave?", "Request leave:", "Yes", "No");
                    if (confirmed) {
                        AbsenseType();
                    }
                }
            }
            catch (Exception ex) {
                var audittrackheader = "There was an error whilst appearing (Book Leave): " + ex.Message;
                Audit Audit = new Audit();
                Audit.AuditLog(audittrackheader);
                }
        }

        /// <summary>
        /// Pull-to-refresh handler: it hides the list and empties MyItems so GetLeave does not add
        /// the same absences again. Then it stops the refresh spinner. GetLeave catches its own
        /// errors, so the spinner is reset after a failed load too.
        /// </summary>
        public async void OnRefresh (object sender, EventArgs e) {
            try {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnRefresh, BookLeave");
            } catch (Exception ignoredEx) { } // HEY CRASHLYTICS!!! this is for automatic crash reportings only, this should never crash, yet if it does, it should be ignored and allowed to attempt to continue
            try {
                ShiftListView.IsVisible = false;
                MyItems.Clear();
                await GetLeave();
                ShiftListView.IsRefreshing = false;
            }
            catch (Exception ex) {
                var audittrackheader = "There was an error whilst refreshing (Book Leave): " + ex.Message;
                Audit Audit = new Audit();
                Audit.AuditLog(audittrackheader);
            }
        }

        /// <summary>
        /// Tells the user the state of the tapped request: AuthStatus 1 is refused, 2 is approved,
        /// and any other value is pending. This matches the labels GetLeave assigns.
        /// </summary>
        public async void OnItemSelected(object sender, SelectedItemChangedEventArgs e) {
            try {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnItemSelected, BookLeave");
            } catch (Exception ignoredEx) { } // HEY CRASHLYTICS!!! this is for automatic crash reportings only, this should never crash, yet if it does, it should be ignored and allowed to attempt to continue
            // Clearing the selection at the end fires this event again with a null item; this
            // return ends that second call.
            if (e.SelectedItem == null) {
                return;
            }
            try {
                var item = ((ListView)sender).SelectedItem as Absences;
                switch (item.AuthStatus) {
                    case 1:
                        await UserDialogs.Instance.AlertAsync("This leave request has been refused.",item.AbsenceType + " request:", "Ok");
                        break;
                    case 2:
                        await UserDialogs.Instance.AlertAsync("This leave request has been approved.", item.AbsenceType + " request:", "Ok");
                        break;
                    default:
                        await UserDialogs.Instance.AlertAsync("This leave request is pending approval.", item.AbsenceType + " request:", "Ok");
                        break;
                }
            }
            catch (Exception ex) {
                var audittrackheader = "There was an error whilst selecting an item (Book Leave): " + ex.Message;
                Audit Audit = new Audit();
                Audit.AuditLog(audittrackheader);
            }
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Shows a loading dialog and fetches the absences for the company database and staff ID in
        /// the settings. On a success it parses the JSON array into Absences items. An empty array
        /// "[]" hides the list and says no data was found, and a failed status shows an error
        /// alert. Loading.Hide is called on every path, twice on some.
        /// </summary>
        async Task GetLeave() {
            try {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("GetLeave, BookLeave");
            } catch (Exception ignoredEx) { } // HEY CRASHLYTICS!!! this is for automatic crash reportings only, this should never crash, yet if it does, it should be ignored and allowed to attempt to continue
            var Loading = UserDialogs.Instance.Loading("Loading your absences", null, null, true, null);
            try {
                ShiftListView.IsVisible = true;
                // An Unknown network state still counts as connected, so the request is tried when
                // the state can't be determined.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.Unknown) {
                    var ResponseGetEvents = await LetsGetData.GetDataAuth("https://rota.example/api/Rota/Absences/" + Helpers.Settings.CoDB + "/" + Helpers.Settings.StaffID);
                    var StringContent = ResponseGetEvents.Content.ReadAsStringAsync().Result;
                    if (ResponseGetEvents.IsSuccessStatusCode && ResponseGetEvents.Content.ReadAsStringAsync().Result != "[]")
                    {
                        foreach (var MyObject in JArray.Parse(StringContent).Children<JObject>())
                        {
                            var MyParsedObject = MyObject.ToObject<Absences>();
                            // 2 becomes Accepted in green, 1 becomes Rejected in dark red, and any
                            // other value becomes Pending in the app's normal control colour from
                            // the settings.
                            if (MyParsedObject.AuthStatus == 2)
                            {
                                MyParsedObject.AbsenceStatus = "Accepted";
                                MyParsedObject.AbsenceColour = Color.FromHex("#00ff00");
                            }
                            else
                            if (MyParsedObject.AuthStatus == 1)
                            {
                                MyParsedObject.AbsenceStatus = "Rejected";
                                MyParsedObject.AbsenceColour = Color.FromHex("#990000");
                            }
                            else
                            {
                                MyParsedObject.AbsenceStatus = "Pending";
                                MyParsedObject.AbsenceColour = Color.FromHex(Helpers.Settings.ControlNormal);
                            }
                            MyItems.Add(MyParsedObject);
                        }
                        // The list is shown and bound only when at least one absence was parsed.
                        ShiftListView.IsVisible = true;
                        ShiftListView.ItemsSource = MyItems;
                    }
                    else
                    if (ResponseGetEvents.IsSuccessStatusCode && (ResponseGetEvents.Content.ReadAsStringAsync().Result == "[]"))
                    {
                        ShiftListView.IsVisible = false;
                        Loading.Hide();
                        await DisplayAlert("Alert", "No leave data was found for " + Helpers.Settings.FirstName + " " + Helpers.Settings.LastName + ".", "Ok");
                    }
                    else
                    {
                        Loading.Hide();
                        await DisplayAlert("Alert", "There has been an error whilst gathering your leave data, please try again later", "Ok");
                    }
                    Loading.Hide();
                }
                else {
                    Loading.Hide();
                    await DisplayAlert("Alert", "You do not appear to be connected to the internet. Please ensure you are connected to the internet!", "Ok");
                }
            }
            catch (Exception ex) {
                Loading.Hide();
                await DisplayAlert("Alert", "There has been an error whilst gathering your leave data, please try again later", "Ok");
                var audittrackheader = "There was an error whilst getting shifts for booking leave (Book Leave): " + ex.Message;
                Audit Audit = new Audit();
                Audit.AuditLog(audittrackheader);
            }
        }

        /// <summary>
        /// Records its crash breadcrumb, then hands straight over to SelectDates.
        /// </summary>
        public void AbsenseType() {
            try {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("AbsenseType, BookLeave");
            } catch (Exception ignoredEx) { } // HEY CRASHLYTICS!!! this is for automatic crash reportings only, this should never crash, yet if it does, it should be ignored and allowed to attempt to continue
            SelectDates();
        }

        /// <summary>
        /// First step of a booking. If the user cancels either picker, the method returns without
        /// showing the type list, and a start already picked stays in RangeFrom. It also rejects an
        /// end before the start, and it fetches the leave types before showing TypeView.
        /// </summary>
        public async void SelectDates() {
            try {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SelectDates, BookLeave");
            } catch (Exception ignoredEx) { } // HEY CRASHLYTICS!!! this is for automatic crash reportings only, this should never crash, yet if it does, it should be ignored and allowed to attempt to continue
            var widget = new Controls.DateTimePicker(new Controls.DateTimePromptConfig
            {
                HeaderText = "Start Date",
                PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog,
                SelectedDate = DateTime.Now,
                MinimumDate = DateTime.Now.AddDays(-7)
            });
            await widget.ShowAsync();
            if (widget.Ok) {
                StartDate = widget.SelectedDate.ToString("u");
            }
            else {
                return;
            }
            Console.WriteLine("Absence Request Start Date: " + StartDate);

            // Subtracting DateTime values ignores their Kind, so the picked local value counts as
            // if it were UTC. For example, a value exactly one day after the epoch gives 86400.
            TimeSpan t = (widget.SelectedDate - new DateTime(1970, 1, 1));
            int secondsSinceEpoch = (int)t.TotalSeconds;
            RangeFrom = secondsSinceEpoch;

            // This picker sets no SelectedDate, so it opens on the control's own default.
            widget = new Controls.DateTimePicker(new Controls.DateTimePromptConfig
            {
                HeaderText = "End Date",
                PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog,
                MinimumDate = DateTime.Now.AddDays(-7)
            });
            await widget.ShowAsync();
            if (widget.Ok)
            {
                EndDate = widget.SelectedDate.ToString("u");
            } else
            {
                return;
            }
            Console.WriteLine("Absence Request End Date: " + EndDate);

            t = (widget.SelectedDate - new DateTime(1970, 1, 1));
            int secondsSinceEpoch2 = (int)t.TotalSeconds;
            RangeTo = secondsSinceEpoch2;

            // Only an end strictly before the start is refused, so a start and end at the same
            // moment pass.
            if (RangeTo < RangeFrom) {
                await DisplayAlert("Alert", "The end date must occur after the start date. Please input a valid start and end date for absence and try again.", "Ok");
                return;
            }

            // Cleared first so types from an earlier booking do not pile up.
            MyTypes.Clear();
            // A failed leave-type fetch is only audited. TypeView is still shown below, possibly
            // with an empty list.
            try {
                var ResponseGetLeaveType = await LetsGetData.GetDataAuth("https://rota.example/api/Rota/LeaveType/" + Helpers.Settings.CoDB);
                var StringContent = ResponseGetLeaveType.Content.ReadAsStringAsync().Result;
                if(ResponseGetLeaveType.IsSuccessStatusCode && ResponseGetLeaveType.Content.ReadAsStringAsync().Result != "[]") {
                    foreach (var MyObject in JArray.Parse(StringContent).Children<JObject>()) {
                        var MyParsedObject = MyObject.ToObject<LeaveType>();
                        MyTypes.Add(MyParsedObject);
                    }
                }
            }
            catch (Exception ex) {
                var audittrackheader = "There was an error when getting leave types for booking leave (Book Leave): " + ex.Message;
                Audit Audit = new Audit();
                Audit.AuditLog(audittrackheader);
            }
            // Showing TypeView lets the user go on; the booking continues in OnTypeSelected when a
            // type is tapped.
            TypeView.IsVisible = true;

            TypeViewList.ItemsSource = MyTypes;
        }

        /// <summary>
        /// Stores the tapped type's ID in Type and submits the request. Selection is cleared
        /// afterwards, and the null check stops the event that the reset fires.
        /// </summary>
        public async void OnTypeSelected(object sender, SelectedItemChangedEventArgs e) {
            try {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnTypeSelected, BookLeave");
            } catch (Exception ignoredEx) { } // HEY CRASHLYTICS!!! this is for automatic crash reportings only, this should never crash, yet if it does, it should be ignored and allowed to attempt to continue
            if (e.SelectedItem == null) {
                return;
            }
            try {
                var item = ((ListView)sender).SelectedItem as LeaveType;
                Type = item.ID;
                await RequestLeave();
            } catch (Exception ex) {
                var audittrackheader = "There was an error whilst selecting type (Book Leave): " + ex.Message;
                Audit Audit = new Audit();
                Audit.AuditLog(audittrackheader);
            }
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Builds a LeaveRequest from RangeFrom, RangeTo and Type, plus the company database and
        /// staff ID from the settings, and posts it as JSON. The body is compared as exact text:
        /// "1" is audited and confirmed, "-1" means a confirmed shift overlaps, and "-2" means the
        /// notice period was not met. Any other body or status shows a general error.
        /// </summary>
        public async Task RequestLeave() {
            try {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("RequestLeave, BookLeave");
            } catch (Exception ignoredEx) { } // HEY CRASHLYTICS!!! this is for automatic crash reportings only, this should never crash, yet if it does, it should be ignored and allowed to attempt to continue
            var Loading = UserDialogs.Instance.Loading("Submitting Request", null, null, true, null);
            try {
                var request = new LeaveRequest {
                    CoDB = Helpers.Settings.CoDB,
                    RangeFrom = RangeFrom,
                    RangeTo = RangeTo,
                    LeaveRequestType = Type,
                    StaffID = Helpers.Settings.StaffID
                };
                var requestJson = JsonConvert.SerializeObject(request);
                var ResponseMakeRequest = await LetsGetData.PostDataAuth("https://rota.example/api/Rota/LeaveRequest", requestJson);
                var StringContent = ResponseMakeRequest.Content.ReadAsStringAsync().Result;
                if (ResponseMakeRequest.IsSuccessStatusCode && (ResponseMakeRequest.Content.ReadAsStringAsync().Result == "1"))
                {
                    var audittrackheader = Helpers.Settings.FirstName + " " + Helpers.Settings.LastName + " submitted an absence request " + RangeFrom + "-" + RangeTo + " for " + Type + ".";
                    Audit Audit = new Audit();
                    Audit.AuditLog(audittrackheader);
                    Loading.Hide();
                    await DisplayAlert("Submitted", "Your leave request has been submitted", "Ok");
                }   else if (ResponseMakeRequest.IsSuccessStatusCode && (ResponseMakeRequest.Content.ReadAsStringAsync().Result == "-1"))
                    {
                        Loading.Hide();
                        await DisplayAlert("Rejected", "You already have a confirmed shift during the period you have requested holiday, therefore your request has been rejected. Please select dates you are not working or contact a manager.", "Ok");
                    }else if (ResponseMakeRequest.IsSuccessStatusCode && (ResponseMakeRequest.Content.ReadAsStringAsync().Result == "-2"))
                        {
                            Loading.Hide();
                            await DisplayAlert("Rejected", "You have not met the minimum absence notice criteria, therefore your request has been rejected. Please ensure you meet the minumum absence notice period or contact your manager.", "Ok");
                        }else
                        {
                            Loading.Hide();
                            await DisplayAlert("Error", "There has been an error during your leave request. Please try again later or contact support.", "Ok");
                        }
            }
            catch (Exception ex) {
                var audittrackheader = "There was an error whilst requesting leave (Book Leave): " + ex.Message;
                Audit Audit = new Audit();
                Audit.AuditLog(audittrackheader);
            }
            // Closes the loader on the exception path as well as after the alerts.
            Loading.Hide();
            // Hides the type list and reloads the absences after every outcome, so the new request
            // appears once the server has stored it.
            TypeView.IsVisible = false;
            MyItems.Clear();
            await GetLeave();
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the hardware back button does not
        /// leave this page.
        /// </summary>
        protected override bool OnBackButtonPressed() {
            try {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnBackButtonPressed, BookLeave");
            } catch (Exception ignoredEx) { } // HEY CRASHLYTICS!!! this is for automatic crash reportings only, this should never crash, yet if it does, it should be ignored and allowed to attempt to continue
            return true;
        }
    }
}
