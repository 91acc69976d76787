// Stands in for the app's backend: the rota (scheduled shifts, booking on/off, confirming, ad-hoc and shared shifts,
// selfies, work history), leave (absences, leave types, requests, manager responses), anomalous shifts and the
// manager's shift views and actions. Shift times in data.json are relative to the server's start (StartsInHours, Hours).
using System.Globalization;
using System.Text.Json.Nodes;

namespace ZALTALIA.Server
{
    public static class Rota
    {
        const string None = "01/01/0001 00:00:00";

        public static void Register()
        {
            Router.Add("rota/GetScheduledShifts", Access.Token, GetScheduledShifts);
            Router.Add("rota/PostBooking", Access.Token, c => Book(c, false));
            Router.Add("rota/AdminStaffBook", Access.Token, c => Book(c, true));
            Router.Add("rota/PostConfirm", Access.Token, PostConfirm);
            Router.Add("rota/UpdateAssingmentTermsSigned", Access.Token, TermsSigned);
            Router.Add("rota/GetAdHocShifts", Access.Token, GetAdHocShifts);
            Router.Add("rota/PostAdHocShift", Access.Token, PostAdHocShift);
            Router.Add("rota/PostSharedShift", Access.Token, PostSharedShift);
            Router.Add("Photo/PostSelfie", Access.Token, PostSelfie);
            Router.Add("rota/WorkHistory", Access.Token, c => Router.Many(Shifts(c.Data, c.Arg(0)).Where(s => Store.L(s["StaffID"]) == c.Num(1) && Finish(s) < DateTime.Now).OrderByDescending(Start).Select(s => (JsonNode)Item(c.Data, s))));
            Router.Add("staff/work_history", Access.Token, WorkHistoryLogs);
            Router.Add("Rota/Absences", Access.Token, Absences);
            Router.Add("Rota/LeaveType", Access.Token, c => Router.Many(c.Data.Items("LeaveTypes", c.Arg(0)).Select(t => (JsonNode)Store.Pick(t, "ID", "Description"))));
            Router.Add("Rota/LeaveRequest", Access.Token, LeaveRequest);
            Router.Add("rota/HolidayRequests", Access.Token, HolidayRequests);
            Router.Add("rota/AbsenceResponse", Access.Token, AbsenceResponse);
            Router.Add("rota/DeleteAbsence", Access.Token, DeleteAbsence);
            Router.Add("rota/AnomalousShifts", Access.Token, AnomalousShifts);
            Router.Add("rota/UpdateRotaShiftFromArbitration", Access.Token, UpdateFromArbitration);
            Router.Add("rota/RemoveShift", Access.Token, c => Change(c, s => { s["Removed"] = true; s["RemovedReason"] = c.Str("Reason"); }));
            Router.Add("rota/ReinstateRotaShift", Access.Token, c => Change(c, s => s["Removed"] = false));
            Router.Add("rota/ConfirmRotaShiftForProcessing", Access.Token, c => Change(c, s => s["SignedOff"] = Store.Now()));
            Router.Add("rota/DeleteShift", Access.Token, c => Change(c, s => { if (c.Long("Notify") == 1) Tell(c, c.Long("RSID"), "Shift cancelled", false); c.Data.List("Shifts").Remove(s); }, "RSID"));
            Router.Add("rota/SplitRotaShiftInNewRow", Access.Token, c => Change(c, s => { s["StaffID"] = c.Long("StaffID"); s["RecStatus"] = 2; }, "RotaRowID"));
            Router.Add("staff/ReplaceStaff", Access.Token, c => Change(c, s => { s["StaffID"] = c.Long("StaffID"); s["RecStatus"] = 1; if (c.Data.Items("Roles", c.Str("CoDB")).FirstOrDefault(r => Store.Same(r["RoleName"], c.Str("Role"))) is JsonObject role) s["RoleID"] = role["ID"].DeepClone(); }));
            Router.Add("rota/ManagementShifts", Access.Token, ManagementShifts);
            Router.Add("rota/BroadcastShift", Access.Token, c => Menu.Record(c, "Broadcasts"));
            Router.Add("Rota/Overview", Access.Token, Overview);
            Router.Add("rota/NotifyStaff", Access.Token, c => Tell(c, c.Long("RotaShiftID"), "Shift offered", (bool?)c.Body["SMS"] == true, true));
            Router.Add("rota/ChaseStaff", Access.Token, c => Tell(c, c.Long("RotaShiftID"), "Please confirm your shift", c.Long("Method") == 2));
            Router.Add("rota/AlterShiftTimes", Access.Token, AlterShiftTimes);
            Router.Add("rota/ResetShift", Access.Token, c => Change(c, s => { s["BookedOn"] = null; s["BookedOff"] = null; s["RecStatus"] = Store.L(s["StaffID"]) == 0 ? 1 : 3; }));
            Router.Add("rota/MoveShift", Access.Token, c => Change(c, s => s["SiteID"] = c.Long("VenueID")));
            Router.Add("rota/EditNotes", Access.Token, c => Change(c, s => { s["Notes"] = c.Str("Notes") ?? ""; s["AccountNotes"] = c.Str("AccountNotes") ?? ""; }));
            Router.Add("rota/SetCheckCallNo", Access.Token, c => Change(c, s => s["CheckCallNo"] = c.Str("MobNo") ?? "0", "RotaShiftID"));
            Router.Add("rota/BookOnOffPhotos", Access.Token, BookOnOffPhotos);
            Router.Add("rota/TrackData", Access.Token, TrackData);
            Router.Add("rota/AddEventShifts", Access.Token, AddEventShifts);
            Router.Add("rota/WageSlips", Access.Token, WageSlips);
            Router.Add("message/StaffWelfareReport", Access.Token, StaffWelfareReport);
        }

        // Turns the relative times of data.json (StartsInHours/Hours, StartsInDays/Days) into absolute ones when the data is loaded.
        public static void Prepare(Store data)
        {
            DateTime now = DateTime.Now, started = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute / 5 * 5, 0);
            foreach (JsonObject s in data.Items("Shifts").Where(s => s["ShiftStart"] == null))
            {
                DateTime start = started.AddHours(Store.D(s["StartsInHours"]));
                s["ShiftStart"] = start.ToString("yyyy-MM-dd HH:mm:ss");
                s["ShiftFinish"] = start.AddHours(Store.D(s["Hours"])).ToString("yyyy-MM-dd HH:mm:ss");
                if ((bool?)s["BookedOnAtStart"] == true) s["BookedOn"] = s["ShiftStart"].DeepClone();
                if ((bool?)s["BookedOffAtFinish"] == true) s["BookedOff"] = s["ShiftFinish"].DeepClone();
            }
            foreach (JsonObject a in data.Items("Absences").Where(a => a["AbsentFrom"] == null))
            {
                a["AbsentFrom"] = DateTime.Today.AddDays(Store.D(a["StartsInDays"])).ToString("yyyy-MM-dd HH:mm:ss");
                a["AbsentTo"] = DateTime.Today.AddDays(Store.D(a["StartsInDays"]) + Store.D(a["Days"])).AddSeconds(-1).ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        public static IEnumerable<JsonObject> Shifts(Store data, string coDB) => data.Items("Shifts", coDB);

        public static DateTime Start(JsonObject s) => DateTime.Parse((string)s["ShiftStart"], CultureInfo.InvariantCulture);
        public static DateTime Finish(JsonObject s) => DateTime.Parse((string)s["ShiftFinish"], CultureInfo.InvariantCulture);
        static string Stamp(JsonNode when) => when == null ? None : DateTime.Parse(when.ToString(), CultureInfo.InvariantCulture).ToString("dd/MM/yyyy HH:mm:ss");
        public static JsonObject Shift(Store data, string coDB, long id) => Shifts(data, coDB).FirstOrDefault(s => Store.L(s["RotaShiftID"]) == id);

        // A shift as the app's ListItems.
        public static JsonObject Item(Store data, JsonObject s)
        {
            string coDB = (string)s["CoDB"];
            JsonObject venue = data.Items("Venues", coDB).FirstOrDefault(v => Store.L(v["SiteID"]) == Store.L(s["SiteID"]));
            JsonObject staff = data.Staff(coDB, Store.L(s["StaffID"]));
            JsonObject role = data.Items("Roles", coDB).FirstOrDefault(r => Store.L(r["ID"]) == Store.L(s["RoleID"]));
            JsonObject doc = s["AssignmentDocID"] == null ? null : data.Items("SiteDocs", coDB).FirstOrDefault(d => Store.L(d["ID"]) == Store.L(s["AssignmentDocID"]));
            bool signed = doc != null && s["AssignmentSigned"] != null;
            JsonObject item = new JsonObject
            {
                ["CoDB"] = coDB, ["RotaShiftID"] = s["RotaShiftID"].DeepClone(), ["ShiftID"] = s["RotaShiftID"].DeepClone(), ["RecordID"] = s["RotaShiftID"].DeepClone(),
                ["StaffID"] = s["StaffID"].DeepClone(), ["SiteID"] = s["SiteID"].DeepClone(), ["FirstName"] = staff?["FirstName"]?.DeepClone(), ["LastName"] = staff?["LastName"]?.DeepClone(),
                ["StaffName"] = staff == null ? "NOT ALLOCATED" : staff["FirstName"] + " " + staff["LastName"], ["MobileNo"] = staff?["MobileNo"]?.DeepClone(),
                ["Unallocated"] = staff == null ? "1" : "0", ["Workbase"] = staff?["District"]?.DeepClone(),
                ["VenueName"] = venue?["VenueName"]?.DeepClone(), ["LocationName"] = s["LocationName"]?.DeepClone() ?? venue?["LocationName"]?.DeepClone(), ["LocationID"] = venue?["LocationID"]?.DeepClone(),
                ["SiteLat"] = venue?["SiteLat"]?.DeepClone(), ["SiteLong"] = venue?["SiteLong"]?.DeepClone(), ["SiteAddress"] = venue?["SiteAddress"]?.DeepClone(),
                ["RoleName"] = role?["RoleName"]?.DeepClone(), ["ShiftStart"] = Start(s).ToString("yyyy-MM-ddTHH:mm:ss"), ["ShiftFinish"] = Finish(s).ToString("yyyy-MM-ddTHH:mm:ss"),
                ["StartTime"] = Start(s).ToString("HH:mm"), ["FinishTime"] = Finish(s).ToString("HH:mm"), ["Date"] = Start(s).ToString("dd/MM/yyyy"),
                ["BookedOnDateTime"] = Stamp(s["BookedOn"]), ["BookedOffDateTime"] = Stamp(s["BookedOff"]), ["BookedOnMethod"] = s["BookedOn"] == null ? 0 : 1, ["BookedOffMethod"] = s["BookedOff"] == null ? 0 : 1,
                ["RecStatus"] = Store.LN(s["ShiftShareID"]) > 0 ? 9 : s["RecStatus"].DeepClone(), ["RecType"] = s["RecType"].DeepClone(), ["ShiftShareID"] = s["ShiftShareID"]?.DeepClone() ?? 0,
                ["Notes"] = s["Notes"]?.DeepClone() ?? "", ["ShiftNotes"] = s["Notes"]?.DeepClone() ?? "", ["SelfieOnAttend"] = (bool?)s["SelfieOnAttend"] == true,
                ["AllowDeclineBool"] = Store.L(s["RecStatus"]) == 2, ["AssignmentDocAndID"] = doc == null || signed ? null : doc["ID"] + "¬" + doc["FilePath"],
                ["AssignmentDocShift"] = doc?["FilePath"]?.DeepClone(), ["LeaveType"] = "", ["AuthorisedBy"] = "", ["LeaveDates"] = "",
                ["ManagerContact"] = "07700900103", ["SitePhone"] = "02079460000", ["ControlRoomPhone"] = "02079460001", ["CheckCallNo"] = s["CheckCallNo"]?.DeepClone() ?? "0",
                ["AvailStatus"] = "available", ["IsAdHocShift"] = (bool?)s["AdHoc"] == true, ["FullName"] = staff == null ? "NOT ALLOCATED" : staff["FirstName"] + " " + staff["LastName"],
                ["LastLat"] = Store.D(s["BookingLat"]), ["LastLong"] = Store.D(s["BookingLong"]), ["AccountNotes"] = s["AccountNotes"]?.DeepClone() ?? ""
            };
            return item;
        }

        // GetScheduledShifts/{CoDB}/{StaffID}/0/0: shifts not yet finished (or still booked on) and approved leave from today.
        static IResult GetScheduledShifts(Call c)
        {
            List<JsonNode> items = Shifts(c.Data, c.Arg(0)).Where(s => Store.L(s["StaffID"]) == c.Num(1) && (bool?)s["Removed"] != true && (Finish(s) > DateTime.Now || Store.L(s["RecStatus"]) == 4))
                .OrderBy(Start).Select(s => (JsonNode)Item(c.Data, s)).ToList();
            foreach (JsonObject a in c.Data.Items("Absences", c.Arg(0)).Where(a => Store.L(a["StaffID"]) == c.Num(1) && Store.L(a["AuthStatus"]) == 2 && DateTime.Parse((string)a["AbsentTo"], CultureInfo.InvariantCulture) >= DateTime.Today))
            {
                DateTime from = DateTime.Parse((string)a["AbsentFrom"], CultureInfo.InvariantCulture), to = DateTime.Parse((string)a["AbsentTo"], CultureInfo.InvariantCulture);
                JsonObject type = c.Data.Items("LeaveTypes", c.Arg(0)).FirstOrDefault(t => Store.L(t["ID"]) == Store.L(a["LeaveType"]));
                JsonObject by = c.Data.Staff(c.Arg(0), Store.LN(a["AuthorisedBy"]) ?? 0);
                items.Add(new JsonObject
                {
                    ["CoDB"] = c.Arg(0), ["RotaShiftID"] = 0, ["ShiftID"] = 0, ["StaffID"] = c.Num(1), ["RecStatus"] = 99, ["RecType"] = 0, ["VenueName"] = type?["Description"]?.DeepClone(),
                    ["LocationName"] = "", ["RoleName"] = "Approved", ["ShiftStart"] = from.ToString("yyyy-MM-ddTHH:mm:ss"), ["ShiftFinish"] = to.ToString("yyyy-MM-ddTHH:mm:ss"),
                    ["BookedOnDateTime"] = None, ["BookedOffDateTime"] = None, ["LeaveType"] = type?["Description"]?.DeepClone(), ["AuthorisedBy"] = by == null ? "" : by["FirstName"] + " " + by["LastName"],
                    ["LeaveDates"] = from.ToString("dd/MM/yyyy") + " - " + to.ToString("dd/MM/yyyy"), ["Notes"] = a["AbsenceNotes"]?.DeepClone() ?? "", ["ShiftShareID"] = 0, ["SelfieOnAttend"] = false,
                    ["AssignmentDocAndID"] = "", ["AssignmentDocShift"] = "", ["LocationID"] = "0", ["SiteLat"] = "0", ["SiteLong"] = "0"
                });
            }
            return Router.Json(new JsonArray(items.ToArray()));
        }

        static IResult Answer(int allowed, string text) => Router.Json(new JsonArray(new JsonObject { ["allowed"] = allowed, ["Answer"] = text }));

        // BookingFlag 2 = on, 1 = off (admin, always OnOff 2: on when not yet booked on, else off). Answers [{allowed, Answer}]: 1 ok; -1 off within 2 minutes of on; -3/-4 off too
        // early/late; -5/-6 on too early/late; -7 more than 1 km from the site. On: from 60 minutes before to 30 after the start; off: from
        // 60 minutes before the finish to 3 hours after it. Admin bookings (IgnoreMargin 1) skip the time and place checks.
        static IResult Book(Call c, bool admin)
        {
            JsonObject s = Shift(c.Data, c.Str("CoDB"), c.Long("ShiftID"));
            if (s == null) return Results.NotFound("No such shift");
            if (!admin && (c.Caller == null || Store.LN(c.Caller["StaffID"]) != Store.L(s["StaffID"]))) return Answer(-2, "This shift is not yours.");
            bool on = admin ? s["BookedOn"] == null : c.Long("BookingFlag") == 2;
            DateTime at = DateTime.TryParse(c.Str("PassedTimeIn"), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime t) && t.Year > 2000 ? t : DateTime.Now;
            bool checks = !(admin && c.Long("IgnoreMargin") == 1);
            JsonObject venue = c.Data.Items("Venues", c.Str("CoDB")).FirstOrDefault(v => Store.L(v["SiteID"]) == Store.L(s["SiteID"]));
            if (checks && (venue == null || Documents.Distance(c.Dbl("Latitude"), c.Dbl("Longitude"), venue) > 1.0)) return Answer(-7, "You are not at the site.");
            if (on)
            {
                if (s["BookedOn"] != null && (bool?)s["AdHoc"] != true) return Answer(-2, "You are already booked on to this shift."); // an ad-hoc shift is booked on again from when its assignment terms opened
                if (Store.L(s["RecStatus"]) == 2) return Answer(-2, "The shift must be confirmed first.");
                if (checks && at < Start(s).AddMinutes(-60)) return Answer(-5, "Too early to book on.");
                if (checks && at > Start(s).AddMinutes(30)) return Answer(-6, "Too late to book on.");
                s["BookedOn"] = at.ToString("yyyy-MM-dd HH:mm:ss");
                s["RecStatus"] = 4;
            }
            else
            {
                if (s["BookedOn"] == null || s["BookedOff"] != null) return Answer(-2, "You are not booked on to this shift.");
                if (checks && at < DateTime.Parse((string)s["BookedOn"], CultureInfo.InvariantCulture).AddMinutes(2)) return Answer(-1, "You booked on less than 2 minutes ago.");
                if (checks && at < Finish(s).AddMinutes(-60)) return Answer(-3, "Too early to book off.");
                if (checks && at > Finish(s).AddHours(3)) return Answer(-4, "Too late to book off.");
                s["BookedOff"] = at.ToString("yyyy-MM-dd HH:mm:ss");
                s["RecStatus"] = 5;
            }
            s["BookingLat"] = c.Dbl("Latitude");
            s["BookingLong"] = c.Dbl("Longitude");
            return Answer(1, "");
        }

        // BookingFlag 0 = confirm (RecStatus 2 -> 3), 1 = decline (the shift goes back to unallocated, the reason kept).
        static IResult PostConfirm(Call c)
        {
            JsonObject s = Shift(c.Data, c.Str("CoDB"), c.Long("ShiftID"));
            if (s == null) return Results.NotFound("No such shift");
            if (c.Long("BookingFlag") == 0) s["RecStatus"] = 3;
            else
            {
                s["DeclinedBy"] = s["StaffID"].DeepClone();
                s["DeclineNotes"] = c.Str("Notes");
                s["StaffID"] = 0;
                s["RecStatus"] = 1;
            }
            return Router.Text("1");
        }

        static IResult TermsSigned(Call c)
        {
            JsonObject s = Shift(c.Data, c.Str("CoDB"), c.Long("ShiftID"));
            if (s == null) return Results.NotFound("No such shift");
            if (string.IsNullOrEmpty(c.Str("DocSigned"))) return Results.BadRequest("Signature expected");
            s["AssignmentSigned"] = Store.Now();
            s["AssignmentSignature"] = c.Str("DocSigned");
            return Router.Text("1");
        }

        // GetAdHocShifts/{CoDB}/{StaffID}/{lat}/{long}: one offer (RecStatus -1) per site within 1 km.
        static IResult GetAdHocShifts(Call c)
        {
            double lat = double.TryParse(c.Arg(2), NumberStyles.Float, CultureInfo.InvariantCulture, out double a) ? a : 0, lon = double.TryParse(c.Arg(3), NumberStyles.Float, CultureInfo.InvariantCulture, out double b) ? b : 0;
            return Router.Many(c.Data.Items("Venues", c.Arg(0)).Where(v => Documents.Distance(lat, lon, v) <= 1.0).Select(v =>
            {
                JsonObject doc = c.Data.Items("SiteDocs", c.Arg(0)).FirstOrDefault(d => Store.L(d["SiteID"]) == Store.L(v["SiteID"]));
                return (JsonNode)new JsonObject
                {
                    ["CoDB"] = c.Arg(0), ["RecStatus"] = -1, ["SiteID"] = v["SiteID"].DeepClone(), ["VenueName"] = v["VenueName"].DeepClone(), ["LocationID"] = v["LocationID"].DeepClone(),
                    ["LocationName"] = v["LocationName"].DeepClone(), ["SelfieOnAttend"] = false, ["AssignmentDocAndID"] = doc == null ? null : doc["ID"] + "¬" + doc["FilePath"],
                    ["BookedOnDateTime"] = None, ["BookedOffDateTime"] = None, ["ShiftStart"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), ["ShiftFinish"] = DateTime.Now.AddHours(8).ToString("yyyy-MM-ddTHH:mm:ss")
                };
            }));
        }

        // A new shift at the site starting now, booked on, for the staff member whose mobile number and PIN are given.
        static IResult PostAdHocShift(Call c)
        {
            JsonObject staff = c.Data.Staff(c.Str("CoDB"), c.Long("StaffID"));
            JsonObject venue = c.Data.Items("Venues", c.Str("CoDB")).FirstOrDefault(v => Store.L(v["SiteID"]) == c.Long("SiteID"));
            if (staff == null || (string)staff["Pin"] != c.Str("PinNo") || !Store.Same(staff["MobileNo"], c.Str("MobileNo")))
                return Router.Json(new JsonArray(new JsonObject { ["Success"] = 0, ["ResponseMessage"] = "Your details were not recognised.", ["RotaShiftID"] = 0 }));
            if (venue == null) return Router.Json(new JsonArray(new JsonObject { ["Success"] = 0, ["ResponseMessage"] = "No such site.", ["RotaShiftID"] = 0 }));
            long id = c.Data.NextId();
            DateTime now = DateTime.Now;
            c.Data.List("Shifts").Add(new JsonObject
            {
                ["CoDB"] = c.Str("CoDB"), ["RotaShiftID"] = id, ["StaffID"] = c.Long("StaffID"), ["SiteID"] = c.Long("SiteID"), ["RoleID"] = 1, ["StartsInHours"] = 0.0, ["Hours"] = 8.0,
                ["ShiftStart"] = now.ToString("yyyy-MM-dd HH:mm:ss"), ["ShiftFinish"] = now.AddHours(8).ToString("yyyy-MM-dd HH:mm:ss"), ["BookedOn"] = now.ToString("yyyy-MM-dd HH:mm:ss"),
                ["RecStatus"] = 4, ["RecType"] = 0, ["Notes"] = "Self allocated AdHoc shift", ["PayRate"] = 11.5, ["BillRate"] = 16.0, ["AdHoc"] = true
            });
            return Router.Json(new JsonArray(new JsonObject { ["Success"] = 1, ["ResponseMessage"] = "You are booked on at " + venue["VenueName"] + ".", ["RotaShiftID"] = id }));
        }

        // Accepting an offered shift: the shift with that ShiftShareID becomes the staff member's, to confirm.
        static IResult PostSharedShift(Call c)
        {
            JsonObject s = Shifts(c.Data, c.Str("CoDB")).FirstOrDefault(x => Store.LN(x["ShiftShareID"]) == c.Long("ShiftShareID") && c.Long("ShiftShareID") != 0);
            if (s == null) return Results.NotFound("No such shared shift");
            s["StaffID"] = c.Long("StaffID");
            s["ShiftShareID"] = 0;
            s["RecStatus"] = 3;
            return Router.Text("1");
        }

        static IResult PostSelfie(Call c)
        {
            JsonObject s = Shift(c.Data, c.Str("CoDB"), long.TryParse(c.Str("RotaShiftID"), out long id) ? id : 0);
            if (s == null) return Results.NotFound("No such shift");
            if (c.Str("BookOnURI") != null) s["SelfieOn"] = c.Str("BookOnURI");
            if (c.Str("BookOffURI") != null) s["SelfieOff"] = c.Str("BookOffURI");
            return Router.Text("1");
        }

        // HistoryResponse {Logs, NoticeLogCount} of the staff member's past shifts.
        static IResult WorkHistoryLogs(Call c)
        {
            long staffID = c.Long("StaffID");
            JsonArray logs = new JsonArray(Shifts(c.Data, c.Str("CoDB")).Where(s => Store.L(s["StaffID"]) == staffID && Finish(s) < DateTime.Now).OrderByDescending(Start).Select(s =>
            {
                JsonObject item = Item(c.Data, s);
                return (JsonNode)new JsonObject
                {
                    ["DateUpdated"] = Start(s).ToString("yyyy-MM-dd HH:mm:ss"), ["DateStaffTime"] = Start(s).ToString("yyyy-MM-dd HH:mm:ss"), ["DateStaffEndTime"] = Finish(s).ToString("yyyy-MM-dd HH:mm:ss"),
                    ["Total"] = (Store.D(s["Hours"])).ToString(CultureInfo.InvariantCulture), ["ServiceUserName"] = item["VenueName"].DeepClone(), ["RoleName"] = item["RoleName"].DeepClone(),
                    ["RoleID"] = s["RoleID"].DeepClone(), ["ServiceUserID"] = s["SiteID"].DeepClone(), ["Status"] = s["RecStatus"].DeepClone(), ["Notes"] = item["Notes"].DeepClone(),
                    ["OrderNo"] = s["RotaShiftID"].DeepClone(), ["tblID"] = s["RotaShiftID"].DeepClone(), ["Title"] = item["VenueName"].DeepClone(), ["Body"] = item["RoleName"].DeepClone()
                };
            }).ToArray());
            return Router.Json(new JsonObject { ["Logs"] = logs, ["NoticeLogCount"] = 0 });
        }

        static JsonObject Absence(Store data, JsonObject a)
        {
            JsonObject type = data.Items("LeaveTypes", (string)a["CoDB"]).FirstOrDefault(t => Store.L(t["ID"]) == Store.L(a["LeaveType"]));
            JsonObject staff = data.Staff((string)a["CoDB"], Store.L(a["StaffID"]));
            DateTime from = DateTime.Parse((string)a["AbsentFrom"], CultureInfo.InvariantCulture), to = DateTime.Parse((string)a["AbsentTo"], CultureInfo.InvariantCulture);
            long status = Store.L(a["AuthStatus"]);
            return new JsonObject
            {
                ["CoDB"] = a["CoDB"].DeepClone(), ["ID"] = a["AbsenceID"].DeepClone(), ["AbsenceID"] = a["AbsenceID"].DeepClone(), ["StaffID"] = a["StaffID"].DeepClone(),
                ["StaffName"] = staff == null ? "" : staff["FirstName"] + " " + staff["LastName"], ["AbsentFrom"] = from.ToString("yyyy-MM-dd HH:mm:ss"), ["AbsentTo"] = to.ToString("yyyy-MM-dd HH:mm:ss"),
                ["AbsentFromShort"] = from.ToString("dd/MM/yyyy"), ["AbsentToShort"] = to.ToString("dd/MM/yyyy"), ["LeaveDates"] = from.ToString("dd/MM/yyyy") + " - " + to.ToString("dd/MM/yyyy"),
                ["AbsenceTypeID"] = a["LeaveType"].DeepClone(), ["AbsenceType"] = type?["Description"]?.DeepClone(), ["Description"] = type?["Description"]?.DeepClone(),
                ["AuthStatus"] = status, ["AbsenceStatus"] = status == 2 ? "Approved" : status == 1 ? "Refused" : "Pending", ["AuthorisedBy"] = a["AuthorisedBy"]?.DeepClone() ?? 0,
                ["AbsenceNotes"] = a["AbsenceNotes"]?.DeepClone() ?? "", ["AbsenceHours"] = Math.Round((to - from).TotalDays) * 8, ["DateCreated"] = a["DateCreated"]?.DeepClone()
            };
        }

        static IResult Absences(Call c)
        {
            return Router.Many(c.Data.Items("Absences", c.Arg(0)).Where(a => Store.L(a["StaffID"]) == c.Num(1)).Select(a => (JsonNode)Absence(c.Data, a)));
        }

        // RangeFrom/RangeTo: the picked local date and time counted in seconds from 1970-01-01 (the app takes no time zone off). "1" submitted; "-1" clashes with a shift of the staff member; "-2" less than 2 days' notice.
        static IResult LeaveRequest(Call c)
        {
            string coDB = c.Str("CoDB");
            long staffID = c.Long("StaffID");
            if (c.Data.Staff(coDB, staffID) == null) return Results.NotFound("No such staff member");
            if (!c.Data.Items("LeaveTypes", coDB).Any(t => Store.L(t["ID"]) == c.Long("LeaveRequestType"))) return Router.Text("0");
            DateTime from = DateTimeOffset.FromUnixTimeSeconds(c.Long("RangeFrom")).UtcDateTime, to = DateTimeOffset.FromUnixTimeSeconds(c.Long("RangeTo")).UtcDateTime;
            if (to < from) return Router.Text("0");
            if (from.Date < DateTime.Today.AddDays(2)) return Router.Text("-2");
            if (Shifts(c.Data, coDB).Any(s => Store.L(s["StaffID"]) == staffID && Start(s).Date <= to.Date && Finish(s).Date >= from.Date)) return Router.Text("-1");
            c.Data.List("Absences").Add(new JsonObject
            {
                ["CoDB"] = coDB, ["AbsenceID"] = c.Data.NextId(), ["StaffID"] = staffID, ["LeaveType"] = c.Long("LeaveRequestType"), ["AuthStatus"] = 0, ["AbsenceNotes"] = "", ["AuthorisedBy"] = 0,
                ["AbsentFrom"] = from.Date.ToString("yyyy-MM-dd HH:mm:ss"), ["AbsentTo"] = to.Date.AddDays(1).AddSeconds(-1).ToString("yyyy-MM-dd HH:mm:ss"), ["DateCreated"] = Store.Now()
            });
            return Router.Text("1");
        }

        // HolidayRequests/{CoDB}/{RangeFrom}/{RangeTo} (Unix seconds, 0/0 = all): everybody's absences overlapping the range.
        static IResult HolidayRequests(Call c)
        {
            DateTime from = c.Num(1) == 0 ? DateTime.MinValue : DateTimeOffset.FromUnixTimeSeconds(c.Num(1)).LocalDateTime, to = c.Num(2) == 0 ? DateTime.MaxValue : DateTimeOffset.FromUnixTimeSeconds(c.Num(2)).LocalDateTime;
            return Router.Many(c.Data.Items("Absences", c.Arg(0)).Where(a => DateTime.Parse((string)a["AbsentFrom"], CultureInfo.InvariantCulture) <= to && DateTime.Parse((string)a["AbsentTo"], CultureInfo.InvariantCulture) >= from)
                .Select(a => (JsonNode)Absence(c.Data, a)));
        }

        // AbsenceResponse 2 = approve, 1 = refuse; "-99" when the responding user has no staff record.
        static IResult AbsenceResponse(Call c)
        {
            JsonObject a = c.Data.Items("Absences", c.Str("CoDB")).FirstOrDefault(x => Store.L(x["AbsenceID"]) == c.Long("AbsenceID"));
            if (a == null) return Results.NotFound("No such absence");
            if (c.Data.Staff(c.Str("CoDB"), c.Long("UserStaffID")) == null) return Router.Text("-99");
            a["AuthStatus"] = c.Long("AbsenceResponse") == 2 ? 2 : 1;
            a["AuthorisedBy"] = c.Long("UserStaffID");
            a["AuthorisedDate"] = Store.Now();
            return Router.Text("1");
        }

        static IResult DeleteAbsence(Call c)
        {
            JsonObject a = c.Data.Items("Absences", c.Str("CoDB")).FirstOrDefault(x => Store.L(x["AbsenceID"]) == c.Long("AbsenceID"));
            if (a == null) return Results.NotFound("No such absence");
            c.Data.List("Absences").Remove(a);
            return Router.Text("1");
        }

        // AnomalousShifts/{CoDB}/{StaffID}/{RangeFrom}/{RangeTo}: finished shifts not signed off with a missing booking (or removed) from the day of RangeFrom to the
        // end of the day of RangeTo (each sent at 00:00:00); 0/0 = the last 31 days.
        // Times (shift and booking) are "HH:mm"; the date is ShiftDate.
        static IResult AnomalousShifts(Call c)
        {
            DateTime from = c.Num(2) == 0 ? DateTime.Today.AddDays(-31) : DateTimeOffset.FromUnixTimeSeconds(c.Num(2)).LocalDateTime;
            DateTime to = c.Num(3) == 0 ? DateTime.Now : DateTimeOffset.FromUnixTimeSeconds(c.Num(3)).LocalDateTime.Date.AddDays(1);
            return Router.Many(Shifts(c.Data, c.Arg(0)).Where(s => Finish(s) < DateTime.Now && Start(s) >= from && Start(s) < to && s["SignedOff"] == null && (s["BookedOn"] == null || s["BookedOff"] == null || (bool?)s["Removed"] == true))
                .OrderBy(Start).Select(s =>
                {
                    JsonObject item = Item(c.Data, s);
                    return (JsonNode)new JsonObject
                    {
                        ["CoDB"] = c.Arg(0), ["ShiftID"] = s["RotaShiftID"].DeepClone(), ["RotaRowID"] = s["RotaShiftID"].DeepClone(), ["StaffID"] = s["StaffID"].DeepClone(), ["SiteID"] = s["SiteID"].DeepClone(),
                        ["RoleID"] = s["RoleID"].DeepClone(), ["ShiftDate"] = Start(s).ToString("yyyy-MM-dd"), ["ShiftStart"] = Start(s).ToString("HH:mm"), ["ShiftFinish"] = Finish(s).ToString("HH:mm"),
                        ["PayRate"] = s["PayRate"].DeepClone(), ["BillRate"] = s["BillRate"].DeepClone(),
                        ["BookedOnDateTime"] = s["BookedOn"] == null ? "" : DateTime.Parse((string)s["BookedOn"], CultureInfo.InvariantCulture).ToString("HH:mm"), ["BookedOffDateTime"] = s["BookedOff"] == null ? "" : DateTime.Parse((string)s["BookedOff"], CultureInfo.InvariantCulture).ToString("HH:mm"),
                        ["StaffName"] = item["StaffName"].DeepClone(), ["SiteName"] = item["VenueName"]?.DeepClone() ?? "", ["RoleName"] = item["RoleName"]?.DeepClone() ?? "", ["LocationName"] = item["LocationName"]?.DeepClone() ?? "",
                        ["Notes"] = s["Notes"]?.DeepClone() ?? "", ["Status"] = (bool?)s["Removed"] == true ? "Removed" : s["BookedOn"] == null ? "Not attended" : "Not booked off"
                    };
                }));
        }

        static DateTime? Parse(string text) =>
            DateTime.TryParseExact(text ?? "", new[] { "dd-MM-yyyy HH:mm", "dd-MM-yyyy HH:mm:ss", "yyyy-MM-dd HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d) ? d : null;

        static IResult UpdateFromArbitration(Call c)
        {
            JsonObject s = Shift(c.Data, c.Str("CoDB"), c.Long("ShiftID"));
            if (s == null) return Results.NotFound("No such shift");
            DateTime? start = Parse(c.Str("ShiftStart")), finish = Parse(c.Str("ShiftFinish"));
            if (start != null) s["ShiftStart"] = start.Value.ToString("yyyy-MM-dd HH:mm:ss");
            if (finish != null) s["ShiftFinish"] = finish.Value.ToString("yyyy-MM-dd HH:mm:ss");
            if (start != null && finish != null) s["Hours"] = (finish.Value - start.Value).TotalHours;
            s["BookedOn"] = Parse(c.Str("BookedOnDateTime"))?.ToString("yyyy-MM-dd HH:mm:ss");
            s["BookedOff"] = Parse(c.Str("BookedOffDateTime"))?.ToString("yyyy-MM-dd HH:mm:ss");
            if (c.Long("RoleID") != 0) s["RoleID"] = c.Long("RoleID");
            s["PayRate"] = c.Dbl("PayRate");
            s["BillRate"] = c.Dbl("BillRate");
            s["Notes"] = c.Str("Notes") ?? "";
            s["LocationName"] = c.Str("LocationName");
            if (s["BookedOn"] != null && s["BookedOff"] != null) s["RecStatus"] = 5;
            return Router.Text("1");
        }

        static IResult Change(Call c, Action<JsonObject> change, string idField = "ShiftID")
        {
            JsonObject s = Shift(c.Data, c.Str("CoDB"), c.Long(idField));
            if (s == null) return Results.NotFound("No such shift");
            change(s);
            return Router.Text("1");
        }

        // ManagementShifts/{UnixTimestamp}/{CoDB}/{StaffID}/{Days}: every shift from that day over that many days (-1 = the day before).
        static IResult ManagementShifts(Call c)
        {
            DateTime day = (c.Num(0) == 0 ? DateTime.Now : DateTimeOffset.FromUnixTimeSeconds(c.Num(0)).LocalDateTime).Date;
            long days = c.Num(3) == 0 ? 1 : c.Num(3);
            DateTime from = days < 0 ? day.AddDays(days) : day, to = days < 0 ? day : day.AddDays(days);
            return Router.Many(Shifts(c.Data, c.Arg(1)).Where(s => (bool?)s["Removed"] != true && Start(s) >= from && Start(s) < to).OrderBy(Start).Select(s => (JsonNode)Item(c.Data, s)));
        }

        // Overview/{CoDB}/{StaffID}/{SiteID}/{Date}: SiteID 0 = a row per site for the week to date; a site = a row per day of that week;
        // a site and a day (Unix seconds) = a row per staff member on that day. The app makes the titles and display strings itself.
        static IResult Overview(Call c)
        {
            DateTime monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
            List<JsonObject> week = Shifts(c.Data, c.Arg(0)).Where(s => (bool?)s["Removed"] != true && Start(s) >= monday && Start(s) < DateTime.Today.AddDays(1)).ToList();
            if (c.Num(2) == 0)
                return Router.Many(c.Data.Items("Venues", c.Arg(0)).Select(v => (JsonNode)Row(Store.L(v["SiteID"]), (string)v["VenueName"], null, monday, week.Where(s => Store.L(s["SiteID"]) == Store.L(v["SiteID"])))));
            JsonObject venue = c.Data.Items("Venues", c.Arg(0)).FirstOrDefault(v => Store.L(v["SiteID"]) == c.Num(2));
            if (venue == null) return Results.NotFound("No such site");
            if (c.Num(3) == 0)
                return Router.Many(Enumerable.Range(0, (DateTime.Today - monday).Days + 1).Select(i => monday.AddDays(i))
                    .Select(day => (JsonNode)Row(c.Num(2), (string)venue["VenueName"], null, day, week.Where(s => Store.L(s["SiteID"]) == c.Num(2) && Start(s).Date == day))));
            DateTime date = DateTimeOffset.FromUnixTimeSeconds(c.Num(3)).LocalDateTime.Date;
            List<JsonObject> onDay = Shifts(c.Data, c.Arg(0)).Where(s => Store.L(s["SiteID"]) == c.Num(2) && Start(s).Date == date && (bool?)s["Removed"] != true).ToList();
            return Router.Many(onDay.GroupBy(s => Store.L(s["StaffID"])).Select(g => (JsonNode)Row(c.Num(2), (string)venue["VenueName"], (string)Item(c.Data, g.First())["StaffName"], date, g)));
        }

        static JsonObject Row(long id, string site, string staff, DateTime day, IEnumerable<JsonObject> shifts)
        {
            List<JsonObject> list = shifts.ToList();
            int attended = list.Count(s => s["BookedOn"] != null);
            double required = list.Sum(s => Store.D(s["Hours"])), done = list.Where(s => s["BookedOn"] != null).Sum(s => Store.D(s["Hours"]));
            return new JsonObject
            {
                ["ID"] = id, ["SiteName"] = site, ["StaffName"] = staff ?? "", ["ShiftsOnRota"] = list.Count, ["ShiftsAttended"] = attended,
                ["HoursRequired"] = required, ["HoursAttended"] = done, ["HoursNotAttended"] = required - done, ["DateOfDay"] = day.ToString("yyyy-MM-dd"), ["WeekdayName"] = day.DayOfWeek.ToString()
            };
        }

        // Notify/chase: a notification for the shift's staff member (and a text message when asked); notifying makes a shift
        // not yet notified (RecStatus 1) unconfirmed (2).
        static IResult Tell(Call c, long shiftID, string title, bool sms, bool notify = false)
        {
            JsonObject s = Shift(c.Data, c.Str("CoDB"), shiftID);
            if (s == null) return Results.NotFound("No such shift");
            JsonObject staff = c.Data.Staff(c.Str("CoDB"), Store.L(s["StaffID"]));
            if (staff == null) return Results.BadRequest("The shift has no staff member");
            JsonObject item = Item(c.Data, s);
            string text = title + ": " + item["VenueName"] + " " + Start(s).ToString("dd/MM/yyyy HH:mm") + "-" + Finish(s).ToString("HH:mm");
            Push.Send(c.Data, c.Str("CoDB"), Store.L(staff["StaffID"]), title, text);
            if (sms) c.Data.List("Messages").Add(new JsonObject { ["To"] = staff["MobileNo"]?.DeepClone(), ["Text"] = text, ["Date"] = Store.Now() });
            s["Notified"] = Store.Now();
            if (notify && Store.L(s["RecStatus"]) == 1) s["RecStatus"] = 2;
            return Router.Text("1");
        }

        // AlteredShiftStart/Finish "yyyy-MM-dd HH:mm:ss"; BulkUpdate = every later shift at the same site with the same times.
        static IResult AlterShiftTimes(Call c)
        {
            JsonObject s = Shift(c.Data, c.Str("CoDB"), c.Long("ShiftID"));
            if (s == null) return Results.NotFound("No such shift");
            DateTime? start = Parse(c.Str("AlteredShiftStart")), finish = Parse(c.Str("AlteredShiftFinish"));
            if (start == null || finish == null || finish <= start) return Results.BadRequest("Altered times expected");
            TimeSpan from = Start(s).TimeOfDay, to = Finish(s).TimeOfDay;
            List<JsonObject> shifts = (bool?)c.Body["BulkUpdate"] == true
                ? Shifts(c.Data, c.Str("CoDB")).Where(o => Store.L(o["SiteID"]) == Store.L(s["SiteID"]) && Start(o) >= Start(s) && Start(o).TimeOfDay == from && Finish(o).TimeOfDay == to).ToList()
                : new List<JsonObject> { s };
            foreach (JsonObject o in shifts)
            {
                DateTime day = Start(o).Date;
                o["ShiftStart"] = (day + start.Value.TimeOfDay).ToString("yyyy-MM-dd HH:mm:ss");
                o["ShiftFinish"] = (day + start.Value.TimeOfDay + (finish.Value - start.Value)).ToString("yyyy-MM-dd HH:mm:ss");
                o["Hours"] = (finish.Value - start.Value).TotalHours;
            }
            return Router.Text(shifts.Count.ToString());
        }

        // NewPhoto {BookOnURI, BookOffURI}: URLs of the selfies taken when booking on/off.
        static IResult BookOnOffPhotos(Call c)
        {
            JsonObject s = Shift(c.Data, c.Arg(0), c.Num(1));
            if (s == null) return Results.NotFound("No such shift");
            string url = "https://www.portal.example/UploadedFile/Selfies/" + c.Arg(0) + "/" + s["RotaShiftID"];
            return Router.Json(new JsonObject
            {
                ["CoDB"] = c.Arg(0), ["StaffID"] = s["StaffID"].ToString(), ["BookOnURI"] = s["SelfieOn"] == null ? null : url + "-on.jpg", ["BookOffURI"] = s["SelfieOff"] == null ? null : url + "-off.jpg"
            });
        }

        public static IResult Selfie(Store data, string coDB, string file)
        {
            string[] parts = file.Replace(".jpg", "").Split('-');
            JsonObject s = parts.Length == 2 && long.TryParse(parts[0], out long id) ? Shift(data, coDB, id) : null;
            string uri = (string)s?[parts.Length == 2 && parts[1] == "on" ? "SelfieOn" : "SelfieOff"];
            if (uri == null) return Results.NotFound("No such photo");
            return Results.Bytes(Convert.FromBase64String(uri.Substring(uri.IndexOf(',') + 1)), "image/jpeg");
        }

        // TrackData/{CoDB}/{RotaShiftID}: the positions known for the shift (booking on/off, mock-location reports).
        static IResult TrackData(Call c)
        {
            JsonObject s = Shift(c.Data, c.Arg(0), c.Num(1));
            if (s == null) return Results.NotFound("No such shift");
            string name = (string)Item(c.Data, s)["StaffName"];
            List<JsonNode> points = new List<JsonNode>();
            if (s["BookingLat"] != null) points.Add(new JsonObject { ["PosDateTime"] = (string)s["BookedOff"] ?? (string)s["BookedOn"], ["StaffName"] = name, ["Latitude"] = Store.D(s["BookingLat"]), ["Longitude"] = Store.D(s["BookingLong"]), ["Altitude"] = 0, ["BattLevel"] = 100, ["Speed"] = 0, ["Acceleration"] = 0, ["MovementType"] = 0 });
            foreach (JsonObject m in c.Data.Items("MockLocations", c.Arg(0)).Where(m => Store.L(m["RotaShiftID"]) == c.Num(1)))
                points.Add(new JsonObject { ["PosDateTime"] = m["TimeStamp"]?.DeepClone() ?? m["Received"].DeepClone(), ["StaffName"] = name, ["Latitude"] = Store.D(m["Latitude"]), ["Longitude"] = Store.D(m["Longitude"]), ["Altitude"] = Store.D(m["Altitude"]), ["BattLevel"] = Store.L(m["BattLevel"]), ["Speed"] = 0, ["Acceleration"] = 0, ["MovementType"] = 1 });
            return Router.Json(new JsonArray(points.ToArray()));
        }

        // A list of EventItem {VenueID, RoleID, StaffID, Date, StartTime/FinishTime "hh:mm", Notes, ShiftStatusInt}: one new shift each (staffed:
        // ShiftStatusInt 0 = not notified (RecStatus 1), 1 = notified (2), 2 = confirmed (3); unallocated: 1).
        static IResult AddEventShifts(Call c)
        {
            if (c.Body is not JsonArray items || items.Count == 0) return Results.BadRequest("Event shifts expected");
            List<long> ids = new List<long>();
            foreach (JsonObject e in items.OfType<JsonObject>())
            {
                string coDB = (string)e["CoDB"] ?? (string)c.Caller?["CoDB"];
                if (!c.Data.Items("Venues", coDB).Any(v => Store.L(v["SiteID"]) == Store.L(e["VenueID"]))) return Results.BadRequest("No such site: " + e["VenueID"]);
                DateTime day = DateTime.Parse((string)e["Date"], CultureInfo.InvariantCulture).Date;
                DateTime start = day + TimeSpan.Parse((string)e["StartTime"] ?? "09:00"), finish = day + TimeSpan.Parse((string)e["FinishTime"] ?? "17:00");
                if (finish <= start) finish = finish.AddDays(1);
                long id = c.Data.NextId();
                ids.Add(id);
                c.Data.List("Shifts").Add(new JsonObject
                {
                    ["CoDB"] = coDB, ["RotaShiftID"] = id, ["StaffID"] = Store.L(e["StaffID"]), ["SiteID"] = Store.L(e["VenueID"]), ["LocationName"] = string.IsNullOrEmpty((string)e["LocationName"]) ? null : (string)e["LocationName"], ["RoleID"] = Store.L(e["RoleID"]) == 0 ? 1 : Store.L(e["RoleID"]),
                    ["StartsInHours"] = 0.0, ["Hours"] = (finish - start).TotalHours, ["ShiftStart"] = start.ToString("yyyy-MM-dd HH:mm:ss"), ["ShiftFinish"] = finish.ToString("yyyy-MM-dd HH:mm:ss"),
                    ["RecStatus"] = Store.L(e["StaffID"]) == 0 ? 1 : 1 + Math.Min(2, Store.L(e["ShiftStatusInt"])), ["RecType"] = 0, ["Notes"] = (string)e["Notes"] ?? "", ["PayRate"] = 11.5, ["BillRate"] = 16.0
                });
                if (Store.L(e["StaffID"]) == 0 && Store.L(e["ShiftStatusInt"]) == 1) Offer(c, Shift(c.Data, coDB, id));
            }
            return Router.Text(string.Join(",", ids));
        }

        // An unallocated event shift shared (ShiftStatusInt 1): a share ID, and the offer, a notice pushed to each of the company's staff
        // with a registered device but the manager.
        static void Offer(Call c, JsonObject s)
        {
            s["ShiftShareID"] = c.Data.NextId();
            string text = "Shift available: " + Item(c.Data, s)["VenueName"] + " " + Start(s).ToString("dd/MM/yyyy HH:mm") + "-" + Finish(s).ToString("HH:mm");
            foreach (JsonObject t in c.Data.Items("PushTokens", (string)s["CoDB"]).Where(t => Store.L(t["StaffID"]) != Store.LN(c.Caller?["StaffID"]) && !string.IsNullOrEmpty((string)t["PushToken"])).ToList())
                Push.Send(c.Data, (string)s["CoDB"], Store.L(t["StaffID"]), "Shift available", text, Store.L(s["ShiftShareID"]));
        }

        // WageSlips/{CoDB}/{StaffID}: completed shifts as pay lines, grouped by week (HeaderContent), paid at the shift's pay rate.
        static IResult WageSlips(Call c)
        {
            List<JsonNode> lines = new List<JsonNode>();
            foreach (var week in Shifts(c.Data, c.Arg(0)).Where(s => Store.L(s["StaffID"]) == c.Num(1) && s["BookedOn"] != null && s["BookedOff"] != null)
                .GroupBy(s => Start(s).Date.AddDays(-(((int)Start(s).DayOfWeek + 6) % 7))).OrderByDescending(g => g.Key))
            {
                double hours = week.Sum(s => Store.D(s["Hours"])), gross = week.Sum(s => Store.D(s["Hours"]) * Store.D(s["PayRate"]));
                string period = week.Key.ToString("dd/MM/yyyy") + " - " + week.Key.AddDays(6).ToString("dd/MM/yyyy");
                foreach (JsonObject s in week.OrderBy(Start))
                {
                    JsonObject item = Item(c.Data, s);
                    double h = Store.D(s["Hours"]), rate = Store.D(s["PayRate"]);
                    lines.Add(new JsonObject
                    {
                        ["VenueName"] = item["VenueName"]?.DeepClone(), ["RoleName"] = item["RoleName"]?.DeepClone(), ["ShiftStart"] = item["ShiftStart"].DeepClone(), ["ShiftFinish"] = item["ShiftFinish"].DeepClone(),
                        ["ShiftID"] = s["RotaShiftID"].DeepClone(), ["Shift"] = Start(s).ToString("HH:mm") + " - " + Finish(s).ToString("HH:mm"), ["Date"] = Start(s).ToString("dd/MM/yyyy"),
                        ["PayRate"] = rate, ["PayRateString"] = rate.ToString("0.00", CultureInfo.InvariantCulture), ["Hours"] = h, ["HoursString"] = h.ToString("0.##", CultureInfo.InvariantCulture),
                        ["NettPay"] = h * rate, ["NettPayString"] = (h * rate).ToString("0.00", CultureInfo.InvariantCulture), ["Notes"] = s["Notes"]?.DeepClone() ?? "", ["NotesVisibility"] = !string.IsNullOrEmpty((string)s["Notes"]),
                        ["HoursRateNettString"] = h.ToString("0.##", CultureInfo.InvariantCulture) + " x " + rate.ToString("0.00", CultureInfo.InvariantCulture) + " = " + (h * rate).ToString("0.00", CultureInfo.InvariantCulture),
                        ["HeaderContent"] = "Week " + period, ["Period"] = period, ["WageSlipID"] = week.Key.ToString("yyyyMMdd"), ["ProcessDate"] = week.Key.AddDays(10).ToString("yyyy-MM-ddT00:00:00"),
                        ["ProcessDateString"] = week.Key.AddDays(10).ToString("dd/MM/yyyy"), ["PeriodStart"] = week.Key.ToString("yyyy-MM-ddT00:00:00"), ["PeriodFinish"] = week.Key.AddDays(6).ToString("yyyy-MM-ddT00:00:00"),
                        ["GrossPay"] = gross, ["GrossPayString"] = gross.ToString("0.00", CultureInfo.InvariantCulture), ["TotalHours"] = hours
                    });
                }
            }
            return Router.Json(new JsonArray(lines.ToArray()));
        }

        // StaffWelfareReport/{CoDB}/{RotaShiftID}: the welfare checks and duress calls of the shift's staff member during the shift.
        static IResult StaffWelfareReport(Call c)
        {
            JsonObject s = Shift(c.Data, c.Arg(0), c.Num(1));
            if (s == null) return Results.NotFound("No such shift");
            JsonObject staff = c.Data.Staff(c.Arg(0), Store.L(s["StaffID"]));
            JsonObject item = Item(c.Data, s);
            IEnumerable<JsonObject> checks = c.Data.Items("WelfareChecks", c.Arg(0)).Where(w => Store.L(w["StaffID"]) == Store.L(s["StaffID"]))
                .Concat(c.Data.Items("DuressCalls", c.Arg(0)).Where(d => Store.L(d["ShiftID"]) == c.Num(1)));
            return Router.Many(checks.Select((w, i) =>
            {
                string when = (string)w["Date"] ?? (string)w["Received"];
                bool duress = w["ShiftID"] != null && w["DOB"] == null;
                return (JsonNode)new JsonObject
                {
                    ["SiteID"] = s["SiteID"].DeepClone(), ["VenueName"] = item["VenueName"]?.DeepClone(), ["FirstName"] = staff?["FirstName"]?.DeepClone(), ["LastName"] = staff?["LastName"]?.DeepClone(),
                    ["AlertID"] = i + 1, ["Title"] = duress ? "Duress" : "Welfare check",
                    ["AlertDescription"] = duress ? "Duress raised" : (bool?)w["Confirmed"] == true ? "Welfare confirmed" : "Welfare failed",
                    ["DateTimePosted"] = DateTime.Parse(when, CultureInfo.InvariantCulture).ToString("yyyy-MM-ddTHH:mm:ss"), ["DateTimeResponded"] = DateTime.Parse(when, CultureInfo.InvariantCulture).ToString("yyyy-MM-ddTHH:mm:ss"),
                    ["DateTimeToPost"] = DateTime.Parse(when, CultureInfo.InvariantCulture).ToString("yyyy-MM-ddTHH:mm:ss")
                };
            }));
        }
    }
}
