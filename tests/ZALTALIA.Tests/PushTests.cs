/*
 * Tests push-notification flows, from token registration at log in to answering a tapped
 * notification, using the Rota and Push helpers. Manager() logs Priya (staff 102) in and out
 * first, then opens Management as Dan. The tests watch the last stored notification's Highlight
 * flag: it clears once the staff member confirms and stays set when they cancel.
 */
using System;
using System.Linq;
using Xunit;
using ZALTALIA.Server;

namespace ZALTALIA.Tests
{
    // Push notifications: the phone registers at log in, and a tapped notification (the `push` command) opens on History.
    public class PushTests
    {
        // Priya logs in and out on the phone (its push token is then hers), then Dan logs in and opens Management; seed first adds to the backend's data.
        static Session Manager(Action<Store> seed = null)
        {
            var s = new Session();
            // Seeding runs before anyone logs in, so Management loads with the changed data.
            seed?.Invoke(s.Data);
            LogInTests.LogIn(s, LogInTests.Priya, LogInTests.PriyaPin);
            s.Dismiss();
            s.Run("menu", "tap LogOut");
            LogInTests.LogIn(s, LogInTests.Dan, LogInTests.DanPin);
            s.Dismiss();
            s.Run("menu Management");
            return s;
        }

        [Fact]
        public void LogInRegistersThePhonesPushToken()
        {
            using var s = new Session();
            LogInTests.LogIn(s, LogInTests.Priya, LogInTests.PriyaPin);
            // Staff 102 is Priya. Single requires exactly one token row for her, and it must not
            // be empty.
            Assert.NotEmpty((string)s.Data.Items("PushTokens").Single(t => Store.L(t["StaffID"]) == 102)["PushToken"]);
        }

        [Fact]
        public void ChasedStaffMemberTapsTheNotificationAndHistoryMarksItRead()
        {
            // Giving shift 7004 at ZAL042 to staff 102 makes it show as not notified for Priya
            // Shah.
            using var s = Manager(d => Rota.Shift(d, "ZAL042", 7004)["StaffID"] = 102);
            string row = s.Screen.Split('\n').First(l => l.Contains("Staff Not Notified | Priya Shah"));
            // The list index is the text from index 5 up to the first ']'. For a row whose first
            // five characters end with '[', such as four spaces then "[12]", this gives "12". Dan
            // logs out before push, so the notification is opened by Priya's log in.
            s.Run("select listView " + row.Substring(5, row.IndexOf(']') - 5), "answer Chase", "answer App Notification", "answer Ok", "menu", "tap LogOut", "push");
            LogInTests.LogIn(s, LogInTests.Priya, LogInTests.PriyaPin);
            Assert.StartsWith("[History]", s.Screen);
            // The notification opens on History as an alert. Its Highlight stays true until Ok is
            // answered.
            Assert.Contains("dialog: Alert \"Please confirm your shift\" Please confirm your shift: Riverside Offices", s.Screen);
            var notice = s.Data.Items("Notifications").Last();
            Assert.True((bool)notice["Highlight"]);
            s.Run("answer Ok");
            Assert.False((bool)notice["Highlight"]);
        }

        [Fact]
        public void SharedEventShiftIsOfferedConfirmedOrDismissed()
        {
            using var s = Manager();
            // Adding one shift per day for one site leaves two unallocated shifts. Both are shared
            // with Notify/Share, which gives each a nonzero ShiftShareID.
            s.Run("tap Add Shifts", "tap SiteButton", "select SiteListView 0", "type ShiftsPerDay 1", "tap AddSiteToEventButton", "tap Apply",
                "tap Unallocated 0", "answer Notify/Share", "tap Unallocated 1", "answer Notify/Share", "tap Confirm", "answer Ok", "menu", "tap LogOut");
            var offered = s.Data.Items("Shifts").Where(x => Store.L(x["ShiftShareID"]) != 0).ToList();
            Assert.Equal(2, offered.Count);
            LogInTests.LogIn(s, LogInTests.Priya, LogInTests.PriyaPin);
            s.Dismiss();
            s.Run("push", "answer Confirm", "answer Confirm", "answer Ok", "menu Schedule");
            // The first push is confirmed, putting offered[1] on Priya's schedule under its start
            // date.
            Assert.Contains(Rota.Start(offered[1]).ToString("dddd, dd MMMM yyyy") + " | North Gate Retail Park", s.Screen);
            Assert.False((bool)s.Data.Items("Notifications").Last()["Highlight"]);
            s.Run("push", "answer Dismiss");
            // Dismissing the second offer leaves offered[0] unassigned but still shared, so
            // Push.Send can offer it again.
            Assert.Equal(0, Store.L(offered[0]["StaffID"]));
            Assert.NotEqual(0, Store.L(offered[0]["ShiftShareID"]));
            Push.Send(s.Data, "ZAL042", 102, "Shift available", "Shift available again", Store.L(offered[0]["ShiftShareID"]));
            // Confirm then Cancel leaves the shift unconfirmed, and the notification stays
            // highlighted.
            s.Run("push", "answer Confirm", "answer Cancel");
            Assert.Contains("Your shift has not been confirmed", s.Screen);
            s.Run("answer Ok");
            Assert.True((bool)s.Data.Items("Notifications").Last()["Highlight"]);
        }
    }
}
