/*
 * Drives the app's log-in page through a Session that runs scripted steps (typing, taps, dialog
 * answers, toggles, signatures, menu picks) and then checks the rendered screen text and the
 * Session's data store. Each test builds its own Session in a using block, so changes made to the
 * data, such as an added staff record or a removed policy document, stay inside that test. Steps
 * passed to one Run call are carried out in order, and each step acts on whatever screen the step
 * before it left. The LogIn helper is shared by most tests, and they read the outcome from
 * s.Screen.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;
using ZALTALIA.Server;

namespace ZALTALIA.Tests
{
    // The log in page's jobs, from the app's start on the phone against the backend.
    public class LogInTests
    {
        /// <summary>
        /// Mobile number and PIN pairs for staff records the Session's data is expected to hold;
        /// the third pair gets the manager menu in the tests below.
        /// </summary>
        public const string Priya = "07700900102", PriyaPin = "425678", Sam = "07700900101", SamPin = "421234", Dan = "07700900103", DanPin = "429012";

        /// <summary>
        /// The number goes into userNameInput, the PIN into password, and then Log In is tapped, in
        /// that order.
        /// </summary>
        public static void LogIn(Session s, string mobile, string pin) => s.Run("type userNameInput " + mobile, "type password " + pin, "tap Log In");

        [Fact]
        public void StaffLogInOpensTheScheduleAndTheStaffMenu()
        {
            using var s = new Session();
            // an earlier, hidden record of the same number and PIN
            var hidden = (JsonObject)s.Data.Staff("ZAL042", 102).DeepClone();
            hidden["StaffID"] = 199;
            hidden["Hide"] = true;
            s.Data.List("Staff").Add(hidden);
            LogIn(s, Priya, PriyaPin);
            Assert.StartsWith("[Schedule]", s.Screen);
            Assert.Contains("North Gate Retail Park", s.Screen);
            s.Dismiss();
            s.Run("menu");
            Assert.Contains("Payment Advice", s.Screen);
            Assert.Contains("Zaltalia Security Ltd", s.Screen);
            // A staff-role menu must not list Management, which the manager test expects to see.
            Assert.DoesNotContain("Management", s.Screen);
        }

        [Fact]
        public void WrongPinOrEmptyFieldGetsTheAppsMessageAndStaysOnLogIn()
        {
            using var s = new Session();
            LogIn(s, Priya, "429999");
            Assert.Contains("Invalid mobile number or PIN entered", s.Screen);
            // "type password " followed by nothing empties the PIN field, so the next tap gives
            // the empty-field message rather than the invalid-PIN one.
            s.Run("answer Ok", "type password ", "tap Log In");
            Assert.Contains("You must enter a Mobile Number and Password before trying to log in.", s.Screen);
            Assert.StartsWith("[LogIn]", s.Screen);
        }

        [Fact]
        public void ManagerLogInShowsTheManagersPages()
        {
            using var s = new Session();
            LogIn(s, Dan, DanPin);
            s.Dismiss();
            s.Run("menu");
            // Each of these manager-only entries must appear in the opened menu.
            foreach (var page in new[] { "Form Definitions", "Manage Tasking", "Anomalous Shifts", "HR", "Management", "Overview" })
                Assert.Contains(page, s.Screen);
        }

        [Fact]
        public void RememberMeFillsTheDetailsAfterLogOut()
        {
            using var s = new Session();
            // rMeSwitch is toggled before Log In is tapped, so after log out the number should
            // still be filled in and the switch should still be on.
            s.Run("type userNameInput " + Priya, "type password " + PriyaPin, "toggle rMeSwitch", "tap Log In");
            s.Dismiss();
            s.Run("menu", "tap LogOut");
            Assert.StartsWith("[LogIn]", s.Screen);
            Assert.Contains("Entry userNameInput = \"" + Priya + "\"", s.Screen);
            Assert.Contains("Switch rMeSwitch on", s.Screen);
        }

        [Fact]
        public void ForgottenPinIsRegenerated()
        {
            using var s = new Session();
            s.Run("type userNameInput " + Priya, "tap Forgotten PIN", "answer Yes");
            Assert.Contains("You have successfully regenerated your pin for Zaltalia Security Ltd", s.Screen);
            // The regenerated PIN is read from the store rather than the screen, and a fresh login
            // with it proves it works.
            string pin = (string)s.Data.Staff("ZAL042", 102)["Pin"];
            Assert.NotEqual(PriyaPin, pin);
            s.Run("answer Ok");
            LogIn(s, Priya, pin);
            Assert.StartsWith("[Schedule]", s.Screen);
        }

        [Fact]
        public void ForgottenPinOfANumberAtTwoCompaniesNamesThePickedCompany()
        {
            using var s = new Session();
            // The number belongs to two companies, so the last answer picks one by company name
            // and staff ID, and only staff 104's PIN is then checked as changed.
            s.Run("type userNameInput 07700900104", "tap Forgotten PIN", "answer Yes", "answer Zaltalia Security Ltd: 104");
            Assert.Contains("You have successfully regenerated your pin for Zaltalia Security Ltd", s.Screen);
            Assert.NotEqual("423456", (string)s.Data.Staff("ZAL042", 104)["Pin"]);
        }

        [Fact]
        public void ApplicantRegistersAndGetsTheApplication()
        {
            using var s = new Session();
            // "answer General" picks an option in the dialog that follows Start Application.
            s.Run("tap Apply", "answer Ok", "type coShortNameInput ZALSEC", "type firstNameInput Ann", "type lastNameInput Lee",
                "type mobileNumberInput 07700900555", "tap Start Application", "answer General");
            Assert.StartsWith("[ApplicationPage]", s.Screen);
            Assert.Contains("tabs: *Details*", s.Screen);
            // A screen without a "loading:" line means the application page has finished loading.
            Assert.DoesNotContain("loading:", s.Screen);
        }

        [Fact]
        public void UnknownCompanyCodeIsRefused()
        {
            using var s = new Session();
            s.Run("tap Apply", "answer Ok", "type coShortNameInput NOSUCH", "type firstNameInput Ann", "type lastNameInput Lee",
                "type mobileNumberInput 07700900555", "tap Start Application");
            // These are the same steps as the applicant test, but with an unknown code they stop
            // at the error message before any option dialog.
            Assert.Contains("That is not a valid company code", s.Screen);
        }

        [Fact]
        public void PrivacyStatementAndCompanyDocumentsAreSignedBeforeTheMenu()
        {
            using var s = new Session();
            // This staff record must sign the privacy statement and then two company documents,
            // and each Sign, sign PadView and Save sequence signs the document on screen.
            LogIn(s, Sam, SamPin);
            s.Run("answer Ok");
            Assert.Contains("GDPRPrivacyPolicy.pdf", s.Screen);
            s.Run("tap Sign", "sign PadView", "tap Save");
            Assert.Contains("StaffHandbook.pdf", s.Screen);
            Assert.NotNull(s.Data.Staff("ZAL042", 101)["PrivacyPolicyConfirmed"]);
            // Removing document 501 makes the next save fail and keeps the handbook shown; putting
            // it back lets the same steps succeed, this time followed by an "answer Ok".
            var handbook = s.Data.Items("PolicyDocs").Single(d => Store.L(d["ID"]) == 501);
            s.Data.List("PolicyDocs").Remove(handbook);
            s.Run("tap Sign", "sign PadView", "tap Save");
            Assert.Contains("There was an error whilst saving your signature", s.Screen);
            s.Run("answer Ok");
            Assert.Contains("StaffHandbook.pdf", s.Screen);
            s.Data.List("PolicyDocs").Add(handbook);
            s.Run("tap Sign", "sign PadView", "tap Save", "answer Ok");
            Assert.Contains("HealthandSafetyPolicy.pdf", s.Screen);
            s.Run("tap Sign", "sign PadView", "tap Save", "answer Ok");
            Assert.StartsWith("[Schedule]", s.Screen);
        }

        [Fact]
        public void CancellingTheDocumentsStaysOnLogIn()
        {
            using var s = new Session();
            LogIn(s, Sam, SamPin);
            // Cancel returns to log in, and the next login has to go through all three signatures
            // again before the schedule opens.
            s.Run("answer Ok", "tap Cancel");
            Assert.StartsWith("[LogIn]", s.Screen);
            Assert.Contains("Button LoginButton \"Log In\"", s.Screen);
            LogIn(s, Sam, SamPin);
            s.Run("answer Ok", "tap Sign", "sign PadView", "tap Save", "tap Sign", "sign PadView", "tap Save", "answer Ok", "tap Sign", "sign PadView", "tap Save", "answer Ok");
            Assert.StartsWith("[Schedule]", s.Screen);
        }

        [Fact]
        public void AdminLogInOpensManagement()
        {
            using var s = new Session();
            s.Run("tap Admin", "type AdminInput admin@zaltalia.example", "type AdminPassword 428888", "tap Log in");
            Assert.StartsWith("[ManageStaff]", s.Screen);
        }

        [Fact]
        public void HelpGuideShowsAndSupportIsCalled()
        {
            // This Session is given a fixed GPS position as text.
            using var s = new Session(gps: "51.5074,-0.1278");
            s.Run("tap HelpButton");
            Assert.Contains("LoggingIn.png", s.Screen);
            s.Run("tap Call Support");
            // Only the start of the opened tel: link is checked.
            Assert.Contains("opened: tel:0800", s.Screen);
            s.Run("tap HelpCancelButton");
            Assert.Contains("Button LoginButton", s.Screen);
        }

        [Fact]
        public void MenuOpensEachPageOfTheRoleAndLogOutReturnsToLogIn()
        {
            using var s = new Session();
            LogIn(s, Dan, DanPin);
            s.Dismiss();
            s.Run("menu");
            // Menu entries are lines that start with four spaces and "["; the title is the trimmed
            // text after the first "|", so "    [x] | HR" gives "HR".
            var titles = s.Screen.Split('\n').Where(l => l.StartsWith("    [")).Select(l => l.Substring(l.IndexOf('|') + 1).Trim()).ToList();
            // Requiring at least ten titles catches a parse that matched nothing, and the screen
            // text becomes the failure message.
            Assert.True(titles.Count >= 10, s.Screen);
            foreach (var title in titles)
            {
                // "menu " plus a title opens that page, whose screen must then contain "] "
                // followed by the title.
                s.Run("menu " + title);
                s.Dismiss();
                Assert.Contains("] " + title, s.Screen);
            }
            s.Run("menu", "tap LogOut");
            Assert.StartsWith("[LogIn]", s.Screen);
        }
    }
}
