/*
 * Provides the platform services that shared code fetches through Xamarin.Forms DependencyService.
 * The assembly attributes register five classes, so DependencyService.Get of each interface
 * resolves to one of them, by default a single shared instance whose properties persist between
 * calls. Crashlytics and UpdateNativeColours only keep the last values handed to them, and
 * LocationConsent completes at once. SaveAndLoad writes downloaded bytes into a ZALTALIA folder
 * and hands back the path, and AppHandler asks the operating system to open a URI and reports
 * success as a bool.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZALTALIA.Core.Helpers;

[assembly: Dependency(typeof(ZALTALIA.Core.Crashlytics))]
[assembly: Dependency(typeof(ZALTALIA.Core.LocationConsent))]
[assembly: Dependency(typeof(ZALTALIA.Core.UpdateNativeColours))]
[assembly: Dependency(typeof(ZALTALIA.Core.SaveAndLoad))]
[assembly: Dependency(typeof(ZALTALIA.Core.Platform.AppHandler))]
namespace ZALTALIA.Core
{
    /// <summary>
    /// Keeps the user and the last page/log line a crash report would carry
    /// </summary>
    public class Crashlytics : ICrashlytics
    {
        public string UserName { get; private set; }
        public string UserIdentification { get; private set; }
        public string LastLog { get; private set; }

        /// <summary>
        /// Sets all three values at once and replaces any earlier user; UpdateCrashlytics below
        /// changes only LastLog, so the user survives page changes. Pages pass a "Class, Method"
        /// string such as "ApplicationPage, ApplicationPage".
        /// </summary>
        public void UpdateCrashlyticsLogIn(string Name, string Identification, string CrashlyticsLog)
        {
            UserName = Name;
            UserIdentification = Identification;
            LastLog = CrashlyticsLog;
        }

        public void UpdateCrashlytics(string pageName)
        {
            LastLog = pageName;
        }
    }

    /// <summary>
    /// Location consent: granted on this host
    /// </summary>
    public class LocationConsent : ILocationConsent
    {
        /// <summary>
        /// Nothing is asked of the user, and the completed task lets callers await it with no
        /// delay.
        /// </summary>
        public Task GetLocationConsent()
        {
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Keeps the colours of the status bar and accents
    /// </summary>
    public class UpdateNativeColours : IUpdateNativeColours
    {
        public string PrimaryDark { get; private set; }
        public string Accent { get; private set; }

        public void UpdateColour(string PrimaryDarkColour, string AccentColour)
        {
            PrimaryDark = PrimaryDarkColour;
            Accent = AccentColour;
        }
    }

    /// <summary>
    /// Saves downloaded files (PDFs) in the app's data folder
    /// </summary>
    public class SaveAndLoad : ISaveAndLoad
    {
        private static string Folder
        {
            get
            {
                // GetFolderPath gives an empty string when the folder is not available, so the
                // temporary folder is the fallback. The getter runs on every access, and
                // CreateDirectory does nothing when the folder already exists.
                string data = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string folder = Path.Combine(data != "" ? data : Path.GetTempPath(), "ZALTALIA");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        // the application's GDPR statement: shown from Settings.PDFLink
        public void Save(string PDFFileName, byte[] PDFByteArray)
        {
            Settings.PDFLink = SaveReturn(PDFFileName, PDFByteArray);
        }

        public string SaveReturn(string PDFFileName, byte[] PDFByteArray)
        {
            string path = Path.Combine(Folder, Path.GetFileName(PDFFileName)); // a document's address keeps only its file name
            // A file of the same name is overwritten, so "a/report.pdf" and "b/report.pdf" both
            // end up at Folder/report.pdf.
            File.WriteAllBytes(path, PDFByteArray);
            return path;
        }

        public string SaveCompanyDocs(string PDFFileName, byte[] PDFByteArray)
        {
            return SaveReturn(PDFFileName, PDFByteArray);
        }

        public void SaveC247GDPR(string PDFFileName, byte[] PDFByteArray)
        {
            // Unlike Save, this leaves Settings.PDFLink as it was.
            SaveReturn(PDFFileName, PDFByteArray);
        }
    }
}

namespace ZALTALIA.Core.Platform
{
    public class AppHandler : IAppHandler
    {
        public async Task<bool> LaunchApp(string uri)
        {
            // A malformed or relative uri makes the Uri constructor throw, and that, like a failed
            // launch, becomes false.
            try
            {
                await Launcher.OpenAsync(new Uri(uri));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
