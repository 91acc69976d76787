/*
 * Loads and edits task definitions for the tasking page. GetTaskingData fills the grouped task
 * list and the form and user pickers, keeping each source list in picker order so CreateUpdateTask
 * can map a selected index back to an id. CreateUpdateTask builds one NFCAll from the form
 * controls and the editor's fields, sets its timing by recurrence type, posts it and reloads the
 * data. The toggle handlers flip boolean fields and write ticks as text or icon names; the paired
 * alert flags exclude each other, and the GPS toggle shows the pin button.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ZALTALIA.Core.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Iconize;
using Xamarin.Forms;

namespace ZALTALIA.Core
{
    public partial class ManageTasking : ContentPage
    {
        bool IsSiteToCharge, IsStaffSearch, IgnoreIndexChanges;
        bool TaskEnabled, StaffAlertCDM, StaffAlertEmail, FailureAlertCDM, FailureAlertEmail, EnforceGPS;
        long OversightStaffID, TaskGroupID, TaskID, VenueID, RangeFrom, RangeTo;
        /// <summary>
        /// Starts as an empty string, not null, so the ToLower call in CreateUpdateTask cannot
        /// throw; it is emptied again after each save.
        /// </summary>
        string SelectedTaskGroup, BeforeAfterValue = "";
        /// <summary>
        /// A latitude and longitude of 0 and 0 counts as no pin when the map opens.
        /// </summary>
        double PinLatitude, PinLongitude, PinRadius, PinAltitude, FrequencyOfTaskValue;
        decimal MinutesaAfterShiftStartValue, MinutesBeforeShiftFinishValue;
        TimeSpan TimeOfTaskValue;
        DateTime DateOfTaskValue = DateTime.Today;
        /// <summary>
        /// The charge is parsed with this invariant culture, so "12.50" reads as 12.5 whatever the
        /// device locale; the clone is a writable copy of the read-only shared instance.
        /// </summary>
        CultureInfo CultureDecimal = (CultureInfo)CultureInfo.InvariantCulture.Clone();

        ObservableCollection<Searchable> MyItems = new ObservableCollection<Searchable>();
        List<Searchable> MyStaff = new List<Searchable>();
        ObservableCollection<FindVenue> MySites = new ObservableCollection<FindVenue>();
        ObservableCollection<FindVenue> TaskGroupVenuesSelected = new ObservableCollection<FindVenue>();
        /// <summary>
        /// Kept flat so a saved task can be found by TaskID; GroupedTasks is only for display.
        /// </summary>
        List<NFCAll> MyTasks = new List<NFCAll>();
        ObservableCollection<Grouping<string, NFCAll>> GroupedTasks = new ObservableCollection<Grouping<string, NFCAll>>();
        /// <summary>
        /// MyForms and MyUsers hold the same order as their pickers' items, so picker index i is
        /// list entry i.
        /// </summary>
        List<IncidentForm> MyForms = new List<IncidentForm>();
        List<Users> MyUsers = new List<Users>();

        /// <summary>
        /// Loads the task definitions (grouped by task group), the occurrence forms and the users for the pickers.
        /// </summary>
        async Task GetTaskingData()
        {
            try
            {
                // A failure of the crash reporting service is ignored so the load still runs.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("GetTaskingData, ManageTasking");
            }
            catch
            {
            }

            var load = UserDialogs.Instance.Loading("Loading Tasks", null, null, true);
            try
            {
                HttpResponseMessage response = await LetsGetData.GetDataAuth("https://api.example/tasking/GetTaskDefinitions/" + Settings.CoDB);
                // The body is read before the status check; it is only deserialized when the
                // status is a success.
                string Data = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    MyTasks = JsonConvert.DeserializeObject<List<NFCAll>>(Data);
                    // One group per GroupDescription, in the order each description first appears
                    // in the reply.
                    GroupedTasks = new ObservableCollection<Grouping<string, NFCAll>>(
                        from task in MyTasks
                        group task by task.GroupDescription into taskGroup
                        select new Grouping<string, NFCAll>(taskGroup.Key, taskGroup));
                    ViewTasksGrid.ItemsSource = GroupedTasks;
                }
                else
                {
                    // A failed task load still goes on to load forms and users.
                    await DisplayAlert("Error", "There has been an error gathering tasks. Please try again!", "Ok");
                }

                response = await LetsGetData.GetDataAuth("https://www.dorreria.example/dorreria/Occurrence/IncidentForms032019/" + Settings.CoDB + "/" + Settings.StaffID);
                if (response.IsSuccessStatusCode)
                {
                    MyForms = JsonConvert.DeserializeObject<List<IncidentForm>>(await response.Content.ReadAsStringAsync());
                    // Cleared and refilled in list order to keep picker indexes aligned with
                    // MyForms; on a failed reply the picker keeps its old items.
                    LinkedOccurrenceForm.Items.Clear();
                    MyForms.ForEach(form => LinkedOccurrenceForm.Items.Add(form.Title));
                }

                response = await LetsGetData.GetDataAuth("https://api.example/app/staff/GetUsers/" + Settings.CoDB);
                if (response.IsSuccessStatusCode)
                {
                    MyUsers = JsonConvert.DeserializeObject<List<Users>>(await response.Content.ReadAsStringAsync());
                    OversightUser.Items.Clear();
                    // Shown as "Last, First"; the order matches MyUsers.
                    MyUsers.ForEach(user => OversightUser.Items.Add(user.LastName + ", " + user.FirstName));
                }
                // Hidden here on success and in the catch on failure, so the dialog never stays
                // up.
                load.Hide();
            }
            catch (Exception ex)
            {
                load.Hide();
                new Audit().AuditLog("There was an error whilst getting tasks (Manage Tasking): " + ex.Message);
            }
        }

        /// <summary>
        /// Fills MyStaff with the staff who can be alerted of a task.
        /// </summary>
        async Task GetStaff()
        {
            try
            {
                HttpResponseMessage response = await LetsGetData.GetDataAuth("https://api.example/app/staff/GetStaffList/" + Settings.CoDB);
                if (response.IsSuccessStatusCode)
                {
                    // Replaced only on a successful reply; otherwise MyStaff keeps its previous
                    // list.
                    MyStaff = JsonConvert.DeserializeObject<List<Searchable>>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception ex)
            {
                new Audit().AuditLog("There was an error whilst getting staff (Manage Tasking): " + ex.Message);
            }
        }

        /// <summary>
        /// Saves the task in CreateTaskGrid (TaskID 0 = new task).
        /// </summary>
        async Task CreateUpdateTask()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("CreateUpdateTask, ManageTasking");
            }
            catch
            {
            }

            try
            {
                if (TaskGroupID == 0 || string.IsNullOrWhiteSpace(description.Text))
                {
                    await DisplayAlert("Alert", "Your task must have a task group and a description.", "Ok");
                    return;
                }

                // TaskID 0 never matches, so a new task gets null here and falls back to 0 for
                // oversight staff.
                var existing = MyTasks.FirstOrDefault(t => t.TaskID == TaskID && TaskID != 0);
                // Picker indexes start at 0, so index 0 gives type 1; no selection (-1) gives 0,
                // which skips both timing branches below.
                int recurrence = reccurenceType.SelectedIndex + 1;
                // The picked day at the picked time: a time of 14:30 gives that day at 14:30.
                var first = DateOfTaskValue.Date + TimeOfTaskValue;
                // Unparsable charge text becomes 0; the charged site is looked up by the name in
                // SiteToChargePicker; picker indexes below 0 send 0; oversight staff falls back to
                // the existing task's value when none is chosen; the fixed base and stop values
                // are overwritten by the recurrence branches below.
                var task = new NFCAll
                {
                    CoDB = Settings.CoDB,
                    TaskID = TaskID,
                    TaskGroupID = TaskGroupID,
                    TaskDescription = description.Text,
                    ResponseTextRequired = TextSwitch.IsToggled,
                    ResponseDateRequired = TimeDateSwitch.IsToggled,
                    ResponsePhotoRequired = PhotoSwitch.IsToggled,
                    ResponseNumericRequired = NumericSwitch.IsToggled,
                    ResponseCurrencyRequired = CurrencySwitch.IsToggled,
                    ResponseFileRequired = FileUploadSwitch.IsToggled,
                    ResponseIncidentRequired = IncidentFormSwitch.IsToggled,
                    ResponseFailAlertMobile = AlertMobNo.Text,
                    ResponseFailAlertEmail = AlertEmail.Text,
                    OversightStaff = OversightStaffID != 0 ? OversightStaffID : existing?.OversightStaff ?? 0,
                    TaskLat = PinLatitude,
                    TaskLong = PinLongitude,
                    PositionMargin = PinRadius,
                    EnforceGPS = EnforceGPS,
                    TaskCharge = double.TryParse(ChargePerSite.Text, NumberStyles.Any, CultureDecimal, out var charge) ? charge : 0,
                    ChargeClient = MySites.FirstOrDefault(site => site.VenueName == SiteToChargePicker.Text)?.VenueID ?? 0,
                    LinkedFormID = IncidentFormSwitch.IsToggled && LinkedOccurrenceForm.SelectedIndex >= 0 ? MyForms[LinkedOccurrenceForm.SelectedIndex].ID : 0,
                    OversightUser = OversightUser.SelectedIndex >= 0 ? MyUsers[OversightUser.SelectedIndex].ID : 0,
                    Suspended = !TaskEnabled,
                    StaffAlertMethod = StaffAlertCDM ? 11 : 0,
                    OversightAlertMethod = FailureAlertCDM ? 11 : 0,
                    StaffAlertMins = Minutes(AlertStaffDays, AlertStaffHours, AlertStaffMins),
                    OversightAlertMins = Minutes(FailAlertStaffDays, FailAlertStaffHours, FailAlertStaffMins),
                    MinsDuringShift = FrequencyOfTaskValue,
                    nonShiftTimeDue = new DateTime(2000, 1, 1).Add(TimeOfTaskValue).ToString("yyyy-MM-dd HH:mm:ss"),
                    FirstOccurance = first.ToString("yyyy-MM-dd HH:mm:ss"),
                    DateToStop = "01/01/2000 00:00:00"
                };

                // Shift tasks encode times as offsets from midnight on a fixed base day, not as
                // real dates: 30 minutes after shift start becomes 00:30:00 on that base day. Type
                // 8 keeps the values set in the initializer.
                if (recurrence >= 7) //Shift tasks: minutes after the start / before the end of the shift, or a time of day
                {
                    task.RecurranceType = recurrence;
                    var shiftStart = new DateTime(2000, 1, 1);
                    if (recurrence == 7)
                    {
                        task.FirstOccurance = shiftStart.AddMinutes((double)MinutesaAfterShiftStartValue).ToString("yyyy-MM-dd HH:mm:ss");
                        task.DateToStop = shiftStart.AddMinutes((double)MinutesBeforeShiftFinishValue).ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    else if (recurrence == 9)
                    {
                        // One frequency value goes to the stop field for "before" and to the first
                        // occurrence otherwise; 15 gives 00:15:00 on the base day in either field.
                        if (BeforeAfterValue.ToLower().Contains("before"))
                            task.DateToStop = shiftStart.AddMinutes(FrequencyOfTaskValue).ToString("yyyy-MM-dd HH:mm:ss");
                        else
                            task.FirstOccurance = shiftStart.AddMinutes(FrequencyOfTaskValue).ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    else if (recurrence == 10)
                    {
                        // Type 10 stores only the time of day, on the base day.
                        task.FirstOccurance = shiftStart.Add(TimeOfTaskValue).ToString("yyyy-MM-dd HH:mm:ss");
                    }
                }
                else if (recurrence > 0) //Daily to bi-annually, from the chosen date, for a year
                {
                    task.nonShiftRecurranceType = recurrence;
                    // Calendar tasks run for one year from the first occurrence: a first
                    // occurrence at 09:00 stops at 09:00 on the same day a year later.
                    task.DateToStop = first.AddYears(1).ToString("yyyy-MM-dd HH:mm:ss");
                }

                HttpResponseMessage response = await LetsGetData.PostDataAuth("https://api.example/tasking/EditCreateTask/", JsonConvert.SerializeObject(task));
                if (response.IsSuccessStatusCode)
                {
                    new Audit().AuditLog(Settings.FirstName + " " + Settings.LastName + " saved task " + description.Text + ".");
                    await DisplayAlert("Submitted", "Your task has been uploaded", "Ok");

                    BeforeAfterValue = "";
                    // Reloads so the saved task appears in the grouped list before the editor
                    // closes.
                    await GetTaskingData();

                    ViewTasksGrid.IsVisible = true;
                    search.IsVisible = true;
                    await CreateTaskGrid.FadeTo(0, 250);
                    CreateTaskGrid.IsVisible = false;
                }
                else
                {
                    // The editor stays open with its values, so the user can resend.
                    await DisplayAlert("Failure", "Your task has failed to save, please try again", "Ok");
                }
            }
            catch (Exception ex)
            {
                new Audit().AuditLog("There was an error whilst saving a task (Manage Tasking): " + ex.Message);
            }
        }

        /// <summary>
        /// Turns three entries into total minutes; text that does not parse counts as 0. One day, 2
        /// hours and 30 minutes give 1440 + 120 + 30 = 1590.
        /// </summary>
        double Minutes(Entry days, Entry hours, Entry minutes)
        {
            // These parse with the device's current culture, unlike the charge field.
            double.TryParse(days.Text, out var d);
            double.TryParse(hours.Text, out var h);
            double.TryParse(minutes.Text, out var m);
            return d * 1440 + h * 60 + m;
        }

        string Tick(bool ticked)
        {
            // iOS gets plain words; other platforms get Material icon names for the button's icon
            // font.
            if (Device.RuntimePlatform == Device.iOS)
            {
                return ticked ? "Yes" : "No";
            }
            return ticked ? "md-check-box" : "md-check-box-outline-blank";
        }

        void TaskEnabledButton_Clicked(object sender, EventArgs e)
        {
            TaskEnabled = !TaskEnabled;
            TaskEnabledButton.Text = Tick(TaskEnabled);
        }

        void StaffAlertCDMButton_Clicked(object sender, EventArgs e)
        {
            StaffAlertCDM = !StaffAlertCDM;
            // Keeps the pair exclusive: turning CDM on turns email off and turning it off turns
            // email on, so after any click exactly one of the two is set.
            StaffAlertEmail = !StaffAlertCDM;
            StaffAlertCDMButton.Text = Tick(StaffAlertCDM);
            StaffAlertEmailButton.Text = Tick(StaffAlertEmail);
        }

        void StaffAlertEmailButton_Clicked(object sender, EventArgs e)
        {
            StaffAlertEmail = !StaffAlertEmail;
            StaffAlertCDM = !StaffAlertEmail;
            StaffAlertCDMButton.Text = Tick(StaffAlertCDM);
            StaffAlertEmailButton.Text = Tick(StaffAlertEmail);
        }

        void FailureAlertCDMButton_Clicked(object sender, EventArgs e)
        {
            FailureAlertCDM = !FailureAlertCDM;
            FailureAlertEmail = !FailureAlertCDM;
            FailureAlertCDMButton.Text = Tick(FailureAlertCDM);
            FailureAlertEmailButton.Text = Tick(FailureAlertEmail);
        }

        void FailureAlertEmailButton_Clicked(object sender, EventArgs e)
        {
            FailureAlertEmail = !FailureAlertEmail;
            FailureAlertCDM = !FailureAlertEmail;
            FailureAlertCDMButton.Text = Tick(FailureAlertCDM);
            FailureAlertEmailButton.Text = Tick(FailureAlertEmail);
        }

        void EnforceGpsButton_Clicked(object sender, EventArgs e)
        {
            EnforceGPS = !EnforceGPS;
            EnforceGpsButton.Text = Tick(EnforceGPS);
            // The pin can only be placed while GPS is enforced.
            DropPinButton.IsVisible = EnforceGPS;
        }

        async void DropPinButton_Clicked(object sender, EventArgs e)
        {
            // Shows the current radius and altitude so they can be edited alongside the pin.
            RangeEntry.Text = PinRadius.ToString();
            AltitudeEntry.Text = PinAltitude.ToString();
            //Start at the task's pin, else where the phone is; the user moves the map under the pin
            var centre = PinLatitude != 0 || PinLongitude != 0 ? new Xamarin.Forms.Maps.Position(PinLatitude, PinLongitude) : new Xamarin.Forms.Maps.Position((double)Settings.Latitude, (double)Settings.Longitude);
            // Opens on a view 250 metres around the centre.
            pinDropMap.MoveToRegion(Xamarin.Forms.Maps.MapSpan.FromCenterAndRadius(centre, Xamarin.Forms.Maps.Distance.FromMeters(250)));
            MapFrame.Opacity = 0;
            MapFrame.IsVisible = true;
            await MapFrame.FadeTo(1, 250);
        }
    }
}
