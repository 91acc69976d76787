/*
 * Shows a staff member's expense claims, lets them start a new claim or open an existing one, and
 * submits a signed claim as JSON to the server. On setup the page loads the staff expenses and
 * then the expense types; the types fill the picker and set whether a photo is needed and the cap
 * on the amount. Either the Add Expense toolbar item or a tapped list row opens NewExpenseFrame.
 * SaveClick checks the fields and shows the signature frame, ContClicked turns the signature into
 * a PNG data URI, and SaveExpenseClaim posts the claim. SelectedExpense, dataUri and SignatureUri
 * carry the claim's state between these handlers, and ExpenseList stays disabled while the form is
 * open.
 */
using Plugin.Iconize;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using System.Reflection;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Xamarin.Forms.Maps;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using System.Threading;
using Acr.UserDialogs;
using System.Globalization;
using Newtonsoft.Json;
using ZXing.Net.Mobile.Forms;
using ZXing;
using SignaturePad.Forms;
using ZALTALIA.Core.Helpers;
using ZALTALIA.Core.Controls;

namespace ZALTALIA.Core
{
    public partial class Expenses : ContentPage
    {
        /// <summary>
        /// Staff expenses shown in the list; if showing a selected row fails, this collection is
        /// set back as the list's source.
        /// </summary>
        ObservableCollection<Utils.Expenses> MyExpenses = new ObservableCollection<Utils.Expenses>();
        /// <summary>
        /// Expense types in the same order as the picker's items. Entries are only appended and
        /// nothing here clears them, and ExpenseTypePicked finds an entry by matching its
        /// Description.
        /// </summary>
        ObservableCollection<Utils.Expenses> MyExpenseTypes = new ObservableCollection<Utils.Expenses>();
        /// <summary>
        /// The claim being edited. Its ExpenseID, ExpenseTitle and ExpenseType go into the posted
        /// claim, and its CappedAmount limits the amount; a fresh instance has a default ExpenseID
        /// and a cap of zero.
        /// </summary>
        Utils.Expenses SelectedExpense = new Utils.Expenses();
        /// <summary>
        /// Photo as bare base64 with no data URI prefix. Null or empty means no photo, and
        /// SaveClick treats both as missing when a photo is required.
        /// </summary>
        string dataUri = "";
        /// <summary>
        /// Full "data:image/png;base64,..." signature string, set by ContClicked just before the
        /// claim is submitted.
        /// </summary>
        string SignatureUri = "";

        public Expenses()
        {
            try
            {
                // Crash-report breadcrumb; the empty catch keeps a missing or failing service from
                // stopping the page from being built.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("Expenses, Expenses");
            }
            catch { }
            InitializeComponent();
            ExpenseList.ItemTemplate = new DataTemplate(new eo().LoadDataTemplate);
            // ExpensesSetUp is async void, so the constructor returns before any data has loaded,
            // and errors inside it never reach the caller.
            ExpensesSetUp();
        }
        public async void ExpensesSetUp()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("ExpensesSetUp, Expenses");
            }
            catch { }
            try
            {
                // Resets the form only when it is hidden, so pressing Add while a claim is already
                // open does nothing.
                ToolbarItems.Add(new ToolbarItem("Add Expense", "plus.png", async () =>
                {
                    if (!NewExpenseFrame.IsVisible)
                    {
                        ExpensesLabel.Text = "New Expense";
                        // A new instance means a zero ExpenseID and no cap, which ClaimCompleted
                        // reads as "no limit".
                        SelectedExpense = new Utils.Expenses();
                        dataUri = "";
                        PhotoButton.IsEnabled = ExpenseDate.IsEnabled = ExpenseClaim.IsEnabled = true;
                        ExpensePicker.SelectedItem = null;
                        ExpensePicker.IsEnabled = true;
                        ExpenseDate.Text = null;
                        ExpenseClaim.Text = null;
                        ExpenseSupplier.Text = null;
                        ExpenseDescription.Text = null;
                        ExpenseList.IsEnabled = false;
                        // The photo button stays hidden until ExpenseTypePicked finds a type with
                        // RequireImage set.
                        PhotoButton.IsVisible = false;
                        NewExpenseFrame.Opacity = 0;
                        NewExpenseFrame.IsVisible = true;
                        await NewExpenseFrame.FadeTo(10, 250);
                    }
                }));
                ClaimCurrencySymbol.Text = CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
                // Staff expenses load before the types. An exception from either ends setup
                // silently through the catch below.
                await GetStaffExpenses();
                await GetExpenseTypes();
            }
            catch { }
        }
        public async void ExpenseRefresh(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("ExpenseRefresh, Expenses");
            }
            catch { }
            // The source is cleared before reloading, and IsRefreshing is reset afterwards so the
            // pull-to-refresh spinner stops.
            ExpenseList.ItemsSource = null;
            await GetStaffExpenses();
            ExpenseList.IsRefreshing = false;
        }

        public async Task GetExpenseTypes()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("GetExpenseTypes, Expenses");
            }
            catch { }
            // The loading dialog is hidden on both the success path and the error path.
            IProgressDialog Load = UserDialogs.Instance.Loading("Loading Expense Types", null, null, true, null);
            try
            {
                // Settings.CoDB is added as the last path segment of the request.
                var req = "https://www.dorreria.example/dorreria/Expense/ExepenseTypes/" + Settings.CoDB;

                var Expenses = await LetsGetData.GetDataAuth(req);
                var ExpenseData = Expenses.Content.ReadAsStringAsync().Result;
                // The response must be a JSON array. Children<JObject> skips any elements that are
                // not objects.
                JArray ExpenseArray = JArray.Parse(ExpenseData);
                foreach (JObject type in ExpenseArray.Children<JObject>())
                {
                    Utils.Expenses Ex = type.ToObject<Utils.Expenses>();
                    MyExpenseTypes.Add(Ex);
                    // The picker shows only the Description, so the Description is the only link
                    // from a picker item back to its type in MyExpenseTypes.
                    ExpensePicker.Items.Add(Ex.Description);                    
                }
                Load.Hide();
            }
            catch (Exception ex)
            {
                Load.Hide();
                // On failure the audit log records the error, and the picker keeps any types added
                // before the exception.
                string AuditData = "There was a critical error gathering incident forms (Expense Types): " + ex.Message;
                Audit auditLog = new Audit();
                auditLog.AuditLog(AuditData);
            }
        }

        /// <summary>
        /// Runs only from ContClicked, after SignatureUri has been set.
        /// </summary>
        public async Task SaveExpenseClaim()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SaveExpenseClaim, Expenses");
            }
            catch { }
            Utils.Expenses claim = new Utils.Expenses();
            IProgressDialog Saving = UserDialogs.Instance.Loading("Submitting Expense Claim", null, null, true, null);
            try
            {

                claim.CoDB = Settings.CoDB;
                claim.StaffID = Settings.StaffID;
                // ExpenseID is the default for a new claim and the listed expense's id when
                // signing off an existing one.
                claim.ExpenseID = SelectedExpense.ExpenseID;
                claim.ExpenseTitle = SelectedExpense.ExpenseTitle;
                claim.ExpenseType = SelectedExpense.ExpenseType;
                // ExpenseDate.Text holds the short date written by ReceiptDateFocused. It is
                // parsed with the current culture and rewritten as "yyyy-MM-dd 00:00:00"; text
                // that cannot be parsed throws and goes to the catch alert.
                claim.DateOfReceipt = Convert.ToDateTime(ExpenseDate.Text).ToString("yyyy-MM-dd 00:00:00");
                // The amount is parsed with the current culture, so "12,5" gives 12.5 where the
                // comma is the decimal separator. Text that cannot be parsed throws into the catch
                // below.
                claim.AmountClaimed = Convert.ToDouble(ExpenseClaim.Text);
                claim.Supplier = ExpenseSupplier.Text;
                claim.Description = ExpenseDescription.Text;
                claim.SignatureURI = SignatureUri;
                // The signature goes as a full data URI, while the photo goes as bare base64 and
                // may be empty.
                claim.Photo = dataUri;
                string ExpenseReq = JsonConvert.SerializeObject(claim);
                var WriteReq = await LetsGetData.PostDataAuth("https://www.dorreria.example/dorreria/Expense/WriteStaffExpenseClaim/", ExpenseReq);
                var ResponseData = WriteReq.Content.ReadAsStringAsync().Result;
                // On success the page closes both frames, clears the claim state and the pad, and
                // reloads the list. The alert waits for the user before the reload.
                if (WriteReq.IsSuccessStatusCode == true)
                {
                    NewExpenseFrame.IsVisible = false;
                    await SigFrame.FadeTo(0, 250);
                    SigFrame.IsVisible = false;
                    SelectedExpense = new Utils.Expenses();
                    dataUri = "";
                    PadView.Clear();
                    Saving.Hide();
                    await UserDialogs.Instance.AlertAsync("Your expense claim has been submitted!", "Success!", "Ok");
                    ExpenseList.IsEnabled = true;
                    await GetStaffExpenses();
                }
                else
                {
                    // On a non-success status the form and signature frame stay open, so the user
                    // can try again or cancel.
                    string AuditData = Settings.FirstName + " " + Settings.LastName + " has failed to submit an occurrence at " + Settings.CurrentVenueID + ".";
                    Audit auditLog = new Audit();
                    auditLog.AuditLog(AuditData);
                    ExpenseList.IsEnabled = true;
                    Saving.Hide();
                    await UserDialogs.Instance.AlertAsync("Your expense claim has failed to submit, please try again later.", "Failure", "Ok");
                    return;
                }

            }
            catch (Exception ex)
            {
                Saving.Hide();
                await UserDialogs.Instance.AlertAsync("Failed to submit expense claim, please try again later.", "Alert!", "Ok");
                string AuditData = "There was a critical error whilst submitting an expense claim (Expenses): " + ex.Message;
                Audit auditLog = new Audit();
                auditLog.AuditLog(AuditData);
            }
            // Each branch above already hides the dialog; this call runs after the success and
            // exception paths.
            Saving.Hide();
        }

        /// <summary>
        /// dataUri is set to null first, so a null afterwards shows that TakePhoto produced no
        /// photo (no camera, cancelled or error).
        /// </summary>
        private async void AddPhotoClick(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("AddPhotoClicked, Expenses");
            }
            catch { }
            try
            {
                dataUri = null;
                await TakePhoto();
                if (dataUri == null)
                {
                    return;
                }
                // Decodes the stored base64 back into bytes to show a short preview; dataUri
                // itself is kept for submission.
                byte[] imageAsBytes = Convert.FromBase64String(dataUri);
                PhotoFrame.Opacity = 0;
                PhotoFrame.IsVisible = true;
                ExpensePicture.Source = ImageSource.FromStream(() => { return new MemoryStream(imageAsBytes); });
                while (ExpensePicture.Source == null)
                {
                    await Task.Delay(25);
                }
                // Preview timing: a 250 ms fade in, 2000 ms visible, a 250 ms fade out, then the
                // source is cleared so the next preview starts blank.
                await PhotoFrame.FadeTo(1, 250);
                await Task.Delay(2000);
                await PhotoFrame.FadeTo(0, 250);
                PhotoFrame.IsVisible = false;
                ExpensePicture.Source = null;
            }
            catch (Exception ex)
            {
                string AuditData = "Add Photo Click (Expenses): " + ex.Message;
                Audit auditLog = new Audit();
                auditLog.AuditLog(AuditData);
            }
        }

        /// <summary>
        /// Backs out one level at a time. If the signature frame is open, only that frame closes
        /// and the claim stays unsent. Otherwise the whole form closes.
        /// </summary>
        private async void CancelClicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("CancelClicked, Expenses");
            }
            catch { }
            try
            {
                if (SigFrame.IsVisible)
                {
                    await SigFrame.FadeTo(0, 250);
                    SigFrame.IsVisible = false;
                    await DisplayAlert("Alert", "You must sign off on all expense claims. This claim has not been submitted due to a lack of signature.", "Ok");
                }
                else if (NewExpenseFrame.IsVisible)
                {
                    await NewExpenseFrame.FadeTo(0, 250);
                    NewExpenseFrame.IsVisible = false;
                    // Turns back on the controls that OnExpenseSelected may have locked for a
                    // processed claim. The picker is turned back on only by the Add toolbar item.
                    SaveButton.IsVisible = true;
                    PhotoButton.IsEnabled = true;
                    ExpenseDate.IsEnabled = true;
                    ExpenseClaim.IsEnabled = true;
                    ExpenseSupplier.IsEnabled = true;
                    ExpenseDescription.IsEnabled = true;
                    ExpenseNotes.Text = "";
                    ExpenseList.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                string AuditData = "Cancel Clicked (Expenses): " + ex.Message;
                Audit auditLog = new Audit();
                auditLog.AuditLog(AuditData);
            }
        }
        private async void ContClicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("ContClicked, Expenses");
            }
            catch { }
            // On Android the stream is cast with "as". A null stream, or one that is not a
            // MemoryStream, is treated as no signature.
            if (Device.RuntimePlatform == "Android")
            {
                var signature = await PadView.GetImageStreamAsync(SignatureImageFormat.Png) as MemoryStream;
                if (signature == null)
                {
                    await DisplayAlert("Alert", "Please sign before continuing.", "Ok");
                    return;
                }
                string base64 = Convert.ToBase64String(signature.ToArray());
                SignatureUri = "data:image/png;base64," + base64;
            }
            else
            {
                var signature = await PadView.GetImageStreamAsync(SignatureImageFormat.Png);
                if (signature == null)
                {
                    await DisplayAlert("Alert", "Please sign before continuing.", "Ok");
                    return;
                }
                // On other platforms the returned stream is copied into a MemoryStream, so both
                // branches build the same data URI format.
                MemoryStream ms = new MemoryStream();
                signature.CopyTo(ms);
                string base64 = Convert.ToBase64String(ms.ToArray());
                SignatureUri = "data:image/png;base64," + base64;
            }
            // The early returns above mean a claim is posted only once a signature has been
            // captured.
            await SaveExpenseClaim();
        }
        public async void SaveClick(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SaveClick, Expenses");
            }
            catch { }
            try
            {
                // Collects the name of each missing field. For example, with no type and no
                // supplier the alert lists "Expense type, Supplier".
                List<string> Required = new List<string>();
                if (ExpensePicker.SelectedItem == null) { Required.Add("Expense type"); }
                if (ExpenseDate.Text == null || ExpenseDate.Text == "") { Required.Add("Claim Date"); }
                // Only the exact text "0" counts as a zero amount in this check.
                if (ExpenseClaim.Text == null || ExpenseClaim.Text == "" || ExpenseClaim.Text == "0") { Required.Add("Claim Amount"); }
                if (string.IsNullOrWhiteSpace(ExpenseDescription.Text)) { Required.Add("Description"); }
                if (string.IsNullOrWhiteSpace(ExpenseSupplier.Text)) { Required.Add("Supplier"); }
                // && binds tighter than ||, so both halves need PhotoButton to be visible. A photo
                // is required only when the chosen type or the listed expense has RequireImage
                // set.
                if (PhotoButton.IsVisible && dataUri == null || PhotoButton.IsVisible && dataUri == "") { Required.Add("Photo"); }
                // The signature frame opens only when nothing is missing. ContClicked then submits
                // from that frame.
                if (Required.Count() == 0)
                {
                    SigFrame.Opacity = 0;
                    SigFrame.IsVisible = true;
                    await SigFrame.FadeTo(1, 250);
                }
                else
                {
                    string Alert = string.Join(", ", Required.ToArray());
                    // Adds a hint about the camera icon when the photo is among the missing
                    // fields.
                    if (Alert.Contains("Photo"))
                    {
                        await DisplayAlert("Alert", "Your must fill out the following fields before you can submit your claim: " + Alert + ". You can add a photo by clicking the camera icon next to the save button.", "Ok");
                    }
                    else
                    {
                        await DisplayAlert("Alert", "Your must fill out the following fields before you can submit your claim: " + Alert + ".", "Ok");
                    }
                }
            }
            catch (Exception ex)
            {
                string AuditData = "Save click error (Expenses): " + ex.Message;
                Audit auditLog = new Audit();
                auditLog.AuditLog(AuditData);
            }
        }
        /// <summary>
        /// Calendar Picker Dialog
        /// </summary>
        public async void ReceiptDateFocused(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("ReceiptDateFocused, Expenses");
            }
            catch { }
            // Removes the keyboard and focus so that the custom date picker is the only way to
            // enter the date.
            ExpenseDate.Keyboard = null;
            ExpenseDate.Unfocus();
            // MaximumDate set to now means a future receipt date cannot be chosen.
            Controls.DatePicker DateResult = new Controls.DatePicker(new DatePickerConfig
            {
                MaximumDate = DateTime.Now,
            });
            await DateResult.ShowAsync();
            if (DateResult.Ok)
            {
                // Keeps the text before the first space of the culture-formatted DateTime, which
                // drops the time part. SaveExpenseClaim later parses this text with the same
                // culture.
                var nDateSplitted = Convert.ToString(DateResult.SelectedDate.Date).Split(' ');
                ExpenseDate.Text = nDateSplitted[0];
            }
            else
            {
                // Cancelling clears the field, so SaveClick will then report Claim Date as
                // missing.
                ExpenseDate.Text = null;
            }
        }
        public async void ClaimCompleted(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("ClaimCompleted, Expenses");
            }
            catch { }
            try
            {
                // A CappedAmount of zero means no cap. For example, with a cap of 50 an entry of
                // 75 triggers the alert and the text becomes "50". A parse failure is ignored and
                // the typed text is left as it is.
                if (double.Parse(ExpenseClaim.Text) > SelectedExpense.CappedAmount && SelectedExpense.CappedAmount != 0)
                {
                    await DisplayAlert("Alert!", "The maximum value that be claimed is " + SelectedExpense.CappedAmount + ". The amount claimed has been adjusted to the maximum value.", "Ok");
                    ExpenseClaim.Text = SelectedExpense.CappedAmount.ToString();
                }
            }
            catch { }
        }
        public void ExpenseTypePicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("ExpenseTypePicked, Expenses");
            }
            catch { }
            try
            {
                // SelectedIndex is -1 when nothing is chosen, such as after the toolbar sets
                // SelectedItem to null.
                if (ExpensePicker.SelectedIndex != -1)
                {
                    var Type = ExpensePicker.SelectedItem;
                    foreach (var Ex in MyExpenseTypes)
                    {
                        // The loop does not stop at the first match, so if several types share a
                        // Description the last one wins.
                        if (Ex.Description == Type.ToString())
                        {
                            if (Ex.RequireImage == true)
                            {
                                PhotoButton.IsVisible = true;
                            }
                            else
                            {
                                PhotoButton.IsVisible = false;
                            }
                            // Copies only the type, title and cap onto SelectedExpense. ExpenseID
                            // is left as it was.
                            SelectedExpense.ExpenseType = Ex.ExpenseType;
                            SelectedExpense.ExpenseTitle = Ex.Description;
                            SelectedExpense.CappedAmount = Ex.CappedAmount;
                            ExpenseNotes.Text = Ex.Notes;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string AuditData = "Expense Type Picked error (Expense): " + ex.Message;
                Audit auditLog = new Audit();
                auditLog.AuditLog(AuditData);
            }
        }
        private async void OnExpenseSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
            DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnExpenseSelected, Expenses");
            }
            catch { }
            try
            {
                // Returns at once when the selection is cleared, including the clear done at the
                // end of this handler.
                if (e.SelectedItem == null) { return; }
                // The expense is read through reflection from the sender's SelectedItem property,
                // not from e.SelectedItem.
                Utils.Expenses expense = (Utils.Expenses)sender.GetType().GetProperty("SelectedItem").GetValue(sender, null);
                if (expense.RequireImage == true)
                {
                    PhotoButton.IsVisible = true;
                }
                else
                {
                    PhotoButton.IsVisible = false;
                }
                //Check status of expense
                if (expense.SignatureDate == null && expense.DateProcessed != null)
                {
                    ExpensesLabel.Text = "Unsigned Expense";
                }
                else if (expense.SignatureDate == null)
                {
                    ExpensesLabel.Text = "Unconfirmed Expense";
                }
                else if (expense.SignatureDate != null && expense.DateProcessed == null)
                {
                    ExpensesLabel.Text = "Expense Being Processed";
                }
                else if (expense.SignatureDate != null && expense.DateProcessed != null)
                {
                    ExpensesLabel.Text = "Accepted Expense";
                }
                else
                {
                    ExpensesLabel.Text = "Unknown Status Expense";
                }
                //Continue as Normal
                SelectedExpense = expense;
                // The photo state starts empty for the selected claim; no stored photo is loaded
                // into it.
                dataUri = "";
                // The picker is set by the title text and then locked, so the type of an existing
                // claim cannot be changed.
                ExpensePicker.SelectedItem = expense.ExpenseTitle;
                ExpensePicker.IsEnabled = false;
                ExpenseDate.Text = expense.DateOfReceipt;
                // An AmountClaimed of zero shows the suggested amount in its place.
                if (expense.AmountClaimed == 0)
                {
                    ExpenseClaim.Text = Convert.ToString(expense.AmountSuggested);
                }
                else
                {
                    ExpenseClaim.Text = Convert.ToString(expense.AmountClaimed);
                }
                ExpenseSupplier.Text = expense.Supplier;
                ExpenseNotes.Text = expense.Notes;
                ExpenseDescription.Text = expense.Description;
                // && binds tighter than ||. Processed but unsigned (signature null or "") means
                // sign-off mode: date, amount and photo are locked, while supplier, description
                // and Save stay usable.
                if (SelectedExpense.DateProcessed != null && SelectedExpense.DateProcessed != "" && SelectedExpense.SignatureDate == null || SelectedExpense.DateProcessed != null && SelectedExpense.DateProcessed != "" && SelectedExpense.SignatureDate == "")
                {
                    //Admin Has Started Processing But Staff Hasn't Signed Yet, Ability To Singoff
                    PhotoButton.IsEnabled = false;
                    ExpenseDate.IsEnabled = false;
                    ExpenseClaim.IsEnabled = false;
                    ExpenseNotes.Text = "This expense claim has not been signed off by you! Press the save button to sign this expense claim!";
                }
                else if (SelectedExpense.DateProcessed != null && SelectedExpense.DateProcessed != "")
                {
                    //Admin Has Started Processing & Staff Has Signed, Lock It
                    SaveButton.IsVisible = false;
                    PhotoButton.IsEnabled = false;
                    ExpenseDate.IsEnabled = false;
                    ExpenseClaim.IsEnabled = false;
                    ExpenseSupplier.IsEnabled = false;
                    ExpenseDescription.IsEnabled = false;
                    ExpenseNotes.Text = "This expense claim is now locked as it has already been processed and only appears for historical purposes.";
                }
                // Opens the form only if it is hidden. The list is disabled until CancelClicked or
                // a successful submit turns it back on.
                if (NewExpenseFrame.IsVisible == false)
                {
                    ExpenseList.IsEnabled = false;
                    NewExpenseFrame.Opacity = 0;
                    NewExpenseFrame.IsVisible = true;
                    await NewExpenseFrame.FadeTo(1, 250);
                }
                // Clearing the selection lets the same row raise the event again when tapped next
                // time.
                ExpenseList.SelectedItem = null;
            }
            catch(Exception ex)
            {
                // Restores the source and clears the selection so the list is still usable after
                // an error.
                ExpenseList.ItemsSource = MyExpenses;
                ExpenseList.SelectedItem = null;
                string AuditData = "There was an error whilst selecting an item (Expenses): " + ex.Message;
                Audit auditLog = new Audit();
                auditLog.AuditLog(AuditData);
                await DisplayAlert("Alert", "There was an error when displaying this expense, there may be something wrong with the data. Please try again or contact support for help.", "Ok");
            }
        }

        /// <summary>
        /// Image Stuff
        /// </summary>
        public async Task TakePhoto()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("TakePhoto, Expenses");
            }
            catch { }
            try
            {
                // The media plugin must be initialized before its camera capability flags are
                // read.
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("No Camera", "No camera available.", "Ok");
                    return;
                }

                // Takes a small, 92-quality photo from the rear camera. A null result below means
                // no file was returned, for example when the capture is cancelled.
                var mediaFile = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    DefaultCamera = CameraDevice.Rear,
                    PhotoSize = PhotoSize.Small,
                    CompressionQuality = 92,
                    Directory = "DORRERIA",
                    Name = "Incident.jpg"
                });
                if (mediaFile == null)
                {
                    await DisplayAlert("No file found!", "No image was found to upload. Please take another photo to upload", "Ok");
                    ExpensePicture.Source = "camera.png";
                    return;
                }

                ImageSource imageSource = ImageSource.FromStream(() => mediaFile.GetStream());

                byte[] bytes;
                // Copies the photo into memory and disposes of the media file. The result is
                // stored as bare base64 in dataUri, which AddPhotoClick then decodes for the
                // preview.
                using (var memoryStream = new MemoryStream())
                {
                    mediaFile.GetStream().CopyTo(memoryStream);
                    mediaFile.GetStream().Dispose();
                    mediaFile.Dispose();
                    bytes = memoryStream.ToArray();
                }
                string base64 = Convert.ToBase64String(bytes);
                dataUri = base64;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Alert", "There was an error whilst attempting to take a photo", "Ok");
                // On error dataUri keeps its previous value, which AddPhotoClick has just set to
                // null, so no preview appears.
                var AuditData = "There was an error whilst attempting to take a photo (login): " + ex.Message + ".";
                Audit auditLog = new Audit();
                auditLog.DOHLog("", AuditData);
            }
        }


        protected override bool OnBackButtonPressed()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnBackButtonPressed, Expenses");
            }
            catch { }
            // Returning true consumes the hardware back button, so this page stays open when it is
            // pressed.
            return true;
        }
    }
}
