/*
 * Drives a headless session through the manager's HR and Anomalous Shifts pages and the staff
 * Expenses page, then checks both the rendered screen text and the records the backend store
 * holds. Every test starts from Open, which seeds the store, logs in, calls Dismiss and opens the
 * page from the side menu. Commands given to one Run call are applied in order, so an answer must
 * come after the tap or select that raised its dialog. Missed and Item read straight from the
 * session's store, so assertions see what the pages saved, not just what they displayed.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;
using ZALTALIA.Server;

namespace ZALTALIA.Tests
{
    // The manager's HR and Anomalous Shifts pages and the staff's Expenses page, opened from the side menu after logging in.
    public class ManagerPagesTests
    {
        // seed first adds to the backend's data.
        static Session Open(string mobile, string pin, string page, Action<Store> seed = null)
        {
            // The seed runs on the new session's store before logging in, so every screen reached
            // afterwards works from the seeded rows. A null seed leaves the store as the session
            // built it.
            var s = new Session();
            seed?.Invoke(s.Data);
            LogInTests.LogIn(s, mobile, pin);
            s.Dismiss();
            // The page name is appended to the menu command, so it must match the side menu
            // entry's text, as in "menu HR".
            s.Run("menu " + page);
            return s;
        }

        /// <summary>
        /// Formats a date offset from today in the form the date picker commands take: Day(20) is
        /// twenty days ahead as yyyy-MM-dd, and Day(-2) is two days back. DateTime.Today is local,
        /// so the offset counts local days.
        /// </summary>
        static string Day(int days) => DateTime.Today.AddDays(days).ToString("yyyy-MM-dd");

        // The seeded finished shift nobody attended (Priya, Riverside Offices).
        static JsonObject Missed(Session s) => Rota.Shift(s.Data, "ZAL042", 6991);

        /// <summary>
        /// Returns the first row of the named list for company ZAL042 whose id field, read through
        /// Store.L, equals value. It returns null when no row matches, which is how the holiday
        /// test shows that a deleted absence is gone.
        /// </summary>
        static JsonObject Item(Session s, string list, string id, long value) => s.Data.Items(list, "ZAL042").FirstOrDefault(i => Store.L(i[id]) == value);

        [Fact]
        public void HrListsTheStaffAndRegeneratesAPin()
        {
            // an applicant as registration stores them (the app's NextofKinContact)
            using var s = Open(LogInTests.Dan, LogInTests.DanPin, "HR", d => d.List("Staff").Add(new JsonObject { ["CoDB"] = "ZAL042", ["StaffID"] = 105, ["FirstName"] = "Ann", ["LastName"] = "Lee",
                ["MobileNo"] = "07700900555", ["Applicant"] = true, ["Hide"] = false, ["NextOfKin"] = "Bo Lee", ["NextofKinContact"] = "07700900905" }));
            // Row text joins label and value cells with " | ", and the labels carry a trailing
            // double space. The seeded applicant row below shows an empty district and
            // missing-docs value, followed by the next of kin fields taken from NextOfKin and
            // NextofKinContact.
            Assert.Contains("Sam Carter (101) | Mobile No:  | 07700900101 | District:  | Southwark | Missing Docs:  | Passport", s.Screen);
            Assert.Contains("Ann Lee (105) | Mobile No:  | 07700900555 | District:  | Missing Docs:  | Next Of Kin:  | Bo Lee | Next Of Kin Contact:  | 07700900905", s.Screen);
            // The search filters the list as the text is typed; "leeds" drops staff 101, whose
            // district is Southwark.
            s.Run("type searchStaff leeds");
            Assert.DoesNotContain("Sam Carter", s.Screen);
            // Row 0 of the filtered list is the member whose pin is regenerated; the answer text
            // picks that action from the row's menu.
            s.Run("select listView 0", "answer Regenerate Priya Shah's Pin");
            Assert.Contains("You have successfully regenerated Priya Shah's pin.", s.Screen);
            // The stored pin must differ from the pin used at login, which proves the backend
            // record changed and not only the message.
            Assert.NotEqual(LogInTests.PriyaPin, (string)s.Data.Staff("ZAL042", 102)["Pin"]);
        }

        [Fact]
        public void HrCallsAStaffMemberAndTheirNextOfKin()
        {
            // The unfiltered list puts the staff member with id 102 at row 1. The screen records
            // the tel: URI opened for each call, so the mobile number and the next of kin number
            // can each be checked.
            using var s = Open(LogInTests.Dan, LogInTests.DanPin, "HR");
            s.Run("select listView 1", "answer Call Priya Shah");
            Assert.Contains("opened: tel:07700900102", s.Screen);
            s.Run("select listView 1", "answer Call Priya Shah's Next of Kin");
            Assert.Contains("opened: tel:07700900902", s.Screen);
        }

        [Fact]
        public void HrOpensAStaffMembersDetails()
        {
            using var s = Open(LogInTests.Dan, LogInTests.DanPin, "HR");
            s.Run("select listView 1", "answer View Staff Details");
            // Viewing details navigates to the application page with the member's fields already
            // filled in.
            Assert.StartsWith("[ApplicationPage]", s.Screen);
            Assert.Contains("Entry firstNameInput = \"Priya\"", s.Screen);
        }

        [Fact]
        public void HrUploadsAnOutstandingVettingDocumentThatTheDocumentsThenShow()
        {
            using var s = Open(LogInTests.Dan, LogInTests.DanPin, "HR");
            // The second answer names the outstanding document and vetting row 601, whose
            // DateReceived is checked next.
            s.Run("select listView 0", "answer Upload vetting documents for Sam Carter.", "answer Passport ¬ 601");
            // The message has two spaces after the document name, and the assertion matches that
            // exactly.
            Assert.Contains("You have successfully uploaded vetting document Passport  for Sam Carter.", s.Screen);
            Assert.NotNull(Item(s, "VettingDocs", "ID", 601)["DateReceived"]);
            // Ok closes the success alert before the row can be selected again; md-check on the
            // document line marks it as received.
            s.Run("answer Ok", "select listView 0", "answer View vetting documents for Sam Carter.");
            Assert.Contains("*Documents*", s.Screen);
            Assert.Contains("[0] Passport | md-check", s.Screen);
        }

        [Fact]
        public void HolidayRequestsOfTheChosenDatesAreAcceptedDeclinedAndDeleted()
        {
            using var s = Open(LogInTests.Dan, LogInTests.DanPin, "HR");
            // With the range ending twenty days ahead, the approved leave of staff 101 is listed
            // and the request of staff 102 is not, so the chosen dates decide which requests
            // appear.
            s.Run("tap Holiday Requests", "back", "date End Date " + Day(20)); // back on the start date picker: its Cancel, today
            Assert.Contains("Sam Carter | Annual Leave | Approved", s.Screen);
            Assert.DoesNotContain("Priya Shah | Annual Leave", s.Screen);
            // After a refresh, a range from today to sixty days ahead takes in both requests.
            // Searching by mobile number then keeps only the request of that number's holder.
            s.Run("refresh HolidayListView", "date Start Date " + Day(0), "date End Date " + Day(60), "type SearchHoliday 07700900102");
            Assert.DoesNotContain("Sam Carter | Annual Leave", s.Screen);
            // Accepting approves the only listed request. After that, row 0 holds the other
            // request, which is declined and then deleted; the trailing Ok answers close the
            // confirmation and result alerts.
            s.Run("select HolidayListView 0", "answer Accept", "answer Ok");
            Assert.Contains("Priya Shah | Annual Leave | Approved", s.Screen);
            s.Run("select HolidayListView 0", "answer Decline", "answer Ok");
            Assert.Contains("Sam Carter | Annual Leave | Refused", s.Screen);
            s.Run("select HolidayListView 0", "answer Delete", "answer Ok", "answer Ok");
            // Deleting removes absence 801 outright, while 802 keeps the AuthStatus that the
            // accept stored.
            Assert.Null(Item(s, "Absences", "AbsenceID", 801));
            Assert.Equal(2, Store.L(Item(s, "Absences", "AbsenceID", 802)["AuthStatus"]));
        }

        [Fact]
        public void AnomalousShiftsListTheMissedShiftOfTheChosenDates()
        {
            using var s = Open(LogInTests.Dan, LogInTests.DanPin, "Anomalous Shifts");
            // The expected row text is built from the shift's own times, with the date only on the
            // start. A shift from 08:00 to 16:00 gives "yyyy-MM-dd 08:00-16:00".
            string when = Rota.Start(Missed(s)).ToString("yyyy-MM-dd HH:mm") + "-" + Rota.Finish(Missed(s)).ToString("HH:mm");
            Assert.Contains("Priya Shah | Riverside Offices | " + when, s.Screen);
            Assert.Contains("Status:  | Not attended", s.Screen);
            // A range from yesterday to today leaves out the missed shift, so the page shows the
            // empty-result alert instead of a list.
            s.Run("tap Date Range", "date Start Date " + Day(-1), "date End Date " + Day(0));
            Assert.Contains("No anomalous shift data was found", s.Screen);
            // Ok first closes that alert. The new range starts five days back and ends on the
            // shift's own start date.
            s.Run("answer Ok", "tap Date Range", "date Start Date " + Day(-5), "date End Date " + Rota.Start(Missed(s)).ToString("yyyy-MM-dd")); // the end day is included
            Assert.Contains("Priya Shah | Riverside Offices | " + when, s.Screen);
        }

        [Fact]
        public void AnomalousShiftTimesAreEditedAndSaved()
        {
            using var s = Open(LogInTests.Dan, LogInTests.DanPin, "Anomalous Shifts");
            // Thirty minutes after the current start gives a time that differs from it, so the
            // stored value proves the edit was saved.
            DateTime start = Rota.Start(Missed(s)), moved = start.AddMinutes(30);
            s.Run("select ShiftListView 0", "answer Edit Shift Details");
            Assert.Contains("Entry EditStart = \"" + start.ToString("HH:mm") + "\"", s.Screen);
            // The start and book-on pickers both get the moved time, and the location name is
            // replaced before Save.
            s.Run("tap EditStart", "time Select a Time " + moved.ToString("HH:mm"), "tap EditBookOn", "time Select a Time " + moved.ToString("HH:mm"), "type EditLocationName Side Door", "tap Save");
            Assert.Contains("You have successfully edited shift 6991.", s.Screen);
            // The stored text keeps the shift's original date and takes the picked time with zero
            // seconds, so a start moved to 08:30 is stored as "yyyy-MM-dd 08:30:00".
            Assert.Equal(start.ToString("yyyy-MM-dd ") + moved.ToString("HH:mm:00"), (string)Missed(s)["ShiftStart"]);
            Assert.Equal(start.ToString("yyyy-MM-dd ") + moved.ToString("HH:mm:00"), (string)Missed(s)["BookedOn"]);
            s.Run("answer Ok");
            Assert.Contains("Location:  | Side Door", s.Screen);
            // Once a book on is recorded, the row's status reads Not booked off instead of Not
            // attended.
            Assert.Contains("Status:  | Not booked off", s.Screen);
        }

        [Fact]
        public void AnomalousShiftIsSavedWithOnlyItsBookOff()
        {
            using var s = Open(LogInTests.Dan, LogInTests.DanPin, "Anomalous Shifts");
            DateTime finish = Rota.Finish(Missed(s));
            // Only the book-off picker is set, to the shift's finish time; start and book on are
            // left as they were.
            s.Run("select ShiftListView 0", "answer Edit Shift Details", "tap EditBookOff", "time Select a Time " + finish.ToString("HH:mm"), "tap Save");
            Assert.Contains("You have successfully edited shift 6991.", s.Screen);
            // The stored book off combines the finish date and time with the seconds zeroed.
            Assert.Equal(finish.ToString("yyyy-MM-dd HH:mm:00"), (string)Missed(s)["BookedOff"]);
        }

        [Fact]
        public void AnomalousShiftIsAllocatedToAnotherStaffMember()
        {
            using var s = Open(LogInTests.Dan, LogInTests.DanPin, "Anomalous Shifts");
            // Row 1 of the staff picker is the member with id 104, whom the message names.
            s.Run("select ShiftListView 0", "answer Allocate Staff", "select staffListView 1");
            Assert.Contains("You have successfully allocated shift 6991 to Lee Morgan.", s.Screen);
            Assert.Equal(104, Store.L(Missed(s)["StaffID"]));
            s.Run("answer Ok");
            Assert.Contains("Lee Morgan | Riverside Offices", s.Screen);
        }

        [Fact]
        public void AnomalousShiftIsRemovedOnlyWithAReason()
        {
            using var s = Open(LogInTests.Dan, LogInTests.DanPin, "Anomalous Shifts");
            // Cancel at the reason prompt abandons the removal, so Removed stays unset even after
            // the Yes.
            s.Run("select ShiftListView 0", "answer Remove Shift", "answer Yes", "answer Cancel");
            Assert.Null(Missed(s)["Removed"]);
            // The reason typed at the prompt is stored as RemovedReason, and the row's status
            // becomes Removed.
            s.Run("select ShiftListView 0", "answer Remove Shift", "answer Yes", "answer Lost contract", "answer Ok");
            Assert.Contains("Status:  | Removed", s.Screen);
            Assert.Equal("Lost contract", (string)Missed(s)["RemovedReason"]);
        }

        [Fact]
        public void StaffSeeTheirClaimsAndSignAProcessedOne()
        {
            // The seeded claim 901 is listed for this staff member as Unsigned.
            using var s = Open(LogInTests.Priya, LogInTests.PriyaPin, "Expenses");
            Assert.Contains("Mileage | Claim Date: | 2026-11-28 00:00:00 | Claim Status: | Unsigned", s.Screen);
            s.Run("select ExpenseList 0");
            Assert.Contains("This expense claim has not been signed off by you!", s.Screen);
            // Saving and then continuing without a signature is refused with a prompt to sign.
            s.Run("tap Save", "tap Continue");
            Assert.Contains("Please sign before continuing.", s.Screen);
            // After signing on the pad, continuing stores a SignatureDate and the list shows the
            // claim as Accepted.
            s.Run("answer Ok", "sign PadView", "tap Continue", "answer Ok");
            Assert.Contains("Mileage | Claim Date: | 2026-11-28 00:00:00 | Claim Status: | Accepted", s.Screen);
            Assert.NotNull(Item(s, "Expenses", "ExpenseID", 901)["SignatureDate"]);
        }

        [Fact]
        public void NewClaimNeedsItsPhotoAndIsSubmittedSigned()
        {
            using var s = Open(LogInTests.Priya, LogInTests.PriyaPin, "Expenses");
            // Every field except the photo is filled in, so Save names Photo as the only missing
            // item.
            s.Run("tap Add Expense", "pick ExpensePicker Parking", "tap ExpenseDate", "date Select a Date " + Day(-2), "type ExpenseClaim 12.5",
                "type ExpenseSupplier City Car Parks", "type ExpenseDescription Site visit", "tap Save");
            Assert.Contains("before you can submit your claim: Photo.", s.Screen);
            s.Run("answer Ok", "tap PhotoButton");
            // Sleeping 3000 ms leaves a second's margin over that display before the screen is
            // read again.
            Thread.Sleep(3000); // the photo is shown for two seconds
            // The screen command reads the page again after the wait. The claim is then saved,
            // signed and submitted, and listed as Processing under the picked date.
            s.Run("screen", "tap Save", "sign PadView", "tap Continue", "answer Ok");
            Assert.Contains("Parking | Claim Date: | " + Day(-2) + " 00:00:00 | Claim Status: | Processing", s.Screen);
            // Single fails if the claim was stored twice or not at all.
            JsonObject claim = s.Data.Items("Expenses", "ZAL042").Single(e => (string)e["Supplier"] == "City Car Parks");
            // The 12.5 typed into the claim field comes back as the stored amount.
            Assert.Equal(12.5, Store.D(claim["AmountClaimed"]));
            Assert.NotEmpty((string)claim["Photo"]);
        }
    }
}
