/*
 * Loads a staff member's vetting documents from the server, shows them in `DocumentListView`, and
 * lets the user attach a photo to a tapped entry. The constructor starts `HandleDocuments`, which
 * fetches a JSON array, maps each element to `Utils.VettingDocuments`, marks it uploaded when it
 * has a `DateReceived`, and collects it in `OutstandingDocuments`. Tapping an item leads
 * `OnItemSelected` to ask for camera or gallery and await `TakePhoto` or `SelectPhoto`. Those
 * helpers leave their result only in the shared `dataUrl` field, which `OnItemSelected` then posts
 * as a `Utils.Documents` payload. A non-zero `Settings.InspectStaffID` replaces `Settings.StaffID`
 * as the target staff member in both the fetch and the upload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ZALTALIA.Core.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VettingDocuments : ContentPage
    {
        /// <summary>
        /// Bound to `DocumentListView`; filled by `HandleDocuments`, and its items are changed in
        /// place after a successful upload.
        /// </summary>
        ObservableCollection<Utils.VettingDocuments> OutstandingDocuments = new ObservableCollection<Utils.VettingDocuments>();
        /// <summary>
        /// Base64 image text written by `TakePhoto` or `SelectPhoto` and read by `OnItemSelected`
        /// after awaiting them; empty or null means no image was captured.
        /// </summary>
        string dataUrl = "";
        public VettingDocuments()
        {
            // Crashlytics breadcrumb; any failure is swallowed so logging can never stop the page
            // from being built.
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("VettingDocuments, VettingDocuments");
            }
            catch 
            { }

            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // `HandleDocuments` is `async void`, so the constructor returns before the data
            // arrives and the list fills in later.
            HandleDocuments();
        }

        public async void HandleDocuments()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("HandleDocuments, VettingDocuments");
            }
            catch
            { }

            try
            {
                    // The path ends in company database then staff ID, e.g. `CoDB` "A" and
                    // `StaffID` 12 give ".../VettingDocs/A/12"; a non-zero `InspectStaffID` takes
                    // the staff ID's place.
                    string path = "https://portal.example/app/Document/VettingDocs/" + Settings.CoDB + "/" + Settings.StaffID;
                if (Settings.InspectStaffID != 0)
                { path = "https://portal.example/app/Document/VettingDocs/" + Settings.CoDB + "/" + Settings.InspectStaffID; }
                HttpResponseMessage data = await LetsGetData.GetDataAuth(path);
                    // The body is read once here and reused for parsing below.
                    var raw = data.Content.ReadAsStringAsync().Result;
                    if (data.IsSuccessStatusCode == true)
                    {
                        // Only the exact text "[]" counts as empty here; any other empty array
                        // such as "[ ]" parses to no items and just binds an empty list.
                        if (data.Content.ReadAsStringAsync().Result != "[]")
                        {
                            JArray vettingDocsData = JArray.Parse(raw);
                            foreach (JObject content in vettingDocsData.Children<JObject>())
                            {
                                // Newtonsoft maps the JSON fields onto the model's properties by
                                // name.
                                Utils.VettingDocuments document = content.ToObject<Utils.VettingDocuments>();

                                // A received date is the only signal used to mark a document as
                                // already uploaded.
                                if (document.DateReceived != null)
                                {
                                    document.IsUploaded = true;

                                }
                                else
                                {
                                    document.IsUploaded = false;
                                }

                                // Items are appended without clearing the collection, so each run
                                // of this method adds to what is already there.
                                OutstandingDocuments.Add(document);
                            }

                            DocumentListView.ItemsSource = OutstandingDocuments;
                        }
                        else
                        {
                            await DisplayAlert("Alert", "There is no vetting doc data to display here. Please ensure the staff have outstanding docs.", "Ok");
                        }
                    }
                    else
                    {
                        await DisplayAlert("Alert", "There was an error whilst gathering vetting doc data. Please contact support or try again later.", "Ok");
                    }
                }
                catch (Exception ex)
                {
                // Any exception, including a JSON parse failure, shows a generic alert and is
                // written to the audit log with its message.
                await DisplayAlert("Alert", "There has been an unknown error. Please contact support", "Ok");
                string audit = "There was a server error getting vetting docs (Vetting Documents): " + ex.Message;
                 new Audit().AuditLog(audit);
            }
        }

        public async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnItemSelected, VettingDocuments");
            }
            catch 
            { }

            // Setting `SelectedItem` to null later in this method raises the event again with a
            // null item, which this check ignores.
            if (e.SelectedItem == null)
            {
                return; // has been set to null, do not 'process' tapped event
            }

            var document = ((ListView)sender).SelectedItem as Utils.VettingDocuments;

            // Upload is offered only when the user may upload or delete documents, or is
            // inspecting another staff member; otherwise the selection is just cleared.
            if (Settings.CanUploadDeleteUploadedDocuments || Settings.InspectStaffID != 0)
            { 
            // Cleared before capturing so an image from an earlier tap cannot be sent for this
            // document.
            dataUrl = "";
            // `true` means the user chose "Take Photo" (the confirm button) and `false` means
            // "Select Photo".
            var nResult = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync("Would you like to upload from your Gallery or Take A Photo?", "Upload type:", "Take Photo", "Select Photo");

            if (nResult)
            {
                await TakePhoto();
            }
            else
            { await SelectPhoto(); }

            // Both helpers return without setting `dataUrl` on cancel, refused permission, missing
            // camera or exception, so every one of those cases ends here.
            if (dataUrl == "" || dataUrl == null)
            {
                ((ListView)sender).SelectedItem = null;
                await DisplayAlert("Alert", "No File Selected", "Ok");
                return;
            }

            try
            {
                // The image travels in `Signature` as a PNG data URI, made by prefixing the raw
                // base64. `ID` ties the upload to the tapped document. `DateReceived` is local
                // time in "yyyy-MM-dd HH:mm:ss" form with a 24-hour clock.
                Utils.Documents docs = new Utils.Documents
                {

                    CoDB = Settings.CoDB,
                    StaffID = Settings.StaffID,                  
                    Signature = "data:image/png;base64," + dataUrl,
                        ID = document.ID,
                    DateReceived = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")

                };

                // Mirrors the fetch so the upload targets the staff member being inspected.
                if (Settings.InspectStaffID != 0)
                {
                    docs.StaffID = Settings.InspectStaffID;
                }

                var json = JsonConvert.SerializeObject(docs);

                HttpResponseMessage data = await LetsGetData.PostDataAuth("https://portal.example/app/Document/UpdateVettingDocs", json);
                    var raw = data.Content.ReadAsStringAsync().Result;
                    if (data.IsSuccessStatusCode == true)
                    {
                        string audit = Settings.FirstName + " " + Settings.LastName + " uploaded vetting document " + document.DocumentName + ".";
                        new Audit().AuditLog(audit);
                        dataUrl = "";
                        await DisplayAlert("Success", "You have successfully uploaded vetting document " + document.DocumentName + ".", "Ok");

                        // Clearing and re-setting `ItemsSource` makes the list rebind, so the row
                        // is redrawn with the new `IsUploaded` value.
                        DocumentListView.ItemsSource = null;
                        document.IsUploaded = true;
                        DocumentListView.ItemsSource = OutstandingDocuments;
                    }
                    else
                    {
                        // On a non-success status nothing changes locally; the document stays
                        // marked as not uploaded and can be tapped again.
                        string audit = "There was a server error uploading " + document.DocumentName + " for "+ Settings.FirstName + " " + Settings.LastName + ". (Vetting Documents)";
                        new Audit().AuditLog(audit);
                        await DisplayAlert("Failure", "There has been an unknown error during the upload process and you " + document.DocumentName + " has failed to uploaded. Please try again later or contact DORRERIA for support", "Ok");
                    }
                }
                catch (Exception ex)
                {
                    // An exception during the upload is only audited; the user gets no alert in
                    // this path.
                    string audit = "There was a server error uploading " + document.DocumentName + " for " + Settings.FirstName + " " + Settings.LastName + ". (Vetting Documents) " + ex.Message;
                    new Audit().AuditLog(audit);
                }

            }
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Captures a photo with the camera and stores it as base64 in `dataUrl`. It returns with
        /// `dataUrl` untouched on refusal, cancel or error.
        /// </summary>
        public async Task TakePhoto()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("TakePhoto, VettingDocuments");
            }
            catch 
            { }

            try
            {
                // `Restricted` is accepted as well as `Granted`; any other status stops here.
                var cameraStatus = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
                if (cameraStatus != PermissionStatus.Granted &&
                   cameraStatus != PermissionStatus.Restricted)
                {
                    await DisplayAlert("Permissions Not Granted", "Camera permission is necessary for this fucntionality.", "Ok");
                    return;
                }

                var writeStatus = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                if (writeStatus != PermissionStatus.Granted &&
                    writeStatus != PermissionStatus.Restricted)
                {
                    await DisplayAlert("Permissions Not Granted", "Media library permissions is necessary for this functionality.", "Ok");
                    return;
                }

                // `Initialize` has to run before the capability flags below are read.
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("No Camera", "No camera available.", "Ok");
                    return;
                }

                // `PhotoSize.Small` shrinks the image before it is encoded. Each capture uses the
                // same directory and file name.
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "DORRERIA",
                    Name = "Incident.jpg",
                    DefaultCamera = CameraDevice.Rear,
                    PhotoSize = PhotoSize.Small
                });

                // A null file means the user cancelled the camera.
                if (file == null)
                    return;

                ImageSource.FromStream(() => file.GetStream());
                byte[] imageAsBytes;
                // The whole stream is copied into memory before the media file is disposed, so the
                // bytes remain usable afterwards.
                using (var memoryStream = new System.IO.MemoryStream())
                {
                    file.GetStream().CopyTo(memoryStream);
                    var dispose = file.GetStream();
                    file.Dispose();
                    imageAsBytes = memoryStream.ToArray();
                }

                // Plain base64 with no prefix; `OnItemSelected` adds the data URI header.
                string base64ImageRepresentation = Convert.ToBase64String(imageAsBytes);
                dataUrl = base64ImageRepresentation;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Alert", "There was an error whilst attempting to take a photo", "Ok");
                string audit = "There was an error whilst attempting to take a photo (Vetting Documents): " + ex.Message + ".";
                new Audit().AuditLog(audit);
            }

        }

        /// <summary>
        /// Same flow as `TakePhoto`, but it picks an existing image from the gallery and leaves its
        /// base64 in `dataUrl`.
        /// </summary>
        public async Task SelectPhoto()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SelectPhoto, VettingDocuments");
            }
            catch 
            { }

            try
            {
                var cameraStatus = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
                if (cameraStatus != PermissionStatus.Granted &&
                   cameraStatus != PermissionStatus.Restricted)
                {
                    await DisplayAlert("Permissions Not Granted", "Camera permission is necessary for this fucntionality.", "Ok");
                    return;
                }

                var writeStatus = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                if (writeStatus != PermissionStatus.Granted &&
                    writeStatus != PermissionStatus.Restricted)
                {
                    await DisplayAlert("Permissions Not Granted", "Media library permissions is necessary for this functionality.", "Ok");
                    return;
                }

                await CrossMedia.Current.Initialize();

                // Only gallery picking support is checked here; no camera availability test
                // applies.
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert("Photos Not Supported", ":( Permission not granted to photos.", "OK");
                    return;
                }

                // Returns null when the user backs out of the picker.
                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions { PhotoSize = PhotoSize.Small });
                if (file == null)
                    return;

                ImageSource.FromStream(() => file.GetStream());
                byte[] imageAsBytes;
                using (var memoryStream = new System.IO.MemoryStream())
                {
                    file.GetStream().CopyTo(memoryStream);
                    var dispose = file.GetStream();
                    file.Dispose();
                    imageAsBytes = memoryStream.ToArray();
                }
                
                string base64ImageRepresentation = Convert.ToBase64String(imageAsBytes);
                dataUrl = base64ImageRepresentation;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Alert", "There was an error whilst attempting to take a photo", "Ok");
                string audit = "There was an error whilst attempting to take a photo (Vetting Documents): " + ex.Message + ".";
                new Audit().AuditLog(audit);
            }

        }
        /// <summary>
        /// Returning true consumes the hardware back button, so it does not pop this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnBackButtonPressed, VettigDocuments");
            }
            catch
            { }

            return true;
        }
    }

}
