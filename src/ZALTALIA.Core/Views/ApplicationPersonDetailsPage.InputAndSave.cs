/*
 * Collects and saves the personal details form of an application. Focus handlers open date pickers
 * or a pin prompt, and click handlers show or hide the photo, GDPR and signature overlays.
 * OnDisappearing copies every control's value into ApplicationDetails and stores it under the
 * "ApplicationDetails" key of Application.Current.Properties. The photo and signature are held as
 * base64 text in the photoUrl and dataUrl fields and only reach ApplicationDetails when the page
 * disappears. Overlays fade in from opacity 0 to 1 over 250 ms while MainGrid is disabled, and
 * SaveClicked or CancelClicked reverse this. Most handlers first report their name through
 * ICrashlytics inside an empty catch, so a failed report never stops the handler.
 */
#pragma warning disable XF0002
#pragma warning disable XF0129
#pragma warning disable XF0130
using Acr.UserDialogs;
using ZALTALIA.Core.Controls;
using ZALTALIA.Core.Helpers;
using Com.OneSignal;
using Plugin.Iconize;
using Rg.Plugins.Popup.Pages;
using SignaturePad.Forms;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Button = Xamarin.Forms.Button;

namespace ZALTALIA.Core
{
    public partial class ApplicationPersonDetailsPage : ContentPage
    {
        /// <summary>
        /// Unlocks the bank fields by asking for the pin and comparing it with the value stored in
        /// SecureStorage under "pword". A match turns off masking on the sort code, account number
        /// and roll number entries. A mismatch takes focus away from the entry so nothing can be
        /// typed into it.
        /// </summary>
        private async void Bank_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("Bank_Focused, ApplicationPersonDetailsPage");
            }
            catch { }

            // Verified stays true for the life of this page object, so after one correct pin,
            // later focuses on any bank field skip the prompt.
            if (!Verified)
            {
                var pass = await UserDialogs.Instance.PromptAsync("For security purposes, you are required to enter your pin to load your bank data.", "Security Alert", "Ok", "Cancel", "", Acr.UserDialogs.InputType.NumericPassword);
                var PinEntered = pass.Text;
                var StoredPin = await Xamarin.Essentials.SecureStorage.GetAsync("pword");
                // This is plain string equality: any difference in the text, including a stored
                // value that is missing, counts as a wrong pin.
                if (PinEntered == StoredPin)
                {
                    Verified = true;
                    SortCodeInput.IsPassword = false;
                    AccountNumberInput.IsPassword = false;
                    RollNoInput.IsPassword = false;
                }
                else
                {
                    ((Entry)sender).Unfocus();
                    // Focus was already removed, so the user must tap the field again and pass a
                    // new prompt before typing.
                    await DisplayAlert("Security Alert", "The entered pin was incorrect. Please try again.", "Ok");
                }
            }
        }
        /// <summary>
        /// Writes every form value into ApplicationDetails, then stores that object in the
        /// application properties. String picker fields are only overwritten when something is
        /// selected. The index fields are always written, so a picker with no selection stores its
        /// SelectedIndex of -1. Each date parse has its own try, so one bad date is logged and
        /// skipped without losing the others. Any other exception jumps to the outer catch and
        /// leaves the later fields unassigned.
        /// </summary>
        protected override void OnDisappearing()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnDissapearing, ApplicationPersonDetailsPage");
            }
            catch { }

            try
            {
                ApplicationDetails.AccountHoldersName = AccountHoldersNameInput.Text;
                ApplicationDetails.AccountNo = AccountNumberInput.Text;
                ApplicationDetails.AddressLineOne = AddressOneInput.Text;
                ApplicationDetails.AddressLineTwo = AddressTwoInput.Text;
                // AddressTo does not come from any input; it is stamped with the current time
                // every time the page disappears.
                ApplicationDetails.AddressTo = DateTime.Now;
                ApplicationDetails.BankName = BankNameInput.Text;
                if (CountryPicker.SelectedItem != null)
                {
                    ApplicationDetails.Country = CountryPicker.SelectedItem.ToString();
                }
                ApplicationDetails.CountryIndex = CountryPicker.SelectedIndex;
                if (CountyPicker.SelectedItem != null)
                {
                    ApplicationDetails.County = CountyPicker.SelectedItem.ToString();
                }
                ApplicationDetails.CountyIndex = CountyPicker.SelectedIndex;
                ApplicationDetails.District = DistrictInput.Text;
                try
                {
                    if (DateSinceInput.Text != null)
                    {
                        // The format matches the one the date pickers write, so "05/03/1990"
                        // parses to 5 March 1990. Any other text throws, and the earlier
                        // AddressSince value is kept.
                        ApplicationDetails.AddressSince = DateTime.ParseExact(DateSinceInput.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    }
                }
                catch (Exception f)
                {
                    var auditMessage = "There was an error whilst parsing the AddressSince (on dissapearing) (Application Personal Details Page): " + f.Message;
                    new Audit().AuditLog(auditMessage);
                }
                try
                {
                    if (DOBInput.Text != null)
                    {
                        ApplicationDetails.DOB = DateTime.ParseExact(DOBInput.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    }
                }
                catch (Exception _e)
                {
                    var auditMessage = "There was an error whilst parsing the DOB (on dissapearing) (Application Personal Details Page): " + _e.Message;
                    new Audit().AuditLog(auditMessage);
                }
                ApplicationDetails.EmailAddress = emailInput.Text;
                ApplicationDetails.Forename = firstNameInput.Text;
                ApplicationDetails.HomeNo = homeNumberInput.Text;
                ApplicationDetails.HouseNameNo = HouseNameNoInput.Text;
                // CanDriveSelection is the flag flipped by TickBoxClicked.
                ApplicationDetails.LegallyEntitleToDrive = CanDriveSelection;
                if (MaritalStatusInput.SelectedItem != null)
                {
                    // The index is stored here, while Sex and Nationality store the item's text.
                    ApplicationDetails.MaritalStatus = MaritalStatusInput.SelectedIndex;
                }
                ApplicationDetails.Middlename = middleNameInput.Text;
                ApplicationDetails.MobNo = mobileNumberInput.Text;
                if (NationalityPicker.SelectedItem != null)
                {
                    ApplicationDetails.Nationality = NationalityPicker.SelectedItem.ToString();
                }
                ApplicationDetails.NINo = NINoInput.Text;
                ApplicationDetails.NoK = NextOfKinInput.Text;
                ApplicationDetails.NoKNo = NextOfKinNoInput.Text;
                ApplicationDetails.Postcode = PostcodeInput.Text;
                ApplicationDetails.RollNo = RollNoInput.Text;
                if (SexInput.SelectedItem != null)
                {
                    ApplicationDetails.Sex = SexInput.SelectedItem.ToString();
                }
                try
                {
                    if (SIAExpiryDateInput.Text != null)
                    {
                        ApplicationDetails.SIAExpiry = DateTime.ParseExact(SIAExpiryDateInput.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    }
                }
                catch (Exception g)
                {
                    var auditMessage = "There was an error whilst parsing the SIAExpiry (on dissapearing) (Application Personal Details Page): " + g.Message;
                    new Audit().AuditLog(auditMessage);
                }
                ApplicationDetails.SIANo = SIANoInput.Text;
                ApplicationDetails.SortCode = SortCodeInput.Text;
                ApplicationDetails.Surname = lastNameInput.Text;
                ApplicationDetails.Town = TownInput.Text;
                ApplicationDetails.UTRNo = UTRNoInput.Text;
                // dataUrl comes from SaveClicked and carries a "data:image/png;base64," prefix.
                // photoUrl comes from TakePhoto and is bare base64 with no prefix.
                ApplicationDetails.Signature = dataUrl;
                ApplicationDetails.StaffPhoto = photoUrl;
                if (ResidenceTypePicker.SelectedItem != null)
                {
                    ApplicationDetails.ResidenceType = ResidenceTypePicker.SelectedItem.ToString();
                }
                ApplicationDetails.ResidenceTypeIndex = ResidenceTypePicker.SelectedIndex;
            }
            catch (Exception e)
            {
                var alert = "There was an error whilst converting details (on dissapearing) (Application Personal Details Page): " + e.Message;
                new Audit().AuditLog(alert);
            }
            try
            {
                // When the key is missing it is added with a fresh object and then overwritten at
                // once. Either branch therefore ends with the key holding this page's
                // ApplicationDetails instance.
                if (!Application.Current.Properties.ContainsKey("ApplicationDetails"))
                {
                    Application.Current.Properties.Add("ApplicationDetails", new ApplicationDetails());
                    Application.Current.Properties["ApplicationDetails"] = ApplicationDetails;
                }
                else
                {
                    Application.Current.Properties["ApplicationDetails"] = ApplicationDetails;
                }
            }
            catch (Exception e)
            {
                var alert = "There was an error whilst saving details (on dissapearing) (Application Personal Details Page): " + e.Message;
                new Audit().AuditLog(alert);
            }
        }
        /// <summary>
        /// Shows the existing photo when one is loaded and the viewer is hidden. Otherwise it takes
        /// a new photo, including when the viewer is already open.
        /// </summary>
        public async void RegisterFaceClick(object sender, EventArgs args)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("RegisterFaceClick, ApplicationPersonDetailsPage");
            }
            catch { }

            try
            {
                if (UserPhoto.Source != null && !PhotoView.IsVisible)
                {
                    PhotoView.Opacity = 0;
                    PhotoView.IsVisible = true;
                    await PhotoView.FadeTo(1, 250);
                    MainGrid.IsEnabled = false;
                }
                else
                {
                    // photoUrl is cleared first because TakePhoto reports through this field. If
                    // capture is cancelled or fails, the field stays null and the method returns
                    // without touching UserPhoto.
                    photoUrl = null;
                    await TakePhoto();
                    if (photoUrl == null)
                    {
                        return;
                    }
                    // The bytes are decoded once. The ImageSource factory wraps them in a new
                    // MemoryStream each time it is called, so a reload never reads an already
                    // consumed stream.
                    byte[] imageAsBytes = Convert.FromBase64String(photoUrl);
                    UserPhoto.Source = ImageSource.FromStream(() => new MemoryStream(imageAsBytes));
                    PhotoView.Opacity = 0;
                    PhotoView.IsVisible = true;
                    await PhotoView.FadeTo(1, 250);
                    MainGrid.IsEnabled = false;
                }
            }
            catch (Exception x)
            {
                var logEntry = "There was an error retaking a photo  (Application personal details page): " + x.Message;
                new Audit().DOHLog("", logEntry);
            }
        }
        /// <summary>
        /// Flips CanDriveSelection and the button's label. On iOS the label is plain "Yes" or "No".
        /// On other platforms it is an icon key for a checked or empty box. On error the selection
        /// is left as it was and the user is alerted.
        /// </summary>
        public async void TickBoxClicked(Object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("TickBoxClicked, ApplicationPersonDetailsPage");
            }
            catch { }

            try
            {
                if (!CanDriveSelection)
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        TickBoxButton.Text = "Yes";
                    }
                    else
                    {
                        TickBoxButton.Text = "md-check-box";
                    }
                    CanDriveSelection = true;
                }
                else if (CanDriveSelection)
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        TickBoxButton.Text = "No";
                    }
                    else
                    {
                        TickBoxButton.Text = "md-check-box-outline-blank";
                    }
                    CanDriveSelection = false;
                }
            }
            catch (Exception x)
            {
                var fail = "There was an error whilst ticking legally entitled to drive (Application Page): " + x.Message;
                new Audit().AuditLog(fail);
                await DisplayAlert("Alert","There was an error whilst changing your selection.", "Ok");
            }
        }
        /// <summary>
        /// Focus is dropped at once so no keyboard opens and the focus event can fire again on the
        /// next tap. MinimumDate is now, so expiry dates in the past cannot be picked. Cancelling
        /// leaves the existing text unchanged.
        /// </summary>
        async void SIAExpiryDateInput_Focused(object sender, FocusEventArgs e)
        {
            SIAExpiryDateInput.Unfocus();
            var DateResult = new Controls.DatePicker(new DatePickerConfig
            {
                MinimumDate = DateTime.Now
            });
            await DateResult.ShowAsync();
            if (!DateResult.Ok)
            {
                return;
            }
            // This "dd/MM/yyyy" text is what OnDisappearing parses back into SIAExpiry.
            SIAExpiryDateInput.Text = DateResult.SelectedDate.ToString("dd/MM/yyyy");
        }
        /// <summary>
        /// The picker opens at the date 16 years before today, with no minimum or maximum set.
        /// Cancelling keeps the previous DOB text.
        /// </summary>
        async void DOBInput_Focused(object sender, FocusEventArgs e)
        {
            DOBInput.Unfocus();
            var DateResult = new Controls.DatePicker(new DatePickerConfig
            {
                SelectedDate = DateTime.Now.AddYears(-16)
            });
            await DateResult.ShowAsync();
            if (!DateResult.Ok)
            {
                return;
            }
            DOBInput.Text = DateResult.SelectedDate.ToString("dd/MM/yyyy");
        }
        /// <summary>
        /// Checks GDPRTextView, GDPRWebView and GDPRPDFView in that order and shows the view for
        /// the first flag that is true. The web and PDF branches clear their Settings link after
        /// showing the view. The frame fades in and MainGrid is disabled only when one of the three
        /// views was chosen; otherwise an alert is shown and nothing opens.
        /// </summary>
        public async void GDPRButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("GDPRButton_Clicked, ApplicationPersonDetailsPage");
            }
            catch { }

            if (GDPRTextView)
            {
                GDPRTextScrollView.IsVisible = true;
            }
            else if (GDPRWebView)
            {
                WebsiteView.IsVisible = true;
                Settings.WebsiteLink = "";
            }
            else if (GDPRPDFView)
            {
                PDFView.IsVisible = true;
                Settings.PDFLink = "";
            }
            else
            {
                await DisplayAlert("Alert", "There does not seem to be a GDPR statement provided by this company. Please contact the company directly to recieve a copy of their GDPR statement.", "Ok");
                return;
            }
            GDPRFrame.Opacity = 0;
            GDPRFrame.IsVisible = true;
            await GDPRFrame.FadeTo(1, 250);
            MainGrid.IsEnabled = false;
        }

        /// <summary>
        /// Works in two steps keyed on the button text. On "Sign" it reveals the signature pad and
        /// relabels the button "Save". On "Save" it turns the pad image into a PNG data URL in
        /// dataUrl, closes the GDPR frame and resets the controls.
        /// </summary>
        public async void SaveClicked(object sender, EventArgs e)

        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SaveClicked, ApplicationPersonDetailsPage");
            }
            catch { }

            if (SaveSignButton.Text == "Sign")
            {
                PadView.Opacity = 0;
                PadView.IsVisible = true;
                await PadView.FadeTo(1, 250);
                SaveSignButton.Text = "Save";
            }
            else
            {
                if (Device.RuntimePlatform == "Android")
                {
                    // On Android the stream is cast with "as". A stream that is not a MemoryStream
                    // gives null and returns early, like an empty pad, leaving the overlay open
                    // and the label at "Save".
                    var imageStream = await PadView.GetImageStreamAsync(SignatureImageFormat.Png) as MemoryStream;
                    if (imageStream == null)
                    {
                        return;
                    }
                    var imgBytes = imageStream.ToArray();
                    string imgB64string = System.Convert.ToBase64String(imgBytes);
                    dataUrl = "data:image/png;base64," + imgB64string;
                }
                else
                {
                    // Other platforms copy whatever stream comes back into a MemoryStream before
                    // encoding.
                    Stream imgStream = await PadView.GetImageStreamAsync(SignatureImageFormat.Png);
                    if (imgStream == null)
                    {
                        return;
                    }
                    MemoryStream stream = new MemoryStream();
                    imgStream.CopyTo(stream);
                    string imgB64string = System.Convert.ToBase64String(stream.ToArray());
                    dataUrl = "data:image/png;base64," + imgB64string;
                }
                // Reverses what GDPRButton_Clicked and the "Sign" step did. Resetting the label
                // means the next opening starts at "Sign" again.
                await GDPRFrame.FadeTo(0, 250);
                GDPRFrame.IsVisible = false;
                PadView.IsVisible = false;
                SaveSignButton.Text = "Sign";
                MainGrid.IsEnabled = true;
            }
        }
        /// <summary>
        /// Picks the overlay to close by checking whether GDPRFrame is visible; if it is not, the
        /// photo view is assumed. Closing the GDPR frame this way leaves dataUrl unchanged, so an
        /// earlier signature is kept.
        /// </summary>
        public async void CancelClicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("CancelClicked, ApplicationPersonDetailsPage");
            }
            catch { }

            if (GDPRFrame.IsVisible)
            {
                await GDPRFrame.FadeTo(0, 250);
                GDPRFrame.IsVisible = false;
                PadView.IsVisible = false;
                SaveSignButton.Text = "Sign";
                MainGrid.IsEnabled = true;
            }
            else
            {
                await PhotoView.FadeTo(0, 250);
                PhotoView.IsVisible = false;
                MainGrid.IsEnabled = true;
            }
        }
        /// <summary>
        /// Captures a small photo from the front camera and stores it in photoUrl as base64 instead
        /// of returning it. When there is no camera or the capture returns no file, photoUrl is
        /// left as it was. This is how RegisterFaceClick detects failure after clearing the field.
        /// The work runs on the main thread because it shows alerts and the camera interface.
        /// </summary>
        public async Task TakePhoto()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("TakePhoto, ApplicationPersonDetailsPage");
            }
            catch { }

            try
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await Plugin.Media.CrossMedia.Current.Initialize();
                    if (!Plugin.Media.CrossMedia.Current.IsCameraAvailable || !Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
                    {
                        await DisplayAlert("No Camera", "No camera available.", "Ok");
                        return;
                    }
                    var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                    {
                        DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Front,
                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                        Directory = "DORRERIA",
                        Name = "Incident.jpg"
                    });
                    if (file == null)
                    {
                        await DisplayAlert("No file found!", "No image was found to upload. Please take another photo to upload", "Ok");
                        return;
                    }
                    ImageSource source = ImageSource.FromStream(() =>
                    {
                        return file.GetStream();
                    });
                    // The photo's stream is copied into memory and the file is disposed before the
                    // bytes are encoded.
                    byte[] bytes;
                    using (var memoryStream = new MemoryStream())
                    {
                        file.GetStream().CopyTo(memoryStream);
                        file.GetStream();
                        file.Dispose();
                        bytes = memoryStream.ToArray();
                    }

                    string encoded = System.Convert.ToBase64String(bytes);
                    photoUrl = encoded;
                });
            }
            catch (Exception e)
            {
                await DisplayAlert("Alert","There was an error whilst attempting to take a photo", "Ok");
                var alert = "There was an error whilst attempting to take a photo (login): " + e.Message + ".";
                new Audit().DOHLog("", alert);
            }
        }
        /// <summary>
        /// Returning true consumes the hardware back button, so pressing it neither leaves the page
        /// nor triggers OnDisappearing.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnBackButtonPressed, ApplicationPersonDetailsPage");
            }
            catch { }

            return true;
        }
        /// <summary>
        /// Unlike the other date fields, this picker sets neither a minimum nor a start date, only
        /// the header text. Its result uses the same "dd/MM/yyyy" format that OnDisappearing parses
        /// into AddressSince.
        /// </summary>
        async void DateSinceInput_Focused(object sender, FocusEventArgs e)
        {
            DateSinceInput.Unfocus();
            var DateResult = new Controls.DatePicker(new DatePickerConfig
            {
                HeaderText = "Select Date"
            });
            await DateResult.ShowAsync();
            if (!DateResult.Ok)
            {
                return;
            }
            DateSinceInput.Text = DateResult.SelectedDate.ToString("dd/MM/yyyy");
        }
    }
}
