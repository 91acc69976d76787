/*
 * Runs the schedule page's assignment-document signing, ad-hoc shift creation and shift
 * confirm/decline flows. Documents waiting to be signed sit in the SeperatedIDAndDoc dictionary,
 * keyed by document ID. SignAssignmentDoc shows the first entry through DownloadDoc. SaveClicked
 * posts the drawn signature, removes that entry, and then either shows the next document or books
 * the shift on. CheckAdHocShifts locates the user, lists nearby sites the server returns and
 * passes the chosen one to CreateAdHocShift. DocumentShift, LocalPDFLink, GlobalPhotoUrl, BookReq
 * and Response are shared between these methods.
 */
using Plugin.NFC;
using ZXing;
using ZXing.Common;
using ZXing.Mobile;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using ZALTALIA.Core.Helpers;
using Plugin.AudioRecorder;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using SignaturePad.Forms;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Linq;
using Rg.Plugins.Popup.Services;
using System.Collections.Generic;
using static ZALTALIA.Core.Helpers.Settings;
using Rg.Plugins.Popup.Extensions;
using ZXing.Net.Mobile.Forms;
using ZXing.Net.Mobile;
using Syncfusion.SfPicker.XForms;

namespace ZALTALIA.Core
{
    public partial class Schedule : ContentPage
    {
        /// <summary>
        /// Opens the first queued assignment document in PDFFrame for signing and stores Shift as
        /// DocumentShift for SaveClicked and CancelClicked. An empty dictionary skips the viewer
        /// and books on at once. A failed download leaves the frame hidden and does nothing more.
        /// </summary>
        public async Task SignAssignmentDoc(Dictionary<int, string> SeperatedIDAndDoc, Utils.ListItems Shift)
        {
            // The Crashlytics breadcrumb is wrapped in an empty catch, so a failure to record it
            // never stops the flow that follows; the same pattern opens every method below.
            try
            {
                //Update Crashlytics
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SignAssignmentDoc, Schedule");
            }
            catch { }

            // Each exit from this method reaches a Hide call, either before its return or at the
            // end.
            IProgressDialog load = UserDialogs.Instance.Loading("Loading Assignment Document");

            try
            {
                if (SeperatedIDAndDoc.Count > 0)
                {
                    try
                    {
                        // DownloadDoc blanks LocalPDFLink before it tries anything, so an empty
                        // link here means the download or the save failed and DownloadDoc has
                        // already told the user.
                        await DownloadDoc(SeperatedIDAndDoc);

                        if (LocalPDFLink != "")
                        {
                            // DocumentShift is the shift SaveClicked books on or creates once
                            // every document is signed, and DocumentDateTime records the moment
                            // the viewer opened.
                            DocumentShift = Shift;
                            DocumentDateTime = DateTime.Now;
                            // Opacity is zeroed before the frame becomes visible so FadeTo
                            // animates it in from transparent rather than showing it at full
                            // opacity first.
                            PDFFrame.Opacity = 0;
                            PDFFrame.IsVisible = true;
                            await PDFFrame.FadeTo(1, 250);
                        }
                        else
                        {
                            load.Hide();
                            return;
                        }

                        load.Hide();
                    }
                    catch (Exception ex)
                    {
                        //Inform User
                        await DisplayAlert("Alert", "There has been an issue loading the document to be signed. Please try again or contact support to book on.", "Ok");

                        //Log to Audit
                        string AuditString = "There was a critical error during an attempt to gather documents to view. (Schedule): " + ex.Message + ".";
                        Audit NewAudit = new Audit();
                        NewAudit.AuditLog(AuditString);
                    }
                }
                else
                {
                    // With nothing to sign, this books on the shift already held in DocumentShift
                    // from an earlier call, not the Shift argument passed in.
                    BookOnOff(DocumentShift);
                }
            }
            catch (Exception ex)
            {
                //Log to Audit
                string AuditString = "There was a critical error during an attempt to gather documents to sign. (Schedule): " + ex.Message + ".";
                Audit NewAudit = new Audit();
                NewAudit.AuditLog(AuditString);

                load.Hide();
            }

            load.Hide();
        }

        /// <summary>
        /// Downloads only the first dictionary entry, saves it as a local PDF and points PDFView at
        /// it. LocalPDFLink is the result the caller checks: it holds the saved path on success and
        /// stays empty on any failure.
        /// </summary>
        public async Task DownloadDoc(Dictionary<int, string> SeperatedIDAndDoc)
        {
            try
            {
                //Update Crashlytics
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("DownloadDoc, Schedule");
            }
            catch { }

            try
            {
                //Load PDF
                LocalPDFLink = "";
                // Only the first entry is fetched. Later entries are shown once SaveClicked has
                // removed this one and called SignAssignmentDoc again.
                byte[] TheFile = await LetsGetData.GetByteArray(SeperatedIDAndDoc.First().Value);
                // The file is named after the integer key, so key 42 becomes "42.pdf". The path
                // SaveReturn gives back becomes LocalPDFLink.
                LocalPDFLink = DependencyService.Get<ISaveAndLoad>().SaveReturn(Convert.ToString(SeperatedIDAndDoc.First().Key).Replace(" ", "") + ".pdf", TheFile);
                PDFView.Uri = LocalPDFLink;
            }
            catch (Exception Popex)
            {
                // On failure the frame is faded out and hidden, so the page is not left showing a
                // stale or empty viewer.
                await DisplayAlert("Alert", "There was an error getting this document, please contact a manager or Contoso support if the problem persists.", "Ok");
                PDFFrame.Opacity = 0;
                await PDFFrame.FadeTo(0, 250);
                PDFFrame.IsVisible = false;

                //Log Audit
                string AuditString = "There was an error getting a document: " + Popex.Message;
                Audit NewAudit = new Audit();
                NewAudit.AuditLog(AuditString);
            }
        }

        /// <summary>
        /// Shows a shift's assignment document without the option to sign it. LocalPDFLink and the
        /// document queue are not touched, so this does not affect the signing flow's state.
        /// </summary>
        public async Task ViewAssignmentDoc(Utils.ListItems Shift)
        {
            try
            {
                //Update Crashlytics
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("ViewAssignmentDoc, Schedule");
            }
            catch { }

            IProgressDialog load = UserDialogs.Instance.Loading("Loading Assignment Document");

            try
            {
                byte[] TheFile = await LetsGetData.GetByteArray(Shift.AssignmentDocShift);
                DocumentShift = Shift;
                // The local file name is the document string itself with spaces removed and no
                // ".pdf" added, unlike DownloadDoc, which names files by ID.
                PDFView.Uri = DependencyService.Get<ISaveAndLoad>().SaveReturn(Shift.AssignmentDocShift.Replace(" ", ""), TheFile);
                // Disabling the button keeps a view-only session from entering SaveClicked.
                // CancelClicked re-enables it when the viewer closes.
                SaveSignButton.IsEnabled = false;
                PDFFrame.Opacity = 0;
                PDFFrame.IsVisible = true;
                await PDFFrame.FadeTo(1, 250);
                load.Hide();
            }
            catch (Exception ex)
            {
                //Log Audit
                string AuditString = "There was a critical error during an attempt to gather documents to view. (Schedule): " + ex.Message + ".";
                Audit NewAudit = new Audit();
                NewAudit.AuditLog(AuditString);

                load.Hide();
            }

            load.Hide();
        }

        #region Signature & PDF
        /// <summary>
        /// Handles the same button in two stages. Pressing "Sign" reveals the signature pad and
        /// relabels the button "Save". Pressing "Save" turns the pad into a PNG data URL and posts
        /// it against the first queued document. It then moves to the next document or, once the
        /// queue is empty, to booking.
        /// </summary>
        public async void SaveClicked(object sender, EventArgs e)
        {
            try
            {
                //Update Crashlytics
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SaveClicked, Schedule");
            }
            catch { }

            // The first press only reveals the pad and returns; nothing is sent until the button
            // is pressed again as "Save".
            if (SaveSignButton.Text == "Sign")
            {
                PadView.Opacity = 0;
                PadView.IsVisible = true;
                await PadView.FadeTo(1, 250);
                SaveSignButton.Text = "Save";
                return;
            }

            IProgressDialog load = UserDialogs.Instance.Loading("Saving Document");

            try
            {
                // On Android the pad's stream is used directly as a MemoryStream. If it is some
                // other stream type, the "as" cast yields null, ToArray throws, and the catch
                // below reports a conversion error.
                if (Device.RuntimePlatform == "Android")
                {
                    Stream image = await PadView.GetImageStreamAsync(SignatureImageFormat.Png);
                    System.IO.MemoryStream myMemoryStream = image as System.IO.MemoryStream;
                    string finalText = Convert.ToBase64String(myMemoryStream.ToArray());
                    // The server receives the signature as a complete data URL, with the
                    // "data:image/png;base64," prefix followed by the encoded PNG bytes.
                    dataUrl = "data:image/png;base64," + finalText;
                }
                else
                {
                    // Other platforms copy the pad's stream into a new MemoryStream, so any stream
                    // type works there.
                    Stream image = await PadView.GetImageStreamAsync(SignatureImageFormat.Png);
                    MemoryStream ms = new MemoryStream();
                    image.CopyTo(ms);
                    string finalText2 = Convert.ToBase64String(ms.ToArray());
                    dataUrl = "data:image/png;base64," + finalText2;
                }
            }
            catch (Exception imagesigex)
            {
                load.Hide();
                //Log Audit
                string AuditString = "There was an error whilst converting the signature (LogIn): " + imagesigex.Message;
                Audit NewAudit = new Audit();
                NewAudit.AuditLog(AuditString);
                //Inform user
                await DisplayAlert("Alert", "There was an error whilst converting your signature and it may not have saved properly.", "Ok");
                return;
            }

            try
            {
                // AssDocID is the first key of the queue, the same entry DownloadDoc displayed,
                // and ShiftID comes from the shift stored when the viewer opened.
                Utils.Booking tosend = new Utils.Booking
                {
                    CoDB = Settings.CoDB,
                    ShiftID = DocumentShift.RotaShiftID,
                    StaffID = Settings.StaffID,
                    AssDocID = SeperatedIDAndDoc.First().Key,
                    DocSigned = dataUrl,
                    IPAddress = Settings.IPAddress
                };
                string postdata = JsonConvert.SerializeObject(tosend);
                HttpResponseMessage BookSignLogStatus = await LetsGetData.PostDataAuth("https://www.dorreria.example/dorreria/rota/UpdateAssingmentTermsSigned/", postdata);
                string BookSignLogContent = BookSignLogStatus.Content.ReadAsStringAsync().Result;
                if (BookSignLogStatus.IsSuccessStatusCode)
                {
                    load.Hide();
                    await DisplayAlert("Success", "You have successfully signed the assingment terms for this site. These can be viewed by clicking on the shift or by going to the documents page.", "Ok");
                    SaveSignButton.Text = "Sign";
                    // Removing the signed entry is what advances the queue: the next
                    // SignAssignmentDoc call downloads whatever is now first.
                    SeperatedIDAndDoc.Remove(SeperatedIDAndDoc.First().Key);
                    PDFView.IsVisible = true;
                    PadView.IsVisible = false;
                    PadView.Clear();
                    await PDFFrame.FadeTo(0, 250);
                    PDFFrame.IsVisible = false;
                }
                else
                {
                    //Log Audit
                    string AuditString = "There was a critical error during signing of asssingment terms (Schedule).";
                    Audit NewAudit = new Audit();
                    NewAudit.AuditLog(AuditString);

                    load.Hide();
                    await UserDialogs.Instance.AlertAsync("Assingment terms signing attempt has failed for an unknown reason, but you will be booked on. Please try again later or contact DORRERIA for help.", "Alert", "Ok");
                    PDFView.IsVisible = true;
                    PadView.IsVisible = false;
                    SaveSignButton.Text = "Sign";
                    // A failed post also removes the entry and resets the pad. Signing then moves
                    // on to the next document or to booking, which is what the message to the user
                    // promises.
                    SeperatedIDAndDoc.Remove(SeperatedIDAndDoc.Keys.FirstOrDefault());
                }
            }
            catch
            {
                //Log Audit
                string AuditString = "There was a critical error during a book on attempt (Schedule).";
                Audit NewAudit = new Audit();
                NewAudit.AuditLog(AuditString);
                load.Hide();

                await UserDialogs.Instance.AlertAsync("Assingment terms signing attempt has failed for an unknown reason, but you will be booked on. Please try again later or contact DORRERIA for help.", "Alert", "Ok");
                PDFView.IsVisible = true;
                PadView.IsVisible = false;
                SaveSignButton.Text = "Sign";
                SeperatedIDAndDoc.Remove(SeperatedIDAndDoc.Keys.FirstOrDefault());
            }

            // Set after every signing attempt that got as far as posting, whether the post
            // succeeded or not. The conversion-failure path returned earlier and never reaches
            // this line.
            UseDocumentDateTime = true;
            // Example with two queued documents: after the first save one remains, so
            // SignAssignmentDoc shows it. After the second save the count is zero and the code
            // falls through to booking.
            if (SeperatedIDAndDoc.Count > 0)
            {
                await SignAssignmentDoc(SeperatedIDAndDoc, DocumentShift);
            }
            else
            {
                // A RotaShiftID of zero sends the shift to CreateAdHocShift instead of BookOnOff.
                // CreateAdHocShift writes the server's ID into the shift before processing its
                // documents.
                if (DocumentShift.RotaShiftID != 0)
                {
                    BookOnOff(DocumentShift);
                }
                else
                {
                    await CreateAdHocShift(DocumentShift);
                }

                await PDFFrame.FadeTo(0, 250);
                PDFFrame.IsVisible = false;
            }
        }

        /// <summary>
        /// Closes the document viewer for buttons whose ClassId is "GDPRStatement"; other IDs do
        /// nothing. A null or non-button sender makes the switch throw, and the outer empty catch
        /// swallows it.
        /// </summary>
        public async void CancelClicked(object sender, EventArgs e)
        {
            try
            {
                //Update Crashlytics
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("CancelClicked, Schedule");
            }
            catch { }

            try
            {
                var button = sender as Button;
                switch (button.ClassId)
                {
                    case "GDPRStatement":
                        // On an ad-hoc shift, cancelling the signature also declines the shift.
                        // The confirm dialog returns true for "Cancel Attendance" and false for
                        // "View Document".
                        if (DocumentShift.IsAdHocShift == true)
                        {
                            bool CancelSign = await UserDialogs.Instance.ConfirmAsync("By cancelling the document signing process you are declining to work this shift", "Cancel Signature", "Cancel Attendance", "View Document");
                            if (CancelSign == true)
                            {
                                IProgressDialog load = UserDialogs.Instance.Loading("Cancelling Shift");

                                try
                                {
                                    //Assign Values
                                    BookReq.CoDB = Settings.CoDB;
                                    BookReq.ShiftID = DocumentShift.RotaShiftID;
                                    // BookingFlag 1 is the same decline flag ConfirmDecline sends.
                                    // The note records that the decline came from cancelling the
                                    // document signing.
                                    BookReq.BookingFlag = 1;
                                    BookReq.Notes = "Staff member: " + Settings.StaffID.ToString() + ", " + "Decline reason: " + "Staff cancelled sign operation of AI documentation on AD-HOC shift.";

                                    //Convert Class to JSON
                                    string postdata = JsonConvert.SerializeObject(BookReq);

                                    //Send Data
                                    HttpResponseMessage PostDeclineStatus = await LetsGetData.PostDataAuth("https://www.dorreria.example/dorreria/rota/PostConfirm", postdata);
                                    string PostDeclineContent = PostDeclineStatus.Content.ReadAsStringAsync().Result;
                                    if (PostDeclineStatus.IsSuccessStatusCode)
                                    {
                                        load.Hide();

                                        //Log Audit
                                        string AuditString = Settings.FirstName + " " + Settings.LastName + " has had shift declined at " + DocumentShift.VenueName + " for cancelling AI sign process.";
                                        Audit NewAudit = new Audit();
                                        NewAudit.AuditLog(AuditString);
                                    }
                                }
                                catch (Exception DeclineEx)
                                {
                                    load.Hide();

                                    //Log Audit
                                    string AuditString = "There was a critical error whilst declining shift: " + DocumentShift.RotaShiftID.ToString() + " when staff member cancelled AI sign process.";
                                    Audit NewAudit = new Audit();
                                    NewAudit.AuditLog(AuditString);

                                    // After a failed decline the shift list is refreshed here and
                                    // again below, so the page shows the server's current state.
                                    await GetShifts();
                                }

                                load.Hide();
                            }
                            else
                            {
                                // "View Document" returns at once, leaving the viewer and pad as
                                // they were so the user can keep reading.
                                return;
                            }
                        }

                        // The reset runs both for non-ad-hoc shifts and after a cancelled
                        // attendance. It puts the button back to "Sign" and enabled, undoing what
                        // ViewAssignmentDoc or SaveClicked left.
                        await PDFFrame.FadeTo(0, 250);
                        PDFFrame.IsVisible = false;
                        PadView.IsVisible = false;
                        SaveSignButton.Text = "Sign";
                        SaveSignButton.IsEnabled = true;

                        await GetShifts();

                        break;
                }

            }
            catch { }
        }
        #endregion

        #region New Shifts and Confirm/Decline
        /// <summary>
        /// Gets the user's position, asks the server which ad-hoc sites match it, and lets the user
        /// pick one by venue name. It takes a selfie when the site requires one and then hands the
        /// site to CreateAdHocShift. An offline device, a null position, an empty site list and a
        /// cancelled choice each end with a message.
        /// </summary>
        public async void CheckAdHocShifts()
        {
            try
            {
                //Update Crashlytics
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("CheckAdHocShift, Schedule");
            }
            catch { }

            IProgressDialog load = UserDialogs.Instance.Loading("Checking your location");

            try
            {
                // An Unknown network state is treated as online, so the request is still attempted
                // when connectivity cannot be determined.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.Unknown)
                {
                    //Get users location
                    position = await Geolocator.Geolocate();

                    //Wait for Geolocation
                    while (GeolocationGot == false)
                    {
                        await Task.Delay(250);
                    }

                    //Check a location was gathered
                    if (position == null)
                    {
                        load.Hide();
                        await DisplayAlert("Location Blocked", "Your phone is set to block location." + System.Environment.NewLine + System.Environment.NewLine + "Ad-hoc shifts cannot be generated without location permission." + System.Environment.NewLine + System.Environment.NewLine + "A note has been made of this.", "Ok");
                        return;
                    }

                    //Send user position to server for adhoc sites to be checked.
                    HttpResponseMessage status = await LetsGetData.GetDataAuth("https://www.dorreria.example/dorreria/rota/GetAdHocShifts/" + Settings.CoDB + "/" + Settings.StaffID.ToString() + "/" + Convert.ToDouble(Math.Round(position.Latitude, 6), CultureDecimal).ToString(System.Globalization.CultureInfo.InvariantCulture) + "/" + Convert.ToDouble(Math.Round(position.Longitude, 6), CultureDecimal).ToString(System.Globalization.CultureInfo.InvariantCulture));
                    string content = status.Content.ReadAsStringAsync().Result;
                    if (status.IsSuccessStatusCode)
                    {
                        load.Hide();

                        JArray o = JArray.Parse(content);
                        // An empty array means no site matched. The position is fetched again,
                        // with GeolocationGot lowered and raised around the call, before the user
                        // is told.
                        if (o.Count == 0)
                        {
                            //re-get and check position
                            GeolocationGot = false;
                            position = await Geolocator.Geolocate();
                            GeolocationGot = true;

                            await DisplayAlert("Alert", "You were not found to be in the vicinity of any sites that you may book on to, please try again and if the problem persists contact support.", "Ok");
                            return;
                        }

                        // The array is sized for every returned item, but t counts only the ones
                        // actually added.
                        int t = 0;
                        AdHocLocations.Clear();
                        string[] AdhocArray = new string[o.Count];
                        foreach (JObject root in o.Children<JObject>())
                        {
                            Utils.ListItems newJSonObject = root.ToObject<Utils.ListItems>();

                            // Only items with RecStatus -1 are offered as ad-hoc sites; all others
                            // are skipped.
                            if (newJSonObject.RecStatus == -1)
                            {
                                AdHocLocations.Add(newJSonObject);
                                AdhocArray[t] = newJSonObject.VenueName;
                                t++;
                            }
                        }

                        load.Hide();

                        // Take(t) drops the unfilled slots. For example, 3 returned items with 2
                        // at RecStatus -1 leave an array of length 3 with one null, and only 2
                        // names are shown.
                        string AdhocList = await UserDialogs.Instance.ActionSheetAsync("Please select the site you want to create an Ad-Hoc shift for", "Cancel", null, null, AdhocArray.Take(t).ToArray());

                        if (AdhocList != "Cancel")
                        {
                            Response = "Book On";

                            load.Hide();

                            foreach (Utils.ListItems Location in AdHocLocations)
                            {
                                // Sites are matched by venue name. If two sites share a name, the
                                // first one in AdHocLocations is used, because the method returns
                                // after handling it.
                                if (Location.VenueName == AdhocList)
                                {
                                    if (Location.SelfieOnAttend == true)
                                    {
                                        //Book on or clock in
                                        BookingString = "on";

                                        //Inform user
                                        load.Hide();
                                        await DisplayAlert("Book " + BookingString + " photo", "As part of the book on process it is requested that you take a selfie to prove attendance. You will be redirected to the camera now.", "Ok");
                                        try
                                        {
                                            //Get Selfie
                                            string GetSelfie = await SelfieTime();
                                            GlobalPhotoUrl = GetSelfie;

                                            //Ensure Selfie is taken
                                            if (GlobalPhotoUrl == null || GlobalPhotoUrl == "No Camera")
                                            {
                                                await DisplayAlert("Book " + BookingString + " photo not taken.", "No file was logged for the book " + BookingString + " photo, therefore you have not been booked " + BookingString + ". Please try again and log a photo for book " + BookingString + ".", "Ok");
                                                return;
                                            }
                                        }
                                        catch (Exception SelfieEx)
                                        {
                                            //Log to Audit
                                            string AuditString = "There has been an error during the selfie taking process (Schedule): " + SelfieEx.Message + ".";
                                            Audit NewAudit = new Audit();
                                            NewAudit.AuditLog(AuditString);
                                        }

                                        // Shows the dialog again after the selfie prompts hid it.
                                        // CreateAdHocShift also opens its own loading dialog.
                                        load.Show();
                                    }

                                    //Create Shift
                                    await CreateAdHocShift(Location);
                                    return;
                                }
                            }

                            // Reached only when no listed location has the chosen name.
                            return;
                        }
                        else
                        {
                            load.Hide();
                            await DisplayAlert("Attendance declined", "You have not booked on, therefore there will be no record of a shift.", "Ok");
                            return;
                        }
                    }
                    else
                    {
                        load.Hide();
                        await DisplayAlert("Alert", "There has been an error whilst checking for available shifts, please ensure your locations are switched on and try again.", "Ok");
                        load.Hide();
                    }
                }
                else
                {
                    load.Hide();
                    await DisplayAlert("Alert", "You do not appear to be connected to the internet. Please ensure you are connected to the internet!", "Ok");
                }
            }
            catch (Exception ex)
            {
                load.Hide();
                await DisplayAlert("Alert", "There has been an error whilst checking for available shifts, please try again later", "Ok");

                //Log to Audit
                string AuditString = "There was a critical error whilst checking for Ad-HocShifts (Schedule): " + ex.Message + ".";
                Audit NewAudit = new Audit();
                NewAudit.AuditLog(AuditString);
            }

            load.Hide();
        }

        /// <summary>
        /// Posts an ad-hoc shift for the site in Shift and reads back an array of responses. For
        /// each success it uploads any selfie and starts signing of the site's assignment
        /// documents. Every response, and any exception, ends with a refresh of the shift list.
        /// </summary>
        async Task CreateAdHocShift(Utils.ListItems Shift)
        {
            try
            {
                //Update Crashlytics
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("CreateAdHocShift, Schedule");
            }
            catch { }

            IProgressDialog load = UserDialogs.Instance.Loading("Creating Ad-Hoc Shift");

            try
            {
                // The stored login credentials go in the request body. Lat and Long are parsed
                // from the stored Settings strings with CultureDecimal, not taken from the
                // position CheckAdHocShifts just fetched. The request goes through PostData, while
                // the other calls in this file use PostDataAuth.
                Utils.AdHocShift adhoc = new Utils.AdHocShift
                {
                    CoDB = Settings.CoDB,
                    StaffID = Settings.StaffID,
                    SiteID = Convert.ToInt32(Shift.LocationID),
                    MobileNo = await SecureStorage.GetAsync("UserName"),
                    PinNo = await SecureStorage.GetAsync("Password"),
                    Lat = Convert.ToDouble(Settings.Latitude, CultureDecimal),
                    Long = Convert.ToDouble(Settings.Longitude, CultureDecimal),
                    Method = 6
                };

                string postdata2 = JsonConvert.SerializeObject(adhoc);

                HttpResponseMessage status2 = await LetsGetData.PostData("https://www.dorreria.example/dorreria/rota/PostAdHocShift/", postdata2);
                string content2 = status2.Content.ReadAsStringAsync().Result;

                // A body that is not a JSON array throws here and lands in the catch below, which
                // reports an unknown error.
                JArray o2 = JArray.Parse(content2);

                // Each element is handled on its own, so GetShifts runs once per response element.
                foreach (JObject root2 in o2.Children<JObject>())
                {
                    Utils.Response responses = root2.ToObject<Utils.Response>();

                    if (responses.Success == 1)
                    {
                        //Send Audit
                        string AuditString = Settings.FirstName + " " + Settings.LastName + " created an Ad-Hoc shift.";
                        Audit NewAudit = new Audit();
                        NewAudit.AuditLog(AuditString);

                        load.Hide();

                        //inform user
                        await DisplayAlert("Ad-Hoc Shift Created", "You have successfully created and booked on at " + Shift.VenueName + ".", "Ok");

                        //Upload selfie
                        if (Shift.SelfieOnAttend == true && GlobalPhotoUrl != "No Camera")
                        {
                            SelfieShiftID = Convert.ToString(responses.RotaShiftID);

                            try
                            {
                                //Upload selfie
                                await UploadSelfie(GlobalPhotoUrl);
                            }
                            catch (Exception SelfieEx)
                            {
                                //Log to Audit
                                AuditString = "There has been an error during the selfie upload process (Schedule): " + SelfieEx.Message + ".";
                                NewAudit = new Audit();
                                NewAudit.AuditLog(AuditString);
                            }
                        }

                        //Process AD if it exists
                        if (Shift.AssignmentDocAndID != null)
                        {
                            load.Hide();

                            // Writing the new ID and the ad-hoc flag into Shift matters later if
                            // this shift becomes DocumentShift. SaveClicked then books on instead
                            // of creating another shift, and CancelClicked offers to cancel
                            // attendance.
                            Shift.RotaShiftID = responses.RotaShiftID;
                            Shift.IsAdHocShift = true;
                            await ProcessAssingmentDocsToSign(Shift);
                        }
                    }
                    else
                    {
                        //Send Audit
                        string AuditString = Settings.FirstName + " " + Settings.LastName + " failed to create an Ad-Hoc shift.";
                        Audit NewAudit = new Audit();
                        NewAudit.AuditLog(AuditString);

                        load.Hide();

                        //inform user
                        await DisplayAlert("Failure", responses.ResponseMessage.Replace('.', ',') + " therefore your book on at " + Shift.VenueName + " has failed. Please try again later.", "Ok");
                    }

                    load.Hide();
                    await GetShifts();
                }
            }
            catch (Exception ex)
            {
                //Send Audit
                string AuditString = Settings.FirstName + " " + Settings.LastName + " failed to create an Ad-Hoc shift (Schedule): " + ex.Message;
                Audit NewAudit = new Audit();
                NewAudit.AuditLog(AuditString);

                load.Hide();
                await DisplayAlert("Alert!", "An unknow error has occured when attempting to book on. Please try again later.", "Ok");
                await GetShifts();
            }
        }

        /// <summary>
        /// Confirms or declines a shift depending on the Response field. Confirm sends BookingFlag
        /// 0 after the user accepts the confirmation text. Decline sends BookingFlag 1 with the
        /// reason the user typed. Any other Response leaves ConfirmOrDecline false, so nothing is
        /// sent.
        /// </summary>
        private async void ConfirmDecline(Utils.ListItems Shift)
        {
            try
            {
                //Update Crashlytics
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("ConfirmDecline, Schedule");
            }
            catch { }

            try
            {
                bool LocalAllowDecline = true;
                bool ConfirmOrDecline = false;
                int BookingVar = 0;
                string ConfirmationString = "";
                string BarrierText = "";

                if (Response == "Confirm")
                {
                    // A non-empty configured confirmation message replaces the built-in wording.
                    if (Settings.ShiftConfirmationMessage != null && Settings.ShiftConfirmationMessage != "")
                    {
                        ConfirmOrDecline = await DisplayAlert("Confirming Shift", ShiftConfirmationMessage, "Confirm", "Cancel");
                    }
                    else
                    {
                        ConfirmOrDecline = await DisplayAlert("Confirming Shift", "By accepting this shift, you are confirming that you will be attending on time wearing the correct uniform. If you fail to book on on time you may be liable for a fine against any wages earned previously or during this shift", "Confirm", "Cancel");
                    }
                    LocalAllowDecline = true; //To allow system to confirm shift
                    BookingVar = 0;
                    ConfirmationString = "confirm";
                    BarrierText = "Confirming shift.";
                }
                else if (Response == "Decline")
                {
                    PromptResult DeclinePrompt = await UserDialogs.Instance.PromptAsync("Please enter reason for declining shift", "Decline shift", "Confirm", "Cancel", "Reason for decline");
                    if (DeclinePrompt.Ok == true)
                    {
                        ConfirmOrDecline = true;
                        BookingVar = 1;
                        ConfirmationString = "decline";
                        BarrierText = "Declining shift.";
                        // The decline reason goes into the note sent with the request, prefixed
                        // with the staff ID.
                        BookReq.Notes = "Staff member: " + Settings.StaffID.ToString() + ", " + "Decline reason: " + DeclinePrompt.Text;

                        // When the shift does not allow declining, the reason is still collected,
                        // but the request is blocked below and a message is shown instead.
                        if (Shift.AllowDeclineBool == false)
                        {
                            LocalAllowDecline = false;
                        }
                    }
                    else
                    {
                        // Cancelling the reason prompt ends the method without any request or
                        // message.
                        return;
                    }
                }

                if (ConfirmOrDecline)
                {
                    if (LocalAllowDecline)
                    {
                        IProgressDialog load = UserDialogs.Instance.Loading(BarrierText);

                        try
                        {
                            BookReq.CoDB = Settings.CoDB;
                            BookReq.ShiftID = Shift.RotaShiftID;
                            // BookingVar carries the choice made above: 0 for confirm, 1 for
                            // decline.
                            BookReq.BookingFlag = BookingVar;

                            string postdata = JsonConvert.SerializeObject(BookReq);

                            HttpResponseMessage PostDeclineStatus = await LetsGetData.PostDataAuth("https://www.dorreria.example/dorreria/rota/PostConfirm", postdata);
                            string PostDeclineContent = PostDeclineStatus.Content.ReadAsStringAsync().Result;
                            if (PostDeclineStatus.IsSuccessStatusCode)
                            {
                                load.Hide();

                                //Log to Audit
                                string AuditString = Settings.FirstName + " " + Settings.LastName + " has " + ConfirmationString + " shift at " + Shift.VenueName;
                                Audit NewAudit = new Audit();
                                NewAudit.AuditLog(AuditString);

                                await DisplayAlert("Shift " + ConfirmationString + " successful.", "Your attempt to " + ConfirmationString + " your shift was successful!", "OK");
                            }
                            else
                            {
                                load.Hide();
                                await DisplayAlert("Shift " + ConfirmationString + " unsuccessful.", "Your attempt to " + ConfirmationString + " your shift was unsuccessful. Please try again later or contact DORRERIA for help.", "OK");
                            }

                            // The shift list is refreshed whether the server accepted the request
                            // or not.
                            await GetShifts();
                        }
                        catch (Exception ex)
                        {
                            load.Hide();
                            await DisplayAlert("Alert", "Failed to " + ConfirmationString + " shift. Please try again later.", "OK");

                            //Log to Audit
                            string AuditString = "There was a critical error whilst confirming shift: " + Shift.RotaShiftID.ToString() + ".";
                            Audit NewAudit = new Audit();
                            NewAudit.AuditLog(AuditString);

                            await GetShifts();
                        }

                        load.Hide();
                    }
                    else
                    {
                        await DisplayAlert("Shift Not Declined", "You are not permitted to decline shifts via the app. Please contact your manager.", "Ok");
                    }
                }
            }
            catch (Exception ex)
            {
                //Log to Audit
                string AuditString = "There was an error whilst confirming/declining a shift (Schedule): " + ex.Message;
                Audit NewAudit = new Audit();
                NewAudit.AuditLog(AuditString);
            }
        }
        #endregion
    }
}
