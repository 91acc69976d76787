/*
 * Tests the manager's Management page through the shifts of one seeded week at ZAL042. Each test
 * calls Open, which can first change the store through a seed action, then puts the phone at a GPS
 * position, logs in as Dan and opens Management. Rows are found by their text on screen rather
 * than by a fixed index: Row returns the row number, and OnRow taps a button on that row and runs
 * the follow-up answers. Results are checked through Rota and Store on the saved shift records as
 * well as on the screen. Shifts 7001 (Sam at North Gate), 7002 (Evening cover) and 7004
 * (unallocated) are the ones the tests act on.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;
using ZALTALIA.Server;

namespace ZALTALIA.Tests
{
    // The manager's Management page (ManageStaff): the week's shifts and what a manager does to them.
    public class ManageStaffTests
    {
        /// <summary>
        /// Row text used to find the shifts: Sam's North Gate shift 7001, the unallocated 7004, and
        /// the Evening cover 7002.
        /// </summary>
        const string SamNorthGate = "Sam Carter | North Gate", Unallocated = "| Unallocated |", EveningCover = "Evening cover";

        // The manager logs in at the site and opens Management from the menu; seed first adds to the backend's data.
        static Session Open(Action<Store> seed = null)
        {
            var s = new Session();
            seed?.Invoke(s.Data);
            s.Run("gps 51.5074 -0.1278");
            LogInTests.LogIn(s, LogInTests.Dan, LogInTests.DanPin);
            s.Dismiss();
            s.Run("menu Management");
            return s;
        }

        /// <summary>
        /// Reads the saved shift by ID; Store.L then reads a field of it as a long.
        /// </summary>
        static JsonObject Shift(Session s, long id) => Rota.Shift(s.Data, "ZAL042", id);
        static long L(Session s, long id, string field) => Store.L(Shift(s, id)[field]);

        // Index of the first row of the shift list that shows the text.
        static int Row(Session s, string text)
        {
            // Takes the lines after the "List listView" header while they stay indented, and keeps
            // the ones that start a row with "[".
            var rows = s.Screen.Split('\n').SkipWhile(l => !l.StartsWith("  List listView")).Skip(1).TakeWhile(l => l.StartsWith("    ")).Where(l => l.StartsWith("    [")).ToList();
            var row = rows.FirstOrDefault(l => l.Contains(text)) ?? throw new Exception("no row with " + text + " in " + s.Screen);
            // The index sits between "[" at position 4 and the first "]". For "    [3] Sam Carter"
            // the substring is from 5 with length 6 - 5 = 1, giving 3.
            return int.Parse(row.Substring(5, row.IndexOf(']') - 5));
        }

        /// <summary>
        /// The button command carries the row index, so the row is looked up on the current screen
        /// just before tapping it.
        /// </summary>
        static string OnRow(Session s, string button, string text, params string[] then) => s.Run(new[] { "tap " + button + " " + Row(s, text) }.Concat(then).ToArray());

        [Fact]
        public void ShiftsOfTheChosenRangeAreListedAndSearched()
        {
            using var s = Open();
            Assert.Contains(EveningCover, s.Screen);
            Assert.Contains("Staff Not Notified | Unallocated", s.Screen);
            s.Run("pick ViewPicker Today");
            // Today hides both the evening cover and the unallocated shift, so both fall outside
            // today's range.
            Assert.DoesNotContain(EveningCover, s.Screen);
            Assert.DoesNotContain(Unallocated, s.Screen);
            s.Run("pick ViewPicker Week", "type search Lee");
            Assert.Contains("Lee Morgan | Riverside Offices", s.Screen);
            Assert.DoesNotContain("Sam Carter", s.Screen);
        }

        [Fact]
        public void StaffMemberIsBookedOnAndOff()
        {
            using var s = Open();
            OnRow(s, "md-alarm-on", SamNorthGate, "answer Current Date/Time");
            Assert.Contains("Book on attmpt for Sam Carter was successful!", s.Screen);
            s.Run("answer Ok");
            // The booking latitude must match the position given in Open.
            Assert.Equal(51.5074, Store.D(Shift(s, 7001)["BookingLat"]));
            OnRow(s, "md-alarm-off", SamNorthGate, "answer Current Date/Time");
            Assert.Contains("Book off attmpt for Sam Carter was successful!", s.Screen);
            // Booking off sets RecStatus to 5.
            Assert.Equal(5, L(s, 7001, "RecStatus"));
        }

        [Fact]
        public void ManagerConfirmsAndDeclinesForTheStaffMember()
        {
            using var s = Open();
            OnRow(s, "md-playlist-add-check", EveningCover);
            Assert.Contains("Shift 7002 for Sam Carter has been confirmed.", s.Screen);
            // A manager confirm sets RecStatus to 3, the same value that a reset or an allocated
            // event shift gets below.
            Assert.Equal(3, L(s, 7002, "RecStatus"));
            // Declining is reached by selecting the row rather than a button. The reason picked is
            // stored in DeclineNotes, and the shift is left with StaffID 0.
            s.Run("answer Ok", "select listView " + Row(s, EveningCover), "answer Decline", "answer Sick");
            Assert.Contains("has been declined.", s.Screen);
            Assert.Equal(0, L(s, 7002, "StaffID"));
            Assert.Contains("Sick", (string)Shift(s, 7002)["DeclineNotes"]);
        }

        [Fact]
        public void StaffMemberIsAllocatedThenRemoved()
        {
            using var s = Open();
            OnRow(s, "md-group", Unallocated, "pick RolePicker Door Supervisor");
            Assert.Contains("[1] Staff Name:  | Lee Morgan | Department:  | Guildford | Distance:  | 27", s.Screen); // nearest the site first, in miles
            // Entry 3 of the distance-sorted list is Priya Shah, as the confirm prompt shows.
            s.Run("select StaffListView 3");
            Assert.Contains("Allocate staff member?\" Priya Shah", s.Screen);
            s.Run("answer Confirm", "answer Ok");
            // Checks StaffID and RoleID together as one tuple: staff 102 with the role picked
            // above.
            Assert.Equal((102L, 2L), (L(s, 7004, "StaffID"), L(s, 7004, "RoleID")));
            // Once allocated, the row shows the staff name in place of Unallocated, so it is found
            // by that text to remove her again.
            OnRow(s, "md-edit", "Staff Not Notified | Priya Shah", "answer Remove Staff Member", "answer Confirm", "answer OK");
            Assert.Equal(0, L(s, 7004, "StaffID"));
            Assert.Contains("Staff Not Notified | Unallocated", s.Screen);
        }

        [Fact]
        public void AllocatedStaffMemberIsNotifiedBySms()
        {
            // Seeds Lee Morgan (staff 104) onto shift 7004 so it starts as allocated but not
            // notified.
            using var s = Open(d => Rota.Shift(d, "ZAL042", 7004)["StaffID"] = 104);
            OnRow(s, "md-notifications-active", "Staff Not Notified | Lee Morgan", "toggle SMSSwitch", "tap NotifySave");
            Assert.Contains("Shift 7004 has been sent to the staff member.", s.Screen);
            Assert.Equal(2, L(s, 7004, "RecStatus"));
            // With SMS switched on, a message to Lee's mobile number is added to Messages.
            Assert.Contains(s.Data.Items("Messages"), m => (string)m["To"] == "07700900104");
        }

        [Fact]
        public void ShiftsAreDeletedResetAndMoved()
        {
            // Seeds shift 7001 as booked on with RecStatus 4, so that Reset Shift has something to
            // clear.
            using var s = Open(d => { Rota.Shift(d, "ZAL042", 7001)["BookedOn"] = Store.Now(); Rota.Shift(d, "ZAL042", 7001)["RecStatus"] = 4; });
            OnRow(s, "md-edit", EveningCover, "answer Permanently Delete Shift", "answer Delete shift and notify staff member", "answer Ok");
            Assert.Null(Shift(s, 7002));
            // Deleting with notify adds a notification for staff 101 naming the site, which
            // confirms 7002 was Sam's Riverside Offices shift.
            Assert.Contains(s.Data.Items("Notifications"), n => Store.L(n["StaffID"]) == 101 && ((string)n["AlertDescription"]).StartsWith("Shift cancelled: Riverside Offices"));
            Assert.DoesNotContain(EveningCover, s.Screen);
            OnRow(s, "md-edit", SamNorthGate, "answer Reset Shift", "answer Confirm", "answer Ok");
            Assert.Null(Shift(s, 7001)["BookedOn"]);
            // Reset clears BookedOn and puts RecStatus back to 3.
            Assert.Equal(3, L(s, 7001, "RecStatus"));
            OnRow(s, "md-edit", SamNorthGate, "answer Move Staff & Shift To New Site", "select VenueListView 1", "answer Confirm");
            Assert.Contains("Shift 7001 has been moved to Riverside Offices.", s.Screen);
            // Venue entry 1 is Riverside Offices, site 302.
            Assert.Equal(302, L(s, 7001, "SiteID"));
        }

        [Fact]
        public void ShiftTimesAreAltered()
        {
            using var s = Open();
            // The date is captured before the change; the new times are set on that same day.
            DateTime day = Rota.Start(Shift(s, 7001)).Date;
            OnRow(s, "md-edit", SamNorthGate, "answer Alter Shift Times", "time Start Time 19:00", "time Finish Time 03:00");
            Assert.Contains("Shift 7001 now run 19:00-03:00.", s.Screen);
            Assert.Equal(day.AddHours(19), Rota.Start(Shift(s, 7001)));
            // A finish earlier than the start rolls to the next day, so 03:00 after a 19:00 start
            // is day plus 27 hours.
            Assert.Equal(day.AddHours(27), Rota.Finish(Shift(s, 7001)));
        }

        [Fact]
        public void ShiftNotesAreEdited()
        {
            using var s = Open();
            OnRow(s, "md-edit", SamNorthGate, "answer View/Edit Notes", "type operationalInput Gate code 1234", "type accountInput Bill weekly", "tap NotesSave", "answer Ok");
            Assert.Equal("Gate code 1234", (string)Shift(s, 7001)["Notes"]);
            Assert.Equal("Bill weekly", (string)Shift(s, 7001)["AccountNotes"]);
            // The operational note then shows on the row, just before the book-on button.
            Assert.Contains("Gate code 1234 | [md-alarm-on]", s.Screen);
        }

        [Fact]
        public void CheckCallNumberIsSetThenDisabled()
        {
            using var s = Open();
            OnRow(s, "md-phonelink-setup", SamNorthGate, "answer Set to Custom No", "answer 07700111222", "answer Ok");
            Assert.Equal("07700111222", (string)Shift(s, 7001)["CheckCallNo"]);
            OnRow(s, "md-phonelink-setup", SamNorthGate);
            // Opening the menu again shows the custom number now stored on the shift.
            Assert.Contains("\"Check Call No: 07700111222\"", s.Screen);
            s.Run("answer Disable Check Calls", "answer Ok");
            // Disabling does not empty CheckCallNo; it must hold this other number afterwards.
            Assert.Equal("0712345678", (string)Shift(s, 7001)["CheckCallNo"]);
        }

        [Fact]
        public void StaffMemberIsChasedBySms()
        {
            using var s = Open();
            s.Run("select listView " + Row(s, SamNorthGate), "answer Chase", "answer SMS");
            Assert.Contains("Sam Carter has been chased for shift 7001", s.Screen);
            // Chasing by SMS adds a message to Sam's mobile number that starts with the confirm
            // request.
            Assert.Contains(s.Data.Items("Messages"), m => (string)m["To"] == "07700900101" && ((string)m["Text"]).StartsWith("Please confirm your shift"));
        }

        [Fact]
        public void TasksToDoOfTheShiftAreShown()
        {
            using var s = Open();
            OnRow(s, "md-edit", SamNorthGate, "answer View Tasks To Do");
            Assert.Contains("Check the loading bay doors are locked | Complete By:", s.Screen);
        }

        [Fact]
        public void TrackAndLatestLocationOfABookedOnStaffMemberAreMapped()
        {
            using var s = Open();
            OnRow(s, "md-edit", SamNorthGate, "answer View Track Data", "answer Ok");
            // Before booking on, the shift has no track to show.
            Assert.Contains("There is no track data for this shift.", s.Screen);
            s.Run("answer Ok");
            // Booking on from the row gives the shift a track, so the same menu choice then opens
            // a map.
            OnRow(s, "md-alarm-on", SamNorthGate, "answer Current Date/Time", "answer Ok");
            OnRow(s, "md-edit", SamNorthGate, "answer View Track Data", "answer Ok");
            Assert.Contains("MapLabel \"Sam Carter - Track\"", s.Screen);
            s.Run("tap md-close");
            OnRow(s, "md-edit", SamNorthGate, "answer View Latest Staff Location");
            Assert.Contains("MapLabel \"Sam Carter - Latest Location\"", s.Screen);
        }

        [Fact]
        public void BookOnPhotoIsShown()
        {
            // Seeds a book-on photo so the photo option has an image to show.
            using var s = Open(d => Rota.Shift(d, "ZAL042", 7001)["SelfieOn"] = "data:image/jpeg;base64,/9j/2Q==");
            OnRow(s, "md-edit", SamNorthGate, "answer View BookOn/Off Photo's");
            Assert.Contains("PhotoLabel \"Sam Carter - North Gate Retail Park\"", s.Screen);
        }

        [Fact]
        public void ShiftIsBroadcastToAvailableStaff()
        {
            using var s = Open();
            OnRow(s, "md-edit", Unallocated, "answer Broadcast To Available Staff");
            Assert.Contains("MessageInput = \"Shift available at Riverside Offices", s.Screen);
            s.Run("type RangeEntry 30");
            // A range of 30 leaves Lee Morgan as row 1 of the staff list.
            Assert.Contains("[1] Lee Morgan | [md-delete]", s.Screen);
            s.Run("tap SIAButton", "tap CDM", "tap Broadcast");
            Assert.Contains("Your shift has been broadcast as per your options.", s.Screen);
            // Single requires that exactly one broadcast record was saved.
            JsonObject sent = s.Data.Items("Broadcasts").Single();
            Assert.Equal(7004, Store.L(sent["ShiftID"]));
            Assert.True((bool)sent["CDM"]);
            Assert.Equal("101,", (string)sent["StaffIDs"]); // within 30 miles and holding an SIA licence
        }

        [Fact]
        public void EventShiftsAreAdded()
        {
            using var s = Open();
            // The new shifts are taken as the ones after this count, so the check relies on new
            // shifts being appended to the end of the list.
            int before = s.Data.Items("Shifts").Count();
            s.Run("tap Add Shifts", "tap SiteButton", "select SiteListView 0", "type ShiftsPerDay 1", "tap AddSiteToEventButton", "type EventLocationEntry Loading Bay", "pick EventRolePicker Supervisor",
                "time EventAllStart 08:00", "time EventAllFin 16:00", "tap Apply", "tap Unallocated 1", "answer Cancel", "tap Staff 0", "select StaffListView 1", "tap Unallocated 0", "answer Confirm", "tap Confirm");
            Assert.Contains("7 shifts have been added.", s.Screen);
            var added = s.Data.Items("Shifts").Skip(before).ToList();
            Assert.Equal(7, added.Count);
            // Every added shift must be at site 301, Loading Bay, role 3, starting at 08 with 8
            // hours, which is 16:00 minus 08:00.
            Assert.All(added, a => Assert.Equal((301L, "Loading Bay", 3L, 8, 8.0), (Store.L(a["SiteID"]), (string)Rota.Item(s.Data, a)["LocationName"], Store.L(a["RoleID"]), Rota.Start(a).Hour, Store.D(a["Hours"]))));
            // Only the shift allocated during creation has staff 102, and it is saved with
            // RecStatus 3.
            Assert.Equal(3, Store.L(added.Single(a => Store.L(a["StaffID"]) == 102)["RecStatus"]));
        }

        [Fact]
        public void WelfareAlertsAndTheShiftsWelfareReportAreShown()
        {
            // Seeds a duress call by Sam on shift 7001, which makes the Welfare button show a
            // count of 1.
            using var s = Open(d => d.List("DuressCalls").Add(new JsonObject { ["CoDB"] = "ZAL042", ["StaffID"] = 101, ["ShiftID"] = 7001, ["Received"] = Store.Now() }));
            s.Run("tap Welfare (1)");
            Assert.Contains("Duress Alert | md-block | Duress raised by Sam Carter", s.Screen);
            s.Run("select WelfareListView 0");
            // Opening the alert lists the notifications, and there are none.
            Assert.Contains("There are no notifications.", s.Screen);
            Assert.Contains("toolbar: Welfare |", s.Screen);
            s.Run("tap WelfareCancel");
            OnRow(s, "md-favorite", SamNorthGate);
            Assert.Contains("NotificationsTitle \"Welfare: Sam Carter\"", s.Screen);
            // The row's welfare report is filtered to Sam's shift and includes the seeded duress
            // call.
            Assert.Contains("Duress raised", s.Screen);
        }

        [Fact]
        public void OccurrencesOfTheShiftAndAllOccurrencesAreShownClosedAndOpened()
        {
            using var s = Open(d =>
            {
                // Seeds two occurrences: 9001 at the top level with ParentID 0, and 9002 as its
                // child. Forms 1 and 3 are shown as Incident Report and Witness Statement.
                foreach (var (id, parent, form) in new[] { (9001, 0, 1), (9002, 9001, 3) })
                    d.List("Occurrences").Add(new JsonObject { ["CoDB"] = "ZAL042", ["IncidentID"] = id, ["ParentID"] = parent, ["FormID"] = form, ["Status"] = 0, ["StaffID"] = 101,
                        ["ShiftID"] = 7001, ["SiteID"] = 301, ["DateOfIncident"] = DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd HH:mm:ss"), ["StaffName"] = "Sam Carter", ["Answers"] = new JsonArray(), ["Photos"] = new JsonArray() });
            });
            OnRow(s, "md-assignment", SamNorthGate);
            Assert.Contains("OccurrenceTitleText \"Shift Occurrences\"", s.Screen);
            s.Run("tap Open 0", "answer Close");
            Assert.Contains("status to Closed.", s.Screen);
            // Closing the open occurrence sets its Status from 0 to 1, which shows as Closed.
            Assert.Equal(1, Store.L(s.Data.Items("Occurrences").First()["Status"]));
            s.Run("answer Ok", "tap md-close", "tap All Occurrences");
            Assert.Contains("9001 | Sam Carter | [Closed] | Incident Report", s.Screen);
            s.Run("select HistoricalOccurrencesListView 0");
            Assert.Contains("ChildOccurrenceTitle \"Incident Report\"", s.Screen);
            // Selecting the closed parent lists its child 9002, still Open.
            Assert.Contains("9002 | [Open] | Witness Statement", s.Screen);
            s.Run("select ChildOccurrencesListView 0");
            Assert.StartsWith("[OccurrencesForms]", s.Screen);
            // Opening the child shows the form page, headed with the parent's form and ID.
            Assert.Contains("Incident Report: 9001", s.Screen);
        }
    }
}
