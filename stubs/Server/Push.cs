// Stands in for the push service (OneSignal): a notice recorded for a staff member is kept as a push for the device token
// that staff member registered (staff/PushToken2019), with the data the app reads; a phone opens the newest of its own.
using System.Text.Json.Nodes;

namespace ZALTALIA.Server
{
    public static class Push
    {
        public static void Register()
        {
            Router.Add("push/Open", Access.Open, Open);
        }

        // The notice (and the share ID of an offered shift) as a push to the staff member's device; the notice is returned.
        public static JsonObject Send(Store data, JsonObject notice, long shiftShareID = 0)
        {
            JsonObject token = data.Items("PushTokens", (string)notice["CoDB"]).FirstOrDefault(t => Store.L(t["StaffID"]) == Store.L(notice["StaffID"]) && !string.IsNullOrEmpty((string)t["PushToken"]));
            if (token != null)
                data.List("Pushes").Add(new JsonObject
                {
                    ["PushToken"] = token["PushToken"].DeepClone(), ["Title"] = notice["Title"].DeepClone(), ["Body"] = notice["AlertDescription"].DeepClone(),
                    ["Data"] = new JsonObject { ["ID"] = notice["ID"].DeepClone(), ["ShiftShareID"] = shiftShareID }, ["Sent"] = Store.Now()
                });
            return notice;
        }

        // {PlayerID}: the newest push to that device not yet opened, now opened.
        static IResult Open(Call c)
        {
            JsonObject push = c.Data.Items("Pushes").LastOrDefault(p => Store.Same(p["PushToken"], c.Str("PlayerID")) && p["Opened"] == null);
            if (push == null) return Results.NotFound("No notification");
            push["Opened"] = Store.Now();
            return Router.Json(push);
        }
    }
}
