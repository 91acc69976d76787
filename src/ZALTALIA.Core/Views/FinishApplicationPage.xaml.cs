/*
 * Gathers the details that earlier pages left in Application.Current.Properties and sends them to
 * the portal as one registration record. It then posts each address, employment reference,
 * personal reference and answered custom question as a separate request, each carrying the staff
 * ID that the registration returned or that the settings already hold. The constructor switches
 * the page's texts to update mode when a staff or inspected-staff ID is set. If the main
 * registration fails, the process stops; a failure in any of the four follow-up sections is only
 * audited and listed in the closing message. After a staff update, LoadApplicationData refetches
 * the profile, questions, counties and countries into Helpers.Settings before returning to the
 * main menu.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Acr.UserDialogs;
using Address = ZALTALIA.Core.Utils.Address;
using ApplicationDetails = ZALTALIA.Core.Utils.ApplicationDetails;
using ApplicationProfile = ZALTALIA.Core.Utils.ApplicationProfile;
using ApplicationQuestions = ZALTALIA.Core.Utils.ApplicationQuestions;
using ApplicationQuestionsMini = ZALTALIA.Core.Utils.ApplicationQuestionsMini;
using ApplicationResponse = ZALTALIA.Core.Utils.ApplicationResponse;
using EmploymentReferences = ZALTALIA.Core.Utils.EmploymentReferences;
using PersonalReferences = ZALTALIA.Core.Utils.PersonalReferences;

namespace ZALTALIA.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FinishApplicationPage : ContentPage
    {
        /// <summary>
        /// Date range of the employment history, filled only when at least one employment reference
        /// exists. It is later sent as EmploymentOldest and EmploymentNewest. The values stay on
        /// the page between clicks, but they are only read when the list is non-empty.
        /// </summary>
        DateTime EarliestEmployment;
        DateTime LatestEmployment;

        /// <summary>
        /// Date range of the address history, filled and used under the same non-empty rule as the
        /// employment range above.
        /// </summary>
        DateTime EarliestAddress;
        DateTime LatestAddress;
        /// <summary>
        /// Staff ID that every follow-up upload is tagged with. It comes from InspectStaffID or
        /// StaffID in update mode, or from the registration response for a new applicant. If none
        /// of these supplies a value, it keeps its previous value, which is 0 on a fresh page.
        /// </summary>
        Int64 StaffID;

        /// <summary>
        /// Builds the page in applicant mode by default, then switches to update mode when either
        /// staff ID setting is non-zero.
        /// </summary>
        public FinishApplicationPage()
        {
            try
            {
                // Crashlytics breadcrumb only. Any failure of the dependency service is swallowed
                // so the page still opens.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("FinishApplicationPage, FinishApplicationPage");
            }
            catch { }
            InitializeComponent();
            Title = Helpers.Settings.CompanyName;
            FinishApplicationLabel.Text = "Please ensure you have done the following before submitting your application: " + Environment.NewLine + "    -Completed all questions with a * next to the name" + Environment.NewLine + "    -Given the required number of references" + Environment.NewLine + "    -Given enough historical information to meet the required number of years" + Environment.NewLine + "    -Viewed the GDPR policy (1st page) and signed it off" + Environment.NewLine + "    -Have answered truthfully to the best of your knowledge" + Environment.NewLine + Environment.NewLine + "Failure to meet any of the above requirements will result in applications being rejected/terminated.";
            // Update mode applies when an existing staff member or an inspected staff record is
            // being edited. This test differs from the one after submission, which checks StaffID
            // or UserID instead.
            if (Helpers.Settings.StaffID != 0 || Helpers.Settings.InspectStaffID != 0)
            {
                // Hiding the navigation bar, together with OnBackButtonPressed returning true,
                // leaves this page's own button as the way forward.
                NavigationPage.SetHasNavigationBar(this, false);
                FinishApplicationBanner.Text = "Save Updated Info";
                FinishApplicationLabel.Text = "Please ensure you have done the following before updating your information: " + Environment.NewLine + "    -Completed all questions with a * next to the name" + Environment.NewLine + "    -Given the required number of references" + Environment.NewLine + "    -Given enough historical information to meet the required number of years" + Environment.NewLine + "    -Viewed the GDPR policy (1st page) and signed it off" + Environment.NewLine + "    -Have answered truthfully to the best of your knowledge" + Environment.NewLine + Environment.NewLine + "Failure to meet any of the above requirements will result in updates being rejected.";
                FinishApplicationButton.Text = "Update Information";
            }

        }

        /// <summary>
        /// Submits everything in a fixed order, because the registration must succeed first. For a
        /// new applicant it also supplies the StaffID that all later uploads need. The address,
        /// employment, personal-reference and question uploads each sit in their own try block, so
        /// an exception in one section ends only that section. Each section records a failure flag
        /// that feeds the final message.
        /// </summary>
        private async void FinishApplicationButton_ClickedAsync(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("FinishApplicationButton_ClickedAsync, FinishApplicationPage");
            }
            catch { }
            // The loading dialog is hidden before each alert and again after the outer catch, so
            // it does not stay on screen over an alert.
            var loading = UserDialogs.Instance.Loading("Submitting Application Form");
            try
            {
                Boolean PersonalRefSuccess = true;
                Boolean EmploymentHistSuccess = true;
                Boolean AddressHistSuccess = true;
                Boolean QuestionsSuccess = true;
                List<EmploymentReferences> sortedEmployment = new List<EmploymentReferences>();
                List<Address> sortedAddresses = new List<Address>();

                ApplicationDetails applicationDetails = new ApplicationDetails();
                ObservableCollection<EmploymentReferences> employmentReferences = new ObservableCollection<EmploymentReferences>();
                ObservableCollection<Address> addressReferences = new ObservableCollection<Address>();
                ObservableCollection<PersonalReferences> personalReferences = new ObservableCollection<PersonalReferences>();
                ObservableCollection<ApplicationQuestions> customQuestions = new ObservableCollection<ApplicationQuestions>();

                // When a key is missing, it is added and then immediately overwritten with the
                // empty local instance. This lets the cast below succeed and lets the upload loops
                // run over empty collections without a null check.
                if (!Application.Current.Properties.ContainsKey("ApplicationDetails"))
                {
                    Application.Current.Properties.Add("ApplicationDetails", new ObservableCollection<ApplicationDetails>());
                    Application.Current.Properties["ApplicationDetails"] = applicationDetails;
                }

                // From here on, applicationDetails is the stored object itself, so the bank fields
                // cleared after a successful registration are cleared in the stored copy too.
                applicationDetails = (ApplicationDetails)Application.Current.Properties["ApplicationDetails"];

                if (!Application.Current.Properties.ContainsKey("EmploymentReferences"))
                {
                    Application.Current.Properties.Add("EmploymentReferences", new ObservableCollection<EmploymentReferences>());
                    Application.Current.Properties["EmploymentReferences"] = employmentReferences;
                }

                employmentReferences = (ObservableCollection<EmploymentReferences>)Application.Current.Properties["EmploymentReferences"];

                if (!Application.Current.Properties.ContainsKey("AddressHistory"))
                {
                    Application.Current.Properties.Add("AddressHistory", new ObservableCollection<Address>());
                    Application.Current.Properties["AddressHistory"] = addressReferences;
                }

                addressReferences = (ObservableCollection<Address>)Application.Current.Properties["AddressHistory"];

                if (!Application.Current.Properties.ContainsKey("PersonalReferences"))
                {
                    Application.Current.Properties.Add("PersonalReferences", new ObservableCollection<PersonalReferences>());
                    Application.Current.Properties["PersonalReferences"] = personalReferences;
                }

                personalReferences = (ObservableCollection<PersonalReferences>)Application.Current.Properties["PersonalReferences"];

                if (!Application.Current.Properties.ContainsKey("CustomQuestions"))
                {
                    Application.Current.Properties.Add("CustomQuestions", new ObservableCollection<ApplicationQuestions>());
                    Application.Current.Properties["CustomQuestions"] = customQuestions;
                }

                customQuestions = (ObservableCollection<ApplicationQuestions>)Application.Current.Properties["CustomQuestions"];

                if (employmentReferences.Count != 0) //need at least 1
                {
                    //this is where we get the earliest employment date user selected
                    sortedEmployment = employmentReferences.OrderBy(x => x.EmployedSince).ToList();
                    // Sorting is by start date only, so EarliestEmployment is the earliest start
                    // date.
                    EarliestEmployment = sortedEmployment.First().EmployedSince;
                    // LatestEmployment is the end date of the entry that started last, not the
                    // largest end date. For example, with A from 2010 to 2016 and B from 2012 to
                    // 2014, the sorted order is A, B and LatestEmployment is 2014.
                    LatestEmployment = sortedEmployment.Last().EmployedTo;
                }

                if (addressReferences.Count != 0)
                {
                    // Same rule as for employment: the earliest AddressSince, and the AddressTo of
                    // the address that started last.
                    sortedAddresses = addressReferences.OrderBy(x => x.AddressSince).ToList();
                    EarliestAddress = sortedAddresses.First().AddressSince;
                    LatestAddress = sortedAddresses.Last().AddressTo;
                }

                // Request body for the Registration endpoint. It is built from the stored details,
                // company settings and device information, then serialised to JSON as one object.
                Utils.Application applicationFormData = new Utils.Application();//instantiates new class to hold all the data from the application process.
                applicationFormData.CoID = Helpers.Settings.CoID;
                applicationFormData.CoDB = Helpers.Settings.CoDB;
                // InspectStaffID wins over StaffID when both are set. When both are 0, ID is left
                // unset and the server receives a new application.
                if (Helpers.Settings.InspectStaffID != 0)
                {
                    applicationFormData.ID = Helpers.Settings.InspectStaffID;
                    StaffID = Helpers.Settings.InspectStaffID;
                }
                else if (Helpers.Settings.StaffID != 0)
                {
                    applicationFormData.ID = Helpers.Settings.StaffID;
                    StaffID = Helpers.Settings.StaffID;
                }
                applicationFormData.FirstName = applicationDetails.Forename;
                applicationFormData.LastName = applicationDetails.Surname;
                applicationFormData.Middlename = applicationDetails.Middlename;
                applicationFormData.Postcode = applicationDetails.Postcode;
                // DOB and SIAExpiry are sent only when they were actually chosen; a default
                // DateTime leaves the request field unset. DateMovedToCurrentAddress below has no
                // such check and is always formatted.
                if (applicationDetails.DOB != default(DateTime))
                    applicationFormData.DOB = applicationDetails.DOB.ToString("yyyy-MM-dd HH:mm:ss");
                applicationFormData.SIANO = applicationDetails.SIANo;
                if (applicationDetails.SIAExpiry != default(DateTime))
                    applicationFormData.SIAExpiry = applicationDetails.SIAExpiry.ToString("yyyy-MM-dd HH:mm:ss");
                applicationFormData.NINO = applicationDetails.NINo;
                applicationFormData.CanDrive = applicationDetails.LegallyEntitleToDrive;
                applicationFormData.MobileNo = applicationDetails.MobNo;
                applicationFormData.HomeNo = applicationDetails.HomeNo;
                applicationFormData.Email = applicationDetails.EmailAddress;
                applicationFormData.Nationality = applicationDetails.Nationality;
                applicationFormData.NextOfKin = applicationDetails.NoK;
                applicationFormData.NextofKinContact = applicationDetails.NoKNo;
                applicationFormData.BankName = applicationDetails.BankName;
                applicationFormData.BankAccountName = applicationDetails.AccountHoldersName;
                applicationFormData.BankSortcode = applicationDetails.SortCode;
                applicationFormData.BankAccountNumber = applicationDetails.AccountNo;
                // NINo fills both NINO and NICode, and HouseNameNo fills both House_Name and
                // House_No further down.
                applicationFormData.NICode = applicationDetails.NINo;
                // Only the exact string "Male" maps to 1. Any other value, including null or
                // different casing, is sent as 0.
                if (applicationDetails.Sex == "Male")
                    applicationFormData.Gender = 1;
                else applicationFormData.Gender = 0;
                applicationFormData.MaritalStatus = applicationDetails.MaritalStatus;
                applicationFormData.DateMovedToCurrentAddress = applicationDetails.AddressSince.ToString("yyyy-MM-dd HH:mm:ss");
                applicationFormData.AccountRollNumber = applicationDetails.RollNo;
                applicationFormData.StaffPhoto = applicationDetails.StaffPhoto;
                applicationFormData.UTRNo = applicationDetails.UTRNo;
                applicationFormData.House_Name = applicationDetails.HouseNameNo;
                applicationFormData.House_No = applicationDetails.HouseNameNo;
                applicationFormData.Street_1 = applicationDetails.AddressLineOne;
                applicationFormData.Street_2 = applicationDetails.AddressLineTwo;
                applicationFormData.District = applicationDetails.District;
                applicationFormData.Post_Town = applicationDetails.Town;
                applicationFormData.County = applicationDetails.County;
                applicationFormData.Country = applicationDetails.Country;
                applicationFormData.Browser = Helpers.Settings.Browser;
                applicationFormData.OS = Helpers.Settings.OS;
                applicationFormData.IPAddress = Helpers.Settings.IPAddress;

                // ApplicationProfile is the JSON array that LoadApplicationData stores, holding
                // the "Editable" profile wrapped alone. Unparsable text here throws into the outer
                // catch, which audits the error without showing an alert.
                JArray appProfile = JArray.Parse(Helpers.Settings.ApplicationProfile);
                foreach (JObject profobj in appProfile.Children<JObject>())
                {
                    ApplicationProfile profile = profobj.ToObject<ApplicationProfile>();
                    // Each profile overwrites the previous one, so with several entries the last
                    // profile's ID is sent.
                    applicationFormData.ApplicationProfile = profile.ID;
                }

                // These staff-only fields are copied back only in update mode, so an existing
                // record keeps its office-side values. For a new applicant they stay unset.
                if (Helpers.Settings.InspectStaffID != 0 || Helpers.Settings.StaffID != 0)
                {
                    // Convert.ToInt32 and Convert.ToInt64 turn a null string into 0. Text that is
                    // not a number throws and aborts the whole submission through the outer catch.
                    applicationFormData.Usercreated = Convert.ToInt32(applicationDetails.UserCreated);
                    applicationFormData.BankAddress = applicationDetails.BankAddress;
                    applicationFormData.AreaManager = Convert.ToInt32(applicationDetails.AreaManager);
                    applicationFormData.SageEmpID = applicationDetails.SageEmpID;
                    applicationFormData.TaxCode = applicationDetails.TaxCode;
                    applicationFormData.Tags = applicationDetails.Tags;
                    applicationFormData.PAYE = applicationDetails.PAYE;
                    applicationFormData.SubcontractorID = Convert.ToInt64(applicationDetails.SubcontractorID);
                    applicationFormData.Workbase = applicationDetails.WorkBase;
                    applicationFormData.SelfEmployed = applicationDetails.SelfEmployed;
                }
                // Signature captured when the GDPR statement was signed off on the first page.
                applicationFormData.GDPRsignature = applicationDetails.Signature;
                // The history ranges are added only when the lists are non-empty, mirroring the
                // guards that computed them.
                if (addressReferences.Count != 0)
                {
                    applicationFormData.AddressOldest = EarliestAddress.ToString("yyyy-MM-dd HH:mm:ss");
                    applicationFormData.AddressNewest = LatestAddress.ToString("yyyy-MM-dd HH:mm:ss");
                }
                if (employmentReferences.Count != 0)
                {
                    applicationFormData.EmploymentOldest = EarliestEmployment.ToString("yyyy-MM-dd HH:mm:ss");
                    applicationFormData.EmploymentNewest = LatestEmployment.ToString("yyyy-MM-dd HH:mm:ss");
                }
                string request = JsonConvert.SerializeObject(applicationFormData);
                // This is the only call whose failure stops the process. Every later upload
                // depends on it having succeeded.
                HttpResponseMessage CompanySignUpResponse = await LetsGetData.PostData("https://portal.example/app/Application/Registration", request);



                // The body is read before the status check, so a failure body is also available.
                // Reading it blocks on .Result.
                string json = CompanySignUpResponse.Content.ReadAsStringAsync().Result;
                if (CompanySignUpResponse.IsSuccessStatusCode)
                {

                    var ResponseString = "";
                    // On success, the body is expected to be a JSON array of response objects.
                    JArray appJson = JArray.Parse(json);
                    foreach (JObject profobj in appJson.Children<JObject>())
                    {
                        ApplicationResponse profile = profobj.ToObject<ApplicationResponse>();
                        // Only a new applicant takes the staff ID from the response. In update
                        // mode, the ID chosen from the settings above is kept.
                        if (Helpers.Settings.InspectStaffID == 0 && Helpers.Settings.StaffID == 0)
                        {
                            StaffID = Convert.ToInt64(profile.staffID);
                        }
                        
                        // With several response objects, the notes of the last one win. A
                        // non-empty note means the server rejected the application even though the
                        // HTTP status was a success.
                        ResponseString = profile.notes;
                    }
                    // Returning here skips all follow-up uploads and leaves the stored bank
                    // details untouched.
                    if (ResponseString != "")
                    {
                        loading.Hide();
                        await DisplayAlert("Application Failed", ResponseString, "Ok");
                        return;
                    }

                    // After a successful registration, the bank details are removed from the
                    // locally stored copy and the change is written to persistent storage at once.
                    applicationDetails.BankName = null;
                    applicationDetails.AccountHoldersName = null;
                    applicationDetails.SortCode = null;
                    applicationDetails.AccountNo = null;
                    Application.Current.Properties["ApplicationDetails"] = applicationDetails;
                    await Application.Current.SavePropertiesAsync();


                    // DataDump holds the last serialised request of the running section, so the
                    // catch blocks can audit the item that was in flight. The same addressRequest
                    // variable is reused for every section.
                    string DataDump = "";
                    string addressRequest;
                    // An exception anywhere in this loop ends the address section, so the
                    // remaining addresses are not sent. The employment, personal and question
                    // sections still run.
                    try
                    {
                        if (addressReferences.Count > 0)
                        {
                            foreach (Address addressItem in addressReferences)
                            {
                                // Each history entry is copied into a fresh object carrying CoDB
                                // and the resolved StaffID. Its ToDelete flag is sent as Deleted,
                                // so entries the user removed are still posted for deletion rather
                                // than skipped.
                                Address addressObject = new Address
                                {
                                    CoDB = Helpers.Settings.CoDB,
                                    ID = addressItem.ID,
                                    StaffID = StaffID,
                                    HouseNameNo = addressItem.HouseNameNo,
                                    AddressLineOne = addressItem.AddressLineOne,
                                    AddressLineTwo = addressItem.AddressLineTwo,
                                    Town = addressItem.Town,
                                    Postcode = addressItem.Postcode,
                                    District = addressItem.District,
                                    County = addressItem.County,
                                    Country = addressItem.Country,
                                    AddressSince = addressItem.AddressSince,
                                    AddressTo = addressItem.AddressTo,
                                    ResidenceType = addressItem.ResidenceType,
                                    ResidenceIndex = addressItem.ResidenceIndex,
                                    Deleted = addressItem.ToDelete,
                                };

                                addressRequest = JsonConvert.SerializeObject(addressObject);
                                DataDump = addressRequest;
                                // Posted one address at a time. The response body is read but not
                                // used; only the status code counts.
                                HttpResponseMessage CompanySignUpResponse2 = await LetsGetData.PostData("https://portal.example/app/Application/AddressHistory", addressRequest);
                                string json2 = CompanySignUpResponse2.Content.ReadAsStringAsync().Result;
                                // A non-success status marks the section as failed and is audited
                                // with the request body, but the loop carries on with the next
                                // address.
                                if (!CompanySignUpResponse2.IsSuccessStatusCode)
                                {
                                    AddressHistSuccess = false;
                                    string auditMessage = "There was an error whilst uploading an Address for StaffID " + StaffID + " (FinishApplictionPage): " + addressRequest;
                                    new Audit().AuditLog(auditMessage);
                                }

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reached on an exception rather than a bad status. The audit adds the
                        // exception to the last request built.
                        AddressHistSuccess = false;
                        string auditMessage = "There was an error whilst uploading an Address for StaffID " + StaffID + " (FinishApplictionPage): " + DataDump + ", Error: " + ex;
                        new Audit().AuditLog(auditMessage);
                    }

                    // Employment references follow the same per-item post, audit and continue
                    // pattern as addresses.
                    try
                    {
                        if (employmentReferences.Count > 0)
                        {
                            foreach (EmploymentReferences workHistItem in employmentReferences)
                            {
                                // ReferenceType 1 marks this as an employment reference; personal
                                // references use 0. ToDelete is sent both as Deleted and as
                                // ToDelete.
                                EmploymentReferences workHistObject = new EmploymentReferences
                                {
                                    CoDB = Helpers.Settings.CoDB,
                                    ID = workHistItem.ID,
                                    StaffID = StaffID,
                                    Deleted = workHistItem.ToDelete,

                                    ReferenceType = 1,
                                    HouseNameNo = workHistItem.HouseNameNo,
                                    AddressLineOne = workHistItem.AddressLineOne,
                                    AddressLineTwo = workHistItem.AddressLineTwo,
                                    Town = workHistItem.Town,
                                    Postcode = workHistItem.Postcode,
                                    County = workHistItem.County,
                                    Country = workHistItem.Country,
                                    EmploymentStatus = workHistItem.EmploymentStatus,
                                    EmploymentStatusIndex = workHistItem.EmploymentStatusIndex,
                                    EmployedSince = workHistItem.EmployedSince,
                                    EmployedTo = workHistItem.EmployedTo,
                                    Status = workHistItem.Status,
                                    StatusIndex = workHistItem.StatusIndex,
                                    CurrentlyEmployedHere = workHistItem.CurrentlyEmployedHere,
                                    CompanyName = workHistItem.CompanyName,
                                    ReferenceForename = workHistItem.ReferenceForename,
                                    ReferenceSurname = workHistItem.ReferenceSurname,
                                    EmailAddress = workHistItem.EmailAddress,
                                    PhoneNo = workHistItem.PhoneNo,
                                    WageFrequency = workHistItem.WageFrequency,
                                    WageFrequencyIndex = workHistItem.WageFrequencyIndex,
                                    EmploymentType = workHistItem.EmploymentType,
                                    EmploymentTypeIndex = workHistItem.EmploymentTypeIndex,
                                    RolesAndResponsibilities = workHistItem.RolesAndResponsibilities,
                                    JobTitle = workHistItem.JobTitle,
                                    FinalWage = workHistItem.FinalWage,
                                    ToDelete = workHistItem.ToDelete
                                };

                                addressRequest = JsonConvert.SerializeObject(workHistObject);
                                DataDump = addressRequest;
                                // Posted to the WorkHistory endpoint with the same StaffID as the
                                // addresses.
                                HttpResponseMessage CompanySignUpResponse2 = await LetsGetData.PostData("https://portal.example/app/Application/WorkHistory", addressRequest);
                                string json2 = CompanySignUpResponse2.Content.ReadAsStringAsync().Result;
                                if (!CompanySignUpResponse2.IsSuccessStatusCode)
                                {
                                    // Clears EmploymentHistSuccess only; the other sections' flags
                                    // are unaffected.
                                    EmploymentHistSuccess = false;
                                    string auditMessage = "There was an error whilst uploading a work reference for StaffID " + StaffID + " (FinishApplictionPage): " + addressRequest;
                                    new Audit().AuditLog(auditMessage);
                                }

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        EmploymentHistSuccess = false;
                        string auditMessage = "There was an error whilst uploading a work reference for StaffID " + StaffID+ " (FinishApplictionPage): " + DataDump + ", Error: " + ex;
                        new Audit().AuditLog(auditMessage);
                    }

                    try
                    {
                        // Personal references follow the same per-item post, audit and continue
                        // pattern, with ReferenceType 0.
                        if (personalReferences.Count > 0)
                        {
                            foreach (PersonalReferences personalItem in personalReferences)
                            {
                                PersonalReferences personalObject = new PersonalReferences
                                {
                                    CoDB = Helpers.Settings.CoDB,
                                    ID = personalItem.ID,
                                    StaffID = StaffID,
                                    ReferenceType = 0,
                                    Deleted = personalItem.ToDelete,

                                    HouseNameNo = personalItem.HouseNameNo,
                                    AddressLineOne = personalItem.AddressLineOne,
                                    AddressLineTwo = personalItem.AddressLineTwo,
                                    Town = personalItem.Town,
                                    Postcode = personalItem.Postcode,
                                    District = personalItem.District,
                                    County = personalItem.County,
                                    Country = personalItem.Country,
                                    PersonalRelationship = personalItem.PersonalRelationship,
                                    PersonalRelationshipIndex = personalItem.PersonalRelationshipIndex,
                                    KnownSince = personalItem.KnownSince,
                                    ReferenceForename = personalItem.ReferenceForename,
                                    ReferenceSurname = personalItem.ReferenceSurname,
                                    EmailAddress = personalItem.EmailAddress,
                                    PhoneNo = personalItem.PhoneNo,
                                    ToDelete = personalItem.ToDelete
                                };

                                addressRequest = JsonConvert.SerializeObject(personalObject);
                                DataDump = addressRequest;
                                // Posted to the PersonalRefs endpoint, one reference per request.
                                HttpResponseMessage CompanySignUpResponse2 = await LetsGetData.PostData("https://portal.example/app/Application/PersonalRefs", addressRequest);
                                string json2 = CompanySignUpResponse2.Content.ReadAsStringAsync().Result;
                                if (!CompanySignUpResponse2.IsSuccessStatusCode)
                                {
                                    PersonalRefSuccess = false;
                                    string auditMessage = "There was an error whilst uploading a personal reference for StaffID " + StaffID + " (FinishApplictionPage): " + addressRequest;
                                    new Audit().AuditLog(auditMessage);
                                }

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        string auditMessage = "There was an error whilst uploading a personal reference for StaffID " + StaffID + " (FinishApplictionPage): " + DataDump + ", Error: " + ex;
                        new Audit().AuditLog(auditMessage);
                        // Whether the failure is a bad status or an exception, PersonalRefSuccess
                        // ends up false.
                        PersonalRefSuccess = false;
                    }

                    try
                    {
                        // Custom question answers are the last upload section.
                        if (customQuestions.Count > 0)
                        {
                            foreach (ApplicationQuestions customQuestion in customQuestions)
                            {
                                // Unanswered questions, whether null or empty, are not posted at
                                // all, so they can neither fail nor set QuestionsSuccess to false.
                                if (customQuestion.Answer != null && customQuestion.Answer != "")
                                {
                                    ApplicationQuestionsMini customItem = new ApplicationQuestionsMini();
                                    customItem.CoDB = Helpers.Settings.CoDB; //this has to match the CoDB in the settings file. 
                                    customItem.ID = customQuestion.ID;
                                    customItem.StaffID = StaffID;
                                    // Only the answer, its ID and TypeOfField are sent, wrapped in
                                    // the smaller ApplicationQuestionsMini shape.
                                    customItem.Answer = customQuestion.Answer.ToString();
                                    customItem.TypeOfField = customQuestion.TypeOfField;
                                    addressRequest = JsonConvert.SerializeObject(customItem);
                                    DataDump = addressRequest;
                                    HttpResponseMessage CompanySignUpResponse1 = await LetsGetData.PostData("https://portal.example/app/Application/CustomQuestionAnswers/", addressRequest);
                                    string json3 = CompanySignUpResponse1.Content.ReadAsStringAsync().Result;
                                    if (!CompanySignUpResponse1.IsSuccessStatusCode)
                                    {
                                        QuestionsSuccess = false;
                                        string auditMessage = "There was an error whilst uploading a personal reference for StaffID " + StaffID + " (FinishApplictionPage): " + addressRequest;
                                        new Audit().AuditLog(auditMessage);
                                    }
                                }

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The audit texts in this section reuse the personal-reference wording,
                        // but the flag set is QuestionsSuccess.
                        QuestionsSuccess = false;
                        string auditMessage = "There was an error whilst uploading a personal reference for StaffID " + StaffID + " (FinishApplictionPage): " + DataDump + ", Error: " + ex;
                        new Audit().AuditLog(auditMessage);
                    }



                    // Each section ran regardless of the others' results. The four flags now
                    // decide which sentences are added to the final alert.
                    loading.Hide();
                    // Stays empty when all sections succeeded, so the alerts below read, for
                    // example, "Your details have been updated" with nothing appended.
                    string ErrorString = "";
                    if (!AddressHistSuccess && ErrorString == "")
                    {
                        ErrorString = " with the following errors: Address history failed to upload successfully, check your address history when you log in.";
                    }
                    if (!EmploymentHistSuccess)
                    {
                        if (ErrorString == "")
                        {
                            ErrorString = " with the following errors: Employment references failed to upload successfully, check your employment references when you log in.";
                        }
                        else
                        {
                            // Before a later failure is appended, every '.' already in the message
                            // becomes '-'. For example, with address and employment failures the
                            // text reads "...check your address history when you log in-
                            // Employment references failed...", and only the final sentence keeps
                            // its full stop.
                            ErrorString = ErrorString.Replace('.', '-') + " Employment references failed to upload successfully, check your employment references when you log in.";
                        }
                    }
                    if (!PersonalRefSuccess)
                    {
                        if (ErrorString == "")
                        {
                            ErrorString = " with the following errors: Personal references failed to upload successfully, check your personal references when you log in.";
                        }
                        else
                        {
                            ErrorString = ErrorString.Replace('.', '-') + " Personal references failed to upload successfully, check your personal references when you log in.";
                        }
                    }
                    // Same joining rule for the custom-question failure, which is always appended
                    // last.
                    if (!QuestionsSuccess)
                    {
                        if (ErrorString == "")
                        {
                            ErrorString = " with the following errors: Additional questions failed to upload successfully, check your answers when you log in.";
                        }
                        else
                        {
                            ErrorString = ErrorString.Replace('.', '-') + " Additional questions failed to upload successfully, check your answers when you log in.";
                        }
                    }
                    // Persists Properties again, after the follow-up uploads have run.
                    await Application.Current.SavePropertiesAsync();
                    // Staff path: either a staff member or an office user is logged in. An
                    // inspected record with StaffID and UserID both 0 falls into the applicant
                    // branch below.
                    if (Helpers.Settings.StaffID != 0 || Helpers.Settings.UserID != 0) //software being submitted by staff
                    {
                        //reload app data from here 
                        await DisplayAlert("Details Updated", "Your details have been updated" + ErrorString, "Ok");
                        // The data is refreshed before navigating, so the main menu opens with the
                        // profile, questions and lookup lists that LoadApplicationData stores in
                        // Helpers.Settings.
                        var load = UserDialogs.Instance.Loading("Refreshing Data");
                        await LoadApplicationData();
                        load.Hide();
                        // An area manager inspecting a staff record, or an office user, ends the
                        // inspection by clearing InspectStaffID and goes to menu page 12. Everyone
                        // else goes to page 1.
                        if ((Helpers.Settings.InspectStaffID != 0 && Helpers.Settings.AreaManager) || Helpers.Settings.UserID != 0)
                        {
                            Helpers.Settings.InspectStaffID = 0;
                            Helpers.Settings.IsApplicationPage = false;
                            Helpers.Settings.PageNavigation = 12;
                            Application.Current.MainPage = new MainMenu();
                        }
                        else
                        {
                            Helpers.Settings.IsApplicationPage = false;
                            Helpers.Settings.PageNavigation = 1;
                            Application.Current.MainPage = new MainMenu();
                        }
                    }
                    else
                    {
                        // Applicant path: the application flow is marked finished, and the closing
                        // alert carries any section errors before the log-in page replaces the
                        // whole navigation stack.
                        Helpers.Settings.IsApplicationPage = false;
                        await DisplayAlert("Application Completed", "Your application has completed" + ErrorString + " You will received a message soon containing your details. Please log in using the details sent to you to finish any additional steps. You will now be redirected to the log in page.", "Ok");
                        Application.Current.MainPage = new NavigationPage(new LogIn());
                    }
                }
                else
                {
                    loading.Hide();
                    // A non-success registration is audited using the response message's text
                    // form, which holds the status line and headers. The applicant sees only a
                    // generic alert.
                    string auditMessage = "There was an error whilst finishing the application (FinishApplictionPage): " + CompanySignUpResponse;
                    new Audit().AuditLog(auditMessage);

                    await DisplayAlert("Application Failed", "There was a technical issue during your application. Please contact support for further help.", "Ok");
                }
                loading.Hide();
            }
            catch (Exception ex)
            {
                // Exceptions from parsing, conversions, the registration call or navigation end up
                // here. They are only audited, and no alert is shown.
                loading.Hide();
                string auditMessage = "There was an error whilst finishing the application (FinishApplictionPage): " + ex.Message;
                new Audit().AuditLog(auditMessage);
            }
            loading.Hide();
        }

        /// <summary>
        /// Refreshes the application settings for the current CoDB. It runs four independent
        /// fetches, each in its own try block so one failure does not stop the rest. Results go
        /// straight into Helpers.Settings, and the stored ApplicationProfile is the value the
        /// submit handler parses on the next submission.
        /// </summary>
        public async Task LoadApplicationData()//void is for buttons.
        {

            // Crashlytics breadcrumb only; failures are ignored.
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("LoadApplicationData, MainMenu");
            }
            catch { }

            //getting app profile
            try
            {
                //we want the app profile

                HttpResponseMessage response = await LetsGetData.GetData("https://portal.example/app/Application/GetApplicationProfileApp2020/" + Helpers.Settings.CoDB + "/Ignore");
                string json = response.Content.ReadAsStringAsync().Result;

                if (response.IsSuccessStatusCode)
                {

                    // The profile endpoint returns a JSON array. Any exception while handling it,
                    // including inside the GDPR downloads outside their own try blocks, silently
                    // ends this whole step.
                    JArray jsonStuff = JArray.Parse(json);


                    foreach (JObject profobj in jsonStuff.Children<JObject>())
                    {
                        ApplicationProfile profile = profobj.ToObject<ApplicationProfile>();
                        // Both links are reset for every profile, so after the loop they reflect
                        // the last profile processed.
                        Helpers.Settings.WebsiteLink = "";
                        Helpers.Settings.PDFLink = "";
                        // Three cases are handled. A GDPRRaw ending in a PDF path downloads that
                        // file. A single-token gdprstatement stores GDPRRaw as a website link and
                        // downloads the default policy. An empty GDPRRaw falls back to the default
                        // below. A non-PDF GDPRRaw whose gdprstatement contains a space sets
                        // neither a link nor a file.
                        if (profile.GDPRRaw != null && profile.GDPRRaw != "")
                        {
                            if (profile.GDPRRaw.Contains(".pdf"))
                            {
                                //custom gdpr pdf
                                byte[] file = await LetsGetData.GetByteArray(profile.GDPRRaw);
                                // A custom PDF is saved under the fixed name
                                // ApplicationGDPRStatement, where the GDPR page can load it.
                                DependencyService.Get<ISaveAndLoad>().Save("ApplicationGDPRStatement", file);
                            }
                            else if (!profile.gdprstatement.Contains(" ") && profile.gdprstatement != "")
                            {
                                //custom gdpr website link
                                Helpers.Settings.WebsiteLink = profile.GDPRRaw;
                                // The default policy PDF is also saved alongside a custom website
                                // link. A download failure is ignored and the link is kept.
                                try
                                {
                                    byte[] file = await LetsGetData.GetByteArray("https://files.example/UploadedFile/PrivacyStatement/GDPRPrivacyPolicy.pdf");
                                    DependencyService.Get<ISaveAndLoad>().SaveC247GDPR("GDPRPrivacyPolicy.pdf", file);
                                }
                                catch { }
                            }
                        }
                        else
                        {
                            //default
                            Helpers.Settings.WebsiteLink = profile.GDPRRaw;
                            // No custom statement is available, so WebsiteLink receives the empty
                            // or null GDPRRaw and the default policy PDF is saved instead.
                            try
                            {
                                byte[] file = await LetsGetData.GetByteArray("https://files.example/UploadedFile/PrivacyStatement/GDPRPrivacyPolicy.pdf");
                                DependencyService.Get<ISaveAndLoad>().SaveC247GDPR("GDPRPrivacyPolicy.pdf", file);
                            }
                            catch { }
                        }

                        // Only the profile named "Editable" is kept. It is wrapped alone in a new
                        // array, so the submit handler's loop finds exactly this one profile. If
                        // several are named "Editable", the last one overwrites the others.
                        if (profile.ProfileName == "Editable")
                        {
                            JArray arr = new JArray();
                            ((JArray)arr).Add(profobj);
                            Helpers.Settings.ApplicationProfile = ((object)arr).ToString();
                        }

                    }


                }

            }
            catch { }

            // Questions are fetched for Helpers.Settings.StaffID, not InspectStaffID, and stored
            // as the raw JSON text. On a non-success status, the previous value is kept.
            try
            {
                //we want the app questions
                HttpResponseMessage response2 = await LetsGetData.GetData("https://portal.example/app/Application/GetApplicationQuestionsApp/" + Helpers.Settings.CoDB + "/" + Helpers.Settings.StaffID);
                string json2 = response2.Content.ReadAsStringAsync().Result;
                if (response2.IsSuccessStatusCode)
                {
                    Helpers.Settings.ApplicationQuestions = json2;
                }
            }
            catch { }

            // Counties and countries are stored as raw response text and only on success. Unlike
            // the profile and question steps, exceptions here are audited.
            try
            {
                //GetCounties
                HttpResponseMessage countiesresponse = await LetsGetData.GetData("https://portal.example/app/staff/Counties/" + Helpers.Settings.CoDB);
                string counties = await countiesresponse.Content.ReadAsStringAsync();
                if (countiesresponse.IsSuccessStatusCode)
                {
                    Helpers.Settings.Counties = counties;
                }
            }
            catch (Exception ex)
            {
                // The audit text names Login as the source, though this copy of the fetch runs
                // from this page.
                string auditMessage = "There was a critical error whilst gathering Counties (Login): " + ex.Message;
                new Audit().AuditLog(auditMessage);
            }

            // Same fetch-and-store pattern as counties, for the country list.
            try
            {
                //GetCountries
                HttpResponseMessage countiesresponse = await LetsGetData.GetData("https://portal.example/app/staff/Countries/" + Helpers.Settings.CoDB);
                string counties = await countiesresponse.Content.ReadAsStringAsync();
                if (countiesresponse.IsSuccessStatusCode)
                {
                    Helpers.Settings.Countries = counties;
                }
            }
            catch (Exception ex)
            {
                string auditMessage = "There was a critical error whilst gathering Countries (Login): " + ex.Message;
                new Audit().AuditLog(auditMessage);
            }
        }

        /// <summary>
        /// Consumes the hardware back button so the user cannot leave this page by going back,
        /// which is also why update mode hides the navigation bar.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnBackButtonPressed, FinishApplication");
            }
            catch { }
            // Returning true marks the back press as handled, so the platform does no navigation
            // of its own.
            return true;
        }
    }
}
