// Stands in for the app's backend: staff lists for managers (HR details, staff pickers, available staff, roles),
// notifications, welfare alerts, colleagues, expenses, and the text messages the backend would send (read back with GET Messages/List).
using System.Globalization;
using System.Text.Json.Nodes;

namespace ZALTALIA.Server
{
    public static class Staff
    {
        public static void Register()
        {
            Router.Add("staff/GatherStaff", Access.Token, GatherStaff);
            Router.Add("staff/Roles", Access.Token, c => Router.Many(c.Data.Items("Roles", c.Arg(0)).Select(r => (JsonNode)Store.Pick(r, "ID", "RoleName"))));
            Router.Add("staff/HRDetails", Access.Token, HRDetails);
            Router.Add("staff/GetAvailableStaffForShift", Access.Token, AvailableStaff);
            Router.Add("staff/GetStaffNotifications", Access.Token, StaffNotifications);
            Router.Add("staff/NotificationUpdate", Access.Token, NotificationUpdate);
            Router.Add("Message/GetHistoricalNotifications", Access.Token, c => Router.Many(Notices(c.Data, c.Arg(0), c.Num(1)).Select(n => (JsonNode)Store.Pick(n, "ID", "Title", "AlertDescription", "DateTimeToPost", "Highlight"))));
            Router.Add("message/GetWelfareNotifications", Access.Token, WelfareNotifications);
            Router.Add("staff/Colleagues", Access.Token, Colleagues);
            Router.Add("Expense/ExepenseTypes", Access.Token, c => Router.Many(c.Data.Items("ExpenseTypes", c.Arg(0)).Select(t => (JsonNode)Store.Pick(t, "ExpenseType", "Description", "RequireImage", "Notes", "CappedAmount"))));
            Router.Add("Expense/StaffExpenses", Access.Token, StaffExpenses);
            Router.Add("Expense/WriteStaffExpenseClaim", Access.Token, WriteExpenseClaim);
            Router.Add("Messages/List", Access.Open, c => Router.Json(c.Data.List("Messages")));
            Router.Add("staff/GetUsers", Access.Token, c => Router.Many(c.Data.Items("Users", c.Arg(0)).Select(u => (JsonNode)Store.Pick(u, "ID", "FirstName", "LastName", "ShortName", "Email"))));
            Router.Add("staff/GetStaffList", Access.Token, c => Router.Many(c.Data.Items("Staff", c.Arg(0)).Where(s => (bool?)s["Hide"] != true && (bool?)s["Applicant"] != true)
                .Select(s => (JsonNode)new JsonObject { ["ID"] = s["StaffID"].DeepClone(), ["Item"] = Name(s), ["MobileNo"] = s["MobileNo"]?.DeepClone(), ["Email"] = s["Email"]?.DeepClone(), ["Highlight"] = false })));
        }

        static string Name(JsonObject s) => s["FirstName"] + " " + s["LastName"];

        // The next of kin's number: the one the app saved (NextofKinContact, as Registration stores it) over the one the staff member was seeded with.
        internal static JsonNode NextOfKinContact(JsonObject s) => (s["NextofKinContact"] ?? s["NextOfKinContact"])?.DeepClone();

        // GatherStaff/{CoDB}/{ShiftID}: the company's active staff, nearest the shift's site first (Distance in whole miles from their home, else 0).
        static IResult GatherStaff(Call c)
        {
            JsonObject shift = Rota.Shift(c.Data, c.Arg(0), c.Num(1));
            return Router.Many(c.Data.Items("Staff", c.Arg(0)).Where(s => (bool?)s["Hide"] != true && (bool?)s["Applicant"] != true).OrderBy(s => Miles(c.Data, s, shift)).Select(s =>
            {
                bool busy = shift != null && Rota.Shifts(c.Data, c.Arg(0)).Any(o => o != shift && Store.L(o["StaffID"]) == Store.L(s["StaffID"]) && Rota.Start(o) < Rota.Finish(shift) && Rota.Finish(o) > Rota.Start(shift));
                bool onLeave = shift != null && c.Data.Items("Absences", c.Arg(0)).Any(a => Store.L(a["StaffID"]) == Store.L(s["StaffID"]) && Store.L(a["AuthStatus"]) == 2
                    && DateTime.Parse((string)a["AbsentFrom"], CultureInfo.InvariantCulture) < Rota.Finish(shift) && DateTime.Parse((string)a["AbsentTo"], CultureInfo.InvariantCulture) > Rota.Start(shift));
                return (JsonNode)new JsonObject
                {
                    ["CoDB"] = c.Arg(0), ["StaffID"] = s["StaffID"].DeepClone(), ["FirstName"] = s["FirstName"].DeepClone(), ["LastName"] = s["LastName"].DeepClone(), ["StaffName"] = Name(s),
                    ["MobileNo"] = s["MobileNo"].DeepClone(), ["StaffContact"] = s["MobileNo"].DeepClone(), ["Workbase"] = s["District"]?.DeepClone() ?? "", ["Department"] = s["District"]?.DeepClone() ?? "",
                    ["NextOfKin"] = s["NextOfKin"]?.DeepClone() ?? "", ["NextOfKinContact"] = s["NextOfKinContact"]?.DeepClone() ?? "", ["Distance"] = (long)Math.Round(Miles(c.Data, s, shift)), ["RemoveStaff"] = "",
                    ["AvailStatus"] = onLeave ? "on leave" : busy ? "working" : "available"
                };
            }));
        }

        // HRDetails/{CoDB}: one row per staff member with contact details and outstanding vetting documents.
        static IResult HRDetails(Call c)
        {
            if (c.Data.Company(c.Arg(0)) == null) return Results.NotFound("No such company");
            JsonObject manager = c.Data.Items("Staff", c.Arg(0)).FirstOrDefault(s => (bool?)s["AreaManager"] == true);
            return Router.Many(c.Data.Items("Staff", c.Arg(0)).Where(s => (bool?)s["Hide"] != true).Select(s =>
            {
                List<string> outstanding = c.Data.Items("VettingDocs", c.Arg(0)).Where(d => Store.L(d["StaffID"]) == Store.L(s["StaffID"]) && d["DateReceived"] == null && (bool?)d["Required"] == true).Select(d => (string)d["DocumentName"]).ToList();
                JsonObject row = new JsonObject
                {
                    ["StaffID"] = s["StaffID"].DeepClone(), ["StaffName"] = Name(s), ["NameAndID"] = Name(s) + " (" + s["StaffID"] + ")", ["FirstName"] = s["FirstName"].DeepClone(), ["LastName"] = s["LastName"].DeepClone(),
                    ["MobileNo"] = s["MobileNo"].DeepClone(), ["Email"] = s["Email"]?.DeepClone(), ["District"] = s["District"]?.DeepClone() ?? "", ["Postcode"] = s["Postcode"]?.DeepClone(),
                    ["NextOfKin"] = s["NextOfKin"]?.DeepClone() ?? "", ["NextOfKinContact"] = NextOfKinContact(s) ?? "", ["AreaManagerContact"] = manager?["MobileNo"]?.DeepClone() ?? "",
                    ["AreaManager"] = (bool?)s["AreaManager"] == true ? "1" : "0", ["OutStandingDocs"] = string.Join(", ", outstanding), ["DocsOutstanding"] = outstanding.Count.ToString(),
                    ["PinNo"] = "", ["Active"] = "1", ["ApplicationDate"] = s["ApplicationDate"]?.DeepClone()
                };
                return (JsonNode)row;
            }));
        }

        // Miles from the staff member's home (HomeLat/HomeLong) to the shift's site; 0 without a shift.
        static double Miles(Store data, JsonObject s, JsonObject shift)
        {
            JsonObject venue = shift == null ? null : data.Items("Venues", (string)shift["CoDB"]).FirstOrDefault(v => Store.L(v["SiteID"]) == Store.L(shift["SiteID"]));
            return venue == null ? 0 : Documents.Distance(Store.D(s["HomeLat"]), Store.D(s["HomeLong"]), venue) / 1.609344;
        }

        // GetAvailableStaffForShift/{CoDB}/{ShiftID}/{Range}/{SIA}: staff free at the shift's time living within Range miles of its site (SIA "True": holding
        // an SIA licence, received as a vetting document).
        static IResult AvailableStaff(Call c)
        {
            JsonObject shift = Rota.Shift(c.Data, c.Arg(0), c.Num(1));
            if (shift == null) return Results.NotFound("No such shift");
            JsonObject venue = c.Data.Items("Venues", c.Arg(0)).FirstOrDefault(v => Store.L(v["SiteID"]) == Store.L(shift["SiteID"]));
            return Router.Many(c.Data.Items("Staff", c.Arg(0)).Where(s => (bool?)s["Hide"] != true && (bool?)s["Applicant"] != true && Store.L(s["StaffID"]) != Store.L(shift["StaffID"])
                && !Rota.Shifts(c.Data, c.Arg(0)).Any(o => Store.L(o["StaffID"]) == Store.L(s["StaffID"]) && Rota.Start(o) < Rota.Finish(shift) && Rota.Finish(o) > Rota.Start(shift))
                && Miles(c.Data, s, shift) <= c.Num(2) && (c.Arg(3) != "True" || c.Data.Items("VettingDocs", c.Arg(0)).Any(d => Store.L(d["StaffID"]) == Store.L(s["StaffID"]) && (string)d["DocumentName"] == "SIA Licence" && d["DateReceived"] != null)))
                .Select(s => (JsonNode)new JsonObject
                {
                    ["ID"] = s["StaffID"].DeepClone(), ["FullName"] = Name(s),
                    ["DefaultMessage"] = "Shift available at " + venue?["VenueName"] + " on " + Rota.Start(shift).ToString("dd/MM/yyyy HH:mm") + " - " + Rota.Finish(shift).ToString("HH:mm") + ". Reply to accept."
                }));
        }

        static IEnumerable<JsonObject> Notices(Store data, string coDB, long staffID) =>
            data.Items("Notifications", coDB).Where(n => Store.L(n["StaffID"]) == staffID || Store.L(n["StaffID"]) == 0).OrderByDescending(n => (string)n["DateTimeToPost"]);

        static IResult StaffNotifications(Call c)
        {
            long staffID = c.Long("StaffID");
            JsonArray logs = new JsonArray(Notices(c.Data, c.Str("CoDB"), staffID).Select(n => (JsonNode)new JsonObject
            {
                ["DateUpdated"] = n["DateTimeToPost"].DeepClone(), ["DateStaffTime"] = n["DateTimeToPost"].DeepClone(), ["DateStaffEndTime"] = n["DateTimeToPost"].DeepClone(),
                ["Title"] = n["Title"].DeepClone(), ["Body"] = n["AlertDescription"].DeepClone(), ["tblID"] = n["ID"].DeepClone()
            }).ToArray());
            return Router.Json(new JsonObject { ["Logs"] = logs, ["NoticeLogCount"] = Notices(c.Data, c.Str("CoDB"), staffID).Count(n => (bool?)n["Highlight"] == true) });
        }

        static IResult NotificationUpdate(Call c)
        {
            JsonObject notice = c.Data.Items("Notifications", c.Str("CoDB")).FirstOrDefault(n => Store.L(n["ID"]) == c.Long("tblId"));
            if (notice == null) return Results.NotFound("No such notification");
            notice["Highlight"] = false;
            notice["ReadAt"] = Store.Now();
            return Router.Text("1");
        }

        // AlertType as the app's list reads it: 0 duress, 1 welfare failed, 2 not booked on in time, 3 not booked off, -1 a message (welfare confirmed).
        static IResult WelfareNotifications(Call c)
        {
            string coDB = c.Arg(0);
            List<JsonNode> alerts = new List<JsonNode>();
            foreach (JsonObject s in Rota.Shifts(c.Data, coDB).Where(s => Store.L(s["StaffID"]) != 0 && (bool?)s["Removed"] != true))
            {
                long type = s["BookedOn"] == null && DateTime.Now > Rota.Start(s).AddMinutes(15) && DateTime.Now < Rota.Finish(s) ? 2 : s["BookedOn"] != null && s["BookedOff"] == null && DateTime.Now > Rota.Finish(s).AddMinutes(30) ? 3 : 0;
                if (type > 0) alerts.Add(Alert(c.Data, coDB, Store.L(s["RotaShiftID"]), s, type, type == 2 ? "Not booked on" : "Not booked off", Store.Now()));
            }
            foreach (JsonObject d in c.Data.Items("DuressCalls", coDB)) alerts.Add(Alert(c.Data, coDB, (long)c.Data.List("DuressCalls").IndexOf(d) + 1, Rota.Shift(c.Data, coDB, Store.LN(d["ShiftID"]) ?? 0), 0, "Duress raised by " + Name(c.Data.Staff(coDB, Store.L(d["StaffID"]))), (string)d["Received"]));
            foreach (JsonObject w in c.Data.Items("WelfareChecks", coDB)) alerts.Add(Alert(c.Data, coDB, 1000 + c.Data.List("WelfareChecks").IndexOf(w), null, (bool)w["Confirmed"] ? -1 : 1, ((bool)w["Confirmed"] ? "Welfare confirmed by " : "Welfare failed for ") + Name(c.Data.Staff(coDB, Store.L(w["StaffID"]))), (string)w["Date"]));
            return Router.Json(new JsonArray(alerts.ToArray()));
        }

        static JsonObject Alert(Store data, string coDB, long id, JsonObject shift, long type, string message, string when)
        {
            JsonObject item = shift == null ? null : Rota.Item(data, shift);
            return new JsonObject
            {
                ["CoDB"] = coDB, ["ID"] = id, ["AlertType"] = type, ["AlertDescription"] = message, ["NotificationMessage"] = message, ["NotificationTitle"] = message, ["AlertDateTime"] = when,
                ["StaffName"] = item?["StaffName"]?.DeepClone() ?? "", ["SiteName"] = item?["VenueName"]?.DeepClone() ?? "", ["RotaShiftID"] = Store.LN(shift?["RotaShiftID"]) ?? 0,
                ["ShiftStart"] = item?["ShiftStart"]?.DeepClone() ?? "", ["ShiftFinish"] = item?["ShiftFinish"]?.DeepClone() ?? "",
                ["BookedOnDateTime"] = item?["BookedOnDateTime"]?.DeepClone() ?? "", ["BookedOffDateTime"] = item?["BookedOffDateTime"]?.DeepClone() ?? ""
            };
        }

        // Colleagues/{CoDB}/{ShiftID}: others working at the same site at the same time, with their last known position.
        static IResult Colleagues(Call c)
        {
            JsonObject shift = Rota.Shift(c.Data, c.Arg(0), c.Num(1));
            if (shift == null) return Router.Json(new JsonArray());
            return Router.Many(Rota.Shifts(c.Data, c.Arg(0)).Where(o => o != shift && Store.L(o["SiteID"]) == Store.L(shift["SiteID"]) && Store.L(o["StaffID"]) != 0 && Rota.Start(o) < Rota.Finish(shift) && Rota.Finish(o) > Rota.Start(shift))
                .Select(o =>
                {
                    JsonObject s = c.Data.Staff(c.Arg(0), Store.L(o["StaffID"]));
                    return (JsonNode)new JsonObject
                    {
                        ["FirstName"] = s["FirstName"].DeepClone(), ["LastName"] = s["LastName"].DeepClone(), ["MobileNo"] = s["MobileNo"].DeepClone(),
                        ["LastLat"] = (Store.DN(o["BookingLat"]) ?? 0).ToString("0.000000", CultureInfo.InvariantCulture), ["LastLong"] = (Store.DN(o["BookingLong"]) ?? 0).ToString("0.000000", CultureInfo.InvariantCulture)
                    };
                }));
        }

        static IResult StaffExpenses(Call c) =>
            Router.Many(c.Data.Items("Expenses", c.Arg(0)).Where(e => Store.L(e["StaffID"]) == c.Num(1)).OrderByDescending(e => (string)e["DateOfReceipt"]).Select(e =>
            {
                JsonObject expense = (JsonObject)e.DeepClone();
                JsonObject type = c.Data.Items("ExpenseTypes", c.Arg(0)).FirstOrDefault(t => Store.L(t["ExpenseType"]) == Store.L(e["ExpenseType"]));
                expense["RequireImage"] = type?["RequireImage"]?.DeepClone() ?? false;
                expense["CappedAmount"] = type?["CappedAmount"]?.DeepClone() ?? 0;
                expense["Notes"] = type?["Notes"]?.DeepClone() ?? "";
                expense["ClaimStatus"] = e["DateProcessed"] == null ? "Submitted" : e["SignatureDate"] == null ? "Processed - please sign" : "Complete";
                expense.Remove("Photo");
                expense.Remove("SignatureURI");
                return (JsonNode)expense;
            }));

        // ExpenseID 0 = a new claim; an existing one is updated (or signed once processed). The amount is capped by the type.
        static IResult WriteExpenseClaim(Call c)
        {
            string coDB = c.Str("CoDB");
            if (c.Data.Staff(coDB, c.Long("StaffID")) == null) return Results.NotFound("No such staff member");
            JsonObject type = c.Data.Items("ExpenseTypes", coDB).FirstOrDefault(t => Store.L(t["ExpenseType"]) == c.Long("ExpenseType"));
            if (type == null) return Results.BadRequest("No such expense type");
            JsonObject claim = c.Long("ExpenseID") == 0 ? null : c.Data.Items("Expenses", coDB).FirstOrDefault(e => Store.L(e["ExpenseID"]) == c.Long("ExpenseID"));
            if (c.Long("ExpenseID") != 0 && claim == null) return Results.NotFound("No such claim");
            if (claim != null && claim["DateProcessed"] != null)
            {
                if (string.IsNullOrEmpty(c.Str("SignatureURI"))) return Results.BadRequest("Signature expected");
                claim["SignatureURI"] = c.Str("SignatureURI");
                claim["SignatureDate"] = Store.Now();
                return Router.Text("1");
            }
            if (claim == null) c.Data.List("Expenses").Add(claim = new JsonObject { ["CoDB"] = coDB, ["ExpenseID"] = c.Data.NextId(), ["StaffID"] = c.Long("StaffID"), ["DateProcessed"] = null, ["SignatureDate"] = null });
            double cap = Store.D(type["CappedAmount"]);
            claim["ExpenseType"] = c.Long("ExpenseType");
            claim["ExpenseTitle"] = type["Description"].DeepClone();
            claim["DateOfReceipt"] = c.Str("DateOfReceipt");
            claim["AmountClaimed"] = c.Dbl("AmountClaimed");
            claim["AmountSuggested"] = cap > 0 ? Math.Min(cap, c.Dbl("AmountClaimed")) : c.Dbl("AmountClaimed");
            claim["Supplier"] = c.Str("Supplier");
            claim["Description"] = c.Str("Description");
            claim["Photo"] = c.Str("Photo") ?? "";
            if (!string.IsNullOrEmpty(c.Str("SignatureURI"))) { claim["SignatureURI"] = c.Str("SignatureURI"); claim["SignatureDate"] = Store.Now(); }
            return Router.Text("1");
        }
    }
}
