/*
 * Saves an occurrence form in two stages. First each form question becomes a
 * VenueQuestionProperties row and the local venue-question rows are replaced with them. Then the
 * occurrence is saved through SQLDatabase, either as a section of a parent or sub-prompt or as a
 * standalone occurrence. A "true" result clears the occurrence state and leaves the page. "hne"
 * reports a connection issue, broadcasts the entered data through MessagingCenter and leaves, and
 * any other result shows an error and stays. Unless the method returns early for a missing
 * required answer, it ends by broadcasting the selected user and sub-site ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ZALTALIA.Core.Helpers;
using Plugin.Media;
using Plugin.Media.Abstractions;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace ZALTALIA.Core
{
    // Another app's save (local SQL database, sections and sub-prompts): moved out of the build.
    public partial class OccurrencesForms : ContentPage
    {
        /// <summary>
        /// Walks FormQuestions in order and stops at the first required question with no answer,
        /// returning before anything is written. Unanswered optional questions are kept with an
        /// empty answer, so a completed pass yields one row per question.
        /// </summary>
        public async Task SaveOccurrence(bool IgnoreBlank)
        {
            try
            {
                bool saveSuccess = false;
                List<VenueQuestionProperties> list = new List<VenueQuestionProperties>();

                foreach (var ca in FormQuestions)
                {
                    // Null and empty answers count as unanswered, but an answer made of spaces
                    // counts as answered and is saved as is.
                    if (ca.Answer != "" && ca.Answer != null)
                    {
                        // Fields are copied one for one from the form question, stamped with the
                        // current time and the venue id from Settings; AddToPDF goes through
                        // Convert.ToInt32 to become an int.
                        VenueQuestionProperties vqp = new VenueQuestionProperties
                        {
                            id = ca.ID,
                            VenueID = Settings.OccurrenceVenueID,
                            DateCreated = DateTime.Now,
                            QuestionID = ca.QuestionID,
                            Answer = ca.Answer,
                            SortOrder = ca.SortOrder,
                            AddToPDF = Convert.ToInt32(ca.AddToPDF),
                            xCord = ca.xCord,
                            yCord = ca.yCord,
                            SubPromptID = ca.SubPromptID,
                            Generated = ca.Generated
                        };

                        list.Add(vqp);
                    }
                    else if (ca.Required == 1)
                    {
                        // Before returning, the loading indicator and overlay are hidden and the
                        // option list is made visible, enabled and fully opaque again, so the user
                        // can fill in the missing answer.
                        await DisplayAlert("Alert", "You must complete all questions before saving.", "Ok");
                        FormLoadingIndicator.IsRunning = false;
                        FormLoadingIndicator.IsVisible = false;

                        LoadingOverlay.Opacity = 1;
                        LoadingOverlay.IsVisible = false;

                        FormOptionList.IsVisible = true;
                        FormOptionList.IsEnabled = true;
                        FormOptionList.Opacity = 1;

                        saveSuccess = false;

                        return;
                    }
                    else
                    {
                        VenueQuestionProperties vqp = new VenueQuestionProperties
                        {
                            id = ca.ID,
                            VenueID = Settings.OccurrenceVenueID,
                            DateCreated = DateTime.Now,
                            QuestionID = ca.QuestionID,
                            Answer = "",
                            SortOrder = ca.SortOrder,
                            AddToPDF = Convert.ToInt32(ca.AddToPDF),
                            xCord = ca.xCord,
                            yCord = ca.yCord,
                            SubPromptID = ca.SubPromptID,
                            Generated = ca.Generated
                        };

                        list.Add(vqp);
                    }
                }

                // Stored questions for Constants.OccurrenceVenueID are deleted before the new list
                // is saved, so the stored set matches the list just built.
                var db = new Database.Database();
                db.DeleteVenueQuestions(Constants.OccurrenceVenueID);
                db.SaveVenueQs(list);

                saveSuccess = true;


                //Save audit the first time its run.
                if(Settings.UserFirstRun == true)
                {
                    // The flag is cleared before the audit call, so the first-run audit is
                    // attempted only once, even if writing it fails.
                    Settings.UserFirstRun = false;
                    await new Audit().AuditLog($"This devices first occurrence. Type: {Settings.MySite}");
                }
                //Save occurrence on close
                try
                {
                    // The loading dialog and a 200 ms delay give the dialog time to appear. Each
                    // exit inside this block hides it and waits another 200 ms before showing its
                    // alert.
                    UserDialogs.Instance.ShowLoading();
                    await Task.Delay(200);

                    if (saveSuccess == true)
                    {
                        // Notes are read from the editor once here, so every save call and
                        // broadcast below uses the same text.
                        NotesResponse = NotesEditorField.Text;
                        // Any positive ParentID, SelectedSubPromptID or saved section id selects
                        // the section save; otherwise the occurrence is saved on its own through
                        // SaveOccurrenceDetails.
                        if (ParentID > 0 || SelectedSubPromptID > 0 || Constants.savedSectionToLoad > 0)
                        {
                            try
                            {
                                // A non-null alert description is set to an empty string here, so
                                // the section saves below pass "" for it; a null one stays null.
                                if (AlertTaskDescription.Text != null)
                                    AlertTaskDescription.Text = "";
                            }
                            catch (Exception)
                            {
                                //catch it.
                            }

                            try
                            {
                                // A sub-prompt id takes priority over ParentID. The sub-prompt
                                // branches pass SelectedSubPromptID with 2 in the argument before
                                // it, and the parent branches pass ParentID with 1 there.
                                if (SelectedSubPromptID > 0)
                                {
                                    // The overload that takes audioBase64String is used only when
                                    // audio is present. Apart from that argument, the only
                                    // difference between the paired branches is that the audio
                                    // branch also broadcasts OccurrenceAudioSave.
                                    if (!string.IsNullOrEmpty(audioBase64String))
                                    {
                                        var result = await SQLDatabase.SaveParentOccurrenceDetails(3, 2, Constants.deviceID, Constants.occurrenceToLoad, Constants.UserBase64, 2, SelectedSubPromptID, PhotoUrl, NotesResponse, Constants.savedSectionToLoad, false, AlertTaskDescription.Text, Constants.savedSectionName, audioBase64String);
                                        // On "true" the in-occurrence flag and the selected RG and
                                        // section are reset to their idle values before the page
                                        // is popped.
                                        if (result == "true")
                                        {
                                            Settings.InOccurrence = false;
                                            Constants.SelectedRG = 0;
                                            Constants.SelectedSection = 0;

                                            UserDialogs.Instance.HideLoading();
                                            await Task.Delay(200);
                                            await DisplayAlert("Alert", $"Saved section {Constants.savedSectionName} successfully", "Okay");
                                            await Navigation.PopAsync();
                                        }
                                        else if(result == "hne")
                                        {
                                            // On "hne" the occurrence state is kept. The notes,
                                            // photo, alert text, sub-prompt and section values are
                                            // broadcast under the message names shown for any
                                            // subscribers, and then the page closes.
                                            UserDialogs.Instance.HideLoading();
                                            await Task.Delay(200);
                                            await DisplayAlert("Alert", $"Connection issue, occurrence saved locally", "Okay");

                                            MessagingCenter.Send(NotesResponse, "OccurrenceNotesSave"); //ID 1
                                            MessagingCenter.Send(PhotoUrl, "OccurrencePicturesSave"); //ID 2
                                            MessagingCenter.Send(AlertTaskDescription.Text, "OccurrenceAlertDescriptionSave"); //ID 4
                                            // The sub-prompt id message is sent only from the
                                            // sub-prompt branches; the parent branches omit it.
                                            MessagingCenter.Send(SelectedSubPromptID.ToString(), "OccurrenceSubPromptIDSave"); //ID 2
                                            MessagingCenter.Send(Constants.savedSectionToLoad.ToString(), "OccurrenceSectionSave"); //ID 2
                                            MessagingCenter.Send(Constants.savedSectionName.ToString(), "OccurrenceSectionNameSave"); //ID 2
                                            MessagingCenter.Send(audioBase64String, "OccurrenceAudioSave"); //ID 2

                                            await Navigation.PopAsync();
                                        }
                                        else
                                        {
                                            // Any result other than "true" or "hne" leaves the
                                            // page open with all state intact so the user can save
                                            // again.
                                            UserDialogs.Instance.HideLoading();
                                            await Task.Delay(200);
                                            await DisplayAlert("Alert", $"There was an error whilst saving section {Constants.savedSectionName}, please try again", "Okay");
                                        }
                                    }
                                    else
                                    {
                                        var result = await SQLDatabase.SaveParentOccurrenceDetails(3, 2, Constants.deviceID, Constants.occurrenceToLoad, Constants.UserBase64, 2, SelectedSubPromptID, PhotoUrl, NotesResponse, Constants.savedSectionToLoad, false, AlertTaskDescription.Text, Constants.savedSectionName);
                                        if (result == "true")
                                        {
                                            Settings.InOccurrence = false;
                                            Constants.SelectedRG = 0;
                                            Constants.SelectedSection = 0;

                                            UserDialogs.Instance.HideLoading();
                                            await Task.Delay(200);
                                            await DisplayAlert("Alert", $"Saved section {Constants.savedSectionName} successfully", "Okay");
                                            await Navigation.PopAsync();
                                        }
                                        else if(result == "hne")
                                        {
                                            UserDialogs.Instance.HideLoading();
                                            await Task.Delay(200);
                                            await DisplayAlert("Alert", $"Connection issue, occurrence saved locally", "Okay");

                                            MessagingCenter.Send(NotesResponse, "OccurrenceNotesSave"); //ID 1
                                            MessagingCenter.Send(PhotoUrl, "OccurrencePicturesSave"); //ID 2
                                            MessagingCenter.Send(AlertTaskDescription.Text, "OccurrenceAlertDescriptionSave"); //ID 4
                                            MessagingCenter.Send(SelectedSubPromptID.ToString(), "OccurrenceSubPromptIDSave"); //ID 2
                                            MessagingCenter.Send(Constants.savedSectionToLoad.ToString(), "OccurrenceSectionSave"); //ID 2
                                            MessagingCenter.Send(Constants.savedSectionName.ToString(), "OccurrenceSectionNameSave"); //ID 2

                                            await Navigation.PopAsync();
                                        }
                                        else
                                        {
                                            UserDialogs.Instance.HideLoading();
                                            await Task.Delay(200);
                                            await DisplayAlert("Alert", $"There was an error whilst saving section {Constants.savedSectionName}, please try again", "Okay");
                                        }
                                    }
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(audioBase64String))
                                    {
                                        var result = await SQLDatabase.SaveParentOccurrenceDetails(3, 2, Constants.deviceID, Constants.occurrenceToLoad, Constants.UserBase64, 1, ParentID, PhotoUrl, NotesResponse, Constants.savedSectionToLoad, false, AlertTaskDescription.Text, Constants.savedSectionName, audioBase64String);
                                        if (result == "true")
                                        {
                                            Settings.InOccurrence = false;
                                            Constants.SelectedRG = 0;
                                            Constants.SelectedSection = 0;

                                            UserDialogs.Instance.HideLoading();
                                            await Task.Delay(200);
                                            await DisplayAlert("Alert", $"Saved section {Constants.savedSectionName} successfully", "Okay");
                                            await Navigation.PopAsync();
                                        }
                                        else if (result == "hne")
                                        {
                                            UserDialogs.Instance.HideLoading();
                                            await Task.Delay(200);
                                            await DisplayAlert("Alert", $"Connection issue, occurrence saved locally", "Okay");

                                            MessagingCenter.Send(NotesResponse, "OccurrenceNotesSave"); //ID 1
                                            MessagingCenter.Send(PhotoUrl, "OccurrencePicturesSave"); //ID 2
                                            MessagingCenter.Send(AlertTaskDescription.Text, "OccurrenceAlertDescriptionSave"); //ID 4
                                            MessagingCenter.Send(Constants.savedSectionToLoad.ToString(), "OccurrenceSectionSave"); //ID 2
                                            MessagingCenter.Send(Constants.savedSectionName.ToString(), "OccurrenceSectionNameSave"); //ID 2
                                            MessagingCenter.Send(audioBase64String, "OccurrenceAudioSave"); //ID 2

                                            await Navigation.PopAsync();
                                        }
                                        else
                                        {
                                            UserDialogs.Instance.HideLoading();
                                            await Task.Delay(200);
                                            await DisplayAlert("Alert", $"There was an error whilst saving section {Constants.savedSectionName}, please try again", "Okay");
                                        }
                                    }
                                    else
                                    {
                                        var result = await SQLDatabase.SaveParentOccurrenceDetails(3, 2, Constants.deviceID, Constants.occurrenceToLoad, Constants.UserBase64, 1, ParentID, PhotoUrl, NotesResponse, Constants.savedSectionToLoad, false, AlertTaskDescription.Text, Constants.savedSectionName);
                                        if (result == "true")
                                        {
                                            Settings.InOccurrence = false;
                                            Constants.SelectedRG = 0;
                                            Constants.SelectedSection = 0;

                                            UserDialogs.Instance.HideLoading();
                                            await Task.Delay(200);
                                            await DisplayAlert("Alert", $"Saved section {Constants.savedSectionName} successfully", "Okay");
                                            await Navigation.PopAsync();
                                        }
                                        else if(result == "hne")
                                        {
                                            UserDialogs.Instance.HideLoading();
                                            await Task.Delay(200);
                                            await DisplayAlert("Alert", $"Connection issue, occurrence saved locally", "Okay");

                                            MessagingCenter.Send(NotesResponse, "OccurrenceNotesSave"); //ID 1
                                            MessagingCenter.Send(PhotoUrl, "OccurrencePicturesSave"); //ID 2
                                            MessagingCenter.Send(AlertTaskDescription.Text, "OccurrenceAlertDescriptionSave"); //ID 4
                                            MessagingCenter.Send(Constants.savedSectionToLoad.ToString(), "OccurrenceSectionSave"); //ID 2
                                            MessagingCenter.Send(Constants.savedSectionName.ToString(), "OccurrenceSectionNameSave"); //ID 2

                                            await Navigation.PopAsync();
                                        }
                                        else
                                        {
                                            UserDialogs.Instance.HideLoading();
                                            await Task.Delay(200);
                                            await DisplayAlert("Alert", $"There was an error whilst saving section {Constants.savedSectionName}, please try again", "Okay");
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception in a section save is audited and reported to the
                                // user as saved locally. It is then handled like "hne", except
                                // that savedSectionToLoad is first overwritten with
                                // Settings.OccurrenceID before being broadcast, and the page is
                                // popped.
                                var error = "There was an error whilst saving (Occurrences Forms): " + ex.Message;
                                new Audit().AuditLog(error);

                                UserDialogs.Instance.HideLoading();
                                await Task.Delay(200);

                                await DisplayAlert("Alert", "Saved locally. Please try again when you have a stronger signal.", "Ok");

                                MessagingCenter.Send(NotesResponse, "OccurrenceNotesSave"); //ID 1
                                MessagingCenter.Send(PhotoUrl, "OccurrencePicturesSave"); //ID 2
                                MessagingCenter.Send(AlertTaskDescription.Text, "OccurrenceAlertDescriptionSave"); //ID 4

                                Constants.savedSectionToLoad = Settings.OccurrenceID;
                                MessagingCenter.Send(Constants.savedSectionToLoad.ToString(), "OccurrenceSectionSave"); //ID 2
                                MessagingCenter.Send(Constants.savedSectionName.ToString(), "OccurrenceSectionNameSave"); //ID 2
                                MessagingCenter.Send(audioBase64String, "OccurrenceAudioSave"); //ID 2

                                await Navigation.PopAsync();
                            }
                        }
                        else
                        {
                            // Only a "FALSE" site check together with RequireAuditConfirm changes
                            // MyAudit; any other result leaves it as it was.
                            var checkusersites = await SQLDatabase.CheckColourAndAuditLockFromSite();
                            if (checkusersites == "FALSE" && Settings.RequireAuditConfirm == true)
                            {
                                Settings.MyAudit = "123456789";
                            }

                            // DeviceConfirmAudit is cleared before the standalone save, whatever
                            // that save returns.
                            Settings.DeviceConfirmAudit = false;

                            if (!string.IsNullOrEmpty(audioBase64String))
                            {
                                // The standalone save passes Constants.OccurrenceID rather than
                                // occurrenceToLoad. On success it also clears AudioOccurrenceOnly,
                                // which the section saves leave untouched.
                                var result = await SQLDatabase.SaveOccurrenceDetails(3, 2, Constants.OccurrenceID, Constants.UserBase64, Constants.deviceID, PhotoUrl, NotesResponse, 2, 0, AlertTaskDescription.Text, audioBase64String);
                                if (result == "true")
                                {
                                    Settings.InOccurrence = false;
                                    Settings.AudioOccurrenceOnly = false;
                                    Constants.SelectedRG = 0;
                                    Constants.SelectedSection = 0;

                                    UserDialogs.Instance.HideLoading();
                                    await Task.Delay(200);
                                    await DisplayAlert("Alert", $"Occurrence saved successfully", "Okay");
                                    await Navigation.PopAsync();
                                }
                                else if (result == "hne")
                                {
                                    UserDialogs.Instance.HideLoading();
                                    await Task.Delay(200);
                                    await DisplayAlert("Alert", $"Connection issue, occurrence saved locally", "Okay");

                                    MessagingCenter.Send(NotesResponse, "OccurrenceNotesSave"); //ID 1
                                    MessagingCenter.Send(PhotoUrl, "OccurrencePicturesSave"); //ID 2
                                    MessagingCenter.Send(AlertTaskDescription.Text, "OccurrenceAlertDescriptionSave"); //ID 4
                                    MessagingCenter.Send(audioBase64String, "OccurrenceAudioSave"); //ID 2
                                    // The standalone "hne" path broadcasts the device id in place
                                    // of the section id and name sent by the section paths.
                                    MessagingCenter.Send(Constants.deviceID.ToString(), "OccurrenceDeviceIDSave"); //ID 3

                                    await Navigation.PopAsync();
                                }
                                else
                                {
                                    UserDialogs.Instance.HideLoading();
                                    await Task.Delay(200);
                                    await DisplayAlert("Alert", $"There was an error whilst saving occurrence, please try again", "Okay");
                                }
                            }
                            else
                            {
                                var result = await SQLDatabase.SaveOccurrenceDetails(3, 2, Constants.OccurrenceID, Constants.UserBase64, Constants.deviceID, PhotoUrl, NotesResponse, 2, 0, AlertTaskDescription.Text);
                                if (result == "true")
                                {
                                    Settings.InOccurrence = false;
                                    Settings.AudioOccurrenceOnly = false;
                                    Constants.SelectedRG = 0;
                                    Constants.SelectedSection = 0;

                                    UserDialogs.Instance.HideLoading();
                                    await Task.Delay(200);
                                    await DisplayAlert("Alert", $"Occurrence saved successfully", "Okay");
                                    await Navigation.PopAsync();
                                }
                                else if (result == "hne")
                                {
                                    UserDialogs.Instance.HideLoading();
                                    await Task.Delay(200);
                                    await DisplayAlert("Alert", $"Connection issue, occurrence saved locally", "Okay");

                                    MessagingCenter.Send(NotesResponse, "OccurrenceNotesSave"); //ID 1
                                    MessagingCenter.Send(PhotoUrl, "OccurrencePicturesSave"); //ID 2
                                    MessagingCenter.Send(AlertTaskDescription.Text, "OccurrenceAlertDescriptionSave"); //ID 4
                                    MessagingCenter.Send(Constants.deviceID.ToString(), "OccurrenceDeviceIDSave"); //ID 3

                                    await Navigation.PopAsync();
                                }
                                else
                                {
                                    UserDialogs.Instance.HideLoading();
                                    await Task.Delay(200);
                                    await DisplayAlert("Alert", $"There was an error whilst saving occurrence, please try again", "Okay");
                                }
                            }
                        }

                        // Both flags are cleared after any save result that did not throw,
                        // including the error result that keeps the page open.
                        Settings.GlobalOccurrenceConfirmIsRequired = false;
                        Settings.MobileScanningRequired = false;
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        await Task.Delay(200);
                        await DisplayAlert("Alert", "You must complete all questions before saving.", "Ok");
                    }
                }
                catch (Exception ex)
                {
                    // Audit logging is wrapped in its own try, so a second failure here cannot
                    // stop the recovery steps below.
                    try
                    {
                        var error = "There was an error whilst saving (Occurrences Forms): " + ex.Message;
                        new Audit().AuditLog(error);
                    }
                    catch
                    {
                    }
                    UserDialogs.Instance.HideLoading();
                    await Task.Delay(200);
                    await DisplayAlert("Alert", "Saved locally. Please try again when you have a stronger signal.", "Ok");

                    MessagingCenter.Send(NotesResponse, "OccurrenceNotesSave"); //ID 1
                    MessagingCenter.Send(PhotoUrl, "OccurrencePicturesSave"); //ID 2
                    MessagingCenter.Send(AlertTaskDescription.Text, "OccurrenceAlertDescriptionSave"); //ID 4

                    // Like the inner handler, this replaces the section id with
                    // Settings.OccurrenceID before broadcasting it. Unlike the inner handler, it
                    // sends no audio and resets the occurrence state as a successful save would.
                    Constants.savedSectionToLoad = Settings.OccurrenceID;
                    MessagingCenter.Send(Constants.savedSectionToLoad.ToString(), "OccurrenceSectionSave"); //ID 2
                    MessagingCenter.Send(Constants.savedSectionName.ToString(), "OccurrenceSectionNameSave"); //ID 2

                    Settings.InOccurrence = false;
                    Settings.AudioOccurrenceOnly = false;
                    Constants.SelectedRG = 0;
                    Constants.SelectedSection = 0;
                    await Navigation.PopAsync();
                }

                // Runs after every path that did not return early, including those that already
                // popped the page. The sub-site id comes from SelectedSubSiteID when a parent is
                // set and from Constants.UserSitesSenderID otherwise.
                if (ParentID != 0)
                {
                    MessagingCenter.Send(SelectedUserID.ToString(), "PostOccurrenceUserID");
                    MessagingCenter.Send(SelectedSubSiteID.ToString(), "PostOccurrenceSubSiteID");
                }
                else
                {
                    MessagingCenter.Send(SelectedUserID.ToString(), "PostOccurrenceUserID");
                    MessagingCenter.Send(Constants.UserSitesSenderID.ToString(), "PostOccurrenceSubSiteID");
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner handler, such as those from the local
                // question save, the first-run audit or the inner catch block itself. It logs them
                // and shows a three-second toast, but broadcasts nothing and leaves the page open.
                var error = "There was an error whilst saving (Occurrences Forms): " + ex.Message;
                new Audit().AuditLog(error);
                await MainPage.DisplayToastAsync("There was an error whilst saving, please try again", 3000);
            }
        }
    }
}
