/*
 * Shows a staff member's notification history and work history as two list views, one visible at a
 * time, switched by two toolbar items. When the page appears it always loads notifications first.
 * If Settings.PageNavigation is 2 it then shows the notification held in Settings: a shift offer
 * leads to a confirm dialog and ConfirmSharedShift, which posts the acceptance and then calls
 * MarkComplete; any other notification is shown as an alert and then MarkComplete is called.
 * Settings.QuestionID is shared state: GetNotificationHistory uses it as scratch and puts it back,
 * and MarkComplete sends it as the id to update. Each handler records a crash breadcrumb and
 * writes failures to the audit log rather than throwing.
 */
using System;
using System.Net.Http;
using System.Collections.ObjectModel;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SignaturePad.Forms;

using static ZALTALIA.Core.Utils;
using Newtonsoft.Json;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Animations;
using System.Threading.Tasks;
using ZALTALIA.Core.Helpers;
using Acr.UserDialogs;
using System.Security.Cryptography;

namespace ZALTALIA.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class History : ContentPage
    {
        /// <summary>
        /// One request object is kept for the page, and ConfirmSharedShift overwrites its CoDB,
        /// StaffID and ShiftShareID before each post.
        /// </summary>
        ShareShift ShareShiftReq = new ShareShift();
        /// <summary>
        /// InvariantCulture itself is read-only, so a clone is needed to get a writable
        /// NumberFormat; MarkComplete parses the stored latitude and longitude strings with it, so
        /// "51.5" gives 51.5 whatever the device locale.
        /// </summary>
        readonly CultureInfo CultureDecimal = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        public History()
        {
            try
            {
                // DependencyService.Get returns null when no implementation is registered, so the
                // empty catch keeps a missing crash reporter from stopping the page.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("History, History");
            }
            catch (Exception ex) { }
            CultureDecimal.NumberFormat.NumberDecimalSeparator = ".";

            // Each toolbar item makes its own list visible, hides the other one and then reloads
            // the list it shows.
            ToolbarItems.Add(new ToolbarItem("NotificationHistory", "notifications.png", async () =>
            {
                NotificationListView.IsVisible = true;
                WorkListView.IsVisible = false;
                await GetNotificationHistory();
            }));
            ToolbarItems.Add(new ToolbarItem("WorkHistory", "work.png", async () =>
            {
                WorkListView.IsVisible = true;
                NotificationListView.IsVisible = false;
                await GetWorkHistory();
            }));

            // The list views are created by the XAML, so their item templates can only be assigned
            // after InitializeComponent has run.
            this.InitializeComponent();
            WorkListView.ItemTemplate = new DataTemplate(new ga().LoadDataTemplate);
            NotificationListView.ItemTemplate = new DataTemplate(CreateNotificationCell);
        }
        protected async override void OnAppearing()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnAppearing, History");
            }
            catch { }
            // The list is loaded before any pending notification is handled, so it is already
            // filled behind the dialog.
            await GetNotificationHistory();
            NotificationListView.IsVisible = true;
            WorkListView.IsVisible = false;
            // PageNavigation is reset to 0 before any dialog is shown, so a notification appears
            // once even if the page appears again while the dialog is open.
            if (Settings.PageNavigation == 2)
            {
                Settings.PageNavigation = 0;

                if (Settings.IsAShiftOffer == true)
                {
                    if (!string.IsNullOrEmpty(Settings.NotificationBody))
                    {
                        // ConfirmAsync returns true only for "Confirm"; "Dismiss" leaves the offer
                        // unanswered and does not mark it complete.
                        if (await UserDialogs.Instance.ConfirmAsync(Settings.NotificationBody, Settings.NotificationTitle, "Confirm", "Dismiss"))
                        {
                            await ConfirmSharedShift();
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(Settings.NotificationBody))
                    {
                        await UserDialogs.Instance.AlertAsync(Settings.NotificationBody, Settings.NotificationTitle, "Ok");
                        // MarkComplete reads Settings.QuestionID here, before it is zeroed below.
                        await MarkComplete();
                    }
                }
                // The notification state is cleared whatever the user chose, so the next
                // appearance does not show it again.
                Settings.IsAShiftOffer = false;
                Settings.QuestionID = 0;
                Settings.NotificationBody = "";
                Settings.NotificationTitle = "";
            }
        }
        public async void OnRefresh(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnRefresh, History");
            }
            catch { }
            try
            {
                // A refresh reloads whichever list is currently visible, and both lists are hidden
                // while the load runs.
                if (WorkListView.IsVisible == true)
                {
                    NotificationListView.IsVisible = false;
                    WorkListView.IsVisible = false;
                    await GetWorkHistory();
                    // Setting IsRefreshing to false stops the pull-to-refresh spinner after the
                    // reload.
                    WorkListView.IsRefreshing = false;
                }
                else
                {       
                    NotificationListView.IsVisible = false;
                    WorkListView.IsVisible = false;
                    await GetNotificationHistory();
                    NotificationListView.IsVisible = true;
                    NotificationListView.IsRefreshing = false;
                }
            }
            catch (Exception ex)
            {
                string er = "There was an error whilst refreshing work history (History): " + ex.Message;
                Audit audit = new Audit();
                audit.AuditLog(er);
            }
        }
        public async void OnNotificationRefresh(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnNotificationRefresh, History");
            }
            catch { }
            try
            {              
                WorkListView.IsVisible = false;
                NotificationListView.IsVisible = false;
                await GetNotificationHistory();
                NotificationListView.IsVisible = true;
                NotificationListView.IsRefreshing = false;
            }
            catch (Exception ex)
            {
                string er = "There was an error whilst refreshing notifications (History): " + ex.Message;
                Audit audit = new Audit();
                audit.AuditLog(er);
            }
        }           
        public async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnItemSelected, History");
            }
            catch { }
            try
            {
                // Clearing SelectedItem at the end raises this event again with a null item; this
                // return ignores that second call.
                if (e.SelectedItem == null) return;
                var myItem = ((ListView)sender).SelectedItem as ListItems;
                string Action = "";
                {
                    // DisplayActionSheet returns the text of the button tapped, so any result
                    // other than "Cancel" is treated as a request to view the notes.
                    Action = await DisplayActionSheet(myItem.RoleName, "Cancel", null, "View Notes");
                }
                // Blank or whitespace notes fall through to a fixed "No notes logged" message.
                if (!string.IsNullOrWhiteSpace(myItem.Notes) && Action != "Cancel")
                {
                    await DisplayAlert("Notes", myItem.Notes, "Ok");
                }
                else
                {
                    if (Action != "Cancel")
                    {
                        await DisplayAlert("Notes", "No notes logged for this shift", "Ok");
                    }
                }
                ((ListView)sender).SelectedItem = null;
            }
            catch (Exception ex)
            {
                string er = "There was an error whilst selecting items (Work History): " + ex.Message;
                Audit audit = new Audit();
                audit.AuditLog(er);
            }
        }
        async Task GetNotificationHistory()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("GetNotificationHistory, History");
            }
            catch { }
            try
            {
                // The staff id is sent twice, as the Origin string and as the numeric StaffID.
                string StaffTo = Settings.StaffID.ToString();
                string CoDB = Settings.CoDB;
                int StaffID = Settings.StaffID;
                long tblID = 0;
                // The current QuestionID is saved because the loop below overwrites
                // Settings.QuestionID; it is put back after the list is built.
                int QuestionID = Settings.QuestionID;
                var request = new
                {
                    Origin = StaffTo,
                    CoDB = CoDB,
                    StaffID = StaffID
                };

                string json = JsonConvert.SerializeObject(request);

                HttpResponseMessage responseMessage =
                await LetsGetData.PostDataAuth("https://www.dorreria.example/dorreria/staff/GetStaffNotifications/", json);

                string content = responseMessage.Content.ReadAsStringAsync().Result;
                var responseItems = JsonConvert.DeserializeObject<HistoryResponse>(content);

                // An empty log list is shown as a single placeholder row rather than as an empty
                // list.
                if (responseItems.Logs.Count == 0)
                {
                    ObservableCollection<ListItems> NewItems = new ObservableCollection<ListItems> { };
                    NewItems.Add(new ListItems("", "No notifications"));
                    NotificationListView.ItemsSource = NewItems;
                    return;
                }

                for (int i = 0; i < responseItems.Logs.Count; i++)
                {
                    // DateUpdated is read by fixed positions: characters 0–3 are taken as the
                    // year, 5–6 as the month, 8–9 as the day and from 11 onward as the time. They
                    // are rebuilt as day/month/year followed by up to five time characters. The
                    // start and end display values are set to the same text.
                    responseItems.Logs[i].DateStaffTime = responseItems.Logs[i].DateUpdated.Substring(8, 2) + "/" + responseItems.Logs[i].DateUpdated.Substring(5, 2) + "/" + responseItems.Logs[i].DateUpdated.Substring(0, 4) + " " + responseItems.Logs[i].DateUpdated.Substring(11, TimeStampLength(responseItems.Logs[i].DateUpdated));
                    responseItems.Logs[i].DateStaffEndTime = responseItems.Logs[i].DateUpdated.Substring(8, 2) + "/" + responseItems.Logs[i].DateUpdated.Substring(5, 2) + "/" + responseItems.Logs[i].DateUpdated.Substring(0, 4) + " " + responseItems.Logs[i].DateUpdated.Substring(11, TimeStampLength(responseItems.Logs[i].DateUpdated));
                }

                // Ordering descending on the raw year-first string puts the newest entries first,
                // as long as every entry has the same fixed-width layout.
                var items = (from it in responseItems.Logs
                             orderby it.DateUpdated descending
                             select it).ToList();

                ObservableCollection<ListItems> Items = new ObservableCollection<ListItems> { };

                for (int i = 0; i < items.Count; i++)
                {
                    // Settings.QuestionID holds each entry's id only for the comparison below. An
                    // entry is skipped when its id equals the id of the entry just before it, so
                    // consecutive duplicates appear only once.
                    Settings.QuestionID = Convert.ToInt32(items[i].tblID);
                    if(Settings.QuestionID!=tblID)
                        Items.Add(new ListItems(items[i].DateStaffTime, items[i].Title, items[i].Body, items[i].tblID, items[i].DateStaffEndTime, responseItems.NoticeLogCount));
                    tblID = Settings.QuestionID;
                }
                NotificationListView.ItemsSource = Items;
                Settings.QuestionID = QuestionID;
            }
            catch (Exception ex)
            {
                // Any failure in loading or parsing, such as a DateUpdated shorter than 11
                // characters, ends here with the same "No messages" alert.
                await DisplayAlert("No messages", "There are no messages for you", "OK");
                string er = "There was an error whilst getting notification history (History): " + ex.Message;
                Audit audit = new Audit();
                audit.AuditLog(er);
            }
        }
        public void OnNotificationSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnNotificationSelected, History");
            }
            catch { }
            try
            {
                // This guard ignores the null selection raised when SelectedItem is cleared below.
                if (e.SelectedItem == null) return;

                var myItem = ((ListView)sender).SelectedItem as ListItems;

                ((ListView)sender).SelectedItem = null;
            }
            catch (Exception ex)
            {
                string er = "There was an error whilst selecting notification history (History): " + ex.Message;
                Audit audit = new Audit();
                audit.AuditLog(er);
            }
        }
        async Task ConfirmSharedShift()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("ConfirmSharedShift, History");
            }
            catch { }
            // The two-button DisplayAlert returns true only for "Confirm"; "Cancel" goes to the
            // "Unconfirmed Shift" message and nothing is posted.
            if (await DisplayAlert("Confirming Shift", "By accepting this shift, you are confirming that you will be attending on time wearing the correct uniform. If you fail to book on on time you may be liable for a fine against any wages earned previously or during this shift", "Confirm", "Cancel"))
            {
                try
                {
                    ShareShiftReq.CoDB = Settings.CoDB;
                    ShareShiftReq.StaffID = Settings.StaffID;
                    // ShiftShareID is taken from Settings, so it must already hold the offered
                    // shift's id when this runs.
                    ShareShiftReq.ShiftShareID = Settings.ShiftShareID;
                    string json = JsonConvert.SerializeObject(ShareShiftReq);

                    HttpResponseMessage responseMessage =
                    await LetsGetData.PostDataAuth("https://www.dorreria.example/dorreria/rota/PostSharedShift", json);

                    string content = responseMessage.Content.ReadAsStringAsync().Result;

                    // Only a success status leads to the audit entry, the notification reload and
                    // MarkComplete; any other status just shows the failure message.
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        string Message2 = Settings.FirstName + " " + Settings.LastName + " confirmed shared shift " + Settings.ShiftShareID.ToString() + ".";
                        Audit audit = new Audit();
                        audit.AuditLog(Message2);
                        // NotificationBody is still set here because OnAppearing clears it only
                        // after this method returns.
                        await DisplayAlert("Confirmed Shift", "You have confirmed the following " + Settings.NotificationBody + ".", "Ok");
                        await GetNotificationHistory();
                        // GetNotificationHistory puts QuestionID back to the value it had on
                        // entry, so MarkComplete still sends the id of the offered notification.
                        await MarkComplete();
                    }
                    else
                        await DisplayAlert("Shift confirmation unsuccessful.", "Your attempt to confirm your shift was unsuccessful. Please try again later or contact DORRERIA for help.", "OK");
                }
                catch(Exception ex)
                {
                    await DisplayAlert("Alert", "Failed to Confirm", "OK");
                    string er = "There was a critical error whilst confirming shared shift (History): " + Settings.ShiftShareID.ToString() + " : " + ex.Message;
                    Audit audit = new Audit();
                    audit.AuditLog(er);
                    // After an exception the work history is reloaded instead of the notification
                    // list.
                    await GetWorkHistory();
                }
            }
            else
            {
                await DisplayAlert("Unconfirmed Shift", "Your shift has not been confirmed", "Ok");
            }
        }
        async Task MarkComplete()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("MarkComplete, History");
            }
            catch { }
            try
            {
                string mobile;
                UpdateResponse MarkAsRead = new UpdateResponse();
                MarkAsRead.CoDB = Settings.CoDB;
                // The mobile number sent with the update is the value stored in secure storage
                // under "UserName".
                MarkAsRead.MobileNo = mobile = await SecureStorage.GetAsync("UserName");
                MarkAsRead.StaffLatitude = Convert.ToDouble(Settings.Latitude, CultureDecimal);
                MarkAsRead.StaffLongitude = Convert.ToDouble(Settings.Longitude, CultureDecimal);
                // Altitude is always sent as 0.
                MarkAsRead.StaffAltitude = 0;
                MarkAsRead.StaffID = Settings.StaffID;
                // The id of the notification to update comes from Settings.QuestionID, which the
                // notification flow sets before this is called.
                MarkAsRead.tblId = Settings.QuestionID;

                string json = JsonConvert.SerializeObject(MarkAsRead);

                HttpResponseMessage responseMessage =
                await LetsGetData.PostDataAuth("https://www.dorreria.example/dorreria/staff/NotificationUpdate/", json);

                string content = responseMessage.Content.ReadAsStringAsync().Result;
            }
            catch (Exception ex)
            {
                string er = "There was an error whilst marking as complete (History): " + ex.Message;
                Audit audit = new Audit();
                audit.AuditLog(er);
            }
        }
        protected override bool OnBackButtonPressed()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnBackButtonPressed, History");
            }
            catch { }
            // Returning true consumes the hardware back button, so pressing it never leaves this
            // page.
            return true;
        }
        /// <summary>
        /// Gives how many time characters GetNotificationHistory copies from index 11 onward.
        /// </summary>
        static int TimeStampLength(string DateUpdated)
        {
            // A string of length 19 gives Min(5, 8) = 5 characters (hours and minutes), while
            // length 14 gives 3. A string shorter than 11 gives a negative length, so Substring
            // throws ArgumentOutOfRangeException.
            return Math.Min(5, DateUpdated.Length - 11);
        }
    }
}
