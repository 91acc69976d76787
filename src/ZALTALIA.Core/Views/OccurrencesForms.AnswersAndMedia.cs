/*
 * Records answers for the form questions listed in FormOptionList and collects photo and audio
 * attachments for this page. Code that opens a question sets IncidentQuestionType and
 * IncidentQuestionID and shows one overlay panel. SaveClick, NoClicked or OnRadioButtonSelected
 * then write Answer, DisplayAnswer and Icon onto the matching FormQuestions item, rebind the list,
 * re-enable it and fade the panel out. Photos from the camera or library become base64 text
 * appended to PhotoUrl. RecordAudio starts a recording that SaveClick later finishes and saves
 * through Save(false). Handlers log a crash breadcrumb first, and most send failures to the audit
 * log and alert the user.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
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
    public partial class OccurrencesForms : ContentPage
    {
        /// <summary>
        /// Handles the save button of whichever overlay panel is open, choosing the branch from
        /// IncidentQuestionType: 0 and 8 are free-text editors, 4 is the Yes button of the yes/no
        /// panel, 5 the tick box, 6 the signature pad, 7 the map, HiddenEditor the notes editor
        /// opened by CheckNotes, and -3 the audio recorder started by RecordAudio. Each question
        /// branch updates only the FormQuestions item whose ID equals IncidentQuestionID.
        /// </summary>
        public async void SaveClick(object sender, EventArgs e)
        {
            // The crash breadcrumb goes in its own try with an empty catch, so a failure to reach
            // the crash reporter never stops the handler.
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SaveClick, OccurrencesForms");
            }
            catch
            {
            }
            try
            {
                switch (IncidentQuestionType)
                {
                    case 0:
                        // A question whose icon is the empty outline box is marked done with a
                        // filled box, and its Required flag is cleared so it no longer counts as
                        // outstanding. A question with no icon gets a plain tick. Any other icon
                        // is left unchanged. The same rule is repeated in every branch below and
                        // in NoClicked and OnRadioButtonSelected.
                        foreach (var sd in FormQuestions)
                        {
                            if (sd.ID == IncidentQuestionID)
                            {
                                // A null editor text leaves the answer untouched and shows an
                                // alert. The editor panel still fades out after the loop.
                                if (QuestionEditor.Text != null)
                                {
                                    // ItemsSource is cleared and then set back to the same
                                    // collection so the list reloads and shows the changed answer
                                    // and icon.
                                    FormOptionList.ItemsSource = null;
                                    sd.Answer = QuestionEditor.Text;
                                    sd.DisplayAnswer = QuestionEditor.Text;
                                    if (sd.Icon == "md-check-box-outline-blank")
                                    {
                                        sd.Icon = "md-check-box";
                                        sd.Required = 0;
                                    }
                                    else if (sd.Icon == null || sd.Icon == "")
                                    {
                                        sd.Icon = "md-check";
                                    }
                                    FormOptionList.ItemsSource = FormQuestions;
                                }
                                else
                                {
                                    await DisplayAlert("Alert", "You must enter something into this field to complete it.", "Ok");
                                }
                            }
                        }

                        // The question list is disabled while a panel is open, so it is turned
                        // back on before the panel fades out.
                        FormOptionList.IsEnabled = true;
                        await EditorBox.FadeTo(0, 250);
                        EditorBox.IsVisible = false;
                        break;

                    // The yes/no panel saves "Yes" through this button. The No button is handled
                    // separately by NoClicked.
                    case 4:
                        foreach (var sd in FormQuestions)
                        {
                            if (sd.ID == IncidentQuestionID)
                            {
                                FormOptionList.ItemsSource = null;
                                sd.Answer = "Yes";
                                sd.DisplayAnswer = "Yes";
                                if (sd.Icon == "md-check-box-outline-blank")
                                {
                                    sd.Icon = "md-check-box";
                                    sd.Required = 0;
                                }
                                else if (sd.Icon == null || sd.Icon == "")
                                {
                                    sd.Icon = "md-check";
                                }
                                FormOptionList.ItemsSource = FormQuestions;
                            }
                        }

                        FormOptionList.IsEnabled = true;
                        await YesNoFrame.FadeTo(0, 250);
                        YesNoFrame.IsVisible = false;
                        break;

                    case 5:
                        foreach (var sd in FormQuestions)
                        {
                            if (sd.ID == IncidentQuestionID)
                            {
                                FormOptionList.ItemsSource = null;
                                // TickBoxSelection is toggled between 0 and 1 by TickBoxClicked.
                                // The raw value is stored as the answer, and only "1" or "0" set a
                                // readable DisplayAnswer, so any other value leaves the previous
                                // DisplayAnswer in place.
                                sd.Answer = Convert.ToString(TickBoxSelection);
                                if (Convert.ToString(TickBoxSelection) == "1")
                                {
                                    sd.DisplayAnswer = "Ticked";
                                }
                                else if (Convert.ToString(TickBoxSelection) == "0")
                                {
                                    sd.DisplayAnswer = "Unticked";
                                }

                                if (sd.Icon == "md-check-box-outline-blank")
                                {
                                    sd.Icon = "md-check-box";
                                    sd.Required = 0;
                                }
                                else if (sd.Icon == null || sd.Icon == "")
                                {
                                    sd.Icon = "md-check";
                                }

                                FormOptionList.ItemsSource = FormQuestions;
                            }
                        }

                        FormOptionList.IsEnabled = true;
                        await TickBoxFrame.FadeTo(0);
                        TickBoxFrame.IsVisible = false;
                        break;

                    case 6:

                        // On Android the signature stream is cast straight to MemoryStream to get
                        // its bytes. On other platforms it is copied into a new MemoryStream
                        // first. Both paths produce the same PNG data URL.
                        if (Device.RuntimePlatform == "Android")
                        {
                            MemoryStream prestream = await PadView.GetImageStreamAsync(SignatureImageFormat.Png) as MemoryStream;
                            var base64String = Convert.ToBase64String(prestream.ToArray());

                            // The answer is a data URL such as "data:image/png;base64,iVBOR…",
                            // which carries the image inline in the answer text.
                            dataUrl = "data:image/png;base64," + base64String;
                        }
                        else
                        {
                            Stream prestream = await PadView.GetImageStreamAsync(SignatureImageFormat.Png);
                            var memoryStream = new MemoryStream();

                            prestream.CopyTo(memoryStream);
                            var base64String = Convert.ToBase64String(memoryStream.ToArray());

                            dataUrl = "data:image/png;base64," + base64String;
                        }

                        foreach (var sd in FormQuestions)
                        {
                            if (sd.ID == IncidentQuestionID)
                            {
                                FormOptionList.ItemsSource = null;
                                sd.Answer = dataUrl;
                                sd.DisplayAnswer = "Signature Taken";
                                if (sd.Icon == "md-check-box-outline-blank")
                                {
                                    sd.Icon = "md-check-box";
                                    sd.Required = 0;
                                }
                                else if (sd.Icon == null || sd.Icon == "")
                                {
                                    sd.Icon = "md-check";
                                }

                                FormOptionList.ItemsSource = FormQuestions;
                            }
                        }
                        // The pad is cleared after the answer is stored, so the next signature
                        // question starts blank.
                        PadView.Clear();
                        FormOptionList.IsEnabled = true;
                        await SigFrame.FadeTo(0);
                        SigFrame.IsVisible = false;
                        break;

                    case 7:
                        var latitude = 0.0;
                        var longitude = 0.0;

                        // The saved location is the centre of the map's visible region, so the
                        // user picks a point by panning the map under its centre.
                        var viscenter = myMap.VisibleRegion.Center;

                        latitude = viscenter.Latitude;
                        longitude = viscenter.Longitude;

                        foreach (var sd in FormQuestions)
                        {
                            if (sd.ID == IncidentQuestionID)
                            {
                                FormOptionList.ItemsSource = null;
                                // Invariant culture keeps '.' as the decimal separator, so the
                                // commas written here are the only commas in the text. For
                                // example, 51.5 and -0.12 give "51.5 , -0.12 , 0". Splitting on
                                // ',' then yields "51.5 ", " -0.12 " and " 0", and the first two
                                // fill the display text.
                                sd.Answer = latitude.ToString(CultureInfo.InvariantCulture) + " , " + longitude.ToString(CultureInfo.InvariantCulture) + " , " + 0.ToString();
                                var loc = sd.Answer.Split(',');
                                sd.DisplayAnswer = "Latitude: " + loc[0] + ", Longitude: " + loc[1];

                                if (sd.Icon == "md-check-box-outline-blank")
                                {
                                    sd.Icon = "md-check-box";
                                    sd.Required = 0;
                                }
                                else if (sd.Icon == null || sd.Icon == "")
                                {
                                    sd.Icon = "md-check";
                                }
                                FormOptionList.ItemsSource = FormQuestions;
                            }
                        }

                        FormOptionList.IsEnabled = true;
                        await MapFrame.FadeTo(0);
                        MapFrame.IsVisible = false;
                        break;

                    // Type 8 is handled the same way as type 0: the typed text becomes both the
                    // answer and its display text.
                    case 8:
                        foreach (var sd in FormQuestions)
                        {
                            if (sd.ID == IncidentQuestionID)
                            {
                                if (QuestionEditor.Text != null)
                                {
                                    FormOptionList.ItemsSource = null;
                                    sd.Answer = QuestionEditor.Text;
                                    sd.DisplayAnswer = QuestionEditor.Text;
                                    
                                    if (sd.Icon == "md-check-box-outline-blank")
                                    {
                                        sd.Icon = "md-check-box";
                                        sd.Required = 0;
                                    }
                                    else if (sd.Icon == null || sd.Icon == "")
                                    {
                                        sd.Icon = "md-check";
                                    }
                                    FormOptionList.ItemsSource = FormQuestions;
                                }
                                else
                                {
                                    await DisplayAlert("Alert", "You must enter something into this field to complete it.", "Ok");
                                }
                            }
                        }

                        FormOptionList.IsEnabled = true;
                        await EditorBox.FadeTo(0, 250);
                        EditorBox.IsVisible = false;
                        break;

                    // Unlike the typed questions, the notes editor stores its text even when it is
                    // null.
                    case (int)QuestionType.HiddenEditor:
                        foreach (var sd in FormQuestions)
                        {
                            if (sd.ID == IncidentQuestionID)
                            {
                                FormOptionList.ItemsSource = null;
                                sd.Answer = QuestionEditor.Text;
                                sd.DisplayAnswer = QuestionEditor.Text;
                                if (sd.Icon == "md-check-box-outline-blank")
                                {
                                    sd.Icon = "md-check-box";
                                    sd.Required = 0;
                                }
                                else if (sd.Icon == null || sd.Icon == "")
                                {
                                    sd.Icon = "md-check";
                                }
                                FormOptionList.ItemsSource = FormQuestions;
                            }
                        }

                        // NotesResponse keeps the notes so that CheckNotes can load them into the
                        // editor again when it is reopened.
                        NotesResponse = QuestionEditor.Text;

                        FormOptionList.IsEnabled = true;
                        await EditorBox.FadeTo(0, 250);
                        EditorBox.IsVisible = false;
                        break;

                    // RecordAudio sets type -3 and stores recordTask. Stopping the recorder lets
                    // that task complete, and awaiting it gives the path of the recorded file, or
                    // null when no file was produced.
                    case -3:
                        await recorder.StopRecording();

                        var audioFilePath = await recordTask;

                        if (audioFilePath != null)
                        {
                            var AudioBits = File.ReadAllBytes(audioFilePath);
                            // The whole audio file is read into memory and kept as base64 in
                            // audioBase64String for Save to send.
                            audioBase64String = Convert.ToBase64String(AudioBits);
                            Settings.AudioOccurrenceOnly = false;

                            await AudioFrame.FadeTo(0, 250);
                            AudioFrame.IsVisible = false;

                            // Save(false) is called only when a recording exists. The panel is
                            // hidden before the call.
                            await Save(false);
                        }
                        else
                        {
                            Settings.AudioOccurrenceOnly = false;

                            await AudioFrame.FadeTo(0, 250);
                            AudioFrame.IsVisible = false;

                            //leave audit log, no audio file was found
                            var ex = "There was a error whilst recording some audio, no audio file was found suggesting that no audio was recorded.";
                            // With no file, the failure is written to the audit log and the user
                            // is told that recording failed. Nothing is saved.
                            new Audit().AuditLog(ex);
                            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("No audio was detected to record. Please ensure you have your permissions on and you speak loudly and clearly.", "Recording Failed", "Ok");
                        }

                        break;
                }


                // Both fields are reset only when the switch completes without an exception. If an
                // exception is thrown, the question stays targeted.
                IncidentQuestionType = 0;
                IncidentQuestionID = 0;

            }
            catch (Exception ex)
            {
                // The exception is classified by its text. A NullReferenceException is reported as
                // an unsigned signature pad, and every other error is audited and reported as a
                // possibly incomplete save.
                if (ex.ToString().Contains("System.NullReferenceException"))
                    await DisplayAlert("Alert", "You must sign the signature pad before saving.", "Ok");
                else
                {
                    var error = "There was an error whilst saving signature or location (Occurrences Forms): " +  ex.Message;
                    new Audit().AuditLog(error);
                    await DisplayAlert("Alert", "There was an error whilst saving and it may not have saved properly.", "Ok");
                }

                // Only the map or the signature panel is closed here, and the map is checked
                // first. The other panels stay open.
                if (MapFrame.IsVisible)
                {
                    FormOptionList.IsEnabled = true;
                    await MapFrame.FadeTo(0, 250);
                    MapFrame.IsVisible = false;
                }
                else if (SigFrame.IsVisible)
                {
                    FormOptionList.IsEnabled = true;
                    await SigFrame.FadeTo(0, 250);
                    SigFrame.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Toggles the tick-box panel between 0 and 1. On iOS the label text becomes "Yes" or "No".
        /// On other platforms it becomes the name of a checked or empty box icon. Values other than
        /// 0 or 1 are left as they are.
        /// </summary>
        public async void TickBoxClicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("TickBoxClicked, OccurrencesForms");
            }
            catch
            {
            }
            try
            {
                if (TickBoxSelection == 0)
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        TickBoxTickBox.Text = "Yes";
                        TickBoxSelection = 1;
                    }
                    else
                    {
                        TickBoxTickBox.Text = "md-check-box";
                        TickBoxSelection = 1;
                    }
                }
                else if (TickBoxSelection == 1)
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        TickBoxTickBox.Text = "No";
                        TickBoxSelection = 0;
                    }
                    else
                    {
                        TickBoxTickBox.Text = "md-check-box-outline-blank";
                        TickBoxSelection = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                var error = "There was an error whilst changing tickbox icon (Occurrences Forms): " + ex.Message;
                new Audit().AuditLog(error);
                await DisplayAlert("Alert", "There was an error whilst changing your selection.", "Ok");
            }
        }

        /// <summary>
        /// Stores "No" for the current question, but only while the yes/no panel is visible. Unlike
        /// SaveClick, it does not reset IncidentQuestionType or IncidentQuestionID.
        /// </summary>
        public async void NoClicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("NoClicked, OccurrencesForms");
            }
            catch
            {
            }
            if (YesNoFrame.IsVisible)
            {
                foreach (var sd in FormQuestions)
                {
                    if (sd.ID == IncidentQuestionID)
                    {
                        FormOptionList.ItemsSource = null;
                        sd.Answer = "No";
                        sd.DisplayAnswer = "No";
                        if (sd.Icon == "md-check-box-outline-blank")
                        {
                            sd.Icon = "md-check-box";
                            sd.Required = 0;
                        }
                        else if (sd.Icon == null || sd.Icon == "")
                        {
                            sd.Icon = "md-check";
                        }
                        FormOptionList.ItemsSource = FormQuestions;
                    }
                }

                FormOptionList.IsEnabled = true;
                await YesNoFrame.FadeTo(0, 250);
                YesNoFrame.IsVisible = false;
            }
        }

        /// <summary>
        /// Saves the tapped option of the radio panel as the current question's answer, then closes
        /// the panel and resets the current question.
        /// </summary>
        private async void OnRadioButtonSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnRadioButtonSelected, OccurrencesForms");
            }
            catch
            {
            }
            try
            {
                // The search box of the radio panel is cleared on every selection event, including
                // the null one below.
                RadioFrameSearch.Text = null;
                // Setting SelectedItem to null at the end of this handler raises the event again
                // with no selected item. This return ends that second call without changing any
                // answer.
                if (e.SelectedItem == null)
                {
                    return;
                }

                var selectedList = ((ListView)sender).SelectedItem as Utils.RadioList;

                foreach (var sd in FormQuestions)
                {
                    if (sd.ID == IncidentQuestionID)
                    {
                        FormOptionList.ItemsSource = null;
                        // IndividualAnswer of the chosen RadioList row becomes both the stored
                        // answer and the display text.
                        sd.Answer = selectedList.IndividualAnswer;
                        sd.DisplayAnswer = selectedList.IndividualAnswer;
                        if (sd.Icon == "md-check-box-outline-blank")
                        {
                            sd.Icon = "md-check-box";
                            sd.Required = 0;
                        }
                        else if (sd.Icon == null || sd.Icon == "")
                        {
                            sd.Icon = "md-check";
                        }
                        FormOptionList.ItemsSource = FormQuestions;
                    }
                }

                FormOptionList.IsEnabled = true;
                await RadioFrame.FadeTo(0, 250);
                RadioFrame.IsVisible = false;
                IncidentQuestionID = 0;
                IncidentQuestionType = 0;

                //De-select selected item
                ((ListView)sender).SelectedItem = null;
            }
            catch (Exception ex)
            {
                var error = "There was an error whilst selecting an item (Occurrences Forms): " + ex.Message;
                new Audit().AuditLog(error);
            }
        }

        /// <summary>
        /// Opens the notes editor, loaded with any earlier notes, and sets the type to HiddenEditor
        /// so that SaveClick stores the text in NotesResponse.
        /// </summary>
        public void CheckNotes()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("CheckNotes, OccurrencesForms");
            }
            catch
            {
            }
            // The panel is changed on the main thread, so CheckNotes can be called from any
            // thread. Errors inside are swallowed.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    IncidentQuestionType = (int)QuestionType.HiddenEditor;

                    EditorTitle.Text = "Notes: ";
                    // The notes editor allows up to 999999 characters and the default keyboard.
                    // These settings stay on the shared editor until something else changes them.
                    QuestionEditor.MaxLength = 999999;
                    QuestionEditor.Text = NotesResponse;
                    QuestionEditor.Keyboard = Keyboard.Default;

                    // Opacity is set to 0 before the panel is made visible, so the FadeTo to 1
                    // animates it in without a flash.
                    EditorBox.Opacity = 0;
                    EditorBox.IsVisible = true;
                    await EditorBox.FadeTo(1, 250);

                    FormOptionList.IsEnabled = false;
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Asks for camera permission, then offers to take a new photo or pick one from the
        /// library. Cancel, or dismissing the sheet, matches neither case, so nothing happens.
        /// </summary>
        public async void HandleCamera()
        {
            try
            {
                var status = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
                if (status == PermissionStatus.Granted)
                {
                    var action = await DisplayActionSheet("Photo options", "Cancel", null, new string[] { "Take Photo", "Upload Photo" });

                    switch (action)
                    {
                        case "Take Photo":
                            await TakePhoto();
                            break;
                        case "Upload Photo":
                            await UploadPhoto();
                            break;
                    }
                }
                else
                {
                    await DisplayAlert("Permissions Not Granted", "Camera permission is necessary for this functionality.", "Ok");
                }
            }
            catch (Exception ex)
            {
                var error = "There was error whilst handling camera and uploads (Occurrences Forms): " + ex.Message;
                new Audit().AuditLog(error);
            }
        }

        /// <summary>
        /// Takes a small rear-camera JPEG at quality 92 and passes its base64 text to
        /// HandleOtherPhotoBits. A null result, as when the user cancels the camera, shows an alert
        /// and adds nothing.
        /// </summary>
        public async Task TakePhoto()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("TakePhoto, OccurrencesForms");
            }
            catch
            {
            }
            try
            {
                string base64String;
                byte[] Image;
                await CrossMedia.Current.Initialize();

                MediaFile file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    DefaultCamera = CameraDevice.Rear,
                    PhotoSize = PhotoSize.Small,
                    CompressionQuality = 92,
                    Directory = "DORRERIA",
                    Name = "Incident.jpg",
                });

                if (file == null)
                {
                    await DisplayAlert("No file found!", "No image was found to upload. Please take another photo to upload", "Ok");
                    return;
                }

                var image = ImageSource.FromStream(() =>
                {
                    return file.GetStream();
                });

                // The whole photo stream is copied into memory before the media file is disposed,
                // so the bytes are still available after disposal.
                using (MemoryStream memory = new MemoryStream())
                {
                    file.GetStream().CopyTo(memory);
                    var stream2 = file.GetStream();
                    file.Dispose();
                    Image = memory.ToArray();
                }

                base64String = Convert.ToBase64String(Image);

                await HandleOtherPhotoBits(base64String);
            }
            catch (Exception ex)
            {
                var error = $"Failure whilst taking a photo(Occurrence Forms): {ex.Message}.";
                new Audit().AuditLog(error);
            }
        }

        /// <summary>
        /// Adds a photo to PhotoUrl, which holds every base64 photo joined by '~'. '~' never occurs
        /// in base64 text, so it can separate the photos. BadgeCount is only touched here when the
        /// photos are discarded.
        /// </summary>
        public async Task HandleOtherPhotoBits(string base64String)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("HandleOtherPhotoBits, OccurrencesForms");
            }
            catch
            {
            }
            if (PhotoUrl == null)
            {
                PhotoUrl = base64String;
                // Size is the character count of the base64 text, checked against 2,000,000. For
                // example, 2,345,678 characters is shown as 2.35MB. Continue keeps the photo.
                var size = PhotoUrl.LongCount();
                if (size >= 2000000)
                {
                    var sizetype = await UserDialogs.Instance.ConfirmAsync($"The photo you are uploading is {Math.Round((size / 1000000.0), 2).ToString()}MB. Consider lowering the quality of the photo by changing your camera settings before uploading.",
                        "File Size Alert", "Continue", "Retake Photo");
                    // Choosing to retake discards the photo, resets BadgeCount to 0 and opens the
                    // camera again. This happens even when the photo came from the library.
                    if (!sizetype)
                    {
                        PhotoUrl = null;
                        BadgeCount = 0;

                        await TakePhoto();
                    }
                }
            }
            else if (PhotoUrl != null)
            {
                // For a later photo, the limit applies to the combined text of all photos.
                // Retaking discards every photo taken so far, not just the newest one.
                PhotoUrl = PhotoUrl + "~" + base64String;
                var size = PhotoUrl.LongCount();
                if (size >= 2000000)
                {
                    var sizetype = await UserDialogs.Instance.ConfirmAsync($"The photos you are uploading are {Math.Round((size / 1000000.0), 2).ToString()}MB. Consider lowering the quality of the photos by changing your camera settings before uploading.",
                        "File Size Alert", "Continue", "Retake All Photos");
                    if (!sizetype)
                    {
                        PhotoUrl = null;
                        BadgeCount = 0;

                        await TakePhoto();
                        return;
                    }
                }
                PhotoUrl.LongCount();
            }
        }

        /// <summary>
        /// Picks a small photo at quality 92 from the device library and passes it through the same
        /// base64 and size-check path as TakePhoto.
        /// </summary>
        public async Task UploadPhoto()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("UploadPhoto, OccurrencesForms");
            }
            catch
            {
            }
            try
            {
                await CrossMedia.Current.Initialize();

                MediaFile file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    PhotoSize = PhotoSize.Small,
                    CompressionQuality = 92,
                });

                if (file == null)
                {
                    await DisplayAlert("No file found!", "No image was found to upload. Please select another photo to upload", "Ok");
                    return;
                }

                byte[] Image;
                using (MemoryStream memory = new MemoryStream())
                {
                    file.GetStream().CopyTo(memory);
                    file.Dispose();
                    Image = memory.ToArray();
                }

                string base64String = Convert.ToBase64String(Image);

                await HandleOtherPhotoBits(base64String);
            }
            catch (Exception ex)
            {
                var error = "There was an error whilst uploading photo (Occurrences Forms): " + ex.Message;
                new Audit().AuditLog(error);
            }
        }

        /// <summary>
        /// Starts an audio recording with a visible countdown. The recording is finished later by
        /// SaveClick in the type -3 branch. A call made while the recorder is already recording
        /// does nothing.
        /// </summary>
        public async Task RecordAudio()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("RecordAudio, OccurrencesForms");
            }
            catch
            {
            }
            try
            {
                if (!recorder.IsRecording)
                {
                    var microphoneStatus = await CrossPermissions.Current.RequestPermissionAsync<MicrophonePermission>();
                    // Denied, disabled and unknown microphone statuses stop here. Any other status
                    // goes on to record.
                    if (microphoneStatus == PermissionStatus.Denied || microphoneStatus == PermissionStatus.Disabled || microphoneStatus == PermissionStatus.Unknown)
                    {
                        await DisplayAlert("Permissions Not Granted", "Media library permissions is necessary for this functionality.", "Ok");
                        return;
                    }
                    // The countdown starts from AudioCounter seconds. For example, 300 shows as
                    // "05:00".
                    TimeSpan AudioTimer = TimeSpan.FromSeconds(AudioCounter);

                    IncidentQuestionType = -3;

                    // The awaited call returns recordTask, a task that SaveClick awaits after
                    // stopping the recorder to get the audio file path.
                    recordTask = await recorder.StartRecording();

                    AudioFrame.Opacity = 0;
                    AudioFrame.IsVisible = true;
                    await AudioFrame.FadeTo(1, 250);

                    Timer.Text = string.Format("{0:00}:{1:00}", AudioTimer.Minutes, AudioTimer.Seconds);

                    // Each one-second tick lowers the label and AudioCounter by one. The timer
                    // keeps running while AudioCounter is above 0 and the panel is visible. When
                    // it stops, AudioCounter is reset to 300 for the next recording. The tick does
                    // not stop the recorder itself.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        AudioTimer = AudioTimer.Subtract(TimeSpan.FromSeconds(1));
                        Timer.Text = string.Format("{0:00}:{1:00}", AudioTimer.Minutes, AudioTimer.Seconds);

                        if (AudioCounter > 0 && AudioFrame.IsVisible)
                        {
                            AudioCounter -= 1;
                            return true;
                        }
                        else
                        {
                            AudioCounter = 300;
                            return false;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // On failure the panel is hidden first. An error whose text contains
                // "Uninitialized" is reported as a microphone that could not start. The recorder
                // is stopped after the error is audited.
                await AudioFrame.FadeTo(0, 250);
                AudioFrame.IsVisible = false;

                if (ex.ToString().Contains("Uninitialized"))
                {
                    await DisplayAlert("Unable to record", "Microphone was unable to initialize. Please ensure you have given audio permissions and try again.", "Ok");
                }
                else
                {
                    await DisplayAlert("Unable to record", "Unable to record, please try again or contact support for help.", "Ok");
                }
                
                var error = "There was an error whilst recording audio (Occurrences Forms): " + ex.Message;
                new Audit().AuditLog(error);

                await recorder.StopRecording();
            }
        }

        /// <summary>
        /// Clears Settings.OccurrenceVenueID and ParentID whenever the page leaves the screen, so
        /// they do not carry over into the next occurrence.
        /// </summary>
        protected override void OnDisappearing()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnDisappearing, OccurrencesForms");
            }
            catch
            {
            }
            try
            {
                Settings.OccurrenceVenueID = 0;
                ParentID = 0;
            }
            catch (Exception ex)
            {
                var error = "There was an error whilst dissapearing (Occurrences): " + ex.Message;
                new Audit().AuditLog(error);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnBackButtonPressed, OccurrencesForms");
            }
            catch
            {
            }
            // Returning true marks the hardware back press as handled, so the back button does not
            // close this page.
            return true;
        }
    }
}
