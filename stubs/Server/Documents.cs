// Stands in for the app's backend: files (privacy statement, help guides, company policy documents), document signing,
// the privacy-policy acceptance, vetting documents, and the policy/site document lists of the Documentation page.
using System.Text.Json.Nodes;

namespace ZALTALIA.Server
{
    public static class Documents
    {
        public static void Register()
        {
            Router.Add("login/GetRequiredDocs", Access.Token, GetRequiredDocs);
            Router.Add("Document/PostPolicy", Access.Token, PostPolicy);
            Router.Add("Document/UpdateDocReads", Access.Token, UpdateDocReads);
            Router.Add("Document/VettingDocs", Access.Token, VettingDocs);
            Router.Add("Document/UpdateVettingDocs", Access.Token, UpdateVettingDocs);
            Router.Add("Document/PolicyDocsNew", Access.Token, PolicyDocsNew);
            Router.Add("Document/SiteDocsNew", Access.Token, SiteDocsNew);
        }

        // UploadedFile/... from the "Files" list (UploadedFile/Selfies/{CoDB}/{ShiftID}-on|off.jpg: booking selfies); PolicyDocs/{CoID}/{FileName}
        // from the company's policy documents.
        public static IResult File(Store data, string path)
        {
            string[] parts = path.Split('/');
            string title = null;
            if (parts.Length == 4 && parts[1].Equals("Selfies", StringComparison.OrdinalIgnoreCase)) return Rota.Selfie(data, parts[2], parts[3]);
            if (parts[0].Equals("PolicyDocs", StringComparison.OrdinalIgnoreCase) && parts.Length == 3 && long.TryParse(parts[1], out long coID))
            {
                JsonObject company = data.CompanyById(coID);
                title = company == null ? null : data.Items("PolicyDocs", (string)company["CoDB"]).FirstOrDefault(d => Store.Same(d["FileName"], parts[2]))?["Title"]?.ToString();
            }
            else title = data.Items("Files").FirstOrDefault(f => Store.Same(f["Path"], path))?["Title"]?.ToString();
            return title == null ? Results.NotFound("No such file: " + path) : Results.Bytes(Pdf.Make(title), "application/pdf");
        }

        static JsonObject Read(Store data, string coDB, long staffID, long docID) =>
            data.Items("DocReads", coDB).FirstOrDefault(r => Store.L(r["StaffID"]) == staffID && Store.L(r["ID"]) == docID);

        // The company's policy documents with this staff member's signature (null = still to sign).
        static IResult GetRequiredDocs(Call c)
        {
            if (c.Data.Staff(c.Arg(0), c.Num(1)) == null) return Results.NotFound("No such staff member");
            return Router.Many(c.Data.Items("PolicyDocs", c.Arg(0)).Select(d =>
            {
                JsonObject read = Read(c.Data, c.Arg(0), c.Num(1), Store.L(d["ID"]));
                return (JsonNode)new JsonObject
                {
                    ["CoDB"] = c.Arg(0), ["StaffID"] = c.Num(1), ["ID"] = d["ID"].DeepClone(), ["FileName"] = d["FileName"].DeepClone(), ["DateReceived"] = d["DateReceived"]?.DeepClone(),
                    ["Signature"] = read?["Signature"]?.DeepClone(), ["DateRead"] = read?["DateRead"]?.DeepClone()
                };
            }));
        }

        static IResult PostPolicy(Call c)
        {
            JsonObject staff = c.Data.Staff(c.Str("CoDB"), c.Long("StaffID"));
            if (staff == null) return Results.NotFound("No such staff member");
            staff["PrivacyPolicyConfirmed"] = c.Str("PrivacyPolicyConfirmed") ?? Store.Now();
            return Router.Text("1");
        }

        // Records the signature; answers "1" (what the app checks for).
        static IResult UpdateDocReads(Call c)
        {
            string coDB = c.Str("CoDB");
            long staffID = c.Long("StaffID"), docID = c.Long("ID");
            if (c.Data.Staff(coDB, staffID) == null) return Results.NotFound("No such staff member");
            if (!c.Data.Items("PolicyDocs", coDB).Any(d => Store.L(d["ID"]) == docID) && !c.Data.Items("SiteDocs", coDB).Any(d => Store.L(d["ID"]) == docID)) return Results.NotFound("No such document");
            if (string.IsNullOrEmpty(c.Str("Signature"))) return Results.BadRequest("Signature expected");
            JsonObject read = Read(c.Data, coDB, staffID, docID);
            if (read == null) c.Data.List("DocReads").Add(read = new JsonObject { ["CoDB"] = coDB, ["StaffID"] = staffID, ["ID"] = docID });
            read["Signature"] = c.Str("Signature");
            read["DateRead"] = c.Str("DateRead") ?? Store.Now();
            read["IPAddress"] = c.Str("IPAddress");
            return Router.Text("1");
        }

        // LastRequest is "dd/MM/yyyy HH:mm:ss" (RequestedDaysAgo days before now) or "NOT REQUESTED".
        static IResult VettingDocs(Call c) =>
            Router.Many(c.Data.Items("VettingDocs", c.Arg(0)).Where(d => Store.L(d["StaffID"]) == c.Num(1)).Select(d =>
            {
                JsonObject doc = Store.Pick(d, "ID", "DocumentName", "Required", "DateReceived", "RangeFrom", "RangeTo", "Status", "InDate", "FilePath");
                long? ago = Store.LN(d["RequestedDaysAgo"]);
                doc["LastRequest"] = ago == null ? "NOT REQUESTED" : DateTime.Now.AddDays(-ago.Value).ToString("dd/MM/yyyy HH:mm:ss");
                doc["NoRequests"] = ago == null ? "0" : "1";
                doc["IsUploaded"] = d["DateReceived"] != null;
                return (JsonNode)doc;
            }));

        static IResult UpdateVettingDocs(Call c)
        {
            JsonObject doc = c.Data.Items("VettingDocs", c.Str("CoDB")).FirstOrDefault(d => Store.L(d["StaffID"]) == c.Long("StaffID") && Store.L(d["ID"]) == c.Long("ID"));
            if (doc == null) return Results.NotFound("No such vetting document");
            if (string.IsNullOrEmpty(c.Str("Signature"))) return Results.BadRequest("Image expected");
            string received = c.Str("DateReceived") ?? c.Str("DateRead");
            doc["DateReceived"] = DateTime.TryParse(received, out DateTime when) ? when.ToString("dd/MM/yyyy HH:mm:ss") : DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
            doc["Image"] = c.Str("Signature");
            doc["FilePath"] = "https://www.portal.example/UploadedFile/Vetting/" + doc["ID"] + ".jpg";
            return Router.Text("1");
        }

        // PolicyDocsNew/{CoDB}/{StaffID}/{CoID}/{ShiftID}: the company's policy documents with this staff member's reading.
        static IResult PolicyDocsNew(Call c)
        {
            JsonObject company = c.Data.Company(c.Arg(0));
            if (company == null) return Results.NotFound("No such company");
            return Router.Many(c.Data.Items("PolicyDocs", c.Arg(0)).Select(d =>
            {
                JsonObject read = Read(c.Data, c.Arg(0), c.Num(1), Store.L(d["ID"]));
                return (JsonNode)new JsonObject
                {
                    ["ID"] = d["ID"].DeepClone(), ["DocumentID"] = d["ID"].DeepClone(), ["FileName"] = d["FileName"].DeepClone(), ["Description"] = d["Title"].DeepClone(),
                    ["FilePath"] = "https://www.documents.example/PolicyDocs/" + company["CoID"] + "/" + Uri.EscapeDataString((string)d["FileName"]),
                    ["DateRead"] = read?["DateRead"]?.DeepClone(), ["IsRead"] = read != null, ["Icon"] = read != null ? "md-check" : "md-description"
                };
            }));
        }

        // SiteDocsNew/{CoDB}/{lat}/{long}/{CoID}/{ShiftID}: documents of the sites within 1 km, or of the current shift's site.
        static IResult SiteDocsNew(Call c)
        {
            double.TryParse(c.Arg(1), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double lat);
            double.TryParse(c.Arg(2), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double lon);
            long shiftSite = Store.LN(c.Data.Items("Shifts", c.Arg(0)).FirstOrDefault(s => (long)s["RotaShiftID"] == c.Num(4))?["SiteID"]) ?? 0;
            HashSet<long> sites = c.Data.Items("Venues", c.Arg(0)).Where(v => Store.L(v["SiteID"]) == shiftSite || Distance(lat, lon, v) < 1.0).Select(v => Store.L(v["SiteID"])).ToHashSet();
            long staffID = Store.LN(c.Caller?["StaffID"]) ?? 0;
            return Router.Many(c.Data.Items("SiteDocs", c.Arg(0)).Where(d => sites.Contains(Store.L(d["SiteID"]))).Select(d =>
            {
                JsonObject read = Read(c.Data, c.Arg(0), staffID, Store.L(d["ID"]));
                JsonObject doc = Store.Pick(d, "ID", "SiteID", "FileName", "Description", "FilePath");
                doc["DocumentID"] = d["ID"].DeepClone();
                doc["DateRead"] = read?["DateRead"]?.DeepClone();
                doc["IsRead"] = read != null;
                return (JsonNode)doc;
            }));
        }

        public static double Distance(double lat, double lon, JsonObject venue)
        {
            double vLat = double.Parse((string)venue["SiteLat"], System.Globalization.CultureInfo.InvariantCulture), vLon = double.Parse((string)venue["SiteLong"], System.Globalization.CultureInfo.InvariantCulture);
            double dLat = (vLat - lat) * Math.PI / 180, dLon = (vLon - lon) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat * Math.PI / 180) * Math.Cos(vLat * Math.PI / 180) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }
}
