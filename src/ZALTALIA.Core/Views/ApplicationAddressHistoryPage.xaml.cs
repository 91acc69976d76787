/*
 * Drives the address history form, which has a list of earlier addresses and an editing frame that
 * fades in when a row is tapped or the add button is pressed. The constructor sets the row
 * template, shows or hides the add and save buttons from the edit permission, and then starts
 * LoadApplicationForm without awaiting it. That method waits for the application profile setting,
 * then hides fields, shows them, or marks them required with an asterisk according to the
 * profile's numeric codes. Selecting a row copies that Address into the inputs and stores its
 * LocalID in WhichID. The add button instead prefills the inputs from the current application
 * details or from LastDateSince. Each entry point first reports its name to crash reporting inside
 * an empty catch, and the constructor and both handlers send other exceptions to the audit log.
 */
using System;
using ZALTALIA.Core.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfPicker.XForms;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Utils;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;

using ModernHttpClient;

namespace ZALTALIA.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicationAddressHistoryPage : ContentPage
    {
        /// <summary>
        /// Start date that AddAddressClicked chains a new entry's dates onto; while it holds the
        /// default DateTime value, no dates are prefilled from it.
        /// </summary>
        DateTime LastDateSince;
        /// <summary>
        /// Entries already captured; when this is empty, the add button prefills from the
        /// applicant's current address instead of from LastDateSince.
        /// </summary>
        ObservableCollection<Address> HistoricalAddresses = new ObservableCollection<Address>();
        int LocalID = 1;
        /// <summary>
        /// LocalID of the entry the frame currently shows, set when a row is selected.
        /// </summary>
        int WhichID;
        /// <summary>
        /// These defaults of three years stay in force only if the profile array has no objects;
        /// otherwise the last object's values replace them.
        /// </summary>
        int ReferenceYears = 3;
        int ReferenceYearsDisplay = 3;

        public ApplicationAddressHistoryPage()
        {
            try
            {
                // Wrapped in an empty catch so that a missing or failing crash-reporting service
                // cannot stop the page from being built.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("ApplicationAddressHistoryPage, ApplicationAddressHistoryPage");
            }
            catch
            {

            }
            try
            {
                InitializeComponent();
                // Each list cell is produced by calling the nested bk class's LoadDataTemplate,
                // which builds the three-column row.
                AddressHistoryListView.ItemTemplate = new DataTemplate(new bk().LoadDataTemplate);
                LoadDetails();
                // Only users allowed to edit the application get the add and save buttons; the
                // list itself is set up either way.
                if (Settings.CanEditApplication)
                {
                    AddAddressButton.IsVisible = true;
                    AddressHistorySaveButton.IsVisible = true;
                }
                else
                {
                    AddressHistorySaveButton.IsVisible = false;
                    AddAddressButton.IsVisible = false;
                }
                Title = Settings.CompanyName;
                // Not awaited, so this runs on after the constructor returns and applies its
                // layout changes once the profile is available; anything it throws after its first
                // await is outside this try.
                LoadApplicationForm();
            }
            catch (Exception ex)
            {
                // The exception is logged rather than rethrown, so the page still opens even if
                // some of the setup above did not finish.
                string errorMessage = "There was an error whilst loading (Application Address History Page): " + ex.Message;
                Audit audit = new Audit();
                audit.AuditLog(errorMessage);
            }
        }
        public async void LoadApplicationForm()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("ApplicationAddressHistoryPage, ApplicationAddressHistoryPage");
            }
            catch
            {

            }
            // Polls every 200 ms until the setting is no longer an empty string; there is no
            // timeout, so the rest of this method waits for as long as the setting stays empty.
            while (Settings.ApplicationProfile == "")
            {
                await Task.Delay(200);
            }
            // The setting holds a JSON array. Each object is mapped to ApplicationProfile and
            // applied in turn, so with several objects the later ones add further asterisks and
            // decide the final year counts.
            JArray results = JArray.Parse(Settings.ApplicationProfile);
            foreach (JObject value in results.Children<JObject>())
            {
                var response = value.ToObject<ApplicationProfile>();
                // In these three switches, 0 hides the field's controls, 2 appends an asterisk to
                // its label (for example Residence type becomes Residence type*), and any other
                // value leaves the XAML layout as it is.
                switch (response.AddResidenceType)
                {
                    case 0: //Hide
                        ResidencyTypeLabel.IsVisible = false;
                        ResidenceTypePicker.IsVisible = false;
                        break;
                    case 2: //Mandantory
                        ResidencyTypeLabel.Text = ResidencyTypeLabel.Text + "*";
                        break;
                }
                switch (response.AddResidenceFrom)
                {
                    case 0: //Hide
                        StartDateLabel.IsVisible = false;
                        DateSinceLabel.IsVisible = false;
                        DateSinceInput.IsVisible = false;
                        break;
                    case 2: //Mandantory
                        DateSinceLabel.Text = DateSinceLabel.Text + "*";
                        break;
                }
                switch (response.AddResidenceTo)
                {
                    case 0: //Hide
                        FinishDateLabel.IsVisible = false;
                        DateToLabel.IsVisible = false;
                        DateToInput.IsVisible = false;
                        break;
                    case 2: //Mandantory
                        DateToLabel.Text = DateToLabel.Text + "*";
                        break;
                }
                // Runs after the residence type switch, so cases 1 to 6 show the residence type
                // controls again even when AddResidenceType was 0; only case 0 leaves them hidden.
                // Values outside 0 to 6 change nothing.
                switch (response.AddAddressState)
                {
                    case 0: //Hide fields
                        HouseNameNoLabel.IsVisible = false;
                        HouseNameNoInput.IsVisible = false;
                        AddressOneLabel.IsVisible = false;
                        AddressOneInput.IsVisible = false;
                        AddressTwoLabel.IsVisible = false;
                        AddressTwoInput.IsVisible = false;
                        TownLabel.IsVisible = false;
                        TownInput.IsVisible = false;
                        PostcodeLabel.IsVisible = false;
                        PostcodeInput.IsVisible = false;
                        DistrictLabel.IsVisible = false;
                        DistrictInput.IsVisible = false;
                        CountyLabel.IsVisible = false;
                        CountyPicker.IsVisible = false;
                        CountryLabel.IsVisible = false;
                        CountryPicker.IsVisible = false;
                        ResidencyTypeLabel.IsVisible = false;
                        ResidenceTypePicker.IsVisible = false;
                        break;
                    // Shows house name or number, first line, postcode, country and residence
                    // type, with no field marked required.
                    case 1:
                        HouseNameNoLabel.IsVisible = true;
                        HouseNameNoInput.IsVisible = true;
                        AddressOneLabel.IsVisible = true;
                        AddressOneInput.IsVisible = true;
                        AddressTwoLabel.IsVisible = false;
                        AddressTwoInput.IsVisible = false;
                        TownLabel.IsVisible = false;
                        TownInput.IsVisible = false;
                        PostcodeLabel.IsVisible = true;
                        PostcodeInput.IsVisible = true;
                        DistrictLabel.IsVisible = false;
                        DistrictInput.IsVisible = false;
                        CountyLabel.IsVisible = false;
                        CountyPicker.IsVisible = false;
                        CountryLabel.IsVisible = true;
                        CountryPicker.IsVisible = true;
                        ResidencyTypeLabel.IsVisible = true;
                        ResidenceTypePicker.IsVisible = true;
                        break;
                    // Shows the same set as case 1 except the first address line, and marks house
                    // name or number and country as required.
                    case 2:
                        HouseNameNoLabel.IsVisible = true;
                        HouseNameNoInput.IsVisible = true;
                        HouseNameNoLabel.Text = HouseNameNoLabel.Text + "*";
                        AddressOneLabel.IsVisible = false;
                        AddressOneInput.IsVisible = false;
                        AddressTwoLabel.IsVisible = false;
                        AddressTwoInput.IsVisible = false;
                        TownLabel.IsVisible = false;
                        TownInput.IsVisible = false;
                        PostcodeLabel.IsVisible = true;
                        PostcodeInput.IsVisible = true;
                        DistrictLabel.IsVisible = false;
                        DistrictInput.IsVisible = false;
                        CountyLabel.IsVisible = false;
                        CountyPicker.IsVisible = false;
                        CountryLabel.IsVisible = true;
                        CountryPicker.IsVisible = true;
                        CountryLabel.Text = CountryLabel.Text + "*";
                        ResidencyTypeLabel.IsVisible = true;
                        ResidenceTypePicker.IsVisible = true;
                        break;
                    // Shows every address field with none marked. Cases 4 to 6 also show every
                    // field but put asterisks on different sets.
                    case 3: //Everything
                        HouseNameNoLabel.IsVisible = true;
                        HouseNameNoInput.IsVisible = true;
                        AddressOneLabel.IsVisible = true;
                        AddressOneInput.IsVisible = true;
                        AddressTwoLabel.IsVisible = true;
                        AddressTwoInput.IsVisible = true;
                        TownLabel.IsVisible = true;
                        TownInput.IsVisible = true;
                        PostcodeLabel.IsVisible = true;
                        PostcodeInput.IsVisible = true;
                        DistrictLabel.IsVisible = true;
                        DistrictInput.IsVisible = true;
                        CountyLabel.IsVisible = true;
                        CountyPicker.IsVisible = true;
                        CountryLabel.IsVisible = true;
                        CountryPicker.IsVisible = true;
                        ResidencyTypeLabel.IsVisible = true;
                        ResidenceTypePicker.IsVisible = true;
                        break;
                    // Marks house name or number, first line, town and county as required.
                    case 4:
                        HouseNameNoLabel.IsVisible = true;
                        HouseNameNoInput.IsVisible = true;
                        HouseNameNoLabel.Text = HouseNameNoLabel.Text + "*";
                        AddressOneLabel.IsVisible = true;
                        AddressOneInput.IsVisible = true;
                        AddressOneLabel.Text = AddressOneLabel.Text + "*";
                        AddressTwoLabel.IsVisible = true;
                        AddressTwoInput.IsVisible = true;
                        TownLabel.IsVisible = true;
                        TownInput.IsVisible = true;
                        TownLabel.Text = TownLabel.Text + "*";
                        PostcodeLabel.IsVisible = true;
                        PostcodeInput.IsVisible = true;
                        DistrictLabel.IsVisible = true;
                        DistrictInput.IsVisible = true;
                        CountyLabel.IsVisible = true;
                        CountyPicker.IsVisible = true;
                        CountyLabel.Text = CountyLabel.Text + "*";
                        CountryLabel.IsVisible = true;
                        CountryPicker.IsVisible = true;
                        ResidencyTypeLabel.IsVisible = true;
                        ResidenceTypePicker.IsVisible = true;
                        break;
                    // Same as case 4 except that town gets no asterisk.
                    case 5:
                        HouseNameNoLabel.IsVisible = true;
                        HouseNameNoInput.IsVisible = true;
                        HouseNameNoLabel.Text = HouseNameNoLabel.Text + "*";
                        AddressOneLabel.IsVisible = true;
                        AddressOneInput.IsVisible = true;
                        AddressOneLabel.Text = AddressOneLabel.Text + "*";
                        AddressTwoLabel.IsVisible = true;
                        AddressTwoInput.IsVisible = true;
                        TownLabel.IsVisible = true;
                        TownInput.IsVisible = true;
                        PostcodeLabel.IsVisible = true;
                        PostcodeInput.IsVisible = true;
                        DistrictLabel.IsVisible = true;
                        DistrictInput.IsVisible = true;
                        CountyLabel.IsVisible = true;
                        CountyPicker.IsVisible = true;
                        CountyLabel.Text = CountyLabel.Text + "*";
                        CountryLabel.IsVisible = true;
                        CountryPicker.IsVisible = true;
                        ResidencyTypeLabel.IsVisible = true;
                        ResidenceTypePicker.IsVisible = true;
                        break;
                    // Marks house name or number, first line, town, postcode and country as
                    // required, but not county.
                    case 6:
                        HouseNameNoLabel.IsVisible = true;
                        HouseNameNoInput.IsVisible = true;
                        HouseNameNoLabel.Text = HouseNameNoLabel.Text + "*";
                        AddressOneLabel.IsVisible = true;
                        AddressOneInput.IsVisible = true;
                        AddressOneLabel.Text = AddressOneLabel.Text + "*";
                        AddressTwoLabel.IsVisible = true;
                        AddressTwoInput.IsVisible = true;
                        TownLabel.IsVisible = true;
                        TownInput.IsVisible = true;
                        TownLabel.Text = TownLabel.Text + "*";
                        PostcodeLabel.IsVisible = true;
                        PostcodeInput.IsVisible = true;
                        PostcodeLabel.Text = PostcodeLabel.Text + "*";
                        DistrictLabel.IsVisible = true;
                        DistrictInput.IsVisible = true;
                        CountyLabel.IsVisible = true;
                        CountyPicker.IsVisible = true;
                        CountryLabel.IsVisible = true;
                        CountryPicker.IsVisible = true;
                        CountryLabel.Text = CountryLabel.Text + "*";
                        ResidencyTypeLabel.IsVisible = true;
                        ResidenceTypePicker.IsVisible = true;
                        break;
                }
                // ReferenceYearsDisplay is stored alongside ReferenceYears, but only
                // ReferenceYears feeds the label below.
                ReferenceYearsDisplay = response.AddReqYearsDisplay;
                ReferenceYears = response.AddReqYears;
            }
            // For example, an AddReqYears of 5 gives the text Address history must go back 5
            // years.
            AddressHistoryLabel.Text = "Address history must go back " + ReferenceYears.ToString() + " years.";
        }
        async void AddressHistoryListViewSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("AddressHistoryListViewSelected, ApplicationAddressHistoryPage");
            }
            catch
            {

            }
            try
            {
                // Setting SelectedItem to null at the end raises this event again with a null
                // item; this return stops that second call from reopening the frame.
                if (e.SelectedItem == null)
                    return;

                // If the item is not an Address, selected is null and the next line throws, which
                // the catch below logs.
                var selected = ((ListView)sender).SelectedItem as Address;

                HouseNameNoInput.Text = selected.HouseNameNo;
                AddressOneInput.Text = selected.AddressLineOne;
                AddressTwoInput.Text = selected.AddressLineTwo;
                TownInput.Text = selected.Town;
                PostcodeInput.Text = selected.Postcode;
                DistrictInput.Text = selected.District;
                CountyPicker.SelectedIndex = selected.CountyIndex;
                CountryPicker.SelectedIndex = selected.CountryIndex;
                // The D format is the culture's long date pattern, so the shown text depends on
                // the device culture.
                DateSinceInput.Text = selected.AddressSince.ToString("D");
                DateToInput.Text = selected.AddressTo.ToString("D");
                ResidenceTypePicker.SelectedIndex = selected.ResidenceIndex;
                WhichID = selected.LocalID;
                // Area managers may delete any entry; other users may delete only entries whose
                // Verified flag is false.
                if (Settings.AreaManager == true || selected.Verified == false)
                {
                    AddressHistDelete.IsVisible = true;
                }
                else
                {
                    AddressHistDelete.IsVisible = false;
                }
                // Add stays disabled while the frame is open. The frame starts transparent and
                // fades to full opacity over 250 ms, and the selection is cleared after the fade
                // so that the same row can be tapped again.
                AddAddressButton.IsEnabled = false;
                AddressHistoryframe.Opacity = 0;
                AddressHistoryframe.IsVisible = true;
                await AddressHistoryframe.FadeTo(1, 250, null);
                ((ListView)sender).SelectedItem = null;
            }
            catch (Exception ex)
            {
                string errorMessage = "There was an error whilst selecting an item (Application address history Page): " + ex.Message;
                Audit audit = new Audit();
                audit.AuditLog(errorMessage);
            }
        }
        async void AddAddressClicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("AddAddressClicked, ApplicationAddressHistoryPage");
            }
            catch
            {

            }
            try
            {
                // With no earlier entries, the first history entry is prefilled from the
                // applicant's current address and ends today.
                if (HistoricalAddresses.Count == 0)
                {
                    // Read from the app-wide properties by key; a missing key or a different
                    // stored type throws, and the catch below logs it.
                    var applicationDetails = (ApplicationDetails)Application.Current.Properties["ApplicationDetails"];
                    HouseNameNoInput.Text = applicationDetails.HouseNameNo;
                    AddressOneInput.Text = applicationDetails.AddressLineOne;
                    AddressTwoInput.Text = applicationDetails.AddressLineTwo;
                    TownInput.Text = applicationDetails.Town;
                    PostcodeInput.Text = applicationDetails.Postcode;
                    DistrictInput.Text = applicationDetails.District;
                    CountyPicker.SelectedIndex = applicationDetails.CountyIndex;
                    CountryPicker.SelectedIndex = applicationDetails.CountryIndex;

                    // MinValue means no start date was stored, so the start input keeps whatever
                    // text it already had.
                    if (applicationDetails.AddressSince != DateTime.MinValue)
                    {
                        DateSinceInput.Text = applicationDetails.AddressSince.ToString("D");
                    }
                    DateToInput.Text = DateTime.Now.ToString("D");

                    ResidenceTypePicker.SelectedIndex = applicationDetails.ResidenceTypeIndex;
                }
                else
                { 
                    foreach (Address address in HistoricalAddresses)
                    {
                        // Compares against 1 January of year 1, the default DateTime value.
                        // Otherwise the new entry ends on LastDateSince and is proposed to start
                        // one month earlier. For example, 15 March 2020 gives an end of 15 March
                        // 2020 and a start of 15 February 2020, while 31 March 2020 gives a start
                        // of 29 February 2020 because AddMonths clamps to the last day of the
                        // month.
                        if (LastDateSince != Convert.ToDateTime("01/01/0001 00:00:00"))
                        {
                            DateToInput.Text = LastDateSince.ToString("D");
                            DateSinceInput.Text = LastDateSince.AddMonths(-1).ToString("D");
                        }
                    }
                }
                // Same opening sequence as selecting a row, except that WhichID keeps whatever
                // value it already had.
                AddAddressButton.IsEnabled = false;
                AddressHistoryframe.Opacity = 0;
                AddressHistoryframe.IsVisible = true;
                await AddressHistoryframe.FadeTo(1, 250, null);
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the frame may stay closed with the
                // add button still enabled.
                string errorMessage = "There was an error whilst adding address click (Application Address History Page): " + ex.Message;
                Audit audit = new Audit();
                audit.AuditLog(errorMessage);
            }
        }
    }
}
