/*
 * Loads the anomalous shifts for a date range from the rota service and lets the user act on one
 * of them. OnAppearing reloads the list through GetAnomalousShifts each time the page appears.
 * That method requests JSON for Settings.CoDB, Settings.StaffID and the RangeFrom to RangeTo
 * window, and turns each object into a Utils.AnomalousShifts row with display strings and colours.
 * Each row is added to MyItems, which backs ShiftListView. Tapping a row runs OnShiftSelected,
 * which either calls RemoveShift, ReinstateShift, ConfirmSignOff or AllocateStaff, or fills the
 * edit panel and stores the shift's IDs and dates in page fields. Blank booking times become "-"
 * during loading, and that is the marker the edit branch tests for.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

using Acr.UserDialogs;
using EmailValidation;
using Newtonsoft.Json.Linq;
using Plugin.AudioRecorder;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Plugin.Settings;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZALTALIA.Core.Helpers;

using Settings = ZALTALIA.Core.Helpers.Settings;

namespace ZALTALIA.Core
{
    public partial class AnomalousShifts : ContentPage
    {
        /// <summary>
        /// Reloads the list on every appearance, so changes made elsewhere show up when the user
        /// returns to this page.
        /// </summary>
        protected override async void OnAppearing()
        {
            await GetAnomalousShifts();

            // The search text is cleared only after the load has finished, so the new list is not
            // left behind an old filter term.
            searchBar.Text = "";
        }

        private async void OnShiftSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Recording the handler name through the registered ICrashlytics service is best
            // effort. The null-conditional call covers a missing implementation, and the empty
            // catch stops any failure from blocking the handler.
            try
            {
                DependencyService.Get<ICrashlytics>()?.UpdateCrashlytics("OnShiftSelected, AnomalousShifts");

            }
            catch { }

            // Clearing SelectedItem at the end of this handler raises the event again with a null
            // item, and this guard makes that second call do nothing.
            if (e.SelectedItem == null)
                return;

            var item = ((ListView)sender).SelectedItem as Utils.AnomalousShifts;

            try
            {
                // DisplayActionSheet returns the text of the tapped button, or "Cancel" or null
                // when dismissed. Those values match none of the branches below, so nothing
                // happens.
                var action = await DisplayActionSheet(item.RoleName, "Cancel", null, "Remove Shift", "Reinstate Shift", "Confirm/Sign Off", "Allocate Staff", "Edit Shift Details");

                if (action == "Remove Shift")
                {
                    var confirm = await UserDialogs.Instance.ConfirmAsync("Are you sure you want to delete this shift?", "Confirm delete", "Yes", "No");

                    if (confirm)
                    {
                        await RemoveShift(item.ShiftID, item.SiteName);
                    }
                }
                else if (action == "Reinstate Shift")
                {
                    var confirm = await UserDialogs.Instance.ConfirmAsync("Are you sure you want to reinstate this shift. Any notes will be cleared, and the shift will become live again. Audit history will be retained.", "Confirm reinstate", "Yes", "No");

                    if (confirm)
                    {
                        await ReinstateShift(item.StaffID, item.ShiftID);
                    }
                }
                else if (action == "Confirm/Sign Off")
                {
                    var confirm = await UserDialogs.Instance.ConfirmAsync("Are you sure you want to confirm this shift as acceptable for processing. If the shift is marked as declined / inactive, it will be ignored when the rota is confirmed as a timesheet.", "Confirm approval", "Yes", "No");

                    if (confirm)
                    {
                        await ConfirmSignOff(item.StaffID, item.ShiftID);
                    }
                }
                else if (action == "Allocate Staff")
                {
                    // Staff allocation uses the searchStaff panel, so the shift list and its
                    // search bar are hidden while it is shown.
                    searchStaff.IsVisible = true;
                    searchBar.IsVisible = false;
                    ShiftListView.IsVisible = false;

                    await AllocateStaff(item.ShiftID, item.RotaRowID, item.StaffName);
                }
                else if (action == "Edit Shift Details")
                {
                    searchStaff.IsVisible = false;
                    searchBar.IsVisible = false;
                    ShiftListView.IsVisible = false;
                    EditShift.IsVisible = true;

                    // Fills the edit form from the tapped row. Currency rates are formatted with
                    // the current culture, in the same way as the list rows.
                    EditStaffName.Text = item.StaffName;
                    EditSiteName.Text = item.SiteName;
                    EditDate.Text = item.ShiftDate;
                    EditStart.Text = item.ShiftStart;
                    EditFinish.Text = item.ShiftFinish;
                    EditRoleName.Text = item.RoleName;
                    EditLocationName.Text = item.LocationName;
                    EditPayRate.Text = (item.PayRate).ToString("C", System.Globalization.CultureInfo.CurrentCulture);
                    EditBillRate.Text = (item.BillRate).ToString("C", System.Globalization.CultureInfo.CurrentCulture);
                    EditBookOn.Text = item.BookedOnDateTime;
                    EditBookOff.Text = item.BookedOffDateTime;
                    EditNotes.Text = item.Notes;
                    EditStatus.Text = item.Status;

                    // Copies the shift's identifiers into page-level fields, so they remain
                    // available after this handler clears the list selection.
                    ShiftID = item.ShiftID;
                    StaffID = item.StaffID;
                    ShiftStart = item.ShiftDate;
                    SiteID = item.SiteID;
                    RoleID = item.RoleID;

                    // Convert.ToDateTime parses with the current culture, and the date is then
                    // rewritten in the fixed dd-MM-yyyy form.
                    ShiftStart = Convert.ToDateTime(ShiftStart).ToString("dd-MM-yyyy");

                    // A finish time that is not later than the start time means the shift runs
                    // past midnight. For example, 22:00 to 06:00 sets ShiftEnd to the day after
                    // ShiftStart. Equal times, such as 08:00 to 08:00, are also treated as ending
                    // the next day.
                    if (Convert.ToDateTime(item.ShiftStart) >= Convert.ToDateTime(item.ShiftFinish))
                    {
                        ShiftEnd = Convert.ToDateTime(ShiftStart).AddDays(1).ToString("dd-MM-yyyy");
                    }
                    else
                    {
                        ShiftEnd = ShiftStart;
                    }

                    // "-" is the marker GetAnomalousShifts puts in place of a blank booking time,
                    // so only real times are parsed and compared here.
                    if (Convert.ToString(item.BookedOnDateTime) != "-")
                    {
                        item.BookedOnDateTime = Convert.ToString(item.BookedOnDateTime);

                        // Booking on at or before the scheduled start gets the first colour, and a
                        // later booking gets the second. These are the same colours the list row
                        // uses.
                        if (Convert.ToDateTime(item.BookedOnDateTime) <= Convert.ToDateTime(item.ShiftStart))
                        {
                            EditBookOn.TextColor = Color.FromHex("#00ff00");
                        }
                        else
                        {
                            EditBookOn.TextColor = Color.FromHex("#990000");
                        }
                    }
                    else
                    {
                        item.BookedOnDateTime = "-";
                        EditBookOn.TextColor = Color.FromHex(ZALTALIA.Core.Helpers.Settings.ControlNormal);
                    }

                    if (Convert.ToString(item.BookedOffDateTime) != "-")
                    {
                        item.BookedOffDateTime = Convert.ToString(item.BookedOffDateTime);

                        // Booking off is compared with the scheduled finish using the same rule as
                        // booking on.
                        if (Convert.ToDateTime(item.BookedOffDateTime) <= Convert.ToDateTime(item.ShiftFinish))
                        {
                            EditBookOff.TextColor = Color.FromHex("#00ff00");
                        }
                        else
                        {
                            EditBookOff.TextColor = Color.FromHex("#990000");
                        }
                    }
                    else
                    {
                        item.BookedOffDateTime = "-";
                        EditBookOff.TextColor = Color.FromHex(ZALTALIA.Core.Helpers.Settings.ControlNormal);
                    }

                    // "NOT ALLOCATED" is the staff name for an unfilled shift, and it is shown in
                    // dark red.
                    if (item.StaffName == "NOT ALLOCATED")
                    {
                        EditStaffName.TextColor = Color.DarkRed;

                    }
                    else
                    {
                        EditStaffName.TextColor = Color.FromHex(ZALTALIA.Core.Helpers.Settings.ControlNormal);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are written only to the audit log, with no alert to the user. The
                // selection is still cleared after the catch.
                string error = $"There was an error whilst selecting a shift (Anomalous Shifts): {ex.Message}";

                new Audit().AuditLog(error);
            }

            ((ListView)sender).SelectedItem = null;
        }

        private async Task GetAnomalousShifts()
        {
            try
            {
                // Same best-effort breadcrumb as in OnShiftSelected; a failure here never stops
                // the load.
                DependencyService.Get<ICrashlytics>()?.UpdateCrashlytics("GetAnomalousShifts, AnomalousShifts");
            }
            catch { }

            //Loading Data
            var toast = UserDialogs.Instance.Loading("Loading Anomalous Data");

            // The loading dialog is hidden on every path below, including the catch.
            try
            {
                // An Unknown network state still attempts the request, and only a definite lack of
                // internet shows the offline alert.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.Unknown)
                {
                    // The old rows are cleared before the request, so a failed or empty result
                    // leaves the list empty rather than stale.
                    MyItems.Clear();
                    ShiftListView.ItemsSource = MyItems;

                    HttpResponseMessage response = await LetsGetData.GetDataAuth($"https://www.rotaservice.example/api/rota/AnomalousShifts/{ZALTALIA.Core.Helpers.Settings.CoDB}/{ZALTALIA.Core.Helpers.Settings.StaffID}/{RangeFrom}/{RangeTo}");

                    var ret = response.Content.ReadAsStringAsync().Result;

                    // A successful response whose body is exactly "[]" is an empty result. It goes
                    // to the no-data branch instead of being parsed.
                    if (response.IsSuccessStatusCode && response.Content.ReadAsStringAsync().Result != "[]")
                    {
                        // Children<JObject>() yields only the object elements of the array, and
                        // each one becomes a single row.
                        var ja = JArray.Parse(ret).Children<JObject>();

                        foreach (JObject jToken in ja)
                        {
                            var AnomalousShifts = jToken.ToObject<Utils.AnomalousShifts>();

                            // Builds the one-line time label. For example, a shift from 09:00 to
                            // 17:00 reads as its date followed by "09:00-17:00".
                            AnomalousShifts.StartFinish = $"{AnomalousShifts.ShiftDate} {AnomalousShifts.ShiftStart}-{AnomalousShifts.ShiftFinish}";
                            // The "C" format adds the current culture's currency symbol and
                            // decimals. For example, 12.5 shows as £12.50 under en-GB.
                            AnomalousShifts.PayRateString = (AnomalousShifts.PayRate).ToString("C", System.Globalization.CultureInfo.CurrentCulture);
                            AnomalousShifts.BillRateString = (AnomalousShifts.BillRate).ToString("C", System.Globalization.CultureInfo.CurrentCulture);

                            // An empty booking time becomes "-" with the normal control colour.
                            // OnShiftSelected later relies on that marker.
                            if (Convert.ToString(AnomalousShifts.BookedOnDateTime) != "")
                            {
                                AnomalousShifts.BookedOnDateTime = Convert.ToString(AnomalousShifts.BookedOnDateTime);

                                // Booking on at or before the scheduled start gets the first
                                // colour, and a later booking gets the second.
                                if (Convert.ToDateTime(AnomalousShifts.BookedOnDateTime) <= Convert.ToDateTime(AnomalousShifts.ShiftStart))
                                {
                                    AnomalousShifts.OnColour = Color.FromHex("#00ff00");
                                }
                                else
                                {
                                    AnomalousShifts.OnColour = Color.FromHex("#990000");
                                }
                            }
                            else
                            {
                                AnomalousShifts.BookedOnDateTime = "-";
                                AnomalousShifts.OnColour = Color.FromHex(ZALTALIA.Core.Helpers.Settings.ControlNormal);
                            }

                            if (Convert.ToString(AnomalousShifts.BookedOffDateTime) != "")
                            {
                                AnomalousShifts.BookedOffDateTime = Convert.ToString(AnomalousShifts.BookedOffDateTime);

                                // Booking off is coloured by the same rule, compared with the
                                // scheduled finish.
                                if (Convert.ToDateTime(AnomalousShifts.BookedOffDateTime) <= Convert.ToDateTime(AnomalousShifts.ShiftFinish))
                                {
                                    AnomalousShifts.OffColour = Color.FromHex("#00ff00");
                                }
                                else
                                {
                                    AnomalousShifts.OffColour = Color.FromHex("#990000");
                                }
                            }
                            else
                            {
                                AnomalousShifts.BookedOffDateTime = "-";
                                AnomalousShifts.OffColour = Color.FromHex(ZALTALIA.Core.Helpers.Settings.ControlNormal);
                            }

                            // Unallocated shifts are flagged in dark red in the list.
                            if (AnomalousShifts.StaffName == "NOT ALLOCATED")
                            {
                                AnomalousShifts.StaffNameColour = Color.DarkRed;

                            }
                            else
                            {
                                AnomalousShifts.StaffNameColour = Color.FromHex(ZALTALIA.Core.Helpers.Settings.ControlNormal);
                            }

                            MyItems.Add(AnomalousShifts);
                        }

                        ShiftListView.IsVisible = true;
                        ShiftListView.ItemsSource = MyItems;
                    }
                    else if (response.IsSuccessStatusCode && response.Content.ReadAsStringAsync().Result == "[]")
                    {
                        ShiftListView.IsVisible = false;

                        // Each branch hides the loading dialog before showing its alert. The
                        // success path reaches the final Hide below.
                        toast.Hide();

                        await DisplayAlert("Alert", "No anomalous shift data was found. Please ensure you are searching the correct dates.", "Ok");
                    }
                    else
                    {
                        toast.Hide();

                        await DisplayAlert("Alert", "There has been an error whilst gathering your shift data, please try again later", "Ok");

                        // A failed status shows the user a generic message, and the response body
                        // goes only to the audit log.
                        var error = $"There was a server error whilst gathering shifts: {response.Content.ReadAsStringAsync().Result}";
                        new Audit().AuditLog(error);
                    }

                    toast.Hide();

                    response = null;
                }
                else
                {
                    toast.Hide();
                    await DisplayAlert("Alert", "You do not appear to be connected to the internet. Please ensure you are connected to the internet!", "Ok");
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a JSON parse or date conversion failure on a single
                // row, ends the whole load. Rows added before the failure stay in MyItems.
                toast.Hide();

                await DisplayAlert("Alert", "There has been an error whilst gathering your shift data, please try again later", "Ok");

                var error = $"There was an error whilst gathering shifts (Anomalous Shifts): {ex.Message}";
                new Audit().AuditLog(error);
            }
        }
    }
}
