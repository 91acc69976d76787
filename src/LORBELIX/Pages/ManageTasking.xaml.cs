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
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManageTasking : ContentPage
    {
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

        private async void ShowAddMenu()
        {
            var action = await UserDialogs.Instance.ActionSheetAsync("Add:", "Cancel", null, null, new[] { "Task Group", "Task Definition" });
            switch (action)
            {
                case "Cancel":
                    return;
                case "Task Group":
                    TaskGroupGridTitle.Text = "Add Task Group";
                    TaskGroupGrid.Opacity = 0;
                    TaskGroupGrid.IsVisible = true;
                    await TaskGroupGrid.FadeTo(1, 250);
                    CreateTaskGrid.IsVisible = false;
                    break;
                case "Task Definition":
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
                    reccurenceType.SelectedIndex = -1;
                    OversightUser.SelectedIndex = -1;
                    SiteToChargePicker.Text = "";
                    TaskEnabled = false;
                    StaffAlertCDM = false;
                    FailureAlertCDM = false;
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
            ViewTasksGrid.IsVisible = false;
            search.IsVisible = false;
        }

        void OnSearchableItemsTextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            SearchableListView.ItemsSource = MyItems.Where(i => e.NewTextValue != null &&  (i.Item.ToLower() + i.ID.ToString()).Contains(e.NewTextValue.ToLower()));
        }
        bool MatchesSiteSearch(FindVenue i)
        {
            if (SearchSiteItems.Text != null)
            {
                return (i.VenueName.ToLower() + i.Department.ToLower() + i.AreaManager.ToLower() + i.VenueID.ToString()).Contains(SearchSiteItems.Text.ToLower());
            }

            return false;
        }
        void OnSiteSearchTextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            SiteListView.ItemsSource = MySites.Where(i => e.NewTextValue != null && (i.VenueName.ToLower() + i.Department.ToLower() + i.AreaManager.ToLower() + i.VenueID.ToString()).Contains(e.NewTextValue.ToLower()));
        }
        bool MatchesSiteSearchOnSelect(FindVenue i)
        {
            if (SearchSiteItems.Text != null)
            {
                return (i.VenueName.ToLower() + i.Department.ToLower() + i.AreaManager.ToLower() + i.VenueID.ToString()).Contains(SearchSiteItems.Text.ToLower());
            }

            return false;
        }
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
