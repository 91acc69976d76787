/*
 * Sets up the employment-references page of an application form and adapts its fields to a profile
 * held in Settings. The constructor fills defaults, attaches the list template, applies iOS-only
 * button styling and edit-permission visibility, then calls LoadDetails and LoadApplicationForm.
 * LoadApplicationForm polls until Settings.ApplicationProfile is a non-empty string, parses it as
 * a JSON array and, for each profile object, hides fields coded 0 and appends an asterisk to
 * labels coded 2, with the address block using its own set of codes. The profile's reference count
 * and year values then replace the defaults, and the years value is written into the references
 * label.
 */
using System;
using System.Globalization;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZALTALIA.Core;
using Utils;
using ZALTALIA.Core.Helpers;

namespace ZALTALIA.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicationEmploymentRefPage : ContentPage
    {
        /// <summary>
        /// Backing collection for the references list; it starts empty and is created before
        /// InitializeComponent so it exists before any control is built.
        /// </summary>
        ObservableCollection<EmploymentReferences> EmploymentReferences;
        DateTime LastDateSince;
        /// <summary>
        /// LocalID starts at 1 in the constructor; WhichID is left at its default of zero.
        /// </summary>
        int LocalID, WhichID;
        /// <summary>
        /// Both values start at 3 and keep that value until LoadApplicationForm reads them from the
        /// profile, so an empty profile array leaves them at 3.
        /// </summary>
        int ReferenceCount, ReferenceYears;
        int ReferenceYearsDisplay;
        /// <summary>
        /// Captured once from the device's current region and used to put the local currency symbol
        /// into the final-wage label.
        /// </summary>
        RegionInfo region;
        bool CurrentlyEmployedHere;
 
        public ApplicationEmploymentRefPage()
        {
            // These defaults are the values the page shows until the profile has been parsed, and
            // the values it keeps if the profile holds no objects.
            EmploymentReferences = new ObservableCollection<EmploymentReferences>();
            LocalID = 1;
            ReferenceCount = 3;
            ReferenceYears = 3;
            ReferenceYearsDisplay = 3;
            region = RegionInfo.CurrentRegion;

            try
            {
                // Passes a "method, page" label to the registered ICrashlytics service; the empty
                // catch means a missing or failing service never stops the page from being built.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("ApplicationEmploymentRefPage, ApplicationEmploymentRefPage");
            }
            catch { }

            // Must run before any named control is touched, because the XAML creates
            // EmploymentReferencesListView and every label and input used below.
            InitializeComponent();
            // The list's item template comes from code rather than from XAML, so it is assigned
            // only once the list view exists.
            EmploymentReferencesListView.ItemTemplate = LoadDataTemplate();
            try
            {
                // On iOS the tick-box button gets an explicit size, the text "No" and a 2-unit
                // border coloured from Settings.ControlNormal; other platforms keep the XAML look.
                if (Device.RuntimePlatform == "iOS")
                {
                    TickBoxButton.FontSize = 20;
                    TickBoxButton.WidthRequest = 60;
                    TickBoxButton.Text = "No";
                    TickBoxButton.BorderColor = Color.FromHex(Settings.ControlNormal);
                    TickBoxButton.BorderWidth = 2;

                }
                // The add and save buttons share one flag, so both appear together or both stay
                // hidden.
                if (Settings.CanEditApplication)
                {
                    AddEmploymentReferencesButton.IsVisible = true;
                    EmploymentSaveButton.IsVisible = true;
                }
                else
                {
                    AddEmploymentReferencesButton.IsVisible = false;
                    EmploymentSaveButton.IsVisible = false;
                }

                // Runs before the title and currency label are set and before the profile is
                // applied.
                LoadDetails();

                Title = Settings.CompanyName;
                // With a pound-sterling region this gives "Final Wage: (£)"; because it is set
                // before LoadApplicationForm, a profile code of 2 later turns it into "Final Wage:
                // (£)*".
                FinalWageLabel.Text = "Final Wage: (" + region.CurrencySymbol + ")";

                // Declared async void, so the constructor returns without waiting for it, and the
                // field changes it makes can land after the page has been shown.
                LoadApplicationForm();
            }
            catch (Exception ex)
            {
                // Any exception in the setup steps above is turned into a prefixed message and
                // written through Audit instead of being rethrown, so the page is still created.
                string o_Error = string.Concat("There was an error whilst setting up (Application employement Refs Page): ", ex.Message);
                Audit auditlog = new Audit();
                auditlog.AuditLog(o_Error);
            }
        }

        public async void LoadApplicationForm()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("LoadApplication, ApplicationEmploymentRefPage");
            }
            catch { }

            // Polls every 200 ms with no time limit; the loop ends as soon as the value is
            // anything other than the empty string.
            while (Settings.ApplicationProfile == "")
            {
                await Task.Delay(200);
            }

            // The stored profile must be a JSON array; each element that is an object is mapped to
            // an ApplicationProfile.
            JArray jsonResult = JArray.Parse(Settings.ApplicationProfile);

            // Each object applies its settings in turn, so if two objects both code a field 2 the
            // label gains two asterisks, and the reference values come from the last object.
            foreach (JObject jsonResults in jsonResult.Children<JObject>())
            {
                ApplicationProfile channel = jsonResults.ToObject<ApplicationProfile>();

                // Every single-field switch follows one scheme: 0 hides both the label and its
                // control, 2 appends "*" to the label, and any other value leaves the XAML state
                // unchanged.
                switch (channel.EmpJobType)
                {
                    case 0:
                        EmploymentTypeLabel.IsVisible = false;
                        EmploymentTypePicker.IsVisible = false;
                        break;
                    case 2:
                        EmploymentTypeLabel.Text = EmploymentTypeLabel.Text + "*";
                        break;
                }

                switch (channel.EmpStatus)
                {
                    case 0:
                        EmploymentStatusLabel.IsVisible = false;
                        EmploymentStatusPicker.IsVisible = false;
                        break;
                    case 2:
                        EmploymentStatusLabel.Text = EmploymentStatusLabel.Text + "*";
                        break;
                }

                switch (channel.EmpStartDate)
                {
                    case 0:
                        StartDateLabel.IsVisible = false;
                        StartDateInput.IsVisible = false;
                        break;
                    case 2:
                        StartDateLabel.Text = StartDateLabel.Text + "*";
                        break;
                }

                switch (channel.EmpEndDate)
                {
                    case 0:
                        EndDateLabel.IsVisible = false;
                        EndDateInput.IsVisible = false;
                        break;
                    case 2:
                        EndDateLabel.Text = EndDateLabel.Text + "*";
                        break;
                }

                switch (channel.EmpCompanyName)
                {
                    case 0:
                        CompanyNameLabel.IsVisible = false;
                        CompanyNameInput.IsVisible = false;
                        break;
                    case 2:
                        CompanyNameLabel.Text = CompanyNameLabel.Text + "*";
                        break;
                }

                switch (channel.EmpForename)
                {
                    case 0:
                        ForenameLabel.IsVisible = false;
                        ForenameInput.IsVisible = false;
                        break;
                    case 2:
                        ForenameLabel.Text = ForenameLabel.Text + "*";
                        break;
                }

                switch (channel.EmpSurname)
                {
                    case 0:
                        SurnameLabel.IsVisible = false;
                        SurnameInput.IsVisible = false;
                        break;
                    case 2:
                        SurnameLabel.Text = SurnameLabel.Text + "*";
                        break;
                }

                switch (channel.EmpTelNo)
                {
                    case 0:
                        PhoneNoLabel.IsVisible = false;
                        PhoneNoInput.IsVisible = false;
                        break;
                    case 2:
                        PhoneNoLabel.Text = PhoneNoLabel.Text + "*";
                        break;
                }

                switch (channel.EmpEmail)
                {
                    case 0:
                        EmailLabel.IsVisible = false;
                        EmailInput.IsVisible = false;
                        break;
                    case 2:
                        EmailLabel.Text = EmailLabel.Text + "*";
                        break;
                }

                // Job title uses the same 0 and 2 codes as the fields above; with code 1 the field
                // stays visible and unmarked.
                switch (channel.EmpJobTitle)
                {
                    case 0:
                        JobTitleLabel.IsVisible = false;
                        JobTitleInput.IsVisible = false;
                        break;
                    case 2:
                        JobTitleLabel.Text = JobTitleLabel.Text + "*";
                        break;
                }

                // The asterisk goes after the currency text set in the constructor, so it lands at
                // the very end of the label.
                switch (channel.EmpFinalWage)
                {
                    case 0:
                        FinalWageLabel.IsVisible = false;
                        FinalWageInput.IsVisible = false;
                        break;
                    case 2:
                        FinalWageLabel.Text = FinalWageLabel.Text + "*";
                        break;
                }

                switch (channel.EmpWageFreq)
                {
                    case 0:
                        WageFrequencyLabel.IsVisible = false;
                        WageFrequencyPicker.IsVisible = false;
                        break;
                    case 2:
                        WageFrequencyLabel.Text = WageFrequencyLabel.Text + "*";
                        break;
                }
                // The roles-and-responsibilities code drives QuestionLabel and QuestionEditor
                // rather than controls named after the setting.
                switch (channel.EmpRolesandResp)
                {
                    case 0:
                        QuestionLabel.IsVisible = false;
                        QuestionEditor.IsVisible = false;
                        break;
                    case 2:
                        QuestionLabel.Text = QuestionLabel.Text + "*";
                        break;
                }

                // The address code shows or hides the whole address block at once, from house name
                // or number through to country, and marks chosen labels with "*"; a value outside
                // 0 to 6 leaves the XAML visibility and text as they are.
                switch (channel.EmpAddressState)
                {
                    case 0:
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
                        break;
                    // Code 1 shows only house name or number, address line one, postcode and
                    // country, and marks none of them.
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
                        break;
                    // Code 2 shows house name or number, postcode and country, marking house name
                    // or number and country; address line one stays hidden.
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
                        break;
                    // Code 3 shows every address field and marks none.
                    case 3:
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
                        break;
                    // Code 4 shows every address field and marks house name or number, address
                    // line one, town and county.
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
                        break;
                    // Code 5 matches code 4 except that town is not marked.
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
                        break;
                    // Code 6 shows every address field and marks house name or number, address
                    // line one, town, postcode and country, but not county.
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
                        break;
                }

                // These replace the constructor's defaults of 3, once for each profile object, so
                // the last object's values are the ones kept.
                ReferenceCount = channel.EmpRefCount;
                ReferenceYears = channel.EmpReqYears;
                ReferenceYearsDisplay = channel.EmpReqYearsDisplay;
            }
            // Built after the loop from the final ReferenceYears; for example a profile with
            // EmpReqYears of 5 gives "References must go back a minimum of 5 years or back to
            // school...", and an empty array leaves the default of 3.
            EmploymentReferencesLabel.Text = "References must go back a minimum of " + ReferenceYears.ToString() + " years or back to school. Gaps in employment may require additional proof";
        }
    }
}
