/*
 * Covers the staff member's own pages: booking on and off, confirming, declining and accepting
 * shifts, ad-hoc shifts, the map, history, leave requests and payment advice. Shift gives a seeded
 * shift of company ZAL042 to staff 102 and lets a test change it. LogIn sets a GPS position, runs
 * any extra commands and logs in. Shift and other store changes come before LogIn so the pages
 * show them. Assertions read the object Shift returned, which reflects what the app saved.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Xamarin.Forms;
using Xamarin.Forms.Headless;
using Xunit;
using ZALTALIA.Server;

namespace ZALTALIA.Tests
{
    // The staff's own pages: Schedule (and the Locations map it opens), History, Absences (BookLeave) and Payment Advice.
    public class ScheduleTests
    {
        // Gives Priya the shift (and changes it), then logs her in at the site: her Schedule is on screen.
        static JsonObject Shift(Session s, long id, Action<JsonObject> change = null)
        {
            // The stored object itself is returned, so both the changes made here and later saves
            // by the app can be seen through it.
            JsonObject shift = Rota.Shift(s.Data, "ZAL042", id);
            shift["StaffID"] = 102;
            change?.Invoke(shift);
            return shift;
        }

        static void LogIn(Session s, params string[] more)
        {
            // The position is set before the extra commands and the login, which places the phone
            // at the coordinates where book off succeeds.
            s.Run("gps 51.5074 -0.1278");
            s.Run(more);
            LogInTests.LogIn(s, LogInTests.Priya, LogInTests.PriyaPin);
            s.Run("answer OK");
        }

        [Fact]
        public void BookOnSignsTheSitesAssignmentTermsFirst()
        {
            using var s = new Session();
            JsonObject shift = Shift(s, 7001);
            LogIn(s);
            // Booking on first shows the assignment terms, and BookedOn stays unset until they are
            // signed.
            s.Run("select ShiftListView 1", "answer Book On", "answer Ok");
            Assert.Contains("WebView PDFView /", s.Screen);
            Assert.Null(shift["BookedOn"]);
            s.Run("tap Sign", "sign PadView", "tap Save", "answer Ok");
            Assert.Contains("Book on successful", s.Screen);
            Assert.NotNull(shift["AssignmentSigned"]);
            Assert.NotNull(shift["BookedOn"]);
        }

        [Fact]
        public void BookOnWithoutTermsTakesTheSelfieTheShiftAsksFor()
        {
            using var s = new Session();
            // Removing AssignmentDocID drops the terms step, and SelfieOnAttend makes booking on
            // take a selfie instead.
            JsonObject shift = Shift(s, 7001, x => { x.Remove("AssignmentDocID"); x["SelfieOnAttend"] = true; });
            LogIn(s);
            s.Run("select ShiftListView 1", "answer Book On", "answer Ok");
            Assert.Contains("Your attendance selfie has been uploaded.", s.Screen);
            s.Run("answer Ok");
            Assert.Contains("Book on successful", s.Screen);
            // The selfie is stored as a JPEG data URI.
            Assert.StartsWith("data:image/jpg;base64,", (string)shift["SelfieOn"]);
            Assert.NotNull(shift["BookedOn"]);
        }

        [Fact]
        public void BookOffIsRefusedAwayFromTheSiteAndDoneAtIt()
        {
            using var s = new Session();
            JsonObject shift = Shift(s, 7003);
            LogIn(s);
            // Moving the position away from the site makes book off fail with this advice.
            // Returning to the site position lets the same action succeed.
            s.Run("gps 52.0 -1.0", "select ShiftListView 0", "answer Book Off", "answer Ok");
            Assert.Contains("Please disable WiFi", s.Screen);
            Assert.Null(shift["BookedOff"]);
            s.Run("answer Ok", "gps 51.5074 -0.1278", "select ShiftListView 0", "answer Book Off");
            Assert.Contains("Book off successful", s.Screen);
            Assert.NotNull(shift["BookedOff"]);
        }

        [Fact]
        public void UnconfirmedShiftsAreConfirmedOrDeclinedWithAReason()
        {
            using var s = new Session();
            // Shift 7004 is given RecStatus 2 before login so that it can be declined at row 2.
            JsonObject confirm = Shift(s, 7002), decline = Shift(s, 7004, x => x["RecStatus"] = 2);
            LogIn(s);
            s.Run("select ShiftListView 1", "answer Confirm", "answer Confirm");
            Assert.Contains("Shift confirm successful.", s.Screen);
            s.Run("answer OK", "select ShiftListView 2", "answer Decline", "answer Car broke down");
            Assert.Contains("Shift decline successful.", s.Screen);
            // Confirming stores RecStatus 3, and declining unallocates the shift and keeps the
            // reason in DeclineNotes.
            Assert.Equal(3, Store.L(confirm["RecStatus"]));
            Assert.Equal(0, Store.L(decline["StaffID"]));
            Assert.Contains("Car broke down", (string)decline["DeclineNotes"]);
        }

        [Fact]
        public void SharedShiftIsAccepted()
        {
            using var s = new Session();
            // A nonzero ShiftShareID makes the row read as a shared shift, and accepting clears it
            // to 0.
            JsonObject shift = Shift(s, 7004, x => x["ShiftShareID"] = 55);
            LogIn(s);
            Assert.Contains("[1] Shared shift, click to accept!", s.Screen);
            s.Run("select ShiftListView 1", "answer Confirm Shared Shift", "answer Confirm");
            Assert.Contains("You have confirmed you will attend Riverside Offices", s.Screen);
            Assert.Equal(0, Store.L(shift["ShiftShareID"]));
            Assert.Equal(3, Store.L(shift["RecStatus"]));
        }

        [Fact]
        public void AdHocShiftIsCreatedAtTheSiteAndItsTermsSigned()
        {
            using var s = new Session();
            // The flag is the string "True" and is set before login. toggle rMeSwitch runs before
            // login as one of LogIn's extra commands.
            s.Data.Company("ZAL042")["Flags"]["AllowAllStaffToSelfAllocate"] = "True";
            LogIn(s, "toggle rMeSwitch");
            s.Run("tap Ad-Hoc Shift");
            // The bracketed list holds the sites offered for the ad-hoc shift.
            Assert.Contains("[North Gate Retail Park | Riverside Offices]", s.Screen);
            s.Run("answer North Gate Retail Park", "answer Ok", "answer Ok", "tap Sign", "sign PadView", "tap Save", "answer Ok");
            Assert.Contains("Book on successful", s.Screen);
            JsonObject shift = Rota.Shifts(s.Data, "ZAL042").Single(x => (bool?)x["AdHoc"] == true);
            Assert.Equal(102, Store.L(shift["StaffID"]));
            // Picking the first site ties the shift to site 301.
            Assert.Equal(301, Store.L(shift["SiteID"]));
            Assert.NotNull(shift["AssignmentSigned"]);
        }

        [Fact]
        public void ViewOnMapShowsTheSiteOnTheLocationsPage()
        {
            using var s = new Session();
            LogIn(s);
            s.Run("select ShiftListView 0", "answer View on Map");
            Assert.StartsWith("[Locations]", s.Screen);
            Assert.Contains("North Gate Retail Park - 1 North Gate, London SE1 1AA", s.Screen);
        }

        [Fact]
        public void ShiftOpensItsAssignmentTermsTasksSiteDocumentsAndLeave()
        {
            using var s = new Session();
            // Signed terms on shift 7003 are shown read-only, with the Sign button disabled.
            Shift(s, 7003, x => { x["AssignmentDocID"] = 511; x["AssignmentSigned"] = "2026-01-01 08:00:00"; });
            s.Data.Items("Absences").First(a => Store.L(a["AbsenceID"]) == 801)["StaffID"] = 102;
            LogIn(s);
            s.Run("select ShiftListView 0", "answer View Assignment Document");
            Assert.Contains("NorthGateAssignment.pdf", s.Screen);
            Assert.Contains("Button SaveSignButton \"Sign\" (disabled)", s.Screen);
            s.Run("tap Cancel", "select ShiftListView 0", "answer View Tasks");
            Assert.StartsWith("[Tasking]", s.Screen);
            s.Run("menu Schedule", "select ShiftListView 0", "answer View Site Documents");
            Assert.Contains("Site Documents", s.Screen);
            s.Run("menu Schedule", "select ShiftListView 1", "answer View Leave");
            Assert.StartsWith("[BookLeave]", s.Screen);
        }

        [Fact]
        public void ShiftsOccurrencesAndTheirSubOccurrencesAreViewed()
        {
            using var s = new Session();
            // Seeds parent occurrence 9001 on form 1 and child 9002 on form 3, whose ParentID is
            // 9001; both are on shift 7003.
            foreach (var (id, form, parent) in new[] { (9001, 1, 0), (9002, 3, 9001) })
                s.Data.List("Occurrences").Add(JsonNode.Parse("{\"CoDB\":\"ZAL042\",\"IncidentID\":" + id + ",\"Status\":0,\"StaffID\":102,\"ShiftID\":7003,\"FormID\":" + form
                    + ",\"ParentID\":" + parent + ",\"SiteID\":301,\"DateOfIncident\":\"2026-12-10 12:00:00\"}"));
            LogIn(s);
            s.Run("select ShiftListView 0", "answer View Occurrences");
            Assert.Contains("[0] 2026-12-10 12:00:00 | 9001 | Incident Report", s.Screen);
            s.Run("select HistoricalOccurrencesListView 0");
            Assert.Contains("[0] 2026-12-10 12:00:00 | 9002 | Witness Statement", s.Screen);
            // The two Close taps leave the child list and then the occurrence list, returning to
            // the schedule.
            s.Run("tap Close", "tap Close");
            Assert.Contains("List ShiftListView", s.Screen);
        }

        [Fact]
        public void HistoryShowsNotificationsAndPastShiftsWithTheirNotes()
        {
            using var s = new Session();
            // Notification 1102 is given to staff 102 so that History lists it.
            s.Data.Items("Notifications").First(n => Store.L(n["ID"]) == 1102)["StaffID"] = 102;
            LogIn(s);
            s.Run("menu History");
            Assert.Contains("Rota published | Next week's rota is now available.", s.Screen);
            s.Run("tap WorkHistory");
            Assert.Contains("Riverside Offices: Reception | Door Supervisor", s.Screen);
            s.Run("select WorkListView 0", "answer View Notes");
            Assert.Contains("\"Notes\" Not attended", s.Screen);
        }

        // The phone and the backend west of UTC (New York) until disposed.
        sealed class WestOfUtc : IDisposable
        {
            /// <summary>
            /// The TZ value at construction is kept so Dispose can restore it. ClearCachedData
            /// after each change makes TimeZoneInfo.Local read the zone again.
            /// </summary>
            readonly string zone = Environment.GetEnvironmentVariable("TZ");
            public WestOfUtc() { Environment.SetEnvironmentVariable("TZ", "America/New_York"); TimeZoneInfo.ClearCachedData(); }
            public void Dispose() { Environment.SetEnvironmentVariable("TZ", zone); TimeZoneInfo.ClearCachedData(); }
        }

        [Fact]
        public void LeaveIsRequestedWithTheDatePickersAndListedAsPending()
        {
            // Declared before the session so that it is disposed after it, keeping the zone in
            // place while the session runs.
            using var west = new WestOfUtc(); // the days picked are the days kept
            using var s = new Session();
            LogIn(s);
            string from = DateTime.Today.AddDays(10).ToString("yyyy-MM-dd"), to = DateTime.Today.AddDays(12).ToString("yyyy-MM-dd");
            s.Run("menu Absences", "answer Yes", "date Start Date " + from, "date End Date " + to, "select TypeViewList 1");
            Assert.Contains("Your leave request has been submitted", s.Screen);
            s.Run("answer Ok");
            // The stored range runs from midnight on the first day to 23:59:59 on the last.
            Assert.Contains(from + " 00:00:00 | " + to + " 23:59:59", s.Screen);
            JsonObject leave = s.Data.Items("Absences").Last();
            Assert.Equal(102, Store.L(leave["StaffID"]));
            // Row 1 of the type list is stored as LeaveType 2.
            Assert.Equal(2, Store.L(leave["LeaveType"]));
            s.Run("select ShiftListView 1");
            Assert.Contains("This leave request is pending approval.", s.Screen);
        }

        [Fact]
        public void LeaveRequestsOutOfOrderAtShortNoticeOrOverAShiftAreRefused()
        {
            using var s = new Session();
            JsonObject shift = Shift(s, 7004);
            int absences = s.Data.Items("Absences").Count();
            LogIn(s);
            // day is shift 7004's start date, and the assertion that follows shows it falls after
            // tomorrow, so picking it as the start and tomorrow as the end puts the end first.
            string day = Rota.Start(shift).ToString("yyyy-MM-dd"), soon = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
            s.Run("menu Absences", "answer Yes", "date Start Date " + day, "date End Date " + soon);
            Assert.Contains("The end date must occur after the start date.", s.Screen);
            // A one-day request for tomorrow fails the notice rule.
            s.Run("answer Ok", "tap Book Leave", "date Start Date " + soon, "date End Date " + soon, "select TypeViewList 0");
            Assert.Contains("You have not met the minimum absence notice criteria", s.Screen);
            // A request on the shift's own day overlaps the confirmed shift.
            s.Run("answer Ok", "tap Book Leave", "date Start Date " + day, "date End Date " + day, "select TypeViewList 0");
            Assert.Contains("You already have a confirmed shift during the period", s.Screen);
            // None of the three refusals stored an absence.
            Assert.Equal(absences, s.Data.Items("Absences").Count());
        }

        [Fact]
        public void PaymentAdviceListsPaidShiftsByWeekAndSearches()
        {
            using var s = new Session();
            Shift(s, 6990);
            LogIn(s);
            s.Run("menu Payment Advice");
            Assert.Contains("-- Week ", s.Screen);
            Assert.Contains("North Gate Retail Park | Security Officer", s.Screen);
            // 8 hours at 11.50 gives 92.00 gross.
            Assert.Contains("| 8 | 11.50 | 92.00", s.Screen);
            s.Run("type searchBar riverside");
            Assert.DoesNotContain("North Gate Retail Park", s.Screen);
            s.Run("type searchBar north");
            Assert.Contains("North Gate Retail Park", s.Screen);
            // The week header starts with four spaces and "-- ", so Substring(7) leaves the "Week
            // ..." label that is tapped.
            string week = s.Screen.Split('\n').First(l => l.StartsWith("    -- Week ")).Substring(7);
            // Tapping the header shows the week's totals, which here come from the one paid shift.
            Assert.Contains("Total Hours: 8\nGross Pay: 92.00", s.Run("tap " + week));
        }
    }
}
