/*
 * Builds the application form as tabs in a fixed order, choosing between applicant mode and staff
 * mode. Staff mode holds when Settings.StaffID or Settings.InspectStaffID is non-zero; it adds a
 * Documents tab just before the last one and labels the last tab "Update" instead of "Finish". It
 * also raises Settings.IsApplicationPage for the rest of the app.
 */
using Xamarin.Forms;
using ZALTALIA.Core.Helpers;

namespace ZALTALIA.Core
{
    /// <summary>
    /// The application form: one tab per section, the update/finish tab last.
    /// Opened after an applicant registers (LogIn) and as "User Details" for staff (MainMenu).
    /// </summary>
    public class ApplicationPage : TabbedPage
    {
        public ApplicationPage()
        {
            try
            {
                // Any exception from crash logging is swallowed, so the page is still built.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("ApplicationPage, ApplicationPage");
            }
            catch { }

            Settings.IsApplicationPage = true;
            Title = Settings.CompanyName;
            bool staff = Settings.StaffID != 0 || Settings.InspectStaffID != 0;

            Children.Add(new ApplicationPersonDetailsPage { Title = "Details" });
            Children.Add(new ApplicationAddressHistoryPage { Title = "Addresses" });
            Children.Add(new ApplicationEmploymentRefPage { Title = "Employment" });
            Children.Add(new ApplicationPersonalRefPage { Title = "References" });
            Children.Add(new ApplicationCustomQuestionsPage { Title = "Questions" });
            VettingDocuments vetting = null;
            if (staff)
            {
                vetting = new VettingDocuments { Title = "Documents" };
                Children.Add(vetting);
            }
            Children.Add(new FinishApplicationPage { Title = staff ? "Update" : "Finish" });

            // For an applicant, vetting stays null, so OpenVettingDoc is ignored and the first
            // tab, Details, stays selected.
            if (Settings.OpenVettingDoc && vetting != null)
            {
                CurrentPage = vetting;
            }
        }
    }
}
