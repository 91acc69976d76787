/*
 * Declares the data shapes the app moves as JSON through Newtonsoft.Json, each one a public class
 * nested in Utils. Apart from ListItems, whose constructors fill a row from separate values, every
 * nested type has only auto-properties, so unset members keep language defaults: null strings,
 * lists and arrays, zero numbers, false flags and DateTime.MinValue. Xamarin.Forms Color members
 * carry JsonIgnore, so they never go into or come out of JSON, and Xamarin.Forms.Maps supplies the
 * map types used in Pins. Property names are the JSON keys, so renaming or recasing one changes
 * what is written. The same concept often has different types across classes (StaffID is int, long
 * or double), so copying values between classes needs explicit conversion.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms.Maps;

using Xamarin.Forms;
using ZALTALIA.Core;


namespace ZALTALIA.Core

{
    /// <summary>
    /// Serves only as an enclosing scope. Every model is a public nested class, so other code names
    /// them as Utils.Absences, Utils.ListItems and so on without ever creating a Utils instance.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Sets no state, and none of the nested types depends on a Utils object, so this
        /// constructor has no effect on how they are built or serialized.
        /// </summary>
        public Utils()
        {
        }
        /// <summary>
        /// One absence record. AbsentFrom, AbsentTo, AuthorisedDate and DateCreated are strings, so
        /// Newtonsoft.Json copies whatever text arrives and nothing here parses or checks a date
        /// format; any date arithmetic needs an explicit parse first.
        /// </summary>
        public class Absences
        {
			/// <summary>
			/// JsonIgnore makes Newtonsoft.Json skip this colour both when reading and when
			/// writing, so it keeps its default until device code assigns it and it never appears
			/// in the JSON.
			/// </summary>
			[Newtonsoft.Json.JsonIgnore] public Color AbsenceColour { get; set; }
			/// <summary>
			/// ID is an int while StaffID and the other numeric keys here are long; a JSON number
			/// above 2,147,483,647 fits the long members but cannot be stored in this one.
			/// </summary>
			public int ID { get; set; }
			public long StaffID { get; set; }
			public string AbsentFrom { get; set; }
			public string AbsentTo { get; set; }
			public long AuthorisedBy { get; set; }
			public string AuthorisedDate { get; set; }
			public long AuthNotified { get; set; }
			public long AuthStatus { get; set; }
			public string DateCreated { get; set; }
			public long AbsenceTypeID { get; set; }
			public string ImportedForPay { get; set; }
			public string AbsenceNotes { get; set; }
			public string AbsenceStatus { get; set; }
			public string AbsenceType { get; set; }
			/// <summary>
			/// A double, so a value such as 12.5 keeps its fraction; this code fixes no unit for
			/// it.
			/// </summary>
			public double AccruedHoliday { get; set; }

        }

        /// <summary>
        /// One address entry, with text fields paired with picker indexes (County with CountyIndex,
        /// Country with CountryIndex, ResidenceType with ResidenceIndex). Nothing in the class ties
        /// a pair together, so code that changes one side has to change the other as well or the
        /// two will disagree.
        /// </summary>
        public class Address
        {
			[Newtonsoft.Json.JsonIgnore] public Color BackgroundColour { get; set; }
			public string CoDB { get; set; }
			public long ID { get; set; }
			public long StaffID { get; set; }
			/// <summary>
			/// LocalID is separate from ID and the two are never linked here, so an entry can carry
			/// a LocalID while ID is still 0.
			/// </summary>
			public int LocalID { get; set; }
			public string HouseNameNo { get; set; }
			public string AddressLineOne { get; set; }
			public string AddressLineTwo { get; set; }
			public string Town { get; set; }
			public string Postcode { get; set; }
			public string District { get; set; }
			public string County { get; set; }
			public int CountyIndex { get; set; }
			public string Country { get; set; }
			public int CountryIndex { get; set; }
			/// <summary>
			/// AddressSince and AddressTo are non-nullable DateTime values. When the JSON omits
			/// them, or after a plain new Address(), they hold DateTime.MinValue rather than null,
			/// so code that needs to detect "no date" has to test against that value.
			/// </summary>
			public DateTime AddressSince { get; set; }
			public DateTime AddressTo { get; set; }
			public string ResidenceType { get; set; }
			public int ResidenceIndex { get; set; }
			/// <summary>
			/// Deleted, Verified and ToDelete are independent flags, all false by default, and
			/// nothing in this class derives one from another.
			/// </summary>
			public bool Deleted { get; set; }
			public bool Verified { get; set; }
			public bool ToDelete { get; set; }
        }

        /// <summary>
        /// Request body carrying a position as two doubles plus staff, site and method numbers.
        /// PinNo is text, so a leading zero, as in 0412, survives, whereas a numeric member would
        /// drop it.
        /// </summary>
        public class AdHocShift
        {
			public string CoDB { get; set; }
			public double Lat { get; set; }
			public double Long { get; set; }
			public string MobileNo { get; set; }
			public string PinNo { get; set; }
			public int StaffID { get; set; }
			public int SiteID { get; set; }
			/// <summary>
			/// A plain int; the values it may take are not defined in this code.
			/// </summary>
			public int Method { get; set; }
        }

        /// <summary>
        /// Notification entry that holds a DateTime for when it is to be posted and a separate
        /// string for when it was posted; neither is derived from the other here.
        /// </summary>
        public class Alert
        {
			[Newtonsoft.Json.JsonIgnore] public Color NotificationColour { get; set; }
			public DateTime DateTimeToPost { get; set; }
			public string DateTimePostedString { get; set; }
			public string Title { get; set; }
			public int Trigger { get; set; }
			public string AlertDescription { get; set; }
			public int ID { get; set; }
			public string Response { get; set; }
			/// <summary>
			/// Highlight is a plain flag set independently of NotificationColour; nothing in this
			/// class chooses the colour from it.
			/// </summary>
			public bool Highlight { get; set; }
        }

        /// <summary>
        /// Body naming a shift, a staff member, the acting user and a role as free text. The
        /// numeric keys are long except UserID, which is int.
        /// </summary>
        public class AllocatStaff
        {
			public string CoDB { get; set; }
			public long ShiftID { get; set; }
			public long StaffID { get; set; }
			public int UserID { get; set; }
			public string Role { get; set; }
        }

        /// <summary>
        /// Carries the altered and the original start and finish times, all as strings, so a
        /// receiver can compare them; no time format is imposed here. ActionLat and ActionLong are
        /// strings here but doubles in PhoneData, so values copied between the two classes need
        /// formatting or parsing.
        /// </summary>
        public class AlterShiftTimes
        {
			public string CoDB { get; set; }
			public long ShiftID { get; set; }
			public long StaffID { get; set; }
			public long VenueID { get; set; }
			public string AlteredShiftStart { get; set; }
			public string AlteredShiftFinish { get; set; }
			public string ShiftStart { get; set; }
			public string ShiftFinish { get; set; }
			public string VenueName { get; set; }
			/// <summary>
			/// BulkUpdate and NotifyConfirmed default to false, so a body built without setting
			/// them is sent with both false.
			/// </summary>
			public bool BulkUpdate { get; set; }
			public string BrowserVersion { get; set; }
			public string FullName { get; set; }
			public string ActionLat { get; set; }
			public string ActionLong { get; set; }
			public string Browser { get; set; }
			public string OS { get; set; }
			public string IPAddress { get; set; }
			public bool NotifyConfirmed { get; set; }
        }

        /// <summary>
        /// All four numbers are doubles, so Newtonsoft.Json writes a VenueID of 42 as 42.0.
        /// RangeFrom and RangeTo carry no unit in this code.
        /// </summary>
        public class AddShift
        {
			public string CoDB { get; set; }
			public double VenueID { get; set; }
			public double RotaVenueID { get; set; }
			public double RangeFrom { get; set; }
			public double RangeTo { get; set; }
        }

        /// <summary>
        /// The lower-case allowed is written to JSON under exactly that key; when reading,
        /// Newtonsoft.Json also matches it case-insensitively.
        /// </summary>
        public class Answers
        {
			public int allowed { get; set; }
			public string Answer { get; set; }
        }

        /// <summary>
        /// One answer to a question: a yes/no Response, the position as three doubles and a
        /// DateTime of receipt, which stays DateTime.MinValue unless it is set.
        /// </summary>
        public class AnsQuestions
        {
			public string CoDB { get; set; }
			public long StaffID { get; set; }
			public long CompanyID { get; set; }
			public long QuestionID { get; set; }
			public double Latitude { get; set; }
			public double Longitude { get; set; }
			public double Altitude { get; set; }
			public bool Response { get; set; }
			public DateTime DateTimeReceived { get; set; }
        }

        /// <summary>
        /// Shift row with three display colours that Newtonsoft.Json skips. Dates appear twice,
        /// since ShiftDateCode is a DateTime while ShiftDate, ShiftStart and the booked times are
        /// strings. Rates are kept both as float and as preformatted strings, and nothing here
        /// keeps the pairs in step.
        /// </summary>
        public class AnomalousShifts
        {
			[Newtonsoft.Json.JsonIgnore] public Color OnColour { get; set; }
			[Newtonsoft.Json.JsonIgnore] public Color OffColour { get; set; }
			[Newtonsoft.Json.JsonIgnore] public Color StaffNameColour { get; set; }
			public string CoDB { get; set; }
			public DateTime ShiftDateCode { get; set; }
			public long ShiftID { get; set; }
			public string AreaManager { get; set; }
			public string ShiftDate { get; set; }
			public string SiteName { get; set; }
			public string StaffName { get; set; }
			public string InternalID { get; set; }
			public string ShiftStart { get; set; }
			public string ShiftFinish { get; set; }
			public string BookedOnDateTime { get; set; }
			public string BookedOffDateTime { get; set; }
			public string Notes { get; set; }
			public string Status { get; set; }
			public string LocationName { get; set; }
			public string RoleName { get; set; }
			public long RoleID { get; set; }
			public long RotaRowID { get; set; }
			public long StaffID { get; set; }
			/// <summary>
			/// A float holds about seven significant digits: 12.34 survives, but 123456.78 is
			/// stored as 123456.78125. PayRateString is a separate text field and is not produced
			/// from this value here.
			/// </summary>
			public float PayRate { get; set; }
			public string PayRateString { get; set; }
			public float BillRate { get; set; }
			public string BillRateString { get; set; }
			public string StartFinish { get; set; }
			public long UserID { get; set; }
			public long SiteID { get; set; }
        }

        /// <summary>
        /// Flat applicant record. Gender and MaritalStatus are ints, CanDrive is a bool, and DOB
        /// and SIAExpiry are strings. The same names appear with other types in ApplicationDetails,
        /// HRDetails and StaffRecord, so copying between those classes needs explicit conversion.
        /// </summary>
        public class Application
        {
			public long CoID { get; set; }
			public string CoDB { get; set; }
			public long ID { get; set; }
			public string FirstName { get; set; }
			public string LastName { get; set; }
			/// <summary>
			/// Spelled Middlename, so it is written to JSON under that key, which differs in case
			/// from the MiddleName used by HRDetails and StaffRecord.
			/// </summary>
			public string Middlename { get; set; }
			public string Postcode { get; set; }
			public string DOB { get; set; }
			public string SIANO { get; set; }
			public string SIAExpiry { get; set; }
			public long Usercreated { get; set; }
			public string PAYE { get; set; }
			public long SubcontractorID { get; set; }
			public string NINO { get; set; }
			public bool CanDrive { get; set; }
			public string MobileNo { get; set; }
			public string HomeNo { get; set; }
			public string Email { get; set; }
			public string Nationality { get; set; }
			public string NextOfKin { get; set; }
			public string NextofKinContact { get; set; }
			public string BankName { get; set; }
			public string BankAddress { get; set; }
			public string BankAccountName { get; set; }
			public string BankSortcode { get; set; }
			public string BankAccountNumber { get; set; }
			public long AreaManager { get; set; }
			public string Workbase { get; set; }
			public long SageEmpID { get; set; }
			public string TaxCode { get; set; }
			public string NICode { get; set; }
			public int Gender { get; set; }
			public int MaritalStatus { get; set; }
			public string DateMovedToCurrentAddress { get; set; }
			public string AccountRollNumber { get; set; }
			public string StaffPhoto { get; set; }
			public string SelfEmployed { get; set; }
			public string UTRNo { get; set; }
			public string House_Name { get; set; }
			public string House_No { get; set; }
			public string Street_1 { get; set; }
			public string Street_2 { get; set; }
			public string District { get; set; }
			public string Post_Town { get; set; }
			public string County { get; set; }
			public string Country { get; set; }
			public string Tags { get; set; }
			public string Browser { get; set; }
			public string OS { get; set; }
			public string IPAddress { get; set; }
			public string PinNo { get; set; }
			/// <summary>
			/// A long here, while ApplicationProfile.ID is an int; a value above int range cannot
			/// be carried back into that class.
			/// </summary>
			public long ApplicationProfile { get; set; }
			public int StaffImport { get; set; }
			/// <summary>
			/// Kept as text; its encoding is not fixed by this class.
			/// </summary>
			public string GDPRsignature { get; set; }
			public string AddressOldest { get; set; }
			public string AddressNewest { get; set; }
			public string EmploymentOldest { get; set; }
			public string EmploymentNewest { get; set; }
        }

        /// <summary>
        /// Union of application, staff and shift fields in one class. Several concepts appear
        /// twice: DOB and SIAExpiry are DateTime here while similar members elsewhere are strings,
        /// and both Middlename/MiddleName and NextOfKinContact/NextofKinContact exist as separate
        /// members.
        /// </summary>
        public class ApplicationDetails
        {
			public string Forename { get; set; }
			/// <summary>
			/// Middlename and MiddleName differ only in case. Newtonsoft.Json writes both keys, and
			/// when reading it gives a key to its exact-case match first, so "MiddleName" fills
			/// MiddleName and "Middlename" fills Middlename.
			/// </summary>
			public string Middlename { get; set; }
			public string Surname { get; set; }
			/// <summary>
			/// Non-nullable, so an absent date of birth reads as DateTime.MinValue, not null.
			/// </summary>
			public DateTime DOB { get; set; }
			public string Sex { get; set; }
			public string EmailAddress { get; set; }
			public string MobNo { get; set; }
			public string HomeNo { get; set; }
			public string HouseNameNo { get; set; }
			public string AddressLineOne { get; set; }
			public string AddressLineTwo { get; set; }
			public string Town { get; set; }
			public string Postcode { get; set; }
			public string District { get; set; }
			public string County { get; set; }
			/// <summary>
			/// CountyIndex, CountryIndex and ResidenceTypeIndex sit beside their text fields with
			/// no link between them, so both halves of each pair must be set together.
			/// </summary>
			public int CountyIndex { get; set; }
			public string Country { get; set; }
			public int CountryIndex { get; set; }
			public DateTime AddressSince { get; set; }
			public DateTime AddressTo { get; set; }
			public string ResidenceType { get; set; }
			public int ResidenceTypeIndex { get; set; }
			public string BankName { get; set; }
			public string AccountNo { get; set; }
			public string RollNo { get; set; }
			public string AccountHoldersName { get; set; }
			public string SortCode { get; set; }
			public string Nationality { get; set; }
			public string UTRNo { get; set; }
			public string NINo { get; set; }
			public int MaritalStatus { get; set; }
			public string NoK { get; set; }
			public string NoKNo { get; set; }
			/// <summary>
			/// A bool, while CanDrive further down is a string; they are separate members and
			/// nothing here converts between them.
			/// </summary>
			public bool LegallyEntitleToDrive { get; set; }
			public string SIANo { get; set; }
			public DateTime SIAExpiry { get; set; }
			public string Signature { get; set; }
			public string StaffPhoto { get; set; }
			public string UserCreated { get; set; }
			public string CoDB { get; set; }
			public long StaffID { get; set; }
			public string StaffName { get; set; }
			public string StaffContact { get; set; }
			public string Department { get; set; }
			/// <summary>
			/// Distance is a long, so a fractional value from HRDetails, where it is a double, must
			/// be rounded or cut when copied in.
			/// </summary>
			public long Distance { get; set; }
			public string NextOfKin { get; set; }
			public string NextOfKinContact { get; set; }
			public string RemoveStaff { get; set; }
			public int ID { get; set; }
			public string RoleName { get; set; }
			/// <summary>
			/// VenueID, RotaVenueID, RangeFrom and RangeTo are doubles as in AddShift, so their
			/// names and types match that class and its JSON keys.
			/// </summary>
			public double VenueID { get; set; }
			public double RotaVenueID { get; set; }
			public double RangeFrom { get; set; }
			public double RangeTo { get; set; }
			public long ShiftID { get; set; }
			public long UserID { get; set; }
			public string Role { get; set; }
			public string BankAccountName { get; set; }
			public string BankAccountNumber { get; set; }
			public string BankAddress { get; set; }
			public string BankSortcode { get; set; }
			/// <summary>
			/// CanDrive is text here, unlike the bool of the same name in Application.
			/// </summary>
			public string CanDrive { get; set; }
			public int CoID { get; set; }
			public string DataUrl { get; set; }
			public string Email { get; set; }
			public string FirstName { get; set; }
			public string House_Name { get; set; }
			public string House_No { get; set; }
			public string LastName { get; set; }
			public string MiddleName { get; set; }
			public string MobileNo { get; set; }
			public string NINO { get; set; }
			public string Post_Town { get; set; }
			public string SIANO { get; set; }
			public string Street_1 { get; set; }
			public string Street_2 { get; set; }
			public string DateStart { get; set; }
			public string PAYE { get; set; }
			public string SubcontractorID { get; set; }
			public string SelfEmployed { get; set; }
			public string AreaManager { get; set; }
			public string WorkBase { get; set; }
			public string PinNo { get; set; }
			public string ApplicationDate { get; set; }
			public string VettingNotes { get; set; }
			public string DateLastWorked { get; set; }
			public string LeaveDate { get; set; }
			public string Tags { get; set; }
			public string Sector { get; set; }
			public string LicenceStatus { get; set; }
			public string DocsOutstanding { get; set; }
			public string OutStandingDocs { get; set; }
			public string NameAndID { get; set; }
			public string AvailStatus { get; set; }
			public int Gender { get; set; }
			/// <summary>
			/// Second casing of NextOfKinContact; the two keys are filled the same way as
			/// Middlename and MiddleName.
			/// </summary>
			public string NextofKinContact { get; set; }
			public long SageEmpID { get; set; }
			public string TaxCode { get; set; }
			public string NICode { get; set; }
			public string DateMovedToCurrentAddress { get; set; }
			public string AccountRollNumber { get; set; }
        }

        /// <summary>
        /// Per-profile settings where nearly every member is an int, one per applicant field or
        /// reference section, plus counts (EmpRefCount, PerRefCount, EduRefCount) and year
        /// thresholds. What each int value means is not defined in this code, so readers compare
        /// against the numbers the data carries.
        /// </summary>
        public class ApplicationProfile
        {
			public int ID { get; set; }
			public string ProfileName { get; set; }
			public DateTime LastUpdated { get; set; }
			public int UpdatedBy { get; set; }
			/// <summary>
			/// Deleted and Editable are ints rather than bools, so they hold numbers, unlike
			/// IsDefault at the end, which is a bool.
			/// </summary>
			public int Deleted { get; set; }
			public int Editable { get; set; }
			public int FirstName { get; set; }
			public int MiddleName { get; set; }
			public int LastName { get; set; }
			public int DoB { get; set; }
			public int Gender { get; set; }
			public int Email { get; set; }
			public int MobileNo { get; set; }
			public int HomeTelNo { get; set; }
			public int UserPhoto { get; set; }
			public int AddressState { get; set; }
			public int ResidenceType { get; set; }
			public int AddressSince { get; set; }
			public int BankDetails { get; set; }
			public int Nationality { get; set; }
			public int UTRNo { get; set; }
			public int NINo { get; set; }
			public int NoK { get; set; }
			public int NoKContact { get; set; }
			public int MaritalStatus { get; set; }
			public int CanDrive { get; set; }
			public int SIANumber { get; set; }
			public int SIAExpiry { get; set; }
			public int ShowEmpRef { get; set; }
			public int EmpJobType { get; set; }
			public int EmpStatus { get; set; }
			public int EmpStartDate { get; set; }
			public int EmpEndDate { get; set; }
			public int EmpCompanyName { get; set; }
			public int EmpForename { get; set; }
			public int EmpSurname { get; set; }
			public int EmpAddressState { get; set; }
			public int EmpTelNo { get; set; }
			public int EmpEmail { get; set; }
			public int EmpJobTitle { get; set; }
			public int EmpFinalWage { get; set; }
			public int EmpWageFreq { get; set; }
			public int ShowPerRef { get; set; }
			public int PerForename { get; set; }
			public int PerSurname { get; set; }
			public int PerAddressState { get; set; }
			public int PerTelNo { get; set; }
			public int PerEmail { get; set; }
			public int PerKnownSince { get; set; }
			public int PerRelationship { get; set; }
			public int ShowEduRef { get; set; }
			public int EduCentreName { get; set; }
			public int EduAddressState { get; set; }
			public int EduCentreType { get; set; }
			public int EduAttendedFrom { get; set; }
			public int EduAttendedTo { get; set; }
			public int EduQualifications { get; set; }
			public int ShowAddRef { get; set; }
			public int AddResidenceType { get; set; }
			public int AddResidenceFrom { get; set; }
			public int AddResidenceTo { get; set; }
			public int AddAddressState { get; set; }
			public int EmpRefCount { get; set; }
			public int PerRefCount { get; set; }
			public int EduRefCount { get; set; }
			public int EmpReqYears { get; set; }
			public int PerReqYears { get; set; }
			public int AddReqYears { get; set; }
			/// <summary>
			/// Each *Display member is a separate int beside its requirement member (EmpReqYears
			/// and EmpReqYearsDisplay, for example); nothing here derives one from the other.
			/// </summary>
			public int EmpReqYearsDisplay { get; set; }
			public int PerReqCountDisplay { get; set; }
			public int AddReqYearsDisplay { get; set; }
			/// <summary>
			/// Lower-case, so it is written under that exact key, next to the separately cased
			/// GDPRRaw string.
			/// </summary>
			public string gdprstatement { get; set; }
			public int EmpRolesandResp { get; set; }
			public string GDPRRaw { get; set; }
			public bool IsDefault { get; set; }
        }
        /// <summary>
        /// All three members are lower-case, so they are written as staffID, notes and found; found
        /// is false unless the JSON sets it.
        /// </summary>
        public class ApplicationResponse
        {
			public long staffID { get; set; }
			public string notes { get; set; }
			public bool found { get; set; }
        }

        /// <summary>
        /// One question with display switches: the text input, the checkbox and the label each have
        /// their own visible and enabled flags, all false by default. Nothing here sets them from
        /// TypeOfField, so code that shows a question must set the right pair itself.
        /// </summary>
        public class ApplicationQuestions
        {
			public string CoDB { get; set; }
			public int ID { get; set; }
			public long StaffID { get; set; }
			public string Description { get; set; }
			public string PageDescription { get; set; }
			public int TypeOfField { get; set; }
			public bool Required { get; set; }
			public int MaxLength { get; set; }
			public bool TextInputVisible { get; set; }
			public bool CheckBoxInputVisible { get; set; }
			public bool LabelVisible { get; set; }
			public bool TextInputEnabled { get; set; }
			public bool CheckBoxInputEnabled { get; set; }
			public bool LabelEnabled { get; set; }
			public string Answer { get; set; }
			public string CheckBoxSource { get; set; }
			/// <summary>
			/// Defaults to 0, so an unset picker reads as the first index rather than as "no
			/// choice".
			/// </summary>
			public int YesNoPickerIndex { get; set; }
        }

        /// <summary>
        /// Carries five members of ApplicationQuestions with exactly the same names and types
        /// (CoDB, ID, StaffID, TypeOfField, Answer), so a full question reduces to this by copying
        /// those five, and the JSON keys stay the same.
        /// </summary>
        public class ApplicationQuestionsMini
        {
			public string CoDB { get; set; }
			public int ID { get; set; }
			public long StaffID { get; set; }
			public int TypeOfField { get; set; }
			public string Answer { get; set; }
        }
        /// <summary>
        /// Error entry. OccureDate keeps that spelling as its JSON key and is DateTime.MinValue
        /// unless assigned.
        /// </summary>
        public class Audit
        {
			public long CoID { get; set; }
			public string CoDB { get; set; }
			public string ErrorDescription { get; set; }
			public DateTime OccureDate { get; set; }


        }
        /// <summary>
        /// Minimal staff entry: a long key, a message and a full name, each null or 0 until set.
        /// </summary>
        public class AvailableStaff
        {

			public long ID { get; set; }
			public string DefaultMessage { get; set; }
			public string FullName { get; set; }
        }

        /// <summary>
        /// Booking body in which the flags BookingFlag, IgnoreMargin, OnOff and BookingMethod are
        /// ints, not bools; their allowed values are not set out here. PassedTimeIn is text, so its
        /// format is whatever the caller writes.
        /// </summary>
        public class Booking
        {
			public int AssDocID { get; set; }
			public int BookingFlag { get; set; }
			public string CoDB { get; set; }
			public int IgnoreMargin { get; set; }
			public double Latitude { get; set; }
			public double Longitude { get; set; }
			public int OnOff { get; set; }
			public string PassedTimeIn { get; set; }
			public long ShiftID { get; set; }
			public long StaffID { get; set; }
			public string DocSigned { get; set; }
			public int BookingMethod { get; set; }
			public string Notes { get; set; }
			/// <summary>
			/// Defaults to 0 when not assigned, and that 0 is what the JSON then carries.
			/// </summary>
			public long AdminStaffID { get; set; }
			public string IPAddress { get; set; }

        }
        /// <summary>
        /// StaffIDs packs several values into one string, and this class defines no separator, so
        /// sender and reader must agree on one. The four bools are independent switches, all false
        /// by default, and Range is a double with no unit here.
        /// </summary>
        public class BroadcastShift
        {
			public string CoDB { get; set; }
			public string StaffIDs { get; set; }
			public string Message { get; set; }
			public double Range { get; set; }
			public bool SIA { get; set; }
			public bool CDM { get; set; }
			public bool Email { get; set; }
			public bool Call { get; set; }
			public long ShiftID { get; set; }
        }

        /// <summary>
        /// Method is an int whose values are not defined here; RotaShiftID and UserID are longs.
        /// </summary>
        public class ChaseStaff
        {
			public string CoDB { get; set; }
			public long RotaShiftID { get; set; }
			public int Method { get; set; }
			public long UserID { get; set; }
        }
        /// <summary>
        /// Same RotaShiftID and UserID pair as ChaseStaff, with a mobile number as text in place of
        /// a method number.
        /// </summary>
        public class CheckCalls
        {
			public string CoDB { get; set; }
			public long RotaShiftID { get; set; }
			public string MobNo { get; set; }
			public long UserID { get; set; }
        }

        /// <summary>
        /// LastLat and LastLong are strings here, unlike the double LastLat and LastLong in
        /// ListItems, so values moving between the two must be formatted or parsed.
        /// </summary>
        public class Colleague
        {
			public string FirstName { get; set; }
			public string LastLat { get; set; }
			public string LastLong { get; set; }
			public string LastName { get; set; }
			public string MobileNo { get; set; }
        }

        /// <summary>
        /// CoID is an int here, though several other classes carry it as a long; a long above int
        /// range cannot be stored in this one.
        /// </summary>
        public class Company
        {
			public int CoID { get; set; }
			public string CoDB { get; set; }
			public string CompanyName { get; set; }
        }

        /// <summary>
        /// The position is two doubles; DOB and ImageURI are text whose formats this class leaves
        /// open.
        /// </summary>
        public class ConfirmWelfare
        {
			public string CoDB { get; set; }
			public string DOB { get; set; }
			public string ImageURI { get; set; }
			public double Latitude { get; set; }
			public double Longitude { get; set; }
			public long StaffID { get; set; }
        }
        /// <summary>
        /// Notify is an int rather than a bool, and UserID is an int while most other keys in this
        /// file are long.
        /// </summary>
        public class DeleteShift
        {
			public string CoDB { get; set; }
			public long RSID { get; set; }
			public int Notify { get; set; }
			public int UserID { get; set; }
        }
        /// <summary>
        /// Document record with two dates held as text and a LocalPath kept beside FileName;
        /// nothing in this class checks that the path exists.
        /// </summary>
        public class Documents
        {
			public string CoDB { get; set; }
			public long StaffID { get; set; }
			public string FileName { get; set; }
			public string Signature { get; set; }
			public string DateRead { get; set; }
			public string DateReceived { get; set; }
			public long ID { get; set; }
			public string IPAddress { get; set; }
			public string LocalPath { get; set; }
        }
        /// <summary>
        /// Position is held as two doubles, with the staff and shift keys as longs that default to
        /// 0.
        /// </summary>
        public class DuressCall
        {
			public string CoDB { get; set; }
			public long StaffID { get; set; }
			public double Latitude { get; set; }
			public double Longitude { get; set; }
			public long ShiftID { get; set; }
        }
        /// <summary>
        /// Notes and AccountNotes are two separate note fields for one shift. Each is null unless
        /// set, and Newtonsoft.Json writes a null as JSON null.
        /// </summary>
        public class EditNotes
        {
			public string CoDB { get; set; }
			public long ShiftID { get; set; }
			public string Notes { get; set; }
			public string AccountNotes { get; set; }
        }
        /// <summary>
        /// One employment reference. It keeps six text/index pairs (EmploymentStatus, County,
        /// Country, Status, WageFrequency, EmploymentType), and both halves of each must be updated
        /// together. EmployedSince and EmployedTo are non-nullable, so an absent date is
        /// DateTime.MinValue, unlike the nullable KnownSince of PersonalReferences.
        /// </summary>
        public class EmploymentReferences
        {
			[Newtonsoft.Json.JsonIgnore] public Color BackgroundColour { get; set; }
			public string CoDB { get; set; }
			public long ID { get; set; }
			public long StaffID { get; set; }
			public bool Deleted { get; set; }
			public int LocalID { get; set; }
			public int ReferenceType { get; set; }
			public string EmploymentStatus { get; set; }
			public int EmploymentStatusIndex { get; set; }
			public string HouseNameNo { get; set; }
			public string AddressLineOne { get; set; }
			public string AddressLineTwo { get; set; }
			public string Town { get; set; }
			public string Postcode { get; set; }
			public string County { get; set; }
			public int CountyIndex { get; set; }
			public string Country { get; set; }
			public int CountryIndex { get; set; }
			public DateTime EmployedSince { get; set; }
			public DateTime EmployedTo { get; set; }
			public string Status { get; set; }
			public int StatusIndex { get; set; }
			/// <summary>
			/// A separate flag: EmployedTo still holds a DateTime even when this is true, because a
			/// non-nullable value cannot be left empty.
			/// </summary>
			public bool CurrentlyEmployedHere { get; set; }
			public string CompanyName { get; set; }
			public string ReferenceForename { get; set; }
			public string ReferenceSurname { get; set; }
			public string EmailAddress { get; set; }
			public string PhoneNo { get; set; }
			public string WageFrequency { get; set; }
			public int WageFrequencyIndex { get; set; }
			public string EmploymentType { get; set; }
			public int EmploymentTypeIndex { get; set; }
			public string RolesAndResponsibilities { get; set; }
			public string JobTitle { get; set; }
			/// <summary>
			/// Kept as text, so no numeric format or currency is enforced by this class.
			/// </summary>
			public string FinalWage { get; set; }
			public string DateContacted { get; set; }
			public bool ToDelete { get; set; }
        }

        /// <summary>
        /// Rota event row. RangeFrom and RangeTo are strings here but doubles in AddShift and
        /// LeaveRequest, and the shift status is kept both as ShiftStatusInt and as text; nothing
        /// here keeps the two in step.
        /// </summary>
        public class EventItem
        {
			[Newtonsoft.Json.JsonIgnore] public Color HighlightColour { get; set; }
			public string CoDB { get; set; }
			public int LocalID { get; set; }
			public string VenueName { get; set; }
			public long VenueID { get; set; }
			public string RangeFrom { get; set; }
			public string RangeTo { get; set; }
			public string LocationName { get; set; }
			public long RoleID { get; set; }
			public string RoleName { get; set; }
			public string Notes { get; set; }
			public long StaffID { get; set; }
			public string StaffName { get; set; }
			public DateTime Date { get; set; }
			public string StartTime { get; set; }
			public string FinishTime { get; set; }
			/// <summary>
			/// Highlighted is a bool set apart from HighlightColour; the colour is not chosen from
			/// it here.
			/// </summary>
			public bool Highlighted { get; set; }
			public long CreatedBy { get; set; }
			public int ShiftStatusInt { get; set; }
			public string ShiftStatus { get; set; }
        }

        /// <summary>
        /// Event summary keyed by SiteID, with a DateTime Date and the start and finish as text.
        /// ShiftsPerDay is an int and is 0 when unset.
        /// </summary>
        public class SingleEventItem
        {
			public long SiteID { get; set; }
			public string VenueName { get; set; }
			public string RangeFrom { get; set; }
			public string RangeTo { get; set; }
			public string LocationName { get; set; }
			public long RoleID { get; set; }
			public string RoleName { get; set; }
			public string Notes { get; set; }
			public string FullDateStartFin { get; set; }
			public DateTime Date { get; set; }
			public int ShiftsPerDay { get; set; }
			public string StartTime { get; set; }
			public string FinishTime { get; set; }


        }

        /// <summary>
        /// Expense claim. The four amounts are doubles, so arithmetic on them is binary floating
        /// point: 0.1 + 0.2 gives 0.30000000000000004, and totals should be rounded before they are
        /// compared or shown. Dates are strings, and Photo and SignatureURI are text whose form
        /// this class does not fix.
        /// </summary>
        public class Expenses
        {
			[Newtonsoft.Json.JsonIgnore] public Color ClaimColour { get; set; }
			public string CoDB { get; set; }
			public long StaffID { get; set; }
			public string Description { get; set; }
			public double CappedAmount { get; set; }
			/// <summary>
			/// False by default, so a claim built without it is sent as not needing an image.
			/// </summary>
			public bool RequireImage { get; set; }
			public string Notes { get; set; }
			public long ExpenseID { get; set; }
			public string ExpenseTitle { get; set; }
			public long ExpenseType { get; set; }
			public string Photo { get; set; }
			public string Supplier { get; set; }
			public double AmountClaimed { get; set; }
			public string DateOfReceipt { get; set; }
			public string DateProcessed { get; set; }
			public double AmountAllowed { get; set; }
			public string SignatureURI { get; set; }
			public string SignatureDate { get; set; }
			public string NotesSuggested { get; set; }
			/// <summary>
			/// AmountSuggested and NotesSuggested sit beside AmountAllowed and Notes as separate
			/// members; nothing here copies one set into the other.
			/// </summary>
			public double AmountSuggested { get; set; }
			public string ClaimStatus { get; set; }



        }

        /// <summary>
        /// Members use snake_case and one leading underscore, and Newtonsoft.Json writes each name
        /// exactly, so the keys are api_key, image_base64, min_confidence, limit, faces_detected,
        /// custom_id, _method and id. image_base64 holds base64 text, and min_confidence is a
        /// float.
        /// </summary>
        public class FaceRecognition
        {
			public string api_key { get; set; }
			public string image_base64 { get; set; }
			public float min_confidence { get; set; }
			public int limit { get; set; }
			public int faces_detected { get; set; }
			public string custom_id { get; set; }
			public string _method { get; set; }
			public int id { get; set; }
        }
        /// <summary>
        /// Venue list row with a display colour that Newtonsoft.Json skips. RotaVenueID, VenueID
        /// and SiteID are three separate longs, each 0 when unset.
        /// </summary>
        public class FindVenue
        {
			[Newtonsoft.Json.JsonIgnore] public Color ItemColour { get; set; }
			public string VenueName { get; set; }
			public string Notes { get; set; }
			public long RotaVenueID { get; set; }
			public string RotaStatus { get; set; }
			public long VenueID { get; set; }
			public string Department { get; set; }
			public string AreaManager { get; set; }
			public bool Highlight { get; set; }
			public long SiteID { get; set; }
        }

        /// <summary>
        /// Single-name wrapper; Name is null unless set.
        /// </summary>
        public class FixedList
        {
			public string Name { get; set; }
        }
        /// <summary>
        /// StaffID is an int here, while other staff classes use long or double; Distance is a
        /// long.
        /// </summary>
        public class FindStaff
        {
			public string CoDB { get; set; }
			public int StaffID { get; set; }
			public string StaffName { get; set; }
			public string StaffContact { get; set; }
			public string Department { get; set; }
			public long Distance { get; set; }
			public string NextOfKin { get; set; }
			public string NextOfKinContact { get; set; }
			public string RemoveStaff { get; set; }
			public string FirstName { get; set; }
			public string LastName { get; set; }
			public string Workbase { get; set; }
			public string MobileNo { get; set; }
        }

        /// <summary>
        /// FormAnswers starts as null, so code must assign a new List&lt;string&gt; before calling
        /// Add. Once set, the list keeps answers in the order they were added.
        /// </summary>
        public class Forms
        {
			public string CoDB { get; set; }
			public List<string> FormAnswers { get; set; }
        }
        /// <summary>
        /// Wide HR record in which every date is a string. It holds overlapping members (DOB and
        /// DateOfBirth, SIANO and SIANumber, SIAExpiry and SIAExpiryDate, BankAccountNumber and
        /// BankAccount) that nothing here keeps equal, so code should read the one the data
        /// actually fills.
        /// </summary>
        public class HRDetails
        {

			public string BankAccountName { get; set; }
			public string BankAccountNumber { get; set; }
			public string BankAddress { get; set; }
			public string BankName { get; set; }
			public string BankSortcode { get; set; }
			public string CanDrive { get; set; }
			public int CoID { get; set; }
			public string County { get; set; }
			public string Country { get; set; }
			public string DataUrl { get; set; }
			public string District { get; set; }
			public string DOB { get; set; }
			public string Email { get; set; }
			public string FirstName { get; set; }
			public string HomeNo { get; set; }
			public string House_Name { get; set; }
			public string House_No { get; set; }
			public string LastName { get; set; }
			public string MiddleName { get; set; }
			public string MobileNo { get; set; }
			public string Nationality { get; set; }
			public string NextOfKin { get; set; }
			public string NextOfKinContact { get; set; }
			public string NINO { get; set; }
			public string Postcode { get; set; }
			public string Post_Town { get; set; }
			/// <summary>
			/// An int here, as in FindStaff, but a long or a double in other classes.
			/// </summary>
			public int StaffID { get; set; }
			public string SIAExpiry { get; set; }
			public string SIANO { get; set; }
			public string Street_1 { get; set; }
			public string Street_2 { get; set; }
			public string UTRNo { get; set; }
			public string DateStart { get; set; }
			public string UserCreated { get; set; }
			public string PAYE { get; set; }
			public string SubcontractorID { get; set; }
			public string SelfEmployed { get; set; }
			public string AreaManager { get; set; }
			public string AreaManagerContact { get; set; }
			public string WorkBase { get; set; }
			public string PinNo { get; set; }
			public string ApplicationDate { get; set; }
			public string VettingNotes { get; set; }
			public string DateLastWorked { get; set; }
			public string LeaveDate { get; set; }
			public string Tags { get; set; }
			public string Sector { get; set; }
			public string LicenceStatus { get; set; }
			public string StaffName { get; set; }
			public string DocsOutstanding { get; set; }
			public string OutStandingDocs { get; set; }
			public string NameAndID { get; set; }
			/// <summary>
			/// A double here but a long in FindStaff, ApplicationDetails, ListItems and
			/// StaffRecord. Copying 3.7 into those gives 3 with an explicit cast and 4 with
			/// Convert.ToInt64.
			/// </summary>
			public double Distance { get; set; }
			public string SortOrder { get; set; }
			public string ContractedHours { get; set; }
			public string DepartmentName { get; set; }
			public string SiteName { get; set; }
			public string HREmail { get; set; }
			public string RoadTrafficNo { get; set; }
			public string PermanentArea { get; set; }
			public string StaffLevel { get; set; }
			public string LineManager { get; set; }
			public string AreaManagerEmail { get; set; }
			public string NextOfKinAddress { get; set; }
			public string NextOfKinEmail { get; set; }
			public string Mileage { get; set; }
			public string PaymentMethod { get; set; }
			public string Manager { get; set; }
			public string DateOfBirth { get; set; }
			public string AddedBy { get; set; }
			public string AddDate { get; set; }
			public string Active { get; set; }
			public string HolidayAllowance { get; set; }
			public string Photo { get; set; }
			public string Landline { get; set; }
			public string BankAccount { get; set; }
			public string IBAN { get; set; }
			public string SWIFT { get; set; }
			public string Currency { get; set; }
			public string SIANumber { get; set; }
			public string SIAExpiryDate { get; set; }
			public string DBS { get; set; }
			public string DBSExpiryDate { get; set; }
        }

        /// <summary>
        /// AbsenceID, StaffID and UserStaffID are doubles, so Newtonsoft.Json writes a value of 7
        /// as 7.0. Dates appear as full text (AbsentFrom, AbsentTo), as short text
        /// (AbsentFromShort, AbsentToShort) and as LeaveDates, and none is derived from another
        /// here.
        /// </summary>
        public class HolidayRequests
        {
			public string CoDB { get; set; }
			public string StaffName { get; set; }
			public string AbsentFrom { get; set; }
			public string AbsentTo { get; set; }
			public string Description { get; set; }
			public double AbsenceID { get; set; }
			public double StaffID { get; set; }
			public double UserStaffID { get; set; }
			public string LeaveDates { get; set; }
			/// <summary>
			/// AuthStatus and AbsenceResponse are ints, while AbsenceStatus carries status as text;
			/// the class keeps no link between them.
			/// </summary>
			public int AuthStatus { get; set; }
			public int AbsenceResponse { get; set; }
			public string AbsenceStatus { get; set; }
			public double AbsenceHours { get; set; }
			public string AbsentFromShort { get; set; }
			public string AbsentToShort { get; set; }
			public string AbsenceType { get; set; }
        }
        /// <summary>
        /// Deleted is an int rather than a bool, while IsChild is a bool; both default to their
        /// zero values.
        /// </summary>
        public class IncidentForm
        {
			[Newtonsoft.Json.JsonIgnore] public Color DescriptionColour { get; set; }
			public int ID { get; set; }
			public int Deleted { get; set; }
			public string Description { get; set; }
			public string Title { get; set; }
			public string Type { get; set; }
			public bool IsChild { get; set; }

        }
        /// <summary>
        /// Question and answer record for incident forms. An answer can travel in four places:
        /// Answer, Answers, FormAnswers (a list) and AnswersArray (an array). The list and the
        /// array start as null, and nothing here fills one from another.
        /// </summary>
        public class IncidentQuestions
        {
			[Newtonsoft.Json.JsonIgnore] public Color StatusColour { get; set; }
			[Newtonsoft.Json.JsonIgnore] public Color DescriptionColour { get; set; }
			public int ID { get; set; }
			public string Icon { get; set; }
			public int Deleted { get; set; }
			public string Description { get; set; }
			public string DescriptionToAnswer { get; set; }
			public string DescriptionAnswered { get; set; }
			public int QuestionType { get; set; }
			public int MaxLength { get; set; }
			public int Required { get; set; }
			public string Answer { get; set; }
			public string Answers { get; set; }
			public int FormID { get; set; }
			public string CoDB { get; set; }
			public string Title { get; set; }
			public string Type { get; set; }
			public List<string> FormAnswers { get; set; }
			public string IDTitle { get; set; }
			public long StaffID { get; set; }
			/// <summary>
			/// Nullable: when unset it is null and Newtonsoft.Json writes null, unlike the plain
			/// long keys around it, which write 0.
			/// </summary>
			public long? SiteID { get; set; }
			public double Latitude { get; set; }
			public double Longitude { get; set; }
			public string[] AnswersArray { get; set; }
			public long CoID { get; set; }
			public long IncidentID { get; set; }
			public string FormTitle { get; set; }
			public string QuestionDescription { get; set; }
			public long QuestionID { get; set; }
			public string Notes { get; set; }
			public string PhotoFile { get; set; }

			public string DateOfIncident { get; set; }
			public string DisplayAnswer { get; set; }
			public string FormDescription { get; set; }
			public long ParentID { get; set; }
			public long ParentFormID { get; set; }
			/// <summary>
			/// Status is an int and StatusText a separate string; neither is derived from the other
			/// here.
			/// </summary>
			public int Status { get; set; }
			public string StatusText { get; set; }
			public string BrowserVersion { get; set; }
			public string StaffName { get; set; }
			public string VenueName { get; set; }
			public long RotaShiftID { get; set; }


        }
        /// <summary>
        /// TypeOfField is a long here but an int in ApplicationQuestions; a value fits both unless
        /// it exceeds int range.
        /// </summary>
        public class InfoReceived
        {

			public long InfoID { get; set; }
			public string Value { get; set; }
			public bool Confirmed { get; set; }
			public long ID { get; set; }
			public long TypeOfField { get; set; }
        }
        /// <summary>
        /// IsRead and DateRead are separate members; nothing here sets IsRead from the date.
        /// </summary>
        public class InstructionChoices
        {
			public string FileName { get; set; }
			public string Description { get; set; }
			public int SiteID { get; set; }
			public long ID { get; set; }
			public string DateRead { get; set; }
			public string Icon { get; set; }
			public long DocumentID { get; set; }
			public string FilePath { get; set; }
			public bool IsRead { get; set; }

        }
        /// <summary>
        /// Upload body for an incident. CoID is an int here but a long in IncidentQuestions, while
        /// SiteID stays nullable as it is there. AnswersArray is null unless assigned, and
        /// PhotoFile and AudioFile are text whose encoding is left to the caller.
        /// </summary>
        public class IncidentUploadNew
        {
			public int CoID { get; set; }
			public string CoDB { get; set; }
			public long StaffID { get; set; }
			public long? SiteID { get; set; }
			public double Latitude { get; set; }
			public double Longitude { get; set; }
			public string[] AnswersArray { get; set; }
			public long IncidentID { get; set; }
			public long ParentID { get; set; }
			public long ShiftID { get; set; }
			public long FormID { get; set; }
			public long TaskID { get; set; }
			public string PhotoFile { get; set; }
			public string AudioFile { get; set; }
			public string DateOfIncident { get; set; }



        }
        /// <summary>
        /// RangeFrom, RangeTo and StaffID are doubles, so Newtonsoft.Json writes whole numbers with
        /// a trailing .0; LeaveRequestType is an int.
        /// </summary>
        public class LeaveRequest
        {
			public string CoDB { get; set; }
			public double RangeFrom { get; set; }
			public double RangeTo { get; set; }
			public double StaffID { get; set; }
			public int LeaveRequestType { get; set; }
        }
        /// <summary>
        /// Plain key and description pair; ID is an int.
        /// </summary>
        public class LeaveType
        {
			public int ID { get; set; }
			public string Description { get; set; }
        }

        /// <summary>
        /// General-purpose row that carries shift, staff and history data, with five display
        /// colours that Newtonsoft.Json skips. Many values are paired with a visibility flag or an
        /// icon string (NotesVisibility, SelfieIconVisibility, BookOnOffVisibility,
        /// AvailVisibility). Shift times appear both as DateTime (ShiftStart, ShiftFinish) and as
        /// text (StartTime, FinishTime).
        /// </summary>
        public class ListItems
        {
			[Newtonsoft.Json.JsonIgnore] public Color OnColour { get; set; }
			[Newtonsoft.Json.JsonIgnore] public Color OffColour { get; set; }
			[Newtonsoft.Json.JsonIgnore] public Color RoleColour { get; set; }
			[Newtonsoft.Json.JsonIgnore] public Color AllocationColour { get; set; }
			[Newtonsoft.Json.JsonIgnore] public Color AvailColour { get; set; }
			public string AccountNotes { get; set; }
			public bool AllowDeclineBool { get; set; }
			public string AssignmentDocAndID { get; set; }
			public string AuthorisedBy { get; set; }
			public string BookOff { get; set; }
			public string BookedOffDateTime { get; set; }
			public string BookedOnDateTime { get; set; }
			public int BookedOnMethod { get; set; }
			public int BookedOffMethod { get; set; }
			public string BookOn { get; set; }
			public string Date { get; set; }
			public bool Declined { get; set; }
			public string FinishTime { get; set; }
			public string FirstName { get; set; }
			public string FullName { get; set; }
			public string LeaveDates { get; set; }
			public string LastName { get; set; }
			public string LeaveType { get; set; }
			public string LocationID { get; set; }
			public string LocationName { get; set; }
			public string Notes { get; set; }
			/// <summary>
			/// Filled from noticeLogCount by the notification constructor; otherwise 0.
			/// </summary>
			public int NotificationStatus { get; set; }
			public string Option { get; set; }
			public int RecStatus { get; set; }
			public int RecType { get; set; }
			/// <summary>
			/// RecordID is an int while ShiftID and RotaShiftID are longs, so the notification
			/// constructor has to narrow its long key to fit here.
			/// </summary>
			public int RecordID { get; set; }
			public string RoleName { get; set; }
			public long RotaShiftID { get; set; }
			public long ShiftShareID { get; set; }
			/// <summary>
			/// Non-nullable, so a row built with either short constructor leaves ShiftStart and
			/// ShiftFinish at DateTime.MinValue.
			/// </summary>
			public DateTime ShiftStart { get; set; }
			public DateTime ShiftFinish { get; set; }
			public string ShiftNotes { get; set; }
			public long ShiftID { get; set; }
			/// <summary>
			/// SiteLat and SiteLong are strings, while StaffLat, StaffLong, LastLat and LastLong in
			/// this same class are doubles, so comparing site and staff positions needs a parse
			/// first.
			/// </summary>
			public string SiteLat { get; set; }
			public string SiteLong { get; set; }
			public string StartTime { get; set; }
			public long StaffID { get; set; }
			public double StaffLat { get; set; }
			public double StaffLong { get; set; }
			public string TimesAllocatedLabel { get; set; }
			public string TimesAttendedLabel { get; set; }
			public string Unconfirmed { get; set; }
			public string VenueName { get; set; }
			public string Unallocated { get; set; }
			public bool SelfieOnAttend { get; set; }
			public string SelfieIcon { get; set; }
			public string VenueAndLocation { get; set; }
			public string AssignmentDocToSign { get; set; }
			public string AssignmentDocShift { get; set; }
			public bool UnconfirmedVisibility { get; set; }
			public bool NotesVisibility { get; set; }
			public bool SelfieIconVisibility { get; set; }
			public string BookOnIcon { get; set; }
			public string BookOffIcon { get; set; }
			public string MobileNo { get; set; }
			public string VenueRoleName { get; set; }
			public string ManagerContact { get; set; }
			public string CheckCallNo { get; set; }
			public string SitePhone { get; set; }
			public string ControlRoomPhone { get; set; }
			public string SiteAddress { get; set; }
			public string CoDB { get; set; }
			public string StaffName { get; set; }
			public string StaffContact { get; set; }
			public string Department { get; set; }
			public long Distance { get; set; }
			public string NextOfKin { get; set; }
			public string NextOfKinContact { get; set; }
			public string RemoveStaff { get; set; }
			public double LastLat { get; set; }
			public double LastLong { get; set; }
			public long SiteID { get; set; }
			public string BookOnOffIcon { get; set; }
			public bool BookOnOffVisibility { get; set; }
			public string Workbase { get; set; }
			public string AvailStatus { get; set; }
			public bool AvailVisibility { get; set; }
			public bool IsAdHocShift { get; set; }

			/// <summary>
			/// Declaring the other constructors removes the implicit parameterless one, so this
			/// empty constructor is what keeps new ListItems { ... } initializers and
			/// Newtonsoft.Json's default construction working.
			/// </summary>
			public ListItems() { }
			// Placeholder row of a history list
			public ListItems(string date, string text) { Date = date; RoleName = text; }
			// Notification row of History
			public ListItems(string date, string title, string body, long tblID, string endTime, int noticeLogCount)
			{
				// tblID is narrowed with Convert.ToInt32, which checks the range: 4521 becomes
				// 4521, but 3,000,000,000 throws OverflowException. The title, body and end time
				// go into RoleName, Notes and FinishTime, so a history row reuses members that
				// shift rows also use for display.
				Date = date; RoleName = title; Notes = body; RecordID = Convert.ToInt32(tblID); FinishTime = endTime; NotificationStatus = noticeLogCount;
			}
        }

        // Answer of staff/GetStaffNotifications: the staff member's notification logs
        public class HistoryResponse
        {
			/// <summary>
			/// Null when the JSON has no Logs key, so callers must check before iterating;
			/// NoticeLogCount is 0 in that case.
			/// </summary>
			public List<HistoryLog> Logs { get; set; }
			public int NoticeLogCount { get; set; }
        }

        /// <summary>
        /// Dates and Total are kept as text. tblID is a long, while the ListItems notification
        /// constructor stores its long tblID as an int, so a log key above 2,147,483,647 cannot
        /// become a row that way.
        /// </summary>
        public class HistoryLog
        {
			public string DateUpdated { get; set; }
			public string DateStaffTime { get; set; }
			public string DateStaffEndTime { get; set; }
			public string Total { get; set; }
			public string Title { get; set; }
			public string Body { get; set; }
			public long tblID { get; set; }
        }

        /// <summary>
        /// Two longs, both 0 when unset.
        /// </summary>
        public class LiveShiftItems
        {
			public long LiveShift { get; set; }
			public long TaskToDoID { get; set; }
        }
        /// <summary>
        /// Position sample with accuracy, heading, speed and battery level as doubles. Ignore and
        /// Validated are int flags, 0 by default, and PosDateTime is DateTime.MinValue unless it is
        /// set.
        /// </summary>
        public class StaffLocation
        {
			public double Accuracy { get; set; }
			public double AltitudeAccuracy { get; set; }
			public double Heading { get; set; }
			public double Speed { get; set; }
			public string CoDB { get; set; }
			public long RotaShiftID { get; set; }
			public double PosLong { get; set; }
			public double PosLat { get; set; }
			public double PosAlt { get; set; }
			public int Ignore { get; set; }
			public int Validated { get; set; }
			public long StaffID { get; set; }
			public double BattLevel { get; set; }
			public DateTime PosDateTime { get; set; }
			public string Notes { get; set; }
        }

        /// <summary>
        /// Login body in which every member is a string except one int; members left unset are
        /// written as JSON null.
        /// </summary>
        public class LogInObj
        {
			public string Password { get; set; }
			public string UserName { get; set; }
			public string Salty { get; set; }
			public string AppVersion { get; set; }
			public int OS { get; set; }
			public string PhotoUri { get; set; }
        }
        /// <summary>
        /// Task completion body. Every response is a string (currency, date, numeric, photo, text,
        /// audio), so the sender formats numbers and dates itself. ShiftID is a double while RecID
        /// and StaffID are longs, so a ShiftID of 15 is written as 15.0.
        /// </summary>
        public class MarkAsComplete
        {
			public string CoDB { get; set; }
			public bool Created { get; set; }
			public double Lat { get; set; }
			public double Long { get; set; }
			public long RecID { get; set; }
			public string ResponseCurrency { get; set; }
			public string ResponseDate { get; set; }
			public string ResponseNumeric { get; set; }
			public string ResponsePhoto { get; set; }
			public string ResponseText { get; set; }
			public string ResponseAudio { get; set; }
			public double ShiftID { get; set; }
			public long StaffID { get; set; }


        }

        /// <summary>
        /// Two long keys, so this body names a shift and the venue it moves to by number only.
        /// </summary>
        public class MoveShift
        {
			public string CoDB { get; set; }
			public long ShiftID { get; set; }
			public long VenueID { get; set; }
        }
        /// <summary>
        /// A name/value pair in which both sides are strings. Any number or flag in ParameterValue
        /// must be parsed by the reader, and an absent parameter leaves both null.
        /// </summary>
        public class MasterSettings
        {
			public string ParameterName { get; set; }
			public string ParameterValue { get; set; }
        }

        /// <summary>
        /// Altitude is nullable, so a sample without altitude is sent as null rather than 0.
        /// IsMockLocation is false unless set.
        /// </summary>
        public class MockLocation
        {
			public string CoDB { get; set; }
			public long StaffID { get; set; }
			public long RotaShiftID { get; set; }
			public double Latitude { get; set; }
			public double Longitude { get; set; }
			public double? Altitude { get; set; }
			public double BattLevel { get; set; }
			public bool IsMockLocation { get; set; }
			public DateTime TimeStamp { get; set; }

        }
        /// <summary>
        /// StaffID and id are strings here, unlike the numeric keys in most other classes; the
        /// lower-case id is written under that exact key.
        /// </summary>
        public class NewPhoto
        {
			public long CoID { get; set; }
			public string CoDB { get; set; }
			public string ContainingFile { get; set; }
			public string DataUrl { get; set; }
			public string FileName { get; set; }
			public string StaffID { get; set; }
			public int FaceKitID { get; set; }
			public string id { get; set; }
			public string BookOnURI { get; set; }
			public string BookOffURI { get; set; }




        }
        /// <summary>
        /// Task row in which each Response*Required flag is an independent bool, so several can be
        /// true together. RecID is an int here but a long in MarkAsComplete and TasksToDo, and
        /// tasklat, tasklong and CompletedByVisibility are strings.
        /// </summary>
        public class NewTasking
        {
			public string CompletedBy { get; set; }
			public bool Created { get; set; }
			public string Description { get; set; }
			public int RecID { get; set; }
			public string tasklat { get; set; }
			public string tasklong { get; set; }
			public bool ResponseCurrencyRequired { get; set; }
			public bool ResponseDateRequired { get; set; }
			public bool ResponseFileRequired { get; set; }
			public bool ResponseNumericRequired { get; set; }
			public bool ResponsePhotoRequired { get; set; }
			public bool ResponseTextRequired { get; set; }
			public bool ResponseAudioRequired { get; set; }
			public bool ResponseIncForm { get; set; }
			public int LinkedFormID { get; set; }
			public string CompletedByVisibility { get; set; }
			public string ReturnMessage { get; set; }




        }

        /// <summary>
        /// Full task definition linked to a tag. RecurranceType keeps that spelling, so its JSON
        /// key differs from RequiredTask.RecurrenceType. EnforceGPS, TaskLat, TaskLong and
        /// PositionMargin travel together, but nothing in this class checks a position against
        /// them, and the margin's unit is not defined here.
        /// </summary>
        public class NFCAll
        {
			public string CoDB { get; set; }
			public long TaskID { get; set; }
			public long TaskGroupID { get; set; }
			public string GroupDescription { get; set; }
			public string TaskDescription { get; set; }
			public string NFCTag { get; set; }
			public bool ShiftTask { get; set; }
			public string TaskGroupReportEmail { get; set; }
			public string TaskGroupReportMobile { get; set; }
			public bool ResponseTextRequired { get; set; }
			public bool ResponseCurrencyRequired { get; set; }
			public bool ResponseNumericRequired { get; set; }
			public bool ResponseDateRequired { get; set; }
			public bool ResponsePhotoRequired { get; set; }
			public bool ResponseFileRequired { get; set; }
			public bool ResponseIncidentRequired { get; set; }
			public string ResponseFailAlertEmail { get; set; }
			public string ResponseFailAlertMobile { get; set; }
			public long RecurranceType { get; set; }
			public string FirstOccurance { get; set; }
			public bool Suspended { get; set; }
			public int StaffAlertMethod { get; set; }
			public string OversightAlertEmail { get; set; }
			public string OversightAlertMobile { get; set; }
			public string DateToStop { get; set; }
			public long OversightStaff { get; set; }
			public double OversightAlertMins { get; set; }
			public double StaffAlertMins { get; set; }
			public string IncidentCopyToEmail { get; set; }
			public bool EnforceGPS { get; set; }
			public double TaskLat { get; set; }
			public double TaskLong { get; set; }
			public double PositionMargin { get; set; }
			public long OversightUser { get; set; }
			public double TaskCharge { get; set; }
			public long ChargeClient { get; set; }
			/// <summary>
			/// nonShiftRecurranceType and nonShiftTimeDue begin in lower case and are written under
			/// those exact keys.
			/// </summary>
			public int nonShiftRecurranceType { get; set; }
			public string nonShiftTimeDue { get; set; }
			public double MinsDuringShift { get; set; }
			public int LinkedFormID { get; set; }
			public int OversightAlertMethod { get; set; }
			public long StaffID { get; set; }
			/// <summary>
			/// Unlike the colour members elsewhere, IsExpanded and GroupedLabelTitle have no
			/// JsonIgnore, so they are serialized along with the task data.
			/// </summary>
			public bool IsExpanded { get; set; }
			public string GroupedLabelTitle { get; set; }
        }

        /// <summary>
        /// UnixTime is a string here, while QuickRegister.UnixTime is a long, so a number read into
        /// this class must first be formatted as text.
        /// </summary>
        public class NFCBackLog
        {
			public string CoDB { get; set; }
			public long StaffID { get; set; }
			public long NewShiftID { get; set; }
			public double Lat { get; set; }
			public double Long { get; set; }
			public double Alt { get; set; }
			public string TagID { get; set; }
			public string UnixTime { get; set; }
        }

        /// <summary>
        /// Tag is a long here, while NFCAll.NFCTag and NFCBackLog.TagID are strings.
        /// </summary>
        public class NFCPost
        {
			public string CoDB { get; set; }
			public long Tag { get; set; }
			public string TagDescription { get; set; }
        }

        /// <summary>
        /// Three strings, so phone numbers keep leading zeros and plus signs.
        /// </summary>
        public class Numbers
        {
			public string Name { get; set; }
			public string PhoneNumber { get; set; }
			public string Type { get; set; }
        }
        /// <summary>
        /// Summary figures for a site or person. Shift counts are ints and hours are floats, and
        /// each has text forms, including separate Negative strings. Nothing here computes the text
        /// from the numbers, so both must be set together.
        /// </summary>
        public class OverviewData
        {
            public int ID { get; set; }
            public int ShiftsOnRota { get; set; }
            public int ShiftsAttended { get; set; }
            public int ShiftsAttendedNegative { get; set; }
            public string ShiftsAttendedDisplay { get; set; }
            public string ShiftsAttendedNegativeDisplay { get; set; }
            /// <summary>
            /// Floats: 7.5 hours is stored exactly, but 0.1 is not, so sums of hours may show small
            /// errors unless rounded.
            /// </summary>
            public float HoursRequired { get; set; }
            public float HoursAttended { get; set; }
            public float HoursNotAttended { get; set; }
            public string SiteName { get; set; }
            public string StaffName { get; set; }
            public string Title { get; set; }
            public string SubTitle { get; set; }
            public string HoursRequiredString { get; set; }
            public string HoursAttendedString { get; set; }
            public string HoursAttendedStringNegative { get; set; }
            public string HoursNotAttendedString { get; set; }
            public string HoursNotAttendedStringNegative { get; set; }
            public string WeekdayName { get; set; }
            public string DateOfDay { get; set; }
            public string ShiftStaffTitle { get; set; }
        }

        public class Page {
            /// <summary>
            /// A single int that defaults to 0 when the JSON omits it.
            /// </summary>
            public int PageToDisplay { get; set; }
        }

        /// <summary>
        /// Personal reference that mirrors EmploymentReferences in its address and index pairs.
        /// KnownSince is a DateTime?, so an unknown date stays null and is written as JSON null
        /// rather than DateTime.MinValue.
        /// </summary>
        public class PersonalReferences
        {
			[Newtonsoft.Json.JsonIgnore] public Color BackgroundColour { get; set; }
			public string CoDB { get; set; }
			public long ID { get; set; }
			public long StaffID { get; set; }
			public int ReferenceType { get; set; }
			public bool Deleted { get; set; }
			public int LocalID { get; set; }
			public string HouseNameNo { get; set; }
			public string AddressLineOne { get; set; }
			public string AddressLineTwo { get; set; }
			public string Town { get; set; }
			public string Postcode { get; set; }
			public string District { get; set; }
			public string County { get; set; }
			public int CountyIndex { get; set; }
			public string Country { get; set; }
			public int CountryIndex { get; set; }
			public string PersonalRelationship { get; set; }
			public int PersonalRelationshipIndex { get; set; }
			public DateTime? KnownSince { get; set; }
			public string ReferenceForename { get; set; }
			public string ReferenceSurname { get; set; }
			public string EmailAddress { get; set; }
			public string PhoneNo { get; set; }
			public string DateContacted { get; set; }
			public bool ToDelete { get; set; }
        }
        /// <summary>
        /// ActionLong and ActionLat are doubles here but strings in AlterShiftTimes; UserID is an
        /// int.
        /// </summary>
        public class PhoneData
        {
			public string CoDB { get; set; }
			public int UserID { get; set; }
			public string IPAddress { get; set; }
			public string OS { get; set; }
			public string Browser { get; set; }
			public string BrowserVersion { get; set; }
			public string Description { get; set; }
			public double ActionLong { get; set; }
			public double ActionLat { get; set; }
        }

        /// <summary>
        /// Map pin data using Xamarin.Forms.Maps types. Position is a struct, so an unset pin sits
        /// at latitude 0 and longitude 0, and Type holds the PinType enum's zero value until it is
        /// set.
        /// </summary>
        public class Pins
        {
			public string Address { get; set; }
			public string Id { get; set; }
			public string Label { get; set; }
			public Position Position { get; set; }
			public PinType Type { get; set; }
			public string Url { get; set; }
        }

        /// <summary>
        /// QuestionAnswers is null until a list is assigned, so Add on a fresh instance throws
        /// NullReferenceException.
        /// </summary>
        public class Questions
        {
			public string CoDB { get; set; }
			public List<string> QuestionAnswers { get; set; }
        }
        /// <summary>
        /// One radio option: the answer text plus a colour that Newtonsoft.Json skips.
        /// </summary>
        public class RadioList
        {
[Newtonsoft.Json.JsonIgnore] public Color AnswerColour { get; set; }

			public string IndividualAnswer { get; set; }
        }
        /// <summary>
        /// CoID and StaffID are longs and CoDB is text; all three are sent as set, with 0 or null
        /// when left unset.
        /// </summary>
        public class RegenPin
        {
			public long CoID { get; set; }
			public string CoDB { get; set; }
			public long StaffID { get; set; }
        }
        /// <summary>
        /// UserID is a long here but an int in RemoveShift and DeleteShift.
        /// </summary>
        public class ReinstateRotaShift
        {
			public string CoDB { get; set; }
			public long ShiftID { get; set; }
			public long UserID { get; set; }
			public long StaffID { get; set; }




        }

        /// <summary>
        /// Reason is free text and UserID is an int, so this body carries no numeric reason code.
        /// </summary>
        public class RemoveShift
        {
			public string CoDB { get; set; }
			public long ShiftID { get; set; }
			public string Reason { get; set; }
			public int UserID { get; set; }





        }
        /// <summary>
        /// Success is an int, not a bool, so callers test a number. assignmentDocToSign is written
        /// under its lower-case key, and RotaShiftID is 0 unless set.
        /// </summary>
        public class Response
        {
			public string ResponseMessage { get; set; }
			public int Success { get; set; }
			public string assignmentDocToSign { get; set; }
			public long RotaShiftID { get; set; }

        }
        /// <summary>
        /// The seven Response* flags are independent bools, all false by default. SpecificTime is
        /// DateTime.MinValue unless set, and RecurrenceTime is text beside it.
        /// </summary>
        public class RequiredTask
        {
			public string CoDB { get; set; }
			public long TaskGroupID { get; set; }
			public string Description { get; set; }
			public int RecurrenceType { get; set; }
			public string RecurrenceTime { get; set; }
			public bool ResponseText { get; set; }
			public bool ResponseCurrency { get; set; }
			public bool ResponseDateTime { get; set; }
			public bool ResponseFile { get; set; }
			public bool ResponsePhoto { get; set; }
			public bool ResponseNumeric { get; set; }
			public bool ResponseIncForm { get; set; }
			public DateTime SpecificTime { get; set; }
			public long VenueID { get; set; }
        }

        /// <summary>
        /// ID is an int, while ListItems and AnomalousShifts carry role keys as long.
        /// </summary>
        public class Roles
        {
			public int ID { get; set; }
			public string RoleName { get; set; }
        }
        /// <summary>
        /// Generic searchable entry with a long key and text fields; Highlight is false unless set.
        /// </summary>
        public class Searchable
        {
			public long ID { get; set; }
			public string Item { get; set; }
			public bool Highlight { get; set; }
			public string Email { get; set; }
			public string MobileNo { get; set; }
        }

        /// <summary>
        /// RotaShiftID is a string here, though it is a long in most other classes.
        /// </summary>
        public class Selfie
        {
			public string CoDB { get; set; }
			public string RotaShiftID { get; set; }
			public string BookOnURI { get; set; }
			public string BookOffURI { get; set; }
        }

        /// <summary>
        /// StartTime and FinishTime are longs whose encoding is not defined in this class; Rate is
        /// a double and StaffID an int.
        /// </summary>
        public class SendPayQuery
        {
			public string CoDB { get; set; }
			public int StaffID { get; set; }
			public long ShiftID { get; set; }
			public long StartTime { get; set; }
			public long FinishTime { get; set; }
			public double Rate { get; set; }
			public string Notes { get; set; }
        }
        /// <summary>
        /// Three separate note strings; none is built from another here.
        /// </summary>
        public class SendPayQueryGeneric
        {
			public string CoDB { get; set; }
			public int StaffID { get; set; }
			public string NotesSites { get; set; }
			public string NotesShifts { get; set; }
			public string Notes { get; set; }
        }
        /// <summary>
        /// Both keys are longs and default to 0 when unset.
        /// </summary>
        public class ShareShift
        {
			public string CoDB { get; set; }
			public long StaffID { get; set; }
			public long ShiftShareID { get; set; }


        }
        /// <summary>
        /// Four keys, with StaffID, UserID and RotaRowID as longs.
        /// </summary>
        public class SplitRotaShiftInNewRow
        {
			public string CoDB { get; set; }
			public long StaffID { get; set; }
			public long UserID { get; set; }
			public long RotaRowID { get; set; }
        }

        /// <summary>
        /// Signed-in staff profile together with company settings. The theme members (Primary
        /// through CompanyLogo) share names and types with Theme, so the same JSON keys fill both.
        /// Several settings are strings (DoNotAllowAbsenceByStaff, AllowAllStaffToSelfAllocate,
        /// HidePaymentAdvice and others) while the Can* permissions are bools, so the string
        /// settings must be parsed before use.
        /// </summary>
        public class StaffDetails
        {
			public string IndexString { get; set; }
			public bool AreaManager { get; set; }
			public string CoDB { get; set; }
			public int CoID { get; set; }
			public string CompanyName { get; set; }
			public string FirstName { get; set; }
			public string LastName { get; set; }
			public int StaffID { get; set; }
			public bool Hide { get; set; }
			public string PrivacyPolicyConfirmed { get; set; }
			public string MobileNo { get; set; }
			public string Pin { get; set; }
			public string Token { get; set; }
			public int FaceKitID { get; set; }
			public string Primary { get; set; }
			public string PrimaryDark { get; set; }
			public string ControlNormal { get; set; }
			public string ButtonText { get; set; }
			public string Accent { get; set; }
			public string Gray { get; set; }
			public string LogoBackground { get; set; }
			public string CompanyLogo { get; set; }
			public string DoNotAllowAbsenceByStaff { get; set; }
			public string ShiftConfirmationWarningForStaff { get; set; }
			public string AllowAllStaffToSelfAllocate { get; set; }
			public string AllowUpdateBankDetails { get; set; }
			public string HidePaymentAdvice { get; set; }
			public string AppPagesToShow { get; set; }
			public string AllowOfflinePosLogs { get; set; }
			public bool EnableExpenseLogs { get; set; }
			public string ChaseMissingDocuments { get; set; }
			/// <summary>
			/// AppListenerDeferralTime and AppListenerDeferralDistance are doubles with no unit
			/// defined in this code.
			/// </summary>
			public double AppListenerDeferralTime { get; set; }
			public double AppListenerDeferralDistance { get; set; }
			public bool ShowiOSNFC { get; set; }
			public bool UseCustomGPSOnApp { get; set; }
			public bool UsesMIT { get; set; }
			public int UserID { get; set; }
			public int AccessGroup { get; set; }
			public bool CanApproveAbsences { get; set; }
			public bool CanAddTasks { get; set; }
			public bool CanBookAbsences { get; set; }
			public bool CanEditApplication { get; set; }
			public bool CanEditRota { get; set; }
			public bool CanEditTasks { get; set; }
			public bool CanManageRota { get; set; }
			public bool CanManageStaff { get; set; }
			public bool CanNotifyStaff { get; set; }
			public bool CanViewUploadedDocuments { get; set; }
			public bool CanUploadDeleteUploadedDocuments { get; set; }
			public bool PreLoadOccurrenceForms { get; set; }
        }

        /// <summary>
        /// Staff record whose member names largely match HRDetails and ApplicationDetails, so a
        /// JSON body for one fills the matching members of another. Types still differ in places,
        /// such as Distance (long here, double in HRDetails) and AddressSince (string here,
        /// DateTime in Address).
        /// </summary>
        public class StaffRecord
        {
			public string CoDB { get; set; }
			public string BankAccountName { get; set; }
			public string BankAccountNumber { get; set; }
			public string BankAddress { get; set; }
			public string BankName { get; set; }
			public string BankSortcode { get; set; }
			public string CanDrive { get; set; }
			public int CoID { get; set; }
			public string County { get; set; }
			public string Country { get; set; }
			public string DataUrl { get; set; }
			public string District { get; set; }
			public string DOB { get; set; }
			public string Email { get; set; }
			public string FirstName { get; set; }
			public string HomeNo { get; set; }
			public string House_Name { get; set; }
			public string House_No { get; set; }
			public string LastName { get; set; }
			public string MiddleName { get; set; }
			public string MobileNo { get; set; }
			public string Nationality { get; set; }
			public string NextOfKin { get; set; }
			public string NextofKinContact { get; set; }
			public string NINO { get; set; }
			public string Postcode { get; set; }
			public string Post_Town { get; set; }
			public int StaffID { get; set; }
			public string SIAExpiry { get; set; }
			public string SIANO { get; set; }
			public string Street_1 { get; set; }
			public string Street_2 { get; set; }
			public string UTRNo { get; set; }
			public string AddressSince { get; set; }
			public string StaffPhoto { get; set; }
			public string RollNo { get; set; }
			public int Gender { get; set; }
			public int MaritalStatus { get; set; }
			public string UserCreated { get; set; }
			public string StaffName { get; set; }
			public string StaffContact { get; set; }
			public string Department { get; set; }
			public long Distance { get; set; }
			public string NextOfKinContact { get; set; }
			public string RemoveStaff { get; set; }
			public int ID { get; set; }
			public string RoleName { get; set; }
			public double VenueID { get; set; }
			public double RotaVenueID { get; set; }
			public double RangeFrom { get; set; }
			public double RangeTo { get; set; }
			public long ShiftID { get; set; }
			public long UserID { get; set; }
			public string Role { get; set; }
			public string DateStart { get; set; }
			public string PAYE { get; set; }
			public string SubcontractorID { get; set; }
			public string SelfEmployed { get; set; }
			public string AreaManager { get; set; }
			public string WorkBase { get; set; }
			public string PinNo { get; set; }
			public string ApplicationDate { get; set; }
			public string VettingNotes { get; set; }
			public string DateLastWorked { get; set; }
			public string LeaveDate { get; set; }
			public string Tags { get; set; }
			public string Sector { get; set; }
			public string LicenceStatus { get; set; }
			public string DocsOutstanding { get; set; }
			public string OutStandingDocs { get; set; }
			public string NameAndID { get; set; }
			public string AvailStatus { get; set; }
			public long SageEmpID { get; set; }
			public string TaxCode { get; set; }
			public string NICode { get; set; }
			public string DateMovedToCurrentAddress { get; set; }
			public string AccountRollNumber { get; set; }
        }

        /// <summary>
        /// Shares its leading members with StaffRecord, so the same JSON keys fill both up to
        /// UTRNo.
        /// </summary>
        public class StaffRecordDeployment
        {
			public string CoDB { get; set; }
			public string BankAccountName { get; set; }
			public string BankAccountNumber { get; set; }
			public string BankAddress { get; set; }
			public string BankName { get; set; }
			public string BankSortcode { get; set; }
			public string CanDrive { get; set; }
			public int CoID { get; set; }
			public string County { get; set; }
			public string Country { get; set; }
			public string DataUrl { get; set; }
			public string District { get; set; }
			public string DOB { get; set; }
			public string Email { get; set; }
			public string FirstName { get; set; }
			public string HomeNo { get; set; }
			public string House_Name { get; set; }
			public string House_No { get; set; }
			public string LastName { get; set; }
			public string MiddleName { get; set; }
			public string MobileNo { get; set; }
			public string Nationality { get; set; }
			public string NextOfKin { get; set; }
			public string NextofKinContact { get; set; }
			public string NINO { get; set; }
			public string Postcode { get; set; }
			public string Post_Town { get; set; }
			public int StaffID { get; set; }
			public string SIAExpiry { get; set; }
			public string SIANO { get; set; }
			public string Street_1 { get; set; }
			public string Street_2 { get; set; }
			public string UTRNo { get; set; }
			/// <summary>
			/// PinNo is a long here but a string in the other classes, so a pin of 0123 arrives
			/// here as 123 and the leading zero is lost when moving between them.
			/// </summary>
			public long PinNo { get; set; }

        }
        /// <summary>
        /// All three timestamps are non-nullable DateTime, so an alert with no response yet still
        /// shows DateTime.MinValue in DateTimeResponded rather than null.
        /// </summary>
        public class StaffWelfareReport
        {
			public long SiteID { get; set; }
			public string VenueName { get; set; }
			public string FirstName { get; set; }
			public string LastName { get; set; }
			public long AlertID { get; set; }
			public string Title { get; set; }
			public string AlertDescription { get; set; }
			public DateTime DateTimePosted { get; set; }
			public DateTime DateTimeResponded { get; set; }
			public DateTime DateTimeToPost { get; set; }
        }

        /// <summary>
        /// VenueIDs is a list, null unless assigned, next to a single VenueID. Shifttask is an int
        /// here, while NFCAll.ShiftTask is a bool, and UpdateStarted defaults to false.
        /// </summary>
        public class TaskGroups
        {
			public int ID { get; set; }
			public string CoDB { get; set; }
			public string Description { get; set; }
			public List<long> VenueIDs { get; set; }
			public long VenueID { get; set; }
			public int Shifttask { get; set; }
			public bool UpdateStarted { get; set; }
        }
        /// <summary>
        /// CompletedBy is a DateTime here but a string in NewTasking, and LinkedFormID is a long
        /// here but an int there, so values moving between the two need conversion. Responses are
        /// text, and ResponseToDisplay is a separate string.
        /// </summary>
        public class TasksToDo
        {
			public long RecID { get; set; }
			public bool Created { get; set; }
			public string Description { get; set; }
			public DateTime CompletedBy { get; set; }
			public double TaskLat { get; set; }
			public double TaskLong { get; set; }
			public string ResponseText { get; set; }
			public string ResponseCurrency { get; set; }
			public string ResponseNumeric { get; set; }
			public string ResponseDate { get; set; }
			public string ResponsePhoto { get; set; }
			public string ResponseFile { get; set; }
			public string ResponseIncForm { get; set; }
			public long LinkedFormID { get; set; }
			public string DateTimeCompleted { get; set; }
			public string ResponseToDisplay { get; set; }


        }
        /// <summary>
        /// Colour and logo settings as strings with the same names as in StaffDetails; CoID is a
        /// long here but an int in StaffDetails.
        /// </summary>
        public class Theme
        {
			public string Primary { get; set; }
			public string PrimaryDark { get; set; }
			public string ControlNormal { get; set; }
			public string ButtonText { get; set; }
			public string Accent { get; set; }
			public string Gray { get; set; }
			public string LogoBackground { get; set; }
			public string CompanyLogo { get; set; }
			public long CoID { get; set; }
        }

        /// <summary>
        /// Coordinates are floats with about seven significant digits, so a latitude of 51.5074123
        /// is stored as roughly 51.50741. BattLevel, Speed and Acceleration are longs and hold
        /// whole numbers only.
        /// </summary>
        public class TrackData
        {
			public string PosDateTime { get; set; }
			public string StaffName { get; set; }
			public float Longitude { get; set; }
			public float Latitude { get; set; }
			public float Altitude { get; set; }
			public long BattLevel { get; set; }
			public long Speed { get; set; }
			public long Acceleration { get; set; }
			public int MovementType { get; set; }
        }

        /// <summary>
        /// Three phone numbers held as text, so leading zeros and plus signs are kept.
        /// </summary>
        public class Plivo
        {
			public string NumberCalling { get; set; }
			public string NumberToCall { get; set; }
			public string NumberToSpoof { get; set; }
        }

        /// <summary>
        /// UnixTime is a long here, while NFCBackLog carries a member of the same name as a string.
        /// </summary>
        public class QuickRegister
        {
			public string CoShortName { get; set; }
			public string FirstName { get; set; }
			public string LastName { get; set; }
			public string MobileNumber { get; set; }
			public long UnixTime { get; set; }
        }

        /// <summary>
        /// Plain user entry with a long key and name and contact text.
        /// </summary>
        public class Users
        {
            public long ID { get; set; }
            public string ShortName { get; set; }
            public string Email { get; set; }
            public string LastName { get; set; }
            public string FirstName { get; set; }
        }

        /// <summary>
        /// tblId differs in case from HistoryLog.tblID. Newtonsoft.Json writes each under its own
        /// spelling, and on reading it matches either case-insensitively.
        /// </summary>
        public class UpdateResponse
        {

            public string CoDB { get; set; }
            public int ID { get; set; }
            public string MobileNo { get; set; }
            public string PinNo { get; set; }
            public double StaffLongitude { get; set; }
            public double StaffLatitude { get; set; }
            public double StaffAltitude { get; set; }
            public int StaffID { get; set; }
            public long tblId { get; set; }
        }

        /// <summary>
        /// StaffID is a double here, so a value of 42 is written as 42.0; LastLoggedInID is a long.
        /// </summary>
        public class UploadFCMToken
        {
            public string CoDB { get; set; }
            public double StaffID { get; set; }
            public string PushToken { get; set; }
            public string DeviceType { get; set; }
            public long LastLoggedInID { get; set; }
        }

        /// <summary>
        /// One wage slip line and its header in a single class. Pay, hours and totals are doubles
        /// beside preformatted strings (PayRateString, HoursString, NettPayString, GrossPayString),
        /// and nothing here derives the text from the numbers, so both must be set. WageSlipID is a
        /// double.
        /// </summary>
        public class WageSlipContent
        {
            public string VenueName { get; set; }
            public string RoleName { get; set; }

            public DateTime ShiftStart { get; set; }
            public DateTime ShiftFinish { get; set; }
            public long ShiftID { get; set; }
            public string Shift { get; set; }
            public double PayRate { get; set; }
            public string PayRateString { get; set; }
            public double Hours { get; set; }
            public string HoursString { get; set; }
            /// <summary>
            /// NettPay is its own member and is not computed here from Hours and PayRate; 7.5 hours
            /// at 10.0 would only show 75 if the code that fills this class sets it.
            /// </summary>
            public double NettPay { get; set; }
            public string NettPayString { get; set; }
            public string Notes { get; set; }
            public string Date { get; set; }

            public string HeaderContent { get; set; }
            public double WageSlipID { get; set; }
            /// <summary>
            /// ProcessDate, PeriodStart and PeriodFinish are non-nullable, so they read as
            /// DateTime.MinValue until set, while ProcessDateString and Period hold their own text.
            /// </summary>
            public DateTime ProcessDate { get; set; }
            public DateTime PeriodStart { get; set; }
            public DateTime PeriodFinish { get; set; }
            public string ProcessDateString { get; set; }
            public string Period { get; set; }
            public double GrossPay { get; set; }
            public string GrossPayString { get; set; }
            public double TotalHours { get; set; }
            public bool NotesVisibility { get; set; }
            public string HoursRateNettString { get; set; }


        }

        /// <summary>
        /// Welfare alert row with a colour that Newtonsoft.Json skips. AlertType is a long, and all
        /// times, including AlertDateTime, are strings.
        /// </summary>
        public class WelfareNotifications
        {
            [Newtonsoft.Json.JsonIgnore] public Color NotificationColour { get; set; }
            public string CoDB { get; set; }
            public long ID { get; set; }
            public string StaffName { get; set; }
            public string ShiftStart { get; set; }
            public string ShiftFinish { get; set; }
            public string SiteName { get; set; }
            public long RotaShiftID { get; set; }
            public string BookedOnDateTime { get; set; }
            public string BookedOffDateTime { get; set; }
            public long AlertType { get; set; }
            public string AlertDescription { get; set; }
            public string AlertDateTime { get; set; }
            public string NotificationMessage { get; set; }
            public string NotificationIcon { get; set; }
            public string NotificationTitle { get; set; }
        }

        /// <summary>
        /// The dates, NoRequests and Status are all strings; IsUploaded and Required are
        /// independent bools, both false by default.
        /// </summary>
        public class VettingDocuments
        {
            public string DocumentName { get; set; }
            public string RangeFrom { get; set; }
            public string RangeTo { get; set; }
            public string NoRequests { get; set; }
            public string LastRequest { get; set; }
            public string DateReceived { get; set; }
            public string Status { get; set; }
            public string InDate { get; set; }
            public string FilePath { get; set; }
            public long ID { get; set; }
            public bool IsUploaded { get; set; }

            public bool Required { get; set; }
        }

    }
}
