// Stands in for the app's backend: occurrence (incident) forms and questions, submitting occurrences with answers,
// photos and audio, reading them back (staff, shift, manager lists), status changes, and editing form definitions.
using System.Text.Json.Nodes;

namespace ZALTALIA.Server
{
    public static class Occurrences
    {
        public static void Register()
        {
            Router.Add("Occurrence/IncidentForms032019", Access.Token, c => Forms(c, c.Arg(0)));
            Router.Add("Occurrence/IncidentForms", Access.Token, c => Forms(c, c.Arg(0)));
            Router.Add("Occurrence/GetFormDefinitions", Access.Token, c => Forms(c, c.Q("CoDB"), c.Q("FormID")));
            Router.Add("Occurrence/IncidentQuestions", Access.Token, c => Questions(c, c.Arg(0), c.Num(1)));
            Router.Add("Occurrence/GetQuestionDefinitions", Access.Token, c => Questions(c, c.Q("CoDB"), long.TryParse(c.Q("FormID"), out long f) ? f : 0));
            Router.Add("Occurrence/OccurrenceReturnID", Access.Token, Submit);
            Router.Add("Occurrence/BackLogOccurrenceReturnID", Access.Token, Submit);
            Router.Add("Occurrence/OccurrenceAudio", Access.Token, c => Attach(c, c.Long("IncidentID"), "AudioFile"));
            Router.Add("Occurrence/OccurrencePhoto", Access.Token, c => Attach(c, c.Long("IncidentID"), "PhotoFile"));
            Router.Add("Occurrence/ExistingOccurrence", Access.Token, Existing);
            Router.Add("Occurrence/RelevantOccurences", Access.Token, c => List(c, c.Arg(0), o => Store.L(o["StaffID"]) == c.Num(1) && (c.Num(2) == 0 || Store.L(o["ShiftID"]) == c.Num(2))));
            Router.Add("Occurrence/RelevantOccurencesManager", Access.Token, c => List(c, c.Arg(0), o => Store.L(o["ShiftID"]) == c.Num(1)));
            Router.Add("Occurrence/AllOccurencesManager", Access.Token, AllForManager);
            Router.Add("Occurrence/UpdateOccurrenceStatus", Access.Token, UpdateStatus);
            Router.Add("Occurrence/FormsAnswers", Access.Token, SaveForms);
            Router.Add("Occurrence/QuestionAnswers", Access.Open, SaveQuestions);
        }

        static IResult Forms(Call c, string coDB, string formID = null)
        {
            if (c.Data.Company(coDB) == null) return Results.NotFound("No such company");
            long id = long.TryParse(formID, out long f) ? f : 0;
            return Router.Many(c.Data.Items("IncidentForms", coDB).Where(x => Store.L(x["Deleted"]) == 0 && (id == 0 || Store.L(x["ID"]) == id)));
        }

        // FormID 0 = every question of the company's forms.
        static IResult Questions(Call c, string coDB, long formID)
        {
            if (c.Data.Company(coDB) == null) return Results.NotFound("No such company");
            return Router.Many(c.Data.Items("IncidentQuestions", coDB).Where(q => Store.L(q["Deleted"]) == 0 && (formID == 0 || Store.L(q["FormID"]) == formID)).Select(q =>
            {
                JsonObject question = (JsonObject)q.DeepClone();
                question["QuestionID"] = q["ID"].DeepClone();
                question["Answer"] = null;
                return (JsonNode)question;
            }));
        }

        // IncidentUploadNew: AnswersArray items "{QuestionID}¬{Type}¬{Answer}" ("-2¬-2¬notes" = notes). IncidentID 0 = new. Answers the incident ID.
        static IResult Submit(Call c)
        {
            string coDB = c.Str("CoDB");
            JsonObject form = c.Data.Items("IncidentForms", coDB).FirstOrDefault(f => Store.L(f["ID"]) == c.Long("FormID"));
            if (form == null) return Results.NotFound("No such form");
            JsonObject staff = c.Data.Staff(coDB, c.Long("StaffID"));
            if (staff == null) return Results.NotFound("No such staff member");
            JsonObject occurrence = c.Long("IncidentID") == 0 ? null : c.Data.Items("Occurrences", coDB).FirstOrDefault(o => Store.L(o["IncidentID"]) == c.Long("IncidentID"));
            // A sub-occurrence opened again comes under its parent's IncidentID with its own form.
            JsonObject child = occurrence == null || Store.L(occurrence["FormID"]) == c.Long("FormID") ? null
                : c.Data.Items("Occurrences", coDB).FirstOrDefault(o => Store.L(o["ParentID"]) == c.Long("IncidentID") && Store.L(o["FormID"]) == c.Long("FormID"));
            long parentID = child == null ? c.Long("ParentID") : c.Long("IncidentID");
            occurrence = child ?? occurrence;
            if (occurrence == null)
            {
                occurrence = new JsonObject { ["CoDB"] = coDB, ["IncidentID"] = c.Data.NextId(), ["Status"] = 0, ["Answers"] = new JsonArray(), ["Photos"] = new JsonArray() };
                c.Data.List("Occurrences").Add(occurrence);
            }
            foreach (string field in new[] { "StaffID", "ShiftID", "FormID", "TaskID" }) occurrence[field] = c.Long(field);
            occurrence["ParentID"] = parentID;
            occurrence["SiteID"] = c.Long("SiteID") == 0 ? null : c.Long("SiteID");
            occurrence["Latitude"] = c.Dbl("Latitude");
            occurrence["Longitude"] = c.Dbl("Longitude");
            occurrence["DateOfIncident"] = c.Str("DateOfIncident") ?? Store.Now();
            occurrence["StaffName"] = staff["FirstName"] + " " + staff["LastName"];
            JsonArray answers = (JsonArray)occurrence["Answers"];
            foreach (JsonNode item in c.Body["AnswersArray"] as JsonArray ?? new JsonArray())
            {
                string[] parts = item.ToString().Split('¬', 3);
                if (parts.Length < 3) continue;
                if (parts[0] == "-2") { occurrence["Notes"] = parts[2]; continue; }
                foreach (JsonNode old in answers.Where(a => a["QuestionID"].ToString() == parts[0]).ToList()) answers.Remove(old);
                answers.Add(new JsonObject { ["QuestionID"] = long.TryParse(parts[0], out long q) ? q : 0, ["Type"] = parts[1], ["Answer"] = parts[2] });
            }
            foreach (string photo in (c.Str("PhotoFile") ?? "").Split('~', StringSplitOptions.RemoveEmptyEntries)) ((JsonArray)occurrence["Photos"]).Add(photo);
            if (!string.IsNullOrEmpty(c.Str("AudioFile"))) occurrence["AudioFile"] = c.Str("AudioFile");
            return Router.Text(occurrence["IncidentID"].ToString());
        }

        static IResult Attach(Call c, long incidentID, string field)
        {
            JsonObject occurrence = c.Data.Items("Occurrences", c.Str("CoDB")).FirstOrDefault(o => Store.L(o["IncidentID"]) == incidentID);
            if (occurrence == null) return Results.NotFound("No such occurrence");
            if (string.IsNullOrEmpty(c.Str(field))) return Results.BadRequest(field + " expected");
            if (field == "AudioFile") occurrence["AudioFile"] = c.Str(field);
            else foreach (string photo in c.Str(field).Split('~', StringSplitOptions.RemoveEmptyEntries)) ((JsonArray)occurrence["Photos"]).Add(photo);
            return Router.Text("1");
        }

        static JsonObject Summary(Store data, JsonObject o)
        {
            JsonObject form = data.Items("IncidentForms", (string)o["CoDB"]).FirstOrDefault(f => Store.L(f["ID"]) == Store.L(o["FormID"]));
            JsonObject parent = Store.L(o["ParentID"]) == 0 ? null : data.Items("Occurrences", (string)o["CoDB"]).FirstOrDefault(p => Store.L(p["IncidentID"]) == Store.L(o["ParentID"]));
            JsonObject venue = o["SiteID"] == null ? null : data.Items("Venues", (string)o["CoDB"]).FirstOrDefault(v => Store.L(v["SiteID"]) == Store.L(o["SiteID"]));
            int status = (int)Store.L(o["Status"]);
            return new JsonObject
            {
                ["CoDB"] = o["CoDB"].DeepClone(), ["IncidentID"] = o["IncidentID"].DeepClone(), ["ParentID"] = o["ParentID"].DeepClone(), ["FormID"] = o["FormID"].DeepClone(),
                ["ParentFormID"] = parent?["FormID"]?.DeepClone() ?? 0, ["SiteID"] = o["SiteID"]?.DeepClone(), ["RotaShiftID"] = o["ShiftID"].DeepClone(), ["StaffID"] = o["StaffID"].DeepClone(),
                ["DateOfIncident"] = o["DateOfIncident"].DeepClone(), ["FormTitle"] = form?["Title"]?.DeepClone(), ["FormDescription"] = form?["Description"]?.DeepClone(),
                ["Title"] = form?["Title"]?.DeepClone(), ["StaffName"] = o["StaffName"]?.DeepClone(), ["VenueName"] = venue?["VenueName"]?.DeepClone() ?? "",
                ["Status"] = status, ["StatusText"] = status == 0 ? "Open" : status == 1 ? "Closed" : "Deleted", ["Notes"] = o["Notes"]?.DeepClone()
            };
        }

        static IResult List(Call c, string coDB, Func<JsonObject, bool> which) =>
            Router.Many(c.Data.Items("Occurrences", coDB).Where(o => (int)Store.L(o["Status"]) != 2 && which(o)).Select(o => (JsonNode)Summary(c.Data, o)));

        // AllOccurencesManager/{CoDB}/{UnixTimestamp}/{DaysToPass}: occurrences of the DaysToPass days up to that moment (0 = 31).
        static IResult AllForManager(Call c)
        {
            DateTime to = c.Num(1) == 0 ? DateTime.Now : DateTimeOffset.FromUnixTimeSeconds(c.Num(1)).LocalDateTime;
            DateTime from = to.AddDays(-(c.Num(2) == 0 ? 31 : Math.Abs(c.Num(2))));
            return List(c, c.Arg(0), o => DateTime.TryParse((string)o["DateOfIncident"], out DateTime d) && d.Date >= from.Date && d.Date <= to.Date);
        }

        // The questions of the occurrence's form (and of its child occurrences) with the answers given.
        static IResult Existing(Call c)
        {
            JsonObject occurrence = c.Data.Items("Occurrences", c.Arg(0)).FirstOrDefault(o => Store.L(o["IncidentID"]) == c.Num(1));
            if (occurrence == null) return Router.Json(new JsonArray());
            List<JsonNode> result = new List<JsonNode>();
            foreach (JsonObject o in c.Data.Items("Occurrences", c.Arg(0)).Where(o => o == occurrence || Store.L(o["ParentID"]) == c.Num(1)))
            {
                JsonObject summary = Summary(c.Data, o);
                foreach (JsonObject q in c.Data.Items("IncidentQuestions", c.Arg(0)).Where(q => Store.L(q["FormID"]) == Store.L(o["FormID"])))
                {
                    JsonObject item = (JsonObject)summary.DeepClone();
                    foreach (string field in new[] { "ID", "Description", "QuestionType", "MaxLength", "Required", "Answers", "Icon" }) item[field] = q[field]?.DeepClone();
                    item["QuestionID"] = q["ID"].DeepClone();
                    item["QuestionDescription"] = q["Description"]?.DeepClone();
                    item["Answer"] = ((JsonArray)o["Answers"]).FirstOrDefault(a => Store.L(a["QuestionID"]) == Store.L(q["ID"]))?["Answer"]?.DeepClone();
                    item["DisplayAnswer"] = item["Answer"]?.DeepClone();
                    item["PhotoFile"] = string.Join("~", ((JsonArray)o["Photos"]).Select(p => p.ToString()));
                    result.Add(item);
                }
                // The app's own rows: the notes (-2) and the photos (-1, base64 pictures joined by "~").
                foreach ((int type, string description, string answer) in new[] { (-2, "Notes", (string)o["Notes"]), (-1, "Occurrence Photo", string.Join("~", ((JsonArray)o["Photos"]).Select(p => p.ToString()))) })
                {
                    if (string.IsNullOrEmpty(answer)) continue;
                    JsonObject row = (JsonObject)summary.DeepClone();
                    row["ID"] = type; row["QuestionID"] = type; row["QuestionType"] = type; row["Description"] = description; row["Answer"] = answer;
                    result.Add(row);
                }
            }
            return Router.Json(new JsonArray(result.ToArray()));
        }

        // Status 0 open, 1 closed, 2 deleted.
        static IResult UpdateStatus(Call c)
        {
            JsonObject occurrence = c.Data.Items("Occurrences", c.Str("CoDB")).FirstOrDefault(o => Store.L(o["IncidentID"]) == c.Long("IncidentID"));
            if (occurrence == null) return Results.NotFound("No such occurrence");
            occurrence["Status"] = (int)c.Long("Status");
            occurrence["StatusChangedBy"] = c.Long("StaffID");
            return Router.Text("1");
        }

        // FormAnswers: "{ID}¬{Description}¬{Title}¬{Deleted}¬{Type}"; ID 0 = new. Answers the forms now defined.
        static IResult SaveForms(Call c)
        {
            string coDB = c.Str("CoDB");
            if (c.Data.Company(coDB) == null) return Results.NotFound("No such company");
            foreach (JsonNode line in c.Body["FormAnswers"] as JsonArray ?? new JsonArray())
            {
                string[] p = line.ToString().Split('¬');
                if (p.Length < 5) return Results.BadRequest("Bad form line: " + line);
                JsonObject form = c.Data.Items("IncidentForms", coDB).FirstOrDefault(f => f["ID"].ToString() == p[0]);
                if (form == null) c.Data.List("IncidentForms").Add(form = new JsonObject { ["CoDB"] = coDB, ["ID"] = c.Data.NextId(), ["IsChild"] = false });
                form["Description"] = p[1];
                form["Title"] = p[2];
                form["Deleted"] = int.TryParse(p[3], out int d) ? d : 0;
                form["Type"] = p[4];
            }
            return Forms(c, coDB);
        }

        // QuestionAnswers: "{ID}¬{QuestionType}¬{Description}¬{MaxLength}¬{Required}¬{FormID}¬{Deleted}"; ID 0 = new.
        static IResult SaveQuestions(Call c)
        {
            string coDB = c.Str("CoDB");
            if (c.Data.Company(coDB) == null) return Results.NotFound("No such company");
            long formID = 0;
            foreach (JsonNode line in c.Body["QuestionAnswers"] as JsonArray ?? new JsonArray())
            {
                string[] p = line.ToString().Split('¬');
                if (p.Length < 7) return Results.BadRequest("Bad question line: " + line);
                JsonObject question = c.Data.Items("IncidentQuestions", coDB).FirstOrDefault(q => q["ID"].ToString() == p[0] && p[0] != "0");
                if (question == null) c.Data.List("IncidentQuestions").Add(question = new JsonObject { ["CoDB"] = coDB, ["ID"] = c.Data.NextId(), ["Answers"] = "", ["Icon"] = "md-edit" });
                question["QuestionType"] = int.TryParse(p[1], out int t) ? t : 1;
                question["Description"] = p[2];
                question["Title"] = p[2];
                question["MaxLength"] = int.TryParse(p[3], out int m) ? m : 0;
                question["Required"] = int.TryParse(p[4], out int r) ? r : 0;
                question["FormID"] = formID = long.TryParse(p[5], out long f) ? f : 0;
                question["Deleted"] = int.TryParse(p[6], out int d) ? d : 0;
            }
            return Questions(c, coDB, formID);
        }
    }
}
