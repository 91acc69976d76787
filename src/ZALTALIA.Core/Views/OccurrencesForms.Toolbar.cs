/*
 * Builds the toolbar of the occurrences form page: Camera, Microphone and Save items, an iOS
 * picker setting, and a zero badge on the first item. Save walks FormQuestions in order and calls
 * Save(false) only if no required question is left unanswered. Any setup exception is written to
 * the audit log and not rethrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Acr.UserDialogs;
using ZALTALIA.Core.Controls;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Settings;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Plugin.AudioRecorder;
using Plugin.Geolocator;
using Utils;

namespace ZALTALIA.Core
{
    public partial class OccurrencesForms : ContentPage
    {
        void HandleOccurrencesForms()
		{
		    // Runs on the UI thread because it changes the toolbar and picker; the caller returns
		    // before the items exist.
		    Device.BeginInvokeOnMainThread(async () =>
		    {
		        // Crash breadcrumb; a failure here is ignored so setup still goes on.
		        try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("HandleOccurrencesforms, OccurrencesForms"); }
		        catch { }

		        try
		        {
		            ToolbarItems.Add(new ToolbarItem("Camera", "camera.png", HandleCamera));
		            ToolbarItems.Add(new ToolbarItem("Microphone", "mic.png", async () => { await RecordAudio(); }));
		            ToolbarItems.Add(new ToolbarItem("Save", "save.png", () =>
		            {
		                Task.Run(async () =>
		                {
		                    foreach (var i in FormQuestions)
		                    {
		                        // An answer counts unless it is null, empty or the literal
		                        // "(null)"; such a question has its requirement cleared for good.
		                        if (i.Required == 1 && i.Answer != null && i.Answer != "" && i.Answer != "(null)")
		                        {
		                            i.Required = 0;
		                        }

		                        // The first required question still unanswered shows the alert and
		                        // stops the save. Questions before it stay cleared.
		                        if (i.Required == 1)
		                        {
		                            await UserDialogs.Instance.ConfirmAsync("You must complete all required questions before saving your form. These are marked with checkboxes! All answered questions will be marked with a tick.", "Alert", "Ok");
		                            return;
		                        }
		                    }
		                    await Save(false);
		                });
		            }));
		            if (Device.RuntimePlatform == global::Xamarin.Forms.Device.iOS)
		            {
		                // With Immediately, an iOS picker updates its selection while the wheel
		                // scrolls, rather than when Done is tapped.
		                FormPicker.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUpdateMode(Xamarin.Forms.PlatformConfiguration.iOSSpecific.UpdateMode.Immediately);
		            }

		            // First() is Camera only if the toolbar started empty.
		            DependencyService.Get<IToolbarItemBadgeService>().SetBadge(this, ToolbarItems.First(), Convert.ToString(0), Color.Red, Color.White);

		        }
		        catch (Exception ex)
		        {
		            // Items added before the failure stay on the toolbar.
		            string Error = "There was an error whilst handling occurrence forms (Occurrences Forms): " + ex.Message;
		            new Audit().AuditLog(Error);
		        }
		    });
		}
    }
}
