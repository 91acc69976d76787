// Stands in for the app's backend: what the main menu and its side menu call (live shift, duress, welfare),
// the audit log (AuditLog, SuperAdminAudit, read back with GET Audit/List[?CoDB=..&Kind=AuditLog|SuperAdminAudit]) and mock-location reports.
using System.Text.Json.Nodes;

namespace ZALTALIA.Server
{
    public static class Menu
    {
        public static void Register()
        {
            Router.Add("rota/GetCurrentLiveShift", Access.Token, GetCurrentLiveShift);
            Router.Add("staff/Duress", Access.Token, Duress);
            Router.Add("staff/ConfirmWelfare", Access.Open, ConfirmWelfare);
            Router.Add("Audit/AuditLog", Access.TokenOrEmpty, c => Audit(c, "AuditLog"));
            Router.Add("Audit/SuperAdminAudit", Access.Open, c => Audit(c, "SuperAdminAudit"));
            Router.Add("Audit/List", Access.Open, c => Router.Many(c.Data.AuditLog.OfType<JsonObject>().Where(e => (c.Q("CoDB") == "" || Store.Same(e["CoDB"], c.Q("CoDB"))) && (c.Q("Kind") == "" || Store.Same(e["Kind"], c.Q("Kind"))))));
            Router.Add("position/PostMockLocation", Access.Token, c => Record(c, "MockLocations"));
        }

        // The shift the staff member is booked on to and not yet off, and a task waiting for them.
        static IResult GetCurrentLiveShift(Call c)
        {
            JsonObject staff = c.Data.Staff(c.Arg(0), c.Num(1));
            if (staff == null) return Results.NotFound("No such staff member");
            JsonObject live = Rota.Shifts(c.Data, c.Arg(0)).Where(s => Store.L(s["StaffID"]) == c.Num(1) && s["BookedOn"] != null && s["BookedOff"] == null).OrderByDescending(Rota.Start).FirstOrDefault();
            return Router.Json(new JsonArray(new JsonObject { ["LiveShift"] = Store.LN(live?["RotaShiftID"]) ?? 0, ["TaskToDoID"] = Store.LN(staff["TaskToDoID"]) ?? 0 }));
        }

        static IResult Duress(Call c)
        {
            if (c.Data.Staff(c.Str("CoDB"), c.Long("StaffID")) == null) return Results.NotFound("No such staff member");
            return Record(c, "DuressCalls");
        }

        // Welfare is confirmed when DOB (ddmmyy) or the PIN matches the staff member's; Answer "" = confirmed.
        static IResult ConfirmWelfare(Call c)
        {
            JsonObject staff = c.Data.Staff(c.Str("CoDB"), c.Long("StaffID"));
            if (staff == null) return Results.NotFound("No such staff member");
            string given = c.Str("DOB");
            bool ok = !string.IsNullOrEmpty(given) && (given == (string)staff["DOB"] || given == (string)staff["Pin"]);
            JsonObject check = (JsonObject)c.Body.DeepClone();
            check["Confirmed"] = ok;
            check["Date"] = Store.Now();
            c.Data.List("WelfareChecks").Add(check);
            return Router.Json(new JsonArray(new JsonObject { ["allowed"] = ok ? 1 : 0, ["Answer"] = ok ? "" : "The date of birth or PIN entered was not recognised." }));
        }

        static IResult Audit(Call c, string kind)
        {
            if (c.Body is not JsonObject entry) return Results.BadRequest("JSON object expected");
            entry = (JsonObject)entry.DeepClone();
            entry["Kind"] = kind;
            entry["Received"] = Store.Now();
            c.Data.AuditLog.Add(entry);
            return Router.Text("1");
        }

        public static IResult Record(Call c, string list)
        {
            if (c.Body is not JsonObject entry) return Results.BadRequest("JSON object expected");
            entry = (JsonObject)entry.DeepClone();
            entry["Received"] = Store.Now();
            c.Data.List(list).Add(entry);
            return Router.Text("1");
        }
    }
}
