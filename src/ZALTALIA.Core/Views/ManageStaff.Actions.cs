/*
 * Carries out the shift actions offered by the page's menus, mostly by collecting input through
 * dialogs, overlays or time pickers and then handing a request body to PostShiftChange.
 * PostShiftChange posts the body, writes an audit entry, shows the outcome and reloads the shift
 * list. Notify, TransferShift and ViewEditNotes run in two steps: each stores the shift id in
 * Settings.StaffShiftID and shows an overlay, and the overlay's save handler or venue list reads
 * that id back. The read-only views (tasks, photos, track, last location, welfare) fetch JSON,
 * fill a collection or the map's pins, and fade a frame in from opacity 0.
 * UpdateWelfareNotification arms a one-shot timer, and the WelfareTimerRunning flag keeps at most
 * one timer pending.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using ZALTALIA.Core.Helpers;
using TimePicker = ZALTALIA.Core.Controls.TimePicker;
using TimePickerConfig = ZALTALIA.Core.Controls.TimePickerConfig;

namespace ZALTALIA.Core
{
    // The shift actions the menus of the page call
    public partial class ManageStaff : ContentPage
    {
        // Posts a change, tells the outcome and reloads the shifts
        async Task<bool> PostShiftChange(string url, object body, string loadingText, string successTitle, string successMessage)
        {
            // The dialog is created before the try so that both the success path and the catch can
            // hide it. loadingText is also reused inside the audit text when a failure happens.
            IProgressDialog Loading = UserDialogs.Instance.Loading(loadingText, null, null, true);
            try
            {
                // The body is serialized with Json.NET as it is, so anonymous objects, typed
                // request classes and the whole MyEventItems collection all go through this one
                // call.
                var response = await LetsGetData.PostDataAuth(url, JsonConvert.SerializeObject(body));
                // The spinner is hidden before any alert so that it never covers the alert.
                Loading.Hide();

                // Only a success status counts. The audit line joins the signed-in user's first
                // and last name with the success message, e.g. "Jo Bloggs: Shift 12 has been
                // reset.".
                if (response.IsSuccessStatusCode)
                {
                    new Audit().AuditLog(Settings.FirstName + " " + Settings.LastName + ": " + successMessage);
                    await DisplayAlert(successTitle, successMessage, "Ok");
                    // The shifts reload only after the user dismisses the alert. Returning true
                    // lets a caller such as EventConfirmButton_Clicked clear its own state.
                    await GetShifts();
                    return true;
                }
                // A non-success status shows a generic failure and falls through to return false
                // with no audit entry.
                await DisplayAlert("Failure", "An error has occurred and your request has not been executed. Please try again later.", "Ok");
            }
            catch (Exception ex)
            {
                // This catch handles exceptions from the post, the alerts or GetShifts. An
                // exception thrown in GetShifts after the success alert therefore also ends in
                // false.
                Loading.Hide();
                new Audit().AuditLog("There was an error whilst " + loadingText + " (Manage Staff): " + ex.Message);
                await DisplayAlert("Error", "An error has occurred when processing your request. Please try again later.", "Ok");
            }
            return false;
        }

        #region Notify / confirm / chase

        /// <summary>
        /// NotifySave_Clicked reads the shift id back from Settings. Opacity is set to 0 before the
        /// overlay is made visible so the fade starts from transparent.
        /// </summary>
        public async Task Notify(ListItems shift)
        {
            Settings.StaffShiftID = shift.RotaShiftID;
            NotifyStackLayout.Opacity = 0;
            NotifyStackLayout.IsVisible = true;
            await NotifyStackLayout.FadeTo(1, 250);
        }

        /// <summary>
        /// The overlay fades out before the request is sent. The four switches choose the channels,
        /// and UserID is the signed-in staff member.
        /// </summary>
        private async void NotifySave_Clicked(object sender, EventArgs e)
        {
            await NotifyStackLayout.FadeTo(0, 250);
            NotifyStackLayout.IsVisible = false;

            // RotaShiftID comes from the id Notify stored, not from a parameter.
            await PostShiftChange("https://api.rota.example/api/rota/NotifyStaff", new
            {
                CoDB = Settings.CoDB,
                RotaShiftID = Settings.StaffShiftID,
                App = AppSwitch.IsToggled,
                Call = CallSwitch.IsToggled,
                SMS = SMSSwitch.IsToggled,
                Email = EmailSwitch.IsToggled,
                UserID = Settings.StaffID
            }, "Notifying Staff", "Staff Notified", "Shift " + Settings.StaffShiftID + " has been sent to the staff member.");
        }

        /// <summary>
        /// Response is a page field set elsewhere. The exact value "Decline" takes the decline
        /// path, and any other value confirms.
        /// </summary>
        public async Task ConfirmDecline(ListItems shift)
        {
            var booking = new Booking
            {
                CoDB = Settings.CoDB,
                ShiftID = shift.RotaShiftID,
                AdminStaffID = Settings.StaffID
            };

            if (Response == "Decline")
            {
                // Cancelling the prompt sends no request. An empty reason is accepted.
                PromptResult DeclinePrompt = await UserDialogs.Instance.PromptAsync("Please enter reason for declining shift", "Decline shift", "Confirm", "Cancel", "Reason for decline");
                if (!DeclinePrompt.Ok)
                {
                    return;
                }
                // BookingFlag 1 means decline and 0 means confirm. For example, StaffID 42 with
                // the reason "ill" gives the note "Staff member: 42, Decline reason: ill".
                // Confirmations carry no note.
                booking.BookingFlag = 1;
                booking.Notes = "Staff member: " + Settings.StaffID.ToString() + ", " + "Decline reason: " + DeclinePrompt.Text;
            }
            else
            {
                booking.BookingFlag = 0;
            }

            // The loading text, title and message are all chosen with the same Response check as
            // the flag.
            await PostShiftChange("https://api.rota.example/api/rota/PostConfirm", booking, Response == "Decline" ? "Declining shift." : "Confirming shift.",
                "Shift " + (Response == "Decline" ? "Declined" : "Confirmed"), "Shift " + shift.RotaShiftID + " for " + shift.FullName + " has been " + (Response == "Decline" ? "declined." : "confirmed."));
        }

        public async Task ChaseStaff(long RotaShiftID, string StaffName, string VenueName)
        {
            // The result is the tapped button's text, "Cancel", or null when the sheet is
            // dismissed.
            var method = await UserDialogs.Instance.ActionSheetAsync("Chase " + StaffName + " - " + VenueName, "Cancel", null, null, "App Notification", "SMS", "Call");
            if (method == "Cancel" || method == null)
            {
                return;
            }

            // The channel is coded as 1 for "App Notification", 2 for "SMS" and 3 for anything
            // else, which can only be "Call" here.
            await PostShiftChange("https://api.rota.example/api/rota/ChaseStaff", new Utils.ChaseStaff
            {
                CoDB = Settings.CoDB,
                RotaShiftID = RotaShiftID,
                Method = method == "App Notification" ? 1 : method == "SMS" ? 2 : 3,
                UserID = Settings.StaffID
            }, "Chasing Staff", "Staff Chased", StaffName + " has been chased for shift " + RotaShiftID + " at " + VenueName + ".");
        }

        /// <summary>
        /// This only stores the chosen option's text in ResponseTwo, which may be "Cancel" or null.
        /// Whoever awaits this reads ResponseTwo afterwards and acts on it.
        /// </summary>
        public async Task SuperAdminCall(ListItems shift, string[] strings)
        {
            ResponseTwo = await UserDialogs.Instance.ActionSheetAsync(shift.FullName + " - " + shift.RoleName + " - " + shift.VenueName, "Cancel", null, null, strings);
        }

        #endregion

        #region View/Alter Shift

        /// <summary>
        /// Nothing is sent unless the user confirms. The request carries both the shift's StaffID
        /// and the signed-in user as UserID.
        /// </summary>
        public async Task ResetShift(ListItems shift)
        {
            if (!await UserDialogs.Instance.ConfirmAsync("Reset shift " + shift.RotaShiftID + " at " + shift.VenueName + "?", "Reset Shift", "Confirm", "Cancel"))
            {
                return;
            }

            await PostShiftChange("https://api.rota.example/api/rota/ResetShift/", new ReinstateRotaShift
            {
                CoDB = Settings.CoDB,
                ShiftID = shift.RotaShiftID,
                UserID = Settings.StaffID,
                StaffID = shift.StaffID
            }, "Resetting Shift", "Shift Reset", "Shift " + shift.RotaShiftID + " at " + shift.VenueName + " has been reset.");
        }

        public async Task AlterShiftTimes(ListItems shift)
        {
            // The single-shift and bulk paths share ChangeShiftTimes and differ only in the
            // BulkUpdate flag.
            await ChangeShiftTimes(shift, false);
        }

        public async Task BulkAlterShiftTimes(ListItems shift, int NoOfShifts)
        {
            // The same picker flow runs with BulkUpdate set to true.
            await ChangeShiftTimes(shift, true);
        }

        async Task ChangeShiftTimes(ListItems shift, bool BulkUpdate)
        {
            // Each picker is seeded with the shift's current time of day. Cancelling either picker
            // abandons the change.
            TimePicker start = new TimePicker(new TimePickerConfig { HeaderText = "Start Time", SelectedTime = shift.ShiftStart.TimeOfDay });
            await start.ShowAsync();
            if (!start.Ok)
            {
                return;
            }

            TimePicker finish = new TimePicker(new TimePickerConfig { HeaderText = "Finish Time", SelectedTime = shift.ShiftFinish.TimeOfDay });
            await finish.ShowAsync();
            if (!finish.Ok)
            {
                return;
            }

            // Both new times are anchored to the start date. A finish at or before the start rolls
            // to the next day: for example, 22:00 and 06:00 on the 3rd give the 3rd 22:00 to the
            // 4th 06:00. Equal times give a 24-hour shift.
            DateTime NewStart = shift.ShiftStart.Date + start.SelectedTime;
            DateTime NewFinish = shift.ShiftStart.Date + finish.SelectedTime;
            if (NewFinish <= NewStart)
            {
                NewFinish = NewFinish.AddDays(1);
            }

            // The original and altered times are both sent as "yyyy-MM-dd HH:mm:ss" strings. The
            // success text names the venue for a bulk change and the shift id otherwise.
            await PostShiftChange("https://api.rota.example/api/rota/AlterShiftTimes", new Utils.AlterShiftTimes
            {
                CoDB = Settings.CoDB,
                ShiftID = shift.RotaShiftID,
                StaffID = shift.StaffID,
                VenueID = shift.SiteID,
                VenueName = shift.VenueName,
                FullName = shift.FullName,
                ShiftStart = shift.ShiftStart.ToString("yyyy-MM-dd HH:mm:ss"),
                ShiftFinish = shift.ShiftFinish.ToString("yyyy-MM-dd HH:mm:ss"),
                AlteredShiftStart = NewStart.ToString("yyyy-MM-dd HH:mm:ss"),
                AlteredShiftFinish = NewFinish.ToString("yyyy-MM-dd HH:mm:ss"),
                BulkUpdate = BulkUpdate,
                BrowserVersion = Settings.BrowserVersion
            }, "Altering Shift Times", "Shift Times Altered", (BulkUpdate ? "The shifts at " + shift.VenueName : "Shift " + shift.RotaShiftID) + " now run " + NewStart.ToString("HH:mm") + "-" + NewFinish.ToString("HH:mm") + ".");
        }

        public async Task TransferShift(ListItems shift)
        {
            // MoveOrAdd 1 puts the shared AddShiftView into move mode. The shift id is kept in
            // Settings for VenueListView_ItemSelected.
            MoveOrAdd = 1;
            Settings.StaffShiftID = shift.RotaShiftID;
            // LoadSites refills MySites before it is bound here. The same collection also backs
            // SiteListView.
            await LoadSites();
            VenueListView.ItemsSource = MySites;
            AddShiftView.Opacity = 0;
            AddShiftView.IsVisible = true;
            await AddShiftView.FadeTo(1, 250);
        }

        private async void VenueListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // ItemSelected fires again when the selection is reset to null, and the null check
            // absorbs that second call.
            var venue = e.SelectedItem as FindVenue;
            if (venue == null)
            {
                return;
            }
            // Clearing the selection lets the same venue be picked again later.
            VenueListView.SelectedItem = null;

            // Declining the confirmation leaves the overlay open for another pick.
            if (!await UserDialogs.Instance.ConfirmAsync("Move shift " + Settings.StaffShiftID + " to " + venue.VenueName + "?", "Move Shift", "Confirm", "Cancel"))
            {
                return;
            }

            await AddShiftView.FadeTo(0, 250);
            AddShiftView.IsVisible = false;

            await PostShiftChange("https://api.rota.example/api/rota/MoveShift", new MoveShift
            {
                CoDB = Settings.CoDB,
                ShiftID = Settings.StaffShiftID,
                VenueID = venue.VenueID
            }, "Moving Shift", "Shift Moved", "Shift " + Settings.StaffShiftID + " has been moved to " + venue.VenueName + ".");
        }

        public async Task AllocateNewStaff(long RotaShiftID, string VenueName, string RoleName)
        {
            // The other overlays are hidden so that only the allocation view is on screen.
            AddShiftView.IsVisible = false;
            NotesStackLayout.IsVisible = false;
            NotifyStackLayout.IsVisible = false;

            // Roles load first so the shift's current role can be preselected before the staff
            // list is gathered.
            await PopulateRoles(RoleName);
            RolePicker.IsVisible = true;

            AllocateStaffView.Opacity = 0;
            AllocateStaffView.IsVisible = true;
            await AllocateStaffView.FadeTo(1, 250);
            await GatherStaff(RotaShiftID, VenueName);
        }

        // A staff member picked from StaffListView for the shift in hand
        async Task AllocateStaff(ListItems staff)
        {
            // The picked item carries its own shift id. The role sent is whatever RolePicker
            // shows, or null when nothing is selected.
            if (!await UserDialogs.Instance.ConfirmAsync(staff.StaffName, "Allocate staff member?", "Confirm", "Cancel"))
            {
                return;
            }

            await PostShiftChange("https://app.example/api/staff/ReplaceStaff/", new AllocatStaff
            {
                CoDB = Settings.CoDB,
                ShiftID = staff.RotaShiftID,
                StaffID = staff.StaffID,
                UserID = Settings.StaffID,
                Role = RolePicker.SelectedItem as string
            }, "Allocating Staff", "Staff Allocated", staff.StaffName + " has been allocated to shift " + staff.RotaShiftID + ".");
        }

        public async Task GetTasksForRotaShift(ListItems shift)
        {
            // MyTasksToDo is cleared inside the try, so a failed load leaves it empty rather than
            // showing the previous shift's tasks.
            IProgressDialog Loading = UserDialogs.Instance.Loading("Loading Tasks", null, null, true);
            try
            {
                MyTasksToDo.Clear();
                var response = await LetsGetData.GetDataAuth("https://api.example/app/Tasking/TasksToDoForShift/" + Settings.CoDB + "/" + shift.RotaShiftID);
                var result = response.Content.ReadAsStringAsync().Result;
                Loading.Hide();

                if (!response.IsSuccessStatusCode)
                {
                    await DisplayAlert("Alert", "There was an error and the gathering of task data has failed. Please try again later.", "Ok");
                    return;
                }
                // Only the literal "[]" counts as no tasks. Any other empty form parses to zero
                // items and shows an empty grid.
                if (result == "[]")
                {
                    await DisplayAlert("Alert", "There are no tasks to do for this shift.", "Ok");
                    return;
                }

                // Children<JObject> skips array elements that are not objects. Each object is
                // mapped with ToObject.
                foreach (JObject task in JArray.Parse(result).Children<JObject>())
                {
                    MyTasksToDo.Add(task.ToObject<TasksToDo>());
                }
                TasksToDoListView.ItemsSource = MyTasksToDo;
                TasksToDoGrid.Opacity = 0;
                TasksToDoGrid.IsVisible = true;
                await TasksToDoGrid.FadeTo(1, 250);
            }
            catch (Exception ex)
            {
                Loading.Hide();
                new Audit().AuditLog("There was an error whilst gathering tasks (Manage Staff): " + ex.Message);
            }
        }

        public async Task ViewEditNotes(ListItems shift)
        {
            // The id is stored for NotesSave_Clicked. Both editors are prefilled with the current
            // operational and account notes, so saving unchanged text resends them.
            Settings.StaffShiftID = shift.RotaShiftID;
            NotesTitle.Text = "Notes: " + shift.VenueName;
            operationalInput.Text = shift.ShiftNotes;
            accountInput.Text = shift.AccountNotes;
            NotesStackLayout.Opacity = 0;
            NotesStackLayout.IsVisible = true;
            await NotesStackLayout.FadeTo(1, 250);
        }

        private async void NotesSave_Clicked(object sender, EventArgs e)
        {
            // The overlay closes before the post. Both note texts are sent together under the
            // stored shift id.
            await NotesStackLayout.FadeTo(0, 250);
            NotesStackLayout.IsVisible = false;

            await PostShiftChange("https://api.rota.example/api/rota/EditNotes", new EditNotes
            {
                CoDB = Settings.CoDB,
                ShiftID = Settings.StaffShiftID,
                Notes = operationalInput.Text,
                AccountNotes = accountInput.Text
            }, "Saving Notes", "Notes Saved", "The notes of shift " + Settings.StaffShiftID + " have been saved.");
        }

        public async Task ViewPhotos(ListItems shift)
        {
            IProgressDialog Loading = UserDialogs.Instance.Loading("Loading Photos", null, null, true);
            try
            {
                var response = await LetsGetData.GetDataAuth("https://api.rota.example/api/rota/BookOnOffPhotos/" + Settings.CoDB + "/" + shift.RotaShiftID);
                var result = response.Content.ReadAsStringAsync().Result;
                Loading.Hide();

                // The response is a single object rather than an array. A failed status becomes
                // null and shares the "no photos" alert.
                var photo = response.IsSuccessStatusCode ? JsonConvert.DeserializeObject<NewPhoto>(result) : null;
                if (photo == null || (string.IsNullOrEmpty(photo.BookOnURI) && string.IsNullOrEmpty(photo.BookOffURI)))
                {
                    await DisplayAlert("Alert", "There are no book on or off photos for this shift.", "Ok");
                    return;
                }

                PhotoLabel.Text = shift.FullName + " - " + shift.VenueName;
                // Each image is set on its own, and an empty URI clears it so a previous shift's
                // photo does not linger. A malformed URI makes new Uri throw, which the catch
                // below handles.
                BookOnURI.Source = string.IsNullOrEmpty(photo.BookOnURI) ? null : ImageSource.FromUri(new Uri(photo.BookOnURI));
                BookOffURI.Source = string.IsNullOrEmpty(photo.BookOffURI) ? null : ImageSource.FromUri(new Uri(photo.BookOffURI));
                PhotoFrame.Opacity = 0;
                PhotoFrame.IsVisible = true;
                await PhotoFrame.FadeTo(1, 250);
            }
            catch (Exception ex)
            {
                Loading.Hide();
                new Audit().AuditLog("There was an error whilst gathering photos (Manage Staff): " + ex.Message);
            }
        }

        public async Task ViewTrackData(ListItems shift)
        {
            IProgressDialog Loading = UserDialogs.Instance.Loading("Loading Track", null, null, true);
            try
            {
                var response = await LetsGetData.GetDataAuth("https://api.rota.example/api/rota/TrackData/" + Settings.CoDB + "/" + shift.RotaShiftID);
                var result = response.Content.ReadAsStringAsync().Result;
                Loading.Hide();

                // A failed status and an empty array show the same "no track data" alert.
                if (!response.IsSuccessStatusCode || result == "[]")
                {
                    await DisplayAlert("Alert", "There is no track data for this shift.", "Ok");
                    return;
                }

                // Pins are cleared so earlier tracks or locations are not mixed in. Each track
                // point becomes a pin labelled with its PosDateTime.
                myMap.Pins.Clear();
                foreach (JObject point in JArray.Parse(result).Children<JObject>())
                {
                    var track = point.ToObject<TrackData>();
                    myMap.Pins.Add(new Pin { Label = track.PosDateTime, Position = new Position(track.Latitude, track.Longitude) });
                }
                // ShowMap centres on the last pin added, which is the last point in the returned
                // array.
                await ShowMap(shift.FullName + " - Track");
            }
            catch (Exception ex)
            {
                Loading.Hide();
                new Audit().AuditLog("There was an error whilst gathering track data (Manage Staff): " + ex.Message);
            }
        }

        public async Task ViewLastStaffLocation(ListItems shift)
        {
            // A latitude and longitude of exactly 0,0 are treated as no known location.
            if (shift.LastLat == 0 && shift.LastLong == 0)
            {
                await DisplayAlert("Alert", "There is no known location for " + shift.FullName + ".", "Ok");
                return;
            }

            myMap.Pins.Clear();
            myMap.Pins.Add(new Pin { Label = shift.FullName, Position = new Position(shift.LastLat, shift.LastLong) });
            await ShowMap(shift.FullName + " - Latest Location");
        }

        async Task ShowMap(string title)
        {
            MapLabel.Text = title;
            // Pins.Last() throws on an empty collection. ViewLastStaffLocation always adds a pin
            // first, and ViewTrackData adds one per returned point. The region is a one-mile
            // radius around that pin.
            var last = myMap.Pins.Last();
            myMap.MoveToRegion(MapSpan.FromCenterAndRadius(last.Position, Distance.FromMiles(1)));
            MapFrame.Opacity = 0;
            MapFrame.IsVisible = true;
            await MapFrame.FadeTo(1, 250);
        }

        #endregion

        #region Check calls

        public async Task DisableCheckCalls(ListItems shift)
        {
            // A non-null number skips the prompt in SetCheckCallNo and is sent as it is.
            await SetCheckCallNo(shift.RotaShiftID, "0712345678");
        }

        public async Task SetCheckCallNo(long RotaShiftID, string Number)
        {
            // Only a null number prompts the user. An empty entry is still sent.
            if (Number == null)
            {
                PromptResult NumberPrompt = await UserDialogs.Instance.PromptAsync("Please enter the check call number", "Set Check Call No", "Confirm", "Cancel", "Number", InputType.Phone);
                if (!NumberPrompt.Ok)
                {
                    return;
                }
                Number = NumberPrompt.Text;
            }

            await PostShiftChange("https://api.rota.example/api/rota/SetCheckCallNo", new CheckCalls
            {
                CoDB = Settings.CoDB,
                RotaShiftID = RotaShiftID,
                MobNo = Number,
                UserID = Settings.StaffID
            }, "Updating Check Calls", "Check Calls Updated", "The check call number of shift " + RotaShiftID + " is now " + Number + ".");
        }

        #endregion

        #region Sites, roles and event shifts

        public async Task LoadSites()
        {
            IProgressDialog Loading = UserDialogs.Instance.Loading("Loading Sites", null, null, true);
            try
            {
                MySites.Clear();
                // The window runs from local midnight today to 31 days later, both as Unix seconds
                // taken through the local offset.
                long RangeFrom = new DateTimeOffset(DateTime.Today).ToUnixTimeSeconds();
                long RangeTo = new DateTimeOffset(DateTime.Today.AddDays(31)).ToUnixTimeSeconds();

                var response = await LetsGetData.GetDataAuth($"https://api.example/app/venue/FindVenues/{Settings.CoDB}/{RangeFrom}/{RangeTo}");
                var result = response.Content.ReadAsStringAsync().Result;

                // A failed status leaves MySites empty with no alert, but the empty list is still
                // bound.
                if (response.IsSuccessStatusCode)
                {
                    foreach (JObject site in JArray.Parse(result).Children<JObject>())
                    {
                        MySites.Add(site.ToObject<FindVenue>());
                    }
                }
                SiteListView.ItemsSource = MySites;
                Loading.Hide();
            }
            catch (Exception ex)
            {
                Loading.Hide();
                new Audit().AuditLog("There was an error whilst gathering sites (Manage Staff): " + ex.Message);
            }
        }

        public async Task PopulateRoles(string RoleName)
        {
            try
            {
                // All three role collections are cleared first. Role names are added in the same
                // order to both pickers, so a picker index matches MyRoleItems.
                MyRoleItems.Clear();
                EventRolePicker.Items.Clear();
                RolePicker.Items.Clear();

                var response = await LetsGetData.GetDataAuth("https://www.dorreria.example/dorreria/staff/Roles/" + Settings.CoDB);
                var result = response.Content.ReadAsStringAsync().Result;

                if (response.IsSuccessStatusCode)
                {
                    foreach (JObject role in JArray.Parse(result).Children<JObject>())
                    {
                        var Role = role.ToObject<Roles>();
                        MyRoleItems.Add(Role);
                        EventRolePicker.Items.Add(Role.RoleName);
                        RolePicker.Items.Add(Role.RoleName);
                    }
                }
                // A null RoleName clears the selection. A name not in the list gives IndexOf -1,
                // which also means no selection.
                RolePicker.SelectedIndex = RoleName == null ? -1 : RolePicker.Items.IndexOf(RoleName);
            }
            catch (Exception ex)
            {
                // This method shows no loading dialog or alert, so failures are only audited.
                new Audit().AuditLog("There was an error whilst gathering roles (Manage Staff): " + ex.Message);
            }
        }

        private async void EventConfirmButton_Clicked(object sender, EventArgs e)
        {
            // An empty event is refused before any request is made.
            if (MyEventItems.Count == 0)
            {
                await DisplayAlert("No Shifts", "There are no shifts in this event. Please add a site with the + button first.", "Ok");
                return;
            }

            // The whole MyEventItems list is posted as the body. The cancel handler is reused to
            // clear and hide the view only when the post succeeds.
            if (await PostShiftChange("https://api.rota.example/api/rota/AddEventShifts", MyEventItems, "Adding Shifts", "Shifts Added", MyEventItems.Count + " shifts have been added."))
            {
                EventCancelButton_Clicked(sender, e);
            }
        }

        private async void EventCancelButton_Clicked(object sender, EventArgs e)
        {
            // The items, their grouping and the list binding are all cleared so the next event
            // starts empty.
            MyEventItems.Clear();
            GroupedEvent.Clear();
            EventListView.ItemsSource = null;
            await EventGridView.FadeTo(0, 250);
            EventGridView.IsVisible = false;
        }

        #endregion

        #region Welfare

        public async Task LoadStaffWelfareReport(ListItems shift)
        {
            IProgressDialog Loading = UserDialogs.Instance.Loading("Loading Welfare", null, null, true);
            try
            {
                var response = await LetsGetData.GetDataAuth("https://api.occurrencehub.example/portal/message/StaffWelfareReport/" + Settings.CoDB + "/" + shift.RotaShiftID);
                var result = response.Content.ReadAsStringAsync().Result;
                Loading.Hide();

                // A fresh collection is built on each call. A failed status or "[]" leaves it
                // empty and shows the empty-state label instead.
                var Report = new System.Collections.ObjectModel.ObservableCollection<StaffWelfareReport>();
                if (response.IsSuccessStatusCode && result != "[]")
                {
                    foreach (JObject alert in JArray.Parse(result).Children<JObject>())
                    {
                        Report.Add(alert.ToObject<StaffWelfareReport>());
                    }
                }

                NotificationsTitle.Text = "Welfare: " + shift.FullName;
                // WelfareListView is hidden so that the shared frame shows only this staff
                // member's report.
                WelfareListView.IsVisible = false;
                StaffWelfareListView.ItemsSource = Report;
                StaffWelfareListView.IsVisible = Report.Count != 0;
                NoNotificationsLabel.IsVisible = Report.Count == 0;
                WelfareFrame.Opacity = 0;
                WelfareFrame.IsVisible = true;
                await WelfareFrame.FadeTo(1, 250);
            }
            catch (Exception ex)
            {
                Loading.Hide();
                new Audit().AuditLog("There was an error whilst gathering the welfare report (Manage Staff): " + ex.Message);
            }
        }

        // Checks the welfare notifications again in a minute while the page is shown
        Task UpdateWelfareNotification()
        {
            // CheckForWelfare and WelfareTimerRunning together allow only one pending timer. The
            // callback clears the flag before checking, so a later call can arm a new timer.
            if (CheckForWelfare && !WelfareTimerRunning)
            {
                WelfareTimerRunning = true;
                Device.StartTimer(TimeSpan.FromMinutes(1), () =>
                {
                    WelfareTimerRunning = false;
                    if (CheckForWelfare)
                    {
                        // The check runs fire-and-forget on each tick. Returning false stops the
                        // timer after a single firing.
                        _ = CheckForWelfareNotifications();
                    }
                    return false;
                });
            }
            // This returns immediately; the actual check happens when the timer fires.
            return Task.CompletedTask;
        }

        #endregion
    }
}
