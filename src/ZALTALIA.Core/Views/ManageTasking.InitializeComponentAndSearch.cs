/*
 * Defines the task management page's on-screen controls, the add menu that opens either the task
 * group form or the task definition form, and the text filters for the item and site lists.
 * InitializeComponent loads the XAML and must run before any field below is read. ShowAddMenu
 * clears shared page state such as TaskID, TaskGroupID, the pin values and the alert flags. It
 * fades in one form and then hides the task list and search bar. The search handlers and match
 * helpers lower-case a joined string of each record's fields and test whether it contains the
 * typed text.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ZALTALIA.Core.Helpers;
using Newtonsoft.Json;
using Syncfusion.Licensing;
using Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Net.Mobile.Forms;
using ZXing.QrCode;
using ZXing.Common;

namespace ZALTALIA.Core
{
    public partial class ManageTasking : ContentPage
    {
        /// <summary>
        /// Each field below is bound in InitializeComponent to the XAML element of the same name
        /// and stays null until that method has run.
        /// </summary>
        private global::Xamarin.Forms.SearchBar search;
        
        private global::Xamarin.Forms.ListView ViewTasksGrid;
        
        private global::Xamarin.Forms.Frame CreateTaskGrid;
        
        private global::Xamarin.Forms.Label CreateTaskTitle;
        
        private global::Xamarin.Forms.Button SelectTaskGroup;
        
        private global::Xamarin.Forms.Label MainLabel;
        
        private global::Xamarin.Forms.Picker OversightUser;
        
        private global::Plugin.Iconize.IconButton TaskEnabledButton;
        
        private global::Xamarin.Forms.Entry description;
        
        private global::Xamarin.Forms.Picker reccurenceType;
        
        private global::Xamarin.Forms.Label FrequencyLabel;
        
        private global::Xamarin.Forms.Label ResponseText;
        
        private global::Xamarin.Forms.Label TextText;
        
        private global::Xamarin.Forms.Switch TextSwitch;
        
        private global::Xamarin.Forms.Label TimeDateText;
        
        private global::Xamarin.Forms.Switch TimeDateSwitch;
        
        private global::Xamarin.Forms.Label PhotoText;
        
        private global::Xamarin.Forms.Switch PhotoSwitch;
        
        private global::Xamarin.Forms.Label NumericText;
        
        private global::Xamarin.Forms.Switch NumericSwitch;
        
        private global::Xamarin.Forms.Label CurrencyText;
        
        private global::Xamarin.Forms.Switch CurrencySwitch;
        
        private global::Xamarin.Forms.Label FileUploadText;
        
        private global::Xamarin.Forms.Switch FileUploadSwitch;
        
        private global::Xamarin.Forms.Label IncidentFormText;
        
        private global::Xamarin.Forms.Switch IncidentFormSwitch;
        
        private global::Xamarin.Forms.Picker LinkedOccurrenceForm;
        
        private global::Xamarin.Forms.Label AlertsText;
        
        private global::Xamarin.Forms.Entry AlertStaffMins;
        
        private global::Xamarin.Forms.Entry AlertStaffHours;
        
        private global::Xamarin.Forms.Entry AlertStaffDays;
        
        private global::Xamarin.Forms.Label AlertStaffMemberOfTaskVia;
        
        private global::Plugin.Iconize.IconButton StaffAlertCDMButton;
        
        private global::Plugin.Iconize.IconButton StaffAlertEmailButton;
        
        private global::Plugin.Iconize.IconButton StaffSearch;
        
        private global::Xamarin.Forms.Entry AlertMobNo;
        
        private global::Xamarin.Forms.Entry AlertEmail;
        
        private global::Xamarin.Forms.Entry FailAlertStaffMins;
        
        private global::Xamarin.Forms.Entry FailAlertStaffHours;
        
        private global::Xamarin.Forms.Entry FailAlertStaffDays;
        
        private global::Plugin.Iconize.IconButton FailureAlertCDMButton;
        
        private global::Plugin.Iconize.IconButton FailureAlertEmailButton;
        
        private global::Xamarin.Forms.Label GPSText;
        
        private global::Plugin.Iconize.IconButton EnforceGpsButton;
        
        private global::Plugin.Iconize.IconButton DropPinButton;
        
        private ZALTALIA.Core.CustomMap myMap;
        
        private global::Xamarin.Forms.Label PinLat;
        
        private global::Xamarin.Forms.Label PinRange;
        
        private global::Xamarin.Forms.Label PinLong;
        
        private global::Xamarin.Forms.Label PinAlt;
        
        private global::Xamarin.Forms.Label BillingText;
        
        private global::Xamarin.Forms.Entry SiteToChargePicker;
        
        private global::Xamarin.Forms.Entry ChargePerSite;
        
        private global::Xamarin.Forms.Frame TaskGroupGrid;
        
        private global::Xamarin.Forms.Label TaskGroupGridTitle;
        
        private global::Xamarin.Forms.Entry groupName;
        
        private global::Xamarin.Forms.Picker groupType;
        
        private global::Xamarin.Forms.Entry CopyIncidentEmail;
        
        private global::Xamarin.Forms.Entry CopyIncidentMobile;
        
        private global::Xamarin.Forms.Button SelectSite;
        
        private global::Xamarin.Forms.ListView SelectedSitesListView;
        
        private global::Xamarin.Forms.Frame SiteView;
        
        private global::Xamarin.Forms.Label SiteSelection;
        
        private global::Xamarin.Forms.SearchBar SearchSiteItems;
        
        private global::Xamarin.Forms.ListView SiteListView;
        
        private global::Xamarin.Forms.Frame SearchableView;
        
        private global::Xamarin.Forms.Label SearchableSelection;
        
        private global::Xamarin.Forms.SearchBar SearchPickableItems;
        
        private global::Plugin.Iconize.IconButton SearchableViewClose;
        
        private global::Xamarin.Forms.ListView SearchableListView;
        
        private global::Xamarin.Forms.Frame MapFrame;
        
        private ZALTALIA.Core.CustomMap pinDropMap;
        
        private global::Xamarin.Forms.Image PinOverlay;
        
        private global::Xamarin.Forms.Entry AltitudeEntry;
        
        private global::Xamarin.Forms.Entry RangeEntry;

        /// <summary>
        /// LoadFromXaml has to come first, because each FindByName call looks its name up in the
        /// element tree that call builds.
        /// </summary>
        private void InitializeComponent()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ManageTasking));
            search = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.SearchBar>(this, "search");
            ViewTasksGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "ViewTasksGrid");
            CreateTaskGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "CreateTaskGrid");
            CreateTaskTitle = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "CreateTaskTitle");
            SelectTaskGroup = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "SelectTaskGroup");
            MainLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "MainLabel");
            OversightUser = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Picker>(this, "OversightUser");
            TaskEnabledButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Plugin.Iconize.IconButton>(this, "TaskEnabledButton");
            description = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "description");
            reccurenceType = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Picker>(this, "reccurenceType");
            FrequencyLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "FrequencyLabel");
            ResponseText = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "ResponseText");
            TextText = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "TextText");
            TextSwitch = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Switch>(this, "TextSwitch");
            TimeDateText = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "TimeDateText");
            TimeDateSwitch = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Switch>(this, "TimeDateSwitch");
            PhotoText = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "PhotoText");
            PhotoSwitch = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Switch>(this, "PhotoSwitch");
            NumericText = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "NumericText");
            NumericSwitch = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Switch>(this, "NumericSwitch");
            CurrencyText = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "CurrencyText");
            CurrencySwitch = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Switch>(this, "CurrencySwitch");
            FileUploadText = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "FileUploadText");
            FileUploadSwitch = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Switch>(this, "FileUploadSwitch");
            IncidentFormText = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "IncidentFormText");
            IncidentFormSwitch = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Switch>(this, "IncidentFormSwitch");
            LinkedOccurrenceForm = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Picker>(this, "LinkedOccurrenceForm");
            AlertsText = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "AlertsText");
            AlertStaffMins = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "AlertStaffMins");
            AlertStaffHours = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "AlertStaffHours");
            AlertStaffDays = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "AlertStaffDays");
            AlertStaffMemberOfTaskVia = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "AlertStaffMemberOfTaskVia");
            StaffAlertCDMButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Plugin.Iconize.IconButton>(this, "StaffAlertCDMButton");
            StaffAlertEmailButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Plugin.Iconize.IconButton>(this, "StaffAlertEmailButton");
            StaffSearch = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Plugin.Iconize.IconButton>(this, "StaffSearch");
            AlertMobNo = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "AlertMobNo");
            AlertEmail = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "AlertEmail");
            FailAlertStaffMins = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "FailAlertStaffMins");
            FailAlertStaffHours = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "FailAlertStaffHours");
            FailAlertStaffDays = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "FailAlertStaffDays");
            FailureAlertCDMButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Plugin.Iconize.IconButton>(this, "FailureAlertCDMButton");
            FailureAlertEmailButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Plugin.Iconize.IconButton>(this, "FailureAlertEmailButton");
            GPSText = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "GPSText");
            EnforceGpsButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Plugin.Iconize.IconButton>(this, "EnforceGpsButton");
            DropPinButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Plugin.Iconize.IconButton>(this, "DropPinButton");
            myMap = global::Xamarin.Forms.NameScopeExtensions.FindByName<ZALTALIA.Core.CustomMap>(this, "myMap");
            PinLat = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "PinLat");
            PinRange = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "PinRange");
            PinLong = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "PinLong");
            PinAlt = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "PinAlt");
            BillingText = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "BillingText");
            SiteToChargePicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "SiteToChargePicker");
            ChargePerSite = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "ChargePerSite");
            TaskGroupGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "TaskGroupGrid");
            TaskGroupGridTitle = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "TaskGroupGridTitle");
            groupName = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "groupName");
            groupType = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Picker>(this, "groupType");
            CopyIncidentEmail = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "CopyIncidentEmail");
            CopyIncidentMobile = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "CopyIncidentMobile");
            SelectSite = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "SelectSite");
            SelectedSitesListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "SelectedSitesListView");
            SiteView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "SiteView");
            SiteSelection = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "SiteSelection");
            SearchSiteItems = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.SearchBar>(this, "SearchSiteItems");
            SiteListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "SiteListView");
            SearchableView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "SearchableView");
            SearchableSelection = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "SearchableSelection");
            SearchPickableItems = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.SearchBar>(this, "SearchPickableItems");
            SearchableViewClose = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Plugin.Iconize.IconButton>(this, "SearchableViewClose");
            SearchableListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "SearchableListView");
            MapFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "MapFrame");
            pinDropMap = global::Xamarin.Forms.NameScopeExtensions.FindByName<ZALTALIA.Core.CustomMap>(this, "pinDropMap");
            PinOverlay = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "PinOverlay");
            AltitudeEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "AltitudeEntry");
            RangeEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "RangeEntry");
        }

        /// <summary>
        /// The action sheet returns the chosen label as a string, and the switch compares it
        /// against the literal option texts, so renaming an option means changing both places.
        /// </summary>
        private async void ShowAddMenu()
        {
            var action = await UserDialogs.Instance.ActionSheetAsync("Add:", "Cancel", null, null, new[] { "Task Group", "Task Definition" });
            switch (action)
            {
                // Cancel returns before the final two lines, so the task list and search bar stay
                // visible; any other unmatched string skips both cases but still reaches them.
                case "Cancel":
                    return;
                case "Task Group":
                    TaskGroupGridTitle.Text = "Add Task Group";
                    TaskGroupID = 0;
                    // Setting opacity to 0 before showing the frame makes FadeTo animate it in
                    // from transparent. The other form is hidden only once the 250 ms fade has
                    // finished.
                    TaskGroupGrid.Opacity = 0;
                    TaskGroupGrid.IsVisible = true;
                    await TaskGroupGrid.FadeTo(1, 250);
                    CreateTaskGrid.IsVisible = false;
                    break;
                case "Task Definition":
                    // Cleared before the picker indexes are reset further down.
                    IgnoreIndexChanges = false;
                    SelectTaskGroup.Text = "Select Task Group";
                    CreateTaskTitle.Text = "Create Task";
                    TaskID = 0;
                    description.Text = "";
                    SelectedTaskGroup = "";
                    TaskGroupID = 0;
                    AlertMobNo.Text = "";
                    AlertEmail.Text = "";
                    PinLatitude = 0;
                    PinLongitude = 0;
                    PinRadius = 0;
                    ChargePerSite.Text = "";
                    OversightStaffID = 0;
                    // An index of -1 leaves the picker with no selected item.
                    reccurenceType.SelectedIndex = -1;
                    OversightUser.SelectedIndex = -1;
                    SiteToChargePicker.Text = "";
                    TaskEnabled = false;
                    StaffAlertCDM = false;
                    FailureAlertCDM = false;
                    // This chained assignment sets all three flags to false, together with the
                    // flags set on the lines just above it.
                    EnforceGPS = StaffAlertEmail = FailureAlertEmail = false;
                    PinAltitude = 0;
                    // Each of the six toggle buttons gets the unticked glyph from Tick(false), so
                    // their captions match the flags just set to false.
                    TaskEnabledButton.Text = StaffAlertCDMButton.Text = StaffAlertEmailButton.Text = FailureAlertCDMButton.Text = FailureAlertEmailButton.Text = EnforceGpsButton.Text = Tick(false);
                    AlertStaffMins.Text = "";
                    AlertStaffHours.Text = "";
                    AlertStaffDays.Text = "";
                    FailAlertStaffMins.Text = "";
                    FailAlertStaffHours.Text = "";
                    FailAlertStaffDays.Text = "";
                    TextSwitch.IsToggled = false;
                    CurrencySwitch.IsToggled = false;
                    TimeDateSwitch.IsToggled = false;
                    FileUploadSwitch.IsToggled = false;
                    PhotoSwitch.IsToggled = false;
                    NumericSwitch.IsToggled = false;
                    IncidentFormSwitch.IsToggled = false;
                    CreateTaskGrid.Opacity = 0;
                    CreateTaskGrid.IsVisible = true;
                    await CreateTaskGrid.FadeTo(1, 250);
                    TaskGroupGrid.IsVisible = false;
                    break;
            }
            // This runs after either form is opened, so the task list and search bar are hidden
            // whichever option was chosen.
            ViewTasksGrid.IsVisible = false;
            search.IsVisible = false;
        }

        void OnSearchableItemsTextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Null text gives an empty list. The ID is appended without a separator, so an item
            // "Kitchen" with ID 12 becomes "kitchen12", and typing "en1" matches it across the
            // name and the ID. The result is a deferred LINQ query, evaluated when the list view
            // enumerates it.
            SearchableListView.ItemsSource = MyItems.Where(i => e.NewTextValue != null &&  (i.Item.ToLower() + i.ID.ToString()).Contains(e.NewTextValue.ToLower()));
        }
        /// <summary>
        /// Reads the site search bar's current text rather than an event argument, so it can be
        /// called at any time. A null text matches nothing.
        /// </summary>
        bool MatchesSiteSearch(FindVenue i)
        {
            if (SearchSiteItems.Text != null)
            {
                // The four fields are joined with no separator, so VenueName "north", Department
                // "ops", AreaManager "area" and VenueID 7 become "northopsarea7". A search for
                // "hops" then matches across the first two fields.
                return (i.VenueName.ToLower() + i.Department.ToLower() + i.AreaManager.ToLower() + i.VenueID.ToString()).Contains(SearchSiteItems.Text.ToLower());
            }

            return false;
        }
        void OnSiteSearchTextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Builds the same joined string as the site match helpers but filters on the event's
            // new text. A null value produces an empty list.
            SiteListView.ItemsSource = MySites.Where(i => e.NewTextValue != null && (i.VenueName.ToLower() + i.Department.ToLower() + i.AreaManager.ToLower() + i.VenueID.ToString()).Contains(e.NewTextValue.ToLower()));
        }
        /// <summary>
        /// Runs the same test as MatchesSiteSearch on the current site search text and returns
        /// false when that text is null.
        /// </summary>
        bool MatchesSiteSearchOnSelect(FindVenue i)
        {
            if (SearchSiteItems.Text != null)
            {
                return (i.VenueName.ToLower() + i.Department.ToLower() + i.AreaManager.ToLower() + i.VenueID.ToString()).Contains(SearchSiteItems.Text.ToLower());
            }

            return false;
        }
        /// <summary>
        /// Also runs the same test as MatchesSiteSearch, so any change to which fields are searched
        /// has to be made in all three helpers and in OnSiteSearchTextChanged.
        /// </summary>
        bool MatchesSiteSearchOnReload(FindVenue i)
        {
            if (SearchSiteItems.Text != null)
            {
                return (i.VenueName.ToLower() + i.Department.ToLower() + i.AreaManager.ToLower() + i.VenueID.ToString()).Contains(SearchSiteItems.Text.ToLower());
            }

            return false;
        }
    }
}
