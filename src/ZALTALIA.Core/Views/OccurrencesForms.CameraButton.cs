/*
 * Handles the camera button on an occurrences form. It requests camera permission, then storage
 * permission, and stops with an alert if either comes back Unknown, Denied or Disabled. Once both
 * pass, an action sheet offers to take a photo or pick one from the device. After either action
 * finishes, the badge count on the first toolbar item goes up by one. Any exception shows a
 * generic alert and is written to the audit log.
 */
using Acr.UserDialogs;
using ZALTALIA;
using ZALTALIA.Core.Helpers;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Linq;
using Syncfusion.XForms.Core;

using Syncfusion.SfPicker.XForms;
using Device = Xamarin.Forms.Device;
using Xamarin.Forms;
using Plugin.Media;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    public partial class OccurrencesForms : ContentPage
    {
        async void HandleCamera(object sender, EventArgs e)
        {
            try
            {
                ////// Get permission status for camera
                PermissionStatus status = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();

                // Only these three statuses block; any other status moves on to the storage
                // request.
                if (status == PermissionStatus.Unknown || status == PermissionStatus.Denied || status == PermissionStatus.Disabled)
                {
                    await DisplayAlert("Permissions Not Granted", "Camera permission is necessary for this fucntionality.", "Ok");
                }
                else
                {
                    // Storage is requested only after the camera check passes, so a camera refusal
                    // never leads to a second prompt.
                    PermissionStatus storageStatus = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();

                    if (storageStatus == PermissionStatus.Unknown || storageStatus == PermissionStatus.Denied || storageStatus == PermissionStatus.Disabled)
                    {
                        await DisplayAlert("Permissions Not Granted", "Media library permissions is necessary for this functionality.", "Ok");
                    }
                    else 
                    {
                        ////// If permission is granted
                        string status2 = await UserDialogs.Instance.ActionSheetAsync("Select photo from the device or take a photo?", "Cancel", null, null, "Take Photo", "Select Photo From Device");

                        // The answer is matched against the button labels given to
                        // ActionSheetAsync, so these strings must stay in step with them; any
                        // answer other than these two goes to the device picker.
                        if (status2 == "Take Photo")
                        {
                            await TakePhoto();
                        }
                        else if (status2 != "Cancel")
                        {
                            await UploadPhoto();
                        }
                        else
                        {
                            // Cancelling returns before the badge update, so the count grows only
                            // after a photo action.
                            return;
                        }

                        // For example, a count of 2 becomes 3 and is shown as "3" in red with
                        // white text.
                        BadgeCount++;
                        DependencyService.Get<IToolbarItemBadgeService>().SetBadge(this, ToolbarItems.First(), Convert.ToString(BadgeCount), Color.Red, Color.White);
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Alert", "There has been an error opening the camera. Please try again.", "Ok");

                // Only the exception message is kept in the audit entry.
                new Audit().AuditLog("There was an error whilst opening the camera (Occurrences Forms): " + ex.Message);
            }
            finally
            {
                try
                {
                    // This runs after success, cancel or failure, and its own errors are swallowed
                    // so they cannot escape the finally block.
                    DependencyService.Get<ICrashlytics>().UpdateCrashlytics("HandleCamera, OccurrencesForms");
                }
                catch (Exception) { /* Do nothing as this is not required */ }
            }
        }
    }
}
