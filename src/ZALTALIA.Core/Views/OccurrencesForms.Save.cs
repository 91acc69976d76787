/*
 * Saves a filled-in occurrence form. Non-empty answers become ¬-separated strings, and the user is
 * asked to confirm a blank submission and whether to add notes. The page's shared Required object
 * is then filled from page fields and Settings, serialized and posted. On success, audio and photo
 * go up as separate requests keyed by the returned incident ID. On poor connectivity, a failed
 * post or an exception, the user can append Required to a JSON backlog stored in
 * Settings.OccurrenceBackLog. Save reads and resets page state such as Answers, BackLog, Required,
 * RequiredPhoto, PhotoUrl and audioBase64String, and it consumes several Settings values.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ZALTALIA.Core.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.AudioRecorder;
using Plugin.Geolocator;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    public partial class OccurrencesForms : ContentPage
    {
        /// <summary>
        /// IgnoreBlank skips the blank-occurrence confirmation; every other prompt in the flow is
        /// still shown.
        /// </summary>
        public async Task Save(bool IgnoreBlank)
        {
            // Records a crash-reporting breadcrumb, and any failure is swallowed so that reporting
            // can never stop a save.
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SaveOccurrences, OccurrencesForms");
            }
            catch { }
            // Answers is rebuilt from FormQuestions on every call, so a repeated save does not
            // duplicate earlier entries.
            Answers.Clear();
            try
            {
                foreach (var x in FormQuestions)
                {
                    // Photo questions are blanked, so they never reach Answers; the photo travels
                    // separately through PhotoUrl and PhotoFile.
                    if (x.QuestionType == (int)QuestionType.Photos)
                    {
                        x.Answers = null;
                        x.Answer = "";
                    }
                    if (x.Answer != null && x.Answer != "")
                    {
                        // Each answer is encoded as ID¬QuestionType¬Answer, so question 12 of type
                        // 3 answered "Yes" becomes "12¬3¬Yes".
                        Answers.Add(x.ID + "¬" + x.QuestionType + "¬" + x.Answer);
                    }
                }
            }
            catch
            {
            }

            // A submission counts as blank only when there is no audio, no photo and no non-empty
            // answer; declining returns before anything is posted or persisted.
            if (!IgnoreBlank && audioBase64String == null && PhotoUrl == null && Answers.Count == 0)
            {
                bool yes = await UserDialogs.Instance.ConfirmAsync("You are attempting to upload a blank occurrence, are you sure you wish to do this?", "Blank Occurrence", "Yes", "No");

                if (!yes)
                {
                    return;
                }
            }

            bool notes = await UserDialogs.Instance.ConfirmAsync("Do you need to add any notes?", "Notes:", "Yes", "No");

            if (notes)
            {
                CheckNotes();
            }
            await Task.Delay(1000);

            // Polls every 500 ms until EditorBox is hidden, so NotesResponse is read only after
            // the editor closes; the one-second wait above comes before the first visibility
            // check.
            while (EditorBox.IsVisible)
            {
                await Task.Delay(500);
            }
            var Saving = UserDialogs.Instance.Loading("Saving Occurrence");

            try
            {
                // Adds one extra line with -2 in both the ID and type fields. With TaskDescription
                // "Gate" and notes "Door open", the line is "-2¬-2¬Linked Tag Description: Gate.
                // Door open". With no notes and no answers, it is "Audio Only".
                if (Settings.TaskDescription != string.Empty && NotesResponse != null)
                {
                    Answers.Add("-2¬-2¬Linked Tag Description: " + Settings.TaskDescription + ". " + NotesResponse);
                }
                else if (Settings.TaskDescription != string.Empty && NotesResponse == null)
                {
                    Answers.Add("-2¬-2¬Linked Tag Description: " + Settings.TaskDescription + ".");
                }
                else if (NotesResponse != null)
                {
                    Answers.Add("-2¬-2¬" + NotesResponse);
                }
                else if (NotesResponse == null && Answers.Count == 0)
                {
                    Answers.Add("-2¬-2¬Audio Only");
                }

                // Historical and parent IDs are copied only when non-zero, so a zero here leaves
                // any value already on Required untouched.
                if (HistoricalIncidentID != 0) Required.IncidentID = HistoricalIncidentID;

                if (ParentID != 0) Required.ParentID = ParentID;

                // Takes a snapshot of Answers after the extra note line has been appended, so the
                // posted AnswersArray includes that line.
                var extras = new string[Answers.Count];
                Answers.CopyTo(extras);

                Required.CoID = Settings.CoID;
                Required.CoDB = Settings.CoDB;
                Required.StaffID = Settings.StaffID;

                // Site precedence is the occurrence's own venue first, then the current venue when
                // the user is booked on, otherwise no site.
                if (OccurrenceVenueID != 0)
                {
                    Required.SiteID = OccurrenceVenueID;
                }
                else if (Settings.BookedOn)
                {
                    Required.SiteID = Settings.CurrentVenueID;
                }
                else
                {
                    Required.SiteID = null;
                }


                if (position != null)
                {
                    // Coordinates are rounded to six decimal places, so 51.50735123 becomes
                    // 51.507351.
                    Required.Latitude = Convert.ToDouble(Math.Round(position.Latitude, 6), CultureDecimal);
                    Required.Longitude = Convert.ToDouble(Math.Round(position.Longitude, 6), CultureDecimal);
                }
                // The date is filled in only when it is still unset, using local time in
                // "yyyy-MM-dd HH:mm:ss" form.
                if (Required.DateOfIncident == null || Required.DateOfIncident == string.Empty)
                {
                    Required.DateOfIncident = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                }

                Required.AnswersArray = extras;
                Required.ParentID = ParentID;
                // A shift chosen for this occurrence takes precedence over the current shift.
                if (Settings.OccurrenceShiftID != 0)
                {
                    Required.ShiftID = Settings.OccurrenceShiftID;
                }
                else
                {
                    Required.ShiftID = Settings.CurrentShiftID;
                }
                Required.FormID = Convert.ToInt64(formID);
                // The linked task ID is used once: it is copied onto Required and then reset to 0,
                // so the next occurrence does not inherit it.
                if (Settings.TaskID != 0)
                {
                    Required.TaskID = Settings.TaskID;
                    Settings.TaskID = 0;
                }
                // Serialized before AudioFile and PhotoFile are assigned below, so the main post
                // carries neither file unless Required already held one. Backlog entries, by
                // contrast, add the Required object itself after those assignments.
                var after = JsonConvert.SerializeObject(Required);
                // BackLog is reloaded from the persisted JSON on every save, so appending Required
                // and re-serializing keeps earlier backlogged entries. Malformed JSON throws into
                // the outer catch.
                BackLog = new ObservableCollection<IncidentUploadNew>();
                if (Settings.OccurrenceBackLog != string.Empty)
                {
                    var ncrJsonString = Settings.OccurrenceBackLog;
                    JArray array = JArray.Parse(ncrJsonString);
                    var campaignArray = array.Children<JObject>();

                    foreach (var campaignJSONObject in campaignArray)
                    {
                        var data = campaignJSONObject.ToObject<IncidentUploadNew>();
                        BackLog.Add(data);
                    }
                }

                if (audioBase64String != null)
                {
                    Required.AudioFile = audioBase64String;
                }
                if (PhotoUrl != null)
                {
                    Required.PhotoFile = PhotoUrl;
                }

                var response = new HttpResponseMessage();
                string ResponseBody = string.Empty;
                bool nbCancel = false;
                bool offLine = false;
                // Any access level below full Internet triggers the prompt. Choosing "Backlog"
                // sets nbCancel and skips the post entirely.
                if (Connectivity.NetworkAccess < NetworkAccess.Internet)
                {
                    Saving.Hide();
                    nbCancel = await UserDialogs.Instance.ConfirmAsync("You appear to have poor connectivity, would you like to backlog the occurrence for upload later, or try to upload now anyway?", "Poor Connectivity", "Backlog", "Try now");
                }

                if (!nbCancel)
                {
                    // The loading dialog is reopened here because the connectivity prompt may have
                    // hidden the first one.
                    Saving = UserDialogs.Instance.Loading("Saving Occurrence");
                    response = await LetsGetData.PostDataAuth("https://www.occurrences.example/portal/Occurrence/OccurrenceReturnID/", after);
                    ResponseBody = response.Content.ReadAsStringAsync().Result;
                    if (!response.IsSuccessStatusCode)
                    {
                        Saving.Hide();
                        offLine = await UserDialogs.Instance.ConfirmAsync("Your occurrence was not able to save properly due to your current connectivity, would you like to backlog it for upload later?", "Alert!", "Yes", "No");
                    }
                    else
                    {
                        // The response body is expected to be the bare numeric incident ID. A
                        // non-numeric body throws into the outer catch.
                        Required.IncidentID = Convert.ToInt32(ResponseBody);
                    }
                }

                // Backlog path: Required is appended to the loaded entries, the whole list is
                // persisted and the page is popped. If serialization throws, the error is audited
                // and execution continues to the status check below.
                if (offLine || nbCancel)
                {
                    BackLog.Add(Required);
                    try
                    {
                        Settings.OccurrenceBackLog = JsonConvert.SerializeObject(BackLog);
                        BackLog.Clear();
                        Saving.Hide();
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Navigation.PopAsync();
                        });
                        return;
                    }
                    catch (Exception ex)
                    {
                        var auditMessage = "There was an error whilst backlogging details (Save) (Occurrences): " + ex.Message;
                        new Audit().AuditLog(auditMessage);
                    }

                }

                // Audio and photo are uploaded only after the main post succeeds, because each
                // needs the incident ID from ResponseBody.
                if (response.IsSuccessStatusCode)
                {

                    Settings.OccurrenceVenueID = 0;
                    NotesResponse = null;
                    if (audioBase64String != null)
                    {

                        // RequiredPhoto is a separate upload object carrying only the company
                        // database, incident ID and one file. It is reset only when an upload
                        // succeeds.
                        RequiredPhoto.CoDB = Settings.CoDB;
                        RequiredPhoto.IncidentID = Convert.ToInt32(ResponseBody);
                        RequiredPhoto.AudioFile = audioBase64String;
                        var progress = UserDialogs.Instance.Loading("Saving Audio (This may take some time)");
                        var informationAudio = JsonConvert.SerializeObject(RequiredPhoto);
                        var response3 = await LetsGetData.PostDataAuth("https://www.occurrences.example/portal/Occurrence/OccurrenceAudio/", informationAudio);

                        string ResponseBody3 = response3.Content.ReadAsStringAsync().Result;

                        if (response3.IsSuccessStatusCode)
                        {
                            audioBase64String = null;
                            RequiredPhoto = new IncidentUploadNew();
                            progress.Hide();
                        }
                        else
                        {
                            progress.Hide();
                            await UserDialogs.Instance.AlertAsync("You have successfully updated occurrence: " + ResponseBody + " but your audio files have failed to upload. This has been backlogged andwill try to sync automatically or on press of the sync button.",
                                "Failure to submit audio", "Ok");
                            // A failed audio upload backlogs the full Required object, which at
                            // this point holds both the AudioFile and the incident ID.
                            BackLog.Add(Required);
                        }
                        progress = null;
                    }

                    if (PhotoUrl != null)
                    {
                        // Because RequiredPhoto is reset only on audio success, a failed audio
                        // upload leaves its AudioFile in this photo request as well.
                        RequiredPhoto.CoDB = Settings.CoDB;
                        RequiredPhoto.IncidentID = Convert.ToInt32(ResponseBody);
                        RequiredPhoto.PhotoFile = PhotoUrl;
                        var progress = UserDialogs.Instance.Loading("Saving Photos (This may take some time)");
                        var informationPhoto = JsonConvert.SerializeObject(RequiredPhoto);
                        var response4 = await LetsGetData.PostDataAuth("https://www.occurrences.example/portal/Occurrence/OccurrencePhoto/", informationPhoto);

                        string ResponseBody4 = response4.Content.ReadAsStringAsync().Result;
                        if (response4.IsSuccessStatusCode)
                        {
                            PhotoUrl = null;
                            audioBase64String = null;
                            RequiredPhoto = new IncidentUploadNew();
                            progress.Hide();
                        }
                        else
                        {
                            progress.Hide();
                            await UserDialogs.Instance.AlertAsync("You have successfully updated occurrence: " + ResponseBody + " but your photo has failed to upload.This has been backlogged andwill try to sync automatically or on press of the sync button.",
                                "Failure to submit photos", "Ok");
                            BackLog.Add(Required);
                        }
                        progress = null;
                    }

                    // This branch is also taken when both uploads succeeded but earlier backlog
                    // entries were loaded, because those entries are still in BackLog and are
                    // persisted again.
                    if (BackLog.Count > 0)
                    {
                        try
                        {
                            Settings.OccurrenceBackLog = JsonConvert.SerializeObject(BackLog);
                            BackLog.Clear();
                        }
                        catch (Exception ex)
                        {
                            var auditMessage = "There was an error whilst saving details (Save) (Occurrences): " + ex.Message;
                            new Audit().AuditLog(auditMessage);
                        }
                        Saving.Hide();
                        await UserDialogs.Instance.AlertAsync("Your report has been submitted under occurrence ID: " + ResponseBody + ".", "Submitted", "Ok");
                        HistoricalIncidentID = 0;
                        FormQuestions.Clear();
                        Required = new IncidentUploadNew();
                        PhotoUrl = null;
                        Settings.OccurrenceShiftID = 0;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Navigation.PopAsync();
                        });
                        return;
                    }

                    // A non-zero HistoricalIncidentID means an existing occurrence was updated.
                    // Unlike the other branches, Required is not replaced here.
                    if (HistoricalIncidentID != 0)
                    {
                        Saving.Hide();
                        await UserDialogs.Instance.AlertAsync("You have successfully updated occurrence: " + ResponseBody + ".", "Submitted", "Ok");
                        var auditMessage = Settings.FirstName + " " + Settings.LastName + " has submitted an occurrence at " + Settings.CurrentVenueID + ", occurrence ID: " + ResponseBody + ".";
                        new Audit().AuditLog(auditMessage);
                        HistoricalIncidentID = 0;
                        FormQuestions.Clear();
                        // Clears the toolbar badge by setting the first toolbar item's count text
                        // to "0".
                        if (BadgeCount > 0)
                        {
                            BadgeCount = 0;
                            IToolbarItemBadgeService service = DependencyService.Get<IToolbarItemBadgeService>();
                            service.SetBadge(this, this.ToolbarItems.First(), Convert.ToString(BadgeCount), Color.Red, Color.White);
                        }
                        PhotoUrl = null;
                        Settings.OccurrenceShiftID = 0;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Navigation.PopAsync();
                        });
                        return;
                    }
                    else
                    {
                        // New-occurrence path: form state and the badge are reset before
                        // navigation is queued.
                        FormQuestions.Clear();
                        Required = new IncidentUploadNew();
                        if (BadgeCount > 0)
                        {
                            BadgeCount = 0;
                            IToolbarItemBadgeService service = DependencyService.Get<IToolbarItemBadgeService>();
                            service.SetBadge(this, this.ToolbarItems.First(), Convert.ToString(BadgeCount), Color.Red, Color.White);
                        }
                        PhotoUrl = null;
                        Settings.OccurrenceShiftID = 0;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Navigation.PopAsync();
                        });

                        // When ExistingOccurrenceArray has items, the form questions are reloaded
                        // for the same form. Otherwise, unless StayOnOccurrences is set, a second
                        // PopAsync is queued on top of the one above.
                        if (ExistingOccurrenceArray != null && ExistingOccurrenceArray.Count != 0)
                        {
                            Saving.Hide();
                            await GetFormQuestions(formID);
                        }
                        else
                        {
                            if (StayOnOccurrences == false)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Navigation.PopAsync();
                                });
                            }
                        }
                        Saving.Hide();
                        await UserDialogs.Instance.AlertAsync("Your report has been submitted under occurrence ID: " + ResponseBody + ".", "Submitted", "Ok");
                        var auditMessage = Settings.FirstName + " " + Settings.LastName + " has submitted an occurrence at " + Settings.CurrentVenueID + ", occurrence ID: " + ResponseBody + ".";
                        new Audit().AuditLog(auditMessage);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Resets the staff picker to its first item after a successful
                            // submission.
                            StaffComboBox.SelectedIndex = 0;
                        });
                        return;
                    }
                }
                else
                {
                    // Reached when the post failed and the user declined the earlier backlog
                    // prompt, so they are asked a second time here. Declining again persists
                    // nothing.
                    var auditMessage = Settings.FirstName + " " + Settings.LastName + " has failed to submit an occurrence at " + Settings.CurrentVenueID + ".";
                    new Audit().AuditLog(auditMessage);
                    Saving.Hide();
                    bool yes = await UserDialogs.Instance.ConfirmAsync("Failed to log occurrence, would you like to backlog it for upload later?", "Alert!", "Yes", "No");

                    if (yes)
                    {
                        BackLog.Add(Required);
                        try
                        {
                            Settings.OccurrenceBackLog = JsonConvert.SerializeObject(BackLog);
                            BackLog.Clear();
                        }

                        catch (Exception ex)
                        {
                            var err = "There was an error whilst saving details (Save) (Occurrences): " + ex.Message;
                            new Audit().AuditLog(err);
                        }
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Navigation.PopAsync();
                        });
                    }
                    // The linked tag description is cleared whichever answer the user gives, so it
                    // cannot attach to the next occurrence.
                    Settings.TaskDescription = null;
                }
                after = null;
                response = null;
                ResponseBody = null;
            }
            catch (Exception ex)
            {
                // Catches any exception from the main block, such as a JSON parse error, a
                // non-numeric ID or a network exception, and offers the same backlog choice.
                Saving.Hide();
                Settings.TaskDescription = null;
                bool yes = await UserDialogs.Instance.ConfirmAsync("Failed to log occurrence, would you like to backlog it for upload later?", "Alert!", "Yes", "No");

                if (yes)
                {
                    BackLog.Add(Required);
                    try
                    {
                        Settings.OccurrenceBackLog = JsonConvert.SerializeObject(BackLog);
                        BackLog.Clear();
                    }

                    catch (Exception ex2)
                    {
                        var err = "There was an error whilst saving details (Save) (Occurrences): " + ex2.Message;
                        new Audit().AuditLog(err);
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PopAsync();
                    });
                    return;
                }
                else
                {
                    // When the user declines the backlog, the exception message is only audited,
                    // and the page stays open with its data intact.
                    var auditMessage = "There was a critical error whilst posting an incident report (Occurrence Forms): " + ex.Message;
                    new Audit().AuditLog(auditMessage);
                }
            }
            // Hides the loading dialog on the paths that fall through without returning, such as a
            // declined backlog after a failed post or exception.
            Saving.Hide();
        }
    }
}
