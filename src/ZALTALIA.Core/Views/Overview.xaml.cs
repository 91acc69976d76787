/*
 * Shows a three-level drill-down of rota figures: a week-to-date row per site, then one row per
 * weekday for a chosen site, then one row per staff member for a chosen site and day. The fields
 * SiteID and Date select the level and are sent in the request path, so every handler that changes
 * them must then clear MyItems and call GetAllData to reload. OnItemSelected moves one level down,
 * the Back toolbar item moves one level up, and pull-to-refresh reloads the current level.
 * GetAllData turns each JSON row into an OverviewData with titles and preformatted strings for
 * that level, and the three search bars filter the loaded rows in memory.
 */
using Acr.UserDialogs;
using ZALTALIA.Core.Helpers;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Overview : ContentPage
    {
        /// <summary>
        /// Backing list for the rows of the current level. A search filter replaces ItemsSource
        /// with a query over this list, so handlers set ItemsSource back to this collection when
        /// they reload.
        /// </summary>
        private ObservableCollection<OverviewData> MyItems = new ObservableCollection<OverviewData>();

        /// <summary>
        /// Zero means no site is chosen; with Date also zero, the page is at the week-to-date
        /// level.
        /// </summary>
        int SiteID;
        /// <summary>
        /// Seconds since the Unix epoch in UTC of the chosen day, or zero when no day is chosen; it
        /// is set in OnItemSelected.
        /// </summary>
        int Date;

        public Overview()
        {
            // Crash-reporting breadcrumb; any failure here is swallowed so it never stops the page
            // from opening.
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("Overview, Overview");
            }
            catch { }

            // Must run before HandleOverview, which uses the named controls created from the XAML.
            InitializeComponent();

            // This call is async void and not awaited, so the constructor returns while the first
            // load is still running.
            HandleOverview();
            
        }

        public async void HandleOverview()
        {
			try
			{
				DependencyService.Get<ICrashlytics>().UpdateCrashlytics("handleOverview, Overview");
			}
			catch { }
            try
            {
                // Steps up one level: the staff level returns to the day level by clearing only
                // Date, the day level returns to the site list by clearing both fields, and the
                // top level reloads nothing.
                ToolbarItems.Add(new ToolbarItem("Back", "back.png", async () =>
                {
                    if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet || Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Unknown)
                    {
                        // Clearing the search text raises TextChanged, which may set ItemsSource
                        // to a filtered query; the reset further down restores the full
                        // collection.
                        if (searchSite.Text != null)
                        {
                            searchSite.Text = "";
                        }

                        if (searchDay.Text != null)
                        {
                            searchDay.Text = "";
                        }

                        if (searchStaff.Text != null)
                        {
                            searchStaff.Text = "";
                        }

                        // The search text is already cleared at this point, even though the top
                        // level returns without reloading.
                        if (SiteID == 0 && Date == 0)
                        {
                            return;
                        }
                        else if (SiteID != 0 && Date == 0)
                        {
                            searchSite.IsVisible = true;
                            searchDay.IsVisible = false;
                            searchStaff.IsVisible = false;
                            Date = 0;
                            SiteID = 0;
                        }
                        else if (SiteID != 0 && Date != 0)
                        {
                            // SiteID is kept, so the reload returns the weekday rows of the same
                            // site.
                            searchSite.IsVisible = false;
                            searchDay.IsVisible = true;
                            searchStaff.IsVisible = false;
                            Date = 0;
                        }
                         
                        MyItems.Clear();
                        listView.ItemsSource = MyItems;

                        await GetAllData();
                    }
                    else
                    {
                        await DisplayAlert("Alert", "You do not appear to be connected to the internet. Please ensure you are connected to the internet!", "OK");
                    }
                }, ToolbarItemOrder.Default, 0));

                // Case-insensitive substring match on SiteName; for example, typing "riv" keeps a
                // site named "Riverside". Empty text matches every row that has a SiteName, and
                // rows with a null SiteName are always dropped.
                searchSite.TextChanged += (sender, e) => { listView.ItemsSource = MyItems.Where(i => e.NewTextValue != null && i.SiteName != null && i.SiteName.ToLower().Contains(e.NewTextValue.ToLower())); };

                await GetAllData();
            }            
            catch (Exception ex)
            {
                // Errors are written to the audit log rather than shown to the user.
                string exception = "There was an error whilst handling overview (Overview): " + ex.Message;
                Audit audit = new Audit();
                audit.AuditLog(exception);
            }

        }

        /// <summary>
        /// Pull-to-refresh handler that reloads the current level with the same SiteID and Date,
        /// hides the list during the load and then ends the refresh spinner.
        /// </summary>
        private async void OnRefresh(object sender, EventArgs e)
        {
			try
			{
				DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnRefresh, Overview");
			}
			catch { }

			try
            {
                if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet || Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Unknown)
                {
                    listView.IsVisible = false;
                    MyItems.Clear();
                    await GetAllData();
                    listView.IsVisible = true;
                    listView.IsRefreshing = false;
                }
                else
                {
                    await DisplayAlert("Alert", "You do not appear to be connected to the internet. Please ensure you are connected to the internet!", "OK");
                    // The spinner is stopped here as well, so it does not keep running when the
                    // device is offline.
                    listView.IsRefreshing = false;
                }
            }            
            catch (Exception ex)
            {
                string exception = "There was an error whilst refreshing (Overview): " + ex.Message;
                Audit audit = new Audit();
                audit.AuditLog(exception);
            }
        }

        /// <summary>
        /// Drills one level down from the tapped row, using the row's Title to tell which level it
        /// came from.
        /// </summary>
        public async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
			try
			{
				DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnItemSelected, Overview");
			}
			catch { }

			try
            {
                // Setting SelectedItem to null at the end raises this event again with a null
                // item; this return stops that second call.
                if (e.SelectedItem == null)
                {
                    return;
                }

                var selectedEntry = ((ListView)sender).SelectedItem as OverviewData;

                searchSite.Text = "";
                searchDay.Text = "";
                searchStaff.Text = "";

                // Must match exactly the placeholder SubTitle set in GetAllData for the alert to
                // show instead of a drill-down.
                if (selectedEntry.SubTitle != "There is no data to display, this could be because the shift is unallocated")
                {
                    // Top-level rows lead to the weekday rows of their site.
                    if (selectedEntry.Title == "Week to Date Overview")
                    {
                        SiteID = selectedEntry.ID;

                        searchSite.IsVisible = false;
                        searchDay.IsVisible = true;
                        searchStaff.IsVisible = false;

                        MyItems.Clear();
                        listView.ItemsSource = MyItems;

                        await GetAllData();
                    }
                    else if (selectedEntry.Title == selectedEntry.SiteName)
                    {
                        SiteID = selectedEntry.ID;

                        System.DateTime epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
                        // DateOfDay is converted to UTC and measured from the epoch in whole
                        // seconds; for example, a day at UTC midnight two days after the epoch
                        // gives 172800.
                        Date = System.Convert.ToInt32((System.Convert.ToDateTime(selectedEntry.DateOfDay).ToUniversalTime() - epoch).TotalSeconds);

                        searchSite.IsVisible = false;
                        searchDay.IsVisible = false;
                        searchStaff.IsVisible = true;

                        MyItems.Clear();
                        listView.ItemsSource = MyItems;

                        await GetAllData();
                    }
                } 
                else
                {
                    await DisplayAlert("Alert", "There is no data to display, this could be because the shift is unallocated", "Ok");
                }
                ((ListView)sender).SelectedItem = null;
            }            
            catch (Exception ex)
            {
                string exception = "There was an error whilst selecting an item (Overview): " + ex.Message;
                Audit audit = new Audit();
                audit.AuditLog(exception);
            }
        }
        /// <summary>
        /// Fetches the current level from the API and fills MyItems. Callers must clear MyItems
        /// first, because this method only ever adds rows.
        /// </summary>
        public async System.Threading.Tasks.Task GetAllData()
        {
			try
			{
				DependencyService.Get<ICrashlytics>().UpdateCrashlytics("GetAllData, Overview");
			}
			catch { }

			// The loading dialog is hidden after the try/catch, so it closes whether the load
			// succeeds, fails or is skipped because the device is offline.
			var saving = UserDialogs.Instance.Loading("Loading Data (This can take some time with large data sets)");

            try
            {
                if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet || Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Unknown)
                {
                    // SiteID and Date go into the path as they are, zeros included.
                    HttpResponseMessage requestShifts = await LetsGetData.GetDataAuth("https://www.rota-portal.example/api/Rota/Overview/" + Settings.CoDB + "/" + Settings.StaffID + "/" + SiteID + "/" + Date);

                    string shiftdata = requestShifts.Content.ReadAsStringAsync().Result;

                    if (requestShifts.IsSuccessStatusCode)
                    {



                        // Only the exact body "[]" counts as empty and gets the placeholder row;
                        // an empty array written any other way is parsed and adds no rows.
                        if (requestShifts.Content.ReadAsStringAsync().Result != "[]")
                        {
                            // Top level: one row per site, with the site name as SubTitle.
                            if (SiteID == 0 && Date == 0)
                            {
                                foreach (JObject shift in JArray.Parse(shiftdata).Children<JObject>())
                                {
                                    OverviewData myItem = shift.ToObject<OverviewData>();

                                    myItem.Title = "Week to Date Overview";

                                    // Set on every pass, so the header ends up as the last row's
                                    // Title; at this level it is the same constant for every row.
                                    listView.Header = myItem.Title;

                                    myItem.SubTitle = myItem.SiteName;

                                    myItem.ShiftStaffTitle = "Shifts Contracted vs Attended";

                                    // Exactly one string of each display pair is set, chosen by
                                    // the comparison; for example, 3 attended of 5 on rota sets
                                    // only ShiftsAttendedNegativeDisplay, to "3".
                                    if (myItem.ShiftsAttended < myItem.ShiftsOnRota)
                                    {
                                        myItem.ShiftsAttendedNegativeDisplay = System.Convert.ToString(myItem.ShiftsAttended);
                                    }
                                    else
                                    {
                                        myItem.ShiftsAttendedDisplay = System.Convert.ToString(myItem.ShiftsAttended);
                                    }

                                    // Two decimals, so 7.5 hours becomes "7.50".
                                    myItem.HoursRequiredString = myItem.HoursRequired.ToString("f2");

                                    if (myItem.HoursAttended < myItem.HoursRequired)
                                    {                             
                                        myItem.HoursAttendedStringNegative = myItem.HoursAttended.ToString("f2");
                                    }
                                    else
                                    {                               
                                        myItem.HoursAttendedString = myItem.HoursAttended.ToString("f2");
                                    }

                                    // The sign is detected from the default string form; for
                                    // example, -1.25 goes to the negative field as "-1.25", while
                                    // 0 goes to the normal one.
                                    if (myItem.HoursNotAttended.ToString().Contains("-"))
                                    {                                   
                                        myItem.HoursNotAttendedStringNegative = myItem.HoursNotAttended.ToString("f2");
                                    }
                                    else
                                    {                                
                                        myItem.HoursNotAttendedString = myItem.HoursNotAttended.ToString("f2");
                                    }

                                    MyItems.Add(myItem);
                                }

                                listView.ItemsSource = MyItems;
                            }
                            else if (SiteID != 0 && Date == 0)
                            {
                                // Day level: one row per weekday of the chosen site. Title is the
                                // site name, which OnItemSelected relies on to recognise these
                                // rows.
                                foreach (JObject shift in JArray.Parse(shiftdata).Children<JObject>())
                                {
                                    OverviewData myItem = shift.ToObject<OverviewData>();
                                    myItem.Title = myItem.SiteName;

                                    listView.Header = myItem.Title;

                                    myItem.SubTitle = myItem.WeekdayName;

                                    // Only this level uses the staff wording for the count
                                    // heading.
                                    myItem.ShiftStaffTitle = "Staff Scheduled vs Attended";

                                    if (myItem.ShiftsAttended < myItem.ShiftsOnRota)
                                    {
                                        myItem.ShiftsAttendedNegativeDisplay = System.Convert.ToString(myItem.ShiftsAttended);
                                    }
                                    else
                                    {
                                        myItem.ShiftsAttendedDisplay = System.Convert.ToString(myItem.ShiftsAttended);
                                    }

                                    myItem.HoursRequiredString = myItem.HoursRequired.ToString("f2");

                                    if (myItem.HoursAttended < myItem.HoursRequired)
                                    {
                                        myItem.HoursAttendedStringNegative = myItem.HoursAttended.ToString("f2");
                                    }
                                    else
                                    {
                                        myItem.HoursAttendedString = myItem.HoursAttended.ToString("f2");
                                    }

                                    if (myItem.HoursNotAttended.ToString().Contains("-"))
                                    {
                                        myItem.HoursNotAttendedStringNegative = myItem.HoursNotAttended.ToString("f2");
                                    }
                                    else
                                    {
                                        myItem.HoursNotAttendedString = myItem.HoursNotAttended.ToString("f2");
                                    }

                                    MyItems.Add(myItem);
                                }

                                // Subscribed anew on each day-level load; it filters by
                                // WeekdayName with the same case-insensitive substring match as
                                // the site search.
                                searchDay.TextChanged += (sender, e) => { listView.ItemsSource = MyItems.Where(i => e.NewTextValue != null && i.WeekdayName.ToLower().Contains(e.NewTextValue.ToLower())); };

                                listView.ItemsSource = MyItems;
                            }
                            else if (SiteID != 0 && Date != 0)
                            {
                                // Staff level: one row per staff member for the chosen site and
                                // day, with the weekday as Title and the staff name as SubTitle.
                                foreach (JObject shift in JArray.Parse(shiftdata).Children<JObject>())
                                {
                                    OverviewData myItem = shift.ToObject<OverviewData>();
                                    myItem.Title = myItem.WeekdayName;

                                    listView.Header = myItem.Title;

                                    myItem.SubTitle = myItem.StaffName;

                                    myItem.ShiftStaffTitle = "Shifts Contracted vs Attended";

                                    if (myItem.ShiftsAttended < myItem.ShiftsOnRota)
                                    {
                                        myItem.ShiftsAttendedNegativeDisplay = System.Convert.ToString(myItem.ShiftsAttended);
                                    }
                                    else
                                    {
                                        myItem.ShiftsAttendedDisplay = System.Convert.ToString(myItem.ShiftsAttended);
                                    }

                                    myItem.HoursRequiredString = myItem.HoursRequired.ToString("f2");

                                    if (myItem.HoursAttended < myItem.HoursRequired)
                                    {
                                        myItem.HoursAttendedStringNegative = myItem.HoursAttended.ToString("f2");
                                    }
                                    else
                                    {
                                        myItem.HoursAttendedString = myItem.HoursAttended.ToString("f2");
                                    }

                                    if (myItem.HoursNotAttended.ToString().Contains("-"))
                                    {
                                        myItem.HoursNotAttendedStringNegative = myItem.HoursNotAttended.ToString("f2");
                                    }
                                    else
                                    {
                                        myItem.HoursNotAttendedString = myItem.HoursNotAttended.ToString("f2");
                                    }                                  

                                    MyItems.Add(myItem);
                                }

                                // Filters by StaffName in the same way as the other searches.
                                searchStaff.TextChanged += (sender, e) => { listView.ItemsSource = MyItems.Where(i => e.NewTextValue != null && i.StaffName.ToLower().Contains(e.NewTextValue.ToLower())); };

                                listView.ItemsSource = MyItems;
                            }
                            else
                            {
                                // Reached only when Date is set while SiteID is zero.
                                await DisplayAlert("Error", "There was an error displaying your data, please refresh the page", "Ok");
                            }                            
                        }
                        else
                        {
                            // Placeholder row whose SubTitle OnItemSelected compares against to
                            // show the unallocated-shift alert.
                            var myItem = new OverviewData();

                            myItem.SubTitle = "There is no data to display, this could be because the shift is unallocated";

                            MyItems.Add(myItem);
                            listView.ItemsSource = MyItems;
                        }
                    }
                    else
                    {
                        // A non-success status is logged and reported, and MyItems is left as the
                        // caller cleared it.
                        string exception = "An unknown error occured when retrieving shift data for overview.";
                        Audit audit = new Audit();
                        audit.AuditLog(exception);

                        await DisplayAlert("Failure", "An unknown error has occured and no shift data was retrieved. Please try again later.", "Ok");
                    }
                }
            }
            catch (Exception ex)
            {
                // Parsing and request failures end up here; the user is alerted before the audit
                // entry is written.
                await DisplayAlert("Failure", "An unknown error has occured and no shift data was retrieved. Please try again later.", "Ok");

                string exception = "There was a critical error getting data (Overview): " + ex.Message;
                Audit audit = new Audit();
                audit.AuditLog(exception);
            }

            saving.Hide();
        }

        /// <summary>
        /// Returning true marks the hardware back press as handled, so it does not leave the page;
        /// the user moves up levels with the Back toolbar item.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
			try
			{
				DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnBackButtonPressed, OverView");
			}
			catch { }

			return true;
        }
    }
}
