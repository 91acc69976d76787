/*
 * Handles staff selection, pull-to-refresh, the date-range picker and the back button for the
 * anomalous shifts page. Picking a person in the staff list posts a split-shift request built from
 * the ShiftID and RotaRowID that AllocateStaff stored, writes an audit entry, then swaps the staff
 * list back for the shift list and reloads through GetAnomalousShifts. SelectDates asks for a
 * start and then an end date, turns each into seconds since the Unix epoch in RangeFrom and
 * RangeTo, and reloads. Each handler first sends a crash-reporting breadcrumb and sends caught
 * exceptions to the audit log.
 */
using Acr.UserDialogs;
using ZALTALIA.Core.Helpers;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DatePicker = ZALTALIA.Core.Controls.DatePicker;
using DatePickerConfig = ZALTALIA.Core.Controls.DatePickerConfig;

namespace ZALTALIA.Core
{
    public partial class AnomalousShifts : ContentPage
    {
        private async void OnStaffSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The breadcrumb call is wrapped in an empty catch, so a failing crash reporter can
            // never stop the handler.
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnStaffSelected, AnomalousShifts"); } catch { }
            // Clearing SelectedItem at the end of this method raises the event again with a null
            // item, and this return ends that second call.
            if (e.SelectedItem == null) return;
            Utils.FindStaff Staff = ((ListView)sender).SelectedItem as Utils.FindStaff;
            IProgressDialog Loading = UserDialogs.Instance.Loading("Allocating Staff");          
            try
            {
                // ShiftID and RotaRowID are fields set by AllocateStaff when the staff list was
                // filled, so this only works after that method has run for the chosen shift.
                Utils.SplitRotaShiftInNewRow Row = new Utils.SplitRotaShiftInNewRow();
                {
                    Row.CoDB = Settings.CoDB;
                    Row.UserID = Settings.StaffID;
                    Row.StaffID = Staff.StaffID;
                    Row.RotaRowID = RotaRowID;
                }
                var json = JsonConvert.SerializeObject(Row);
				HttpResponseMessage response = await LetsGetData.PostDataAuth("https://www.carerota.example/rota/SplitRotaShiftInNewRow/", json);
                string content = response.Content.ReadAsStringAsync().Result;
                if (response.IsSuccessStatusCode)
                {
                    string audit = Settings.FirstName + " " + Settings.LastName + " allocated " + Staff.StaffName + " to shift " + ShiftID.ToString() + ".";
                    Audit AuditLog = new Audit();
                    AuditLog.AuditLog(audit);
                    Loading.Hide();
                    await DisplayAlert("Shift Confirmed", "You have successfully allocated shift " + ShiftID.ToString() + " to " + Staff.StaffName + ".", "Ok");
                }
                else
                {
                    Loading.Hide();
                    await DisplayAlert("Failure", "An error has occurred and shift " + ShiftID.ToString() + " has not been allocated to " + Staff.StaffName + ". Please try again later.", "Ok");
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failed network call, is logged and shown to the user,
                // and the method then carries on to restore the page.
                string err = "There was an error whilst allocating shift " + ShiftID.ToString() + " to " + Staff.StaffName + " (Anomalous Shifts): " + ex.Message;
                Audit AuditLog = new Audit();
                AuditLog.AuditLog(err);
                await DisplayAlert("Failure", "An error has occurred and shift " + ShiftID.ToString() + " has not been allocated to " + Staff.StaffName + ". Please try again later.", "Ok");
                Loading.Hide();
            }
            // Whatever the outcome, the staff search and list are hidden and the shift list and
            // its search bar are shown again before the list reloads.
            Loading.Hide();
            searchStaff.IsVisible = false;
            staffListView.IsVisible = false;
            ShiftListView.IsVisible = true;
            searchBar.IsVisible = true;
            await GetAnomalousShifts();
            ((ListView)sender).SelectedItem = null;
        }

        public async void OnRefresh(object sender, EventArgs e)
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnRefresh, AnomalousShifts"); } catch { }
            try
            {
                // The list stays hidden while GetAnomalousShifts runs, and IsRefreshing is cleared
                // only after the reload finishes.
                ShiftListView.IsVisible = false;
                await GetAnomalousShifts();
                ShiftListView.IsRefreshing = false;
            }
            catch (Exception ex)
            {
                string err = "There was an error whilst refreshing (Anomalous Shifts): " + ex.Message;
                Audit AuditLog = new Audit();
                AuditLog.AuditLog(err);
            }
        }

        public async void SelectDates()
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SelectedDates, AnomalousShifts"); } catch { }
            try
            {
                DatePicker DateResult = new DatePicker(
                    new DatePickerConfig() { HeaderText = "Start Date" });
                await DateResult.ShowAsync();
                // Cancelling the start picker zeroes both range values and returns without
                // reloading.
                if (!DateResult.Ok)
                {
                    RangeFrom = 0;
                    RangeTo = 0;
                    return;
                }
                else
                {
                    StartDate = DateResult.SelectedDate.ToString("yyyy-MM-dd");
                    TempDateTime = StartDate + " 00:00:00";
                    PassedTimeStart = DateResult.SelectedDate;
                    DateTime FromUTC = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    // Seconds from the UTC epoch to the chosen date converted from local time to
                    // UTC, so on a device one hour ahead of UTC the result is 3600 less than the
                    // count to UTC midnight of that day.
                    RangeFrom = Convert.ToInt32((PassedTimeStart.ToUniversalTime() - FromUTC).TotalSeconds);
                }
                DateResult = new DatePicker(
                    new DatePickerConfig() { HeaderText = "End Date", MinimumDate = PassedTimeStart, SelectedDate = PassedTimeStart.AddDays(6) });
                await DateResult.ShowAsync();
                // Cancelling here also zeroes RangeFrom, so a half-chosen range is thrown away
                // rather than kept.
                if (!DateResult.Ok)
                {
                    RangeFrom = 0;
                    RangeTo = 0;
                    return;
                }
                else
                {
                    EndDate = DateResult.SelectedDate.ToString("yyyy-MM-dd");
                    TempDateTime = EndDate + " 00:00:00";
                    // The end date is rebuilt from the text "yyyy-MM-dd 00:00:00", so any time of
                    // day is dropped and RangeTo always points at local midnight of the end day.
                    PassedTimeEnd = Convert.ToDateTime(TempDateTime);
                    DateTime FromUTC = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    RangeTo = Convert.ToInt32((PassedTimeEnd.ToUniversalTime() - FromUTC).TotalSeconds);
                }
                await GetAnomalousShifts();
            }
            catch (Exception ex)
            {
                string err = "There was an error whilst selecting dates (Anomalous Shifts): " + ex.Message;
                Audit AuditLog = new Audit();
                AuditLog.AuditLog(err);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnBackButtonPressed, AnomalousShifts"); } catch { }
            // Returning true consumes the hardware back press, so the page never navigates back
            // this way.
            return true;
        }
    }
}
