/*
 * Runs the staff management page: when it appears it records the current time, restores the saved
 * view range, tries once for the device position, loads the shifts and then checks welfare
 * notifications. Row buttons either act on the shift at once (allocate, book on or off, notify,
 * confirm) or set RowAction and select the row, so the list's selection handling sees which action
 * was chosen. One staff picker serves three modes, chosen by which grid is visible. Occurrence
 * buttons pass their context through Settings and replace the main page with a new MainMenu.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Plugin.Geolocator;
using Xamarin.Forms;
using ZALTALIA.Core.Helpers;

namespace ZALTALIA.Core
{
    // The page's state, its start and the handlers its view wires (ManageStaff.xaml)
    public partial class ManageStaff : ContentPage
    {
        ObservableCollection<ListItems> MyItems = new ObservableCollection<ListItems>();
        ObservableCollection<Grouping<string, ListItems>> GroupedShifts = new ObservableCollection<Grouping<string, ListItems>>();
        ObservableCollection<ListItems> MyStaffToAllocate = new ObservableCollection<ListItems>();
        /// <summary>
        /// MyEventItems is the flat source; GroupedEvent is rebuilt from it whenever a staff member
        /// is allocated to event shifts, so edits go to MyEventItems.
        /// </summary>
        ObservableCollection<EventItem> MyEventItems = new ObservableCollection<EventItem>();
        ObservableCollection<Grouping<string, EventItem>> GroupedEvent = new ObservableCollection<Grouping<string, EventItem>>();
        ObservableCollection<SingleEventItem> MySingleEventItem = new ObservableCollection<SingleEventItem>();
        ObservableCollection<IncidentQuestions> HistoricalOccurrences = new ObservableCollection<IncidentQuestions>();
        ObservableCollection<IncidentQuestions> ChildOccurrences = new ObservableCollection<IncidentQuestions>();
        /// <summary>
        /// In broadcast mode each picked staff member gets an entry here and in AdditionalStaff;
        /// this one is what SelectedStaffListView shows.
        /// </summary>
        ObservableCollection<AvailableStaff> AvailStaff = new ObservableCollection<AvailableStaff>();
        ObservableCollection<ListItems> AdditionalStaff = new ObservableCollection<ListItems>();
        ObservableCollection<Roles> MyRoleItems = new ObservableCollection<Roles>();
        ObservableCollection<Utils.WelfareNotifications> WelfareNotifications = new ObservableCollection<Utils.WelfareNotifications>();
        ObservableCollection<FindVenue> MySites = new ObservableCollection<FindVenue>();
        ObservableCollection<TasksToDo> MyTasksToDo = new ObservableCollection<TasksToDo>();

        bool HasLoadedData;
        ListItems CurrentShift;
        string HistoricalOccurencesRaw;
        int ChildOccurrenceStatusID;
        long ParentFormID;
        long ParentIncidentID;
        bool PreserveValues;
        DateTime SelectedDateTime;
        long UnixTimestamp;
        long StaffRefreshRotaShiftID;
        string StaffRefreshVenueName;
        int NoOfShifts;
        string Response;
        string ResponseTwo;
        string RowAction;
        int ignoremargin;
        long BroadcastShiftID;
        bool GeolocationGot;
        Plugin.Geolocator.Abstractions.Position position;
        CultureInfo CultureDecimal = CultureInfo.InvariantCulture;
        AllocatStaff Staff = new AllocatStaff();
        string VenueName;
        bool SIARequired;
        /// <summary>
        /// Starts at 25; nothing on this page changes it.
        /// </summary>
        long BroadcastRange = 25;
        bool CDM;
        bool Email;
        bool Call;
        int MoveOrAdd;
        FindVenue SelectedSite;
        bool CheckForWelfare;
        bool WelfareTimerRunning;
        int BadgeCount;

        /// <summary>
        /// Being async void, nothing awaits this; any exception in the loading steps is written to
        /// the audit log and not rethrown.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                SelectedDateTime = DateTime.Now;
                // The DateTimeOffset takes the local offset of the DateTime.Now value, so this
                // gives true epoch seconds, not local wall-clock seconds.
                UnixTimestamp = new DateTimeOffset(SelectedDateTime).ToUnixTimeSeconds();
                ViewPicker.SelectedIndex = Settings.ManagementSelectedRange;

                try
                {
                    // Any failure, including the 10 second timeout, is swallowed so shift loading
                    // still runs; position then keeps whatever it held before.
                    position = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(10));
                }
                catch { }
                // Set after the attempt whether or not a position came back.
                GeolocationGot = true;

                await GetShifts();
                // Set only when GetShifts returns without throwing; an exception jumps to the
                // audit log and leaves it false.
                HasLoadedData = true;

                await CheckForWelfareNotifications();
            }
            catch (Exception ex)
            {
                new Audit().AuditLog("There was an error whilst loading Manage Staff: " + ex.Message);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Cleared whenever the page leaves the screen; OnAppearing does not set it again.
            CheckForWelfare = false;
        }

        #region Toolbar

        private async void WelfareToolbar_Clicked(object sender, EventArgs e)
        {
            NotificationsTitle.Text = "Welfare Notifications";
            StaffWelfareListView.IsVisible = false;
            WelfareListView.IsVisible = true;
            // Opacity goes to 0 before the frame is made visible, so the fade starts from
            // invisible rather than flashing at full opacity.
            WelfareFrame.Opacity = 0;
            WelfareFrame.IsVisible = true;
            await WelfareFrame.FadeTo(1, 250);
            // Refreshes the list after the frame is already showing, so the user sees the frame
            // while the data loads.
            await CheckForWelfareNotifications();
        }

        private void AddShiftToolbar_Clicked(object sender, EventArgs e)
        {
            AddShift();
        }

        private async void AllOccurrencesToolbar_Clicked(object sender, EventArgs e)
        {
            await ViewOccurrence(null);
        }

        #endregion

        #region Shift row buttons

        private async void BookOnOffClick(object sender, EventArgs e)
        {
            try
            {
                var shift = (sender as Button).CommandParameter as ListItems;
                // Stored before any branch, so whichever path runs can read the row's shift id
                // from Settings.
                Settings.StaffShiftID = shift.RotaShiftID;

                // An unallocated row always opens allocation, whatever its Option says.
                if (shift.FullName == "Unallocated")
                {
                    await AllocateNewStaff(shift.RotaShiftID, shift.VenueName, shift.RoleName);
                    return;
                }

                // An Option outside these four values does nothing.
                switch (shift.Option)
                {
                    case "on":
                        await BookOnOff(shift.FullName, shift.VenueName, shift.RotaShiftID, "Book On");
                        break;
                    case "off":
                        await BookOnOff(shift.FullName, shift.VenueName, shift.RotaShiftID, "Book Off");
                        break;
                    case "notify":
                        await Notify(shift);
                        break;
                    case "confirm":
                        // ConfirmDecline gets only the shift, so the choice is passed through the
                        // Response field, which must be set first.
                        Response = "Confirm";
                        await ConfirmDecline(shift);
                        break;
                }
            }
            catch (Exception ex)
            {
                new Audit().AuditLog("There was an error on the book on/off button (Manage Staff): " + ex.Message);
            }
        }

        // The row buttons open the same menus as a row tap, starting from the chosen one
        private void EditShiftClick(object sender, EventArgs e)
        {
            // RowAction must be set before SelectedItem changes, because changing the selection
            // raises the list's selection event, which runs straight away.
            RowAction = "View/Alter Shift";
            listView.SelectedItem = (sender as Button).CommandParameter;
        }

        private void CheckCallsClick(object sender, EventArgs e)
        {
            RowAction = "View/Alter Check Calls";
            listView.SelectedItem = (sender as Button).CommandParameter;
        }

        private void MakeACallClick(object sender, EventArgs e)
        {
            RowAction = "Make A Call";
            listView.SelectedItem = (sender as Button).CommandParameter;
        }

        private async void WelfareClick(object sender, EventArgs e)
        {
            // The as-cast yields null when the parameter is not a ListItems.
            await LoadStaffWelfareReport((sender as Button).CommandParameter as ListItems);
        }

        #endregion

        #region Lists

        private async void StaffListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var staff = e.SelectedItem as ListItems;
            if (staff == null)
            {
                return;
            }
            // Clearing the selection lets the same person be picked again; it raises this handler
            // once more with null, which the check above ends at once.
            StaffListView.SelectedItem = null;

            try
            {
                // The visible view picks the mode: the broadcast grid first, then the event grid,
                // otherwise the shift is allocated directly.
                if (BroadcastGrid.IsVisible)
                {
                    // Add the staff member to the broadcast
                    AdditionalStaff.Add(staff);
                    AvailStaff.Add(new AvailableStaff { ID = staff.StaffID, FullName = staff.StaffName });
                    SelectedStaffListView.ItemsSource = AvailStaff;
                }
                else if (EventGridView.IsVisible)
                {
                    // Allocate the staff member to the highlighted event shifts
                    foreach (EventItem events in MyEventItems)
                    {
                        // Every highlighted event row takes this person: with three rows
                        // highlighted, all three get the same StaffID, lose the highlight and
                        // return to the primary colour.
                        if (events.Highlighted == true)
                        {
                            events.StaffID = staff.StaffID;
                            events.StaffName = staff.StaffName;
                            events.Highlighted = false;
                            events.HighlightColour = Color.FromHex(Settings.Primary);
                        }
                    }

                    // Groups by venue, location and role; a row at venue "Hall", location "Gate",
                    // role "Steward" lands under "Hall: Gate - Steward".
                    GroupedEvent = new ObservableCollection<Grouping<string, EventItem>>(MyEventItems.GroupBy(eventContents => eventContents.VenueName + ": " + eventContents.LocationName + " - " + eventContents.RoleName).Select(Grouped => new Grouping<string, EventItem>(Grouped.Key, Grouped)));
                    // Clearing ItemsSource first makes the list drop its old groups and rebuild
                    // from the new collection.
                    EventListView.ItemsSource = null;
                    EventListView.ItemsSource = GroupedEvent;
                }
                else
                {
                    await AllocateStaff(staff);
                }

                // Runs after every mode, but an exception above skips it and leaves the picker
                // open.
                await AllocateStaffView.FadeTo(0, 250);
                AllocateStaffView.IsVisible = false;
            }
            catch (Exception ex)
            {
                new Audit().AuditLog("There was an error whilst selecting a staff member (Manage Staff): " + ex.Message);
            }
        }

        private async void SiteListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var site = e.SelectedItem as FindVenue;
            if (site == null)
            {
                return;
            }
            SiteListView.SelectedItem = null;

            SelectedSite = site;
            SiteButton.Text = site.VenueName;
            await SitePickerView.FadeTo(0, 250);
            SitePickerView.IsVisible = false;
        }

        private void SiteSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Case-insensitive match; empty search text matches every site because Contains("") is
            // true, and null text shows them all; VenueName + "" turns a null name into an empty
            // string.
            SiteListView.ItemsSource = MySites.Where(i => e.NewTextValue == null || (i.VenueName + "").ToLower().Contains(e.NewTextValue.ToLower()));
        }

        private void VenueSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Filters the same MySites collection as the site picker.
            VenueListView.ItemsSource = MySites.Where(i => e.NewTextValue == null || (i.VenueName + "").ToLower().Contains(e.NewTextValue.ToLower()));
        }

        private void searchTasksToDo_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Matches against description and response joined into one string.
            TasksToDoListView.ItemsSource = MyTasksToDo.Where(i => e.NewTextValue == null || (i.Description + i.ResponseToDisplay).ToLower().Contains(e.NewTextValue.ToLower()));
        }

        private async void WelfareListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var notification = e.SelectedItem as Utils.WelfareNotifications;
            if (notification == null)
            {
                return;
            }
            WelfareListView.SelectedItem = null;

            await DestroyNotification(notification);
        }

        #endregion

        #region Occurrence frames

        public async void CloseOccurrenceClicked(object sender, EventArgs e)
        {
            // The child frame sits over the parent, so it closes first; its parent ids return to 0
            // so a later add is not linked to that parent.
            if (ChildOccurrenceFrame.IsVisible == true)
            {
                ParentFormID = 0;
                ParentIncidentID = 0;
                await ChildOccurrenceFrame.FadeTo(0, 250);
                ChildOccurrenceFrame.IsVisible = false;
            }
            else if (OccurrenceFrame.IsVisible == true)
            {
                await OccurrenceFrame.FadeTo(0, 250);
                OccurrenceFrame.IsVisible = false;
            }
        }

        public void AddOccurrenceClick(object sender, EventArgs e)
        {
            // With the child frame open, the new occurrence is linked to the parent through
            // Settings before the menu page is rebuilt.
            if (ChildOccurrenceFrame.IsVisible == true)
            {
                Settings.LinkedFormID = Convert.ToInt32(ParentFormID);
                Settings.HistoricalOccurrenceID = ParentIncidentID;
                Settings.ChildOccurrenceFormID = -2;
            }
            Settings.PageNavigation = 5;
            Settings.NavToManagement = true;
            // Replacing MainPage discards this page; the Settings values set above are what carry
            // the request forward.
            Application.Current.MainPage = new MainMenu();
        }

        async void ParentOccurrenceTapped(object sender, EventArgs e)
        {
            // The dialog is hidden on every path before any alert is shown.
            var load = Acr.UserDialogs.UserDialogs.Instance.Loading("Loading Occurrence");
            try
            {
                var ShiftResponse = await LetsGetData.GetDataAuth("https://occurrences.example/api/Occurrence/ExistingOccurrence/" + Settings.CoDB + "/" + ParentIncidentID);
                // The body is stored before the status check, so on failure
                // Settings.ExistingOccurrence holds the server's reply, which is then audited.
                Settings.ExistingOccurrence = ShiftResponse.Content.ReadAsStringAsync().Result;
                Settings.LinkedFormID = Convert.ToInt32(ParentFormID);
                Settings.HistoricalOccurrenceID = ParentIncidentID;
                // A successful but empty JSON array counts as an error, like a failed status.
                if (ShiftResponse.IsSuccessStatusCode == false || Settings.ExistingOccurrence == "[]")
                {
                    load.Hide();
                    await DisplayAlert("Alert", "There has been an error whilst gathering your occurrence data, please try again later", "Ok");
                    new Audit().AuditLog("There was a server error whilst gathering an occurrence: " + Settings.ExistingOccurrence);
                    return;
                }
                load.Hide();
            }
            catch (Exception ex)
            {
                load.Hide();
                await DisplayAlert("Alert", "There has been an error whilst gathering your occurrence data, please try again later", "Ok");
                new Audit().AuditLog("There was a critical error whilst gathering occurrence data (Manage Staff): " + ex.Message);
                return;
            }
            // Reached only when the occurrence loaded; both failure paths return above.
            Settings.PageNavigation = 5;
            Settings.NavToManagement = true;
            Application.Current.MainPage = new MainMenu();
        }

        #endregion
    }
}
