/*
 * Centres a map on the device's location, then loads the tasks for the current or inspected shift
 * into both a list and map pins. The constructor starts HandleTasking, which adds the Map and
 * Colleagues toolbar buttons and resolves a position. It then calls GetTasks when the user is
 * booked on or an inspect shift is set. The position field is shared: HandleTasking and
 * TaskRefresh write it, and GetTasks reads it to build its request. Toolbar taps on Colleagues
 * alternate between adding colleague pins and reloading task pins, and selecting a list row hands
 * that task off before the tasks are reloaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ZALTALIA.Core.Helpers;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tasking : ContentPage
    {
        /// <summary>
        /// Flipped by GetColleagues on each tap, so taps alternate between adding colleague pins
        /// and clearing all pins to reload tasks.
        /// </summary>
        private bool ShowColleagues;
        /// <summary>
        /// Last location returned by Geolocator, or null when none was obtained; GetTasks reads its
        /// latitude and longitude for the request URL.
        /// </summary>
        private Xamarin.Essentials.Location position;
        /// <summary>
        /// Cloned because the shared InvariantCulture instance is read-only; the constructor sets
        /// its decimal separator to "." and every coordinate conversion here uses it, so 51.5 reads
        /// and prints as "51.5" whatever the device locale.
        /// </summary>
        private CultureInfo CultureDecimal = (CultureInfo)CultureInfo.InvariantCulture.Clone();

        public Tasking()
        {
            try
            {
                // Records the current method with the crash-reporting service; any exception from
                // it is swallowed so it cannot stop the page from building.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("Tasking, Tasking");
            }
            catch
            {

            }

            // Must run before HandleTasking, which uses myMap and listView from the XAML.
            InitializeComponent();

            CultureDecimal.NumberFormat.NumberDecimalSeparator = ".";

            // Not awaited, since a constructor cannot await; construction finishes while location
            // and tasks load in the background.
            HandleTasking();
        }

        public async void HandleTasking()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("HandleTasking, Tasking");
            }
            catch
            {

            }

            // The dialog is hidden explicitly on each exit path below, including the catch.
            var load = UserDialogs.Instance.Loading("Getting Location");

            try
            {
                // Toggles only the map; the list's visibility is left alone.
                ToolbarItems.Add(new ToolbarItem("Map", "map.png", () =>
                {
                    if (myMap.IsVisible)
                    {
                        myMap.IsVisible = false;
                    }
                    else
                    {
                        myMap.IsVisible = true;
                    }
                }));

                ToolbarItems.Add(new ToolbarItem("Colleagues", "colleagues.png", () =>
                {
                    GetColleagues();
                }));

                // The toolbar items are added before this await, so both buttons exist even when
                // no location is obtained.
                position = await Geolocator.Geolocate();

                // No live fix and no stored coordinates leave nothing to centre on, so the user is
                // warned and no tasks are loaded.
                if (position == null && Settings.Latitude == 0 && Settings.Longitude == 0)
                {
                    load.Hide();
                    await DisplayAlert("Location Blocked", "Your phone is set to block location." + Environment.NewLine + Environment.NewLine + "Without giving location permissions the map cannot load or display properly." + Environment.NewLine + Environment.NewLine + "A note has been made of this.", "Ok");
                    return;
                }

                // No live fix but stored coordinates exist: the map centres on those with a
                // half-mile radius, and the method returns without loading tasks while position
                // stays null.
                if (position == null && Settings.Latitude != 0 && Settings.Longitude != 0)
                {
                    load.Hide();
                    myMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(Convert.ToDouble(Settings.Latitude, CultureDecimal), Convert.ToDouble(Settings.Longitude, CultureDecimal)), Distance.FromMiles(0.5)));
                    await DisplayAlert("Location Blocked", "Without giving location permissions the map may not load or display properly." + Environment.NewLine + Environment.NewLine + "A note has been made of this", "Ok");
                    return;
                }

                load.Hide();
                // With a live fix, coordinates are rounded to six decimals, so 51.5073509 becomes
                // 51.507351, and the map shows a one-mile radius.
                myMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(Convert.ToDouble(Math.Round(position.Latitude, 6), CultureDecimal), Convert.ToDouble(Math.Round(position.Longitude, 6), CultureDecimal)), Distance.FromMiles(1)));

                // Tasks load only when the user is booked on or an inspect shift is pending;
                // otherwise the page shows just the map.
                if (Settings.BookedOn || Settings.InspectShiftID != 0)
                {
                    await GetTasks();
                }
            }
            catch (Exception ex)
            {
                load.Hide();
                string message = "There was an error whilst handling tasking (Tasking): " + ex.Message;
                // Errors go to the audit log instead of being shown to the user.
                new Audit().AuditLog(message);
            }
        }

        /// <summary>
        /// Refresh handler for the list; it ends by resetting IsRefreshing. Unlike HandleTasking,
        /// it will not fall back to stored coordinates and requires a live fix before fetching.
        /// </summary>
        public async void TaskRefresh(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("TaskRefresh, Tasking");
            }
            catch
            {

            }

            var load = UserDialogs.Instance.Loading("Getting Tasks");

            try
            {
                // Both views are hidden for the refresh; GetTasks makes the list visible again on
                // its result paths, and the map is shown again after it returns.
                myMap.IsVisible = false;
                listView.IsVisible = false;

                position = await Geolocator.Geolocate();

                // Without a fix, the list is restored and its spinner stopped, while the map stays
                // hidden.
                if (position == null)
                {
                    load.Hide();
                    await DisplayAlert("Location Blocked", "Your phone is set to block location." + Environment.NewLine + Environment.NewLine + "Tasks cannot be gathered and the map cannot propery load without location permission, please enable locations." + Environment.NewLine + Environment.NewLine + "A note has been made of this.", "Ok");
                    listView.IsVisible = true;
                    listView.IsRefreshing = false;
                    return;
                }

                // GetTasks shows and hides its own loading dialog as well.
                await GetTasks();

                load.Hide();
                myMap.IsVisible = true;
                listView.IsRefreshing = false;
            }
            catch (Exception ex)
            {
                load.Hide();
                string message = "There was an error whilst refreshing tasks (Tasking): " + ex.Message;
                new Audit().AuditLog(message);
            }
        }

        /// <summary>
        /// The first tap adds colleague pins on top of the task pins. The next tap clears every pin
        /// and reloads tasks, which puts back only task pins.
        /// </summary>
        public async void GetColleagues()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("GetColleagues, Tasking");
            }
            catch
            {

            }

            try
            {
                // Unknown connectivity counts as online, so the request is still attempted.
                if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet || Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Unknown)
                {
                    if (!ShowColleagues)
                    {
                        ShowColleagues = true;
                        // Not awaited; the flag is already set, so it flips even if the colleague
                        // load fails or finds nobody.
                        Colleagues();
                        return;
                    }

                    ShowColleagues = false;
                    // Clears both colleague and task pins before GetTasks adds task pins again.
                    myMap.Pins.Clear();
                    await GetTasks();
                    return;
                }

                await DisplayAlert("Alert", "You do not appear to be connected to the internet. Please ensure you are connected to the internet!", "OK");
            }
            catch (Exception ex)
            {
                string message = "There was an error whilst getting colleagues (Tasking): " + ex.Message;
                new Audit().AuditLog(message);
            }
        }

        /// <summary>
        /// Requests colleagues for Settings.CoDB and the current shift, then drops one pin per
        /// colleague at their last reported coordinates.
        /// </summary>
        private async void Colleagues()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("Colleagues, Tasking");
            }
            catch
            {

            }

            ObservableCollection<Colleague> MyItems = new ObservableCollection<Colleague>();

            try
            {
                if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet || Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Unknown)
                {
                    HttpResponseMessage DataGot = await LetsGetData.GetDataAuth("https://www.fieldtasks.example/portal/staff/Colleagues/" + Settings.CoDB + "/" + Settings.CurrentShiftID.ToString());
                    // The body is read before the status check; on success it must parse as a JSON
                    // array of colleague objects, or JArray.Parse throws into the catch.
                    string StringResult = DataGot.Content.ReadAsStringAsync().Result;

                    if (DataGot.IsSuccessStatusCode)
                    {
                        foreach (JObject item in JArray.Parse(StringResult).Children<JObject>())
                        {
                            Colleague colleague = item.ToObject<Colleague>();
                            MyItems.Add(colleague);
                        }

                        if (MyItems.Count != 0)
                        {
                            // CustomPins is created only when null, so colleague pins are appended
                            // to the existing task pins rather than replacing them.
                            myMap.CustomPins = myMap.CustomPins ?? new List<CustomPin>();
                            foreach (Colleague colleague in MyItems)
                            {
                                // LastLat and LastLong are converted with CultureDecimal; the pin
                                // shows the name as its label and the mobile number as its
                                // address, and its MarkerId marks it as a colleague.
                                CustomPin pin = new CustomPin
                                {
                                    Type = PinType.Place,
                                    Position = new Position(Convert.ToDouble(colleague.LastLat, CultureDecimal), Convert.ToDouble(colleague.LastLong, CultureDecimal)),
                                    Label = colleague.FirstName + " " + colleague.LastName,
                                    Address = "Mobile: " + colleague.MobileNo,
                                    MarkerId = "Colleague"
                                };

                                // Each pin goes into both Pins and CustomPins so the two lists
                                // stay in step.
                                myMap.Pins.Add(pin);
                                myMap.CustomPins.Add(pin);
                            }
                            // Returning here skips the no-colleagues alert below.
                            return;
                        }

                        await DisplayAlert("Alert", "There are no colleagues reported as within your vicinity.", "Ok");
                        return;
                    }

                    await DisplayAlert("Alert", "There was an error whilst loading colleague data.", "Ok");
                    return;
                }

                await DisplayAlert("Alert", "You do not appear to be connected to the internet. Please ensure you are connected to the internet!", "OK");
            }
            catch (Exception ex)
            {
                string message = "There was an issue gathering colleagues (Tasking): " + ex.Message;
                new Audit().AuditLog(message);
            }
        }

        /// <summary>
        /// Returns Task rather than void, so HandleTasking, TaskRefresh, GetColleagues and
        /// OnItemSelected can await it and run their follow-up steps only after the list and pins
        /// are rebuilt.
        /// </summary>
        public async Task GetTasks()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("GetTasks, Tasking");
            }
            catch
            {

            }

            // Hide is called on every path, including after the catch.
            var load = UserDialogs.Instance.Loading("Getting Tasks");

            try
            {
                if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet || Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Unknown)
                {
                    HttpResponseMessage DataGot;

                    // Rounded to six decimals and formatted with ".", so the URL segment is, for
                    // example, "51.507351" and never a locale form such as "51,507351".
                    string latitude = Convert.ToDouble(Math.Round(position.Latitude, 6), CultureDecimal).ToString(CultureDecimal);
                    string longitude = Convert.ToDouble(Math.Round(position.Longitude, 6), CultureDecimal).ToString(CultureDecimal);

                    // A pending inspect shift takes priority over the current shift. It is reset
                    // to 0 right after the request, so the next fetch falls back to
                    // CurrentShiftID.
                    if (Settings.InspectShiftID != 0)
                    {
                        // Path segments in order: CoDB, shift, staff, venue, latitude, longitude,
                        // altitude, BrowserVersion and a fixed NoNFCRead marker.
                        DataGot = await LetsGetData.GetDataAuth("https://www.fieldtasks.example/portal/Tasking/GetTasksAndTagsForApp/" + Settings.CoDB + "/" + Settings.InspectShiftID.ToString() + "/" + Settings.StaffID.ToString() + "/" + Settings.CurrentVenueID.ToString() + "/" + latitude + "/" + longitude + "/" + Settings.Altitude.ToString() + "/" + Settings.BrowserVersion + "/NoNFCRead");
                        Settings.InspectShiftID = 0;
                    }
                    else
                    {
                        DataGot = await LetsGetData.GetDataAuth("https://www.fieldtasks.example/portal/Tasking/GetTasksAndTagsForApp/" + Settings.CoDB + "/" + Settings.CurrentShiftID.ToString() + "/" + Settings.StaffID.ToString() + "/" + Settings.CurrentVenueID.ToString() + "/" + latitude + "/" + longitude + "/" + Settings.Altitude.ToString() + "/" + Settings.BrowserVersion + "/NoNFCRead");
                    }

                    string StringResult = DataGot.Content.ReadAsStringAsync().Result;

                    if (DataGot.IsSuccessStatusCode)
                    {
                        JArray tasksArray = JArray.Parse(StringResult);
                        ObservableCollection<NewTasking> MyTasks = new ObservableCollection<NewTasking>();

                        foreach (JObject item in tasksArray.Children<JObject>())
                        {
                            NewTasking task = item.ToObject<NewTasking>();

                            // Only the literal text "(null)" counts as not completed; any other
                            // value, including a real null, sets CompletedByVisibility to the
                            // string "True".
                            if (task.CompletedBy != "(null)")
                            {
                                task.CompletedByVisibility = "True";
                            }

                            MyTasks.Add(task);
                        }

                        // Assigned before the count check, so an empty result still clears the
                        // previous list.
                        listView.ItemsSource = MyTasks;

                        if (MyTasks.Count > 0)
                        {
                            // Pins and CustomPins are replaced together, which also removes
                            // colleague pins; when no tasks come back, the old pins are left in
                            // place.
                            myMap.Pins.Clear();
                            myMap.CustomPins = new List<CustomPin>();
                            foreach (NewTasking task in MyTasks)
                            {
                                // A task with no coordinates stays in the list but gets no pin.
                                if (task.tasklat != null && task.tasklong != null)
                                {
                                    CustomPin pin = new CustomPin
                                    {
                                        Type = PinType.Place,
                                        Position = new Position(Convert.ToDouble(task.tasklat, CultureDecimal), Convert.ToDouble(task.tasklong, CultureDecimal)),
                                        Label = task.Description,
                                        Address = "Task Lat: " + task.tasklat + "Long: " + task.tasklong,
                                        MarkerId = "Task",
                                        ID = "Task"
                                    };

                                    myMap.Pins.Add(pin);
                                    myMap.CustomPins.Add(pin);
                                }
                            }

                            listView.IsVisible = true;
                            listView.ItemsSource = MyTasks;
                        }
                        else
                        {
                            listView.IsVisible = true;
                            // Hidden before the alert so the loading dialog does not cover it.
                            load.Hide();
                            await DisplayAlert("Alert", "No tasks could be found that are associated with your shift", "Ok");
                        }

                        load.Hide();
                    }
                    else
                    {
                        // On a failed status code, the list is shown again with its previous
                        // items.
                        listView.IsVisible = true;
                        load.Hide();
                        await DisplayAlert("Alert", "There was an error whilst loading task data.", "Ok");
                    }
                }
                else
                {
                    load.Hide();
                    await DisplayAlert("Alert", "You do not appear to be connected to the internet. Please ensure you are connected to the internet!", "OK");
                }

                load.Hide();
            }
            catch (Exception ex)
            {
                load.Hide();
                string message = "There was a critical error whilst gathering tasks (Tasking): " + ex.Message;
                new Audit().AuditLog(message);
            }

            load.Hide();
        }

        /// <summary>
        /// Hands the tapped task to HandleTaskNFC.TaskToDo and reloads the tasks once that
        /// completes.
        /// </summary>
        public async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnItemSelected, Tasking");
            }
            catch
            {

            }

            try
            {
                // Clearing SelectedItem below raises this event again with a null item; returning
                // here ends that second call.
                if (e.SelectedItem == null)
                {
                    return;
                }

                // The task is read before the selection is cleared, so the same row can be tapped
                // again later.
                NewTasking selectedTask = ((ListView)sender).SelectedItem as NewTasking;
                ((ListView)sender).SelectedItem = null;

                await new HandleTaskNFC().TaskToDo(selectedTask);
                await GetTasks();
            }
            catch (Exception ex)
            {
                string message = "There was an error whilst selecting items (Tasking): " + ex.Message;
                new Audit().AuditLog(message);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnBackButtonPressed, Tasking");
            }
            catch
            {

            }

            // Returning true consumes the hardware back button, so it never navigates away from
            // this page.
            return true;
        }
    }
}
