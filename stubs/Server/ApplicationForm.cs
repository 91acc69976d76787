// Stands in for the app's backend: the job application (profiles, questions, counties/countries/nationalities, registration
// of applicants and staff updates, address history, employment and personal references, custom question answers).
using System.Globalization;
using System.Text.Json.Nodes;

namespace ZALTALIA.Server
{
    public static class ApplicationForm
    {
        public static void Register()
        {
            Router.Add("Application/GetApplicationProfileApp2020", Access.Open, GetApplicationProfile);
            Router.Add("Application/GetApplicationQuestionsApp", Access.Open, GetApplicationQuestions);
            Router.Add("staff/Counties", Access.Open, c => Names(c, "Counties"));
            Router.Add("staff/Countries", Access.Open, c => Names(c, "Countries"));
            Router.Add("staff/Nationalities", Access.Open, c => Names(c, "Nationalities"));
            Router.Add("Application/Registration", Access.Open, Registration);
            Router.Add("Application/GetApplicationDetails", Access.Token, GetApplicationDetails);
            Router.Add("Application/AddressHistory", Access.Open, c => Upsert(c, "Addresses"));
            Router.Add("Application/WorkHistory", Access.Open, c => Upsert(c, "EmploymentReferences"));
            Router.Add("Application/PersonalRefs", Access.Open, c => Upsert(c, "PersonalReferences"));
            Router.Add("Application/GetAddressHistory", Access.Token, c => ListFor(c, "Addresses"));
            Router.Add("Application/GetEmploymentHistory", Access.Token, c => ListFor(c, "EmploymentReferences"));
            Router.Add("Application/GetPersonalReferences", Access.Token, c => ListFor(c, "PersonalReferences"));
            Router.Add("Application/CustomQuestionAnswers", Access.Open, CustomQuestionAnswers);
        }

        // GetApplicationProfileApp2020/{CoDB}/{CoShort or "Ignore"}: the company's profiles, each with the shared field settings.
        static IResult GetApplicationProfile(Call c)
        {
            JsonObject company = c.Data.Company(c.Arg(0));
            if (company == null) return Results.NotFound("No such company");
            if (!Store.Same(company["CoShort"], c.Arg(1)) && !string.Equals(c.Arg(1), "Ignore", StringComparison.OrdinalIgnoreCase)) return Results.NotFound("Company code does not match");
            return Router.Many(c.Data.Items("ApplicationProfiles", c.Arg(0)).Select(p =>
            {
                JsonObject profile = (JsonObject)c.Data.Root["ApplicationProfileFields"].DeepClone();
                foreach (var pair in p) if (pair.Key != "CoDB") profile[pair.Key] = pair.Value?.DeepClone();
                profile["LastUpdated"] = "2026-01-01T00:00:00";
                return (JsonNode)profile;
            }));
        }

        // GetApplicationQuestionsApp/{CoDB}/{StaffID}: the questions with this person's answers (none for StaffID 0).
        static IResult GetApplicationQuestions(Call c) =>
            Router.Many(c.Data.Items("ApplicationQuestions", c.Arg(0)).Select(q =>
            {
                JsonObject question = (JsonObject)q.DeepClone();
                question["StaffID"] = c.Num(1);
                question["Answer"] = c.Data.Items("ApplicationAnswers", c.Arg(0)).FirstOrDefault(a => Store.L(a["StaffID"]) == c.Num(1) && Store.L(a["ID"]) == Store.L(q["ID"]))?["Answer"]?.DeepClone();
                question["TextInputVisible"] = (int)Store.L(q["TypeOfField"]) == 1;
                question["TextInputEnabled"] = true;
                question["CheckBoxInputVisible"] = (int)Store.L(q["TypeOfField"]) == 2;
                question["CheckBoxInputEnabled"] = true;
                question["LabelVisible"] = true;
                question["LabelEnabled"] = true;
                return (JsonNode)question;
            }));

        static IResult Names(Call c, string list)
        {
            JsonObject company = c.Data.Company(c.Arg(0));
            if (company == null) return Results.NotFound("No such company");
            return Router.Many(((JsonArray)company[list]).Select(n => (JsonNode)new JsonObject { ["Name"] = n.ToString() }));
        }

        static readonly string[] ApplicationFields = { "FirstName", "LastName", "Middlename", "Postcode", "SIANO", "NINO", "NICode", "CanDrive", "MobileNo", "HomeNo", "Email",
            "Nationality", "NextOfKin", "NextofKinContact", "BankName", "BankAddress", "BankAccountName", "BankSortcode", "BankAccountNumber", "AccountRollNumber", "Gender",
            "MaritalStatus", "DateMovedToCurrentAddress", "StaffPhoto", "UTRNo", "House_Name", "House_No", "Street_1", "Street_2", "District", "Post_Town", "County", "Country",
            "Workbase", "SageEmpID", "TaxCode", "Tags", "ApplicationProfile", "GDPRsignature", "SIAExpiry", "Browser", "OS", "IPAddress" };

        // ID 0: a new applicant record (PIN with the company prefix, first page 7); otherwise the staff member's details are updated.
        static IResult Registration(Call c)
        {
            string coDB = c.Str("CoDB");
            JsonObject company = c.Data.Company(coDB);
            if (company == null) return Results.NotFound("No such company");
            long id = c.Long("ID");
            JsonObject staff;
            if (id == 0)
            {
                if (string.IsNullOrEmpty(c.Str("FirstName")) || string.IsNullOrEmpty(c.Str("LastName")) || string.IsNullOrEmpty(c.Str("MobileNo")))
                    return Router.Json(new JsonArray(new JsonObject { ["staffID"] = 0, ["notes"] = "First name, last name and mobile number are required.", ["found"] = false }));
                if (c.Data.Items("Staff", coDB).Any(s => Store.Same(s["MobileNo"], c.Str("MobileNo"))))
                    return Router.Json(new JsonArray(new JsonObject { ["staffID"] = 0, ["notes"] = "An application or staff record with this mobile number already exists.", ["found"] = true }));
                id = c.Data.Items("Staff").Select(s => Store.L(s["StaffID"])).DefaultIfEmpty(100).Max() + 1;
                staff = new JsonObject
                {
                    ["CoDB"] = coDB, ["StaffID"] = id, ["Applicant"] = true, ["AreaManager"] = false, ["Hide"] = false, ["PrivacyPolicyConfirmed"] = null,
                    ["Pin"] = (Store.L(company["CoID"])).ToString("D2") + System.Security.Cryptography.RandomNumberGenerator.GetInt32(0, 10000).ToString("D4"),
                    ["AppPagesToShow"] = "7", ["FirstPage"] = 7, ["EnableExpenseLogs"] = false, ["FaceKitID"] = 0, ["TaskToDoID"] = 0, ["ApplicationDate"] = Store.Now()
                };
                c.Data.List("Staff").Add(staff);
                c.Data.List("Messages").Add(new JsonObject { ["To"] = c.Str("MobileNo"), ["Text"] = "Thank you for applying to " + company["CompanyName"] + ". Your PIN is " + staff["Pin"], ["Date"] = Store.Now() });
            }
            else
            {
                staff = c.Data.Staff(coDB, id);
                if (staff == null) return Router.Json(new JsonArray(new JsonObject { ["staffID"] = id, ["notes"] = "No staff record with this ID.", ["found"] = false }));
            }
            foreach (string field in ApplicationFields) if (c.Body[field] != null) staff[field] = c.Body[field].DeepClone();
            if (DateTime.TryParse(c.Str("DOB"), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dob)) staff["DOB"] = dob.ToString("ddMMyy");
            staff["Updated"] = Store.Now();
            return Router.Json(new JsonArray(new JsonObject { ["staffID"] = id, ["notes"] = "", ["found"] = true }));
        }

        static string Long(string ddmmyy)
        {
            if (!DateTime.TryParseExact(ddmmyy ?? "", "ddMMyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d)) return null;
            return d.ToString("dd/MM/yyyy HH:mm:ss");
        }

        // GetApplicationDetails/{CoDB}/{StaffID}: a StaffRecord (dates "dd/MM/yyyy HH:mm:ss", CanDrive "True"/"False", UserCreated/AreaManager numeric strings).
        static IResult GetApplicationDetails(Call c)
        {
            JsonObject staff = c.Data.Staff(c.Arg(0), c.Num(1));
            if (staff == null) return Results.NotFound("No such staff member");
            JsonObject company = c.Data.Company(c.Arg(0));
            JsonObject record = new JsonObject();
            foreach (string field in ApplicationFields) if (staff[field] != null && field != "CanDrive" && field != "SIAExpiry") record[field] = staff[field].DeepClone();
            record["CoDB"] = c.Arg(0);
            record["CoID"] = company["CoID"]?.DeepClone();
            record["StaffID"] = staff["StaffID"].DeepClone();
            record["FirstName"] = staff["FirstName"]?.DeepClone();
            record["LastName"] = staff["LastName"]?.DeepClone();
            record["MiddleName"] = staff["Middlename"]?.DeepClone();
            record["NextOfKinContact"] = Staff.NextOfKinContact(staff);
            record["NextofKinContact"] = record["NextOfKinContact"]?.DeepClone();
            record["DOB"] = Long((string)staff["DOB"]);
            record["SIAExpiry"] = DateTime.TryParse((string)staff["SIAExpiry"], CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime sia) ? sia.ToString("dd/MM/yyyy HH:mm:ss") : null;
            record["AddressSince"] = DateTime.TryParse((string)staff["DateMovedToCurrentAddress"], CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime since) && since > DateTime.MinValue ? since.ToString("dd/MM/yyyy HH:mm:ss") : null;
            record["CanDrive"] = staff["CanDrive"] == null ? null : ((bool)staff["CanDrive"] ? "True" : "False");
            record["RollNo"] = staff["AccountRollNumber"]?.DeepClone();
            record["UserCreated"] = "0";
            record["AreaManager"] = (bool?)staff["AreaManager"] == true ? "1" : "0";
            record["WorkBase"] = staff["Workbase"]?.DeepClone();
            record["Gender"] = (int?)Store.LN(staff["Gender"]) ?? 0;
            record["MaritalStatus"] = (int?)Store.LN(staff["MaritalStatus"]) ?? 0;
            return Router.Json(new JsonArray(record));
        }

        // One address / reference per call: ID 0 adds it, Deleted removes it, otherwise it replaces the stored one.
        static IResult Upsert(Call c, string list)
        {
            if (c.Body is not JsonObject item) return Results.BadRequest("JSON object expected");
            if (c.Data.Staff(c.Str("CoDB"), c.Long("StaffID")) == null) return Results.NotFound("No such staff member");
            JsonArray items = c.Data.List(list);
            JsonObject old = c.Long("ID") == 0 ? null : c.Data.Items(list, c.Str("CoDB")).FirstOrDefault(i => Store.L(i["ID"]) == c.Long("ID"));
            if (old != null) items.Remove(old);
            if (c.Str("Deleted") == "true" || c.Str("ToDelete") == "true") return Router.Text("1");
            item = (JsonObject)item.DeepClone();
            if (old == null) item["ID"] = c.Data.NextId();
            items.Add(item);
            return Router.Text(item["ID"].ToString());
        }

        static IResult ListFor(Call c, string list) =>
            Router.Many(c.Data.Items(list, c.Arg(0)).Where(i => Store.L(i["StaffID"]) == c.Num(1)));

        static IResult CustomQuestionAnswers(Call c)
        {
            if (c.Data.Staff(c.Str("CoDB"), c.Long("StaffID")) == null) return Results.NotFound("No such staff member");
            JsonArray answers = c.Data.List("ApplicationAnswers");
            JsonObject old = c.Data.Items("ApplicationAnswers", c.Str("CoDB")).FirstOrDefault(a => Store.L(a["StaffID"]) == c.Long("StaffID") && Store.L(a["ID"]) == c.Long("ID"));
            if (old != null) answers.Remove(old);
            answers.Add(Store.Pick(c.Body.AsObject(), "CoDB", "StaffID", "ID", "TypeOfField", "Answer"));
            return Router.Text("1");
        }
    }
}
