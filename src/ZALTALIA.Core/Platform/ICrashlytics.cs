/*
 * Declares platform calls that pass login details, a log text, or the current page name to
 * Crashlytics.
 */
namespace ZALTALIA.Core
{
    public interface ICrashlytics
    {
        void UpdateCrashlyticsLogIn(string Name, string Identification, string CrashlyticsLog);
        void UpdateCrashlytics(string pageName);
    }
        
}
