/*
 * Handles the event builder's per-row status, start and finish buttons, and the occurrence list
 * for one shift or for a time range. Each row button highlights the tapped EventItem and asks for
 * a choice. The choice is applied to every highlighted item in MyEventItems, which is then
 * regrouped by venue, location and role into GroupedEvent and rebound to EventListView.
 * ViewOccurrence fetches occurrences, lists only the top-level ones with a status text and colour,
 * and fades in the occurrence frame. Tapping a row opens the occurrence in a pushed page.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using ZALTALIA.Core.Helpers;
using Utils;
using Xamarin.Essentials;
using Xamarin.Forms.Maps;
using Plugin.AudioRecorder;
using Newtonsoft.Json;
using Xamarin.Forms.PlatformConfiguration;
using Plugin.Media;
using Plugin.Media.Abstractions;
using ZALTALIA.Core.Controls;
using Rg.Plugins.Popup.Services;
using Newtonsoft.Json.Linq;
using Plugin.Geolocator;
using TimePicker = ZALTALIA.Core.Controls.TimePicker;

namespace ZALTALIA.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManageStaff : ContentPage
    {
        private async void StatusButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Breadcrumb logging sits in an empty catch so a missing crash-reporting
                // dependency never stops the handler.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("StatusButton_Clicked, ManageStaff");
            }
            catch { }

            try
            {
                // The button's CommandParameter is the row's EventItem. A wrong sender or
                // parameter gives null, and the resulting exception is caught and audited below.
                var EventData = (sender as Button).CommandParameter as EventItem;

                EventData.HighlightColour = Color.FromHex(Settings.Accent);
                EventData.Highlighted = true;

                // A dismissed sheet can return null, which is not "Cancel". It then enters the
                // loop, matches no branch, and only clears the highlight and regroups.
                string answer = await UserDialogs.Instance.ActionSheetAsync("Shift Status: (Unallocated shifts can only be shared).", "Cancel", null, null, "Unallocate", "Notify/Share", "Confirm");

                if (answer != "Cancel")
                {
                    // The source is detached before the items change and is rebound to a fresh
                    // grouping afterwards.
                    EventListView.ItemsSource = null;
                    foreach (EventItem events in MyEventItems)
                    {
                        if (events.Highlighted == true)
                        {
                            events.Highlighted = false;
                            events.HighlightColour = Color.FromHex(Settings.Primary);

                            // Unallocate clears the staff to id 0 and a placeholder name.
                            // Notify/Share picks its label by whether staff is assigned and uses 1
                            // in both cases. Confirm needs assigned staff; otherwise the item is
                            // only unhighlighted.
                            if (answer == "Unallocate")
                            {
                                events.ShiftStatus = "Unallocated";
                                events.ShiftStatusInt = 0;
                                events.StaffID = 0;
                                events.StaffName = "Staff";
                            }
                            else if (answer == "Notify/Share")
                            {
                                if (events.StaffID != 0)
                                {
                                    events.ShiftStatus = "Notify";
                                }
                                else
                                {
                                    events.ShiftStatus = "Share";
                                }
                                events.ShiftStatusInt = 1;
                            }
                            else if (answer == "Confirm" && events.StaffID != 0)
                            {
                                events.ShiftStatus = "Confirm";
                                events.ShiftStatusInt = 2;
                            }
                        }
                    }

                    // The grouping key is "Venue: Location - Role", e.g. "Main Hall: Door A -
                    // Steward". The new collection replaces the GroupedEvent field, which
                    // EventCancelButton_Clicked clears.
                    var QueriedResult = from EventContents in MyEventItems
                                        group EventContents by (EventContents.VenueName + ": " + EventContents.LocationName + " - " + EventContents.RoleName) into GroupedEvent
                                        select new Grouping<string, EventItem>(GroupedEvent.Key, GroupedEvent);

                    GroupedEvent = new System.Collections.ObjectModel.ObservableCollection<Grouping<string, EventItem>>(QueriedResult);
                    EventListView.ItemsSource = GroupedEvent;
                }
                else
                {
                    // Cancelling unhighlights only the tapped row.
                    EventData.Highlighted = false;
                    EventData.HighlightColour = Color.FromHex(Settings.Primary);
                }
            }
            catch (Exception a)
            {
                string body = "There was en error whilst clicking a status button in the event view (Add Shifts): " + a.Message + ".";

                Audit a1 = new Audit();
                a1.AuditLog(body);
            }
        }

        private async void StartTimeButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("StaffButton_Clicked, ManageStaff");
            }
            catch { }

            try
            {
                var EventData = (sender as Button).CommandParameter as EventItem;

                EventData.HighlightColour = Color.FromHex(Settings.Accent);
                EventData.Highlighted = true;

                TimePickerConfig c = new TimePickerConfig();
                // Times are stored as strings and parsed back with TimeSpan.Parse. A malformed
                // value throws, and that exception is caught and audited.
                c.SelectedTime = TimeSpan.Parse(EventData.StartTime);
                c.HeaderText = "Start Time";

                TimePicker t = new TimePicker(c);
                await t.ShowAsync();

                if (t.Ok)
                {
                    EventListView.ItemsSource = null;
                    foreach (EventItem events in MyEventItems)
                    {
                        if (events.Highlighted == true)
                        {
                            // The custom format needs the escaped colon and gives two-digit hours,
                            // e.g. 9:05 becomes "09:05". Every highlighted row gets the same time.
                            events.StartTime = t.SelectedTime.ToString(@"hh\:mm");
                            events.Highlighted = false;
                            events.HighlightColour = Color.FromHex(Settings.Primary);
                        }
                    }

                    var QueriedResult = from EventContents in MyEventItems
                                        group EventContents by (EventContents.VenueName + ": " + EventContents.LocationName + " - " + EventContents.RoleName) into GroupedEvent
                                        select new Grouping<string, EventItem>(GroupedEvent.Key, GroupedEvent);

                    GroupedEvent = new System.Collections.ObjectModel.ObservableCollection<Grouping<string, EventItem>>(QueriedResult);
                    EventListView.ItemsSource = GroupedEvent;

                    t = null;
                }
                else
                {
                    // Cancelling the picker leaves every time unchanged and unhighlights only the
                    // tapped row.
                    EventData.Highlighted = false;
                    EventData.HighlightColour = Color.FromHex(Settings.Primary);
                }
            }
            catch (Exception a)
            {
                string body = "There was en error whilst clicking a staff button in the event view (Add Shifts): " + a.Message + ".";

                Audit a1 = new Audit();
                a1.AuditLog(body);
            }
        }

        private async void FinishButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("StaffButton_Clicked, ManageStaff");
            }
            catch { }

            try
            {
                var EventData = (sender as Button).CommandParameter as EventItem;

                EventData.HighlightColour = Color.FromHex(Settings.Accent);
                EventData.Highlighted = true;

                TimePickerConfig c = new TimePickerConfig();
                // This mirrors the start-time handler but edits FinishTime. No check against the
                // start time is made here.
                c.SelectedTime = TimeSpan.Parse(EventData.FinishTime);
                c.HeaderText = "Finish Time";

                TimePicker t = new TimePicker(c);
                await t.ShowAsync();

                if (t.Ok)
                {
                    foreach (EventItem events in MyEventItems)
                    {
                        if (events.Highlighted == true)
                        {
                            events.FinishTime = t.SelectedTime.ToString(@"hh\:mm");
                            events.Highlighted = false;
                            events.HighlightColour = Color.FromHex(Settings.Primary);
                        }
                    }

                    var QueriedResult = from EventContents in MyEventItems
                                        group EventContents by (EventContents.VenueName + ": " + EventContents.LocationName + " - " + EventContents.RoleName) into GroupedEvent
                                        select new Grouping<string, EventItem>(GroupedEvent.Key, GroupedEvent);

                    GroupedEvent = new System.Collections.ObjectModel.ObservableCollection<Grouping<string, EventItem>>(QueriedResult);
                    // The list is unbound just before rebinding here, not before the loop as in
                    // the other two handlers.
                    EventListView.ItemsSource = null;
                    EventListView.ItemsSource = GroupedEvent;

                    t = null;
                }
                else
                {
                    EventData.Highlighted = false;
                    EventData.HighlightColour = Color.FromHex(Settings.Primary);
                }
            }
            catch (Exception a)
            {
                string body = "There was en error whilst clicking a staff button in the event view (Add Shifts): " + a.Message + ".";

                Audit a1 = new Audit();
                a1.AuditLog(body);
            }
        }

        private async Task ViewOccurrence(ListItems shift)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("ViewOccurrence, ManageStaff");
            }
            catch { }

            //***This is new to fix a row text selection bug
            HistoricalOccurrences.Clear();
            // Both collections are emptied before loading so no rows from a previous view remain.
            // ChildOccurrences is not refilled in this method.
            ChildOccurrences.Clear();

            //Store the shift info
            CurrentShift = shift;

            //***This is new to fix a row text selection bug
            HistoricalOccurrencesListView.ItemsSource = null;

            //Display loading dialog
            IProgressDialog loading = Acr.UserDialogs.UserDialogs.Instance.Loading("Loading Historic Occurrences", null, null, true, null);

            try
            {
                HttpResponseMessage GetRelevantOccurrences = null;

                //All occurrence history has been requested
                if (shift == null)
                {
                    // The picker index maps 1 to 1 day, 2 to 7, 3 to 14 and 4 to 31. Any other
                    // index, including 0 and -1, falls back to 7.
                    int DaysToPass = 7;

                    switch (ViewPicker.SelectedIndex)
                    {
                        case 1:
                            DaysToPass = 1;
                            break;
                        case 2:
                            DaysToPass = 7;
                            break;
                        case 3:
                            DaysToPass = 14;
                            break;
                        case 4:
                            DaysToPass = 31;
                            break;
                        case -1:
                            DaysToPass = 7;
                            break;
                        default:
                            DaysToPass = 7;
                            break;
                    }

                    OccurrenceTitleText.Text = "All Occurrences";

                    // The range request uses the page's UnixTimestamp field together with the
                    // chosen number of days.
                    GetRelevantOccurrences = await LetsGetData.GetDataAuth("https://portal.example/api/Occurrence/AllOccurencesManager/" + Settings.CoDB + "/" + UnixTimestamp + "/" + DaysToPass);
                }
                else
                {
                    // The shift id is narrowed to int for Settings. An id beyond the int range
                    // throws OverflowException, which the catch below handles.
                    Settings.OccurrenceShiftID = Convert.ToInt32(shift.RotaShiftID);
                    OccurrenceTitleText.Text = "Shift Occurrences";

                    GetRelevantOccurrences = await LetsGetData.GetDataAuth("https://portal.example/api/Occurrence/RelevantOccurencesManager/" + Settings.CoDB + "/" + shift.RotaShiftID);
                }

                string Result = GetRelevantOccurrences.Content.ReadAsStringAsync().Result;

                //Check that the response was successful
                if (GetRelevantOccurrences.IsSuccessStatusCode && GetRelevantOccurrences.Content.ReadAsStringAsync().Result != "[]")
                {
                    // The raw JSON is kept alongside the parsed list.
                    HistoricalOccurencesRaw = Result;

                    //Convert the result into an object usable by the list view
                    var Incidents = JArray.Parse(Result).Children<JObject>();
                    foreach (var Incident in Incidents)
                    {
                        var Inc = Incident.ToObject<IncidentQuestions>();

                        //This will display all parents
                        if (Inc.ParentID == 0)
                        {
                            HistoricalOccurrences.Add(Inc);
                        }

                        // Status 0 is shown as "Open" and 1 as "Closed". Any other value shows
                        // "Unknown" in the theme's button text colour.
                        switch (Inc.Status)
                        {
                            case 0:
                                Inc.StatusText = "Open";
                                Inc.StatusColour = Color.FromHex("#00ff00");
                                break;
                            case 1:
                                Inc.StatusText = "Closed";
                                Inc.StatusColour = Color.FromHex("#990000");
                                break;
                            default:
                                Inc.StatusText = "Unknown";
                                Inc.StatusColour = Color.FromHex(Settings.ButtonText);
                                break;
                        }
                    }

                    // The frame fades in before the list is bound to the filled collection.
                    OccurrenceFrame.Opacity = 0;
                    OccurrenceFrame.IsVisible = true;
                    await OccurrenceFrame.FadeTo(1, 250);

                    HistoricalOccurrencesListView.ItemsSource = HistoricalOccurrences;
                }
                else if (GetRelevantOccurrences.IsSuccessStatusCode && GetRelevantOccurrences.Content.ReadAsStringAsync().Result == "[]")
                {
                    // For an empty array the frame still opens with an empty list, and the alert
                    // points to the plus button for logging a new occurrence.
                    loading.Hide();

                    OccurrenceFrame.Opacity = 0;
                    OccurrenceFrame.IsVisible = true;
                    await OccurrenceFrame.FadeTo(1, 250);

                    HistoricalOccurrencesListView.ItemsSource = HistoricalOccurrences;

                    await DisplayAlert("Alert", "No occurrence data was found, you are able to log an occurrence using the plus button.", "Ok");
                }
                else
                {
                    // Any failed status is alerted and audited together with the server's response
                    // body.
                    loading.Hide();

                    await DisplayAlert("Alert", "There has been an error whilst gathering your occurrence data, please try again later", "Ok");

                    string t = "There was a server error whilst gathering occurrences: " + GetRelevantOccurrences.Content.ReadAsStringAsync().Result;

                    Audit a = new Audit();
                    a.AuditLog(t);
                }

                // The dialog is hidden again on every path that does not throw. Some paths have
                // already hidden it above.
                loading.Hide();
                GetRelevantOccurrences = null;
            }
            catch (Exception a)
            {
                loading.Hide();

                await DisplayAlert("Alert", "There has been an error whilst gathering your occurrence data, please try again later", "Ok");

                string t = "There was a critical error whilst gathering occurrence (Schedule): " + a.Message;

                Audit a1 = new Audit();
                a1.AuditLog(t);
            }

            return;
        }

        private async void HistoricalOccurrencesListView_ItemTapped(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("HistoricalOccurrencesListView_ItemTapped, ManageStaff");
            }
            catch { }

            // Clearing SelectedItem below raises this handler again with null, and this check
            // returns on that call.
            if (e.SelectedItem == null)
                return;

            //This is made null to deal with a bug that causes two items in the listview to be highlighted (One from original tap and one from push)
            HistoricalOccurrencesListView.SelectedItem = null;

            // An item of another type becomes null after the as-cast and is passed to
            // ViewOccurrences as null.
            var Occurrence = e.SelectedItem as IncidentQuestions;

            await Navigation.PushAsync(new ViewOccurrences(Occurrence));
        }

        private void HistoricalOccurrence_InfoButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // This handler only records a breadcrumb.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("HistoricalOccurrence_InfoButton_Clicked, ManageStaff");
            }
            catch { }
        }
    }
}
