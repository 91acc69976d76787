/*
 * Drives the job application wizard end to end through scripted Session commands, then reads the
 * backend store through s.Data to check what was saved. The applicant path goes through
 * StartApplication, which registers and fills the identity fields; the other tests reach the same
 * page through User Details or HR after LogInTests.LogIn. Each test builds its own Session inside
 * a using block, so data written in one test is not seen by another. Assertions check both the
 * rendered text in s.Screen and the stored records, so a change to either the page layout or the
 * saved field names shows up here.
 */
using System.Linq;
using Xunit;

namespace ZALTALIA.Tests
{
    // The job application wizard (ApplicationPage and its tabs), from the app's start on the phone against the backend.
    public class ApplicationTests
    {
        /// <summary>
        /// Registers through Apply with the ZALSEC company code, picks the General application,
        /// then refills the Details identity fields and email. The mobile number is a parameter, so
        /// the same steps can start a fresh applicant or reuse a number the backend already holds.
        /// </summary>
        static void StartApplication(Session s, string mobile) =>
            s.Run("tap Apply", "answer Ok", "type coShortNameInput ZALSEC", "type firstNameInput Ann", "type lastNameInput Lee",
                "type mobileNumberInput " + mobile, "tap Start Application", "answer General",
                "type firstNameInput Ann", "type lastNameInput Lee", "type mobileNumberInput " + mobile, "type emailInput ann@mail.example");

        [Fact]
        public void ApplicantFillsEveryTabAndFinishes()
        {
            using var s = new Session();
            StartApplication(s, "07700900555");
            // Fills the rest of the Details tab: date of birth, postcode, the date lived there,
            // the GDPR signature and the photo. The later tabs and the saved record are checked
            // against these values.
            s.Run("tap DOBInput", "date Select a Date 1990-05-17", "type PostcodeInput AB1 2CD", "tap DateSinceInput", "date Select Date 2020-03-01",
                "tap GDPR Statement", "tap Sign", "sign PadView", "tap Save", "tap UserPicture", "tap Close Photo");
            s.Run("tap Addresses", "tap AddAddressButton");
            // The new address form opens with the postcode already typed on the Details tab, so
            // the Details values must be set before this tab is used.
            Assert.Contains("Entry PostcodeInput = \"AB1 2CD\"", s.Screen);
            s.Run("tap Save Address");
            // The address row shows the DateSinceInput value as month and year, so 2020-03-01
            // appears as "Mar 2020".
            Assert.Contains("AB1 2CD | Mar 2020", s.Screen);
            s.Run("tap Employment", "tap AddEmploymentReferencesButton", "pick EmploymentStatusPicker Employed",
                "tap StartDateInput", "date Start Date 2019-01-10", "tap TickBoxButton", "type CompanyNameInput Acme Guards", "tap Save Employment");
            // The row shows the start date the same way, so 2019-01-10 appears as "Jan 2019".
            Assert.Contains("Employed | Acme Guards | Jan 2019", s.Screen);
            s.Run("tap References", "tap AddPersonalReferencesButton", "pick PersonalRelationshipPicker Friend", "type ForenameInput Carol",
                "type SurenameInput Jones", "tap StartDateInput", "date Address From 2015-06-01", "tap Save Reference");
            // Answers the first custom question with Yes; ApplicationAnswers is checked for that
            // value below.
            s.Run("tap Questions", "select CustomQuestionsList 0", "answer Yes", "tap Finish", "tap FinishApplicationButton");
            Assert.Contains("Your application has completed You will", s.Screen);
            s.Run("answer Ok");
            Assert.StartsWith("[LogIn]", s.Screen);

            // Single with the applicant's mobile number fails if finishing the wizard created no
            // Staff record or more than one. Its StaffID is then used to find the child records.
            var ann = s.Data.Items("Staff", "ZAL042").Single(p => (string)p["MobileNo"] == "07700900555");
            long id = (long)ann["StaffID"];
            Assert.Equal("Lee", (string)ann["LastName"]);
            // DOB is stored as day, month and two-digit year, so the date 1990-05-17 becomes
            // "170590".
            Assert.Equal("170590", (string)ann["DOB"]);
            // The signature is stored as a PNG data URI, not as a file reference.
            Assert.StartsWith("data:image/png;base64,", (string)ann["GDPRsignature"]);
            Assert.False(string.IsNullOrEmpty((string)ann["StaffPhoto"]));
            // Each other tab's record is linked by StaffID alone, and Single requires exactly one
            // of each for the new applicant.
            Assert.Equal("AB1 2CD", (string)s.Data.Items("Addresses").Single(a => (long)a["StaffID"] == id)["Postcode"]);
            Assert.Equal("Acme Guards", (string)s.Data.Items("EmploymentReferences").Single(a => (long)a["StaffID"] == id)["CompanyName"]);
            Assert.Equal("Carol", (string)s.Data.Items("PersonalReferences").Single(a => (long)a["StaffID"] == id)["ReferenceForename"]);
            Assert.Equal("Yes", (string)s.Data.Items("ApplicationAnswers").Single(a => (long)a["StaffID"] == id)["Answer"]);
        }

        [Fact]
        public void StaffUpdateTheirDetailsFromUserDetails()
        {
            using var s = new Session();
            LogInTests.LogIn(s, LogInTests.Priya, LogInTests.PriyaPin);
            s.Dismiss();
            s.Run("menu User Details");
            Assert.DoesNotContain("dialog:", s.Screen);
            // The stored DOB "020795" for staff 102 is shown as 02/07/1995, the reverse of the
            // format asserted when a record is saved.
            Assert.Contains("Entry DOBInput = \"02/07/1995\"", s.Screen);
            Assert.Contains("Entry NextOfKinInput = \"Raj Shah\"", s.Screen);
            // The fields are only saved once Update and then FinishApplicationButton are tapped.
            // Moving to Questions only checks that the saved answer is loaded.
            s.Run("type homeNumberInput 01130000001", "type NextOfKinNoInput 07700900999", "tap Questions");
            Assert.Contains("SIA licence?* | Yes", s.Screen);
            s.Run("tap Update", "tap FinishApplicationButton");
            Assert.Contains("Your details have been updated [Ok]", s.Screen);
            s.Run("answer Ok");
            Assert.StartsWith("[Schedule]", s.Screen);
            var priya = s.Data.Staff("ZAL042", 102);
            Assert.Equal("01130000001", (string)priya["HomeNo"]);
            // After the update the DOB is still "020795", so reading it into the dd/MM/yyyy entry
            // and saving it back must round-trip unchanged.
            Assert.Equal("020795", (string)priya["DOB"]);
            s.Dismiss();
            s.Run("menu User Details");
            s.Dismiss();
            Assert.Contains("Entry homeNumberInput = \"01130000001\"", s.Screen);
            Assert.Contains("Entry NextOfKinNoInput = \"07700900999\"", s.Screen);
            // A DateSinceInput with no stored value shows as an empty entry rather than a default
            // date.
            Assert.Contains("Entry DateSinceInput = \"\"", s.Screen);
            s.Run("menu");
            // Leaving User Details through the menu shows the reminder to save on the update tab.
            Assert.Contains("Please ensure you have gone to the update tab and saved your changes", s.Screen);
        }

        [Fact]
        public void BankDetailsStayMaskedUntilTheStaffsOwnPinIsEntered()
        {
            using var s = new Session();
            LogInTests.LogIn(s, LogInTests.Priya, LogInTests.PriyaPin);
            s.Dismiss();
            s.Run("menu User Details");
            s.Dismiss();
            // The sort code is masked on load and is only revealed after a PIN prompt, which
            // compares against the logged-in staff member's own PIN.
            Assert.Contains("Entry SortCodeInput = \"********\"", s.Screen);
            s.Run("tap SortCodeInput", "answer 429999");
            Assert.Contains("The entered pin was incorrect", s.Screen);
            s.Run("answer Ok", "tap SortCodeInput", "answer " + LogInTests.PriyaPin);
            Assert.Contains("Entry SortCodeInput = \"40-11-62\"", s.Screen);
        }

        [Fact]
        public void ManagerViewsAndUpdatesStaffDetailsFromHR()
        {
            using var s = new Session();
            LogInTests.LogIn(s, LogInTests.Dan, LogInTests.DanPin);
            s.Dismiss();
            // Row 1 of the HR list is Priya; View Staff Details opens the same ApplicationPage,
            // filled with her record.
            s.Run("menu HR", "select listView 1", "answer View Staff Details");
            Assert.StartsWith("[ApplicationPage]", s.Screen);
            Assert.Contains("Entry firstNameInput = \"Priya\"", s.Screen);
            // Opened by a manager, the page adds Documents and Update tabs after the application
            // tabs.
            Assert.Contains("| Documents | Update", s.Screen);
            s.Run("type NINoInput QQ123456C", "tap Questions");
            Assert.Contains("SIA licence?* | Yes", s.Screen);
            s.Run("tap Update", "tap FinishApplicationButton", "answer Ok");
            Assert.StartsWith("[HR]", s.Screen);
            Assert.Equal("QQ123456C", (string)s.Data.Staff("ZAL042", 102)["NINO"]);
            // Saving from HR keeps staff 102's existing answer; Single also requires that it was
            // not duplicated.
            Assert.Equal("Yes", (string)s.Data.Items("ApplicationAnswers").Single(a => (long)a["StaffID"] == 102)["Answer"]);
        }

        [Fact]
        public void ApplicationWithAKnownMobileNumberFailsWithTheServersReason()
        {
            using var s = new Session();
            // Uses Priya's mobile number, which already belongs to a staff record, so the server
            // must refuse the application.
            StartApplication(s, LogInTests.Priya);
            s.Run("tap Finish", "tap FinishApplicationButton");
            Assert.Contains("Application Failed", s.Screen);
            Assert.Contains("this mobile number already exists", s.Screen);
            s.Run("answer Ok");
            Assert.StartsWith("[ApplicationPage]", s.Screen);
            // The store must still hold 4 ZAL042 staff records after the refusal, and the app
            // stays on ApplicationPage so the applicant can correct the details.
            Assert.Equal(4, s.Data.Items("Staff", "ZAL042").Count());
        }
    }
}
