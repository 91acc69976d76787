/*
 * End-to-end tests that drive the app on a headless phone against a backend started for each test,
 * checking both the rendered screen text and the records the backend's store holds under "ZAL042".
 * Each test builds a Session, sets the phone's location, logs a staff member in through
 * LogInTests, closes the start-up dialogs, then runs text commands. The Priya and Dan helpers wrap
 * that start-up sequence, and Task looks up one task record by id. Session sets process-wide
 * environment variables, which is why test parallelization is disabled at assembly level.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;
using ZALTALIA.Server;

namespace ZALTALIA.Tests
{
    // Tasks (managing, viewing, doing, tags), Overview, Documentation, vetting documents and the side menu's header buttons.
    public class TaskingTests
    {
        /// <summary>
        /// Phone command that gives the phone a fix at North Gate; the duress test expects the
        /// latitude 51.5074 back from it.
        /// </summary>
        const string NorthGate = "gps 51.5074 -0.1278";

        // Priya is booked on at North Gate; Dan is the manager.
        static Session Priya(params string[] then)
        {
            // A default session runs as Android with no location fix, so the only fix comes from
            // the gps command on the next line.
            var s = new Session();
            // The location is set before log-in, so the log-in happens with a fix at North Gate.
            s.Run(NorthGate);
            LogInTests.LogIn(s, LogInTests.Priya, LogInTests.PriyaPin);
            // Dismiss answers each open dialog, up to ten, with Cancel for an action sheet or the
            // last button otherwise, so the commands in `then` start from the screen left behind.
            s.Dismiss();
            // Run asserts after every command, so a crash or a "? " screen fails the test inside
            // the helper, before the session is returned.
            s.Run(then);
            return s;
        }

        /// <summary>
        /// This is the same start-up sequence as Priya but with the manager's credentials; a change
        /// to one usually belongs in both.
        /// </summary>
        static Session Dan(params string[] then)
        {
            var s = new Session();
            s.Run(NorthGate);
            LogInTests.LogIn(s, LogInTests.Dan, LogInTests.DanPin);
            s.Dismiss();
            s.Run(then);
            return s;
        }

        /// <summary>
        /// Single throws when no task, or more than one task, has this TaskID, so a duplicated id
        /// fails the test instead of choosing one.
        /// </summary>
        static JsonObject Task(Session s, long id) => s.Data.Items("Tasks", "ZAL042").Single(t => Store.L(t["TaskID"]) == id);

        [Fact]
        public void ShiftTasksShowOnTheListAndMapAndColleaguesToggle()
        {
            using var s = Priya();
            // Sam's shift record is edited in the store before the task screen is opened. Its
            // start moves to one hour ago, and its booking point moves 0.0002° in each direction,
            // roughly 25 m from Priya's fix.
            JsonObject sam = s.Data.Items("Shifts", "ZAL042").Single(x => Store.L(x["RotaShiftID"]) == 7001);
            sam["ShiftStart"] = DateTime.Now.AddHours(-1).ToString("yyyy-MM-dd HH:mm:ss"); // Sam works beside Priya
            sam["BookingLat"] = 51.5076; sam["BookingLong"] = -0.1280;
            s.Run("select ShiftListView 0", "answer View Tasks");
            Assert.StartsWith("[Tasking]", s.Screen);
            // The map pins list both tasks, while list row 1 holds the fire-exit task.
            Assert.Contains("pins: Check the loading bay doors are locked; Check the fire exits are clear", s.Screen);
            Assert.Contains("[1] Check the fire exits are clear", s.Screen);
            // Colleagues toggles: the first tap adds Sam to the pins, and the second tap removes
            // him again.
            s.Run("tap Colleagues");
            Assert.Contains("; Sam Carter", s.Screen);
            s.Run("tap Colleagues");
            Assert.DoesNotContain("Sam Carter", s.Screen);
            s.Run("tap Map");
            Assert.DoesNotContain("Map myMap", s.Screen);
        }

        [Fact]
        public void DoingATaskRecordsTheResponseAndATaskNeedingAFormOpensIt()
        {
            // The first task is confirmed with Yes, and "All locked" is typed as its response.
            using var s = Priya("select ShiftListView 0", "answer View Tasks", "select listView 0", "answer Yes", "answer All locked");
            Assert.Contains("The task has been completed.", s.Screen);
            s.Run("answer Ok");
            Assert.Contains("[0] Check the loading bay doors are locked | Priya Shah", s.Screen);
            // Single also asserts that exactly one completion was stored, recorded against Priya's
            // shift 7003.
            JsonObject done = s.Data.Items("CompletedTasks", "ZAL042").Single();
            Assert.Equal("All locked", (string)done["ResponseText"]);
            Assert.Equal(7003, Store.L(done["ShiftID"]));
            // The second task needs a form, so confirming it opens the occurrences forms instead
            // of asking for a response.
            s.Run("select listView 1", "answer Yes");
            Assert.StartsWith("[OccurrencesForms]", s.Screen);
            Assert.Contains("Patrol Check", s.Screen);
        }

        [Fact]
        public void ScanningATagOrAQrCodeGivesItsTaskAndAnUnknownTagIsRefused()
        {
            using var s = Priya("nfc NG-TAG-01");
            Assert.Contains("Confirm \"Check the loading bay doors are locked\" Complete this task now?", s.Screen);
            // The QR scan reaches the same task lookup as NFC, through the side menu.
            s.Run("answer No", "menu", "tap QRCode", "scan NG-TAG-02");
            Assert.Contains("Confirm \"Check the fire exits are clear\"", s.Screen);
            s.Run("answer No", "nfc NO-SUCH-TAG");
            Assert.Contains("The tag NO-SUCH-TAG was not recognised.", s.Screen);
            // Both known tags are recorded in scan order even though each confirmation was
            // answered No. The unknown tag adds no record.
            Assert.Equal(new long[] { 1301, 1302 }, s.Data.Items("TagScans", "ZAL042").Select(t => Store.L(t["TaskID"])));
            Assert.All(s.Data.Items("TagScans", "ZAL042"), t => Assert.Equal(7003, Store.L(t["ShiftID"])));
        }

        [Fact]
        public void ATaskSetForTheStaffMemberIsOfferedAfterLogInAndDone()
        {
            // The helper isn't used here because TaskToDoID must be set on staff 102 before
            // log-in.
            using var s = new Session();
            s.Data.Staff("ZAL042", 102)["TaskToDoID"] = 1301;
            s.Run(NorthGate);
            LogInTests.LogIn(s, LogInTests.Priya, LogInTests.PriyaPin);
            // This closes the first post-log-in dialog; the set task's confirmation follows it.
            s.Run("answer OK");
            Assert.Contains("Confirm \"Check the loading bay doors are locked\" Complete this task now?", s.Screen);
            s.Run("answer Yes", "answer Locked");
            Assert.Contains("The task has been completed.", s.Screen);
            // After the task is done, its TaskToDoID goes back to 0, so it is not offered again.
            Assert.Equal(0, Store.L(s.Data.Staff("ZAL042", 102)["TaskToDoID"]));
            Assert.Equal("Locked", (string)s.Data.Items("CompletedTasks").Single()["ResponseText"]);
        }

        [Fact]
        public void ATagScannedOfflineIsKeptAndTheSyncButtonUploadsIt()
        {
            using var s = Priya();
            // The real server URL is saved and restored in finally. The variable is process-wide,
            // and later commands in this test need the backend. Loopback port 9 gives no
            // connection.
            string server = Environment.GetEnvironmentVariable("ZALTALIA_SERVER");
            Environment.SetEnvironmentVariable("ZALTALIA_SERVER", "http://127.0.0.1:9"); // no connection
            try { s.Run("nfc NG-TAG-01"); }
            finally { Environment.SetEnvironmentVariable("ZALTALIA_SERVER", server); }
            Assert.Contains("The tag has been saved and will be uploaded when you sync.", s.Screen);
            // While offline, the scan reached no backend record.
            Assert.Empty(s.Data.Items("TagScans"));
            // The sync button uploads the scan that was kept on the phone, now that the server is
            // reachable again.
            s.Run("answer Ok", "menu", "tap SyncButton");
            Assert.Contains("The backlog of NFC tags has been uploaded.", s.Screen);
            Assert.Equal(1301, Store.L(s.Data.Items("TagScans", "ZAL042").Single()["TaskID"]));
        }

        [Fact]
        public void ManagerEditsATaskDefinition()
        {
            using var s = Dan("menu Manage Tasking", "select ViewTasksGrid 0", "answer Edit Task Definition");
            Assert.Contains("Entry description = \"Check the loading bay doors are locked\"", s.Screen);
            Assert.Contains("Switch TextSwitch on", s.Screen);
            // The edit sets a new description, requires a photo, enforces GPS, drops a pin and
            // types a 40 m range.
            s.Run("type description Lock the loading bay doors", "toggle PhotoSwitch", "tap EnforceGpsButton", "tap DropPinButton", "type RangeEntry 40", "tap MapConfirm", "screen");
            Assert.Contains("Map myMap 51.5075,-0.1279 ±50m pins: Task Location", s.Screen);
            s.Run("tap Confirm", "answer Ok");
            Assert.Contains("] Lock the loading bay doors", s.Screen);
            JsonObject task = Task(s, 1301);
            Assert.Equal("Lock the loading bay doors", (string)task["TaskDescription"]);
            Assert.True((bool)task["ResponsePhotoRequired"] && (bool)task["EnforceGPS"]);
            Assert.Equal(40, Store.D(task["PositionMargin"]));
            // The tag is untouched by the edit and stays on the task.
            Assert.Equal("NG-TAG-01", (string)task["NFCTag"]);
        }

        [Fact]
        public void ManagerRenamesATaskGroupAndAddsASite()
        {
            using var s = Dan("menu Manage Tasking", "tap North Gate Patrol");
            Assert.Contains("[0] North Gate Retail Park", s.Screen);
            // Row 1 is added to the group's sites alongside the site it already has.
            s.Run("type groupName North Gate Rounds", "tap Select Sites", "select SiteListView 1", "tap ConfirmSiteSelection", "tap TaskGroupConfirm", "answer Ok");
            Assert.Contains("-- [North Gate Rounds]", s.Screen);
            JsonObject group = s.Data.Items("TaskGroups", "ZAL042").Single();
            Assert.Equal("North Gate Rounds", (string)group["Description"]);
            // Venue 301 is kept and 302 appended, in that order.
            Assert.Equal(new long[] { 301, 302 }, ((JsonArray)group["VenueIDs"]).Select(v => Store.L(v)));
        }

        [Fact]
        public void ManagerCreatesATaskGroupForASiteAndATaskInIt()
        {
            using var s = Dan("menu Manage Tasking", "tap Add", "answer Task Group", "type groupName Riverside Checks", "pick groupType Shift tasks",
                "tap Select Sites", "select SiteListView 1", "tap ConfirmSiteSelection", "tap TaskGroupConfirm", "answer Ok");
            JsonObject group = s.Data.Items("TaskGroups", "ZAL042").Single(g => (string)g["Description"] == "Riverside Checks");
            // Only row 1 was selected, so the new group has the single venue 302.
            Assert.Equal(new long[] { 302 }, ((JsonArray)group["VenueIDs"]).Select(v => Store.L(v)));
            // The task is put in the new group through the searchable list. The "Once during
            // shift:" recurrence then asks for minutes (30) and an anchor.
            s.Run("tap Add", "answer Task Definition", "tap SelectTaskGroup", "select SearchableListView 1", "tap TaskEnabledButton",
                "type description Check reception", "toggle TextSwitch", "pick reccurenceType Once during shift:", "answer 30", "answer after the start of the shift", "tap Confirm", "answer Ok");
            Assert.Contains("-- [Riverside Checks]", s.Screen);
            JsonObject task = s.Data.Items("Tasks", "ZAL042").Single(t => (string)t["TaskDescription"] == "Check reception");
            Assert.Equal(Store.L(group["ID"]), Store.L(task["TaskGroupID"]));
            // That recurrence choice is stored as type 9.
            Assert.Equal(9, Store.L(task["RecurranceType"]));
            // TaskEnabledButton leaves the new task not suspended.
            Assert.False((bool)task["Suspended"]);
            s.Run("tap Riverside Checks");
            // Reopening the group shows the type that was saved for it.
            Assert.Contains("Picker groupType = \"Shift tasks\"", s.Screen);
        }

        [Fact]
        public void NewTaskOffersTheSitesToCharge()
        {
            // The site to charge is picked from the same site list as the groups use.
            using var s = Dan("menu Manage Tasking", "tap Add", "answer Task Definition", "tap SiteToChargePicker", "select SiteListView 1");
            Assert.Contains("Entry SiteToChargePicker = \"Riverside Offices\"", s.Screen);
        }

        [Fact]
        public void WriteToTagPutsTheTaskOnTheTagAndScanningItFindsTheTask()
        {
            // Row 1 is task 1302. The blank tag is the tag that receives the write.
            using var s = Dan("menu Manage Tasking", "select ViewTasksGrid 1", "answer Write to Tag", "nfc blank tag");
            Assert.Contains("Task 1302 has been written to the tag.", s.Screen);
            // The published tag payload is the task id as text.
            Assert.Equal("1302", Plugin.NFC.NFCImplementation.LastPublished);
            // Scanning a tag whose content is that id finds the task.
            s.Run("answer Ok", "nfc 1302");
            Assert.Contains("Confirm \"Check the fire exits are clear\"", s.Screen);
        }

        [Fact]
        public void OverviewDrillsFromSitesToDaysToStaffFiltersAndGoesBack()
        {
            using var s = Dan("menu Overview");
            Assert.Contains("SearchBar searchSite", s.Screen);
            Assert.Contains("[0] North Gate Retail Park | Shifts Contracted vs Attended", s.Screen);
            // The site rows after the list header contain no slash. If "List listView" is missing,
            // IndexOf gives -1, and Substring throws instead of passing.
            Assert.DoesNotContain("/", s.Screen.Substring(s.Screen.IndexOf("List listView")));
            // Typing in the search filters the site list, so Riverside moves to row 0.
            s.Run("type searchSite River");
            Assert.Contains("[0] Riverside Offices", s.Screen);
            Assert.DoesNotContain("North Gate", s.Screen);
            s.Run("select listView 0");
            Assert.Contains("SearchBar searchDay", s.Screen);
            Assert.Contains("[0] Monday | Staff Scheduled vs Attended", s.Screen);
            // This is the drill-down from day to staff.
            s.Run("select listView 0");
            Assert.Contains("SearchBar searchStaff", s.Screen);
            // Two Backs return to the site list with the filter gone, so Riverside is back at row
            // 1.
            s.Run("tap Back", "tap Back");
            Assert.Contains("SearchBar searchSite", s.Screen);
            Assert.Contains("[1] Riverside Offices", s.Screen);
        }

        [Fact]
        public void SiteDocumentsNearTheUserAndPolicyDocumentsOpenAndAreSigned()
        {
            using var s = Dan("menu Documentation"); // Dan has no shift: the site documents are those near him
            Assert.Contains("[0] Staff Handbook.pdf | md-check", s.Screen);
            s.Run("select PolicyDocsListView 0", "answer Yes");
            Assert.Contains("StaffHandbook.pdf", s.Screen);
            s.Run("tap Sign", "sign PadView", "tap Save");
            Assert.Contains("You have successfully signed this document", s.Screen);
            // Signing replaced the seeded DateRead of document 501 for staff 103.
            Assert.NotEqual("2025-11-20 08:31:00", (string)s.Data.Items("DocReads", "ZAL042").Single(r => Store.L(r["StaffID"]) == 103 && Store.L(r["ID"]) == 501)["DateRead"]);
            s.Run("answer Ok", "tap Site Docs", "select PDFsListView 0", "answer Yes");
            Assert.Contains("NorthGateAssignmentInstructions.pdf", s.Screen);
            // After the phone moves far from North Gate, the site document list no longer offers
            // that site's instructions.
            s.Run("tap Close", "gps 53.7997 -1.5492", "tap Site Docs");
            Assert.DoesNotContain("North Gate Assignment Instructions.pdf", s.Screen);
        }

        [Fact]
        public void OutstandingDocumentsPromptOpensTheDocumentsTabWhereOneIsUploaded()
        {
            using var s = new Session();
            // This staff member logs in without a prior location fix.
            LogInTests.LogIn(s, "07700900104", "423456");
            s.Run("answer OK");
            Assert.Contains("Proof of Address [Update Docs | Not Now]", s.Screen);
            s.Run("answer Update Docs");
            Assert.Contains("*Documents*", s.Screen);
            s.Run("select DocumentListView 0", "answer Take Photo");
            Assert.Contains("You have successfully uploaded vetting document Proof of Address.", s.Screen);
            s.Run("answer Ok");
            Assert.Contains("[0] Proof of Address | md-check", s.Screen);
            // The upload sets DateReceived on vetting document 604.
            Assert.NotNull(s.Data.Items("VettingDocs", "ZAL042").Single(d => Store.L(d["ID"]) == 604)["DateReceived"]);
        }

        [Fact]
        public void UserDetailsDocumentsTabShowsTheStaffMembersDocuments()
        {
            using var s = Priya("menu User Details");
            // Opening User Details can leave dialogs, which are closed before the tab is tapped.
            s.Dismiss();
            s.Run("tap Documents");
            Assert.Contains("[0] Passport | md-check", s.Screen);
            // Only the staff member's own documents are listed.
            Assert.DoesNotContain("Proof of Address", s.Screen);
            s.Run("select DocumentListView 0", "answer Select Photo");
            Assert.Contains("You have successfully uploaded vetting document Passport.", s.Screen);
        }

        [Fact]
        public void DuressNeedsThreePressesWithinFiveSeconds()
        {
            using var s = Priya("menu", "tap Duress", "tap Duress");
            // The 5.5 s pause is longer than the 5 s window, so the first two presses no longer
            // count.
            Thread.Sleep(5500);
            // Only two presses fall inside the window here, so no call is made.
            s.Run("tap Duress", "tap Duress");
            Assert.Empty(s.Data.Items("DuressCalls"));
            // The third press inside the window makes the call, tied to Priya's shift with her
            // North Gate fix.
            s.Run("tap Duress");
            JsonObject call = s.Data.Items("DuressCalls").Single();
            Assert.Equal(102, Store.L(call["StaffID"]));
            Assert.Equal(7003, Store.L(call["ShiftID"]));
            Assert.Equal(51.5074, Store.D(call["Latitude"]));
        }

        [Fact]
        public void WelfareIsConfirmedByDobOrPinWithAnOptionalSelfie()
        {
            // The entry is checked against the staff member's date of birth or PIN, and Yes adds a
            // selfie.
            using var s = Priya("menu", "tap Welfare", "answer 020795", "answer Yes");
            Assert.Contains("Your welfare has been confirmed.", s.Screen);
            // A wrong entry fails the check, and No skips the selfie.
            s.Run("answer Ok", "menu", "tap Welfare", "answer 999999", "answer No");
            Assert.Contains("Welfare Failed", s.Screen);
            // An empty entry stores no check, which leaves two records.
            s.Run("answer Ok", "menu", "tap Welfare", "answer ");
            Assert.Contains("No entry was recognised", s.Screen);
            var checks = s.Data.Items("WelfareChecks").ToList();
            Assert.Equal(new[] { true, false }, checks.Select(c => (bool)c["Confirmed"]));
            // Only the first check carries an image, stored as a base64 data URI.
            Assert.StartsWith("data:image/jpg;base64,", (string)checks[0]["ImageURI"]);
        }
    }
}
