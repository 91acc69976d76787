/*
 * Handles four kinds of action on the schedule page: confirming a shared shift, browsing past
 * occurrences, taking an attendance selfie and uploading it. Shift confirmation asks the user
 * first, posts the request, writes an audit entry and then reloads the shifts. Occurrence
 * selection first looks for child occurrences in the cached raw JSON and shows them in an overlay.
 * When there are none, or the overlay is already open, it fetches the occurrence, stores it in
 * Settings and swaps the main page for a new MainMenu. ParentFormID and ParentIncidentID carry the
 * open parent between the selection, parent-tap, add and close handlers. SelfieTime produces a
 * data URI that UploadSelfie posts as either the book-on or the book-off image, depending on
 * BookingString.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ZALTALIA.Core.Helpers;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace ZALTALIA.Core
{
    public partial class Schedule : ContentPage
    {
        /// <summary>
        /// Asks the user to confirm, then posts CoDB, StaffID and the shift's ShiftShareID. A
        /// success writes an audit entry, shows the venue and start time, and reloads shifts. A
        /// failure status only shows an alert. An exception shows an alert, writes an audit entry
        /// and still reloads shifts.
        /// </summary>
        async void ConfirmSharedShift(Utils.ListItems Shift)
        {
            try
            {
                // The breadcrumb call sits in its own try with an empty catch, so a missing or
                // failing dependency service can never stop the handler. Every handler below uses
                // the same pattern.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("ConfirmSharedShift, Schedule");
            }
            catch
            { }
            //confirm
            bool answer = false;
            // A configured message is used only when it is neither null nor empty. Otherwise the
            // built-in wording is shown.
            if (ZALTALIA.Core.Helpers.Settings.ShiftConfirmationMessage != null && ZALTALIA.Core.Helpers.Settings.ShiftConfirmationMessage != "")
            {
                answer = await DisplayAlert("Confirming Shift", ZALTALIA.Core.Helpers.Settings.ShiftConfirmationMessage, "Confirm", "Cancel");
            }
            else
            {
                answer = await DisplayAlert("Confirming Shift", "By accepting this shift, you are confirming that you will be attending on time wearing the correct uniform. If you fail to book on on time you may be liable for a fine against any wages earned previously or during this shift", "Confirm", "Cancel");
            }
            if (answer == true)
            {
                try
                {
                    // ShareShiftReq is a field reused across calls. All three properties are
                    // overwritten here before serialising, so no values carry over from an earlier
                    // confirmation.
                    ShareShiftReq.CoDB = ZALTALIA.Core.Helpers.Settings.CoDB;
                    ShareShiftReq.StaffID = ZALTALIA.Core.Helpers.Settings.StaffID;
                    ShareShiftReq.ShiftShareID = Shift.ShiftShareID;
                    var ShiftShareJson = JsonConvert.SerializeObject(ShareShiftReq);
                    var ShiftSwapPost = await LetsGetData.PostDataAuth("https://www.dorreria.example/dorreria/rota/PostSharedShift", ShiftShareJson);
                    var Message = ShiftSwapPost.Content.ReadAsStringAsync().Result;
                    if (ShiftSwapPost.IsSuccessStatusCode == true)
                    {
                        // The audit line takes the form "first last confirmed shared shift 42 at
                        // VenueName.", built from the stored name and the shift's ID and venue.
                        var Text = ZALTALIA.Core.Helpers.Settings.FirstName + " " + ZALTALIA.Core.Helpers.Settings.LastName + " confirmed shared shift " + Shift.ShiftShareID.ToString() + " at " + Shift.VenueName + ".";
                        new Audit().AuditLog(Text);
                        await DisplayAlert("Confirmed Shift", "You have confirmed you will attend " + Shift.VenueName + " at " + Shift.ShiftStart + ".", "Ok");
                        // Reloading after success lets the list reflect the confirmed state.
                        await GetShifts();
                    }
                    else
                    {
                        await DisplayAlert("Shift confirmation unsuccessful.", "Your attempt to confirm your shift was unsuccessful. Please try again later or contact DORRERIA for help.", "OK");
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Alert", "Failed to Confirm", "OK");
                    // The audit entry records the share ID together with the exception message, so
                    // a failed attempt can be traced to a shift.
                    var Text = "There was a critical error whilst confirming shared shift (Schedule): " + Shift.ShiftShareID.ToString() + " : " + ex.Message;
                    new Audit().AuditLog(Text);
                    await GetShifts();
                }
            }
            else
            {
                await DisplayAlert("Unconfirmed Shift", "Your shift has not been confirmed", "Ok");
            }
        }

        /// <summary>
        /// Works in two stages. While the child overlay is hidden, a tapped item with children
        /// opens the overlay instead of loading. A tapped item without children, or any tap while
        /// the overlay is showing, loads that occurrence from the server and navigates to MainMenu.
        /// Errors outside the load are only audited, with no alert.
        /// </summary>
        async void HistoricalOccurrenceSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("HistoricalOccurrenceSelected, Schedule");
            }
            catch
            { }
            try
            {
                var ChildOccurrenceData = new ObservableCollection<IncidentQuestions>();
                // The cast uses "as", so Occurrence is null when the selected item is not
                // IncidentQuestions.
                var Occurrence = ((ListView)sender).SelectedItem as IncidentQuestions;
                // Clearing SelectedItem inside this handler raises the event again with a null
                // item. This early return stops that second event from doing any work.
                if (e.SelectedItem == null)
                {
                    return;
                }
                // While the overlay is visible the child lookup is skipped, so a tap on a listed
                // child opens that child directly.
                if (ChildOccurrenceFrame.IsVisible == false)
                {
                    // The raw history string is parsed again on every selection. Each array
                    // element must be a JSON object to be considered.
                    var json = JArray.Parse(HistoricalOccurencesRaw);
                    foreach (JObject root in json.Children<JObject>())
                    {
                        var IncidentJson = root.ToObject<IncidentQuestions>();
                        {
                            // Children are matched only by ParentID equal to the tapped
                            // IncidentID. Items nested deeper are not collected.
                            if (IncidentJson.ParentID == Occurrence.IncidentID)
                            {
                                ChildOccurrenceData.Add(IncidentJson);
                            }
                        }
                    }
                    // For example, if IncidentID 10 is tapped and two cached entries have ParentID
                    // 10, the overlay lists those two. If none match, control falls through to the
                    // server load.
                    if (ChildOccurrenceData.Count() > 0)
                    {
                        ChildOccurrenceDate.Text = Occurrence.DateOfIncident;
                        ChildOccurrenceID.Text = Occurrence.IncidentID.ToString();
                        ChildOccurrenceTitle.Text = Occurrence.FormTitle;
                        ChildOccurrenceDescription.Text = Occurrence.FormDescription;
                        // These two fields stay set while the overlay is open.
                        // ParentOccurrenceTapped and AddOccurrenceClick read them, and
                        // CloseClicked resets them to 0.
                        ParentFormID = Occurrence.FormID;
                        ParentIncidentID = Occurrence.IncidentID;
                        ChildOccurrencesListView.ItemsSource = ChildOccurrenceData;
                        // Opacity is set to 0 before the frame becomes visible, so the fade starts
                        // from transparent rather than flashing in.
                        ChildOccurrenceFrame.Opacity = 0;
                        ChildOccurrenceFrame.IsVisible = true;
                        await ChildOccurrenceFrame.FadeTo(1, 250);
                        ((ListView)sender).SelectedItem = null;
                        return;
                    }
                }
                var load = UserDialogs.Instance.Loading("Loading Occurrence");
                try
                {
                    // The occurrence is requested by company database and incident ID.
                    HttpResponseMessage ShiftResponse = await LetsGetData.GetDataAuth("https://www.dorreria.example/dorreria/Occurrence/ExistingOccurrence/" + ZALTALIA.Core.Helpers.Settings.CoDB + "/" + Occurrence.IncidentID);
                    ZALTALIA.Core.Helpers.Settings.ExistingOccurrence = ShiftResponse.Content.ReadAsStringAsync().Result;
                    // A non-zero ParentID marks a child. For a child, LinkedFormID and
                    // HistoricalOccurrenceID point at the parent and ChildOccurrenceFormID holds
                    // the child's own form. For a top-level item, both point at the item itself
                    // and ChildOccurrenceFormID is left unchanged.
                    if (Occurrence.ParentID != 0)
                    {
                        ZALTALIA.Core.Helpers.Settings.LinkedFormID = Convert.ToInt32(Occurrence.ParentFormID);
                        ZALTALIA.Core.Helpers.Settings.HistoricalOccurrenceID = Occurrence.ParentID;
                        ZALTALIA.Core.Helpers.Settings.ChildOccurrenceFormID = Occurrence.FormID;
                    }
                    else
                    {
                        ZALTALIA.Core.Helpers.Settings.LinkedFormID = Convert.ToInt32(Occurrence.FormID);
                        ZALTALIA.Core.Helpers.Settings.HistoricalOccurrenceID = Occurrence.IncidentID;
                    }
                    // An empty JSON array body counts as a failure, in the same way as a
                    // non-success status.
                    if (ShiftResponse.IsSuccessStatusCode == false || ShiftResponse.Content.ReadAsStringAsync().Result == "[]")
                    {
                        load.Hide();
                        await DisplayAlert("Alert", "There has been an error whilst gathering your occurrence data, please try again later", "Ok");
                        var Text = "There was a server error whilst gathering an occurrence: " + ShiftResponse.Content.ReadAsStringAsync().Result;
                        new Audit().AuditLog(Text);
                        return;
                    }
                    else
                    {
                        load.Hide();
                        // PageNavigation is set to 5 before the new MainMenu is created and
                        // installed as the application's main page.
                        ZALTALIA.Core.Helpers.Settings.PageNavigation = 5;
                        Application.Current.MainPage = new MainMenu();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    load.Hide();
                    await DisplayAlert("Alert", "There has been an error whilst gathering your occurrence data, please try again later", "Ok");

                    var Text = "There was a critical error whilst gathering occurrence data (Schedule): " + ex.Message;
                    new Audit().AuditLog(Text);
                }
                ((ListView)sender).SelectedItem = null;
            }
            catch (Exception ex)
            {
                var Text = "There was an error whilst selecting an item (Schedule): " + ex.Message;
                new Audit().AuditLog(Text);
            }
        }

        /// <summary>
        /// Opens the parent shown in the child overlay, using the stored ParentIncidentID and
        /// ParentFormID. Unlike a child selection, it leaves ChildOccurrenceFormID unchanged.
        /// </summary>
        async void ParentOccurrenceTapped(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("ParentOccurrenceTapped, Schedule");
            }
            catch
            { }
            var load = UserDialogs.Instance.Loading("Loading Occurrence");
            try
            {
                HttpResponseMessage ShiftResponse = await LetsGetData.GetDataAuth("https://www.dorreria.example/dorreria/Occurrence/ExistingOccurrence/" + ZALTALIA.Core.Helpers.Settings.CoDB + "/" + ParentIncidentID);
                ZALTALIA.Core.Helpers.Settings.ExistingOccurrence = ShiftResponse.Content.ReadAsStringAsync().Result;
                ZALTALIA.Core.Helpers.Settings.LinkedFormID = Convert.ToInt32(ParentFormID);
                ZALTALIA.Core.Helpers.Settings.HistoricalOccurrenceID = ParentIncidentID;
                // As with selection, a non-success status or an empty "[]" body is reported and
                // audited instead of navigating.
                if (ShiftResponse.IsSuccessStatusCode == false || ShiftResponse.Content.ReadAsStringAsync().Result == "[]")
                {
                    load.Hide();
                    await DisplayAlert("Alert", "There has been an error whilst gathering your occurrence data, please try again later", "Ok");
                    var Text = "There was a server error whilst gathering an occurrence: " + ShiftResponse.Content.ReadAsStringAsync().Result;
                    new Audit().AuditLog(Text);
                    return;
                }
                load.Hide();
            }
            catch (Exception ex)
            {
                load.Hide();
                await DisplayAlert("Alert", "There has been an error whilst gathering your occurrence data, please try again later", "Ok");
                var Text = "There was a critical error whilst gathering occurrence data (Schedule): " + ex.Message;
                new Audit().AuditLog(Text);
                return;
            }
            // Navigation is reached only on success, because both failure paths return first.
            ZALTALIA.Core.Helpers.Settings.PageNavigation = 5;
            Application.Current.MainPage = new MainMenu();
        }
        
        /// <summary>
        /// Closes only the topmost overlay per tap. The child overlay is checked first; the
        /// occurrence frame is closed only when the child overlay is not showing.
        /// </summary>
        public async void CloseClicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("CloseClicked, Schedule");
            }
            catch
            { }
            if (ChildOccurrenceFrame.IsVisible == true)
            {
                // The parent IDs are cleared so a later add or parent tap cannot reuse a closed
                // parent.
                ParentFormID = 0;
                ParentIncidentID = 0;
                // The fade is awaited before the frame is hidden, so the animation plays out
                // before the frame leaves the layout.
                await ChildOccurrenceFrame.FadeTo(0, 250);
                ChildOccurrenceFrame.IsVisible = false;
            }
            else if (OccurrenceFrame.IsVisible == true)
            {
                await OccurrenceFrame.FadeTo(0, 250);
                OccurrenceFrame.IsVisible = false;
            }
        }

        /// <summary>
        /// When the child overlay is open, the new occurrence is linked to the stored parent and
        /// ChildOccurrenceFormID is set to -2. Otherwise the link settings keep their current
        /// values. Either way it navigates to MainMenu.
        /// </summary>
        public void AddOccurrenceClick(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("AddOccurrenceClick, Schedule");
            }
            catch
            { }
            if (ChildOccurrenceFrame.IsVisible == true)
            {
                ZALTALIA.Core.Helpers.Settings.LinkedFormID = Convert.ToInt32(ParentFormID);
                ZALTALIA.Core.Helpers.Settings.HistoricalOccurrenceID = ParentIncidentID;
                ZALTALIA.Core.Helpers.Settings.ChildOccurrenceFormID = -2;
            }
            ZALTALIA.Core.Helpers.Settings.PageNavigation = 5;
            Application.Current.MainPage = new MainMenu();
        }

        /// <summary>
        /// Has three kinds of result: a "data:image/jpg;base64," URI on success, "No Camera" when a
        /// permission or the hardware is missing, and null when no photo is taken or an exception
        /// occurs. Callers must tell these apart.
        /// </summary>
        public async Task<string> SelfieTime()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SelfieTime, Schedule");
            }
            catch
            { }
            try
            {
                string PhotoUrl = null;
                // The media plugin is initialised before its availability flags are read.
                await CrossMedia.Current.Initialize();
                PermissionStatus status = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
                // Only these three statuses stop the capture. Any other status, such as Granted,
                // continues.
                if (status == PermissionStatus.Denied || status == PermissionStatus.Disabled || status == PermissionStatus.Unknown)
                {
                    await DisplayAlert("Permissions Not Granted", "Camera permission is necessary for this fucntionality.", "Ok");
                    return "No Camera";
                }
                // Storage permission is also required, because the photo is saved into a named
                // directory before it is read back.
                PermissionStatus Picturestatus = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                if (Picturestatus == PermissionStatus.Denied || Picturestatus == PermissionStatus.Disabled || Picturestatus == PermissionStatus.Unknown)
                {
                    await DisplayAlert("Permissions Not Granted", "Media library permissions is necessary for this functionality.", "Ok");
                    return "No Camera";
                }
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("No Camera", "No camera available.", "Ok");
                    return "No Camera";
                }
                // Small size and quality 50 reduce the bytes that end up base64-encoded in the
                // upload.
                var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    DefaultCamera = CameraDevice.Front,
                    PhotoSize = PhotoSize.Small,
                    Directory = "DORRERIA",
                    Name = "Incident.jpg",
                    CompressionQuality = 50
                });
                // A null file means no photo was returned, for example when capture is cancelled.
                // The method then returns PhotoUrl, which is still null.
                if (file == null)
                {
                    await DisplayAlert("No file found!", "No image was found to upload.", "Ok");
                    return PhotoUrl;
                }
                byte[] imageData;
                using (var memoryStream = new MemoryStream())
                {
                    // The photo stream is copied fully into memory before the file is disposed, so
                    // the bytes stay available after disposal.
                    file.GetStream().CopyTo(memoryStream);
                    file.Dispose();
                    imageData = memoryStream.ToArray();
                }
                var base64 = Convert.ToBase64String(imageData);
                // Base64 turns every 3 bytes into 4 characters. A 3,000-byte photo therefore
                // becomes a 4,000-character string after the 22-character prefix.
                PhotoUrl = "data:image/jpg;base64," + base64;
                return PhotoUrl;
            }
            catch (Exception ex)
            {
                var Text = "Failure whilst taking a photo(Schedule): " + ex.Message + ".";
                new Audit().AuditLog(Text);
                // An exception is audited and returns null, the same value as a missing photo.
                return null;
            }
        }

        /// <summary>
        /// Builds a Selfie from CoDB and SelfieShiftID and places the photo in BookOnURI or
        /// BookOffURI. SelfieShiftID and BookingString must be set before this call. Any
        /// BookingString other than exactly "on" or "off" aborts with an alert and sends nothing.
        /// </summary>
        public async Task UploadSelfie(string PhotoUrl)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("UploadSelfies, Schedule");
            }
            catch
            { }
            var Loading = UserDialogs.Instance.Loading("Uploading Selfie");
            try
            {
                var Selfie = new Selfie();
                Selfie.CoDB = ZALTALIA.Core.Helpers.Settings.CoDB;
                Selfie.RotaShiftID = SelfieShiftID;
                // The comparison is exact and case-sensitive, so "On" falls into the error branch.
                if (BookingString == "on")
                {
                    Selfie.BookOnURI = PhotoUrl;
                }
                else if (BookingString == "off")
                {
                    Selfie.BookOffURI = PhotoUrl;
                }
                else
                {
                    Loading.Hide();
                    await DisplayAlert("Alert", "There was an error during the selfie upload process and the upload has failed. Please notify your manager that this has occured.", "Ok");
                    return;
                }
                var SelfieJson = JsonConvert.SerializeObject(Selfie);
                var SelfieUpload = await LetsGetData.PostDataAuth("https://www.dorreria.example/dorreria/Photo/PostSelfie/", SelfieJson);
                var Message = SelfieUpload.Content.ReadAsStringAsync().Result;
                // The user sees the outcome of a completed request. Exceptions are audited but not
                // shown to the user.
                if (SelfieUpload.IsSuccessStatusCode == true)
                {
                    await DisplayAlert("Success", "Your attendance selfie has been uploaded.", "Ok");
                    Loading.Hide();
                }
                else
                {
                    await DisplayAlert("Failure", "Your attendance selfie has not been uploaded due to an issue during this process.", "Ok");
                    Loading.Hide();
                }
                Loading.Hide();
            }
            catch (Exception ex)
            {
                Loading.Hide();
                var Text = "There has been an error during the selfie upload process (Schedule): " + ex.Message + ".";
                new Audit().AuditLog(Text);
            }
        }

        /// <summary>
        /// Returning true marks the hardware back press as handled, so it never navigates away from
        /// this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnBackButtonPressed, Schedule");
            }
            catch
            { }
            //do nothing
            return true;
        }
    }
}
