// Stands in for the app's backend: logging in (staff, admin, silent re-login), forgotten PIN, theme, company code,
// first page, master settings and the push token.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace ZALTALIA.Server
{
    public static class Login
    {
        static readonly string[] CanFlags = { "CanApproveAbsences", "CanAddTasks", "CanBookAbsences", "CanEditApplication", "CanEditRota", "CanEditTasks",
            "CanManageRota", "CanManageStaff", "CanNotifyStaff", "CanViewUploadedDocuments", "CanUploadDeleteUploadedDocuments" };

        public static void Register()
        {
            Router.Add("login/PassportLogIn", Access.Open, c => StaffLogIn(c, false));
            Router.Add("login/PostLogInNew", Access.Open, c => StaffLogIn(c, true));
            Router.Add("login/AdminLogIn", Access.Open, AdminLogIn);
            Router.Add("login/GetPossibleCompany", Access.Open, GetPossibleCompany);
            Router.Add("login/RegenPin", Access.Open, RegenPin);
            Router.Add("login/GetTheme", Access.TokenOrEmpty, GetTheme);
            Router.Add("login/GetThemeList", Access.TokenOrEmpty, GetTheme);
            Router.Add("login/GetAppFirstPage", Access.Token, GetAppFirstPage);
            Router.Add("login/GetMasterSettings", Access.Token, c => Router.Json(c.Data.Company(c.Arg(0))?["MasterSettings"] ?? new JsonArray()));
            Router.Add("staff/CheckCompanyFromCoShort", Access.Open, CheckCompanyFromCoShort);
            Router.Add("staff/PushToken2019", Access.Token, PushToken);
        }

        // Password = base64 AES-256-CBC/PKCS7 (zero IV) of the PIN; key = PBKDF2-SHA1(PassNew, salt = base64 Salty, 1000 iterations, 32 bytes).
        public static string Decrypt(string passNew, string password, string salty)
        {
            byte[] key = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(passNew), Convert.FromBase64String(salty), 1000, HashAlgorithmName.SHA1, 32);
            using Aes aes = Aes.Create();
            aes.Key = key;
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(password), new byte[16], PaddingMode.PKCS7));
        }

        public static string Encrypt(string passNew, string pin, byte[] salt)
        {
            byte[] key = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(passNew), salt, 1000, HashAlgorithmName.SHA1, 32);
            using Aes aes = Aes.Create();
            aes.Key = key;
            return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(pin), new byte[16], PaddingMode.PKCS7));
        }

        static string Pin(Call c)
        {
            try { return Decrypt(c.Data.PassNew, c.Str("Password"), c.Str("Salty")); }
            catch (Exception) { return null; }
        }

        static bool Matches(JsonObject person, string userName) =>
            !string.IsNullOrWhiteSpace(userName) && (Store.Same(person["MobileNo"], userName.Replace(" ", "")) || Store.Same(person["UserName"], userName.Trim()));

        // One StaffDetails per company record of this mobile number / user name whose PIN matches; "[]" when none does
        // (the app then says "Invalid mobile number or PIN"). The silent re-login (PostLogInNew) gets 401 instead.
        static IResult StaffLogIn(Call c, bool silent)
        {
            if (c.Body == null || c.Str("Password") == null || c.Str("Salty") == null) return Results.BadRequest("LogInObj expected");
            string pin = Pin(c);
            if (pin == null) return Results.BadRequest("The PIN could not be decrypted");
            List<JsonNode> found = new List<JsonNode>();
            foreach (JsonObject staff in c.Data.Items("Staff").Where(s => Matches(s, c.Str("UserName")) && (string)s["Pin"] == pin))
            {
                JsonObject details = StaffDetails(c.Data, staff);
                details["Token"] = c.Data.NewToken(staff);
                staff["LastLogIn"] = Store.Now();
                staff["LastAppVersion"] = c.Str("AppVersion");
                staff["LastOS"] = c.Long("OS");
                found.Add(details);
            }
            if (found.Count == 0 && silent) return Results.Unauthorized();
            return Router.Json(new JsonArray(found.ToArray()));
        }

        public static JsonObject StaffDetails(Store data, JsonObject staff)
        {
            JsonObject company = data.Company((string)staff["CoDB"]);
            JsonObject details = Store.Pick(staff, "CoDB", "StaffID", "FirstName", "LastName", "MobileNo", "AreaManager", "Hide", "PrivacyPolicyConfirmed",
                "AppPagesToShow", "EnableExpenseLogs", "FaceKitID");
            details["CoID"] = company["CoID"]?.DeepClone();
            details["CompanyName"] = company["CompanyName"]?.DeepClone();
            details["UserID"] = 0;
            foreach (var pair in company["Theme"].AsObject()) details[pair.Key] = pair.Value?.DeepClone();
            foreach (var pair in company["Flags"].AsObject()) details[pair.Key] = pair.Value?.DeepClone();
            foreach (string flag in CanFlags) details[flag] = staff["Can"]?[flag]?.DeepClone() ?? flag == "CanBookAbsences";
            return details;
        }

        // Admin users log in with their user name and password (encrypted the same way); UserID and CoID both non-zero.
        static IResult AdminLogIn(Call c)
        {
            if (c.Body == null || c.Str("Password") == null || c.Str("Salty") == null) return Results.BadRequest("LogInObj expected");
            string password = Pin(c);
            if (password == null) return Results.BadRequest("The password could not be decrypted");
            List<JsonNode> found = new List<JsonNode>();
            foreach (JsonObject admin in c.Data.Items("Admins").Where(a => Matches(a, c.Str("UserName")) && (string)a["Password"] == password))
            {
                JsonObject company = c.Data.Company((string)admin["CoDB"]);
                JsonObject details = Store.Pick(admin, "CoDB", "CoID", "UserID", "StaffID", "FirstName", "LastName", "MobileNo", "AppPagesToShow");
                details["CompanyName"] = company["CompanyName"]?.DeepClone();
                details["AreaManager"] = true;
                details["Hide"] = false;
                foreach (var pair in company["Theme"].AsObject()) details[pair.Key] = pair.Value?.DeepClone();
                foreach (string flag in CanFlags) details[flag] = admin["Can"]?[flag]?.DeepClone() ?? false;
                details["Token"] = c.Data.NewToken(admin);
                admin["LastLogIn"] = Store.Now();
                found.Add(details);
            }
            return Router.Json(new JsonArray(found.ToArray()));
        }

        static IResult GetPossibleCompany(Call c) =>
            Router.Many(c.Data.Items("Staff").Where(s => Matches(s, c.Arg(0))).Select(s =>
            {
                JsonObject company = c.Data.Company((string)s["CoDB"]);
                JsonObject details = Store.Pick(s, "CoDB", "StaffID", "Hide", "FirstName");
                details["CoID"] = company["CoID"]?.DeepClone();
                details["CompanyName"] = company["CompanyName"]?.DeepClone();
                return (JsonNode)details;
            }));

        // A new PIN: the company's 2-digit CoID then 4 random digits; kept (the text message itself is not sent).
        static IResult RegenPin(Call c)
        {
            JsonObject staff = c.Data.Staff(c.Str("CoDB"), c.Long("StaffID"));
            if (staff == null) return Results.NotFound("No such staff member");
            string coID = (Store.L(c.Data.Company((string)staff["CoDB"])["CoID"])).ToString("D2");
            string pin;
            do pin = coID + RandomNumberGenerator.GetInt32(0, 10000).ToString("D4"); while (pin == (string)staff["Pin"]);
            staff["Pin"] = pin;
            staff["PinRegenerated"] = Store.Now();
            c.Data.List("Messages").Add(new JsonObject { ["To"] = staff["MobileNo"]?.DeepClone(), ["Text"] = "Your new " + c.Data.Company((string)staff["CoDB"])["CompanyName"] + " PIN is " + pin, ["Date"] = Store.Now() });
            foreach (string token in c.Data.Tokens.Where(t => t.Value == staff).Select(t => t.Key).ToList()) c.Data.Tokens.Remove(token);
            return Router.Text("1");
        }

        static IResult GetTheme(Call c)
        {
            JsonObject company = c.Data.Company(c.Arg(0));
            if (company == null) return Router.Json(new JsonArray());
            JsonObject theme = (JsonObject)company["Theme"].DeepClone();
            theme["CoID"] = company["CoID"]?.DeepClone();
            return Router.Json(new JsonArray(theme));
        }

        // The staff member's first page (1 = the default Schedule; 7 = the application).
        static IResult GetAppFirstPage(Call c)
        {
            JsonObject staff = c.Data.Staff(c.Arg(0), c.Num(1));
            if (staff == null) return Results.NotFound("No such staff member");
            return Router.Json(new JsonArray(new JsonObject { ["PageToDisplay"] = (int?)Store.LN(staff["FirstPage"]) ?? 1 }));
        }

        static IResult CheckCompanyFromCoShort(Call c)
        {
            JsonObject company = c.Data.Items("Companies").FirstOrDefault(co => Store.Same(co["CoShort"], c.Arg(0)));
            if (company == null) return Router.Json(new JsonArray(new JsonObject { ["CoID"] = 0, ["CoDB"] = null, ["CompanyName"] = null }));
            return Router.Json(new JsonArray(Store.Pick(company, "CoID", "CoDB", "CompanyName")));
        }

        static IResult PushToken(Call c)
        {
            if (c.Data.Staff(c.Str("CoDB"), c.Long("StaffID")) == null) return Results.NotFound("No such staff member");
            JsonArray tokens = c.Data.List("PushTokens");
            foreach (JsonObject old in c.Data.Items("PushTokens").Where(t => Store.Same(t["CoDB"], c.Str("CoDB")) && Store.L(t["StaffID"]) == c.Long("StaffID")).ToList()) tokens.Remove(old);
            tokens.Add(new JsonObject { ["CoDB"] = c.Str("CoDB"), ["StaffID"] = c.Long("StaffID"), ["PushToken"] = c.Str("PushToken"), ["DeviceType"] = c.Str("DeviceType"), ["LastLoggedInID"] = c.Long("LastLoggedInID"), ["Date"] = Store.Now() });
            return Router.Text("1");
        }
    }
}
