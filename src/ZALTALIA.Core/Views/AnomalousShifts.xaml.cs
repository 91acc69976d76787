/*
 * Sets up and drives the anomalous shifts page: searching the shift list, editing a shift, and
 * removing, reinstating, confirming or allocating staff to shifts. The constructor wires the
 * search bar, toolbar date-range button, pull-to-refresh and focus handlers that open a time
 * picker, a rate warning or a role picker. Page fields carry state between steps, such as the IDs
 * that SaveClick sends and the ShiftID and RotaRowID that AllocateStaff stores for the
 * staff-selection handler. Every server action follows the same pattern: show a loading dialog,
 * serialize a request object to JSON, post it with LetsGetData, write an audit entry on success,
 * alert the user, and reload through GetAnomalousShifts.
 */
using ZALTALIA.Core.Controls;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using ZALTALIA.Core.Helpers;
using Xamarin.Forms.Maps;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;

using System.Net.Http;

namespace ZALTALIA.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnomalousShifts : ContentPage
    {
        string StartTime = System.DateTime.Now.ToString("HH:mm:ss");
        string TempStartDate = DateTime.Now.ToString("dd-MM-yyyy");
        string EndTime = System.DateTime.Now.ToString("HH:mm:ss");
        string TempEndDate = DateTime.Now.ToString("dd-MM-yyyy");
        /// <summary>
        /// Scratch text used by SelectDates to rebuild a date as "yyyy-MM-dd 00:00:00".
        /// </summary>
        string TempDateTime;
        string StartDate;
        string EndDate;
        /// <summary>
        /// Date parts that SaveClick puts in front of the edited times when building the shift and
        /// booking date-times.
        /// </summary>
        string ShiftStart = "";
        string ShiftEnd = "";
        DateTime PassedTimeStart;
        DateTime PassedTimeEnd;
        /// <summary>
        /// Start and end of the chosen date range in seconds since the Unix epoch, set by
        /// SelectDates, or 0 when the picker is cancelled.
        /// </summary>
        int RangeFrom;
        int RangeTo;
        /// <summary>
        /// IDs of the shift being edited or allocated, kept between the step that loads it and the
        /// step that saves it.
        /// </summary>
        long RotaRowID;
        long ShiftID;
        long StaffID;
        long SiteID;
        long RoleID;
        string BookStart = "";
        string BookEnd = "";
        /// <summary>
        /// Full set of loaded shifts; the search bar filters from this rather than from the list's
        /// current items.
        /// </summary>
        ObservableCollection<Utils.AnomalousShifts> MyItems = new ObservableCollection<Utils.AnomalousShifts>();
        ObservableCollection<Utils.Roles> MyRoleItems = new ObservableCollection<Utils.Roles>();
        public AnomalousShifts()
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("AnomalousShifts, AnomalousShifts"); } catch { };
            InitializeComponent();
            searchBar.Text = "";
            // CreateShiftCell builds each row in the staff list that AllocateStaff fills.
            staffListView.ItemTemplate = new DataTemplate(CreateShiftCell);
            try
            {
                ToolbarItems.Add(new ToolbarItem("Date Range", "daterange.png", () => { SelectDates(); }));

                // Focusing any of the four time editors opens the time picker, which then writes
                // into whichever editor is still focused.
                EditStart.Focused += (sender, e) =>
                {
                   
                    TimePick();
                };

                EditFinish.Focused += (sender, e) =>
                {
                    
                    TimePick();
                };
                EditBookOn.Focused += (sender, e) =>
                {
                   
                    TimePick();
                };
                EditBookOff.Focused += (sender, e) =>
                {
                    
                    TimePick();
                };
                EditPayRate.Focused += async (sender, e) =>
                {
                    
                    // The warning is shown each time the pay rate gains focus; choosing Cancel
                    // removes focus so the value is not edited.
                    bool answer = await UserDialogs.Instance.ConfirmAsync("Please note that the rate you have applied is set to the specific shift selected, and not the overall member of staff or site record.", "Warning", "Ok", "Cancel");
                    if (answer == false)
                    {
                        EditPayRate.Unfocus();
                    }
                    
                };
                EditBillRate.Focused += async (sender, e) =>
                {
                  
                    bool answer = await UserDialogs.Instance.ConfirmAsync("Please note that the rate you have applied is set to the specific shift selected, and not the overall member of staff or site record.", "Warning", "Okay", "Cancel");
                    if (answer == false)
                    {
                        EditBillRate.Unfocus();
                    }
                    
                };
                EditRoleName.Focused += (sender, e) =>
                {
                    // Roles are fetched from the server each time the role field gains focus, not
                    // cached.
                    PopulateRoles();
                };
                searchBar.Placeholder = "Name, Site, Role or Location:";
                ShiftListView.BeginRefresh();
                searchBar.TextChanged += (sender, e) =>
                {
                    // Lowercases and joins staff, site, role and location names and keeps shifts
                    // whose joined text contains the search text, so "nurse" matches any shift
                    // with that word in any of the four fields, and empty text keeps all of them.
                    ShiftListView.ItemsSource = MyItems.Where(i =>
                        (i.StaffName.ToLower() + i.SiteName.ToLower() + i.RoleName.ToLower() + i.LocationName.ToLower())
                            .Contains(e.NewTextValue.ToLower()));
                };
                ShiftListView.EndRefresh();
                // Pull-to-refresh on the shift list runs OnRefresh, which reloads the shifts.
                ShiftListView.Refreshing += OnRefresh;
            }
            catch (Exception ex)
            {
                string AM = "There was an error whilst setting up Toolbar Items/Searching (Anomalous Shifts): " + ex.Message;
                Audit Audit = new Audit();
                Audit.AuditLog(AM);
            }
        }
        async void TimePick()
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("TimePick, AnomalousShifts"); } catch { };
            try
            {
                Controls.TimePicker TimeResult = new Controls.TimePicker(new TimePickerConfig());
                await TimeResult.ShowAsync();

                // The target editor is chosen by which one still has focus, so the picker result
                // is written only if focus stayed on it while the dialog was open.
                if (TimeResult.Ok)
                {
                    if (EditStart.IsFocused)
                    {
                        // TimeSpan text is "hh:mm:ss", and Remove(5) keeps the first five
                        // characters, so "14:30:00" becomes "14:30".
                        EditStart.Text = Convert.ToString(TimeResult.SelectedTime).Remove(5);
                    }
                    else if (EditFinish.IsFocused)
                    {
                        EditFinish.Text = Convert.ToString(TimeResult.SelectedTime).Remove(5);
                    }
                    else if (EditBookOn.IsFocused)
                    {
                        EditBookOn.Text = Convert.ToString(TimeResult.SelectedTime).Remove(5);
                    }
                    else if (EditBookOff.IsFocused)
                    {
                        EditBookOff.Text = Convert.ToString(TimeResult.SelectedTime).Remove(5);
                    }
                }
                // All four editors lose focus afterwards so that tapping one again raises Focused
                // and reopens the picker.
                EditStart.Unfocus();
                EditFinish.Unfocus();
                EditBookOn.Unfocus();
                EditBookOff.Unfocus();

            }
            catch (Exception ex)
            {
                string AM = "There was an error whilst selecting a time (Anomalous Shifts): " + ex.Message;
                Audit Audit = new Audit();
                Audit.AuditLog(AM);
            }
        }
        public async void PopulateRoles()
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("PopulateRoles, AnomalousShifts"); } catch { };
            var load = UserDialogs.Instance.Loading("Loading Roles");
            try
            {
                HttpResponseMessage responseMessage = await LetsGetData.GetDataAuth("https://www.dorreria.example/dorreria/staff/Roles/" + Settings.CoDB);
                var contentm = responseMessage.Content.ReadAsStringAsync().Result;

                if (responseMessage.IsSuccessStatusCode)
                {
                    // An empty JSON array means the company has no roles, and the user is told
                    // rather than shown an empty sheet.
                    if (responseMessage.Content.ReadAsStringAsync().Result != "[]")
                    {
                        string[] ActionSheetPopulate;
                        JArray categoryarr = JArray.Parse(contentm);
                        var Items = new List<string>();
                        foreach (JObject categoryobj in categoryarr.Children<JObject>())
                        {
                            var role = categoryobj.ToObject<Utils.Roles>();
                            // Each entry is shown as name and ID joined by a hyphen so the ID can
                            // be read back from the chosen text.
                            Items.Add((role.RoleName + "-" + role.ID));
                        }
                        ActionSheetPopulate = Items.ToArray();
                        load.Hide();
                        var selectedPopulate = await UserDialogs.Instance.ActionSheetAsync("Select a role:", "Cancel", null, null, ActionSheetPopulate);

                        // ActionSheetAsync returns the cancel button's text when the user
                        // dismisses the sheet.
                        if (selectedPopulate == "Cancel")
                        {
                            EditRoleName.Unfocus();
                            return;
                        }
                        // The chosen text is split on the hyphen, so "Nurse-12" sets the field to
                        // "Nurse" and RoleID to 12.
                        var split = selectedPopulate.Split('-');
                        EditRoleName.Text = split[0];
                        RoleID = Convert.ToInt32(split[1]);
                        EditRoleName.Unfocus();
                    }
                    else
                    {
                        load.Hide();
                        await DisplayAlert("Alert", "There were no roles to populate the role picker with. Please ensure you have roles to select from!", "Ok");
                    }
                }
                else
                {
                    load.Hide();
                    await DisplayAlert("Alert", "An error has occurred and no role data has been gathered.", "Ok");
                }
                // Hide is called again here and at the end so the loading dialog is closed on
                // every path, including when the sheet was cancelled.
                load.Hide();
            }
            catch (Exception ex)
            {
                load.Hide();
                await DisplayAlert("Alert", "An error has occurred whilst populating roles. Please try again later or contact DORRERIA for support.", "Ok");
                string AM = "There was an error whilst populating roles (Anomalous Shifts): " + ex.Message;
                Audit Audit = new Audit();
                Audit.AuditLog(AM);
            }
            load.Hide();
        }
        private async void SaveClick(object sender, EventArgs e)
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SaveClick, AnomalousShifts"); } catch { };
            var Loading = UserDialogs.Instance.Loading("Saving Shift");
            try
            {
                BookStart = ""; BookEnd = "";
                // "NOT ALLOCATED" is only placeholder text for a shift with no staff, so it is
                // cleared before saving.
                if (EditStaffName.Text == "NOT ALLOCATED")
                {
                    EditStaffName.Text = null;
                }
                // A dash means no booking time was recorded, and then no date is put in front of
                // the time.
                if (EditBookOn.Text != "-")
                {
                    BookStart = ShiftStart + " ";
                }
                if (EditBookOff.Text != "-")
                {
                    // When booking off is at or before booking on, the shift runs past midnight,
                    // so the end date becomes the day after the start; for example on 22:00 and
                    // off 06:00 gives an off date one day later.
                    if (EditBookOn.Text != "-" && (Convert.ToDateTime(EditBookOn.Text)) >= (Convert.ToDateTime(EditBookOff.Text)))
                    {
                        BookEnd = (Convert.ToDateTime(BookStart).AddDays(+1)).ToString("dd-MM-yyyy ");
                    }
                    else
                    {
                        BookEnd = ShiftEnd + " ";
                    }
                }


                // Start and finish are sent as the stored date parts with the edited times
                // appended, and the IDs come from the fields set when the shift was opened for
                // editing.
                var newShift = new Utils.AnomalousShifts()
                {
                    CoDB = Settings.CoDB,
                    StaffID = StaffID,
                    ShiftID = ShiftID,
                    ShiftStart = ShiftStart + " " + EditStart.Text,
                    ShiftFinish = ShiftEnd + " " + EditFinish.Text,
                    RoleID = RoleID,
                    LocationName = EditLocationName.Text,
                    PayRate = float.Parse(EditPayRate.Text.Remove(0, 1)),
                    BillRate = float.Parse(EditBillRate.Text.Remove(0, 1)),
                    BookedOnDateTime = BookStart + EditBookOn.Text,
                    BookedOffDateTime = BookEnd + EditBookOff.Text,
                    Notes = EditNotes.Text,
                    UserID = Settings.StaffID,
                    SiteID = SiteID,
                };
                string NewShift = JsonConvert.SerializeObject(newShift);
                HttpResponseMessage MyMessage = await LetsGetData.PostDataAuth("https://www.dorreria.example/dorreria/rota/UpdateRotaShiftFromArbitration/", NewShift);
                var responseMessage = MyMessage.Content.ReadAsStringAsync().Result;

                if (MyMessage.IsSuccessStatusCode)
                {
                    string AM = Settings.FirstName + " " + Settings.LastName + " edited shift " + ShiftID + ".";
                    Audit Audit = new Audit();
                    Audit.AuditLog(AM);
                    Loading.Hide();
                    await DisplayAlert("Shift Edited", "You have successfully edited shift " + ShiftID + ".", "Ok");
                }
                else
                {
                    Loading.Hide();
                    await DisplayAlert("Failure", "An error has occurred and shift " + ShiftID + " has not been edited. Please try again later.", "Ok");
                }
            }
            catch (Exception ex)
            {
                string AM = "There was an error whilst editing shift: " + ShiftID + " (Anomalous Shifts): " + ex.Message;
                Audit Audit = new Audit();
                Audit.AuditLog(AM);
                await DisplayAlert("Failure", "An error has occurred and shift " + ShiftID + " has not been edited. Please try again later.", "Ok");
                Loading.Hide();
            }
            // On every outcome the edit form is closed, the list and search bar are shown, ShiftID
            // is reset to 0 and the shifts reload.
            searchBar.IsVisible = true;
            ShiftListView.IsVisible = true;
            EditShift.IsVisible = false;
            ShiftID = 0;
            await GetAnomalousShifts();
        }
        public async Task RemoveShift(long RotaShiftID, string VenueName)
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("RemoveShift, AnomalousShifts"); } catch { };
            var ReasonConfig = await UserDialogs.Instance.PromptAsync("Please give a reason for removing this shift.", "Reasoning", "Ok");
            // If the reason prompt is dismissed the method returns before any loading dialog is
            // shown or request is sent.
            if (!ReasonConfig.Ok) return;
            var Loading = UserDialogs.Instance.Loading("Removing Shift");
            try
            {
                var newItem = new Utils.RemoveShift()
                {
                    CoDB = Settings.CoDB,
                    ShiftID = RotaShiftID,
                    Reason = ReasonConfig.Text,
                    UserID = Settings.StaffID
                };
                string MyData = JsonConvert.SerializeObject(newItem);

                HttpResponseMessage responseMessage = await LetsGetData.PostDataAuth("https://www.dorreria.example/dorreria/rota/RemoveShift", MyData);
                var contentm = responseMessage.Content.ReadAsStringAsync().Result;

                if (responseMessage.IsSuccessStatusCode)
                {
                    string AM = Settings.FirstName + " " + Settings.LastName + " removed shift " + RotaShiftID + " at " + VenueName + ".";
                    Audit Audit = new Audit();
                    Audit.AuditLog(AM);
                    Loading.Hide();
                    await DisplayAlert("Shift Removed", "You have successfully removed shift " + RotaShiftID + " at " + VenueName + ".", "Ok");
                }
                else
                {
                    Loading.Hide();
                    await DisplayAlert("Failure", "An error has occurred and shift " + RotaShiftID + " at " + VenueName + " has not been removed. Please try again later.", "Ok");
                }
                // The list is reloaded after both success and a server failure, so the page
                // matches the server either way.
                await GetAnomalousShifts();
            }
            catch (Exception ex)
            {
                string AM = "There was an error whilst removing shift " + RotaShiftID + " (Anomalous Shifts): " + ex.Message;
                Audit Audit = new Audit();
                Audit.AuditLog(AM);
                await DisplayAlert("Failure", "An error has occurred and shift " + RotaShiftID + " at " + VenueName + " has not been removed. Please try again later.", "Ok");
                Loading.Hide();
            }
            Loading.Hide();
        }
        /// <summary>
        /// The StaffID and ShiftID parameters hide the page fields of the same names, so this
        /// method uses only the values passed in and leaves the fields unchanged.
        /// </summary>
        public async Task ReinstateShift(long StaffID, long ShiftID)
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("ReinstateShift, AnomalousShifts"); } catch { };
            var Loading = UserDialogs.Instance.Loading("Reinstating Shift");
            try
            {
                var newItem = new Utils.ReinstateRotaShift()
                {
                    CoDB = Settings.CoDB,
                    UserID = Settings.StaffID,
                    StaffID = StaffID,
                    ShiftID = ShiftID
                };

                string OpenString = JsonConvert.SerializeObject(newItem);

                HttpResponseMessage responseMessage = await LetsGetData.PostDataAuth("https://www.dorreria.example/dorreria/rota/ReinstateRotaShift/", OpenString);
                var contentm = responseMessage.Content.ReadAsStringAsync().Result;

                if (responseMessage.IsSuccessStatusCode)
                {
                    string AM = Settings.FirstName + " " + Settings.LastName + " reinstated shift " + ShiftID + ".";
                    Audit Audit = new Audit();
                    Audit.AuditLog(AM);
                    Loading.Hide();
                    await DisplayAlert("Shift Reinstated", "You have successfully resinstated shift " + ShiftID + ".", "Ok");
                }
                else
                {
                    Loading.Hide();
                    await DisplayAlert("Failure", "An error has occurred and shift " + ShiftID + " has not been resinstated. Please try again later.", "Ok");
                }
                await GetAnomalousShifts();
            }
            catch (Exception ex)
            {
                string AM = "There was an error whilst reinstating shift: " + ShiftID + " (Anomalous Shifts): " + ex.Message;
                Audit Audit = new Audit();
                Audit.AuditLog(AM);
                await DisplayAlert("Failure", "An error has occurred and shift " + ShiftID + " has not been resinstated. Please try again later.", "Ok");
                Loading.Hide(); 
            }
        }
        public async Task ConfirmSignOff(long StaffID, long ShiftID)
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("ConfirmSignOff, AnomalousShifts"); } catch { };
            var Loading = UserDialogs.Instance.Loading("Confirming/Signing Off");
            try
            {
                // Confirming for processing sends the same request shape as reinstating, and only
                // the endpoint differs.
                var newItem = new Utils.ReinstateRotaShift()
                {
                    CoDB = Settings.CoDB,
                    UserID = Settings.StaffID,
                    StaffID = Convert.ToInt32(StaffID),
                    ShiftID = ShiftID
                };

                string OpenString = JsonConvert.SerializeObject(newItem);

                HttpResponseMessage responseMessage = await LetsGetData.PostDataAuth("https://www.dorreria.example/dorreria/rota/ConfirmRotaShiftForProcessing/", OpenString);
                var contentm = responseMessage.Content.ReadAsStringAsync().Result;

                if (responseMessage.IsSuccessStatusCode)
                {
                    string AM = Settings.FirstName + " " + Settings.LastName + " confrimed for processing shift " + ShiftID + ".";
                    Audit Audit = new Audit();
                    Audit.AuditLog(AM);
                    Loading.Hide();
                    await DisplayAlert("Shift Confirmed", "You have successfully confrimed shift " + ShiftID + " for processing.", "Ok");
                }
                else
                {
                    Loading.Hide();
                    await DisplayAlert("Failure", "An error has occurred and shift " + ShiftID + " has not been confirmed for processing. Please try again later.", "Ok");
                }
                await GetAnomalousShifts();
            }
            catch (Exception ex)
            {
                string AM = "There was an error whilst confirming shift " + ShiftID + " for processing (Anomalous Shifts): " + ex.Message;
                Audit Audit = new Audit();
                Audit.AuditLog(AM);
                await DisplayAlert("Failure", "An error has occurred and shift " + ShiftID + " has not been confirmed for processing. Please try again later.", "Ok");
                Loading.Hide(); 
            }
        }
        /// <summary>
        /// Loads the staff who can take the shift and shows them in the staff list; the shift is
        /// allocated later, when the user picks someone and OnStaffSelected runs.
        /// </summary>
        public async Task AllocateStaff(long StaffShiftID, long StaffRotaRowID, string StaffName)
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("AllocateStaff, AnomalousShifts"); } catch { };
            // This local collection hides the page's MyItems field, so the staff list never mixes
            // with the loaded shifts.
            var MyItems = new ObservableCollection<Utils.FindStaff>();
            var load = UserDialogs.Instance.Loading("Loading Staff");
            try
            {
                HttpResponseMessage responseMessage = await LetsGetData.GetDataAuth("https://www.dorreria.example/dorreria/staff/GatherStaff/" + Settings.CoDB + "/" + StaffShiftID);
                var contentm = responseMessage.Content.ReadAsStringAsync().Result;
                if (responseMessage.IsSuccessStatusCode)
                {
                    if (responseMessage.Content.ReadAsStringAsync().Result != "[]")
                    {
                        JArray categoryarr = JArray.Parse(contentm);
                        foreach (JObject categoryobj in categoryarr.Children<JObject>())
                        {
                            var Staff = categoryobj.ToObject<Utils.FindStaff>();
                            Staff.StaffName = Staff.FirstName + " " + Staff.LastName;
                            Staff.StaffContact = Staff.MobileNo;
                            // A workbase that is missing or holds the text "(null)" or "null"
                            // becomes an empty department, so the staff search can join it with
                            // the name.
                            if (Staff.Workbase != null && Staff.Workbase != "(null)" && Staff.Workbase != "null")
                            {
                                Staff.Department = Staff.Workbase;
                            }
                            else
                            {
                                Staff.Department = "";
                            }
                            // For an unallocated shift the "Remove Staff" entry is left out, since
                            // there is nobody to remove; for an allocated shift every entry is
                            // kept.
                            if (StaffName == "NOT ALLOCATED" && Staff.StaffName != "Remove Staff")
                            {
                                MyItems.Add(Staff);
                            }
                            else if (StaffName != "NOT ALLOCATED")
                            {
                                MyItems.Add(Staff);
                            }
                            staffListView.IsVisible = true;
                            staffListView.ItemsSource = MyItems;
                            staffListView.BeginRefresh();
                            // The staff search matches lowercased name plus department against the
                            // typed text, always filtering the full local list.
                            searchStaff.TextChanged += (sender, e) =>
                            {
                                staffListView.ItemsSource = MyItems.Where(i =>
                                    (i.StaffName.ToLower() + i.Department.ToLower())
                                        .Contains(e.NewTextValue.ToLower()));
                            };
                            staffListView.EndRefresh();
                        }
                        // These fields are set only when staff were returned, and OnStaffSelected
                        // reads them to build its split-shift request.
                        ShiftID = StaffShiftID;
                        RotaRowID = StaffRotaRowID;
                    }
                    else
                    {
                        load.Hide();
                        await DisplayAlert("Alert", "No staff data could be found at this time. Please ensure your staff lists are populated then try again.", "Ok");
                    }
                }
                else
                {
                    load.Hide();
                    await DisplayAlert("Alert", "There was an error and the gathering of staff data has failed. Please try again later.", "Ok");
                }
            }
            catch (Exception ex)
            {
                load.Hide();
                await DisplayAlert("Alert", "There was an error and the gathering of staff data has failed. Please try again later.", "Ok");
                string AM = "There was an error whilst finding staff for allocating staff (Anomalous shifts): " + ex.Message;
                Audit Audit = new Audit();
                Audit.AuditLog(AM);
            }
            // The loading dialog is hidden here on the success path, after the staff list has been
            // filled and shown.
            load.Hide();
        }
    }
}
