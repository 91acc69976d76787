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

        // A notice for the staff member, recorded and kept as a push (with the share ID of an offered shift) to the device they registered.
        public static void Send(Store data, string coDB, long staffID, string title, string text, long shiftShareID = 0)
        {
            JsonObject notice = new JsonObject { ["CoDB"] = coDB, ["ID"] = data.NextId(), ["StaffID"] = staffID, ["Title"] = title, ["AlertDescription"] = text, ["DateTimeToPost"] = Store.Now(), ["Highlight"] = true };
            data.List("Notifications").Add(notice);
            JsonObject token = data.Items("PushTokens", coDB).FirstOrDefault(t => Store.L(t["StaffID"]) == staffID && !string.IsNullOrEmpty((string)t["PushToken"]));
            if (token != null)
                data.List("Pushes").Add(new JsonObject
                {
                    ["PushToken"] = token["PushToken"].DeepClone(), ["Title"] = title, ["Body"] = text,
                    ["Data"] = new JsonObject { ["ID"] = notice["ID"].DeepClone(), ["ShiftShareID"] = shiftShareID }, ["Sent"] = Store.Now()
                });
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
