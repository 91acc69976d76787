/*
 * Shows a role-specific help guide as a PDF. The constructor starts an unawaited download that
 * picks the manager or staff guide from a settings flag. It saves the bytes through a platform
 * save service and points the PDF view at the location that service returns. The frame then fades
 * in whether or not the download succeeded, and the hardware back button is swallowed.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpPDF : ContentPage
    {
        public HelpPDF()
        {
            // Any exception from the crash-logging breadcrumb is discarded, so logging can never
            // stop the page from being built.
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("HelpPDF, HelpPDF"); } catch { }
            InitializeComponent();
            // InitializeComponent must run first because DownloadPDFS uses PDFView and HelpFrame;
            // the call is not awaited, so the constructor returns while the download is still in
            // progress.
            DownloadPDFS();
        }

        public async void DownloadPDFS()
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("DownloadPDFS, HelpPDF"); } catch { }

            // The overlay stays up until Hide further down, which is reached after both a
            // successful load and a caught error.
            var Loading = Acr.UserDialogs.UserDialogs.Instance.Loading("Loading Help Document", null, null, true);
            if(ZALTALIA.Core.Helpers.Settings.AreaManager)
            {
                try
                {

                    byte[] PDFData;

                    PDFData = await LetsGetData.GetByteArray("https://www.rota-portal.example/UploadedFile/Help/AppGuideForManagers.pdf");
                    PDFView.Uri = DependencyService.Get<ISaveAndLoad>().SaveReturn("AppGuideForManagers.pdf", PDFData);

                                    
                }
                catch (Exception e)
                {
                    // After the alert and audit entry, execution falls through, so the overlay is
                    // still hidden and the frame is shown without a loaded document.
                    await DisplayAlert("Alert", "There was an error getting this document, please contact a manager or app support if the problem persists.", "Ok");
            
                    string Msg = "There was an error getting document: AppGuideForManagers.pdf (HelpPDF): " + e.Message;
                    new Audit().AuditLog(Msg);
                }
}
            else
            {
                try
                {

                    byte[] PDFData;

                    PDFData = await LetsGetData.GetByteArray("https://www.rota-portal.example/UploadedFile/Help/AppGuideForStaff.pdf");
                    PDFView.Uri = DependencyService.Get<ISaveAndLoad>().SaveReturn("AppGuideForStaff.pdf", PDFData);

                }
                catch (Exception e)
                {
                    await DisplayAlert("Alert", "There was an error getting this document, please contact a manager or app support if the problem persists.", "Ok");

                    string Msg = "There was an error getting document: AppGuideForStaff.pdf (HelpPDF): " + e.Message;
                    new Audit().AuditLog(Msg);
                    
                }
            }

            Loading.Hide();
            // Opacity is set to zero before the frame is made visible, so it fades in from
            // transparent over 250 ms instead of flashing in.
            HelpFrame.Opacity = 0;
            HelpFrame.IsVisible = true;
            await HelpFrame.FadeTo(1, 250);
        }

        protected override bool OnBackButtonPressed()
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnBackButtonPressed, HelpPDF"); } catch { }
            // Returning true marks the back press as handled, so the hardware back button does not
            // navigate away from this page.
            return true;
        }
    }
}
