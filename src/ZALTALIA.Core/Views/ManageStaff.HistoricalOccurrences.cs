/*
 * Handles two interactions on the staff-management page's occurrence lists. Selecting a historical
 * occurrence does one of two things. It can open an overlay frame of child occurrences, found by
 * filtering the cached JSON in HistoricalOccurencesRaw by ParentID. Otherwise it fetches the full
 * occurrence from the server, stores it and its linking IDs in Settings, and replaces the main
 * page with a new MainMenu. AlterStatus lets the user open, close or delete an occurrence through
 * an action sheet, posts the new status, then reloads through ViewOccurrence(CurrentShift) and,
 * while the child frame is visible, re-adds the matching child rows. Both handlers share
 * ChildOccurrences, the two list views' ItemsSource, HistoricalOccurencesRaw and Settings, and
 * send failures to Audit.AuditLog instead of rethrowing.
 */
using Com.OneSignal.Abstractions;
using ZALTALIA.Core.Helpers;
using Microsoft.AppCenter.Crashes;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Plugin.Settings;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.SfPicker.XForms;
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Utils;
using Newtonsoft.Json.Linq;
using Acr.UserDialogs;
using Plugin.AudioRecorder;
using ModernHttpClient;
using Plugin.Geolocator.Abstractions;
using Plugin.Geolocator;
using SignaturePad.Forms;

namespace ZALTALIA.Core
{
    public partial class ManageStaff : ContentPage
    {
        /// <summary>
        /// Selection handler for an occurrence list. Clearing SelectedItem later in this method
        /// raises the event again with a null item, and the null check below makes that second call
        /// do nothing.
        /// </summary>
        async void HistoricalOccurrenceSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Crash-reporting breadcrumb. Any failure here is swallowed, so a missing dependency
            // service cannot stop the selection from being handled.
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("HistoricalOccurrenceSelected, ManageStaff");
            }
            catch
            {
            }

            try
            {
                var item = ((ListView)sender).SelectedItem as IncidentQuestions;

                if (e.SelectedItem != null)
                {
                    // The shift and site are stored before either branch, so they are set whether
                    // the children are shown or the occurrence itself is opened.
                    Settings.OccurrenceShiftID = Convert.ToInt32(item.RotaShiftID);
                    Settings.OccurrenceVenueID = Convert.ToInt32(item.SiteID);

                    // Emptied on each selection so that children of a previously chosen occurrence
                    // do not remain in the frame.
                    ChildOccurrences.Clear();

                    // While the child frame is already showing, the child lookup is skipped and
                    // the selection goes straight to loading the occurrence from the server.
                    if (!ChildOccurrenceFrame.IsVisible)
                    {
                        // The whole cached array is parsed again on each selection. Each object is
                        // deserialised and kept only if its ParentID equals the selected
                        // IncidentID; for example, if IncidentID is 12, every row with ParentID 12
                        // becomes a child.
                        var occurrencesJson = JArray.Parse(HistoricalOccurencesRaw);

                        foreach (JObject root in occurrencesJson.Children<JObject>())
                        {
                            IncidentQuestions childOccurrence = root.ToObject<IncidentQuestions>();

                            if (childOccurrence.ParentID == item.IncidentID)
                            {
                                ChildOccurrences.Add(childOccurrence);

                                // Maps status codes to a label and a fixed hex colour: 0 is Open,
                                // 1 is Closed, and any other value is Unknown, coloured with the
                                // hex string held in Settings.ButtonText. The object is already in
                                // the list, so these assignments show on the same row.
                                switch (childOccurrence.Status)
                                {
                                    case 0:
                                        childOccurrence.StatusText = "Open";
                                        childOccurrence.StatusColour = Color.FromHex("#00ff00");
                                        break;
                                    case 1:
                                        childOccurrence.StatusText = "Closed";
                                        childOccurrence.StatusColour = Color.FromHex("#990000");
                                        break;
                                    default:
                                        childOccurrence.StatusText = "Unknown";
                                        childOccurrence.StatusColour = Color.FromHex(Settings.ButtonText);
                                        break;
                                }
                            }
                        }

                        // The frame opens only when at least one child was found. An occurrence
                        // with no children falls through and is opened directly, as if the frame
                        // were visible.
                        if (ChildOccurrences.Count() > 0)
                        {
                            // The header shows the parent's own fields. ChildOccurrenceStatusID,
                            // ParentFormID and ParentIncidentID keep the parent's values for the
                            // page's other handlers.
                            ChildOccurrenceDate.Text = item.DateOfIncident;
                            ChildOccurrenceID.Text = item.IncidentID.ToString();
                            ChildOccurrenceTitle.Text = item.FormTitle;
                            ChildOccurrenceDescription.Text = item.FormDescription;
                            ChildOccurrenceStatus.Text = item.StatusText;
                            ChildOccurrenceStatus.TextColor = item.StatusColour;
                            ChildOccurrenceStatusID = item.Status;
                            ParentFormID = item.FormID;
                            ParentIncidentID = item.IncidentID;

                            // Setting ItemsSource to null and then back makes the list rebind to
                            // the same collection instance.
                            ChildOccurrencesListView.ItemsSource = null;
                            ChildOccurrencesListView.ItemsSource = ChildOccurrences;
                            // Opacity is set to 0 before the frame becomes visible, so the 250 ms
                            // FadeTo animates in from fully transparent.
                            ChildOccurrenceFrame.Opacity = 0;
                            ChildOccurrenceFrame.IsVisible = true;
                            await ChildOccurrenceFrame.FadeTo(1, 250, null);

                            ((ListView)sender).SelectedItem = null;

                            // Returning here leaves the user on this page with the frame open,
                            // without fetching anything from the server.
                            return;
                        }
                    }

                    // The loading dialog is hidden explicitly on each path below before any alert
                    // is shown or the page is replaced.
                    var loading = UserDialogs.Instance.Loading("Loading Occurrence");

                    try
                    {
                        // Requests the existing occurrence by company database (Settings.CoDB) and
                        // IncidentID. The body is stored in Settings.ExistingOccurrence before the
                        // status is checked, so on failure that setting holds the error body.
                        HttpResponseMessage occurenceData = await LetsGetData.GetDataAuth("https://occurrences.example/api/Occurrence/ExistingOccurrence/" + Settings.CoDB + "/" + item.IncidentID);

                        HttpContent occurenceDataString = occurenceData.Content;

                        Settings.ExistingOccurrence = occurenceDataString.ReadAsStringAsync().Result;

                        // A non-zero ParentID marks the item as a child. The linked form becomes
                        // the parent's form, HistoricalOccurrenceID becomes the parent's ID, and
                        // the child's own FormID goes into ChildOccurrenceFormID.
                        if (item.ParentID != 0)
                        {
                            Settings.LinkedFormID = Convert.ToInt32(item.ParentFormID);
                            Settings.HistoricalOccurrenceID = item.ParentID;
                            Settings.ChildOccurrenceFormID = item.FormID;
                        }
                        else
                        {
                            // For a top-level occurrence, the linked form and historical ID are
                            // its own, and ChildOccurrenceFormID keeps whatever value it already
                            // had.
                            Settings.LinkedFormID = Convert.ToInt32(item.FormID);
                            Settings.HistoricalOccurrenceID = item.IncidentID;
                        }                            

                        // Both a non-success status code and a body of exactly "[]" (an empty JSON
                        // array) count as failure. In either case the user sees an alert, the body
                        // is written to the audit log, and the page is left unchanged.
                        if (occurenceData.IsSuccessStatusCode == false || occurenceDataString.ReadAsStringAsync().Result == "[]")
                        {
                            loading.Hide();

                            await DisplayAlert("Alert", "There has been an error whilst gathering your occurrence data, please try again later", "Ok");

                            var Err = "There was a server error whilst gathering an occurrence: " + occurenceDataString.ReadAsStringAsync().Result;

                            Audit audit = new Audit();
                            audit.AuditLog(Err);

                            return;
                        }
                        else
                        {
                            loading.Hide();

                            // These flags are set before MainPage is replaced, so the new MainMenu
                            // is built with them already in place.
                            PreserveValues = true;
                            Settings.PageNavigation = 5;
                            Settings.NavToManagement = true;

                            Application.Current.MainPage = new MainMenu();

                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from the request or from reading the body end here. After the
                        // alert and the audit entry, control reaches the line that clears the
                        // list's selection.
                        loading.Hide();

                        await DisplayAlert("Alert", "There has been an error whilst gathering your occurrence data, please try again later", "Ok");

                        var Err = "There was a critical error whilst gathering occurrence data (Schedule): " + ex.Message;
                        Audit audit = new Audit();
                        audit.AuditLog(Err);
                    } 

                    ((ListView)sender).SelectedItem = null;
                }
            }
            catch (Exception ex)
            {
                // Any other exception in the handler is only written to the audit log, with no
                // alert shown to the user.
                var Err = "There was an error whilst selecting an item (Schedule): " + ex.Message;
                Audit audit = new Audit();
                audit.AuditLog(Err);
            }
        }

        /// <summary>
        /// Button handler whose CommandParameter carries the IncidentQuestions row to update.
        /// </summary>
        async void AlterStatus(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("AlterStatus, ManageStaff");
            }
            catch
            {
            }

            Button thisButton = sender as Button;
            IncidentQuestions occurrence = thisButton.CommandParameter as IncidentQuestions;

            // The action sheet returns the label the user chose. Its cancel button returns
            // "Cancel", and no destructive button is passed.
            var result = await UserDialogs.Instance.ActionSheetAsync($"Update {occurrence.Title}'s status", "Cancel", null, cancelToken: null, buttons: new string[] { "Open", "Close", "Delete" });

            var SuccessOutcome = "";

            // Both lists are detached before the row is changed. The cancel and declined-delete
            // paths reattach them straight away.
            HistoricalOccurrencesListView.ItemsSource = null;
            ChildOccurrencesListView.ItemsSource = null;

            // Maps the choice to a status code: Open is 0, Close is 1, and Delete is 2 after a
            // further confirmation. SuccessOutcome holds the past-tense word used in the success
            // message.
            switch (result)
            {
                case "Cancel":

                    HistoricalOccurrencesListView.ItemsSource = HistoricalOccurrences; ;
                    ChildOccurrencesListView.ItemsSource = ChildOccurrences;
                    return;
                case "Open":
                    occurrence.Status = 0;
                    occurrence.StatusText = "Open";
                    occurrence.StatusColour = Color.FromHex("#00ff00");
                    SuccessOutcome = "Opened";
                    break;
                case "Close":
                    occurrence.Status = 1;
                    occurrence.StatusText = "Closed";
                    occurrence.StatusColour = Color.FromHex("#990000");
                    SuccessOutcome = "Closed";
                    break;
                case "Delete":

                    // Deletion needs a second yes/no prompt. Answering No restores both lists and
                    // returns without sending a request.
                    var answer = await DisplayAlert("Alert", "Are you sure you wish to delete this occurrence and any sub occurrences. This is perminant!", "Yes", "No");

                    if (answer == false)
                    {
                        HistoricalOccurrencesListView.ItemsSource = HistoricalOccurrences;
                        ChildOccurrencesListView.ItemsSource = ChildOccurrences;
                        return;
                    }
                    else
                    {
                        // Status 2 is what the request sends for a deletion; locally the row is
                        // labelled "Delete" and coloured with Settings.ButtonText.
                        occurrence.Status = 2;
                        occurrence.StatusText = "Delete";
                        occurrence.StatusColour = Color.FromHex( Settings.ButtonText);
                        SuccessOutcome = "Deleted";
                    }
                    break;
            }

            var loading = UserDialogs.Instance.Loading("Updating Occurrence Status");
            // The payload is a new IncidentQuestions carrying only CoDB, IncidentID, the new
            // Status, StaffID and BrowserVersion. Every other field keeps its default value.
            string statusData = JsonConvert.SerializeObject(new IncidentQuestions
            {
                CoDB = Settings.CoDB,
                IncidentID = occurrence.IncidentID,
                Status = occurrence.Status,
                StaffID = Settings.StaffID,
                BrowserVersion = Settings.BrowserVersion
            });

            HttpResponseMessage resulting = await LetsGetData.PostDataAuth("https://occurrences.example/api/Occurrence/UpdateOccurrenceStatus/", statusData);

            HttpContent resulted = resulting.Content;

            // The response body is read here, but only the status code decides which branch runs.
            var dataResult = resulted.ReadAsStringAsync().Result;

            // Check the return status code
            if (resulting.IsSuccessStatusCode == true)
            {
                loading.Hide();

                await DisplayAlert("Submitted", "You have successfully updated occurrence " + occurrence.IncidentID + " " + occurrence.Title + "'s status to " + SuccessOutcome + ".", "Ok");

                // After a success, the shift's occurrences are reloaded through
                // ViewOccurrence(CurrentShift) before the children are rebuilt.
                await ViewOccurrence(CurrentShift);

                if (ChildOccurrenceFrame.IsVisible)
                {
                    // While the frame is open, rows whose ParentID equals the updated occurrence's
                    // ParentID are added again from the raw JSON. They use the same status mapping
                    // as the selection handler.
                    var occurrencesJson = JArray.Parse(HistoricalOccurencesRaw);

                    foreach (JObject root in occurrencesJson.Children<JObject>())
                    {
                        IncidentQuestions childOccurrence = root.ToObject<IncidentQuestions>();

                        if (childOccurrence.ParentID == occurrence.ParentID)
                        {
                            ChildOccurrences.Add(childOccurrence);

                            switch (childOccurrence.Status)
                            {
                                case 0:
                                    childOccurrence.StatusText = "Open";
                                    childOccurrence.StatusColour = Color.FromHex("#00ff00");
                                    break;
                                case 1:
                                    childOccurrence.StatusText = "Closed";
                                    childOccurrence.StatusColour = Color.FromHex("#990000");
                                    break;
                                default:
                                    childOccurrence.StatusText = "Unknown";
                                    childOccurrence.StatusColour = Color.FromHex(Settings.ButtonText);
                                    break;
                            }
                        }
                    }

                    HistoricalOccurrencesListView.ItemsSource = HistoricalOccurrences; ;
                    ChildOccurrencesListView.ItemsSource = ChildOccurrences;
                    // Returning here skips the block after the if/else, which would otherwise
                    // rebuild the children a second time.
                    return;
                }
            }
            else
            {
                // On failure the user is told the status was not changed, the occurrences are
                // still reloaded, and execution continues to the child rebuild below.
                loading.Hide();

                await DisplayAlert("Failure", "An error has occured and occurrence " + occurrence.IncidentID + " " + occurrence.Title + "'s status has not been altered. Please try again later.", "Ok");

                await ViewOccurrence(CurrentShift);
            }

            // Reached after a failure, or after a success while the frame is hidden; in the latter
            // case the condition is false and nothing more happens.
            if(ChildOccurrenceFrame.IsVisible)
            {
                // Same rebuild as the success branch: children sharing the updated occurrence's
                // ParentID are added again with their status labels and colours.
                var occurrencesJson = JArray.Parse(HistoricalOccurencesRaw);

                foreach (JObject root in occurrencesJson.Children<JObject>())
                {
                    IncidentQuestions childOccurrence = root.ToObject<IncidentQuestions>();

                    if (childOccurrence.ParentID == occurrence.ParentID)
                    {
                        ChildOccurrences.Add(childOccurrence);

                        switch (childOccurrence.Status)
                        {
                            case 0:
                                childOccurrence.StatusText = "Open";
                                childOccurrence.StatusColour = Color.FromHex("#00ff00");
                                break;
                            case 1:
                                childOccurrence.StatusText = "Closed";
                                childOccurrence.StatusColour = Color.FromHex("#990000");
                                break;
                            default:
                                childOccurrence.StatusText = "Unknown";
                                childOccurrence.StatusColour = Color.FromHex(Settings.ButtonText);
                                break;
                        }
                    }
                }

				// Reattaches both lists once the child rows have been added.
				HistoricalOccurrencesListView.ItemsSource = HistoricalOccurrences; ;
				ChildOccurrencesListView.ItemsSource = ChildOccurrences;
			}
        }
    }
}
