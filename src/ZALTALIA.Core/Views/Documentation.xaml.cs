/*
 * Shows a list of site or policy documents fetched from a server, downloads a chosen one to view
 * as a PDF and, for policy documents, captures a drawn signature and posts it back. The two
 * toolbar items and the constructor set which list view is visible before calling GetDocs, which
 * picks its endpoint from that visibility, not from DocumentsType. Both lists are bound to the one
 * shared InstructionChoices collection. OnItemSelected calls DownloadDoc, learns the outcome
 * through the shared Success and LocalPDFLink fields, then fades in GDPRFrame. SaveClicked works
 * in two taps: the first shows the pad, the second uploads the signature for the stored DocID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel; //ObservableCollection<>
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Plugin.Permissions;
using System.Diagnostics; //For System.Debug.WriteLine
using Acr.UserDialogs; // for User Dialogs
using System.Net.Http;
using Plugin.Geolocator;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text; //StringBuilder
using System.IO;
using Plugin.Iconize;
using Plugin.Media;
using SignaturePad.Forms;
using Plugin.Permissions.Abstractions;
using Syncfusion.SfPicker.XForms;
using Xamarin.Essentials;
using Plugin.Settings;
using static Xamarin.Essentials.Permissions;
using ZALTALIA.Core.Helpers;
using System.Globalization;

namespace ZALTALIA.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Documentation : ContentPage
    {
        /// <summary>
        /// Id of the document last opened in the overlay, set only after a successful download;
        /// SaveClicked sends it and uses it to find the list item to mark as read.
        /// </summary>
        long DocID;
        /// <summary>
        /// Used only in the loading dialog text; which endpoint GetDocs calls depends on list
        /// visibility instead.
        /// </summary>
        string DocumentsType = "Site";
        /// <summary>
        /// Last signature converted by SaveClicked, as a PNG data URL string that goes into the
        /// upload payload.
        /// </summary>
        string dataUrl;

        /// <summary>
        /// Local path returned by the platform save service and handed to PDFView.Uri; it is
        /// cleared only when saving a signature throws.
        /// </summary>
        string LocalPDFLink = "";

        /// <summary>
        /// Outcome of the latest DownloadDoc call, which can only set it to false, so
        /// OnItemSelected resets it to true before each download.
        /// </summary>
        bool Success = true;

        /// <summary>
        /// A single collection feeds both list views, so every reload and tab switch clears it
        /// first to avoid mixing site and policy documents.
        /// </summary>
        ObservableCollection<Utils.InstructionChoices> InstructionChoices = new ObservableCollection<Utils.InstructionChoices>();
        /// <summary>
        /// Invariant formatting keeps a dot as the decimal separator in the coordinate URL segments
        /// whatever the device locale, e.g. 51.507351 rather than 51,507351.
        /// </summary>
        private System.Globalization.CultureInfo CultureDecimal = (CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();

        public Documentation()
        {
            // The crash-reporting breadcrumb is wrapped in an empty catch so a missing service
            // cannot stop the page; every handler below repeats this pattern.
            try
            {
                var _crashlytics = DependencyService.Get<ICrashlytics>();
                _crashlytics.UpdateCrashlytics("Documentation, Documentation");
            }
            catch { }
            // Must run before the try block, since the toolbar lambdas and visibility settings
            // refer to the views declared in XAML.
            InitializeComponent();
           
            try
            {
                // Each handler clears the list and sets visibility before awaiting GetDocs,
                // because GetDocs reads IsVisible to choose between the site and policy endpoints.
                ToolbarItem SiteDocs = new ToolbarItem("Site Docs", "home.png", async () => { InstructionChoices.Clear(); PolicyDocsListView.IsVisible = false; PDFsListView.IsVisible = true; DocumentsType = "Site"; await GetDocs(); }, ToolbarItemOrder.Default, 0);
                ToolbarItem PolicyDocs = new ToolbarItem("Policy Docs", "documentation.png", async () => { InstructionChoices.Clear(); PDFsListView.IsVisible = false; PolicyDocsListView.IsVisible = true; DocumentsType = "Policy"; await GetDocs(); }, ToolbarItemOrder.Default, 0);
                ToolbarItems.Add(SiteDocs);
                ToolbarItems.Add(PolicyDocs);
                // A stored flag picks the starting tab; it is reset to false below, so later
                // openings start on policy documents unless something sets it again.
                if (ZALTALIA.Core.Helpers.Settings.DefaultShowSiteDocs == true)
                {
                    DocumentsType = "Site";
                    PDFsListView.IsVisible = true;
                    PolicyDocsListView.IsVisible = false;
                }
                else
                {
                    DocumentsType = "Policy";
                    PDFsListView.IsVisible = false;
                    PolicyDocsListView.IsVisible = true;
                }
                ZALTALIA.Core.Helpers.Settings.PageNavigation = 1;
                ZALTALIA.Core.Helpers.Settings.DefaultShowSiteDocs = false;
                // Not awaited, so the constructor returns while documents are still loading;
                // GetDocs handles its own errors.
                HandleDocs();
            }
            catch (Exception ex)
            {
                var Message = "There was an error whilst setting up documentation (Documentation): " + ex.Message;
                var auditlog = new Audit();
                auditlog.AuditLog(Message);
            }
        }

        /// <summary>
        /// async void wrapper that lets the constructor start the load without awaiting it.
        /// </summary>
        public async void HandleDocs()
        {
            
                await GetDocs();
           
           
        }

        /// <summary>
        /// Pull-to-refresh handler for the site list; the spinner is cleared only after GetDocs has
        /// finished.
        /// </summary>
        public async void PDFRefresh(object sender, EventArgs e)
        {
            try
            {
                var _crashlytics = DependencyService.Get<ICrashlytics>();
                _crashlytics.UpdateCrashlytics("PDFrefresh, Documentation");
            }
            catch { }
            try
            {
                await GetDocs();
                PDFsListView.IsRefreshing = false; ;
            }
            catch (Exception ex)
            {
                var Message = "There was an error whilst refreshinf PDFs (Documentation): " + ex.Message;
                var auditlog = new Audit();
                auditlog.AuditLog(Message);
            }
        }

        /// <summary>
        /// Same as PDFRefresh but for the policy list; GetDocs still decides the endpoint from
        /// whichever list is visible.
        /// </summary>
        public async void PolicyDocRefresh(object sender, EventArgs e)
        {
            try
            {
                var _crashlytics = DependencyService.Get<ICrashlytics>();
                _crashlytics.UpdateCrashlytics("PolicyDocRefresh, Documentation");
            }
            catch { }
            try
            {
                await GetDocs();
                PolicyDocsListView.IsRefreshing = false; ;
            }
            catch (Exception ex)
            {
                var Message = "There was an error whilst refreshing policy docs (Documentation): " + ex.Message;
                var auditlog = new Audit();
                auditlog.AuditLog(Message);
            }
        }

        public async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var _crashlytics = DependencyService.Get<ICrashlytics>();
                _crashlytics.UpdateCrashlytics("OnItemSelected, Documentation");
            }
            catch { }
            try
            {
                // Clearing SelectedItem at the end of this method raises the event again with
                // null; this return stops that second call from doing anything.
                if (e.SelectedItem == null)
                {
                    return;
                }

                var PDF = ((ListView)sender).SelectedItem as Utils.InstructionChoices;

                // DisplayAlert returns true for "Yes", so the download only happens after
                // confirmation.
                if (await DisplayAlert("Download " + PDF.FileName + "?", "Description: " + PDF.Description, "Yes", "No"))
                {
                    // DownloadDoc only ever sets the flag to false, so it has to start as true for
                    // this check to mean the current download.
                    Success = true;
                    await DownloadDoc(PDF);
                    if (Success)
                    {
                        DocID = PDF.ID;
                        PDFView.Uri = LocalPDFLink;
                        // Site documents are view only, so Sign is hidden and Cancel becomes
                        // Close; policy documents clear any earlier signature and show Sign.
                        if (PDFsListView.IsVisible == true)
                        {
                            SaveSignButton.IsVisible = false;
                            CancelButton.Text = "Close";
                        }
                        else
                        {
                            PadView.Clear();
                            SaveSignButton.IsVisible = true;
                            SaveSignButton.Text = "Sign";
                            CancelButton.Text = "Cancel";
                        }
                        // Set to transparent before making it visible so the overlay fades in
                        // instead of appearing at once.
                        GDPRFrame.Opacity = 0;
                        GDPRFrame.IsVisible = true;
                        await GDPRFrame.FadeTo(1, 250); //fade in
                    }
                }
                ((ListView)sender).SelectedItem = null;
            }
            catch (Exception ex)
            {
                var Message = "There was an error whilst selecting item (Documentation): " + ex.Message;
                var auditlog = new Audit();
                auditlog.AuditLog(Message);
            }
        }

        /// <summary>
        /// Fetches the file bytes from PDF.FilePath and saves them through the platform service
        /// under FileName with spaces removed, e.g. "Fire Safety.pdf" becomes "FireSafety.pdf";
        /// failures set Success to false and show an alert.
        /// </summary>
        public async Task DownloadDoc(Utils.InstructionChoices PDF)
        {
            try
            {
                var _crashlytics = DependencyService.Get<ICrashlytics>();
                _crashlytics.UpdateCrashlytics("DownloadDoc, Documentation");
            }
            catch { }
            var Loading = UserDialogs.Instance.Loading("Loading " + DocumentsType + " Document");
            try
            {
                Byte[] bytes = await LetsGetData.GetByteArray(PDF.FilePath);
                LocalPDFLink = DependencyService.Get<ISaveAndLoad>().SaveReturn(PDF.FileName.Replace(" ", ""), bytes);
                Loading.Hide();
            }
            catch (Exception ex)
            {
                Success = false;
                Loading.Hide();
                await DisplayAlert("Alert", "There was an error getting this document, please contact a manager or Northwind support if the problem persists.", "Ok");
                var Message = "There was an error getting a document: " + ex.Message;
                var auditlog = new Audit();
                auditlog.AuditLog(Message);
            }
            // Hide is called here as well as inside both branches, so the dialog is dismissed on
            // every path.
            Loading.Hide();
        }

        /// <summary>
        /// Loads the list for the visible tab from the server, deserialising each returned object
        /// and setting IsRead from whether DateRead is present.
        /// </summary>
        public async Task GetDocs()
        {
            try
            {
                var _crashlytics = DependencyService.Get<ICrashlytics>();
                _crashlytics.UpdateCrashlytics("GetDocs, Documentation");
            }
            catch { }
            // Cleared at the start so a reload replaces the list instead of appending to it.
            InstructionChoices.Clear();
            var Loading = UserDialogs.Instance.Loading("Loading " + DocumentsType + " Documents");
            try
            {
                string url = "";
                // Site documents are looked up by current position, so a location fix is needed
                // before the request can be built.
                if (PDFsListView.IsVisible == true)
                {
                    var location = await Geolocator.Geolocate();
                    // No location means no request: the list stays empty and the user is told why.
                    if (location == null)
                    {
                        Loading.Hide();
                        await DisplayAlert("Location Blocked", "Your phone is set to block location." + Environment.NewLine + Environment.NewLine + "Location needs to be permitted to retrieve site documentation." + Environment.NewLine + Environment.NewLine + "A note has been made of this.", "Ok");
                        return;
                    }
                    // Coordinates are rounded to six places and formatted invariantly, e.g.
                    // latitude 51.50735123 becomes the segment 51.507351, followed by company id
                    // and current shift id.
                    url = "https://www.dorreria.example/dorreria/Document/SiteDocsNew/" + ZALTALIA.Core.Helpers.Settings.CoDB + "/" + Convert.ToDouble(Math.Round(location.Latitude, 6), CultureDecimal).ToString(CultureDecimal) + "/" + Convert.ToDouble(Math.Round(location.Longitude, 6), CultureDecimal).ToString(CultureDecimal) + "/" + ZALTALIA.Core.Helpers.Settings.CoID.ToString() + "/" + ZALTALIA.Core.Helpers.Settings.CurrentShiftID.ToString();
                }
                else if (PolicyDocsListView.IsVisible == true)
                {
                    // Policy documents are looked up by staff id instead of location.
                    url = "https://www.dorreria.example/dorreria/Document/PolicyDocsNew/" + ZALTALIA.Core.Helpers.Settings.CoDB + "/" + ZALTALIA.Core.Helpers.Settings.StaffID.ToString() + "/" + ZALTALIA.Core.Helpers.Settings.CoID.ToString() + "/" + ZALTALIA.Core.Helpers.Settings.CurrentShiftID.ToString();
                }
                // If neither list is visible, url is still empty when this request is made.
                var result = await LetsGetData.GetDataAuth(url);

                var content = result.Content.ReadAsStringAsync().Result;

                if (result.IsSuccessStatusCode == true)
                {
                    // The body is parsed as a JSON array; each object becomes one list item.
                    foreach (JObject doc in JArray.Parse(content).Children<JObject>())
                    {
                        Utils.InstructionChoices PDFs = doc.ToObject<Utils.InstructionChoices>();
                        if (PDFs.DateRead != null)
                        {
                            PDFs.IsRead = true;
                        }
                        else
                        {
                            PDFs.IsRead = false;
                        }
                        InstructionChoices.Add(PDFs);
                    }
                    // Both lists get the same observable collection on the main thread, so later
                    // Clear and Add calls show in whichever list is visible.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            PDFsListView.ItemsSource = InstructionChoices;
                            PolicyDocsListView.ItemsSource = InstructionChoices;
                        }
                        catch { }
                    });
                }
                else
                {
                    // A non-success status shows a "no files" alert and leaves the list empty.
                    Loading.Hide();
                    await DisplayAlert("Alert", "No files have been found to display.", "Ok");
                }
            }
            catch (Exception ex)
            {
                Loading.Hide();
                var Message = "There has been a server error gathering site documents: " + ex.Message;
                var auditlog = new Audit();
                auditlog.AuditLog(Message);
            }
            Loading.Hide();
        }

        /// <summary>
        /// The button text acts as the state: "Sign" reveals the pad, "Save" converts the drawing
        /// and uploads it.
        /// </summary>
        public async void SaveClicked(object sender, EventArgs e)
        {
            try
            {
                var _crashlytics = DependencyService.Get<ICrashlytics>();
                _crashlytics.UpdateCrashlytics("SaveClicked, Documentation");
            }
            catch { }
            // First tap only fades in the pad and relabels the button; nothing is sent yet.
            if (SaveSignButton.Text == "Sign")
            {
                PadView.Opacity = 0;
                PadView.IsVisible = true;
                await PadView.FadeTo(1, 250);
                SaveSignButton.Text = "Save";
            }
            else
            {
                try
                {
                    // On Android the returned stream is cast to MemoryStream and read directly;
                    // other platforms copy it into a new MemoryStream first.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        var image1 = await PadView.GetImageStreamAsync(SignatureImageFormat.Png,true,true) as MemoryStream;
                        var bytes1 = image1.ToArray();

                        var base64String1 = Convert.ToBase64String(bytes1);
                        dataUrl = "data:image/png;base64," + base64String1;
                    }
                    else
                    {
                        var image = await PadView.GetImageStreamAsync(SignatureImageFormat.Png,true,true);

                        //Stream
                        MemoryStream ms = new MemoryStream();
                        image.CopyTo(ms);

                        //Bytes
                        var bytes = ms.ToArray();

                        //Base64
                        var base64String = Convert.ToBase64String(bytes);

                        dataUrl = "data:image/png;base64," + base64String;
                    }
                }
                catch (Exception ex)
                {
                    var Message = "There was an error whilst converting the signature (Documentation): " + ex.Message;
                    var auditlog = new Audit();
                    auditlog.AuditLog(Message);
                    await DisplayAlert("Alert", "There was an error whilst converting your signature and it may not have saved properly.", "Ok");
                    // Returning here skips the upload and leaves the overlay open so the user can
                    // retry.
                    return;
                }

                var load = UserDialogs.Instance.Loading("Saving Signature");
                try
                {


                    //Conversions done, save to database
                    Utils.Documents UpdateDocs = new Utils.Documents();
                    // The payload ties the signature to the company database, staff member and the
                    // document id stored when it was opened.
                    UpdateDocs.CoDB = ZALTALIA.Core.Helpers.Settings.CoDB;
                    UpdateDocs.StaffID = ZALTALIA.Core.Helpers.Settings.StaffID;
                    UpdateDocs.Signature = dataUrl;
                    UpdateDocs.ID = DocID;
                    // Local time in 24-hour form, e.g. "2 PM on a day" is written as HH 14.
                    UpdateDocs.DateRead = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // Packs IP, OS, browser, browser version, latitude and longitude into one
                    // string joined by " - ".
                    UpdateDocs.IPAddress = ZALTALIA.Core.Helpers.Settings.IPAddress + " - " + ZALTALIA.Core.Helpers.Settings.OS + " - " + ZALTALIA.Core.Helpers.Settings.Browser + " - " + ZALTALIA.Core.Helpers.Settings.BrowserVersion + " - " + ZALTALIA.Core.Helpers.Settings.Latitude.ToString() + " - " + ZALTALIA.Core.Helpers.Settings.Longitude.ToString();

                    // Despite its name, this holds the JSON request body, not a URI.
                    var uri = JsonConvert.SerializeObject(UpdateDocs);

                    var result = await LetsGetData.PostDataAuth("https://www.dorreria.example/dorreria/Document/UpdateDocReads", uri);

                    var content = result.Content.ReadAsStringAsync().Result;

                    if (result.IsSuccessStatusCode == true)
                    {

                        // Finds the signed document in the shared list; ItemsSource is set to null
                        // and back around the change so the policy list redraws the updated icon
                        // and read state.
                        foreach (Utils.InstructionChoices option in InstructionChoices)
                        {
                            if (option.ID == DocID)
                            {
                                PolicyDocsListView.ItemsSource = null;
                                option.Icon = "md-check";
                                option.IsRead = true;
                                PolicyDocsListView.ItemsSource = InstructionChoices;
                            }
                        }
                        // After success the PDF view is shown again and the pad reset to "Sign"
                        // for the next document.
                        load.Hide();
                        await DisplayAlert("Success", "You have successfully signed this document", "Ok");
                        PDFView.IsVisible = true;
                        PadView.IsVisible = false;
                        PadView.Clear();
                        SaveSignButton.Text = "Sign";
                    }
                    else
                    {
                        var Message = "There was an error whilst saving the users signature;";
                        var auditlog = new Audit();
                        auditlog.AuditLog(Message);
                        load.Hide();
                        await DisplayAlert("Alert", "There was an error whilst saving your signature and it may not have saved properly.", "Ok");
                        PDFView.IsVisible = true;
                        PadView.IsVisible = false;
                        PadView.Clear();
                        SaveSignButton.Text = "Sign";
                    }
                }
                catch (Exception ex)
                {
                    var Message = "There was an error whilst saving the users signature (Documentation): " + ex.Message;
                    var auditlog = new Audit();
                    auditlog.AuditLog(Message);
                    await DisplayAlert("Alert", "There was an error whilst saving your signature and it may not have saved properly.", "Ok");
                    PDFView.IsVisible = true;
                    PadView.IsVisible = false;
                    PadView.Clear();
                    SaveSignButton.Text = "Sign";
                    // Only this error path forgets the downloaded file path.
                    LocalPDFLink = "";
                    load.Hide();
                }
                // Every path that reaches here closes the overlay; only a failed conversion
                // returns earlier.
                await GDPRFrame.FadeTo(0, 250);
                GDPRFrame.IsVisible = false;
            }
        }

        /// <summary>
        /// Acts only for a button whose ClassId is "GDPRStatement", closing the overlay and
        /// restoring the default Sign and Cancel labels without sending anything.
        /// </summary>
        public async void CancelClicked(object sender, EventArgs e)
        {
            try
            {
                var _crashlytics = DependencyService.Get<ICrashlytics>();
                _crashlytics.UpdateCrashlytics("CancelClick, Documentation");
            }
            catch { }
            try
            {
                var tappedMessage = (sender as Button).ClassId;
                switch (tappedMessage)
                {
                    case "GDPRStatement":
                        await GDPRFrame.FadeTo(0, 250);
                        GDPRFrame.IsVisible = false;
                        PadView.IsVisible = false;
                        // Sign is shown again here even after a site document; OnItemSelected
                        // hides it again when the next site document opens.
                        SaveSignButton.IsVisible = true;
                        SaveSignButton.Text = "Sign";
                        CancelButton.Text = "Cancel";
                        break;
                }
            }
            catch { }
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                var _crashlytics = DependencyService.Get<ICrashlytics>();
                _crashlytics.UpdateCrashlytics("OnBackButtonPressed, Documentation");
            }
            catch { }
            // Returning true consumes the hardware back press, so the page can only be left
            // through other navigation.
            return true; //so back button on device disabled.
        }
    }
}
