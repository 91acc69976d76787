// Stands in for the app's backend: tasking (task groups, venues, task definitions, the tasks and tags of a shift,
// tag scans, tasks to do and their completion).
using System.Globalization;
using System.Text.Json.Nodes;

namespace ZALTALIA.Server
{
    public static class Tasking
    {
        public static void Register()
        {
            Router.Add("Tasking/TaskGroups", Access.Token, TaskGroups);
            Router.Add("Tasking/EditCreateTaskGroup", Access.Token, EditCreateTaskGroup);
            Router.Add("Tasking/GetTaskGroupInfo", Access.Token, GetTaskGroupInfo);
            Router.Add("venue/FindVenues", Access.Token, c => Router.Many(c.Data.Items("Venues", c.Arg(0)).Select(v => (JsonNode)Venue(c.Data, v))));
            Router.Add("Tasking/GetTasksAndTagsForApp", Access.Token, GetTasks);
            Router.Add("Tasking/CompleteTask", Access.Token, CompleteTask);
            Router.Add("Tasking/GetTaskToDo", Access.Token, GetTaskToDo);
            Router.Add("Tasking/CompleteTaskToDo", Access.Token, CompleteTaskToDo);
            Router.Add("Tasking/TasksToDoForShift", Access.Token, TasksToDoForShift);
            Router.Add("Tasking/GetTaskDefinitions", Access.Token, GetTaskDefinitions);
            Router.Add("Tasking/EditCreateTask", Access.Token, EditCreateTask);
        }

        static JsonObject Venue(Store data, JsonObject v)
        {
            JsonObject manager = data.Items("Staff", (string)v["CoDB"]).FirstOrDefault(s => (bool?)s["AreaManager"] == true);
            return new JsonObject
            {
                ["VenueID"] = v["SiteID"].DeepClone(), ["SiteID"] = v["SiteID"].DeepClone(), ["RotaVenueID"] = 0, ["VenueName"] = v["VenueName"].DeepClone(), ["Department"] = v["LocationName"].DeepClone(),
                ["AreaManager"] = manager == null ? "" : manager["FirstName"] + " " + manager["LastName"], ["Notes"] = v["SiteAddress"]?.DeepClone() ?? "", ["RotaStatus"] = "", ["Highlight"] = false
            };
        }

        // TaskGroups/{CoDB}/{VenueID} (0 = all).
        static IResult TaskGroups(Call c) =>
            Router.Many(c.Data.Items("TaskGroups", c.Arg(0)).Where(g => c.Num(1) == 0 || ((JsonArray)g["VenueIDs"]).Any(v => Store.L(v) == c.Num(1))).Select(g => (JsonNode)new JsonObject
            {
                ["ID"] = g["ID"].DeepClone(), ["CoDB"] = c.Arg(0), ["Description"] = g["Description"].DeepClone(), ["VenueIDs"] = g["VenueIDs"].DeepClone(), ["VenueID"] = 0,
                ["Shifttask"] = g["Shifttask"]?.DeepClone() ?? 0, ["UpdateStarted"] = false
            }));

        static IResult EditCreateTaskGroup(Call c)
        {
            string coDB = c.Str("CoDB");
            if (c.Data.Company(coDB) == null) return Results.NotFound("No such company");
            if (string.IsNullOrWhiteSpace(c.Str("Description"))) return Results.BadRequest("Description expected");
            JsonObject group = c.Long("ID") == 0 ? null : c.Data.Items("TaskGroups", coDB).FirstOrDefault(g => Store.L(g["ID"]) == c.Long("ID"));
            if (group == null) c.Data.List("TaskGroups").Add(group = new JsonObject { ["CoDB"] = coDB, ["ID"] = c.Data.NextId() });
            group["Description"] = c.Str("Description");
            group["VenueIDs"] = c.Body["VenueIDs"]?.DeepClone() ?? new JsonArray();
            group["Shifttask"] = c.Long("Shifttask");
            return Router.Text(group["ID"].ToString());
        }

        static IResult GetTaskGroupInfo(Call c)
        {
            JsonObject group = c.Data.Items("TaskGroups", c.Arg(0)).FirstOrDefault(g => Store.L(g["ID"]) == c.Num(1));
            if (group == null) return Results.NotFound("No such task group");
            HashSet<long> ids = ((JsonArray)group["VenueIDs"]).Select(v => Store.L(v)).ToHashSet();
            return Router.Many(c.Data.Items("Venues", c.Arg(0)).Where(v => ids.Contains(Store.L(v["SiteID"]))).Select(v => (JsonNode)Venue(c.Data, v)));
        }

        static JsonObject Done(Store data, string coDB, long taskID, long shiftID) =>
            data.Items("CompletedTasks", coDB).LastOrDefault(d => Store.L(d["TaskID"]) == taskID && Store.L(d["ShiftID"]) == shiftID && d["DateTimeCompleted"] != null);

        // A task as the app's NewTasking, with who completed it during the shift ("(null)" = not yet).
        static JsonObject ToDo(Store data, JsonObject t, long shiftID)
        {
            JsonObject done = Done(data, (string)t["CoDB"], Store.L(t["TaskID"]), shiftID);
            JsonObject by = done == null ? null : data.Staff((string)t["CoDB"], Store.L(done["StaffID"]));
            return new JsonObject
            {
                ["RecID"] = t["TaskID"].DeepClone(), ["Description"] = t["TaskDescription"]?.DeepClone(), ["CompletedBy"] = by == null ? "(null)" : by["FirstName"] + " " + by["LastName"] + " " + done["DateTimeCompleted"],
                ["tasklat"] = Store.D(t["TaskLat"]).ToString("0.000000", CultureInfo.InvariantCulture), ["tasklong"] = Store.D(t["TaskLong"]).ToString("0.000000", CultureInfo.InvariantCulture),
                ["ResponseTextRequired"] = (bool?)t["ResponseTextRequired"] == true, ["ResponsePhotoRequired"] = (bool?)t["ResponsePhotoRequired"] == true,
                ["ResponseNumericRequired"] = (bool?)t["ResponseNumericRequired"] == true, ["ResponseDateRequired"] = (bool?)t["ResponseDateRequired"] == true,
                ["ResponseCurrencyRequired"] = (bool?)t["ResponseCurrencyRequired"] == true, ["ResponseFileRequired"] = (bool?)t["ResponseFileRequired"] == true, ["ResponseAudioRequired"] = false,
                ["ResponseIncForm"] = (bool?)t["ResponseIncidentRequired"] == true, ["LinkedFormID"] = Store.L(t["LinkedFormID"]), ["Created"] = true,
                ["CompletedByVisibility"] = done == null ? "False" : "True", ["ReturnMessage"] = ""
            };
        }

        static IEnumerable<JsonObject> TasksAt(Store data, string coDB, long site)
        {
            HashSet<long> groups = data.Items("TaskGroups", coDB).Where(g => ((JsonArray)g["VenueIDs"]).Any(v => Store.L(v) == site)).Select(g => Store.L(g["ID"])).ToHashSet();
            return data.Items("Tasks", coDB).Where(t => groups.Contains(Store.L(t["TaskGroupID"])) && (bool?)t["Suspended"] != true);
        }

        // GetTasksAndTagsForApp/{CoDB}/{ShiftID}/{StaffID}/{VenueID}/{lat}/{long}/{alt}/{version}/NoNFCRead: the tasks of the shift's site (or of VenueID).
        static IResult GetTasks(Call c)
        {
            JsonObject shift = Rota.Shift(c.Data, c.Arg(0), c.Num(1));
            long site = shift != null ? Store.L(shift["SiteID"]) : c.Num(3);
            return Router.Many(TasksAt(c.Data, c.Arg(0), site).Select(t => (JsonNode)ToDo(c.Data, t, c.Num(1))));
        }

        // A tag scan (NFCBackLog {CoDB, StaffID, NewShiftID, Lat, Long, Alt, TagID, UnixTime}): logged, and the task behind the tag (its NFCTag or TaskID) returned.
        static IResult CompleteTask(Call c)
        {
            string coDB = c.Str("CoDB");
            JsonObject task = c.Data.Items("Tasks", coDB).FirstOrDefault(t => Store.Same(t["NFCTag"], c.Str("TagID")) || Store.Same(t["TaskID"], c.Str("TagID")));
            if (task == null) return Results.NotFound("No task for this tag");
            if (c.Data.Staff(coDB, c.Long("StaffID")) == null) return Results.NotFound("No such staff member");
            string when = long.TryParse(c.Str("UnixTime"), out long unix) && unix > 0 ? DateTimeOffset.FromUnixTimeSeconds(unix).LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss") : Store.Now();
            c.Data.List("TagScans").Add(new JsonObject
            {
                ["CoDB"] = coDB, ["TaskID"] = task["TaskID"].DeepClone(), ["TagID"] = c.Str("TagID"), ["StaffID"] = c.Long("StaffID"), ["ShiftID"] = c.Long("NewShiftID"), ["Lat"] = c.Dbl("Lat"), ["Long"] = c.Dbl("Long"), ["Date"] = when
            });
            return Router.Json(new JsonArray(ToDo(c.Data, task, c.Long("NewShiftID"))));
        }

        // GetTaskToDo/{CoDB}/{TaskToDoID}: one NewTasking for the task set for the caller.
        static IResult GetTaskToDo(Call c)
        {
            JsonObject task = c.Data.Items("Tasks", c.Arg(0)).FirstOrDefault(t => Store.L(t["TaskID"]) == c.Num(1));
            if (task == null) return Results.NotFound("No such task");
            return Router.Json(ToDo(c.Data, task, LiveShift(c)));
        }

        static long LiveShift(Call c)
        {
            if (c.Caller == null || c.Caller["StaffID"] == null) return 0;
            JsonObject live = Rota.Shifts(c.Data, (string)c.Caller["CoDB"]).Where(s => Store.L(s["StaffID"]) == Store.L(c.Caller["StaffID"]) && s["BookedOn"] != null && s["BookedOff"] == null).OrderByDescending(Rota.Start).FirstOrDefault();
            return live == null ? 0 : Store.L(live["RotaShiftID"]);
        }

        // TasksToDo {RecID, DateTimeCompleted, Response*}: the caller completes the task during their live shift.
        static IResult CompleteTaskToDo(Call c)
        {
            if (c.Caller == null || c.Caller["StaffID"] == null) return Results.Unauthorized();
            string coDB = (string)c.Caller["CoDB"];
            JsonObject task = c.Data.Items("Tasks", coDB).FirstOrDefault(t => Store.L(t["TaskID"]) == c.Long("RecID"));
            if (task == null) return Results.NotFound("No such task");
            if ((bool?)task["ResponseTextRequired"] == true && string.IsNullOrEmpty(c.Str("ResponseText"))) return Results.BadRequest("A text response is required");
            JsonObject done = Store.Pick(c.Body.AsObject(), "ResponseText", "ResponseNumeric", "ResponseCurrency", "ResponseDate", "ResponsePhoto", "ResponseFile");
            done["CoDB"] = coDB;
            done["TaskID"] = task["TaskID"].DeepClone();
            done["StaffID"] = Store.L(c.Caller["StaffID"]);
            done["ShiftID"] = LiveShift(c);
            done["DateTimeCompleted"] = c.Str("DateTimeCompleted") ?? Store.Now();
            c.Data.List("CompletedTasks").Add(done);
            if (Store.L(c.Caller["TaskToDoID"]) == Store.L(task["TaskID"])) c.Caller["TaskToDoID"] = 0;
            return Router.Text("1");
        }

        // TasksToDoForShift/{CoDB}/{RotaShiftID}: the site's tasks with their completion during that shift (TasksToDo).
        static IResult TasksToDoForShift(Call c)
        {
            JsonObject shift = Rota.Shift(c.Data, c.Arg(0), c.Num(1));
            if (shift == null) return Results.NotFound("No such shift");
            return Router.Many(TasksAt(c.Data, c.Arg(0), Store.L(shift["SiteID"])).Select(t =>
            {
                JsonObject done = Done(c.Data, c.Arg(0), Store.L(t["TaskID"]), c.Num(1));
                return (JsonNode)new JsonObject
                {
                    ["RecID"] = t["TaskID"].DeepClone(), ["Description"] = t["TaskDescription"]?.DeepClone(), ["Created"] = true, ["TaskLat"] = Store.D(t["TaskLat"]), ["TaskLong"] = Store.D(t["TaskLong"]),
                    ["CompletedBy"] = done == null ? "0001-01-01T00:00:00" : DateTime.Parse((string)done["DateTimeCompleted"], CultureInfo.InvariantCulture).ToString("yyyy-MM-ddTHH:mm:ss"),
                    ["DateTimeCompleted"] = done?["DateTimeCompleted"]?.DeepClone(), ["ResponseText"] = done?["ResponseText"]?.DeepClone(), ["ResponseNumeric"] = done?["ResponseNumeric"]?.DeepClone(),
                    ["ResponseCurrency"] = done?["ResponseCurrency"]?.DeepClone(), ["ResponseDate"] = done?["ResponseDate"]?.DeepClone(), ["LinkedFormID"] = Store.L(t["LinkedFormID"]),
                    ["ResponseToDisplay"] = done == null ? "Not done" : (string)done["ResponseText"] ?? (string)done["ResponseNumeric"] ?? "Done"
                };
            }));
        }

        // GetTaskDefinitions/{CoDB}: every task as NFCAll, with its group's description and type (ShiftTask: the group's Shifttask is 1).
        static IResult GetTaskDefinitions(Call c) =>
            Router.Many(c.Data.Items("Tasks", c.Arg(0)).Select(t =>
            {
                JsonObject task = (JsonObject)t.DeepClone();
                JsonObject group = c.Data.Items("TaskGroups", c.Arg(0)).FirstOrDefault(g => Store.L(g["ID"]) == Store.L(t["TaskGroupID"]));
                task["GroupDescription"] = group?["Description"]?.DeepClone();
                task["ShiftTask"] = Store.L(group?["Shifttask"]) == 1;
                return (JsonNode)task;
            }));

        // NFCAll: TaskID 0 = a new task (a tag is made up for it when none is given).
        static IResult EditCreateTask(Call c)
        {
            string coDB = c.Str("CoDB");
            if (c.Data.Company(coDB) == null) return Results.NotFound("No such company");
            if (!c.Data.Items("TaskGroups", coDB).Any(g => Store.L(g["ID"]) == c.Long("TaskGroupID"))) return Results.BadRequest("No such task group");
            JsonObject old = c.Long("TaskID") == 0 ? null : c.Data.Items("Tasks", coDB).FirstOrDefault(t => Store.L(t["TaskID"]) == c.Long("TaskID"));
            if (c.Long("TaskID") != 0 && old == null) return Results.NotFound("No such task");
            JsonObject task = (JsonObject)c.Body.DeepClone();
            foreach (string drop in new[] { "IsExpanded", "GroupedLabelTitle", "GroupDescription" }) task.Remove(drop);
            task["TaskID"] = old == null ? c.Data.NextId() : old["TaskID"].DeepClone();
            if (string.IsNullOrEmpty(c.Str("NFCTag"))) task["NFCTag"] = old?["NFCTag"]?.DeepClone() ?? "TAG-" + task["TaskID"];
            if (old != null) c.Data.List("Tasks").Remove(old);
            c.Data.List("Tasks").Add(task);
            return Router.Text(task["TaskID"].ToString());
        }
    }
}
