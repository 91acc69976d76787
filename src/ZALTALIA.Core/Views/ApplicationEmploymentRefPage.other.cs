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
    // Another app's LoadDetails (App.Database, frames and Settings this app does not have): kept out of the build.
    public partial class ApplicationEmploymentRefPage
    {
        public async void LoadDetails()
        {
            await Task.Run(() => App.Database.NewOfflineNewsItem("", Settings.ApplicationID, "ApplicationEmploymentRefPage", "LoadDetails"));

            Settings.EmploymentReferences = "";
            EmploymentReferences.Add(new EmploymentReferences { IsSelected = false, LocalID = LocalID, ValidationStatus = "VS_Null", DisplaySaveBtn = Settings.CanEditApplication, FormerEmployerName = "", HouseNameNo = Settings.HouseNameNo, AddressOne = Settings.AddressOne, AddressTwo = Settings.AddressTwo, Town = Settings.Town, Postcode = Settings.Postcode, District = Settings.District, County = Settings.County, Country = Settings.Country, Telephone = Settings.MobilePhone, Email = Settings.EmailAddress, JobTitle = Settings.JobTitle, ContactForename = Settings.EmployerContactForename, ContactSurname = Settings.EmployerContactSurname, DateSince = Convert.ToDateTime(Settings.StartDate), DateTo = DateTime.Now.Date });
            EmploymentReferencesListView.ItemsSource = EmploymentReferences;
            LocalID = LocalID + 1;
            TickBoxButton.Text = "No";
            StartDateInput.Text = "";
            EndDateInput.Text = "";
            CompanyNameInput.Text = "";
            ForenameInput.Text = "";
            SurnameInput.Text = "";
            EmailInput.Text = "";
            PhoneNoInput.Text = "";
            HouseNameNoInput.Text = "";
            AddressOneInput.Text = "";
            AddressTwoInput.Text = "";
            TownInput.Text = "";
            PostcodeInput.Text = "";
            DistrictInput.Text = "";
            CountryPicker.Items.Clear();
            CountryPicker.Items.Add("UK");
            CountryPicker.Items.Add("Non-UK");
            CountyPicker.Items.Clear();
            JobTitleInput.Text = "";
            FinalWageInput.Text = "";
            WageFrequencyPicker.SelectedIndex = -1; ;
            EmploymentTypePicker.SelectedIndex = -1; ;
            QuestionEditor.Text = "";

            string s_ValidationStatus; double d_LogDuring;
            if (await Task.Run(() => App.Database.CheckEverySectionCanBeSaved(out s_ValidationStatus, out d_LogDuring, "ApplicationEmploymentRefPage", 1)) == true)
            {
                ApplicationSavedFrame.IsVisible = true;
                ApplicationEmploymentRefSavedFrame.IsVisible = true;
                ApplicationReadyToSubmitFrame.IsVisible = true;
            }
            else
            {
                ApplicationSavedFrame.IsVisible = false;
                ApplicationEmploymentRefSavedFrame.IsVisible = false;
                ApplicationReadyToSubmitFrame.IsVisible = false;
            }
        }
}
