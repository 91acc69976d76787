/*
 * Event handlers for the staff management page. An occurrence button copies its row's shift ID and
 * venue name into Settings and then opens that occurrence. The range picker stores its choice and
 * reloads shifts. A shared close handler fades out and hides the dialog that the button's ClassId
 * names. The two date entries open a picker dialog instead of taking typed text. Handlers first
 * send a crash-reporting breadcrumb, and failures are written to the Audit log.
 */
using ZALTALIA.Core.Controls;
using ZALTALIA.Core.Helpers;
using Plugin.Geolocator;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Extensions;
using System;
using Syncfusion.SfPicker.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Utils;

namespace ZALTALIA.Core
{
    public partial class ManageStaff : ContentPage
    {
        /// <summary>
        /// The clicked IconButton carries its ListItems row as CommandParameter. A null sender or
        /// parameter throws inside the try, and the error is audited rather than rethrown.
        /// </summary>
        public async void OccurrenceClick(object sender, EventArgs e)
        {
            // The breadcrumb call has its own try with an empty catch, so a failure in the
            // crash-reporting service cannot stop the rest of the handler.
            try
            {
                Xamarin.Forms.DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OccurrenceClick, ManageStaff");
            }
            catch { }
            try
            {
                Xamarin.Forms.Button CurrentButton = (sender as Plugin.Iconize.IconButton);
                Utils.ListItems MyListItem = CurrentButton.CommandParameter as Utils.ListItems;
                Settings.StaffShiftID = MyListItem.RotaShiftID;
                Settings.StaffVenueName = MyListItem.VenueName;
                await ViewOccurrence(MyListItem);
            }
            catch (Exception ex)
            {
                string AuditMessage = "Occurence click (Manage Staff): " + ex.Message;
                Audit x = new Audit();
                x.AuditLog(AuditMessage);
            }
        }

        /// <summary>
        /// The index is saved on every change, but shifts are fetched only when HasLoadedData is
        /// true, so a change made before data has loaded only stores the range.
        /// </summary>
        private async void ViewPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            Settings.ManagementSelectedRange = ViewPicker.SelectedIndex;
            if (HasLoadedData)
            {
                await GetShifts();
            }
        }        

        private async void Close_Clicked(object sender, EventArgs e)
        {
            try
            {
                Xamarin.Forms.DependencyService.Get<ICrashlytics>().UpdateCrashlytics("Close_Clicked, ManageStaff");
            }
            catch { }
            try
            {
                // ClassId names the dialog to close. Three known views get extra cleanup, and any
                // other name is looked up with FindByName. If nothing matches, FadeTo fails and
                // the error goes to the audit log.
                string ViewName = (sender as Plugin.Iconize.IconButton).ClassId;
                switch (ViewName)
                {
                    case "SiteSearchView":
                        // The view fades to zero opacity over 250 ms before IsVisible is cleared,
                        // which animates the close and then takes the view out of layout and
                        // input.
                        await SitePickerView.FadeTo(0, 250);
                        SitePickerView.IsVisible = false;
                        break;
                    case "SingleEventView":
                        MySingleEventItem.Clear();
                        await SingleEventView.FadeTo(0, 250);
                        SingleEventView.IsVisible = false;
                        break;
                    case "AllocateStaffView":
                        // Every event item is unhighlighted and reset to the primary colour, so no
                        // selection carries over to the next time the view opens.
                        foreach (EventItem events in MyEventItems)
                        {
                            events.Highlighted = false;
                            events.HighlightColour = Color.FromHex(Settings.Primary);
                        }
                        await AllocateStaffView.FadeTo(0, 250);
                        AllocateStaffView.IsVisible = false;
                        break;
                    default:
                        var view = this.FindByName<View>(ViewName);
                        await view.FadeTo(0, 250);
                        view.IsVisible = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                string AuditMessage = "There was an error whilst closing a dialog (Manage Tasking): " + ex.Message;
                Audit x = new Audit();
                x.AuditLog(AuditMessage);
            }
        }

        private async void DateStartInput_Focused(object sender, FocusEventArgs e)
        {
            // The entry loses focus at once so no keyboard edit happens, and the date is chosen in
            // the picker dialog instead.
            DateStartInput.Unfocus();

            // The text must match "dd-MM-yy" exactly, so "05-03-24" gives 5 March 2024. Any other
            // format makes ParseExact throw a FormatException.
            var DateResult = new Controls.DatePicker(
                new DatePickerConfig()
                {
                    HeaderText = "Start Date",
                    SelectedDate = DateTime.ParseExact(DateStartInput.Text, "dd-MM-yy", null)
                }
            );

            await DateResult.ShowAsync();

            // A cancelled dialog leaves the existing text unchanged.
            if (!DateResult.Ok)
            {
                return;
            }

            DateStartInput.Text = DateResult.SelectedDate.ToString("dd-MM-yy");
        }

        private async void DateFinishInput_Focused(object sender, FocusEventArgs e)
        {
            DateFinishInput.Unfocus();

            // Follows the same parse, show and write-back steps as the start date, using the
            // finish entry and its own header.
            var DateResult = new Controls.DatePicker(
                new DatePickerConfig()
                {
                    HeaderText = "End Date",
                    SelectedDate = DateTime.ParseExact(DateFinishInput.Text, "dd-MM-yy", null)
                }
            );

            await DateResult.ShowAsync();

            if (!DateResult.Ok)
            {
                return;
            }
            DateFinishInput.Text = DateResult.SelectedDate.ToString("dd-MM-yy");
        }
    }
}
