// The app's settings, kept by Plugin.Settings (the Plugin.Settings template: one property per setting, keyed by its name).
using System;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace ZALTALIA.Core.Helpers
{
    /// <summary>
    /// Every member is static, and each property is a thin pair over the platform store. The getter
    /// reads its key on every access and returns the default written in that getter when the key
    /// was never saved. The setter writes at once. Nothing is cached in this class, so every page
    /// sees the same values and they survive an app restart. The key is the property name taken
    /// through nameof, so renaming a property leaves any value saved under the old name unread, and
    /// the property falls back to its default.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Expression-bodied, so CrossSettings.Current is looked up on each access rather than
        /// captured once when the class is first used.
        /// </summary>
        static ISettings AppSettings => CrossSettings.Current;

        // AES shared secret used by Crypto.EncryptAes for the log-in PIN (the backend uses the same value)
        public const string PassNew = "ZALTALIA-PassNew-2019";

        #region Session / identity
        /// <summary>
        /// default(string) makes this read null, not an empty string, until a value is first saved.
        /// Code that concatenates, compares or parses it must allow for null.
        /// </summary>
        public static string CoDB { get => AppSettings.GetValueOrDefault(nameof(CoDB), default(string)); set => AppSettings.AddOrUpdateValue(nameof(CoDB), value); }
        public static int CoID { get => AppSettings.GetValueOrDefault(nameof(CoID), 0); set => AppSettings.AddOrUpdateValue(nameof(CoID), value); }
        /// <summary>
        /// App's NotificationOpened checks this. A non-zero value makes a tapped notification
        /// replace MainPage with MainMenu at once. A value of 0, which is also what it reads before
        /// anything is saved, leaves the notification details stored without changing the page.
        /// </summary>
        public static int StaffID { get => AppSettings.GetValueOrDefault(nameof(StaffID), 0); set => AppSettings.AddOrUpdateValue(nameof(StaffID), value); }
        public static int UserID { get => AppSettings.GetValueOrDefault(nameof(UserID), 0); set => AppSettings.AddOrUpdateValue(nameof(UserID), value); }
        public static string FirstName { get => AppSettings.GetValueOrDefault(nameof(FirstName), ""); set => AppSettings.AddOrUpdateValue(nameof(FirstName), value); }
        public static string LastName { get => AppSettings.GetValueOrDefault(nameof(LastName), ""); set => AppSettings.AddOrUpdateValue(nameof(LastName), value); }
        public static string Surname { get => AppSettings.GetValueOrDefault(nameof(Surname), ""); set => AppSettings.AddOrUpdateValue(nameof(Surname), value); }
        public static string Title { get => AppSettings.GetValueOrDefault(nameof(Title), ""); set => AppSettings.AddOrUpdateValue(nameof(Title), value); }
        public static string Postcode { get => AppSettings.GetValueOrDefault(nameof(Postcode), ""); set => AppSettings.AddOrUpdateValue(nameof(Postcode), value); }
        public static bool BankDetails { get => AppSettings.GetValueOrDefault(nameof(BankDetails), false); set => AppSettings.AddOrUpdateValue(nameof(BankDetails), value); }
        public static string CompanyName { get => AppSettings.GetValueOrDefault(nameof(CompanyName), ""); set => AppSettings.AddOrUpdateValue(nameof(CompanyName), value); }
        public static string CompanyLogo { get => AppSettings.GetValueOrDefault(nameof(CompanyLogo), ""); set => AppSettings.AddOrUpdateValue(nameof(CompanyLogo), value); }
        public static string MobNo { get => AppSettings.GetValueOrDefault(nameof(MobNo), ""); set => AppSettings.AddOrUpdateValue(nameof(MobNo), value); }
        public static bool AreaManager { get => AppSettings.GetValueOrDefault(nameof(AreaManager), false); set => AppSettings.AddOrUpdateValue(nameof(AreaManager), value); }
        public static bool SuperAdmin { get => AppSettings.GetValueOrDefault(nameof(SuperAdmin), false); set => AppSettings.AddOrUpdateValue(nameof(SuperAdmin), value); }
        /// <summary>
        /// Reads as an empty string until saved. This class checks neither its format nor its age;
        /// it only stores and returns whatever string was last written.
        /// </summary>
        public static string AuthToken { get => AppSettings.GetValueOrDefault(nameof(AuthToken), ""); set => AppSettings.AddOrUpdateValue(nameof(AuthToken), value); }
        /// <summary>
        /// Unlike most strings in this region, the default is default(string), so this reads null
        /// until first saved. That lets readers tell "never saved" apart from a saved empty string.
        /// </summary>
        public static string PrivacyPolicyConfirmed { get => AppSettings.GetValueOrDefault(nameof(PrivacyPolicyConfirmed), default(string)); set => AppSettings.AddOrUpdateValue(nameof(PrivacyPolicyConfirmed), value); }
        public static bool PolicyDocument { get => AppSettings.GetValueOrDefault(nameof(PolicyDocument), false); set => AppSettings.AddOrUpdateValue(nameof(PolicyDocument), value); }
        public static bool RememberMe { get => AppSettings.GetValueOrDefault(nameof(RememberMe), false); set => AppSettings.AddOrUpdateValue(nameof(RememberMe), value); }
        /// <summary>
        /// Reads DateTime.MinValue when nothing was saved. Comparing against MinValue is how a
        /// reader can tell that no log-in date has been stored yet.
        /// </summary>
        public static DateTime LogInDate { get => AppSettings.GetValueOrDefault(nameof(LogInDate), DateTime.MinValue); set => AppSettings.AddOrUpdateValue(nameof(LogInDate), value); }
        public static bool LogOut { get => AppSettings.GetValueOrDefault(nameof(LogOut), false); set => AppSettings.AddOrUpdateValue(nameof(LogOut), value); }
        public static bool VerifyUser { get => AppSettings.GetValueOrDefault(nameof(VerifyUser), false); set => AppSettings.AddOrUpdateValue(nameof(VerifyUser), value); }
        /// <summary>
        /// The 0L literal picks the long overload of GetValueOrDefault, so the value is read with
        /// the same type the setter writes it with. A plain 0 would pick the int overload instead.
        /// </summary>
        public static long LastLoggedInID { get => AppSettings.GetValueOrDefault(nameof(LastLoggedInID), 0L); set => AppSettings.AddOrUpdateValue(nameof(LastLoggedInID), value); }
        public static string FirebaseToken { get => AppSettings.GetValueOrDefault(nameof(FirebaseToken), ""); set => AppSettings.AddOrUpdateValue(nameof(FirebaseToken), value); }
        /// <summary>
        /// App's IdsAvailable callback writes the player ID here. It stays an empty string until
        /// that callback has run, so code reading it early in start-up can see "".
        /// </summary>
        public static string OneSigToken { get => AppSettings.GetValueOrDefault(nameof(OneSigToken), ""); set => AppSettings.AddOrUpdateValue(nameof(OneSigToken), value); }
        #endregion

        #region Permissions
        /// <summary>
        /// Every permission in this region defaults to true, so each one reads true until a value
        /// for it has been saved. A saved false is the only way any of them reads false.
        /// </summary>
        public static bool CanApproveAbsences { get => AppSettings.GetValueOrDefault(nameof(CanApproveAbsences), true); set => AppSettings.AddOrUpdateValue(nameof(CanApproveAbsences), value); }
        public static bool CanAddTasks { get => AppSettings.GetValueOrDefault(nameof(CanAddTasks), true); set => AppSettings.AddOrUpdateValue(nameof(CanAddTasks), value); }
        public static bool CanBookAbsences { get => AppSettings.GetValueOrDefault(nameof(CanBookAbsences), true); set => AppSettings.AddOrUpdateValue(nameof(CanBookAbsences), value); }
        public static bool CanEditApplication { get => AppSettings.GetValueOrDefault(nameof(CanEditApplication), true); set => AppSettings.AddOrUpdateValue(nameof(CanEditApplication), value); }
        public static bool CanEditRota { get => AppSettings.GetValueOrDefault(nameof(CanEditRota), true); set => AppSettings.AddOrUpdateValue(nameof(CanEditRota), value); }
        public static bool CanEditTasks { get => AppSettings.GetValueOrDefault(nameof(CanEditTasks), true); set => AppSettings.AddOrUpdateValue(nameof(CanEditTasks), value); }
        public static bool CanManageRota { get => AppSettings.GetValueOrDefault(nameof(CanManageRota), true); set => AppSettings.AddOrUpdateValue(nameof(CanManageRota), value); }
        public static bool CanManageStaff { get => AppSettings.GetValueOrDefault(nameof(CanManageStaff), true); set => AppSettings.AddOrUpdateValue(nameof(CanManageStaff), value); }
        public static bool CanNotifyStaff { get => AppSettings.GetValueOrDefault(nameof(CanNotifyStaff), true); set => AppSettings.AddOrUpdateValue(nameof(CanNotifyStaff), value); }
        public static bool CanViewUploadedDocuments { get => AppSettings.GetValueOrDefault(nameof(CanViewUploadedDocuments), true); set => AppSettings.AddOrUpdateValue(nameof(CanViewUploadedDocuments), value); }
        public static bool CanUploadDeleteUploadedDocuments { get => AppSettings.GetValueOrDefault(nameof(CanUploadDeleteUploadedDocuments), true); set => AppSettings.AddOrUpdateValue(nameof(CanUploadDeleteUploadedDocuments), value); }
        #endregion

        #region Company rules
        /// <summary>
        /// Defaults in this region differ per property. AllowOfflinePosLogs and ChaseDocuments read
        /// true when unsaved, and the other bools here read false.
        /// </summary>
        public static bool DoNotAllowAbsenceByStaff { get => AppSettings.GetValueOrDefault(nameof(DoNotAllowAbsenceByStaff), false); set => AppSettings.AddOrUpdateValue(nameof(DoNotAllowAbsenceByStaff), value); }
        public static bool AllowUpdateBankDetails { get => AppSettings.GetValueOrDefault(nameof(AllowUpdateBankDetails), false); set => AppSettings.AddOrUpdateValue(nameof(AllowUpdateBankDetails), value); }
        public static bool AllowAllStaffToSelfAllocate { get => AppSettings.GetValueOrDefault(nameof(AllowAllStaffToSelfAllocate), false); set => AppSettings.AddOrUpdateValue(nameof(AllowAllStaffToSelfAllocate), value); }
        public static bool HidePaymentAdvice { get => AppSettings.GetValueOrDefault(nameof(HidePaymentAdvice), false); set => AppSettings.AddOrUpdateValue(nameof(HidePaymentAdvice), value); }
        public static bool AllowOfflinePosLogs { get => AppSettings.GetValueOrDefault(nameof(AllowOfflinePosLogs), true); set => AppSettings.AddOrUpdateValue(nameof(AllowOfflinePosLogs), value); }
        public static bool ChaseDocuments { get => AppSettings.GetValueOrDefault(nameof(ChaseDocuments), true); set => AppSettings.AddOrUpdateValue(nameof(ChaseDocuments), value); }
        public static bool EnableExpenseLogs { get => AppSettings.GetValueOrDefault(nameof(EnableExpenseLogs), false); set => AppSettings.AddOrUpdateValue(nameof(EnableExpenseLogs), value); }
        /// <summary>
        /// Stored and returned whole as one string; this class does no splitting or parsing of it.
        /// It reads "" until saved.
        /// </summary>
        public static string AppPagesToShow { get => AppSettings.GetValueOrDefault(nameof(AppPagesToShow), ""); set => AppSettings.AddOrUpdateValue(nameof(AppPagesToShow), value); }
        /// <summary>
        /// Reads null, not "", until saved, because its default is default(string).
        /// </summary>
        public static string ShiftConfirmationMessage { get => AppSettings.GetValueOrDefault(nameof(ShiftConfirmationMessage), default(string)); set => AppSettings.AddOrUpdateValue(nameof(ShiftConfirmationMessage), value); }
        public static bool PreLoadOccurrenceForms { get => AppSettings.GetValueOrDefault(nameof(PreLoadOccurrenceForms), false); set => AppSettings.AddOrUpdateValue(nameof(PreLoadOccurrenceForms), value); }
        /// <summary>
        /// The 0d literal selects the double overload, so reads and writes use the same type; this
        /// and ListenerDeferralTime read 0 until saved.
        /// </summary>
        public static double ListenerDeferralDistance { get => AppSettings.GetValueOrDefault(nameof(ListenerDeferralDistance), 0d); set => AppSettings.AddOrUpdateValue(nameof(ListenerDeferralDistance), value); }
        public static double ListenerDeferralTime { get => AppSettings.GetValueOrDefault(nameof(ListenerDeferralTime), 0d); set => AppSettings.AddOrUpdateValue(nameof(ListenerDeferralTime), value); }
        /// <summary>
        /// Plain int with a 0 default, unlike the long IDs elsewhere in this class; the getter's
        /// literal has to stay in step with the property's type.
        /// </summary>
        public static int PhotoID { get => AppSettings.GetValueOrDefault(nameof(PhotoID), 0); set => AppSettings.AddOrUpdateValue(nameof(PhotoID), value); }
        public static bool UseCustomGPSOnApp { get => AppSettings.GetValueOrDefault(nameof(UseCustomGPSOnApp), false); set => AppSettings.AddOrUpdateValue(nameof(UseCustomGPSOnApp), value); }
        public static bool UsesMIT { get => AppSettings.GetValueOrDefault(nameof(UsesMIT), false); set => AppSettings.AddOrUpdateValue(nameof(UsesMIT), value); }
        #endregion

        #region Theme
        /// <summary>
        /// App's constructor passes each of the seven theme strings through Color.FromHex into the
        /// application resource dictionary under the same names. This happens once, so a value
        /// saved later only takes effect when a new App builds the dictionary again. Each default
        /// is a six-digit hex code such as "#006633", which Color.FromHex accepts.
        /// </summary>
        public static string Primary { get => AppSettings.GetValueOrDefault(nameof(Primary), "#006633"); set => AppSettings.AddOrUpdateValue(nameof(Primary), value); }
        public static string PrimaryDark { get => AppSettings.GetValueOrDefault(nameof(PrimaryDark), "#004d26"); set => AppSettings.AddOrUpdateValue(nameof(PrimaryDark), value); }
        public static string ControlNormal { get => AppSettings.GetValueOrDefault(nameof(ControlNormal), "#eeeeee"); set => AppSettings.AddOrUpdateValue(nameof(ControlNormal), value); }
        public static string ButtonText { get => AppSettings.GetValueOrDefault(nameof(ButtonText), "#ffffff"); set => AppSettings.AddOrUpdateValue(nameof(ButtonText), value); }
        public static string Accent { get => AppSettings.GetValueOrDefault(nameof(Accent), "#f8c028"); set => AppSettings.AddOrUpdateValue(nameof(Accent), value); }
        public static string Gray { get => AppSettings.GetValueOrDefault(nameof(Gray), "#999999"); set => AppSettings.AddOrUpdateValue(nameof(Gray), value); }
        /// <summary>
        /// Shares its default, "#ffffff", with ButtonText, but the two are kept under separate
        /// keys. Changing one does not change the other.
        /// </summary>
        public static string LogoBackground { get => AppSettings.GetValueOrDefault(nameof(LogoBackground), "#ffffff"); set => AppSettings.AddOrUpdateValue(nameof(LogoBackground), value); }
        #endregion

        #region Device / location
        /// <summary>
        /// Device strings read "" until saved, and are stored exactly as written with no format
        /// checks.
        /// </summary>
        public static string IPAddress { get => AppSettings.GetValueOrDefault(nameof(IPAddress), ""); set => AppSettings.AddOrUpdateValue(nameof(IPAddress), value); }
        public static string OS { get => AppSettings.GetValueOrDefault(nameof(OS), ""); set => AppSettings.AddOrUpdateValue(nameof(OS), value); }
        public static string Browser { get => AppSettings.GetValueOrDefault(nameof(Browser), ""); set => AppSettings.AddOrUpdateValue(nameof(Browser), value); }
        public static string BrowserVersion { get => AppSettings.GetValueOrDefault(nameof(BrowserVersion), ""); set => AppSettings.AddOrUpdateValue(nameof(BrowserVersion), value); }
        /// <summary>
        /// Latitude and Longitude are decimal, read with a 0m default so the decimal overload is
        /// chosen. Altitude below is a double and uses 0d for the same reason.
        /// </summary>
        public static decimal Latitude { get => AppSettings.GetValueOrDefault(nameof(Latitude), 0m); set => AppSettings.AddOrUpdateValue(nameof(Latitude), value); }
        public static decimal Longitude { get => AppSettings.GetValueOrDefault(nameof(Longitude), 0m); set => AppSettings.AddOrUpdateValue(nameof(Longitude), value); }
        /// <summary>
        /// Reads DateTime.MinValue until a time is saved. That lets a reader tell a stored time
        /// from "never set".
        /// </summary>
        public static DateTime StaffLatLongTime { get => AppSettings.GetValueOrDefault(nameof(StaffLatLongTime), DateTime.MinValue); set => AppSettings.AddOrUpdateValue(nameof(StaffLatLongTime), value); }
        public static double Altitude { get => AppSettings.GetValueOrDefault(nameof(Altitude), 0d); set => AppSettings.AddOrUpdateValue(nameof(Altitude), value); }
        /// <summary>
        /// SiteLat and SiteLong are kept apart from ViewSiteLat and ViewSiteLong under their own
        /// keys. Writing one pair leaves the other unchanged.
        /// </summary>
        public static decimal SiteLat { get => AppSettings.GetValueOrDefault(nameof(SiteLat), 0m); set => AppSettings.AddOrUpdateValue(nameof(SiteLat), value); }
        public static decimal SiteLong { get => AppSettings.GetValueOrDefault(nameof(SiteLong), 0m); set => AppSettings.AddOrUpdateValue(nameof(SiteLong), value); }
        public static decimal ViewSiteLat { get => AppSettings.GetValueOrDefault(nameof(ViewSiteLat), 0m); set => AppSettings.AddOrUpdateValue(nameof(ViewSiteLat), value); }
        public static decimal ViewSiteLong { get => AppSettings.GetValueOrDefault(nameof(ViewSiteLong), 0m); set => AppSettings.AddOrUpdateValue(nameof(ViewSiteLong), value); }
        public static string MapDisplay { get => AppSettings.GetValueOrDefault(nameof(MapDisplay), ""); set => AppSettings.AddOrUpdateValue(nameof(MapDisplay), value); }
        public static string VenueName { get => AppSettings.GetValueOrDefault(nameof(VenueName), ""); set => AppSettings.AddOrUpdateValue(nameof(VenueName), value); }
        public static bool LocationNotSupported { get => AppSettings.GetValueOrDefault(nameof(LocationNotSupported), false); set => AppSettings.AddOrUpdateValue(nameof(LocationNotSupported), value); }
        public static bool GPSWarning { get => AppSettings.GetValueOrDefault(nameof(GPSWarning), false); set => AppSettings.AddOrUpdateValue(nameof(GPSWarning), value); }
        #endregion

        #region Navigation / page state
        /// <summary>
        /// App sets this to 2 in NotificationOpened before deciding whether to switch MainPage. It
        /// reads 0 until first saved, then keeps the last value written, across restarts too.
        /// </summary>
        public static int PageNavigation { get => AppSettings.GetValueOrDefault(nameof(PageNavigation), 0); set => AppSettings.AddOrUpdateValue(nameof(PageNavigation), value); }
        public static bool IsApplicationPage { get => AppSettings.GetValueOrDefault(nameof(IsApplicationPage), false); set => AppSettings.AddOrUpdateValue(nameof(IsApplicationPage), value); }
        public static bool OpenVettingDoc { get => AppSettings.GetValueOrDefault(nameof(OpenVettingDoc), false); set => AppSettings.AddOrUpdateValue(nameof(OpenVettingDoc), value); }
        /// <summary>
        /// The IDs in this region mix int and long: InspectStaffID is an int, while InspectShiftID
        /// and StaffShiftID are long. Each getter's literal, 0 or 0L, matches its property's type
        /// so the same overload reads what the setter wrote.
        /// </summary>
        public static int InspectStaffID { get => AppSettings.GetValueOrDefault(nameof(InspectStaffID), 0); set => AppSettings.AddOrUpdateValue(nameof(InspectStaffID), value); }
        public static string StaffName { get => AppSettings.GetValueOrDefault(nameof(StaffName), ""); set => AppSettings.AddOrUpdateValue(nameof(StaffName), value); }
        public static long InspectShiftID { get => AppSettings.GetValueOrDefault(nameof(InspectShiftID), 0L); set => AppSettings.AddOrUpdateValue(nameof(InspectShiftID), value); }
        public static long StaffShiftID { get => AppSettings.GetValueOrDefault(nameof(StaffShiftID), 0L); set => AppSettings.AddOrUpdateValue(nameof(StaffShiftID), value); }
        public static string StaffVenueName { get => AppSettings.GetValueOrDefault(nameof(StaffVenueName), ""); set => AppSettings.AddOrUpdateValue(nameof(StaffVenueName), value); }
        /// <summary>
        /// Defaults to -1 rather than 0, so a saved 0 stays distinct from the unsaved state.
        /// </summary>
        public static int ManagementSelectedRange { get => AppSettings.GetValueOrDefault(nameof(ManagementSelectedRange), -1); set => AppSettings.AddOrUpdateValue(nameof(ManagementSelectedRange), value); }
        public static bool NavToManagement { get => AppSettings.GetValueOrDefault(nameof(NavToManagement), false); set => AppSettings.AddOrUpdateValue(nameof(NavToManagement), value); }
        public static bool DefaultShowSiteDocs { get => AppSettings.GetValueOrDefault(nameof(DefaultShowSiteDocs), false); set => AppSettings.AddOrUpdateValue(nameof(DefaultShowSiteDocs), value); }
        public static bool ProminentDisclosureDisplayed { get => AppSettings.GetValueOrDefault(nameof(ProminentDisclosureDisplayed), false); set => AppSettings.AddOrUpdateValue(nameof(ProminentDisclosureDisplayed), value); }
        public static bool BookedOn { get => AppSettings.GetValueOrDefault(nameof(BookedOn), false); set => AppSettings.AddOrUpdateValue(nameof(BookedOn), value); }
        /// <summary>
        /// CurrentShiftID is a long, while OccurrenceShiftID further down is an int. Values can't
        /// be copied between them without a conversion.
        /// </summary>
        public static long CurrentShiftID { get => AppSettings.GetValueOrDefault(nameof(CurrentShiftID), 0L); set => AppSettings.AddOrUpdateValue(nameof(CurrentShiftID), value); }
        public static int CurrentVenueID { get => AppSettings.GetValueOrDefault(nameof(CurrentVenueID), 0); set => AppSettings.AddOrUpdateValue(nameof(CurrentVenueID), value); }
        public static int OccurrenceShiftID { get => AppSettings.GetValueOrDefault(nameof(OccurrenceShiftID), 0); set => AppSettings.AddOrUpdateValue(nameof(OccurrenceShiftID), value); }
        public static int OccurrenceVenueID { get => AppSettings.GetValueOrDefault(nameof(OccurrenceVenueID), 0); set => AppSettings.AddOrUpdateValue(nameof(OccurrenceVenueID), value); }
        #endregion

        #region Application wizard
        /// <summary>
        /// Wizard values are kept as whole strings that read "" until saved. Any structure inside
        /// them is left to the code that writes and reads them.
        /// </summary>
        public static string ApplicationProfile { get => AppSettings.GetValueOrDefault(nameof(ApplicationProfile), ""); set => AppSettings.AddOrUpdateValue(nameof(ApplicationProfile), value); }
        public static string ApplicationQuestions { get => AppSettings.GetValueOrDefault(nameof(ApplicationQuestions), ""); set => AppSettings.AddOrUpdateValue(nameof(ApplicationQuestions), value); }
        public static string Counties { get => AppSettings.GetValueOrDefault(nameof(Counties), ""); set => AppSettings.AddOrUpdateValue(nameof(Counties), value); }
        public static string Countries { get => AppSettings.GetValueOrDefault(nameof(Countries), ""); set => AppSettings.AddOrUpdateValue(nameof(Countries), value); }
        public static string PDFLink { get => AppSettings.GetValueOrDefault(nameof(PDFLink), ""); set => AppSettings.AddOrUpdateValue(nameof(PDFLink), value); }
        public static string WebsiteLink { get => AppSettings.GetValueOrDefault(nameof(WebsiteLink), ""); set => AppSettings.AddOrUpdateValue(nameof(WebsiteLink), value); }
        public static string PDFsString { get => AppSettings.GetValueOrDefault(nameof(PDFsString), ""); set => AppSettings.AddOrUpdateValue(nameof(PDFsString), value); }
        public static bool CompanyPolicy { get => AppSettings.GetValueOrDefault(nameof(CompanyPolicy), false); set => AppSettings.AddOrUpdateValue(nameof(CompanyPolicy), value); }
        public static string EmploymentReferences { get => AppSettings.GetValueOrDefault(nameof(EmploymentReferences), ""); set => AppSettings.AddOrUpdateValue(nameof(EmploymentReferences), value); }
        public static string HouseNameNo { get => AppSettings.GetValueOrDefault(nameof(HouseNameNo), ""); set => AppSettings.AddOrUpdateValue(nameof(HouseNameNo), value); }
        public static string Town { get => AppSettings.GetValueOrDefault(nameof(Town), ""); set => AppSettings.AddOrUpdateValue(nameof(Town), value); }
        public static string District { get => AppSettings.GetValueOrDefault(nameof(District), ""); set => AppSettings.AddOrUpdateValue(nameof(District), value); }
        public static string County { get => AppSettings.GetValueOrDefault(nameof(County), ""); set => AppSettings.AddOrUpdateValue(nameof(County), value); }
        public static string Country { get => AppSettings.GetValueOrDefault(nameof(Country), ""); set => AppSettings.AddOrUpdateValue(nameof(Country), value); }
        public static string EmailAddress { get => AppSettings.GetValueOrDefault(nameof(EmailAddress), ""); set => AppSettings.AddOrUpdateValue(nameof(EmailAddress), value); }
        public static string JobTitle { get => AppSettings.GetValueOrDefault(nameof(JobTitle), ""); set => AppSettings.AddOrUpdateValue(nameof(JobTitle), value); }
        /// <summary>
        /// Unlike the other wizard strings, this reads null until saved, because its default is
        /// default(string).
        /// </summary>
        public static string StartDate { get => AppSettings.GetValueOrDefault(nameof(StartDate), default(string)); set => AppSettings.AddOrUpdateValue(nameof(StartDate), value); }
        #endregion

        #region Occurrences / tasking
        /// <summary>
        /// Both preload strings read "" until saved and are stored whole.
        /// </summary>
        public static string OccurrenceFormsPreLoad { get => AppSettings.GetValueOrDefault(nameof(OccurrenceFormsPreLoad), ""); set => AppSettings.AddOrUpdateValue(nameof(OccurrenceFormsPreLoad), value); }
        public static string OccurrenceQuestionsPreLoad { get => AppSettings.GetValueOrDefault(nameof(OccurrenceQuestionsPreLoad), ""); set => AppSettings.AddOrUpdateValue(nameof(OccurrenceQuestionsPreLoad), value); }
        public static string ExistingOccurrence { get => AppSettings.GetValueOrDefault(nameof(ExistingOccurrence), ""); set => AppSettings.AddOrUpdateValue(nameof(ExistingOccurrence), value); }
        /// <summary>
        /// A long, read with 0L; it reads 0 until an occurrence ID is saved.
        /// </summary>
        public static long HistoricalOccurrenceID { get => AppSettings.GetValueOrDefault(nameof(HistoricalOccurrenceID), 0L); set => AppSettings.AddOrUpdateValue(nameof(HistoricalOccurrenceID), value); }
        public static int ChildOccurrenceFormID { get => AppSettings.GetValueOrDefault(nameof(ChildOccurrenceFormID), 0); set => AppSettings.AddOrUpdateValue(nameof(ChildOccurrenceFormID), value); }
        public static int LinkedFormID { get => AppSettings.GetValueOrDefault(nameof(LinkedFormID), 0); set => AppSettings.AddOrUpdateValue(nameof(LinkedFormID), value); }
        public static bool AudioOccurrenceOnly { get => AppSettings.GetValueOrDefault(nameof(AudioOccurrenceOnly), false); set => AppSettings.AddOrUpdateValue(nameof(AudioOccurrenceOnly), value); }
        public static string OccurrenceBackLog { get => AppSettings.GetValueOrDefault(nameof(OccurrenceBackLog), ""); set => AppSettings.AddOrUpdateValue(nameof(OccurrenceBackLog), value); }
        public static string TagBackLog { get => AppSettings.GetValueOrDefault(nameof(TagBackLog), ""); set => AppSettings.AddOrUpdateValue(nameof(TagBackLog), value); }
        public static string TaskDescription { get => AppSettings.GetValueOrDefault(nameof(TaskDescription), ""); set => AppSettings.AddOrUpdateValue(nameof(TaskDescription), value); }
        /// <summary>
        /// Stored as a long with a 0L default, matching its setter's type.
        /// </summary>
        public static long TaskID { get => AppSettings.GetValueOrDefault(nameof(TaskID), 0L); set => AppSettings.AddOrUpdateValue(nameof(TaskID), value); }
        public static string Tag { get => AppSettings.GetValueOrDefault(nameof(Tag), ""); set => AppSettings.AddOrUpdateValue(nameof(Tag), value); }
        public static string QuickTag { get => AppSettings.GetValueOrDefault(nameof(QuickTag), ""); set => AppSettings.AddOrUpdateValue(nameof(QuickTag), value); }
        #endregion

        #region History / notifications
        /// <summary>
        /// App's NotificationOpened fills this and NotificationTitle from the tapped notification's
        /// payload. They keep those values, across restarts too, until the next tapped notification
        /// overwrites them.
        /// </summary>
        public static string NotificationBody { get => AppSettings.GetValueOrDefault(nameof(NotificationBody), ""); set => AppSettings.AddOrUpdateValue(nameof(NotificationBody), value); }
        public static string NotificationTitle { get => AppSettings.GetValueOrDefault(nameof(NotificationTitle), ""); set => AppSettings.AddOrUpdateValue(nameof(NotificationTitle), value); }
        /// <summary>
        /// App derives this as ShiftShareID != 0. For example, ShiftShareID 57 gives true and 0
        /// gives false. Setting ShiftShareID on its own does not update this flag.
        /// </summary>
        public static bool IsAShiftOffer { get => AppSettings.GetValueOrDefault(nameof(IsAShiftOffer), false); set => AppSettings.AddOrUpdateValue(nameof(IsAShiftOffer), value); }
        /// <summary>
        /// App fills this from additionalData["ShiftShareID"] through Convert.ToInt64, and the 0L
        /// default keeps it on the long overload.
        /// </summary>
        public static long ShiftShareID { get => AppSettings.GetValueOrDefault(nameof(ShiftShareID), 0L); set => AppSettings.AddOrUpdateValue(nameof(ShiftShareID), value); }
        /// <summary>
        /// App fills this from the payload key "ID", not "QuestionID", through Convert.ToInt32. It
        /// reads 0 until a notification has been tapped.
        /// </summary>
        public static int QuestionID { get => AppSettings.GetValueOrDefault(nameof(QuestionID), 0); set => AppSettings.AddOrUpdateValue(nameof(QuestionID), value); }
        #endregion
    }
}
