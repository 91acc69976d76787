/*
 * Lets staff change a child occurrence's status on the server and keeps a list of welfare
 * notifications with a badge count on the page's first toolbar item. AlterStatusChild picks Open,
 * Close or Delete from an action sheet and posts the new status. It then reloads the current shift
 * and either returns to the parent occurrence frame or rebuilds the child list from
 * HistoricalOccurencesRaw. CheckForWelfareNotifications rebuilds WelfareNotifications and
 * BadgeCount from the server each time it runs, while DestroyNotification removes one entry and
 * adjusts the same two values locally. Each method first sends a crash-reporting breadcrumb and
 * ignores any error from it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ZALTALIA.Core.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Geolocator;
using Plugin.Iconize;
using Plugin.Media;
using Plugin.Media.Abstractions;
using SignaturePad.Forms;
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ZALTALIA.Core.Utils;
using Color = Xamarin.Forms.Color;

namespace ZALTALIA.Core {
    public partial class ManageStaff : ContentPage {

        #region status alterations

        /// <summary>
        /// Event handler, so it is async void and any exception thrown by the HTTP call or JSON
        /// parsing is not caught here.
        /// </summary>
        async void AlterStatusChild(object sender, EventArgs e) {
            try {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("AlterStatusChild, ManageStaff");
            } catch { }

            // The action sheet returns the label of the tapped button, and "Cancel" is also the
            // cancel button's label. Open maps to status 0, Close to 1 and Delete to 2.
            var action = await Acr.UserDialogs.UserDialogs.Instance.ActionSheetAsync("Update " + ChildOccurrenceTitle.Text + "'s status", "Cancel", null, null, "Open", "Close", "Delete");
            string result = "";

            // Both list views are detached while the status changes, and every path that ends the
            // method rebinds them, except a successful delete that hides the child frame.
            HistoricalOccurrencesListView.ItemsSource = null;
            ChildOccurrencesListView.ItemsSource = null;

            switch (action) {
                case "Cancel":
                    // Nothing has changed yet, so this only rebinds the existing collections and
                    // stops before any request is sent.
                    HistoricalOccurrencesListView.ItemsSource = HistoricalOccurrences;
                    ChildOccurrencesListView.ItemsSource = ChildOccurrences;
                    return;
                case "Open":
                    ChildOccurrenceStatusID = 0;
                    ChildOccurrenceStatus.Text = "Open";
                    ChildOccurrenceStatus.TextColor = Color.FromHex("#00ff00");
                    result = "Opened";
                    break;
                case "Close":
                    ChildOccurrenceStatusID = 1;
                    ChildOccurrenceStatus.Text = "Closed";
                    ChildOccurrenceStatus.TextColor = Color.FromHex("#990000");
                    result = "Closed";
                    break;
                case "Delete":
                    // Delete asks for a second confirmation, and declining it restores the list
                    // bindings and returns exactly as Cancel does.
                    var deleteConfirmation = await DisplayAlert("Alert", "Are you sure you wish to delete this occurrence and any sub occurrences. This is perminant!", "Yes", "No");

                    if (deleteConfirmation)
                    {
                        ChildOccurrenceStatusID = 2;
                        ChildOccurrenceStatus.Text = "Delete";
                        ChildOccurrenceStatus.TextColor = Color.FromHex(Settings.ControlNormal);
                        result = "Deleted";
                    }
                    else
                    {
                        HistoricalOccurrencesListView.ItemsSource = HistoricalOccurrences;
                        ChildOccurrencesListView.ItemsSource = ChildOccurrences;
                        return;
                    }
                    break;
            }



            IUserDialogs dialog = Acr.UserDialogs.UserDialogs.Instance;
            // The loading dialog stays open until one of the two response branches hides it.
            IProgressDialog progress = dialog.Loading("Updating Occurrence Status", null, null, true, null);

            // Only the company database, the occurrence id parsed from the label, the chosen
            // status, the staff id and the browser version are filled in. Convert.ToInt32 throws
            // if ChildOccurrenceID.Text is not numeric.
            var newIncident = JsonConvert.SerializeObject(new IncidentQuestions {
                CoDB = Settings.CoDB,
                IncidentID = Convert.ToInt32(ChildOccurrenceID.Text),
                Status = ChildOccurrenceStatusID,
                StaffID = Settings.StaffID,
                BrowserVersion = Settings.BrowserVersion
            });

            HttpResponseMessage s = await LetsGetData.PostDataAuth("https://api.occurrencehub.example/portal/Occurrence/UpdateOccurrenceStatus/", newIncident);

            // The body is read but not used; only the status code decides which branch runs.
            var x = s.Content.ReadAsStringAsync().Result;

            if (s.IsSuccessStatusCode) {
                progress.Hide();

                await DisplayAlert("Submitted", $"You have successfully updated occurrence {ChildOccurrenceID.Text} {ChildOccurrenceTitle.Text}'s status to {result}.", "Ok");

                // Refreshes the page's occurrence data for CurrentShift before the child view is
                // rebuilt from it.
                await ViewOccurrence(CurrentShift);

                // After a delete the child no longer exists, so the parent ids are reset to 0 and
                // the view fades back to the main occurrence frame. Because the child frame is
                // then hidden, the rebuild block below is skipped.
                if (ChildOccurrenceStatusID == 2)
                {
                    ParentFormID = 0;
                    ParentIncidentID = 0;

                    await ChildOccurrenceFrame.FadeTo(0, 250);

                    ChildOccurrenceFrame.IsVisible = false;

                    // Opacity is set to 0 before making the frame visible, so the 250 ms fade-in
                    // starts from transparent rather than flashing in.
                    OccurrenceFrame.Opacity = 0;
                    OccurrenceFrame.IsVisible = true;

                    await OccurrenceFrame.FadeTo(1, 250);
                }

                if (ChildOccurrenceFrame.IsVisible)
                {
                    // Rebuilds the child list from the raw history JSON. Only records whose
                    // ParentID equals this occurrence's id are added, so a child with id 42
                    // collects every record with ParentID 42.
                    foreach (JObject o in JArray.Parse(HistoricalOccurencesRaw).Children<JObject>())
                    {
                        IncidentQuestions data = o.ToObject<IncidentQuestions>();

                        if (data.ParentID == Convert.ToInt32(ChildOccurrenceID.Text))
                        {
                            ChildOccurrences.Add(data);
                            // Each record is added to the collection first, and its display text
                            // and colour are then set from the status. A value other than 0 or 1
                            // shows "Unknown".
                            switch (data.Status)
                            {
                                case 0:
                                    data.StatusText = "Open";
                                    data.StatusColour = Color.FromHex("#00ff00");
                                    break;
                                case 1:
                                    data.StatusText = "Closed";
                                    data.StatusColour = Color.FromHex("#990000");
                                    break;
                                default:
                                    data.StatusText = "Unknown";
                                    data.StatusColour = Color.FromHex(Settings.ButtonText);
                                    break;
                            }
                        }
                    }

                    // The label follows ChildOccurrenceStatusID as it was set by the choice above.
                    // Status 2 only reaches this switch when the frame is still visible, and it
                    // falls to "Unknown".
                    switch (ChildOccurrenceStatusID)
                    {
                        case 0:
                            ChildOccurrenceStatus.Text = "Open";
                            ChildOccurrenceStatus.TextColor = Color.FromHex("#00ff00");
                            break;
                        case 1:
                            ChildOccurrenceStatus.Text = "Closed";
                            ChildOccurrenceStatus.TextColor = Color.FromHex("#990000");
                            break;
                        default:
                            ChildOccurrenceStatus.Text = "Unknown";
                            ChildOccurrenceStatus.TextColor = Color.FromHex(Settings.ControlNormal);
                            break;
                    }

                    // Rebinding after the collection has been filled replaces the null sources set
                    // before the request.
                    HistoricalOccurrencesListView.ItemsSource = HistoricalOccurrences;
                    ChildOccurrencesListView.ItemsSource = ChildOccurrences;
                }
            }
            else {
                progress.Hide();

                // On failure ChildOccurrenceStatusID and the label still hold the newly chosen
                // value, and the refresh and rebuild below run the same way as on success.
                await DisplayAlert("Failure", $"An error has occured and occurrence {ChildOccurrenceID.Text} {ChildOccurrenceTitle.Text}'s status has not been altered. Please try again later.", "Ok");

                await ViewOccurrence(CurrentShift);

                if (ChildOccurrenceFrame.IsVisible) {
                    // Same rebuild as in the success branch. Here the frame is never hidden first,
                    // so a failed delete still rebuilds the list and shows "Unknown".
                    foreach (JObject o in JArray.Parse(HistoricalOccurencesRaw).Children<JObject>()) {
                        IncidentQuestions data = o.ToObject<IncidentQuestions>();

                        if (data.ParentID == Convert.ToInt32(ChildOccurrenceID.Text)) {
                            ChildOccurrences.Add(data);
                            switch (data.Status) {
                                case 0:
                                    data.StatusText = "Open";
                                    data.StatusColour = Color.FromHex("#00ff00");
                                    break;
                                case 1:
                                    data.StatusText = "Closed";
                                    data.StatusColour = Color.FromHex("#990000");
                                    break;
                                default:
                                    data.StatusText = "Unknown";
                                    data.StatusColour = Color.FromHex(Settings.ButtonText);
                                    break;
                            }
                        }
                    }

                    switch (ChildOccurrenceStatusID) {
                        case 0:
                            ChildOccurrenceStatus.Text = "Open";
                            ChildOccurrenceStatus.TextColor = Color.FromHex("#00ff00");
                            break;
                        case 1:
                            ChildOccurrenceStatus.Text = "Closed";
                            ChildOccurrenceStatus.TextColor = Color.FromHex("#990000");
                            break;
                        default:
                            ChildOccurrenceStatus.Text = "Unknown";
                            ChildOccurrenceStatus.TextColor = Color.FromHex(Settings.ControlNormal);
                            break;
                    }

                    HistoricalOccurrencesListView.ItemsSource = HistoricalOccurrences;
                    ChildOccurrencesListView.ItemsSource = ChildOccurrences;
                }
            }
        }

        #endregion

        #region Check for welfare

        /// <summary>
        /// Replaces the whole notification list on each call. UpdateWelfareNotification runs
        /// afterwards whether the request succeeds, returns an error status or throws.
        /// </summary>
        public async Task CheckForWelfareNotifications() {
            try {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("CheckForWelfareNotifications, ManageStaff");
            } catch { }

            try {
                // Flag set on the page before the request is made.
                CheckForWelfare = true;

                HttpResponseMessage response = await LetsGetData.GetDataAuth($"https://api.occurrencehub.example/portal/message/GetWelfareNotifications/{Settings.CoDB}");
                var conResult = response.Content.ReadAsStringAsync().Result;

                // The list and the count are reset before the status is checked, so an error
                // response leaves them empty without updating the badge shown on screen.
                WelfareNotifications.Clear();
                BadgeCount = 0;

                // A body of exactly "[]" is treated as having no notifications. Any other
                // successful body is parsed as a JSON array of notification objects.
                if (response.IsSuccessStatusCode && response.Content.ReadAsStringAsync().Result != "[]") {
                    JEnumerable<JObject> data = JArray.Parse(conResult).Children<JObject>();

                    foreach (JObject o in data) {
                        Utils.WelfareNotifications result = o.ToObject<Utils.WelfareNotifications>();

                        // AlertType picks the icon, title and colour, from -1 for a message up to
                        // 4 for a lack-of-movement alert. Unlisted values only get the primary
                        // colour and keep whatever icon and title came from the JSON.
                        switch (result.AlertType) {
                            case -1:
                                result.NotificationIcon = "md-notifications";
                                result.NotificationTitle = "New Message";
                                result.NotificationColour = Color.FromHex(Settings.Primary);
                                break;
                            case 0:
                                result.NotificationIcon = "md-block";
                                result.NotificationTitle = "Duress Alert";
                                result.NotificationColour = Color.DarkRed;
                                break;
                            case 1:
                                result.NotificationIcon = "md-thumbs-up";
                                result.NotificationTitle = "Welfare Failure";
                                result.NotificationColour = Color.Gold;
                                break;
                            case 2:
                                result.NotificationIcon = "md-alarm-on";
                                result.NotificationTitle = "Failure To Book On";
                                result.NotificationColour = Color.Gold;
                                break;
                            case 3:
                                result.NotificationIcon = "md-alarm-off";
                                result.NotificationTitle = "Failure To Book Off";
                                result.NotificationColour = Color.Gold;
                                break;
                            case 4:
                                result.NotificationIcon = "md-sms-failed";
                                result.NotificationTitle = "Lack Of Movement Alert";
                                result.NotificationColour = Color.DarkGreen;
                                break;
                            default:
                                result.NotificationColour = Color.FromHex(Settings.Primary);
                                break;
                        }

                        NoNotificationsLabel.IsVisible = false;
                        WelfareListView.IsVisible = true;

                        WelfareNotifications.Add(result);

                        // The badge counts every item in the array, so three notifications give a
                        // badge of "3".
                        BadgeCount++;
                    }
                    // The badge is attached to the first toolbar item, and First throws if the
                    // page has none.
                    DependencyService.Get<IToolbarItemBadgeService>().SetBadge(this, ToolbarItems.First(), Convert.ToString(BadgeCount), Color.Red, Color.White);

                    WelfareListView.ItemsSource = WelfareNotifications;
                }
                else if(response.IsSuccessStatusCode && response.Content.ReadAsStringAsync().Result == "[]" && StaffWelfareListView.IsVisible == false) {
                    WelfareListView.IsVisible = false;
                    NoNotificationsLabel.IsVisible = true;
                    DependencyService.Get<IToolbarItemBadgeService>().SetBadge(this, ToolbarItems.First(), Convert.ToString(BadgeCount), Color.Red, Color.White);
                }

                await UpdateWelfareNotification();
            } catch (Exception ex) {
                var error = $"There was en error whilst loading a welfare notification (Add Shifts): {ex.Message}.";

                new Audit().AuditLog(error);

                await UpdateWelfareNotification();
            }
        }

        #endregion

        #region close off welfare notification

        /// <summary>
        /// Removes one notification from the local list and badge only; no request is sent from
        /// this method.
        /// </summary>
        async Task DestroyNotification(Utils.WelfareNotifications notification) {
            try {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("DestroyNotification, ManageStaff");
            } catch { }

            try {
                // The list view is pointed at a new empty collection while WelfareNotifications is
                // edited, then rebound below if anything remains.
                WelfareListView.ItemsSource = new ObservableCollection<Utils.WelfareNotifications>();

                int count = 0;
                int index = -1;

                // Each entry whose ID matches lowers BadgeCount by one, while index keeps the
                // position of the last match. With IDs [5, 7, 5] and notification 5, the count
                // drops by 2 and only position 2 is removed.
                foreach (Utils.WelfareNotifications notif in WelfareNotifications) {
                    if (notif.ID == notification.ID) {
                        BadgeCount--;
                        index = count;
                    }

                    count++;
                }

                // If no entry matches, index stays -1, nothing is removed and the badge is reset
                // to the unchanged count.
                if (index != -1) {
                    WelfareNotifications.RemoveAt(index);
                }

                DependencyService.Get<IToolbarItemBadgeService>().SetBadge(this, ToolbarItems.First(), Convert.ToString(BadgeCount), Color.Red, Color.White);

                // When the last notification is gone, both welfare lists are hidden and the
                // empty-state label is shown instead.
                if (WelfareNotifications.Count != 0) {
                    WelfareListView.ItemsSource = WelfareNotifications;
                }
                else {
                    WelfareListView.IsVisible = false;
                    StaffWelfareListView.IsVisible = false;
                    NoNotificationsLabel.IsVisible = true;
                }
            } catch { }
        }
    }
}
#endregion
