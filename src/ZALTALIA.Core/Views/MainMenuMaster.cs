/*
 * Side-menu page that sets up its header and offers actions for logout, duress, welfare
 * confirmation, NFC or QR tag reading, and syncing offline backlogs. The constructor shows the iOS
 * NFC option only where NFC is supported, decodes the company logo from a data-URI setting, and
 * starts connection polling when a backlog exists. Button_Clicked routes each tap by the button's
 * ClassId to the matching action. Duress taps share the Counter field; the welfare prompt stores
 * the entry in DOB, which ProcessWelfare later sends with an optional selfie in PhotoUrl and
 * collects the server's answers in MyBooking.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ZALTALIA.Core.Helpers;
using ZALTALIA.Core.Messages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Iconize;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.NFC;
using Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;

namespace ZALTALIA.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuMaster : ContentPage
    {
        public ListView ListView;
        /// <summary>
        /// Duress taps counted so far; reset to zero by a 5-second timer started on every tap, or
        /// when the third tap fires the alert.
        /// </summary>
        int Counter;
        /// <summary>
        /// Invariant-culture copy passed as the format provider when coordinates are converted for
        /// the duress and welfare payloads.
        /// </summary>
        CultureInfo CultureDecimal = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        /// <summary>
        /// Answers parsed from the welfare response; cleared at the start of each welfare attempt
        /// so earlier results are not reported again.
        /// </summary>
        ObservableCollection<Answers> MyBooking = new ObservableCollection<Answers>();
        /// <summary>
        /// DOB or PIN typed into the welfare prompt, read later by ProcessWelfare.
        /// </summary>
        string DOB;
        /// <summary>
        /// Selfie as a data URI, or null when no photo is taken; reset at the start of each welfare
        /// attempt.
        /// </summary>
        string PhotoUrl;

        public MainMenuMaster()
        {
            InitializeComponent();

            Icon = "menu.png";
            Title = "Master";

            // NFC options are shown only on iOS devices that report NFC support, and the device's
            // NFC capability flags are written to the audit log.
            if(CrossNFC.IsSupported && Device.RuntimePlatform == "iOS")
            {
                iOSNFC.IsVisible = true;
                string NFC = "Audit to see what options Staff gets for NFC, CrossNFC.IsSupported: " + CrossNFC.IsSupported.ToString() + ", CrossNFC.Current.IsAvailable: " + CrossNFC.Current.IsAvailable.ToString() +
                    ", CrossNFC.Current.IsEnabled: " + CrossNFC.Current.IsEnabled.ToString() + ", CrossNFC.Current.IsWritingTagSupported: " + CrossNFC.Current.IsWritingTagSupported.ToString();
                new Audit().AuditLog(NFC);
            }
            else
            {
                iOSNFC.IsVisible = false;
            }

            BindingContext = new MainMenuMasterViewModel();
            ListView = MenuItemsListView;

            string lastLetter = Settings.CompanyName;
            // Capitalises only the first character, so "acme" is shown as "Acme" and the remaining
            // characters are kept as stored.
            CompanyNameLabel.Text = lastLetter.First().ToString().ToUpper() + lastLetter.Substring(1);

            if (Settings.CompanyLogo != "")
            {
                try
                {
                    // The regex takes everything after the first comma that follows "data:image/"
                    // as the base64 payload, so "data:image/png;base64,AAAA" yields "AAAA". A
                    // setting that does not decode lands in the catch and is logged, and no logo
                    // is set.
                    byte[] first = Convert.FromBase64String(Regex.Match(Settings.CompanyLogo, @"data:image/(?<type>.+?),(?<data>.+)").Groups["data"].Value);
                    var stream = new MemoryStream(first);
                    ImageSource ImageSource;
                    // The factory returns the same MemoryStream each time the image source asks
                    // for it.
                    ImageSource = ImageSource.FromStream(() => { return stream; });
                    CompanyLogo.Source = ImageSource;
                }
                catch (Exception ex)
                {
                    string position = "There was an error whilst selecting company logo (Main Menu Master): " + ex.Message;
                    new Audit().AuditLog(position);
                }
            }

            // A pending occurrence or tag backlog makes the sync label visible and starts
            // connection checks that upload the backlog once internet access is found.
            if (Settings.OccurrenceBackLog != string.Empty || Settings.TagBackLog != string.Empty)
            {
                SyncLabel.IsVisible = true;
                CheckForConnection();
            }
            else
            {
                SyncLabel.IsVisible = false;
            }
        }

        public async void Button_Clicked(object sender, EventArgs e)
        {
           try
           {
                // Crash-reporting breadcrumb; any failure here is swallowed so the button action
                // still runs.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("Button_Clicked, MainMenuMaster");
           }
           catch
           {

           }

            try
            {
                // The tapped IconButton's ClassId chooses the action; an unknown ClassId does
                // nothing.
                string ID = (sender as IconButton).ClassId;
                switch (ID)
                {
                    case "LogOut":

                        Vibration.Vibrate(TimeSpan.FromSeconds(0.5));
                        // Tells listeners to stop the background service before the session
                        // settings are cleared.
                        MessagingCenter.Send(new StopServiceMessage(), "ServiceStopped");
                        MainMenu.OutstandingDocumentsChecked = false;
                        Settings.LogOut = true;
                        Settings.BookedOn = false;
                        Settings.CurrentShiftID = 0;
                        Settings.CoID = 0;
                        Settings.StaffID = 0;
                        Settings.UserID = 0;
                        Settings.SuperAdmin = false; Settings.CanApproveAbsences = true; Settings.CanAddTasks = true; Settings.CanBookAbsences = true; Settings.CanEditApplication = true; Settings.CanEditRota = true; Settings.CanEditTasks = true; Settings.CanManageRota = true; Settings.CanManageStaff = true; Settings.CanNotifyStaff = true; Settings.CanViewUploadedDocuments = true; Settings.CanUploadDeleteUploadedDocuments = true;
                        // Removing the stored auth token means later authenticated calls have no
                        // token until the user logs in again.
                        SecureStorage.Remove("AuthToken");
                        Settings.OccurrenceShiftID = 0;
                        Settings.CurrentVenueID = 0;
                        Settings.PageNavigation = 1;

                        // Replacing MainPage with a new NavigationPage discards the current
                        // navigation stack, so Back cannot return to the menu.
                        Application.Current.MainPage = new NavigationPage(new LogIn());

                        break;

                    case "Duress":

                        // Three taps are needed before the earliest pending 5-second timer fires.
                        // For example, taps at 0 s, 2 s and 4 s send the alert at 4 s. Taps at 0
                        // s, 3 s and 6 s do not, because the first timer resets the count at 5 s,
                        // leaving a count of 1 after the 6 s tap.
                        Counter += 1;
                        if (Counter == 3)
                        {
                            Counter = 0;
                            Vibration.Vibrate();
                            await DuressUpdate();
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(5), () =>
                        {
                            Counter = 0;
                            return false;
                        });
                        break;

                    case "Welfare":

                        // Numeric keyboard with no length limit. Cancel returns null, which goes
                        // to the "No entry" alert just like a blank entry.
                        string placeholder = await DisplayPromptAsync("Confirm your welfare:", "Please enter your DOB(ddmmyy) or PIN to confirm your welfare.", "Ok", "Cancel", null, -1, Keyboard.Numeric, "");

                        if (!string.IsNullOrWhiteSpace(placeholder))
                        {
                            DOB = placeholder;
                            await ProcessWelfare();
                        }
                        else
                        {
                            await DisplayAlert("No entry", "No entry was recognised, therefore you welfare has not been processed.", "Ok");
                        }
                        break;

                    case "NFC":

                        // Starts NFC tag listening.
                        new HandleTaskNFC().StartListeningForTag();

                        break;

                    case "Sync":

                        await SyncBacklogs();

                        break;

                    case "QR":

                        var scanner = new MobileBarcodeScanner();
                        var result = await scanner.Scan();

                        // A null result means the scan produced nothing, for example when it is
                        // cancelled, and no tag is read.
                        if (result != null)
                        {
                            // Passes the scanned text to the same tag handler that NFC reads use,
                            // with a "NoNFCRead" first argument.
                            new HandleTaskNFC().ReadTag("NoNFCRead", result.Text);
                        }
                        break;

                    default:
                        break;
                } 
            }
            catch
            {
               
            } 
            
        }

        public async Task SyncBacklogs()
        {
           try
           {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SyncBacklogs, MainMenuMaster");
           }
           catch
           {
              
           }
            try
            {
                // The loading dialog is hidden only after both syncs finish; an exception skips
                // the Hide call and goes straight to the audit log.
                IProgressDialog syncing = UserDialogs.Instance.Loading("Syncing");

                if (Settings.OccurrenceBackLog != string.Empty)
                {
                    // The label stays visible when a sync reports false. If both backlogs are
                    // synced, the tag result decides the final visibility.
                    SyncLabel.IsVisible = !await SyncData.SyncOccurrences();
                }

                if (Settings.TagBackLog != string.Empty)
                {
                    SyncLabel.IsVisible = !await SyncData.SyncTags();
                }

                // Hides the label once both backlog settings are empty, whatever the individual
                // sync results were.
                if (Settings.TagBackLog == string.Empty && Settings.OccurrenceBackLog == string.Empty)
                {
                    SyncLabel.IsVisible = false;
                }

                syncing.Hide();
            }
            catch (Exception ex)
            {
                string message = "There was an error whilst syncing (Main Menu): " + ex.Message;
                new Audit().AuditLog(message);
            }
        }

        /// <summary>
        /// With internet access the backlog is synced once and polling stops. Otherwise the method
        /// checks again every 120 seconds, but only while a backlog is still pending.
        /// </summary>
        async void CheckForConnection()
        {
           try
           {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("CheckForConnection, HandleTaskNFC");
           }
           catch
           {
              
           }
            try
            {
                var current = Connectivity.NetworkAccess;

                if (current == NetworkAccess.Internet)
                {
                    await SyncBacklogs();
                    return;
                }
                Device.StartTimer(TimeSpan.FromSeconds(120), () =>
                {
                    if (Settings.OccurrenceBackLog != string.Empty || Settings.TagBackLog != string.Empty)
                    {
                        // Calls itself again, which either syncs or starts another 120-second
                        // timer; returning false keeps this timer from repeating.
                        CheckForConnection();
                    }
                    return false;
                });
            }
            catch (Exception ex)
            {
                string message = "There was en error whilst checking for a connection to upload backlog (Main Activity): " + ex.Message + ".";
                new Audit().AuditLog(message);
            }
        }

        public async Task DuressUpdate()
        {
           try
           {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("DuressUpdate, MainMenuMaster");
           }
           catch
           {
               
           }
            try
            {
                // Coordinates are sent only when a location is returned; otherwise the call goes
                // out with just the company, staff and shift IDs.
                var location = await Geolocator.Geolocate();

                DuressCall duressCall = new DuressCall();
                duressCall.CoDB = Settings.CoDB;
                duressCall.StaffID = Settings.StaffID;
                duressCall.ShiftID = Settings.CurrentShiftID;

                if (location != null)
                {
                    // Rounds to six decimal places, so 51.50735123 becomes 51.507351.
                    duressCall.Latitude = Convert.ToDouble(Math.Round(location.Latitude, 6), CultureDecimal);
                    duressCall.Longitude = Convert.ToDouble(Math.Round(location.Longitude, 6), CultureDecimal);
                }

                var json = JsonConvert.SerializeObject(duressCall);
                // Posted through the authenticated helper. A success status gives a one-second
                // vibration as confirmation; any other status, or an exception, tells the user to
                // raise the alarm by phone.
                var response = await LetsGetData.PostDataAuth("https://www.staffcloud.example/dorreria/staff/Duress", json);
                var result = response.Content.ReadAsStringAsync().Result;
                if (response.IsSuccessStatusCode)
                    Vibration.Vibrate(TimeSpan.FromSeconds(1));
                else
                    await DisplayAlert("Duress Failed", "Your duress alert could not be sent. Please use the phone line to raise the alarm.", "Ok");
            }
            catch (Exception ex)
            {
                string message = "There was an error whilst updating duress (Main Menu): " + ex.Message;
                new Audit().AuditLog(message);
                await DisplayAlert("Duress Failed", "Your duress alert could not be sent. Please use the phone line to raise the alarm.", "Ok");
            }
        }

        public async Task ProcessWelfare()
        {
          try
          {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("ProcessWelfare, MainMenuMaster");
          }
          catch
          {
             
          }
            // Cleared first so a selfie from an earlier attempt is never sent with this one.
            PhotoUrl = null;
            if (await DisplayAlert("Optional Welfare Photo", "Would you like to take a selfie whilst confirming welfare?", "Yes", "No"))
            {
                await CrossMedia.Current.Initialize();

                // Without a usable camera the method returns, so no welfare confirmation is sent.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("No Camera", "No camera available.", "Ok");
                    return;
                }

                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    DefaultCamera = CameraDevice.Front,
                    PhotoSize = PhotoSize.Small,
                    Directory = "DORRERIA",
                    Name = "Incident.jpg"
                });

                // No file (for example when the capture is cancelled) also ends the attempt
                // without sending a confirmation.
                if (file == null)
                {
                    await DisplayAlert("No file found!", "No image was found to upload. Please take another photo to upload", "Ok");
                    return;
                }

                byte[] imageBytes;

                using (var memoryStream = new MemoryStream())
                {
                    // Copies the photo into memory before disposing the media file, then builds
                    // the byte array for the base64 data URI.
                    file.GetStream().CopyTo(memoryStream);
                    file.Dispose();
                    imageBytes = memoryStream.ToArray();
                }

                string base64String = Convert.ToBase64String(imageBytes);
                PhotoUrl = "data:image/jpg;base64," + base64String;
            }

            IProgressDialog confirmWelfare = UserDialogs.Instance.Loading("Confirming Welfare");

            try
            {
                MyBooking.Clear();

                var position = await Geolocator.Geolocate();

                // Missing location does not stop the confirmation: the dialog is hidden for the
                // warning, shown again, and the request is sent without coordinates.
                if (position == null)
                {
                    confirmWelfare.Hide();
                    await DisplayAlert("Location Blocked", "Your phone is set to block location." + Environment.NewLine + Environment.NewLine + "It is vital location is permitted for your safety!" + Environment.NewLine + Environment.NewLine + "A note has been made of this.", "Ok");
                    confirmWelfare.Show();
                }

                ConfirmWelfare confirm = new ConfirmWelfare();
                confirm.CoDB = Settings.CoDB;
                confirm.DOB = DOB;
                confirm.ImageURI = PhotoUrl;
                confirm.StaffID = Settings.StaffID;

                if (position != null)
                {
                    confirm.Latitude = Convert.ToDouble(Math.Round(position.Latitude, 6), CultureDecimal);
                    confirm.Longitude = Convert.ToDouble(Math.Round(position.Longitude, 6), CultureDecimal);
                }

                var json = JsonConvert.SerializeObject(confirm);
                // Unlike the duress call, this request uses PostData rather than PostDataAuth; the
                // DOB or PIN entry goes in the payload.
                var response = await LetsGetData.PostData("https://www.staffcloud.example/dorreria/staff/ConfirmWelfare", json);
                var result = response.Content.ReadAsStringAsync().Result;


                if (response.IsSuccessStatusCode)
                {
                    // A successful body is read as a JSON array of Answers. For each one, an empty
                    // Answer means the welfare was confirmed, and any other text is shown as the
                    // reason it failed.
                    var jResult = JArray.Parse(result);
                    foreach (JObject root in jResult)
                    {
                        Answers bookingDetails = root.ToObject<Answers>();
                        MyBooking.Add(bookingDetails);
                    }

                    foreach (Answers myBooking in MyBooking)
                    {
                        if (myBooking.Answer == "")
                        {
                            await DisplayAlert("Welfare Confirmed", "Your welfare has been confirmed.", "Ok");

                            string message = "Welfare confirmed by: ";
                            new Audit().AuditLog(message);
                            confirmWelfare.Hide();
                        }
                        else
                        {
                            await DisplayAlert("Welfare Failed", "Your welafare failed for the following reason: " + myBooking.Answer, "Ok");
                            confirmWelfare.Hide();
                        }
                    }
                }
                else
                {
                    await DisplayAlert("Welfare Failed", "Your welafare failed. Please try again or use the phone line to complete your welfare.", "Ok");
                    confirmWelfare.Hide();

                }
            }
            catch (Exception ex)
            {
                string message = "There was en error whilst confirming welfare (Main Menu): " + ex.Message + ".";
                new Audit().AuditLog(message);
                // Exceptions, including malformed JSON, are logged and the loading dialog is
                // closed without showing the user an alert.
                confirmWelfare.Hide();
            }
        }
    }
}
