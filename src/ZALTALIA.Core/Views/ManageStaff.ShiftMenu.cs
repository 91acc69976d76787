/*
 * Runs the shift list on the staff management page. Two search handlers rebuild list sources by
 * filtering in-memory collections, and OnItemSelected drives a two-level action-sheet menu for a
 * tapped shift. The first menu's choice goes into Response and the second's into ResponseTwo; both
 * page fields are reset on each tap, and a preset RowAction can replace the first menu entirely.
 * Choices dispatch to helpers such as PerminantlyDeleteShift and BookOnOff, which post JSON
 * through LetsGetData.PostDataAuth, write an Audit entry, show an alert and then call GetShifts to
 * reload the list. Permission flags in Core.Helpers.Settings decide which menu entries appear.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ZALTALIA.Core.Controls;
using ZALTALIA.Core.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;

namespace ZALTALIA.Core
{
    public partial class ManageStaff : ContentPage
    {
        /// <summary>
        /// Filters MyItems by a case-insensitive substring match and regroups the hits by Date for
        /// the list. The fields are joined without separators, so a match can span two of them: a
        /// FullName ending in "an" followed by a VenueName starting "Dock" matches the search
        /// "andock".
        /// </summary>
        public void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SearchBar_OnTextChanged, ManageStaff"); } catch { }
            List<ListItems> Results = new List<ListItems>();
            foreach (var item in MyItems)
            {
                {
                    // A null NewTextValue matches nothing, so the list becomes empty rather than
                    // showing everything.
                    if (e.NewTextValue != null && (item.FullName + item.VenueName + item.Date).ToLower().Contains(e.NewTextValue.ToLower()))
                    {
                        Results.Add(item);
                    }
                }
            }
            // GroupBy keeps groups in the order their first item appears in Results, so date
            // groups follow MyItems' order and are not sorted here.
            var groupedShifts = new ObservableCollection<Grouping<object, ListItems>>(Results.GroupBy(
            shiftContents =>
            {
                return shiftContents.Date;
            }).Select(
            offerGroup =>
            {
                return new Grouping<object, ListItems>(offerGroup.Key, offerGroup);
            }).ToList());

            // Each keystroke replaces the whole list source. This handler does not touch
            // GroupedShifts, so the counts in OnItemSelected still use the full set.
            listView.ItemsSource = groupedShifts;
        }
        /// <summary>
        /// Applies the same filtering to historical occurrences, matching across StaffName,
        /// VenueName, FormDescription and FormTitle joined together. Null text yields an empty
        /// list, and any exception leaves the previous ItemsSource in place.
        /// </summary>
        public void OccurrenceSearch_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OccurrenceSearch_OnTextChanged, ManageStaff"); } catch { }
            try
            {
                HistoricalOccurrencesListView.ItemsSource = HistoricalOccurrences.Where(i => e.NewTextValue != null && (i.StaffName + i.VenueName + i.FormDescription + i.FormTitle).ToLower().Contains(e.NewTextValue.ToLower())).ToList();
            }
            catch { }


        }
        /// <summary>
        /// Runs when a shift row is tapped. It counts the shifts that match the tapped one and
        /// stores its id and venue in Settings. It then shows a first action sheet chosen by
        /// shift.Option and the user's permissions, and either acts directly or shows a second
        /// sheet whose choice is dispatched by exact label. Errors are written to the audit log
        /// only, with no alert to the user.
        /// </summary>
        public async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnItemSelected, ManageStaff"); } catch { }

            try
            {
                // NoOfShifts counts each entry in GroupedShifts with the same VenueName,
                // ShiftStart and ShiftFinish as the tapped shift. With three identical shifts at
                // one venue it ends at 3, and that number is built into the bulk-alter label and
                // checked again later.
                NoOfShifts = 0;

                // Clearing SelectedItem at the end raises this event again with a null item, and
                // that second event returns here.
                if (e.SelectedItem == null)
                {
                    return;
                }
                var shift = ((ListView)sender).SelectedItem as ListItems;
                foreach (var p in GroupedShifts)
                {
                    foreach (var mp in p)
                    {
                        if (mp.VenueName == shift.VenueName && mp.ShiftStart == shift.ShiftStart && mp.ShiftFinish == shift.ShiftFinish)
                        {
                            NoOfShifts++;
                        }
                    }
                }

                // These are stored before any menu appears, so Settings holds the tapped shift's
                // id and venue even if the user then cancels.
                Core.Helpers.Settings.StaffShiftID = shift.RotaShiftID;
                Core.Helpers.Settings.StaffVenueName = shift.VenueName;
                // Both responses are reset so that a choice left over from an earlier tap cannot
                // trigger an action for this shift.
                Response = "";
                ResponseTwo = "";
                // Unknown network access counts as online, so the menus still appear when the
                // platform cannot tell.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.Unknown)
                {
                    
                    ignoremargin = 1;
                    
                    // When RowAction is set, the switch runs on an empty string, which matches no
                    // case, so no first menu is shown and RowAction becomes the response below. An
                    // Option value other than on, off, confirm, notify or view also shows nothing,
                    // leaving Response empty so no action runs.
                    switch (RowAction == null ? shift.Option : "")
                    {
                        case "on":
                            // Only users with CanManageRota get the Book On and Decline entries;
                            // everyone else sees the shared view list.
                            if (Core.Helpers.Settings.CanManageRota)
                            {
                                var ActionSheetResponse = await UserDialogs.Instance.ActionSheetAsync(shift.FullName + " - " + shift.RoleName + " - " + shift.VenueName, "Cancel", null, null, "Book On", "Decline", "View/Alter Shift", "View/Alter Check Calls", "Welfare", "Occurrences", "Make A Call", "Chase");
                                Response = ActionSheetResponse;
                            }
                            else
                            {
                                var ActionSheetResponse = await UserDialogs.Instance.ActionSheetAsync(shift.FullName + " - " + shift.RoleName + " - " + shift.VenueName, "Cancel", null, null, "View/Alter Shift", "View/Alter Check Calls", "Welfare", "Occurrences", "Make A Call", "Chase");
                                Response = ActionSheetResponse;
                            }
                            break;

                        case "off":
                            if (Core.Helpers.Settings.CanManageRota)
                            {
                                var ActionSheetResponse = await UserDialogs.Instance.ActionSheetAsync(shift.FullName + " - " + shift.RoleName + " - " + shift.VenueName, "Cancel", null, null, "Book Off", "View/Alter Shift", "View/Alter Check Calls", "Welfare", "Occurrences", "Make A Call", "Chase");
                                Response = ActionSheetResponse;
                            }
                            else
                            {
                                var ActionSheetResponse = await UserDialogs.Instance.ActionSheetAsync(shift.FullName + " - " + shift.RoleName + " - " + shift.VenueName, "Cancel", null, null, "View/Alter Shift", "View/Alter Check Calls", "Welfare", "Occurrences", "Make A Call", "Chase");
                                Response = ActionSheetResponse;
                            }
                            break;

                        case "confirm":
                            if (Core.Helpers.Settings.CanManageRota)
                            {
                                var ActionSheetResponse = await UserDialogs.Instance.ActionSheetAsync(shift.FullName + " - " + shift.RoleName + " - " + shift.VenueName, "Cancel", null, null, "Confirm", "Decline", "View/Alter Shift", "View/Alter Check Calls", "Welfare", "Occurrences", "Make A Call", "Chase");
                                Response = ActionSheetResponse;
                            }
                            else
                            {
                                var ActionSheetResponse = await UserDialogs.Instance.ActionSheetAsync(shift.FullName + " - " + shift.RoleName + " - " + shift.VenueName, "Cancel", null, null, "View/Alter Shift", "View/Alter Check Calls", "Welfare", "Occurrences", "Make A Call", "Chase");
                                Response = ActionSheetResponse;
                            }
                            break;

                        case "notify":
                            // The Notify, Confirm and Decline entries need both an assigned staff
                            // member (StaffID not 0) and the CanNotifyStaff permission.
                            if (shift.StaffID != 0 && Core.Helpers.Settings.CanNotifyStaff)
                            { 

                            var ActionSheetResponse = await UserDialogs.Instance.ActionSheetAsync(shift.FullName + " - " + shift.RoleName + " - " + shift.VenueName, "Cancel", null, null, "Notify", "Confirm", "Decline", "View/Alter Shift", "View/Alter Check Calls", "Welfare", "Occurrences", "Make A Call", "Chase");
                            Response = ActionSheetResponse;
                            }
                            else
                            {
                                var ActionSheetResponse = await UserDialogs.Instance.ActionSheetAsync(shift.FullName + " - " + shift.RoleName + " - " + shift.VenueName, "Cancel", null, null, "View/Alter Shift", "View/Alter Check Calls", "Welfare", "Occurrences", "Make A Call", "Chase");
                                Response = ActionSheetResponse;
                            }
                                break;

                        case "view":
                            // The view option shows the shared list with no permission check.
                            var ActionSheetResponseViewAll = await UserDialogs.Instance.ActionSheetAsync(shift.FullName + " - " + shift.RoleName + " - " + shift.VenueName, "Cancel", null, null, "View/Alter Shift", "View/Alter Check Calls", "Welfare", "Occurrences", "Make A Call", "Chase");
                            Response = ActionSheetResponseViewAll;
                            break;
                    }

                    // RowAction is used once and then cleared, so the next tap shows the normal
                    // menu again.
                    if (RowAction != null)
                    {
                        Response = RowAction;
                        RowAction = null;
                    }

                    // First-level dispatch. Actions that need no further choice run here.
                    // View/Alter Shift, View/Alter Check Calls and Make A Call only fill
                    // ResponseTwo for the switch and label checks below.
                    switch (Response)
                    {

                        case "Notify":
                            await Notify(shift);
                            break;

                        // Response is passed through as the literal "Book On" or "Book Off", which
                        // BookOnOff turns into on or off.
                        case "Book On":
                        case "Book Off":
                            await BookOnOff(shift.FullName, shift.VenueName, shift.RotaShiftID, Response);
                            break;

                        case "Confirm":
                        case "Decline":
                            await ConfirmDecline(shift);
                            break;

                        case "View/Alter Shift":
                            // With CanEditRota, the allocated and unallocated lists differ only in
                            // "Remove Staff Member", which appears only when the shift has a named
                            // person. Without CanEditRota both lists are the same.
                            if (shift.FullName == "Unallocated")
                            {
                                if (Core.Helpers.Settings.CanEditRota)
                                {
                                    // The bulk label contains the venue and NoOfShifts, so it
                                    // cannot be a switch case. It is matched after the switch by
                                    // rebuilding the same string.
                                    var ActionSheetResponse = await UserDialogs.Instance.ActionSheetAsync(shift.FullName + " - " + shift.RoleName + " - " + shift.VenueName, "Cancel", null, null, "Reset Shift", "Alter Shift Times", "Bulk Alter Shift Times for " + shift.VenueName + " (" + NoOfShifts.ToString() + " shifts)", "Move Staff & Shift To New Site", "Allocate Staff Member", "Broadcast To Available Staff", "Permanently Delete Shift", "View Tasks To Do", "View/Edit Notes", "View BookOn/Off Photo's", "View Track Data", "View Latest Staff Location");
                                    ResponseTwo = ActionSheetResponse;
                                }
                                else
                                {
                                    var ActionSheetResponse = await UserDialogs.Instance.ActionSheetAsync(shift.FullName + " - " + shift.RoleName + " - " + shift.VenueName, "Cancel", null, null, "Reset Shift", "Allocate Staff Member", "Broadcast To Available Staff", "View Tasks To Do", "View/Edit Notes", "View BookOn/Off Photo's", "View Track Data", "View Latest Staff Location");
                                    ResponseTwo = ActionSheetResponse;
                                }
                            }
                            else
                            {
                                if (Core.Helpers.Settings.CanEditRota)
                                {
                                    var ActionSheetResponse = await UserDialogs.Instance.ActionSheetAsync(shift.FullName + " - " + shift.RoleName + " - " + shift.VenueName, "Cancel", null, null, "Reset Shift", "Alter Shift Times", "Bulk Alter Shift Times for " + shift.VenueName + " (" + NoOfShifts.ToString() + " shifts)", "Move Staff & Shift To New Site", "Allocate Staff Member", "Broadcast To Available Staff", "Remove Staff Member", "Permanently Delete Shift", "View Tasks To Do", "View/Edit Notes", "View BookOn/Off Photo's", "View Track Data", "View Latest Staff Location");
                                    ResponseTwo = ActionSheetResponse;
                                }
                                else
                                {
                                    var ActionSheetResponse = await UserDialogs.Instance.ActionSheetAsync(shift.FullName + " - " + shift.RoleName + " - " + shift.VenueName, "Cancel", null, null, "Reset Shift", "Allocate Staff Member", "Broadcast To Available Staff", "View Tasks To Do", "View/Edit Notes", "View BookOn/Off Photo's", "View Track Data", "View Latest Staff Location");
                                    ResponseTwo = ActionSheetResponse;
                                }
                            }

                            break;

                        case "View/Alter Check Calls":
                            // The two fixed numbers are treated as check calls being off. In that
                            // case the sheet says they are disabled and leaves out the Disable
                            // option.
                            if (shift.CheckCallNo != "0712345678" && shift.CheckCallNo != "07123456789")
                            {
                                var ActionSheetResponse = await UserDialogs.Instance.ActionSheetAsync("Check Call No: " + shift.CheckCallNo, "Cancel", null, null, "Disable Check Calls", "Set to Staff No: " + shift.MobileNo, "Set to Site Phone: " + shift.SitePhone, "Set to Custom No");
                                ResponseTwo = ActionSheetResponse;
                            }
                            else
                            {
                                var ActionSheetResponse = await UserDialogs.Instance.ActionSheetAsync("Check Calls Currently Disabled", "Cancel", null, null, "Set to Staff No: " + shift.MobileNo, "Set to Site Phone: " + shift.SitePhone, "Set to Custom No");
                                ResponseTwo = ActionSheetResponse;
                            }

                            break;

                        case "Welfare":
                            await LoadStaffWelfareReport(shift);
                            break;

                        case "Occurrences":
                            await ViewOccurrence(shift);
                            break;

                        case "Make A Call":

                            // Only non-empty numbers are offered. Each label holds a newline and
                            // the number, and the same text is rebuilt after the switch to find
                            // which number to dial.
                            List<string> lists = new List<string>();
                            if (shift.MobileNo != null && shift.MobileNo != "")
                            {
                                lists.Add("Call Staff Member: " + Environment.NewLine + shift.MobileNo);
                            }
                            if (shift.ManagerContact != null && shift.ManagerContact != "")
                            {
                                lists.Add("Call Site Contact: " + Environment.NewLine + shift.ManagerContact);
                            }
                            if (shift.SitePhone != null && shift.SitePhone != "")
                            {
                                lists.Add("Call Site Phone: " + Environment.NewLine + shift.SitePhone);
                            }
                            if (shift.ControlRoomPhone != null && shift.ControlRoomPhone != "")
                            {
                                lists.Add("Call Control Room: " + Environment.NewLine + shift.ControlRoomPhone);
                            }
                            if (shift.CheckCallNo != null && shift.CheckCallNo != "")
                            {
                                lists.Add("Call Check Call Phone: " + Environment.NewLine + shift.CheckCallNo);
                            }

                            // The array sized from lists.Count is replaced at once by ToArray,
                            // which already has that length.
                            string[] strings = new string[lists.Count];
                            strings = lists.ToArray();

                            // Only user 1 with SuperAdmin goes to SuperAdminCall, which receives
                            // the prepared labels instead of this sheet; on that path ResponseTwo
                            // stays empty.
                            if (Core.Helpers.Settings.UserID == 1 && Core.Helpers.Settings.SuperAdmin)
                            {
                                await SuperAdminCall(shift, strings);
                            }
                            else
                            {
                                var ActionSheetResponse = await UserDialogs.Instance.ActionSheetAsync(shift.FullName + " - " + shift.RoleName + " - " + shift.VenueName, "Cancel", null, null, strings);
                                ResponseTwo = ActionSheetResponse;
                            }

                            break;

                        case "Chase":
                            // Chase clears the selection and returns at once, skipping the
                            // second-level dispatch and the label checks below.
                            await ChaseStaff(shift.RotaShiftID, shift.FullName, shift.VenueName);
                            ((ListView)sender).SelectedItem = null;
                            return;

                    }

                    // Second-level dispatch for fixed labels. Labels that carry runtime values are
                    // handled by the if chain after it.
                    switch (ResponseTwo)
                    {
                        case "Reset Shift":
                            await ResetShift(shift);;
                            break;

                        case "Alter Shift Times":
                            await AlterShiftTimes(shift);;
                            break;

                        case "Move Staff & Shift To New Site":
                            // After a transfer the selection is cleared and the handler returns,
                            // so none of the label checks below run.
                            await TransferShift(shift);
                            ((ListView)sender).SelectedItem = null;
                            return;
                        case "Allocate Staff Member":
                            await AllocateNewStaff(shift.RotaShiftID, shift.VenueName, shift.RoleName);
                            break;

                        case "Broadcast To Available Staff":
                            // The broadcast helper takes no arguments, so the shift id and venue
                            // are handed over through these page fields first.
                            BroadcastShiftID = shift.RotaShiftID;
                            VenueName = shift.VenueName;
                            await BroadcastToAvailableStaff();
                            break;
                        case "Remove Staff Member":
                            await RemoveStaff(shift);
                            break;

                        case "Permanently Delete Shift":
                            await PerminantlyDeleteShift(shift);
                            break;

                        case "View Tasks To Do":
                            await GetTasksForRotaShift(shift);
                            break;

                        case "View/Edit Notes":
                            await ViewEditNotes(shift);
                            break;

                        case "View BookOn/Off Photo's":
                            await ViewPhotos(shift);
                            break;

                        case "View Latest Staff Location":
                            await ViewLastStaffLocation(shift);
                            ((ListView)sender).SelectedItem = null;
                            return;

                        case "View Track Data":
                            // Track data loads only after the user accepts the data warning;
                            // declining clears the selection and stops.
                            var DataResult = await UserDialogs.Instance.ConfirmAsync("Loading large tracks can be data intense, please ensure you have a good connection before attempting to load a large track.", "Warning", "Ok", "Cancel");
                            if (DataResult)
                            {
                                await ViewTrackData(shift);
                            }
                            else
                            {
                                ((ListView)sender).SelectedItem = null;
                                return;

                            }
                            break;


                        case "Disable Check Calls":
                            await DisableCheckCalls(shift);
                            break;

                        // The custom option passes null where the other set options below pass a
                        // known number.
                        case "Set to Custom No":
                            await SetCheckCallNo(shift.RotaShiftID, null);
                            break;

                        // Cancelling the second sheet calls this handler again with the same
                        // arguments. The row is still selected, so the first menu reappears. The
                        // call is not awaited, and returning here leaves clearing the selection to
                        // that call.
                        case "Cancel":
                            OnItemSelected(sender, e);
                            return;

                    }

                    // Each label is rebuilt from the shift exactly as it was shown, so a match
                    // identifies the chosen option. A null number joins as empty text on both
                    // sides, so the comparison still lines up.
                    if (ResponseTwo == "Set to Staff No: " + shift.MobileNo)
                    {
                        await SetCheckCallNo(shift.RotaShiftID, shift.MobileNo);
                    }

                    if (ResponseTwo == "Set to Site Phone: " + shift.SitePhone)
                    {
                        await SetCheckCallNo(shift.RotaShiftID, shift.SitePhone);
                    }

                    if (ResponseTwo == "Bulk Alter Shift Times for " + shift.VenueName + " (" + NoOfShifts.ToString() + " shifts)")
                    {
                        await BulkAlterShiftTimes(shift, NoOfShifts);
                    }

                    // Dials through a tel: URI opened by Xamarin.Essentials Launcher, which hands
                    // the call to the device's phone app.
                    if (ResponseTwo == "Call Staff Member: " + Environment.NewLine + shift.MobileNo)
                    {
                        await Launcher.OpenAsync(new Uri(string.Format("tel:{0}", shift.MobileNo)));
                    }

                    if (ResponseTwo == "Call Site Contact: " + Environment.NewLine + shift.ManagerContact)
                    {
                        await Launcher.OpenAsync(new Uri(string.Format("tel:{0}", shift.ManagerContact)));
                    }

                    if (ResponseTwo == "Call Site Phone: " + Environment.NewLine + shift.SitePhone)
                    {
                        await Launcher.OpenAsync(new Uri(string.Format("tel:{0}", shift.SitePhone)));
                    }

                    if (ResponseTwo == "Call Control Room: " + Environment.NewLine + shift.ControlRoomPhone)
                    {
                        await Launcher.OpenAsync(new Uri(string.Format("tel:{0}", shift.ControlRoomPhone)));
                    }

                    if (ResponseTwo == "Call Check Call Phone: " + Environment.NewLine + shift.CheckCallNo)
                    {
                        await Launcher.OpenAsync(new Uri(string.Format("tel:{0}", shift.CheckCallNo)));
                    }

                    // ignoremargin was set to 1 before the menus and goes back to 0 once the
                    // chosen action has finished here.
                    ignoremargin = 0;
                }
                else
                {
                    // When offline no menu is shown, but the selection is still cleared below.
                    await DisplayAlert("Alert", "Connect to the Internet", "Ok");
                }
                ((ListView)sender).SelectedItem = null;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the selection is not cleared on this
                // path.
                string err = "There was an error whilst selecting item (Manage Staff): " + ex.Message;
                new Audit().AuditLog(err);
            }
        }
        /// <summary>
        /// Deletes a shift on the server after asking whether to notify the assigned staff member,
        /// then reloads the shift list. The Notify flag sent is 1 only when the user picks the
        /// notifying option.
        /// </summary>
        public async Task PerminantlyDeleteShift(ListItems shift)
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("PerminantlyDeleteShift, ManageStaff"); } catch { }
            int Notify = 0;
            string notifyMessage = "";

            // Shifts marked "Shift Unallocated" have no one to notify, so no prompt is shown and
            // Notify stays 0.
            if (shift.Unallocated == "Shift Unallocated")
            {
                Notify = 0;
            }
            else
            {
                // Without CanNotifyStaff the sheet offers only deletion without notice.
                if (Core.Helpers.Settings.CanNotifyStaff)
                {
                    notifyMessage = await UserDialogs.Instance.ActionSheetAsync("Delete Shift", "Cancel", null, null, "Delete shift and notify staff member", "Delete shift without notifying staff member");
                }
                else
                {
                    notifyMessage = await UserDialogs.Instance.ActionSheetAsync("Delete Shift", "Cancel", null, null, "Delete shift without notifying staff member");
                }
                if (notifyMessage == "Delete shift and notify staff member")
                {
                    Notify = 1;
                }
                if (notifyMessage == "Delete shift without notifying staff member")
                {
                    Notify = 0;
                }
                // Cancel stops before anything is sent. Any other reply not matched above goes
                // ahead with Notify 0.
                if (notifyMessage == "Cancel")
                {
                    return;
                }
            }

            var Loading = UserDialogs.Instance.Loading("Deleting Shift");

            try
            {
                // The request body carries CoDB, the shift id as RSID, the notify flag and
                // Settings.StaffID as UserID.
                var basestring = JsonConvert.SerializeObject(new DeleteShift
                {
                    CoDB = Core.Helpers.Settings.CoDB,
                    RSID = shift.RotaShiftID,
                    Notify = Notify,
                    UserID = Core.Helpers.Settings.StaffID
                });
                var response = await LetsGetData.PostDataAuth("https://www.shiftcloud.example/dorreria/rota/DeleteShift", basestring);
                var content = response.Content.ReadAsStringAsync().Result;

                // Both success and a failed status end in GetShifts, so the list is reloaded
                // whatever the server answers.
                if (response.IsSuccessStatusCode)
                {

                    var auditMessage = Core.Helpers.Settings.FirstName + " " + Core.Helpers.Settings.LastName + " deleted shift " + shift.RotaShiftID.ToString() + " at " + shift.VenueName + ".";
                    new Audit().AuditLog(auditMessage);
                    Loading.Hide();
                    await DisplayAlert("Shift deleted", "You have successfully deleted shift " + shift.RotaShiftID.ToString() + " at " + shift.VenueName + ".", "Ok");
                }
                else
                {
                    Loading.Hide();
                    await DisplayAlert("Failure", "An error has occurred and shift " + shift.RotaShiftID.ToString() + " at " + shift.VenueName + " has not been deleted. Please try again later.", "Ok");
                }
                await GetShifts();
            }
            catch
            {
                // If the request throws, the error is only audited and the list is not reloaded.
                string auditMessage = "There was an error deleting shift: " + shift.RotaShiftID.ToString() + ".";
                new Audit().AuditLog(auditMessage);
                Loading.Hide();
            }
            Loading.Hide();
        }

        /// <summary>
        /// Books a staff member on or off a shift for them, at either the current time or a picked
        /// date and time, and attaches the device position when known. The server answers with an
        /// array of objects whose allowed code decides the message. Each code writes an audit entry
        /// and shows an alert. The shift list is reloaded afterwards whether the call succeeds,
        /// fails or throws.
        /// </summary>
        public async Task BookOnOff(string FullName, string VenueName, Int64 RotaShiftID, string Response)
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("BookOnOff, ManageStaff"); } catch { }
            string BookingString = "";
            ObservableCollection<Answers> allowedresult = new ObservableCollection<Answers>();
            // Response must be exactly "Book On" or "Book Off"; anything else leaves BookingString
            // empty, so the text reads "Booking ." and the request is still posted.
            if (Response == "Book Off")
            {
                BookingString = "off";
            }
            if (Response == "Book On")
            {
                BookingString = "on";
            }
            var Loading = UserDialogs.Instance.Loading("Booking " + BookingString + ".");
            try
            {
                // Polls every 250 ms until GeolocationGot is set, so that position has had a
                // chance to be filled before the request is built.
                while (!GeolocationGot)
                {
                    await Task.Delay(250);
                }
                int result = 0;
                string[] strList = new string[2];
                // The loading dialog is hidden before the time prompt so it does not cover the
                // action sheet, and it is not shown again for the request.
                Loading.Hide();
                var p = await UserDialogs.Instance.ActionSheetAsync("Alter Book On date and time?", "Cancel", null, null, "Input Date/Time", "Current Date/Time");

                string bookingTime = "";
                DateTime Result = new DateTime();
                if (p == "Input Date/Time")
                {
                    // In the picker the cancel button is labelled "Use Current Date", so
                    // cancelling the picker still books, using the current time instead of
                    // abandoning.
                    var DateResult = new DateTimePicker(new DateTimePromptConfig { CancelText = "Use Current Date", OkText = "Use Selected Date" });

                    await DateResult.ShowAsync();
                    if (DateResult.Ok == false)
                    {
                        bookingTime = DateTime.Now.ToString("u");
                    }
                    else
                    {
                        bookingTime = DateResult.SelectedDate.ToString("u");
                    }
                    Result = DateResult.SelectedDate;
                }
                else if (p == "Current Date/Time")
                {
                    Result = DateTime.Now;
                    bookingTime = DateTime.Now.ToString("u");
                }
                else
                {
                    // Any other reply, including Cancel, abandons the booking without contacting
                    // the server.
                    Loading.Hide();
                    return;
                }

                // The "u" format gives yyyy-MM-dd HH:mm:ssZ. Removing the last character drops the
                // trailing Z, so the server receives yyyy-MM-dd HH:mm:ss.
                bookingTime = bookingTime.Remove(bookingTime.Length - 1);
                var jsonObject = new Booking();

                jsonObject.CoDB = Core.Helpers.Settings.CoDB;
                jsonObject.ShiftID = RotaShiftID;
                // BookingFlag, OnOff and IgnoreMargin are fixed values sent on every booking from
                // this page, whether on or off was chosen.
                jsonObject.BookingFlag = 8;
                jsonObject.OnOff = 2;
                jsonObject.IgnoreMargin = 1;
                jsonObject.PassedTimeIn = bookingTime;

                // Without a position the coordinates are not set here. With one they are rounded
                // to six decimal places, so 12.3456789 becomes 12.345679.
                if (position != null)
                {
                    jsonObject.Longitude = Convert.ToDouble(Math.Round(position.Longitude, 6), CultureDecimal);
                    jsonObject.Latitude = Convert.ToDouble(Math.Round(position.Latitude, 6), CultureDecimal);
                }

                var basestring = JsonConvert.SerializeObject(jsonObject);
                var response = await LetsGetData.PostDataAuth("https://www.shiftcloud.example/dorreria/rota/AdminStaffBook/", basestring);
                var content = response.Content.ReadAsStringAsync().Result;

                if (response.IsSuccessStatusCode)
                {
                    Loading.Hide();
                    // A body that is not a JSON array throws here and is handled by the catch,
                    // which shows the generic failure alert.
                    JArray array = JArray.Parse(content);
                    // Each element produces its own audit entry and alert, so an array of two
                    // objects gives two alerts in turn.
                    foreach (JObject undoRes in array.Children<JObject>())
                    {

                        // allowed is 1 for success and -1 to -7 for the specific refusals below;
                        // any other value falls through to the unknown-result message.
                        result = undoRes.ToObject<Answers>().allowed;

                        switch (result)
                        {
                            case 1:

                                var auditMessage = Core.Helpers.Settings.FirstName + " " + Core.Helpers.Settings.LastName + " has booked " + FullName + " " + BookingString + " at " + RotaShiftID.ToString() + ": " + VenueName + ".";
                                new Audit().AuditLog(auditMessage);
                                await DisplayAlert("Success", "Book " + BookingString + " attmpt for " + FullName + " was successful!", "Ok");
                                break;
                            case -1:
                                auditMessage = Core.Helpers.Settings.FirstName + " " + Core.Helpers.Settings.LastName + " cannot book off " + FullName + " within 2 minutes of " + FullName + " booking on.";
                                new Audit().AuditLog(auditMessage);
                                await DisplayAlert("Failure to book off", "Cannot book off " + FullName + " within 2 minutes of " + FullName + " booking on.", "Ok");

                                break;
                            case -2:
                                auditMessage = Core.Helpers.Settings.FirstName + " " + Core.Helpers.Settings.LastName + " has attempted to book " + FullName + " onto a shift that has already been declined.";
                                new Audit().AuditLog(auditMessage);
                                await DisplayAlert("Failure to book on", "This shift has been declined therefore you cannot book " + FullName + " onto this shift. Please create a new one.", "Ok");
                                break;
                            case -3:
                                auditMessage = Core.Helpers.Settings.FirstName + " " + Core.Helpers.Settings.LastName + " attempted to book off " + FullName + " more than the allotted time margin before the end of their shift.";
                                new Audit().AuditLog(auditMessage);
                                await DisplayAlert("Failure to book off", "You cannot book off " + FullName + " more than the allotted time margin before the end of their shift.", "Ok");
                                break;
                            case -4:
                                auditMessage = Core.Helpers.Settings.FirstName + " " + Core.Helpers.Settings.LastName + " attempted to book off " + FullName + " more than the alloted time margin after the end of their shift.";
                                new Audit().AuditLog(auditMessage);
                                await DisplayAlert("Failure to book off", "You cannot book off " + FullName + " more than the alloted time margin after the end of their shift.", "Ok");
                                break;
                            case -5:
                                auditMessage = Core.Helpers.Settings.FirstName + " " + Core.Helpers.Settings.LastName + " attempted to book on " + FullName + " more than the allotted time margin before the start of their shift.";
                                new Audit().AuditLog(auditMessage);
                                await DisplayAlert("Failure to book on", "You cannot book on " + FullName + " more than the allotted time margin before the start of their shift.", "Ok");
                                break;
                            case -6:
                                auditMessage = Core.Helpers.Settings.FirstName + " " + Core.Helpers.Settings.LastName + " attempted to book on " + FullName + " more than the allotted time margin after the end of their shift.";
                                new Audit().AuditLog(auditMessage);
                                await DisplayAlert("Failure to book on", "You cannot book on " + FullName + " more than the allotted time margin after the end of their shift.", "Ok");
                                break;
                            case -7:
                                auditMessage = "Your location is not being reported as in range. Please disable WiFi if you are using it as this can sometimes mask your actual location.";
                                new Audit().AuditLog(auditMessage);
                                await DisplayAlert("Failure to book " + BookingString + ".", "Your location is not being reported as in range. Please disable WiFi if you are using it as this can sometimes mask your actual location.", "Ok");
                                break;
                            default:
                                auditMessage = Core.Helpers.Settings.FirstName + " " + Core.Helpers.Settings.LastName + "attempted to bookon/off but there has been an unknown resonse from the server and it failed.";
                                new Audit().AuditLog(auditMessage);
                                await DisplayAlert("Unknown Result", "There has been an unknown resonse from the server and this attempt has failed.", "Ok");
                                break;
                        }
                    }
                }
                else
                {
                    // This audit entry records Settings.StaffID rather than the FullName of the
                    // person being booked.
                    var auditMessage = "Book " + BookingString + " attempt failed due to a failure to reach the server, Staff Member: " + Core.Helpers.Settings.StaffID.ToString();
                    new Audit().AuditLog(auditMessage);
                    Loading.Hide();
                    // The alert includes the HTTP status code and reason phrase returned by the
                    // server.
                    await DisplayAlert("Alert", $"{response.StatusCode} {response.ReasonPhrase}: Book " + BookingString + " attempt has failed for an unknown reason. Please try again later or contact DORRERIA for help.", "OK");
                }

                // The list is reloaded after either branch so it shows the server's current
                // booking state.
                await GetShifts();
            }
            catch (Exception ex)
            {
                // Exceptions, including a failed JSON parse, are audited with the shift id and
                // message. The user then gets the generic alert and the list is reloaded.
                string auditMessage = "There was an error whilst booking on staff memeber (Manage Staff): " + RotaShiftID.ToString() + " : " + ex.Message;
                new Audit().AuditLog(auditMessage);
                Loading.Hide();
                await DisplayAlert("Alert", "Book " + BookingString + " attempt has failed for an unknown reason. Please try again later or contact DORRERIA for help.", "OK");
                await GetShifts();
            }
        }
    }
}
