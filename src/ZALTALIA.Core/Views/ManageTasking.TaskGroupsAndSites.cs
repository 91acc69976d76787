/*
 * Drives the search, selection and confirm steps of a tasking page: choosing a task group, staff
 * member or site from a searchable overlay, choosing the sites attached to a task group, saving
 * that group to a web service and placing a task pin on a map. Each overlay (SearchableView,
 * SiteView, MapFrame, TaskGroupGrid) is shown by setting Opacity to 0, making it visible and
 * fading it in over 250 ms. It is hidden by awaiting a fade-out and then clearing IsVisible. The
 * shared flags IsStaffSearch and IsSiteToCharge decide where a picked item is written, and each is
 * cleared once used. Site choices live as Highlight flags on MySites until ConfirmSiteSelection
 * copies them into TaskGroupVenuesSelected, which CreateTaskGroup sends as venue IDs. Handlers
 * report their name to a crash-reporting service, ignoring any error there, and most send their
 * own exceptions to the audit log instead of rethrowing.
 */
namespace ZALTALIA.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Acr.UserDialogs;
    using ZALTALIA.Core;
    using ZALTALIA.Core.Helpers;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Plugin.Iconize;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Maps;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Tasking.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views/ManageTasking.xaml")]
    public partial class ManageTasking : ContentPage
    {
        #region Search Buttons/Events
        /// <summary>
        /// Searchables the refresh.
        /// </summary>
        /// <returns>void</returns>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        public async void SearchableRefresh(object sender, EventArgs e)
        {
            // The crash breadcrumb has its own empty catch, so a missing or failing dependency
            // service cannot stop the refresh that follows.
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SearchableRefresh, ManageTasking");
            }
            catch
            {
            }

            try
            {
                // Only NetworkAccess.Internet counts as online here; Unknown goes to the alert
                // branch, whereas GenerateTaskGroups also tries when the state is Unknown.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // One pull-to-refresh list serves both the site-to-charge choice and the task
                    // group choice, so IsSiteToCharge picks which source is reloaded.
                    if (IsSiteToCharge)
                    {
                        await LoadVenues();
                    }
                    else
                    {
                        await GenerateTaskGroups();
                    }
                    // IsRefreshing has to be cleared by hand in both branches, otherwise the
                    // list's refresh spinner keeps showing after the reload.
                    SearchableListView.IsRefreshing = false;
                }
                else
                {
                    await DisplayAlert("Alert", "You do not appear to be connected to the internet. Please ensure you are connected to the internet!", "OK");
                    SearchableListView.IsRefreshing = false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions here go only to the audit log; the user sees no message from this
                // handler.
                var AuditString = "There was an error whilst refreshing tasks (Manage Tasking): " + ex.Message;
                new Audit().AuditLog(AuditString);
            }
        }

        /// <summary>
        /// Close_s the clicked.
        /// </summary>
        /// <returns>void</returns>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        async void Close_Clicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("Close_Clicked, ManageTasking");
            }
            catch
            {
            }

            try
            {
                // A sender that is not an IconButton leaves senderItem null, and reading ClassId
                // then throws into the catch below, which only audits it.
                var senderItem = sender as IconButton;
                // ClassId set on the button picks the dialog to close; only "SearchView" is
                // handled and any other id falls through the switch with no effect.
                switch (senderItem.ClassId)
                {
                    case "SearchView":
                        // Clearing IsStaffSearch on close means the next pick in the searchable
                        // list is treated as a site or task group, not a staff member.
                        IsStaffSearch = false;
                        await SearchableView.FadeTo(0, 250);
                        SearchableView.IsVisible = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                var AuditString = "There was an error whilst closing a dialog (Manage Tasking): " + ex.Message;
                new Audit().AuditLog(AuditString);
            }
        }

        /// <summary>
        /// Ons the item selected.
        /// </summary>
        /// <returns>void</returns>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="T:Xamarin.Forms.SelectedItemChangedEventArgs"/> instance containing the event data.</param>
        public async void OnSearchableSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnSearchableSelected, ManageTasking");
            }
            catch
            {
            }

            try
            {
                // Setting SelectedItem to null further down raises this event again with a null
                // item; returning here stops that second call from repeating the work.
                if (e.SelectedItem == null) return;
                Searchable item = ((ListView)sender).SelectedItem as Searchable;

                //If is staff search, populate it
                if (IsStaffSearch)
                {
                    // In staff mode the row's mobile number, email and ID fill the alert contact
                    // fields and OversightStaffID, and the staff button shows the chosen name.
                    AlertMobNo.Text = item.MobileNo;
                    AlertEmail.Text = item.Email;
                    OversightStaffID = item.ID;
                    // The flag is reset so the list's next use falls back to site or task group
                    // selection.
                    IsStaffSearch = false;
                    StaffSearch.FontSize = 15;
                    StaffSearch.Text = item.Item;
                }
                else
                {
                    // Order of precedence is staff search first, then site to charge, and only
                    // otherwise is the row taken as a task group.
                    if (IsSiteToCharge)
                    {
                        SiteToChargePicker.Text = item.Item;
                        IsSiteToCharge = false;
                    }
                    else
                    {
                        // reset contents of the selected items list
                        SelectTaskGroup.Text = item.Item;
                        // CreateTaskGroup sends TaskGroupID as the group ID, so picking a group
                        // here also decides which group a later save targets.
                        TaskGroupID = item.ID;
                        // MyItems is the collection bound to SearchableListView;
                        // GenerateTaskGroups fills it again the next time the list is opened.
                        MyItems.Clear();
                    }
                }

                //Stock housekeeping
                ((ListView)sender).SelectedItem = null;

                // The fade-out is awaited before IsVisible is cleared; hiding first would remove
                // the overlay at once and the fade would never be seen.
                await SearchableView.FadeTo(0, 250);
                SearchableView.IsVisible = false;
            }
            catch (Exception ex)
            {
                var AuditString = "There was an error whilst selecting an item (Manage Tasking): " + ex.Message;
                new Audit().AuditLog(AuditString);
            }
        }

        #endregion

        #region Event Clicks
        /// <summary>
        /// Confirms the clicked.
        /// </summary>
        /// <returns>void</returns>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        public async void ConfirmClicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("ConfirmClicked, ManageTasking");
            }
            catch
            {
            }

            try
            {
                // One handler serves several confirm buttons; the button's ClassId picks the
                // action and an unknown id does nothing.
                var senderItem = sender as Button;
                switch (senderItem.ClassId)
                {
                    case "TaskGroupConfirm":
                        await CreateTaskGroup();
                        break;
                    case "ConfirmSiteSelection":
                        // The selection is rebuilt from scratch on each confirm, so sites
                        // unhighlighted since the last confirm drop out and none is added twice.
                        TaskGroupVenuesSelected.Clear();
                        // The Highlight flags set by OnSiteSelected and SelectAll_Clicked hold the
                        // user's choice until this loop copies them.
                        foreach (FindVenue site in MySites)
                        {
                            if (site.Highlight)
                            {
                                TaskGroupVenuesSelected.Add(site);
                            }
                        }
                        SelectedSitesListView.ItemsSource = TaskGroupVenuesSelected;
  
                        await SiteView.FadeTo(0, 250);
                        SiteView.IsVisible = false;
                        break;
                    case "ConfirmTaskEditAdd":
                        //Create or update Task here
                        await CreateUpdateTask();
                        break;
                    case "MapConfirm":
                        // show the map view
                        myMap.IsVisible = true;
                        // Pauses 500 ms after myMap is made visible and before the centre of
                        // pinDropMap is read.
                        await Task.Delay(500);

                        // get map details
                        var position = pinDropMap.VisibleRegion.Center;
                        // The task location is the centre of the pin-drop map's visible region, so
                        // the user places it by panning the map rather than tapping.
                        PinLatitude = position.Latitude;
                        PinLongitude = position.Longitude;
                        PinRadius = Convert.ToDouble(RangeEntry.Text);
                        PinAltitude = Convert.ToDouble(AltitudeEntry.Text);

                        // set the pin position
                        CustomPin MyPin = new CustomPin();
                        CustomCircle MyCircle = new CustomCircle();
                        var MyCustomCircleList = new List<CustomCircle>();
                        var MyCustomPins = new List<CustomPin>();
                        // The pin takes its position from the stored PinLatitude and PinLongitude,
                        // which were just copied from position, so pin and circle share one
                        // centre.
                        MyPin = new CustomPin
                        {
                            Type = PinType.Generic,
                            Position = new Position(Convert.ToDouble(PinLatitude, CultureDecimal), Convert.ToDouble(PinLongitude, CultureDecimal)),
                            Label = "Task Location",
                            MarkerId = "Task",
                            ID = "TaskSmall"
                        };
                        MyCustomPins.Add(MyPin);
                        // The circle is built twice: one copy goes into CustomCircleList and a
                        // separate one into myMap.Circle, both centred on the map centre with the
                        // entered range as radius in metres.
                        MyCircle = new CustomCircle
                        {
                            Position = position,
                            Radius = Convert.ToDouble(PinRadius)
                        };
                        MyCustomCircleList.Add(MyCircle);
                        myMap.Circle = new CustomCircle
                        {
                            Position = position,
                            Radius = Convert.ToDouble(PinRadius),
                        };

                        // load the pins into the map
                        myMap.Pins.Clear();
                        // Pins are cleared first so that after each confirm the map shows just
                        // this one task pin.
                        myMap.Pins.Add(MyPin);
                        myMap.CustomCircleList = MyCustomCircleList;
                        myMap.CustomPins = MyCustomPins;
                        // The view radius is 1.25 times the range, so the whole circle fits with a
                        // margin; a range of 200 gives a view radius of 250 m.
                        myMap.MoveToRegion(MapSpan.FromCenterAndRadius(
                        new Position(Convert.ToDouble(PinLatitude, CultureDecimal), Convert.ToDouble(PinLongitude, CultureDecimal)), Distance.FromMeters(PinRadius * 1.25)));

                        //display position info labels
                        PinLat.Text = "Lat: " + PinLatitude.ToString();
                        PinLat.IsVisible = true;
                        PinLong.Text = "Long: " + PinLongitude.ToString();
                        PinLong.IsVisible = true;
                        PinAlt.Text = "Alt: " + PinAltitude.ToString();
                        PinAlt.IsVisible = true;
                        PinRange.Text = "Range: " + PinRadius.ToString();
                        PinRange.IsVisible = true;

                        // The map picker closes only after the pin, circle and labels are all
                        // updated.
                        await MapFrame.FadeTo(0, 250);
                        MapFrame.IsVisible = false;
                        break;
                    // Cancel keeps the earlier PinLatitude, PinLongitude, PinAltitude and
                    // PinRadius and only shows them again, leaving the map's pins and circle as
                    // they were.
                    case "MapCancel":
                        // show the map view
                        myMap.IsVisible = true;
                        PinLat.Text = "Lat: " + PinLatitude.ToString();
                        PinLat.IsVisible = true;
                        PinLong.Text = "Long: " + PinLongitude.ToString();
                        PinLong.IsVisible = true;
                        PinAlt.Text = "Alt: " + PinAltitude.ToString();
                        PinAlt.IsVisible = true;
                        PinRange.Text = "Range: " + PinRadius.ToString();
                        PinRange.IsVisible = true;
                        await MapFrame.FadeTo(0, 250);
                        MapFrame.IsVisible = false;
                        break;
                }

            }
            catch (Exception ex)
            {
                var AuditString = "There was an error whilst confirm click (Manage Tasking): " + ex.Message;
                new Audit().AuditLog(AuditString);
            }
        }

        /// <summary>
        /// Called when a hardware back button is pressed
        /// </summary>
        /// <returns><c>true</c>, if navigation is not bound to back button press <c>false</c> otherwise.</returns>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnBackButtonPressed, ManageTasking");
            }
            catch
            {
            }

            // The override has to return a bool at once, so the awaited fades are posted to the
            // main thread and run after it has returned.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The checks run from the topmost overlay down (search list, map picker, site
                // list, then the full-screen grids), so each press closes one layer.
                if (SearchableView.IsVisible)
                {
                    await SearchableView.FadeTo(0, 250);
                    SearchableView.IsVisible = false;
                }
                else if (MapFrame.IsVisible)
                {
                    await MapFrame.FadeTo(0, 250);
                    MapFrame.IsVisible = false;
                }
                else if (SiteView.IsVisible)
                {
                    await SiteView.FadeTo(0, 250);
                    SiteView.IsVisible = false;
                }
                else if (TaskGroupGrid.IsVisible)
                {
                    // make the main grid visible
                    ViewTasksGrid.IsVisible = true;
                    search.IsVisible = true;

                    // The main grid is shown before the editor fades out, so the page is never
                    // blank during the animation.
                    await TaskGroupGrid.FadeTo(0, 250);
                    TaskGroupGrid.IsVisible = false;
                }
                else if (CreateTaskGrid.IsVisible)
                {
                    ViewTasksGrid.IsVisible = true;
                    search.IsVisible = true;

                    await CreateTaskGrid.FadeTo(0, 250);
                    CreateTaskGrid.IsVisible = false;
                }
            });

            // True is returned unconditionally, so the hardware back button never leaves this
            // page, even when no overlay is open.
            return true;
        }

        /// <summary>
        /// Fetches the task groups for the current CoDB and VenueID, fills MyItems with them and
        /// fades in the searchable overlay; the loading dialog is hidden on every path, including
        /// errors and no connection.
        /// </summary>
        async Task GenerateTaskGroups()
        {
            //Start crashlytics
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("GenerateTaskGroups, ManageTasking");
            }
            catch
            {
            }

            //Create the loading dialog
            var load = UserDialogs.Instance.Loading("Loading Task Groups", null, null, true);
            try
            {
                // Unknown network state is also tried here; with no connection at all the loader
                // just closes without a message.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.Unknown)
                {

                    // Cleared before the request, so a failed fetch leaves an empty list rather
                    // than stale groups.
                    MyItems.Clear();

                    HttpResponseMessage response = await LetsGetData.GetDataAuth("https://api.example/Tasking/TaskGroups/" + Core.Helpers.Settings.CoDB + "/" + VenueID);
                    // The body is read before the status check and is only used when the request
                    // succeeded.
                    string Data = response.Content.ReadAsStringAsync().Result;

                    if (response.IsSuccessStatusCode)
                    {

                        // The response must be a JSON array of objects; any other shape throws and
                        // ends in the catch, which alerts the user and audits.
                        var objects = JArray.Parse(Data); // parse as array  
                        foreach (JObject root in objects.Children<JObject>())
                        {
                            TaskGroups TaskGroupsData = root.ToObject<TaskGroups>();
                            Searchable Item = new Searchable
                            {
                                ID = TaskGroupsData.ID,
                                Item = TaskGroupsData.Description
                            };
                            // Groups with no description, or whose description is "create new task
                            // group" in any letter case, are left out; "Create New Task Group" is
                            // dropped because ToLower makes it match.
                            if (TaskGroupsData.Description != null && TaskGroupsData.Description.ToLower() != "create new task group")
                            {
                                MyItems.Add(Item);
                            }
                        }

                        SearchableListView.ItemsSource = MyItems;

                        // Opacity is set to 0 before the overlay is shown, so the fade-in starts
                        // from transparent instead of flashing fully visible.
                        SearchableView.Opacity = 0;
                        SearchableView.IsVisible = true;
                        await SearchableView.FadeTo(1, 250);

                        load.Hide();
                    }
                    else
                    {
                        load.Hide();
                        await DisplayAlert("Error", "There has been an error gathering task group data. Please try again!", "Ok");
                    }
                }
                else
                {
                    load.Hide();
                }
            }

            catch (Exception ex)
            {
                load.Hide();
                await DisplayAlert("Alert", "There was an error whilst getting task groups", "Ok");

                var AuditString = "There was an error whilst getting task groups (Manage Tasking): " + ex.Message;
                new Audit().AuditLog(AuditString);
            }
        }
        #endregion

        #region Task Group

        /// <summary>
        /// Create or update the task group.
        /// </summary>
        /// <returns>void</returns>
        async Task CreateTaskGroup()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("CreateTaskGroup, ManageTasking");
            }
            catch
            {
            }

            try
            {
                // A blank or whitespace-only name stops the save before any network call.
                if (string.IsNullOrWhiteSpace(groupName.Text))
                {
                    await DisplayAlert("Alert", "Your task group must have a name to be created.", "Ok");
                    return;
                }

                // A group with no sites is saved only after the user answers "Yes" to the prompt.
                if (TaskGroupVenuesSelected.Count < 1)
                {
                    var SitesResult = await UserDialogs.Instance.ConfirmAsync("There are no sites selected for this task group. Are you sure you wish to proceed?", "No Sites Selected", "Yes", "No");
                    if (!SitesResult)
                    {
                        return;
                    }
                }

                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    TaskGroups data = new TaskGroups();
                    data.CoDB = Core.Helpers.Settings.CoDB;
                    data.Description = groupName.Text;
                    // The picker index is stored as is; EditTaskGroup sets index 0 for a regular
                    // group and 1 for a shift task, so the same mapping comes back.
                    data.Shifttask = groupType.SelectedIndex;

                    // Only the venue IDs of the selected sites are sent, not the site objects.
                    var VenueIDs = new List<long>();
                    foreach (FindVenue venue in TaskGroupVenuesSelected)
                    {
                        VenueIDs.Add(venue.VenueID);
                    }
                    data.VenueIDs = VenueIDs;
                    data.ID = Convert.ToInt32(TaskGroupID); //The group being edited (0 when adding)
                    // When adding (ID 0), a task in MyTasks whose GroupDescription equals the name
                    // exactly, with case counting, turns the add into an update of that group, and
                    // the first match wins. For example, naming the group "Cleaning" when a task
                    // has GroupDescription "Cleaning" and TaskGroupID 12 sends ID 12.
                    foreach (NFCAll currentTask in MyTasks)
                    {
                        if (data.ID == 0 && currentTask.GroupDescription == groupName.Text)
                        {
                            //This taskgroup already exists
                            data.ID = Convert.ToInt32(currentTask.TaskGroupID);
                            break;
                        }
                    }

                    string myJsonString = JsonConvert.SerializeObject(data);
                    HttpResponseMessage response = await LetsGetData.PostDataAuth("https://api.example/tasking/EditCreateTaskGroup/", myJsonString);
                    string Data = response.Content.ReadAsStringAsync().Result;
                    if (response.IsSuccessStatusCode)
                    {
                        // The audit entry names the current user and says "created" whether the
                        // request added a group or updated one.
                        var AuditString = Core.Helpers.Settings.FirstName + " " + Core.Helpers.Settings.LastName + " created task group " + groupName.Text + ".";
                        new Audit().AuditLog(AuditString);

                        await DisplayAlert("Submitted", "Your task group has been uploaded", "Ok");

                        // The selection is cleared and the tasking data reloaded before the main
                        // grid is shown again, so the list includes the saved group.
                        TaskGroupVenuesSelected.Clear();
                        await GetTaskingData();

                        // make the main grid visible
                        ViewTasksGrid.IsVisible = true;
                        search.IsVisible = true;

                        await TaskGroupGrid.FadeTo(0, 250);
                        TaskGroupGrid.IsVisible = false;
                    }
                    else
                    {
                        // On a failed request the editor stays open with what was entered, so the
                        // user can retry.
                        await DisplayAlert("Failure", "Your task group has failed to create, please try again", "Ok");
                    }
                }
                else if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    await DisplayAlert("Alert", "You do not appear to be connected to the internet. Please ensure you are connected to the internet!", "Ok");
                }
            }
            catch (Exception ex)
            {
                // An exception here goes only to the audit log; the user gets no message.
                var AuditString = "There was an error whilst creating a task group (Manage Tasking): " + ex.Message;
                new Audit().AuditLog(AuditString);
            }
        }

        /// <summary>
        /// Selects the task group tapped.
        /// </summary>
        /// <returns>void</returns>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        public async void SelectTaskGroupTapped(object sender, EventArgs e)
        {
            // The search box is emptied before the group list is reloaded and shown.
            SearchPickableItems.Text = "";
            await GenerateTaskGroups();
        }
        #endregion

        #region Task Group Site
        /// <summary>
        /// Selects all clicked.
        /// </summary>
        /// <returns>void</returns>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void SelectAll_Clicked(object sender, EventArgs e)
        {
            // With search text present, only matching sites are highlighted; null text highlights
            // all. An empty string is not null and goes through the filter, but Contains("") is
            // true for every site, so all are highlighted anyway.
            if (SearchSiteItems.Text != null)
            {
                foreach (FindVenue Site in MySites)
                {
                    // The match is a case-insensitive substring test on ID, name, department and
                    // area manager; the ID is compared as digits, so the query "12" matches
                    // VenueID 3120.
                    if (Convert.ToString(Site.VenueID).Contains(SearchSiteItems.Text.ToLower()) || Site.VenueName.ToLower().Contains(SearchSiteItems.Text.ToLower()) || Site.Department.ToLower().Contains(SearchSiteItems.Text.ToLower()) || Site.AreaManager.ToLower().Contains(SearchSiteItems.Text.ToLower()))
                    {
                        // Highlighted sites take the Accent colour, while OnSiteSelected gives
                        // unhighlighted ones the Primary colour.
                        Site.ItemColour = Color.FromHex(Core.Helpers.Settings.Accent);
                        Site.Highlight = true;
                    }
                }
            }
            else
            {
                foreach (FindVenue Site in MySites)
                {
                    Site.ItemColour = Color.FromHex(Core.Helpers.Settings.Accent);
                    Site.Highlight = true;
                }
            }

            // ItemsSource is cleared before it is set again so the list binds afresh and shows the
            // new highlight colours.
            SiteListView.ItemsSource = null;
            if (SearchSiteItems.Text != null)
            {
                // The filter joins name, department, area manager and ID into one string, so a
                // query can match across field borders; name "north" with department "east"
                // matches "theas".
                SiteListView.ItemsSource = MySites.Where(i => SearchSiteItems.Text.ToLower() != null && (i.VenueName.ToLower() + i.Department.ToLower() + i.AreaManager.ToLower() + i.VenueID).Contains(SearchSiteItems.Text.ToLower()));
            }
            else
            {
                SiteListView.ItemsSource = MySites;
            }
        }

        /// <summary>
        /// Edits the task group.
        /// </summary>
        /// <returns>void</returns>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        public async void EditTaskGroup(object sender, EventArgs e)
        {
            // Only users who are area managers and allowed to edit tasks get any response; for
            // everyone else the tap does nothing.
            if (Core.Helpers.Settings.AreaManager && Core.Helpers.Settings.CanEditTasks)
            {
                try
                {
                    DependencyService.Get<ICrashlytics>().UpdateCrashlytics("EditTaskGroup, ManageTasking");
                }
                catch
                {
                }

                // reset the grid
                TaskGroupGridTitle.Text = "Edit Task Group";
                TaskGroupVenuesSelected.Clear();

                var senderItem = sender as Button;
                long SelectedTaskListID = 0;
                var IsShiftTask = false;
                // The group is found by matching the tapped button's text to a task's
                // GroupDescription; the first match supplies TaskGroupID, the shift flag and the
                // report contacts. With no match, TaskGroupID keeps whatever value it had before.
                foreach (NFCAll task in MyTasks)
                {
                    if (senderItem.Text == task.GroupDescription)
                    {
                        SelectedTaskListID = Convert.ToInt64(task.TaskID);
                        TaskGroupID = task.TaskGroupID;
                        IsShiftTask = task.ShiftTask;
                        CopyIncidentEmail.Text = task.TaskGroupReportEmail;
                        CopyIncidentMobile.Text = task.TaskGroupReportMobile;
                        break;
                    }
                }

                var load = UserDialogs.Instance.Loading("Loading Task Groups", null, null, true);
                try
                {
                    // The group's sites are fetched by TaskGroupID, which the loop above has just
                    // set.
                    HttpResponseMessage response = await LetsGetData.GetDataAuth("https://api.example/tasking/GetTaskGroupInfo/" + Core.Helpers.Settings.CoDB + "/" + TaskGroupID);
                    string Data = response.Content.ReadAsStringAsync().Result;

                    if (response.IsSuccessStatusCode)
                    {
                        var objects = JArray.Parse(Data); // parse as array  
                        foreach (JObject root in objects.Children<JObject>())
                        {
                            FindVenue parsed = root.ToObject<FindVenue>();
                            // Rows with VenueID 0 take their SiteID instead, so CreateTaskGroup
                            // can later send VenueID for every site; a row with VenueID 0 and
                            // SiteID 45 is stored as VenueID 45.
                            if (parsed.VenueID == 0)
                            {
                                parsed.VenueID = parsed.SiteID;
                            }
                            TaskGroupVenuesSelected.Add(parsed);
                        }
                        SelectedSitesListView.ItemsSource = TaskGroupVenuesSelected;
                        // The name box is filled from the tapped button's text, which is the same
                        // text used to find the group.
                        groupName.Text = senderItem.Text;
                        if (!IsShiftTask)
                        {
                            groupType.SelectedIndex = 0;
                        }
                        else
                        {
                            groupType.SelectedIndex = 1;
                        }
                        load.Hide();
                    }
                    else
                    {
                        load.Hide();
                        await DisplayAlert("Error", "There has been an error gathering task group data. Please try again!", "Ok");
                    }
                }

                catch (Exception ex)
                {
                    load.Hide();
                    await DisplayAlert("Alert", "There was an error whilst getting task group info", "Ok");

                    var AuditString = "There was an error whilst finding task group info (Manage Tasking): " + ex.Message;
                    new Audit().AuditLog(AuditString);
                }

                // The editor opens after both success and failure, showing whatever fields were
                // filled before the error.
                TaskGroupGrid.Opacity = 0;
                TaskGroupGrid.IsVisible = true;
                await TaskGroupGrid.FadeTo(1, 250);

                // The main grid and search are hidden only after the editor has faded in; the back
                // button and a successful save show them again.
                ViewTasksGrid.IsVisible = false;
                search.IsVisible = false;
            }
        }

        /// <summary>
        /// Selects the site tapped.
        /// </summary>
        /// <returns>void</returns>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        public async void SelectSiteTapped(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SelectSiteTapped, ManageTasking");
            }
            catch
            {
            }

            // Venues are loaded only while MySites is empty; later opens reuse the same list,
            // keeping earlier highlights.
            if (MySites.Count == 0)
            {
                await LoadVenues();
                SiteView.Opacity = 0;
                SiteView.IsVisible = true;
                await SiteView.FadeTo(1, 250);
            }
            else
            {
                SiteView.Opacity = 0;
                SiteView.IsVisible = true;
                await SiteView.FadeTo(1, 250);
            }
        }

        /// <summary>
        /// Sites the in list view refresh.
        /// </summary>
        /// <returns>void</returns>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        public async void SiteListViewRefresh(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SiteListViewRefresh, ManageTasking");
            }
            catch
            {
            }

            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    await LoadVenues();
                    // Search text is set to an empty string, not null, so later filters run with
                    // an empty query, which matches every site.
                    SearchSiteItems.Text = "";
                    SiteListView.IsRefreshing = false;

                    SiteView.Opacity = 0;
                    SiteView.IsVisible = true;
                    await SiteView.FadeTo(1, 250);
                }
                else
                {
                    await DisplayAlert("Alert", "You do not appear to be connected to the internet. Please ensure you are connected to the internet!", "OK");
                    SiteListView.IsRefreshing = false;
                }
            }
            catch (Exception ex)
            {
                var AuditString = "There was an error whilst refreshing sites (Manage Tasking): " + ex.Message;
                new Audit().AuditLog(AuditString);
            }
        }

        /// <summary>
        /// Ons the site selected.
        /// </summary>
        /// <returns>void</returns>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="T:Xamarin.Forms.SelectedItemChangedEventArgs"/> instance containing the event data.</param>
        public void OnSiteSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnSiteSelected, ManageTasking");
            }
            catch
            {
            }

            try
            {
                //Don't do anything if nothing selected
                //Or if we're trying to deselect
                if (e.SelectedItem == null)
                {
                    // A null SelectedItem comes from the reset at the end of this method; the list
                    // is bound again with the current filter and nothing else changes.
                    if (SearchSiteItems.Text != null)
                    {
                        SiteListView.ItemsSource = MySites.Where(i => SearchSiteItems.Text.ToLower() != null && (i.VenueName.ToLower() + i.Department.ToLower() + i.AreaManager.ToLower() + i.VenueID).Contains(SearchSiteItems.Text.ToLower()));
                    }
                    else
                    {
                        SiteListView.ItemsSource = MySites;
                    }
                    return;
                }
                else
                {
                    // ItemsSource is cleared before the changes, so binding it again below redraws
                    // the new highlight colours.
                    SiteListView.ItemsSource = null;
                }

                FindVenue item = ((ListView)sender).SelectedItem as FindVenue;

                // In site-to-charge mode a tap picks one site's name, closes the site view without
                // a fade and resets the flag; no highlights are toggled.
                if (IsSiteToCharge)
                {
                    SiteToChargePicker.Text = item.VenueName;
                    IsSiteToCharge = false;
                    SiteView.IsVisible = false;
                    SiteListView.ItemsSource = MySites;
                    return;
                }

                //Deselect from UI
                foreach (FindVenue site in MySites)
                {
                    // Every site with the tapped VenueID is toggled: an unhighlighted one gets
                    // Accent and turns on, a highlighted one gets Primary and turns off, and
                    // duplicates sharing that ID all toggle.
                    if (item.VenueID == site.VenueID)
                    {
                        if (!site.Highlight)
                        {
                            site.ItemColour = Color.FromHex(Core.Helpers.Settings.Accent);
                            site.Highlight = true;
                        }
                        else if (site.Highlight)
                        {
                            site.ItemColour = Color.FromHex(Core.Helpers.Settings.Primary);
                            site.Highlight = false;
                        }
                    }
                }

                // The list is bound again with the same filter, so the user's search survives the
                // tap.
                if (SearchSiteItems.Text != null)
                {
                    SiteListView.ItemsSource = MySites.Where(i => SearchSiteItems.Text.ToLower() != null && (i.VenueName.ToLower() + i.Department.ToLower() + i.AreaManager.ToLower() + i.VenueID).Contains(SearchSiteItems.Text.ToLower()));
                }
                else
                {
                    SiteListView.ItemsSource = MySites;
                }

                //Stock housekeeping
                ((ListView)sender).SelectedItem = null;
            }
            catch (Exception ex)
            {
                var AuditString = "There was an error whilst selecting a site (Manage Tasking): " + ex.Message;
                new Audit().AuditLog(AuditString);
            }
        }
        #endregion
    }
}
