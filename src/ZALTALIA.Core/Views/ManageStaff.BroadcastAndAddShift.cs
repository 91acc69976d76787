/*
 * Drives two flows on the staff management page: broadcasting an open shift to a chosen list of
 * staff, and building a batch of new shifts for a site over a date range. For broadcasting,
 * GetStaffForBroadcast refills AvailStaff from the server using BroadcastShiftID, BroadcastRange
 * and SIARequired. The range and SIA handlers then re-append any staff held in AdditionalStaff,
 * and ConfirmButton_Clicked posts the final list. For adding shifts, AddSiteToEventButton_Clicked
 * stages one SingleEventItem per day in MySingleEventItem, and the location, time, role and notes
 * handlers copy their values onto every staged day. SingleEventApply_Clicked then expands each
 * staged day into EventItems in MyEventItems and shows them grouped. Most handlers log their name
 * to Crashlytics first and ignore any failure of that call.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using ZALTALIA.Core.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Iconize;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.SfPicker.XForms;
using Utils;
using Xamarin.Forms;

namespace ZALTALIA.Core
{
    public partial class ManageStaff : ContentPage
    {
        /// <summary>
        /// Clears the staff member from the shift once the user confirms. It reuses the shared
        /// Staff object and posts it with StaffID 0 and no Role, which the success message reports
        /// as leaving the shift unallocated. Whether the call succeeds, fails or throws, the page
        /// then reloads shifts through GetShifts and hides the allocation, add-shift, notes and
        /// notify panels.
        /// </summary>
        public async System.Threading.Tasks.Task RemoveStaff(ListItems shift)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("RemoveStaff, ManageStaff");
            }
            catch
            {

            }
            if (await UserDialogs.Instance.ConfirmAsync(shift.FullName, "Remove Staff member?", "Confirm", "Cancel"))
            {
                // The loading dialog is hidden on every branch, and once more after the try, so it
                // cannot stay on screen whatever path the request takes.
                IProgressDialog Loading = UserDialogs.Instance.Loading("Removing Staff from Shift", null, null, true);
                try
                {
                    // The shared Staff object is overwritten field by field, so any values left
                    // from an earlier replace call are replaced here before serialising.
                    Staff.CoDB = Settings.CoDB;
                    Staff.ShiftID = shift.RotaShiftID;
                    Staff.StaffID = 0;
                    Staff.UserID = Settings.StaffID;
                    Staff.Role = null;

                    string myContent = JsonConvert.SerializeObject(Staff);
                    var response = await LetsGetData.PostDataAuth("https://app.example/api/staff/ReplaceStaff/", myContent);
                    var result = response.Content.ReadAsStringAsync().Result;
                    if (response.IsSuccessStatusCode)
                    {
                        // The audit entry records who acted, the removed staff ID and name, and
                        // the shift ID, for example "A B removed 12-C D from shift 345.".
                        var by = Settings.FirstName + " " + Settings.LastName + " removed " +  shift.StaffID + "-" + shift.FullName + " from shift " + shift.RotaShiftID +".";
                        new Audit().AuditLog(by);
                        Loading.Hide();
                        await this.DisplayAlert("Staff Unallocated", "The operation to  remove " + shift.FullName + " was successful and the shift is now unallocated.", "OK");
                    }
                    else
                    {
                        Loading.Hide();
                        await DisplayAlert("Error", "An error has occurred when processing your request. Your request has not been executed successfully. Please try again later", "Ok");
                    }
                }
                catch (Exception e)
                {
                    // On an exception the alert is shown before the dialog is hidden, and the
                    // exception message goes only to the audit log, not to the user.
                    await DisplayAlert("Error", "An error has occurred when processing your request. Your request has not been executed successfully. Please try again later", "Ok");
                    var logString = "There was a server error when replacing staff in allocation of staff: " + e.Message;
                    new Audit().AuditLog(logString);
                    Loading.Hide();
                }
                Loading.Hide();
                // Runs after both success and failure, so the shift list is refreshed even when
                // nothing changed on the server.
                await GetShifts();
                AllocateStaffView.IsVisible = false;
                AddShiftView.IsVisible = false;
                NotesStackLayout.IsVisible = false;
                await NotifyStackLayout.FadeTo(0, 250);
                NotifyStackLayout.IsVisible = false;
            }
        }

        /// <summary>
        /// Opens the allocation panel so extra staff can be picked for the broadcast.
        /// AdditionalStaff is emptied first, so picks from an earlier broadcast are not carried
        /// over. The role picker is hidden because only the staff choice matters in this flow.
        /// </summary>
        private async void AddBroadcastStaff_Clicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("AddBroadcastStaff_Clicked, ManageStaff");
            }
            catch
            {

            }
            try
            {
                RolePicker.IsVisible = false;
                AdditionalStaff.Clear();
                AllocateStaffView.Opacity = 0;
                AllocateStaffView.IsVisible = true;
                // Opacity is set to 0 before IsVisible is turned on, so the panel fades in rather
                // than appearing at full opacity.
                await AllocateStaffView.FadeTo(1, 250);
                await GatherStaff(BroadcastShiftID, VenueName);
            }
            catch (Exception ex)
            {
                var logString = "There was an error on AddBroadcastStaf_Clicked (Manage Staff): " + ex.Message;
                new Audit().AuditLog(logString);
            }


        }

        /// <summary>
        /// Opens the broadcast panel with default filters of 25 for range and no SIA requirement.
        /// It resets the inputs to match those values and loads the matching staff before fading
        /// the panel in.
        /// </summary>
        public async System.Threading.Tasks.Task BroadcastToAvailableStaff()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("Broadcast To Available Staff, ManageStaff");
            }
            catch
            {

            }

            try
            {
                SIARequired = false;
                BroadcastRange = 25;

                // iOS shows the SIA state as plain "No"/"Yes" text. Other platforms put an icon
                // name in the button text for Iconize to draw as an empty or checked box.
                if (Device.RuntimePlatform == "iOS")
                {
                    SIAButton.Text = "No";
                }
                else
                {
                    SIAButton.Text = "md-check-box-outline-blank";
                }
                RangeEntry.Text = BroadcastRange.ToString();

                await GetStaffForBroadcast();

                BroadcastGrid.Opacity = 0;
                BroadcastGrid.IsVisible = true;
                await BroadcastGrid.FadeTo(1, 250);
            }
            catch (Exception ex)
            {
                var logString = "There was an error on BroadcastToAvailableStaff (Manage Staff): " + ex.Message;
                new Audit().AuditLog(logString);
            }
        }

        /// <summary>
        /// Reloads AvailStaff from the server for the current BroadcastShiftID, BroadcastRange and
        /// SIARequired, which are sent as path segments. The list is cleared and detached from the
        /// list view before the request, and it is attached again only when rows arrive.
        /// </summary>
        public async System.Threading.Tasks.Task GetStaffForBroadcast()
        {
            IProgressDialog Loading = UserDialogs.Instance.Loading("Loading Staff", null, null, true);
            try
            {
                AvailStaff.Clear();
                SelectedStaffListView.ItemsSource = null;

                var response = await LetsGetData.GetDataAuth("https://app.example/api/staff/GetAvailableStaffForShift/" + Settings.CoDB + "/" + BroadcastShiftID + "/" + BroadcastRange + "/" + SIARequired);
                var result = response.Content.ReadAsStringAsync().Result;
                if (response.IsSuccessStatusCode)
                {
                    // The body is compared with the literal "[]" to detect an empty JSON array. On
                    // that path the list view stays detached and AvailStaff stays empty.
                    if (response.Content.ReadAsStringAsync().Result != "[]")
                    {
                        foreach (JObject StaffInList in JArray.Parse(result).Children<JObject>())
                        {
                            var GetStaff = StaffInList.ToObject<AvailableStaff>();

                            // Each row carries a DefaultMessage and each one overwrites
                            // MessageInput, so the message box ends up showing the last row's
                            // value.
                            MessageInput.Text = GetStaff.DefaultMessage;
                            AvailStaff.Add(GetStaff);
                        }
                        Loading.Hide();
                        SelectedStaffListView.ItemsSource = AvailStaff;
                    }
                    else
                    {
                        Loading.Hide();
                        await DisplayAlert("Alert", "No staff data could be found for this broadcast, please populate using the + button.", "Ok");
                    }
                }
                else
                {
                    Loading.Hide();
                    await DisplayAlert("Alert", "There was an error and the gathering of staff data has failed. Please try again later.", "Ok");
                }
            }
            catch
            {
                Loading.Hide();
                await DisplayAlert("Alert", "There was an error and the gathering of staff data has failed. Please try again later.", "Ok");
            }
        }

        /// <summary>
        /// Toggles one contact channel (CDM, Email or Call) from the button's own colour. A button
        /// coloured Primary counts as off: it switches to PrimaryDark with ButtonText colouring and
        /// its flag turns true. Any other colour switches it back to Primary and clears the flag. A
        /// caption other than those three changes only the colours.
        /// </summary>
        private void BroadcastMethod_Clicked(object sender, EventArgs e)
        {
            try
            {
                var button = sender as Button;

                // The on/off state is read from the background colour, so these colours and the
                // three boolean fields must change together or they will fall out of step.
                if (button.BackgroundColor == Color.FromHex(ZALTALIA.Core.Helpers.Settings.Primary))
                {
                    button.BackgroundColor = Color.FromHex(ZALTALIA.Core.Helpers.Settings.PrimaryDark);
                    button.TextColor = Color.FromHex(ZALTALIA.Core.Helpers.Settings.ButtonText);

                    switch (button.Text)
                    {
                        case "CDM":
                            CDM = true;
                            break;
                        case "Email":
                            Email = true;
                            break;
                        case "Call":
                            Call = true;
                            break;
                    }
                }
                else
                {
                    button.BackgroundColor = Color.FromHex(ZALTALIA.Core.Helpers.Settings.Primary);
                    button.TextColor = Color.FromHex(ZALTALIA.Core.Helpers.Settings.ControlNormal);

                    switch (button.Text)
                    {
                        case "CDM":
                            CDM = false;
                            break;
                        case "Email":
                            Email = false;
                            break;
                        case "Call":
                            Call = false;
                            break;
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Removes the tapped staff member from the broadcast list, matching by ID through the
        /// AvailableStaff bound to the button's CommandParameter. If no ID matches, index ends
        /// equal to the list count, RemoveAt throws, and the empty catch leaves the list unchanged.
        /// </summary>
        private void RemoveSelectedStaff_Clicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("RemoveSelectedStaff_Clicked, ManageStaff");
            }
            catch
            {

            }
            try
            {
                var staff = (sender as IconButton).CommandParameter as AvailableStaff;

                int index = 0;
                foreach (AvailableStaff member in AvailStaff)
                {
                    if (staff.ID == member.ID)
                    {
                        break;
                    }
                    index++;
                }
                // An empty list skips the removal, so index 0 is never removed from an empty list.
                if(AvailStaff.Count != 0)
                {
                    AvailStaff.RemoveAt(index);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Sends the broadcast using the message, the range, the SIA flag, the three channel flags
        /// and the current AvailStaff list. On success it closes the panel and resets the broadcast
        /// state to the same defaults that CancelButton_Clicked uses. On failure the panel stays
        /// open with its state kept, so the user can retry.
        /// </summary>
        private async void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            IProgressDialog Loading = UserDialogs.Instance.Loading("Broadcasting Shift", null, null, true);
            try
            {
                BroadcastShift BS = new BroadcastShift
                {
                    CoDB = Settings.CoDB,
                    Message = MessageInput.Text,
                    Range = Convert.ToDouble(RangeEntry.Text),
                    SIA = SIARequired,
                    CDM = CDM,
                    Email = Email,
                    Call = Call,
                    ShiftID = BroadcastShiftID
                };

                // Builds a comma-terminated ID string: members with IDs 4 and 9 append "4,9,". An
                // empty list leaves StaffIDs at its initial value.
                foreach (AvailableStaff member in AvailStaff)
                {
                    BS.StaffIDs = BS.StaffIDs + member.ID + ",";
                }

                string myContent = JsonConvert.SerializeObject(BS);
                var response = await LetsGetData.PostDataAuth("https://app.example/api/rota/BroadcastShift", myContent);
                var result = response.Content.ReadAsStringAsync().Result;
                if (response.IsSuccessStatusCode)
                {
                    var by = Settings.FirstName + " " + Settings.LastName + " broadcast shift " + BroadcastShiftID + ".";
                    new Audit().AuditLog(by);
                    Loading.Hide();
                    await DisplayAlert("Success", "Your shift has been broadcast as per your options.", "Ok");
                    await BroadcastGrid.FadeTo(0, 250);
                    BroadcastGrid.IsVisible = false;
                    AdditionalStaff.Clear();
                    SIARequired = false;
                    BroadcastRange = 25;
                    BroadcastShiftID = 0;
                }
                else
                {
                    Loading.Hide();
                    await DisplayAlert("Alert", "There has been an error and the broadcast of this shift has failed, please try again later.", "Ok");
                }
            }
            catch (Exception er)
            {
                var logString = "There was en error whilst brodcasting a shift (Add Shifts): " + er.Message + ".";
                new Audit().AuditLog(logString);
                Loading.Hide();
            }
            Loading.Hide();
            // The grid is hidden only after a successful broadcast, so the shift ID and extra
            // staff are cleared again only in that case.
            if (!BroadcastGrid.IsVisible)
            {
                AdditionalStaff.Clear();
                BroadcastShiftID = 0;
            }
        }

        /// <summary>
        /// Closes the broadcast panel without sending. It resets BroadcastShiftID, the filter
        /// defaults and the extra staff, so the next broadcast starts clean.
        /// </summary>
        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            await BroadcastGrid.FadeTo(0, 250);
            BroadcastGrid.IsVisible = false;
            AdditionalStaff.Clear();
            SIARequired = false;
            BroadcastRange = 25;
            BroadcastShiftID = 0;
        }

        /// <summary>
        /// Applies a new range when the range box loses focus and refetches the staff list. Text
        /// that cannot be read as a whole number makes Convert.ToInt64 throw, and the empty catch
        /// then keeps the previous range with nothing fetched or logged.
        /// </summary>
        private async void RangeEntry_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SIAButton_Clicked, RangeEntry_Unfocused");
            }
            catch
            {

            }
            try
            {
                BroadcastRange = Convert.ToInt64(RangeEntry.Text);

                // GetStaffForBroadcast clears AvailStaff, so staff added by hand through
                // AdditionalStaff must be appended again after every refetch.
                await GetStaffForBroadcast();
                if (AdditionalStaff.Count != 0)
                {
                    SelectedStaffListView.ItemsSource = null;
                    foreach (ListItems StaffInList in AdditionalStaff)
                    {
                        // Only ID and FullName are copied, so hand-added rows carry no other
                        // AvailableStaff data, such as a DefaultMessage.
                        AvailableStaff newAlloc = new AvailableStaff();
                        newAlloc.ID = StaffInList.StaffID;
                        newAlloc.FullName = StaffInList.StaffName;
                        AvailStaff.Add(newAlloc);
                    }
                    SelectedStaffListView.ItemsSource = AvailStaff;
                }
            }
            catch { }
        }

        /// <summary>
        /// Flips the SIA requirement, updates the button label or icon to match, and refetches the
        /// staff list with the new filter. Hand-added staff are then re-appended in the same way as
        /// after a range change.
        /// </summary>
        private async void SIAButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SIAButton_Clicked, ManageStaff");
            }
            catch
            {

            }
            try
            {
                if (SIARequired == false)
                {
                    SIARequired = true;
                    if (Device.RuntimePlatform == "iOS")
                    {
                        SIAButton.Text = "Yes";
                    }
                    else
                    {
                        SIAButton.Text = "md-check-box";
                    }

                }
                else
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        SIAButton.Text = "No";
                    }
                    else
                    {
                        SIAButton.Text = "md-check-box-outline-blank";
                    }
                    SIARequired = false;
                }

                await GetStaffForBroadcast();
                if (AdditionalStaff.Count != 0)
                {
                    SelectedStaffListView.ItemsSource = null;
                    foreach (ListItems StaffInList in AdditionalStaff)
                    {
                        AvailableStaff newAlloc = new AvailableStaff();
                        newAlloc.ID = StaffInList.StaffID;
                        newAlloc.FullName = StaffInList.StaffName;
                        AvailStaff.Add(newAlloc);
                    }
                    SelectedStaffListView.ItemsSource = AvailStaff;
                }
            }
            catch (Exception ex)
            {
                var logString = "There was an error on SIAButton_Clicked (Manage Staff): " + ex.Message;
                new Audit().AuditLog(logString);
            }
        }

        /// <summary>
        /// Prepares the add-shift screen. It hides the other panels, fills the date range with next
        /// week, and loads sites, roles and staff before fading the event grid in. Any exception is
        /// logged rather than thrown, because async void callers cannot await this method.
        /// </summary>
        public async void AddShift()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("AddShift, ManageStaff");
            }
            catch
            {

            }

            try
            {
                MoveOrAdd = 2;
                AllocateStaffView.IsVisible = false;
                NotesStackLayout.IsVisible = false;
                NotifyStackLayout.IsVisible = false;
                // DayOfWeek counts from Sunday as 0, so the offset is 7 − day + 1. From a
                // Wednesday (3) the result is +5, the coming Monday. From a Sunday (0) it is +8,
                // the Monday after the next one.
                DateStartInput.Text = DateTime.Now.AddDays(7).AddDays(-(int)DateTime.Today.DayOfWeek + 1).ToString("dd-MM-yy");
                // The finish date is read back from the formatted start text rather than
                // recomputed, so both boxes use the same "dd-MM-yy" text that the later ParseExact
                // calls expect.
                DateFinishInput.Text = DateTime.ParseExact(DateStartInput.Text, "dd-MM-yy", null).AddDays(6).ToString("dd-MM-yy");

                await LoadSites();
                await PopulateRoles(null);
                await GatherStaff(0, "");

                EventGridView.Opacity = 0;
                EventGridView.IsVisible = true;
                await EventGridView.FadeTo(1, 250);
            }
            catch (Exception ex)
            {
                var logString = "There was an error whilst adding shift (Manage Staff): " + ex.Message;
                new Audit().AuditLog(logString);
            }
        }

        /// <summary>
        /// Only shows the site picker. AddSiteToEventButton_Clicked later reads the chosen site
        /// from SelectedSite.
        /// </summary>
        private async void SiteButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SiteButton_CLicked, ManageStaff");
            }
            catch
            {

            }
            try
            {
                SitePickerView.Opacity = 0;
                SitePickerView.IsVisible = true;
                await SitePickerView.FadeTo(1, 250);
            }
            catch (Exception ex)
            {
                var logString = "There was an error when site button was clicked (Manage Staff): " + ex.Message;
                new Audit().AuditLog(logString);
            }
        }

        /// <summary>
        /// Turns each staged day into ShiftsPerDay unallocated EventItems, copying the site,
        /// location, role, notes, times and range from that day. All items are regrouped for the
        /// event list, and the entry form is reset. Staged days with 0 shifts add nothing.
        /// </summary>
        private async void SingleEventApply_Clicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SingleEventApplyClick, ManageStaff");
            }
            catch
            {

            }
            try
            {
                // itemCount seeds LocalID and is refreshed after each day. With 3 existing items
                // and two days of 2 shifts each, LocalIDs run 3, 4 and then 5, 6.
                int itemCount = MyEventItems.Count();

                foreach (SingleEventItem singleEvent in MySingleEventItem)
                {
                    for (int i = 0; i < singleEvent.ShiftsPerDay; i++)
                    {
                        {
                            EventItem newItem = new EventItem();
                            newItem.Date = singleEvent.Date;
                            newItem.LocationName = singleEvent.LocationName;
                            newItem.Notes = singleEvent.Notes;
                            newItem.RoleID = singleEvent.RoleID;
                            newItem.RoleName = singleEvent.RoleName;
                            newItem.VenueName = singleEvent.VenueName;
                            newItem.VenueID = singleEvent.SiteID;
                            newItem.StartTime = singleEvent.StartTime;
                            newItem.FinishTime = singleEvent.FinishTime;
                            newItem.LocalID = itemCount + i;
                            newItem.StaffName = "Staff";
                            newItem.ShiftStatus = "Unallocated";
                            // Days whose time boxes were never set get "00:00", so no item reaches
                            // the list with an empty or null time.
                            if (singleEvent.StartTime == "" || singleEvent.StartTime == null) { newItem.StartTime = "00:00"; }
                            if (singleEvent.FinishTime == "" || singleEvent.FinishTime == null) { newItem.FinishTime = "00:00"; }
                            newItem.RangeFrom = singleEvent.RangeFrom;
                            newItem.RangeTo = singleEvent.RangeTo;
                            newItem.CoDB = Settings.CoDB;
                            // A non-zero UserID is recorded as creator; when it is 0, StaffID is
                            // used instead.
                            if (Settings.UserID != 0)
                            {
                                newItem.CreatedBy = Settings.UserID;
                            }
                            else
                            {
                                newItem.CreatedBy = Settings.StaffID;
                            }
                            MyEventItems.Add(newItem);
                        }
                    }
                    itemCount = MyEventItems.Count();
                }

                // The group key joins venue, location and role, for example "Venue: Hall - Guard",
                // so shifts with the same three values share one header.
                var grouping =
                MyEventItems.GroupBy(eventContents => eventContents.VenueName + ": " + eventContents.LocationName + " - " + eventContents.RoleName).Select(GroupedEvent => new Grouping<string, EventItem>(GroupedEvent.Key, GroupedEvent));

                GroupedEvent = new System.Collections.ObjectModel.ObservableCollection<Grouping<string, EventItem>>(grouping);

                EventListView.ItemsSource = null;
                EventListView.ItemsSource = GroupedEvent;

                SiteButton.Text = "Site";
                SelectedSite = null;
                ShiftsPerDay.Text = null;
                // The staged days are cleared before the role picker is reset to -1. The resulting
                // SelectedIndexChanged then loops over an empty list and never reads the null
                // SelectedItem.
                MySingleEventItem.Clear();
                EventLocationEntry.Text = null;
                EventRolePicker.SelectedIndex = -1;
                EventNotesEntry.Text = null;
                EventAllStart.Time = new TimeSpan();
                EventAllFin.Time = new TimeSpan();
                await SingleEventView.FadeTo(0, 250);
                SingleEventView.IsVisible = false;
            }
            catch (Exception ex)
            {
                var logString = "There was an error whilst pressing sing event apply button button (Manage Staff): " + ex.Message;
                new Audit().AuditLog(logString);
            }
        }

        /// <summary>
        /// Stages one SingleEventItem per day between the start and finish dates for the chosen
        /// site, after checking that a site is set and confirming an empty or zero shift count. The
        /// staged list is then shown so times, role, location and notes can be set before applying.
        /// </summary>
        private async void AddSiteToEventButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("AddSiteToEventButton, ManageStaff");
            }
            catch
            {

            }
            try
            {
                if (SelectedSite == null || SelectedSite.VenueName == null)
                {
                    await DisplayAlert("No Site Selected", "You have not selected a site. Please use the site button to select a site before adding an event.", "Ok");
                    return;
                }

                // A blank box is written back as "0" after confirmation, so the Convert.ToInt32
                // calls below parse a number.
                if (ShiftsPerDay.Text == "0" || ShiftsPerDay.Text == null || ShiftsPerDay.Text == "")
                {
                    if (!await UserDialogs.Instance.ConfirmAsync("You have not given a number of shifts to populate your event with, are you sure you want 0 shifts for each day of the event?", "Zero Shifts Per Day", "Yes", "No"))
                    {
                        return;
                    }
                    ShiftsPerDay.Text = "0";
                }

                VenueLocationName.Text = SiteButton.Text;


                // One day is added to the finish date so that both ends count. Monday to Sunday
                // gives 7 days, and equal dates give 1.
                TimeSpan Between = DateTime.ParseExact(DateFinishInput.Text, "dd-MM-yy", null).AddDays(1) - DateTime.ParseExact(DateStartInput.Text, "dd-MM-yy", null);
                int CountDays = Between.Days;

                for (int i = 0; i < CountDays; i++)
                {
                    SingleEventItem newItem = new SingleEventItem
                    {
                        Date = DateTime.ParseExact(DateStartInput.Text, "dd-MM-yy", null).AddDays(i),
                        SiteID = SelectedSite.VenueID,
                        VenueName = SelectedSite.VenueName,
                        ShiftsPerDay = Convert.ToInt32(ShiftsPerDay.Text),
                        FullDateStartFin = DateTime.ParseExact(DateStartInput.Text, "dd-MM-yy", null).AddDays(i).ToString("ddd, dd/MM/yy") + ": -",
                        RangeFrom = DateTime.ParseExact(DateStartInput.Text, "dd-MM-yy", null).ToString("yyyy/MM/dd HH:mm"),
                        RangeTo = DateTime.ParseExact(DateFinishInput.Text, "dd-MM-yy", null).ToString("yyyy/MM/dd HH:mm"),
                    };
                    MySingleEventItem.Add(newItem);
                }
                // The cap counts all staged days, including any left from an earlier press, times
                // the shift count plus existing items. For example, 7 days × 20 + 11 = 151 exceeds
                // 150, so staging is cleared and the screen is not shown.
                if (MySingleEventItem.Count * Convert.ToInt32(ShiftsPerDay.Text) + MyEventItems.Count() > 150)
                {
                    MySingleEventItem.Clear();
                    await DisplayAlert("Too Many Shifts", "This functionality is currently capped at 150 shifts. Please reduce the amount of shifts you are adding and try again", "Ok");
                    return;
                }
                SingleEventListView.ItemsSource = MySingleEventItem;
                SingleEventView.Opacity = 0;
                SingleEventView.IsVisible = true;
                await SingleEventView.FadeTo(1, 250);
            }
            catch (Exception ex)
            {
                var logString = "There was an error whilst pressing add to event button (Manage Staff): " + ex.Message;
                new Audit().AuditLog(logString);
            }
        }

        /// <summary>
        /// Copies the location text onto every staged day and sets the header to "Site: Location",
        /// or to the site alone when the box is empty. Days staged after this runs do not get the
        /// value until the box loses focus again.
        /// </summary>
        private void EventLocationEntry_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("EventLocationEntry_Unfocused, ManageStaff");
            }
            catch
            {

            }
            try
            {
                if (EventLocationEntry.Text == "" || EventLocationEntry.Text == null)
                {
                    VenueLocationName.Text = SiteButton.Text;
                }
                else
                {
                    VenueLocationName.Text = SiteButton.Text + ": " + EventLocationEntry.Text;
                }

                foreach (SingleEventItem Event in MySingleEventItem)
                {
                    Event.LocationName = EventLocationEntry.Text;
                }
            }
            catch (Exception ex)
            {
                var logString = "There was an error whilst event location unfocused (Manage Staff): " + ex.Message;
                new Audit().AuditLog(logString);
            }
        }

        /// <summary>
        /// Writes the start and finish pickers onto every staged day as "hh:mm" and rebuilds each
        /// day's label. Both times come from the two shared pickers, so every staged day gets the
        /// same shift hours.
        /// </summary>
        private void EventAllTime_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("EventAllStart_Unfocused, ManageStaff");
            }
            catch
            {

            }
            try
            {
                // The list view is detached while the rows change and attached again afterwards,
                // so it rebinds and shows the new labels.
                SingleEventListView.ItemsSource = null;

                foreach (SingleEventItem Event in MySingleEventItem)
                {
                    var time = EventAllStart.Time;
                    // TimeSpan's default text is "hh:mm:ss", so dropping the last three characters
                    // leaves "hh:mm": 09:30:00 becomes "09:30".
                    Event.StartTime = Convert.ToString(EventAllStart.Time).Substring(0, EventAllStart.Time.ToString().Length - 3);

                    time = EventAllFin.Time;
                    Event.FinishTime = Convert.ToString(EventAllFin.Time).Substring(0, EventAllFin.Time.ToString().Length - 3);
                    Event.FullDateStartFin = Event.Date.ToString("ddd, dd/MM/yy") + ": " + Event.StartTime + "-" + Event.FinishTime;
                }

                SingleEventListView.ItemsSource = MySingleEventItem;
            }
            catch (Exception ex)
            {
                var logString = "There was an error whilst event all start unfocused (Manage Staff): " + ex.Message;
                new Audit().AuditLog(logString);
            }
        }

        /// <summary>
        /// Looks up the chosen role by name in MyRoleItems and copies its ID and name onto every
        /// staged day. If no role has that name, the days keep their previous role.
        /// </summary>
        private void EventRolePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("EventRolePicker_SelectedIndexChanged, ManageStaff");
            }
            catch
            {

            }
            try
            {
                foreach (SingleEventItem Event in MySingleEventItem)
                {
                    foreach (Roles role in MyRoleItems)
                    {
                        if (EventRolePicker.SelectedItem.ToString() == role.RoleName)
                        {
                            Event.RoleID = role.ID;
                            Event.RoleName = role.RoleName;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var logString = "There was an error whilst event role picker selected index changed (Manage Staff): " + ex.Message;
                new Audit().AuditLog(logString);
            }
        }

        /// <summary>
        /// Copies the notes text onto every staged day, including null when the box is empty.
        /// </summary>
        private void EventNotesEntry_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("EventNotesEntry_Unfocused, ManageStaff");
            }
            catch
            {

            }
            try
            {
                foreach (SingleEventItem Event in MySingleEventItem)
                {
                    Event.Notes = EventNotesEntry.Text;
                }
            }
            catch (Exception ex)
            {
                var logString = "There was an error whilst event notes entry unfocused (Manage Staff): " + ex.Message;
                new Audit().AuditLog(logString);
            }
        }
    }
}
