/*
 * Runs three parts of the staff management page. A button handler shows the allocate-staff panel
 * with a fade. GetShifts fetches the manager's shifts for the period chosen in ViewPicker, turns
 * each JSON row into a decorated ListItems, groups the rows by date into GroupedShifts and binds
 * them to listView. GatherStaff fetches the staff who can fill one shift into MyStaffToAllocate,
 * records that shift in the StaffRefresh fields and adds a search filter. All three catch their
 * failures and write them through Audit instead of throwing, and each starts with a crash-report
 * breadcrumb whose own failure is ignored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZALTALIA.Core.Helpers;
using Utils;

namespace ZALTALIA.Core
{
    public partial class ManageStaff : ContentPage
    {
        /// <summary>
        /// The clicked Button's CommandParameter must be an EventItem: if the cast gives null, the
        /// property writes throw and the catch below logs the error. Being async void, the handler
        /// has no caller to rethrow to, so that catch is where its errors end up.
        /// </summary>
        async void StaffButton_Clicked(object sender, EventArgs e)
        {
            // The empty catch means a failing crash-report call, such as no registered
            // ICrashlytics implementation, never stops the rest of the handler.
            try {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("StaffButton_Clicked, ManageStaff");
            } catch { }

            try
            {
                // Clicked Allocate staff button
                var EventData = (sender as Button).CommandParameter as EventItem;
                // Colour selected button
                EventData.HighlightColour = Color.FromHex(Settings.Accent);
                EventData.Highlighted = true;

                // --------------------------------------------------------------------------------
                // Hide views
                // --------------------------------------------------------------------------------
                AddShiftView.IsVisible = false;
                // Only these three panels are hidden here; other views keep their current state.
                NotesStackLayout.IsVisible = false;
                NotifyStackLayout.IsVisible = false;

                // --------------------------------------------------------------------------------
                // Show Allocate Staff View
                // --------------------------------------------------------------------------------
                AllocateStaffView.Opacity = 0;
                // Opacity is set to 0 before the view becomes visible, so the FadeTo at the end
                // animates it from transparent to opaque over 250 ms.
                AllocateStaffView.IsVisible = true;
                RolePicker.IsVisible = false;

                // On iOS the cancel control shows the word Cancel; on other platforms it gets the
                // icon name string instead.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    AllocateCancel.Text = "Cancel";
                }
                else
                {
                    AllocateCancel.Text = "md-cancel";
                }
                await AllocateStaffView.FadeTo(1, 250);
            }
            catch (Exception s)
            {
                // Send error
                string er = "There was en error whilst clicking a staff button in the event view (Add Shifts): " + s.Message + ".";
                // Errors are recorded through Audit only; nothing is shown to the user.
                Audit audit = new Audit();
                audit.AuditLog(er);
            }
        }

        #region GetShifts
        //Get Shifts
        public async Task GetShifts()
        {
            // GetShifts builds the shift list in this order: clear old data, show a loading
            // dialog, map the view choice to a day count, call the API, then decorate each row,
            // group by date, bind to listView and reapply the search.
            try {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("GetShifts, ManageStaff");
            } catch { }

            // Clear existing shifts
            MyItems.Clear();
            // Unbinding and hiding the list before the request means no stale groups show while
            // the new data loads.
            listView.ItemsSource = null;
            listView.IsVisible = false;

            // Every path below hides this dialog, including the catch.
            var loading = UserDialogs.Instance.Loading("Loading Shifts", null, null, true, null);

            try {
                // Number of days to show for the selected view
                int Days = 7;
                // The picker index becomes the last URL segment. Index 0 sends -1 as it stands,
                // indexes 1 to 4 send 1, 7, 14 and 31, and any other index, including -1 for no
                // selection, sends 7. For example, index 3 ends the URL with /14.
                switch (ViewPicker.SelectedIndex) {
                    case 0:
                        Days = -1;
                        break;
                    case 1:
                        Days = 1;
                        break;
                    case 2:
                        Days = 7;
                        break;
                    case 3:
                        Days = 14;
                        break;
                    case 4:
                        Days = 31;
                        break;
                    default:
                        Days = 7;
                        break;
                }

                // Unknown counts as connected, so the request is still tried when the network
                // state can't be determined.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.Unknown) {
                    // Get shifts from API
                    var client = await LetsGetData.GetDataAuth("https://api.rota.example/api/rota/ManagementShifts/" + UnixTimestamp.ToString() + "/" + Settings.CoDB + "/" + Settings.StaffID.ToString() + "/" + Days.ToString());
                    // The body is compared against the literal "[]" to tell an empty array from
                    // real data. Only a success status with a non-empty body gets parsed.
                    var shiftdataobjects = client.Content.ReadAsStringAsync().Result;

                    if (client.IsSuccessStatusCode && client.Content.ReadAsStringAsync().Result != "[]") {
                        var json = JArray.Parse(shiftdataobjects);
                        var ListJson = json.Children<JObject>();

                        // Icon for the way a shift was booked on or off
                        string BookIcon(int method, string current)
                        {
                            switch (method) {
                                case 0:
                                    return "";
                                case 1:
                                case 2:
                                    return "md-smartphone";
                                case 3:
                                    return "md-event";
                                case 5:
                                    return "md-group";
                                case 6:
                                    return "md-assignment-ind";
                                case 8:
                                    return "md-verified-user";
                                case 9:
                                case 10:
                                    return "md-language";
                                case 14:
                                case 15:
                                    return "md-phone";
                                case 16:
                                    return "md-phone-callback";
                                case 17:
                                    return "md-warning";
                                default:
                                    return current;
                            }
                        }

                        foreach (var item in ListJson) {
                            ListItems ShiftData = item.ToObject<ListItems>();

                            // RotaShiftID is copied from ShiftID because the status switch below
                            // and Settings.StaffShiftID use RotaShiftID. UnconfirmedVisibility
                            // starts false; only statuses 1 and 2 turn it on.
                            ShiftData.RotaShiftID = ShiftData.ShiftID;
                            ShiftData.UnconfirmedVisibility = false;

                            ShiftData.BookOnIcon = BookIcon(ShiftData.BookedOnMethod, ShiftData.BookOnIcon);
                            ShiftData.BookOffIcon = BookIcon(ShiftData.BookedOffMethod, ShiftData.BookOffIcon);

                            // Venue, location and role
                            if (ShiftData.LocationName != null && ShiftData.LocationName != "") {
                                // For example, venue Hall, location Bar and role Steward give
                                // "Hall : Bar - Steward". With no location the result is "Hall -
                                // Steward".
                                ShiftData.VenueRoleName = ShiftData.VenueName + " : " + ShiftData.LocationName + " - " + ShiftData.RoleName;
                            } else {
                                ShiftData.VenueRoleName = ShiftData.VenueName + " - " + ShiftData.RoleName;
                            }

                            // Unallocated shift
                            if (ShiftData.FirstName == null && ShiftData.LastName == null && Settings.CanManageRota) {
                                ShiftData.AllocationColour = Color.FromHex("#990000");
                                ShiftData.FullName = "Unallocated";
                                ShiftData.Unallocated = "Shift Unallocated";
                                ShiftData.BookOnOffIcon = "md-group";
                                ShiftData.BookOnOffVisibility = true;
                            }

                            // Allocated shift
                            if (ShiftData.FirstName != null && ShiftData.LastName != null) {
                                ShiftData.AllocationColour = Color.FromHex(Settings.ControlNormal);
                                ShiftData.FullName = ShiftData.FirstName + " " + ShiftData.LastName;
                            }

                            ShiftData.NotesVisibility = ShiftData.ShiftNotes != null && ShiftData.ShiftNotes != "";

                            // This Date string is the grouping key used later, so every shift that
                            // starts on the same calendar day lands in one group.
                            ShiftData.Date = ShiftData.ShiftStart.ToString("dddd, dd MMMMM yyyy");
                            ShiftData.StartTime = ShiftData.ShiftStart.ToString("HH:mm");
                            ShiftData.FinishTime = ShiftData.ShiftFinish.ToString("HH:mm");

                            // Booked on time
                            if (ShiftData.BookedOnDateTime != "01/01/0001 00:00:00") {
                                ShiftData.BookOn = Convert.ToString(ShiftData.BookedOnDateTime).Substring(11, 5);
                                if (Convert.ToDateTime(ShiftData.BookOn) <= Convert.ToDateTime(ShiftData.StartTime)) {
                                    ShiftData.OnColour = Color.FromHex("#00ff00");
                                } else {
                                    ShiftData.OnColour = Color.FromHex("#990000");
                                }
                                ShiftData.BookOn = "(" + ShiftData.BookOn + ")";
                            } else {
                                ShiftData.BookOn = "(-:-)";
                                ShiftData.OnColour = Color.FromHex(Settings.ControlNormal);
                            }

                            // Booked off time
                            if (ShiftData.BookedOffDateTime != "01/01/0001 00:00:00") {
                                // Booking off uses the same rule against FinishTime: at or before
                                // the finish time is green, later is red.
                                ShiftData.BookOff = Convert.ToString(ShiftData.BookedOffDateTime).Substring(11, 5);
                                if (Convert.ToDateTime(ShiftData.BookOff) <= Convert.ToDateTime(ShiftData.FinishTime)) {
                                    ShiftData.OffColour = Color.FromHex("#00ff00");
                                } else {
                                    ShiftData.OffColour = Color.FromHex("#990000");
                                }
                                ShiftData.BookOff = "(" + ShiftData.BookOff + ")";
                            } else {
                                ShiftData.BookOff = "(-:-)";
                                ShiftData.OffColour = Color.FromHex(Settings.ControlNormal);
                            }

                            // Shift finishes the next day
                            if (ShiftData.ShiftFinish < ShiftData.ShiftStart) {
                                // This runs after StartTime and FinishTime are built, so those
                                // strings don't change. A 22:00 to 06:00 shift gets its
                                // ShiftFinish moved to 06:00 on the next day, so it ends after
                                // ShiftStart.
                                ShiftData.ShiftFinish = ShiftData.ShiftFinish.AddDays(1);
                            }

                            // Option available for the shift status
                            switch (ShiftData.RecStatus) {
                                case 0:
                                    ShiftData.Option = "view";
                                    ShiftData.BookOnOffVisibility = false;
                                    break;
                                case 1:
                                    ShiftData.Option = "notify";
                                    ShiftData.UnconfirmedVisibility = true;
                                    ShiftData.Unconfirmed = "Staff Not Notified";
                                    if (ShiftData.BookOnOffIcon == null && Settings.CanNotifyStaff) {
                                        ShiftData.BookOnOffIcon = "md-notifications-active";
                                        ShiftData.BookOnOffVisibility = true;
                                    }
                                    break;
                                case 2:
                                    ShiftData.Option = "confirm";
                                    ShiftData.UnconfirmedVisibility = true;
                                    ShiftData.Unconfirmed = "Unconfirmed Shift";
                                    if (ShiftData.BookOnOffIcon == null && Settings.CanManageRota) {
                                        ShiftData.BookOnOffIcon = "md-playlist-add-check";
                                        ShiftData.BookOnOffVisibility = true;
                                    }
                                    break;
                                case 3:
                                    // A started shift (status 3) offers booking on only while no
                                    // book-on time is recorded and the user can manage the rota;
                                    // otherwise it is view-only.
                                    if (ShiftData.BookedOnDateTime == "01/01/0001 00:00:00" && Settings.CanManageRota) {
                                        ShiftData.Option = "on";
                                        ShiftData.BookOnOffIcon = "md-alarm-on";
                                        ShiftData.BookOnOffVisibility = true;
                                    } else {
                                        ShiftData.Option = "view";
                                    }
                                    break;
                                case 4:
                                    if (ShiftData.BookedOffDateTime == "01/01/0001 00:00:00" && Settings.CanManageRota) {
                                        ShiftData.Option = "off";
                                        // Both branches of status 4 write Settings.StaffShiftID,
                                        // so after the loop it holds the RotaShiftID of the last
                                        // status-4 row processed.
                                        Settings.StaffShiftID = ShiftData.RotaShiftID;
                                        ShiftData.BookOnOffIcon = "md-alarm-off";
                                        ShiftData.BookOnOffVisibility = true;
                                    } else {
                                        ShiftData.Option = "view";
                                        Settings.StaffShiftID = ShiftData.RotaShiftID;
                                    }
                                    break;
                                case 5:
                                    ShiftData.Option = "view";
                                    ShiftData.BookOnOffVisibility = false;
                                    break;
                                case 6:
                                    ShiftData.Option = "leave";
                                    // Leave rows reuse the venue and role fields for leave type
                                    // and authoriser. VenueRoleName was built earlier, so it still
                                    // shows the original venue and role. The book-on and book-off
                                    // text becomes the planned start and finish times.
                                    ShiftData.VenueName = ShiftData.LeaveType;
                                    ShiftData.RoleName = ShiftData.AuthorisedBy;
                                    ShiftData.BookOn = ShiftData.StartTime;
                                    ShiftData.BookOff = ShiftData.FinishTime;
                                    ShiftData.BookOnOffVisibility = false;
                                    break;
                                case 8:
                                    ShiftData.Option = "leave";
                                    ShiftData.BookOnOffVisibility = false;
                                    break;
                            }

                            MyItems.Add(ShiftData);
                        }

                        // Group shifts by date
                        var ShiftGroups = MyItems.GroupBy(shiftContents => shiftContents.Date)
                            .Select(Grouped => new Grouping<string, ListItems>(Grouped.Key, Grouped));
                        // GroupBy keeps the order in which dates first appear and the order of
                        // rows within each date, so the API's row order sets the list order.
                        GroupedShifts = new ObservableCollection<Grouping<string, ListItems>>(ShiftGroups);

                        listView.IsVisible = true;
                        listView.ItemsSource = GroupedShifts;

                        // Reapply any existing search
                        if (search.Text != null && search.Text != "(null)" && search.Text != "") {
                            var SearchText = search.Text;
                            search.Text = "";
                            search.Text = SearchText;
                        }

                        loading.Hide();
                    } else if (client.IsSuccessStatusCode && client.Content.ReadAsStringAsync().Result == "[]") {
                        // There is no shift data
                        listView.IsVisible = true;
                        // The placeholder row carries only the message. Dropping the last nine
                        // characters of SelectedDateTime's text removes the space and the HH:mm:ss
                        // time, leaving the date. The row sits in a single group with an empty
                        // key.
                        MyItems.Add(new ListItems { Unconfirmed = $"No shift data was found for {SelectedDateTime.ToString().Substring(0, SelectedDateTime.ToString().Length - 9)}." });
                        listView.ItemsSource = new ObservableCollection<Grouping<string, ListItems>> { new Grouping<string, ListItems>("", MyItems) };
                        loading.Hide();

                        // The alert appears half a second after the loading dialog is hidden.
                        await Task.Delay(500);

                        await DisplayAlert("Alert", $"No shift data was found for {SelectedDateTime.ToString().Substring(0, SelectedDateTime.ToString().Length - 9)}.", "Ok");
                    }
                    // This Hide also covers a non-success status code, where neither branch above
                    // runs.
                    loading.Hide();
                } else {
                    loading.Hide();
                    await DisplayAlert("Alert", "You do not appear to be connected to the internet. Please ensure you are connected to the internet!", "OK");
                }
            } catch (Exception ex) {
                // Network, parse and conversion errors all end here. They are logged, the dialog
                // is closed, and the user sees no alert.
                string er = "There was an error gathering staff shifts (Manage Staff): " + ex.Message;
                Audit audit = new Audit();
                audit.AuditLog(er);
                loading.Hide();
            }
        }
        #endregion

        #region GatherStaff
        // Get all eligible staff data
        public async Task GatherStaff(long RotaShiftID, string VenueName)
        {
            // GatherStaff loads the staff who can be put on one shift, tags each of them with that
            // shift's RotaShiftID and VenueName, and binds them to StaffListView.
            try {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("GatherStaff, ManageStaff");
            } catch { }

            var loading = UserDialogs.Instance.Loading("Loading Staff", null, null, true, null);

            // The exception is held and dealt with after the try, so hiding the dialog, the alert
            // and the logging all happen in one place below.
            Exception finalException = null;

            try {
                // Set the value of the latest loaded shift context
                StaffRefreshRotaShiftID = RotaShiftID;
                // The context is stored before the request, so it holds the latest shift asked for
                // even if the request fails.
                StaffRefreshVenueName = VenueName;

                // Clear existing observable collections MyStaffToAllocate
                MyStaffToAllocate.Clear();

                // Get shift staff from API and Deserialise
                var client = await LetsGetData.GetDataAuth("https://api.rota.example/api/staff/GatherStaff/" + Settings.CoDB + "/" + RotaShiftID.ToString());
                var staffJson = client.Content.ReadAsStringAsync().Result;

                // A non-success status gives the failure alert. Success with "[]" gives the
                // no-staff alert. Only a non-empty success body is parsed.
                if (client.IsSuccessStatusCode) {
                    if (client.Content.ReadAsStringAsync().Result != "[]") {
                        var json = JArray.Parse(staffJson);
                        var ListJson = json.Children<JObject>();

                        foreach (var item in ListJson) {
                            ListItems ListData = item.ToObject<ListItems>();

                            // Set name and contact
                            ListData.StaffName = ListData.FirstName + " " + ListData.LastName;
                            // Names are joined with a space, so a null first name gives a name
                            // that begins with the space.
                            ListData.StaffContact = ListData.MobileNo;

                            // A null Workbase, or the literal text "(null)" or "null", gives an
                            // empty Department. That keeps Department non-null for the search
                            // filter, which lower-cases it.
                            if (ListData.Workbase != null && ListData.Workbase != "(null)" && ListData.Workbase != "null") {
                                ListData.Department = ListData.Workbase;
                            } else {
                                ListData.Department = "";
                            }

                            // Add context variables
                            ListData.RotaShiftID = RotaShiftID;
                            ListData.VenueName = VenueName;

                            // A null AvailStatus throws here and is handled by the alert and log
                            // at the end. The match is a case-insensitive substring test.
                            if (ListData.AvailStatus.ToLower().Contains("available")) {
                                // If carstaff is "Available"
                                ListData.AvailColour = Color.FromHex(Settings.Primary);
                                ListData.AvailVisibility = false;
                            } else {
                                // If staff is NOT "Available"
                                ListData.AvailColour = Color.FromHex("#EF9A9A");
                                ListData.AvailVisibility = true;
                            }

                            // Add to observable MyStaffToAllocate
                            MyStaffToAllocate.Add(ListData);
                        }

                        #region Send List Board
                        // List the staff data
                        StaffListView.IsVisible = true;
                        // The full collection is shown until text is typed. The search handler
                        // then shows the rows whose lower-cased StaffName plus Department contains
                        // the lower-cased text; null text gives an empty list.
                        StaffListView.ItemsSource = MyStaffToAllocate;
                        loading.Hide();
                        #endregion

                        #region SearchStaff
                        // Staff search
                        searchStaff.TextChanged += (sender, e) =>
                            // Search allocated staff list transaction items
                            StaffListView.ItemsSource = MyStaffToAllocate.Where(i => e.NewTextValue != null && (i.StaffName.ToLower() + i.Department.ToLower()).Contains(e.NewTextValue.ToLower()));
                        #endregion
                    } else {
                        // There is no staff data
                        loading.Hide();
                        // An empty staff array is reported to the user but not logged.
                        await DisplayAlert("Alert", "No staff data could be found at this time. Please ensure your staff lists are populated then try again.", "Ok");
                    }
                } else {
                    // There is no staff data
                    loading.Hide();
                    // A failed status is reported to the user but not logged.
                    await DisplayAlert("Alert", "There was an error and the gathering of staff data has failed. Please try again later.", "Ok");
                }
            } catch (Exception ex) {
                // Any exception here, including one from parsing or a null field, is handed to the
                // block below.
                finalException = ex;
            }

            // The dialog is hidden before the alert, and the error is logged after the user closes
            // the alert.
            if (finalException != null) {
                loading.Hide();

                // Log the error
                await DisplayAlert("Alert", "An error has occured. Pleas try again later or contact support", "Ok");
                string er = "There was a error whilst finding staff for allocating staff (Allocate Staff): " + finalException.Message;
                Audit audit = new Audit();
                audit.AuditLog(er);
                finalException = null;
            }
        }
        #endregion
    }
}
