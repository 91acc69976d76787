/*
 * Builds a personal-details form whose fields are shown, hidden or marked with "*" according to
 * the JSON profile in Settings.ApplicationProfile, then fills it from a staff record fetched from
 * the portal API when a staff or inspected-staff id is set. The constructor starts the async void
 * LoadApplicationForm without awaiting it, so the page appears while loading goes on. Loading
 * follows a fixed order: wait for the profile, choose the policy view, apply the profile, fetch
 * the staff record, fill the nationality, country and county pickers, then copy every input into
 * the ApplicationDetails field and store it under the "ApplicationDetails" key of
 * Application.Current.Properties. Most steps sit in their own try block and write failures to the
 * audit log, so one failing step does not stop the steps after it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using Newtonsoft.Json;
using Utils;
using System.Globalization;
using ZALTALIA.Core.Helpers;
using Newtonsoft.Json.Linq;

namespace ZALTALIA.Core
{
    public partial class ApplicationPersonDetailsPage : ContentPage
    {
        /// <summary>
        /// Collects every value read back from the form, plus server-only fields from the staff
        /// record. This same instance is what gets stored in Application.Current.Properties at the
        /// end of loading.
        /// </summary>
        ApplicationDetails ApplicationDetails = new ApplicationDetails();
        /// <summary>
        /// Starts true and is set to false only after a successful fetch of the user's own record,
        /// not when inspecting another record. This happens at the same point the bank inputs are
        /// masked.
        /// </summary>
        bool Verified = true;
        /// <summary>
        /// Becomes true only after a successful staff-record response. It gates the fetch, so a
        /// second call of LoadApplicationForm on this instance does not request the record again or
        /// overwrite the inputs.
        /// </summary>
        bool AlreadyLoaded;
        /// <summary>
        /// Set to true to record which policy display was configured: website, PDF or plain text.
        /// Website and PDF exclude each other through the else-if, and text is used only when both
        /// links are empty.
        /// </summary>
        bool GDPRWebView, GDPRPDFView, GDPRTextView;
        /// <summary>
        /// Driving entitlement converted from the staff record's CanDrive string. It stays false
        /// when no record is loaded and is copied to LegallyEntitleToDrive when the details are
        /// saved.
        /// </summary>
        bool CanDriveSelection;
        /// <summary>
        /// Copied as it is into ApplicationDetails.Signature when the details are saved at the end
        /// of loading.
        /// </summary>
        string dataUrl;
        /// <summary>
        /// Holds the StaffPhoto value from the server. A value without ".jpg" or ".png" is decoded
        /// as base64 image bytes, and the raw value is also saved as ApplicationDetails.StaffPhoto.
        /// </summary>
        string photoUrl;
        /// <summary>
        /// Snapshot of MainGrid.Height, taken after the profile and the staff record have been
        /// applied and before the pickers are filled.
        /// </summary>
        double HeightReq;

        public ApplicationPersonDetailsPage()
        {
            // Must run before LoadApplicationForm, because every control that method touches is
            // created by InitializeComponent.
            InitializeComponent();
            // This is an async void call with no await. The constructor returns at the method's
            // first await, and any exception that escapes the method's own catch blocks never
            // reaches the code that created the page.
            LoadApplicationForm();
        }

        /// <summary>
        /// Runs the whole page setup. Every UI change happens after an await, so it relies on each
        /// await resuming on the UI context that was captured when the constructor called it.
        /// </summary>
        public async void LoadApplicationForm()
        {
            try
            {
                // Records which method and page are running through the service that
                // DependencyService resolves for ICrashlytics. Any failure here, including a
                // missing registration that leaves Get returning null, is swallowed so loading
                // continues.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("LoadApplicationForm, ApplicationPersonDetailsPage");
            }
            catch { }

            // These hold the server's country, county and nationality names until the picker lists
            // exist, because the matching index can only be found once those lists are loaded. The
            // empty default matches no list entry unless a list contains an empty name.
            string CountyTemp = "";
            string CountryTemp = "";
            string NationalityTemp = "";
            try
            {
                // Polls every 200 ms until another part of the app fills the profile JSON. There
                // is no time limit, so the rest of loading waits for as long as the setting stays
                // empty.
                while (Settings.ApplicationProfile == "")
                {
                    await Task.Delay(200);
                }
                try
                {
                    // The website link takes priority: when it is non-empty the PDF link is not
                    // examined at all.
                    if (Settings.WebsiteLink != "")
                    {
                        // A string assigned to a WebView Source is converted implicitly to a URL
                        // source, so the view loads the configured address.
                        WebsiteView.Source = Settings.WebsiteLink;
                        GDPRWebView = true;
                    } else
                    if (Settings.PDFLink != "")
                    {
                        PDFView.Uri = Settings.PDFLink;
                        GDPRPDFView = true;
                    }
                }
                catch
                {
                    // If assigning either source throws, the PDF settings are cleared and
                    // CompanyPolicy is turned off. The GDPR text check further down then sees
                    // PDFLink as empty. WebsiteLink is not cleared here.
                    Settings.PDFLink = "";
                    Settings.PDFsString = "";
                    Settings.CompanyPolicy = false;
                }

                // Parsed outside the inner try, so malformed profile JSON is caught only by the
                // outermost catch, which ends the method before any staff data is fetched.
                JArray jsonParse = JArray.Parse(Settings.ApplicationProfile);
                try
                {
                    // Every object in the array is applied in turn to the same controls. With more
                    // than one element, each "*" suffix is appended once per element, and a later
                    // element's visibility settings are applied on top of an earlier one's.
                    foreach (JObject content in jsonParse.Children<JObject>())
                    {
                        ApplicationProfile applicationProfile = content.ToObject<ApplicationProfile>();
                        // Any of the values 0, 1 or 2 appends "*" to the label. No value hides the
                        // first-name field, unlike the switches that follow.
                        if(applicationProfile.FirstName == 0 || applicationProfile.FirstName == 1 || applicationProfile.FirstName == 2)
                        {
                            firstNameLabel.Text = firstNameLabel.Text + "*";
                        }
                        // Most switches below follow this pattern. 0 hides the label and input and
                        // sets their HeightRequest to 0 so they take no space. 1 leaves them as
                        // laid out. 2 appends "*" to the label. Any value outside the listed cases
                        // changes nothing.
                        switch (applicationProfile.MiddleName)
                        {
                            case 0:
                                middleNameLabel.IsVisible = false;
                                middleNameInput.IsVisible = false;
                                middleNameLabel.HeightRequest = 0;
                                middleNameInput.HeightRequest = 0;
                                break;
                            case 1:
                                break;
                            case 2:
                                middleNameLabel.Text = middleNameLabel.Text + "*";
                                break;
                        }
                        // Same rule as first name: the last-name field is never hidden, and 0, 1
                        // and 2 all star the label.
                        if (applicationProfile.LastName == 0 || applicationProfile.LastName == 1 || applicationProfile.LastName == 2)
                        {
                            lastNameLabel.Text = lastNameLabel.Text + "*";
                        }
                        // Date of birth is starred for 0, 1 and 2. Its input is filled from the
                        // server later and parsed back with the dd/MM/yyyy format when the details
                        // are saved.
                        if (applicationProfile.DoB == 0 || applicationProfile.DoB == 1 || applicationProfile.DoB == 2)
                        {
                            DOBLabel.Text = DOBLabel.Text + "*";
                        }
                        switch (applicationProfile.Gender)
                        {
                            case 0:
                                SexLabel.IsVisible = false;
                                SexInput.IsVisible = false;
                                SexLabel.HeightRequest = 0;
                                SexInput.HeightRequest = 0;
                                break;
                            case 1:
                                break;
                            case 2:
                                SexLabel.Text = SexLabel.Text + "*";
                                break;
                        }
                        // Email and mobile number follow the first-name rule: starred for 0, 1 and
                        // 2, and never hidden by the profile.
                        if (applicationProfile.Email == 0 || applicationProfile.Email == 1 || applicationProfile.Email == 2)
                        {
                            emailLabel.Text = emailLabel.Text + "*";
                        }
                        if (applicationProfile.MobileNo == 0 || applicationProfile.MobileNo == 1 || applicationProfile.MobileNo == 2)
                        {
                            mobileNumberLabel.Text = mobileNumberLabel.Text + "*";
                        }
                        // The home number uses the hide, keep or star pattern, so a home number is
                        // the one phone field the profile can remove.
                        switch (applicationProfile.HomeTelNo)
                        {
                            case 0:
                                homeNumberLabel.IsVisible = false;
                                homeNumberInput.IsVisible = false;
                                homeNumberLabel.HeightRequest = 0;
                                homeNumberInput.HeightRequest = 0;
                                break;
                            case 1:
                                break;
                            case 2:
                                homeNumberLabel.Text = homeNumberLabel.Text + "*";
                                break;
                        }
                        // For the photo, case 0 hides only the picture and collapses its height.
                        // Case 2 forces the picture visible and adds no "*".
                        switch (applicationProfile.UserPhoto)
                        {
                            case 0:
                                UserPicture.IsVisible = false;
                                UserPicture.HeightRequest = 0;
                                break;
                            case 1:
                                break;
                            case 2:
                                UserPicture.IsVisible = true;
                                break;
                        }
                        // The address block has seven cases. 0 hides every address control and the
                        // heading. Cases 1 and 2 show house name or number, postcode and country;
                        // 1 also shows line one, while 2 hides line one and stars house and
                        // country. Cases 3 to 6 show every address field with different "*"
                        // markers: 4 stars house, line one, town and county; 5 stars the same
                        // except town; 6 stars house, line one, town, postcode, country and
                        // date-since.
                        switch (applicationProfile.AddressState)
                        {
                            case 0:
                                AddressLabel.IsVisible = false;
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
                                DateSinceLabel.IsVisible = false;
                                DateSinceInput.IsVisible = false;
                                AddressLabel.HeightRequest = 0;
                                HouseNameNoLabel.HeightRequest = 0;
                                HouseNameNoInput.HeightRequest = 0;
                                AddressOneLabel.HeightRequest = 0;
                                AddressOneInput.HeightRequest = 0;
                                AddressTwoLabel.HeightRequest = 0;
                                AddressTwoInput.HeightRequest = 0;
                                TownLabel.HeightRequest = 0;
                                TownInput.HeightRequest = 0;
                                PostcodeLabel.HeightRequest = 0;
                                PostcodeInput.HeightRequest = 0;
                                DistrictLabel.HeightRequest = 0;
                                DistrictInput.HeightRequest = 0;
                                CountyLabel.HeightRequest = 0;
                                CountyPicker.HeightRequest = 0;
                                CountryLabel.HeightRequest = 0;
                                CountryPicker.HeightRequest = 0;
                                DateSinceLabel.HeightRequest = 0;
                                DateSinceInput.HeightRequest = 0;
                                break;
                            // In this case the rows left hidden also get HeightRequest 0, so they
                            // leave no gap in the grid. Only the last value written to each
                            // property takes effect.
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
                                DateSinceLabel.IsVisible = false;
                                DateSinceInput.IsVisible = false;
                                HouseNameNoLabel.IsVisible = true;
                                HouseNameNoInput.IsVisible = true;
                                AddressOneLabel.IsVisible = true;
                                AddressOneInput.IsVisible = true;
                                AddressTwoLabel.HeightRequest = 0;
                                AddressTwoInput.HeightRequest = 0;
                                TownLabel.HeightRequest = 0;
                                TownInput.HeightRequest = 0;
                                PostcodeLabel.IsVisible = true;
                                PostcodeInput.IsVisible = true;
                                DistrictLabel.HeightRequest = 0;
                                DistrictInput.HeightRequest = 0;
                                CountyLabel.HeightRequest = 0;
                                CountyPicker.HeightRequest = 0;
                                CountryLabel.IsVisible = true;
                                CountryPicker.IsVisible = true;
                                DateSinceLabel.HeightRequest = 0;
                                DateSinceInput.HeightRequest = 0;
                                break;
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
                                DateSinceLabel.IsVisible = false;
                                DateSinceInput.IsVisible = false;
                                HouseNameNoLabel.IsVisible = true;
                                HouseNameNoInput.IsVisible = true;
                                HouseNameNoLabel.Text = HouseNameNoLabel.Text + "*";
                                AddressOneLabel.HeightRequest = 0;
                                AddressOneInput.HeightRequest = 0;
                                AddressTwoLabel.HeightRequest = 0;
                                AddressTwoInput.HeightRequest = 0;
                                TownLabel.HeightRequest = 0;
                                TownInput.HeightRequest = 0;
                                PostcodeLabel.IsVisible = true;
                                PostcodeInput.IsVisible = true;
                                DistrictLabel.HeightRequest = 0;
                                DistrictInput.HeightRequest = 0;
                                CountyLabel.HeightRequest = 0;
                                CountyPicker.HeightRequest = 0;
                                CountryLabel.IsVisible = true;
                                CountryPicker.IsVisible = true;
                                CountryLabel.Text = CountryLabel.Text + "*";
                                DateSinceLabel.HeightRequest = 0;
                                DateSinceInput.HeightRequest = 0;
                                break;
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
                                DateSinceLabel.IsVisible = true;
                                DateSinceInput.IsVisible = true;
                                break;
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
                                DateSinceLabel.IsVisible = true;
                                DateSinceInput.IsVisible = true;
                                break;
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
                                DateSinceLabel.IsVisible = true;
                                DateSinceInput.IsVisible = true;
                                break;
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
                                DateSinceLabel.IsVisible = true;
                                DateSinceInput.IsVisible = true;
                                DateSinceLabel.Text = DateSinceLabel.Text + "*";
                                break;
                        }
                        // Runs after the address switch and can override its date-since setting.
                        // For example, AddressState 3 shows the date-since row, but AddressSince 0
                        // then hides it again and collapses its height.
                        switch (applicationProfile.AddressSince)
                        {
                            case 0:
                                DateSinceLabel.IsVisible = false;
                                DateSinceInput.IsVisible = false;
                                DateSinceLabel.HeightRequest = 0;
                                DateSinceInput.HeightRequest = 0;
                                break;
                            case 1:
                                DateSinceLabel.IsVisible = true;
                                DateSinceInput.IsVisible = true;
                                break;
                            case 2:
                                DateSinceLabel.IsVisible = true;
                                DateSinceInput.IsVisible = true;
                                DateSinceLabel.Text = DateSinceLabel.Text + "*";
                                break;
                        }
                        // Case 0 hides the payment heading and bank inputs. Case 2 stars all five
                        // bank labels together rather than one field at a time.
                        switch (applicationProfile.BankDetails)
                        {
                            case 0:
                                PaymentDetailsLabel.IsVisible = false;
                                BankNameLabel.IsVisible = false;
                                BankNameInput.IsVisible = false;
                                RollNoLabel.IsVisible = false;
                                RollNoInput.IsVisible = false;
                                AccountHolderNameLabel.IsVisible = false;
                                AccountHoldersNameInput.IsVisible = false;
                                SortCodeLabel.IsVisible = false;
                                SortCodeInput.IsVisible = false;
                                AccountNumberLabel.IsVisible = false;
                                AccountNumberInput.IsVisible = false;
                                PaymentDetailsLabel.HeightRequest = 0;
                                BankNameLabel.HeightRequest = 0;
                                BankNameInput.HeightRequest = 0;
                                RollNoLabel.HeightRequest = 0;
                                RollNoInput.HeightRequest = 0;
                                AccountHolderNameLabel.HeightRequest = 0;
                                AccountHoldersNameInput.HeightRequest = 0;
                                SortCodeLabel.HeightRequest = 0;
                                SortCodeInput.HeightRequest = 0;
                                break;
                            case 1:
                                break;
                            case 2:
                                BankNameLabel.Text = BankNameLabel.Text + "*";
                                RollNoLabel.Text = RollNoLabel.Text + "*";
                                AccountHolderNameLabel.Text = AccountHolderNameLabel.Text + "*";
                                AccountNumberLabel.Text = AccountNumberLabel.Text + "*";
                                SortCodeLabel.Text = SortCodeLabel.Text + "*";
                                break;
                        }
                        // Nationality, UTR, NI number, next of kin, next-of-kin contact, marital
                        // status, driving and both SIA fields all use the hide, keep or star
                        // pattern described above.
                        switch (applicationProfile.Nationality)
                        {
                            case 0:
                                NationalityLabel.IsVisible = false;
                                NationalityPicker.IsVisible = false;
                                NationalityLabel.HeightRequest = 0;
                                NationalityPicker.HeightRequest = 0;
                                break;
                            case 1:
                                break;
                            case 2:
                                NationalityLabel.Text = NationalityLabel.Text + "*";
                                break;
                        }
                        switch (applicationProfile.UTRNo)
                        {
                            case 0:
                                UTRNoLabel.IsVisible = false;
                                UTRNoInput.IsVisible = false;
                                UTRNoLabel.HeightRequest = 0;
                                UTRNoInput.HeightRequest = 0;
                                break;
                            case 1:
                                break;
                            case 2:
                                UTRNoLabel.Text = UTRNoLabel.Text + "*";
                                break;
                        }
                        switch (applicationProfile.NINo)
                        {
                            case 0:
                                NINoLabel.IsVisible = false;
                                NINoInput.IsVisible = false;
                                NINoLabel.HeightRequest = 0;
                                NINoInput.HeightRequest = 0;
                                break;
                            case 1:
                                break;
                            case 2:
                                NINoLabel.Text = NINoLabel.Text + "*";
                                break;
                        }
                        switch (applicationProfile.NoK)
                        {
                            case 0:
                                NextOfKinLabel.IsVisible = false;
                                NextOfKinInput.IsVisible = false;
                                NextOfKinLabel.HeightRequest = 0;
                                NextOfKinInput.HeightRequest = 0;
                                break;
                            case 1:
                                break;
                            case 2:
                                NextOfKinLabel.Text = NextOfKinLabel.Text + "*";
                                break;
                        }
                        switch (applicationProfile.NoKContact)
                        {
                            case 0:
                                NextOfKinNoLabel.IsVisible = false;
                                NextOfKinNoInput.IsVisible = false;
                                NextOfKinNoLabel.HeightRequest = 0;
                                NextOfKinNoInput.HeightRequest = 0;
                                break;
                            case 1:
                                break;
                            case 2:
                                NextOfKinNoLabel.Text = NextOfKinNoLabel.Text + "*";
                                break;
                        }
                        switch (applicationProfile.MaritalStatus)
                        {
                            case 0:
                                MaritalStatusLabel.IsVisible = false;
                                MaritalStatusInput.IsVisible = false;
                                MaritalStatusLabel.HeightRequest = 0;
                                MaritalStatusInput.HeightRequest = 0;
                                break;
                            case 1:
                                break;
                            case 2:
                                MaritalStatusLabel.Text = MaritalStatusLabel.Text + "*";
                                break;
                        }
                        // The driving row is a label and a tick-box button rather than a text
                        // input, so hiding it collapses the button.
                        switch (applicationProfile.CanDrive)
                        {
                            case 0:
                                TickBoxLabel.IsVisible = false;
                                TickBoxButton.IsVisible = false;
                                TickBoxLabel.HeightRequest = 0;
                                TickBoxButton.HeightRequest = 0;
                                break;
                            case 1:
                                break;
                            case 2:
                                TickBoxLabel.Text = TickBoxLabel.Text + "*";
                                break;
                        }
                        switch (applicationProfile.SIANumber)
                        {
                            case 0:
                                SIANoLabel.IsVisible = false;
                                SIANoInput.IsVisible = false;
                                SIANoLabel.HeightRequest = 0;
                                SIANoInput.HeightRequest = 0;
                                break;
                            case 1:
                                break;
                            case 2:
                                SIANoLabel.Text = SIANoLabel.Text + "*";
                                break;
                        }
                        switch (applicationProfile.SIAExpiry)
                        {
                            case 0:
                                SIAExpiryDateLabel.IsVisible = false;
                                SIAExpiryDateInput.IsVisible = false;
                                SIAExpiryDateLabel.HeightRequest = 0;
                                SIAExpiryDateInput.HeightRequest = 0;
                                break;
                            case 1:
                                break;
                            case 2:
                                SIAExpiryDateLabel.Text = SIAExpiryDateLabel.Text + "*";
                                break;
                        }
                        // The text statement is used only when it is non-null, contains at least
                        // one space, and neither a website nor a PDF link is set. The space check
                        // rejects empty and single-word values.
                        if (applicationProfile.gdprstatement != null && applicationProfile.gdprstatement.Contains(" ") && Settings.WebsiteLink == "" && Settings.PDFLink == "")
                        {
                            // Removes only the literal tokens <p>, </p>, <a and </a>. The rest of
                            // an anchor tag stays: "<p>See <a href='x'>here</a></p>" becomes "See
                            // href='x'>here".
                            GDPRText.Text = applicationProfile.gdprstatement.Replace("<p>", "").Replace("</p>", "").Replace("<a", "").Replace("</a>", "");
                            GDPRTextView = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure while applying the profile is logged, and loading continues with
                    // whatever visibility was set before the failure.
                    string error = "There was an error whilst applying the profile (Application Personal Details Page): " + ex.Message;
                    new Audit().AuditLog(error);
                }
                // && binds tighter than ||, so this reads as (StaffID non-zero or InspectStaffID
                // non-zero) and not AlreadyLoaded. With neither id set, the form stays empty and
                // none of the pickers below gets a preselection.
                if (Settings.StaffID != 0 && AlreadyLoaded == false || Settings.InspectStaffID != 0 && AlreadyLoaded == false)
                {
                    NavigationPage.SetHasNavigationBar(this, false);
                    // The loading dialog appears at once. It is hidden on the success path, in the
                    // catch, and again after both.
                    IProgressDialog Loading = UserDialogs.Instance.Loading("Loading Details");
                    try
                    {
                        // The request path is built from Settings.CoDB and a staff id. A non-zero
                        // InspectStaffID replaces StaffID, so inspecting takes precedence over the
                        // user's own record.
                        string url = "https://api.staffportal.example/portal/Application/GetApplicationDetails/" + Settings.CoDB + "/" + Settings.StaffID;
                        if (Settings.InspectStaffID != 0)
                        {
                            url = "https://api.staffportal.example/portal/Application/GetApplicationDetails/" + Settings.CoDB + "/" + Settings.InspectStaffID;
                        }
                        // The response body is read before the status is checked, but only a
                        // success status leads to parsing it.
                        var response = await LetsGetData.GetDataAuth(url);
                        var jsonSend = await response.Content.ReadAsStringAsync();

                        // On a non-success status nothing on the form changes, AlreadyLoaded stays
                        // false, and the next call of this method may try the fetch again.
                        if (response.IsSuccessStatusCode)
                        {
                            // Each record in the array overwrites the same inputs, so with several
                            // records the last one wins.
                            foreach (JObject content in JArray.Parse(jsonSend).Children<JObject>())
                            {
                                StaffRecord staffRecord = content.ToObject<StaffRecord>();
                                AccountHoldersNameInput.Text = staffRecord.BankAccountName;
                                AccountNumberInput.Text = staffRecord.BankAccountNumber;
                                AddressOneInput.Text = staffRecord.Street_1;
                                AddressTwoInput.Text = staffRecord.Street_2;
                                // Server dates must match dd/MM/yyyy HH:mm:ss exactly; "05/03/1990
                                // 00:00:00" is shown as "05/03/1990". Any other shape makes
                                // ParseExact throw, and the catch below then skips every field
                                // assigned after this one.
                                if (staffRecord.AddressSince != null)
                                {
                                    DateTime d = DateTime.ParseExact(staffRecord.AddressSince, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                    DateSinceInput.Text = d.ToString("dd/MM/yyyy");
                                }
                                BankNameInput.Text = staffRecord.BankName;
                                DistrictInput.Text = staffRecord.District;
                                if (staffRecord.DOB != null)
                                {
                                    DateTime d = DateTime.ParseExact(staffRecord.DOB, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                    DOBInput.Text = d.ToString("dd/MM/yyyy");
                                }
                                emailInput.Text = staffRecord.Email;
                                firstNameInput.Text = staffRecord.FirstName;
                                homeNumberInput.Text = staffRecord.HomeNo;
                                HouseNameNoInput.Text = staffRecord.House_No;
                                // Convert.ToBoolean accepts "True" or "False" in any letter case
                                // and turns null into false. Any other text throws a
                                // FormatException, which ends the fill through the catch below.
                                CanDriveSelection = Convert.ToBoolean(staffRecord.CanDrive);
                                middleNameInput.Text = staffRecord.MiddleName;
                                mobileNumberInput.Text = staffRecord.MobileNo;
                                NINoInput.Text = staffRecord.NINO;
                                NextOfKinInput.Text = staffRecord.NextOfKin;
                                NextOfKinNoInput.Text = staffRecord.NextofKinContact;
                                PostcodeInput.Text = staffRecord.Postcode;
                                RollNoInput.Text = staffRecord.RollNo;
                                // The SIA expiry uses the same exact server format as the
                                // address-since date and date of birth, with the same throwing
                                // behaviour.
                                if(staffRecord.SIAExpiry != null)
                                {
                                    DateTime d = DateTime.ParseExact(staffRecord.SIAExpiry, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                    SIAExpiryDateInput.Text = d.ToString("dd/MM/yyyy");
                                }
                                SIANoInput.Text = staffRecord.SIANO;
                                SortCodeInput.Text = staffRecord.BankSortcode;
                                lastNameInput.Text = staffRecord.LastName;
                                TownInput.Text = staffRecord.Post_Town;
                                UTRNoInput.Text = staffRecord.UTRNo;
                                photoUrl = staffRecord.StaffPhoto;
                                // Gender and marital status are used directly as picker indexes,
                                // so their numbers must line up with each picker's item order.
                                SexInput.SelectedIndex = staffRecord.Gender;
                                // These are held for the picker steps below, which run after the
                                // lists have been loaded.
                                CountryTemp = staffRecord.Country;
                                CountyTemp = staffRecord.County;
                                NationalityTemp = staffRecord.Nationality;
                                // The comparison is exact, so only the text "True" changes the
                                // button; any other value leaves its starting text. iOS gets
                                // "Yes", and other platforms get a different text value.
                                if (staffRecord.CanDrive == "True")
                                {
                                    if(Device.RuntimePlatform == "iOS")
                                    {
                                        TickBoxButton.Text = "Yes";
                                    } else
                                    {
                                        TickBoxButton.Text = "md-check-box";
                                    }
                                }
                                MaritalStatusInput.SelectedIndex = staffRecord.MaritalStatus;
                                // These server-only values have no input on this page. Copying
                                // them here carries them unchanged into the object that is saved
                                // at the end.
                                ApplicationDetails.UserCreated = staffRecord.UserCreated;
                                ApplicationDetails.PAYE = staffRecord.PAYE;
                                ApplicationDetails.SubcontractorID = staffRecord.SubcontractorID;
                                ApplicationDetails.BankAddress = staffRecord.BankAddress;
                                ApplicationDetails.AreaManager = staffRecord.AreaManager;
                                ApplicationDetails.WorkBase = staffRecord.WorkBase;
                                ApplicationDetails.SageEmpID = staffRecord.SageEmpID;
                                ApplicationDetails.TaxCode = staffRecord.TaxCode;
                                ApplicationDetails.SelfEmployed = staffRecord.SelfEmployed;
                                ApplicationDetails.Tags = staffRecord.Tags;
                            }
                            try
                            {
                                // A photo value naming a .jpg or .png file is left alone. Any
                                // other non-empty value is treated as base64 image bytes.
                                if (photoUrl != null && photoUrl != "" && !photoUrl.Contains(".jpg") && !photoUrl.Contains(".png"))
                                {
                                    byte[] imageAsBytes = Convert.FromBase64String(photoUrl);
                                    // FromStream takes a factory, so each load of the image builds
                                    // a new MemoryStream over the same decoded byte array.
                                    UserPhoto.Source = ImageSource.FromStream(() => new MemoryStream(imageAsBytes));
                                }
                            }
                            catch (Exception ex)
                            {
                                // Invalid base64 throws a FormatException. It is logged together
                                // with the raw photo value and does not stop the remaining steps.
                                string error = "There was an error whilst processing staff image (Application Personal Details Page) STAFF IMAGE: " + photoUrl + ", Exception: " + ex.Message;
                                new Audit().AuditLog(error);
                            }
                            // Set only inside the success branch, so a failed fetch or an
                            // exception earlier leaves the fetch open for another call.
                            AlreadyLoaded = true;

                            // When the user views their own record rather than inspecting one, the
                            // sort code, account number and roll number inputs are masked and
                            // Verified is cleared.
                            if (Settings.InspectStaffID == 0)
                            {
                                Verified = false;
                                SortCodeInput.IsPassword = true;
                                AccountNumberInput.IsPassword = true;
                                RollNoInput.IsPassword = true;
                            }
                        }
                        // Hidden here on the normal path. The call after the catch hides the
                        // dialog again whichever path ran.
                        Loading.Hide();
                    }
                    catch(Exception ex)
                    {
                        string error = "There was an error whilst loading user details (Application Personal Details Page): " + ex.Message;
                        new Audit().AuditLog(error);

                        Loading.Hide();
                    }
                    Loading.Hide();
                }
                // Captured after the profile visibility and staff data have been applied, before
                // the picker lists are set.
                HeightReq = MainGrid.Height;

                //Nationality
                try
                {
                    // Unlike countries and counties, nationalities are fetched from the server on
                    // every load instead of being read from a cached setting.
                    var response = await LetsGetData.GetDataAuth("https://api.staffportal.example/portal/staff/Nationalities/" + Settings.CoDB);
                    var json = await response.Content.ReadAsStringAsync();

                    JArray nationalitiesJson = JArray.Parse(json);
                    // i walks the array, and j stays -1 unless a name equals the server value; -1
                    // leaves the picker with no selection. For example, names ["A","B","C"] with
                    // NationalityTemp "B" give j = 1.
                    int i = 0;
                    int j = -1;
                    string[] Nationalities = new string[nationalitiesJson.Count];
                    foreach (JObject content in nationalitiesJson.Children<JObject>())
                    {
                        FixedList fixedList = content.ToObject<FixedList>();
                        Nationalities[i] = fixedList.Name;
                        // Only a non-zero Settings.StaffID allows a match here. When only
                        // InspectStaffID is set, the nationality picker is left unselected.
                        if(Settings.StaffID != 0 && fixedList.Name == NationalityTemp)
                        {
                            j = i;
                        }
                        i++;
                    }
                    // ItemsSource is assigned before SelectedIndex, because the index selects from
                    // the list already in place.
                    NationalityPicker.ItemsSource = Nationalities;
                    NationalityPicker.SelectedIndex = j;
                } catch (Exception ex)
                {
                    string error = "There was a critical error whilst getting nationalities (User Details): " + ex.Message;
                    new Audit().AuditLog(error);
                }

                //Countries
                try
                {
                    // The same unbounded poll as for the profile, here every 250 ms, waiting for
                    // another part of the app to fill the cached countries JSON.
                    while (Settings.Countries == "")
                    {
                        await Task.Delay(250);
                    }
                    // Parsed only after the wait, so an empty string never reaches JArray.Parse
                    // here.
                    JArray countriesJson = JArray.Parse(Settings.Countries);
                    int i = 0;
                    int j = -1;
                    string[] Countries = new string[countriesJson.Count];
                    foreach (JObject content in countriesJson.Children<JObject>())
                    {
                        FixedList fixedList = content.ToObject<FixedList>();
                        Countries[i] = fixedList.Name;
                        // Either id being non-zero allows a match. If a name appears more than
                        // once, the last matching index wins.
                        if (Settings.StaffID != 0 && fixedList.Name == CountryTemp || Settings.InspectStaffID != 0 && fixedList.Name == CountryTemp)
                        {
                            j = i;
                        }
                        i++;
                    }
                    CountryPicker.ItemsSource = Countries;
                    CountryPicker.SelectedIndex = j;
                } catch(Exception ex)
                {
                    string error = "There was an error whilst loading countries (Application Personal Details Page): " + ex.Message;
                    new Audit().AuditLog(error);
                }

                //Counties
                try
                {
                    // Counties use the same wait, fill and match steps as countries, against the
                    // cached Settings.Counties JSON.
                    while(Settings.Counties == "")
                    {
                        await Task.Delay(250);
                    }
                    JArray countiesJson = JArray.Parse(Settings.Counties);
                    int i = 0;
                    int j = -1;
                    string[] Counties = new string[countiesJson.Count];
                    foreach (JObject content in countiesJson.Children<JObject>())
                    {
                        FixedList fixedList = content.ToObject<FixedList>();
                        Counties[i] = fixedList.Name;
                        if (Settings.StaffID != 0 && fixedList.Name == CountyTemp || Settings.InspectStaffID != 0 && fixedList.Name == CountyTemp)
                        {
                            j = i;
                        }
                        i++;
                    }
                    CountyPicker.ItemsSource = Counties;
                    CountyPicker.SelectedIndex = j;
                } catch (Exception ex)
                {
                    string error = "There was an error whilst loading counties (Application Personal Details Page): " + ex.Message;
                    new Audit().AuditLog(error);
                }

                try
                {
                    // Values are read back from the inputs rather than from the staff record, so
                    // whatever is on screen, including empty or null text, is what gets saved.
                    ApplicationDetails.AccountHoldersName = AccountHoldersNameInput.Text;
                    ApplicationDetails.AccountNo = AccountNumberInput.Text;
                    ApplicationDetails.AddressLineOne = AddressOneInput.Text;
                    ApplicationDetails.AddressLineTwo = AddressTwoInput.Text;
                    // The date-since text must be exactly dd/MM/yyyy. ParseExact throws otherwise,
                    // which jumps to this block's catch and leaves every later property of the
                    // object unset for this pass.
                    if (DateSinceInput.Text != null)
                    {
                        ApplicationDetails.AddressSince = DateTime.ParseExact(DateSinceInput.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    }
                    // AddressTo is always the time of this load, not a value entered on the form.
                    ApplicationDetails.AddressTo = DateTime.Now;
                    ApplicationDetails.BankName = BankNameInput.Text;
                    // SelectedItem is null when SelectedIndex is -1, so Country keeps its previous
                    // value (null for a new object) when nothing matched.
                    if (CountryPicker.SelectedItem != null)
                    {
                        ApplicationDetails.Country = CountryPicker.SelectedItem.ToString();
                    }
                    // The index is stored even when nothing is selected, so -1 marks that no
                    // country was chosen.
                    ApplicationDetails.CountryIndex = CountryPicker.SelectedIndex;
                    if (CountyPicker.SelectedItem != null)
                    {
                        ApplicationDetails.County = CountyPicker.SelectedItem.ToString();
                    }
                    ApplicationDetails.CountyIndex = CountyPicker.SelectedIndex;
                    ApplicationDetails.District = DistrictInput.Text;
                    try
                    {
                        if (DOBInput.Text != null)
                        {
                            // Date of birth uses TryParseExact, so a value that does not parse is
                            // logged and ApplicationDetails.DOB keeps its previous value instead
                            // of aborting the save.
                            if (DateTime.TryParseExact(DOBInput.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime DOBTemp))
                            {
                                ApplicationDetails.DOB = DOBTemp;
                            }
                            else
                            {
                                string error = "There was an error whilst parsing the DOB (Application Personal Details Page): " + DOBInput.Text + " could not be parsed.";
                                new Audit().AuditLog(error);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        string error = "There was an error whilst parsing the DOB  (Application Personal Details Page): " + ex.Message;
                        new Audit().AuditLog(error);
                    }
                    ApplicationDetails.EmailAddress = emailInput.Text;
                    ApplicationDetails.Forename = firstNameInput.Text;
                    ApplicationDetails.HomeNo = homeNumberInput.Text;
                    ApplicationDetails.HouseNameNo = HouseNameNoInput.Text;
                    ApplicationDetails.LegallyEntitleToDrive = CanDriveSelection;
                    // Marital status stores the picker index, not the item text as the other
                    // pickers do.
                    if (MaritalStatusInput.SelectedItem != null)
                    {
                        ApplicationDetails.MaritalStatus = MaritalStatusInput.SelectedIndex;
                    }
                    ApplicationDetails.Middlename = middleNameInput.Text;
                    ApplicationDetails.MobNo = mobileNumberInput.Text;
                    if (NationalityPicker.SelectedItem != null)
                    {
                        ApplicationDetails.Nationality = NationalityPicker.SelectedItem.ToString();
                    }
                    ApplicationDetails.NINo = NINoInput.Text;
                    ApplicationDetails.NoK = NextOfKinInput.Text;
                    ApplicationDetails.NoKNo = NextOfKinNoInput.Text;
                    ApplicationDetails.Postcode = PostcodeInput.Text;
                    ApplicationDetails.RollNo = RollNoInput.Text;
                    if (SexInput.SelectedItem != null)
                    {
                        ApplicationDetails.Sex = SexInput.SelectedItem.ToString();
                    }
                    try
                    {
                        if (SIAExpiryDateInput.Text != null)
                        {
                            // DateTime.TryParse without a culture argument uses the device's
                            // current culture. A value such as "05/03/2024", written by the
                            // dd/MM/yyyy format above, is read according to that culture's day and
                            // month order.
                            if (DateTime.TryParse(SIAExpiryDateInput.Text, out DateTime SIAExpiryTemp))
                            {
                                ApplicationDetails.SIAExpiry = SIAExpiryTemp;
                            }
                            else
                            {
                                string error = "There was an error whilst parsing the DOB (Application Personal Details Page): " + SIAExpiryDateInput.Text + " could not be parsed.";
                                new Audit().AuditLog(error);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        string error = "There was an error whilst parsing the SIAExpiry (Application Personal Details Page): " + ex.Message;
                        new Audit().AuditLog(error);
                    }
                    ApplicationDetails.SIANo = SIANoInput.Text;
                    ApplicationDetails.SortCode = SortCodeInput.Text;
                    ApplicationDetails.Surname = lastNameInput.Text;
                    ApplicationDetails.Town = TownInput.Text;
                    ApplicationDetails.UTRNo = UTRNoInput.Text;
                    // The signature and photo values are the raw strings held in the page fields,
                    // not anything read back from controls.
                    ApplicationDetails.Signature = dataUrl;
                    ApplicationDetails.StaffPhoto = photoUrl;
                    // Residence type is only read back here; nothing in this method selects it
                    // from the staff record.
                    if (ResidenceTypePicker.SelectedItem != null)
                    {
                        ApplicationDetails.ResidenceType = ResidenceTypePicker.SelectedItem.ToString();
                    }
                    ApplicationDetails.ResidenceTypeIndex = ResidenceTypePicker.SelectedIndex;
                    // After this if/else, the key always maps to this page's ApplicationDetails
                    // instance. The fresh object added first is replaced immediately.
                    if (Application.Current.Properties.ContainsKey("ApplicationDetails") == false)
                    {
                        Application.Current.Properties.Add("ApplicationDetails", new ApplicationDetails());
                        Application.Current.Properties["ApplicationDetails"] = ApplicationDetails;
                    }
                    else
                    {
                        Application.Current.Properties["ApplicationDetails"] = ApplicationDetails;
                    }
                }
                catch (Exception ex)
                {
                    string error = "There was an error whilst saving details (Application Personal Details Page): " + ex.Message;
                    new Audit().AuditLog(error);
                }
                // Stores the object again in its own try, so it reaches
                // Application.Current.Properties even when the block above threw part-way, for
                // example on a bad date-since value.
                try
                {
                    if (Application.Current.Properties.ContainsKey("ApplicationDetails") == false)
                    {
                        Application.Current.Properties.Add("ApplicationDetails", new ApplicationDetails());
                        Application.Current.Properties["ApplicationDetails"] = ApplicationDetails;
                    }
                    else
                    {
                        Application.Current.Properties["ApplicationDetails"] = ApplicationDetails;
                    }
                }
                catch (Exception ex)
                {
                    string error = "There was an error whilst saving details (Application Personal Details Page): " + ex.Message;
                    new Audit().AuditLog(error);
                }
                // Caps the grid's requested height at 1800 when its current height exceeds that. A
                // smaller grid keeps its existing request.
                if (MainGrid.Height > 1800)
                {
                    MainGrid.HeightRequest = 1800;
                }
            }
            catch (Exception ex)
            {
                // Only a JSON read failure with this exact message shows the user an alert. Any
                // other exception that reaches this point ends loading with no alert and no audit
                // entry.
                if(ex.Message.Contains("Error reading JArray from JsonReader. Path '', line 0, position 0."))
                {
                    await UserDialogs.Instance.AlertAsync("There does not appear to be a suitable profile to load these details into, please contact support for further advice", "Alert", "Ok");
                }
            }
        }
    }
}
