/*
 * Uploads the device push token with staff and device details through the authenticated POST, and
 * on success records the token and the current staff ID in settings. Failures are written to the
 * audit log instead of being thrown.
 */
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZALTALIA.Core
{
    public class ProcessPushToken
    {
        public static async void PushProcesses(string OneSigtoken)
        {
            try
            {
                // Breadcrumb failures are swallowed so they never block the upload.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("PushProcess, ProcessPushToken");
            }
            catch (Exception)
            {

            }
            try
            {
                string tokenJson;
                Utils.UploadFCMToken TokenReq = new Utils.UploadFCMToken
                {
                    CoDB = Helpers.Settings.CoDB,
                    StaffID = Helpers.Settings.StaffID,
                    PushToken = OneSigtoken,
                    DeviceType = "Manufacturer: " + DeviceInfo.Manufacturer + " Model: " + DeviceInfo.Model + " OS: " + DeviceInfo.VersionString,
                    LastLoggedInID = Helpers.Settings.LastLoggedInID
                };

                tokenJson = JsonConvert.SerializeObject(TokenReq);

                HttpResponseMessage message = await LetsGetData.PostDataAuth("https://www.staffapp.example/api/staff/PushToken2019", tokenJson);
                _ = message.Content.ReadAsStringAsync().Result;

                // Only a successful status updates settings; LastLoggedInID then equals StaffID,
                // which the next upload sends.
                if (message.IsSuccessStatusCode)
                {
                    Helpers.Settings.FirebaseToken = TokenReq.PushToken;
                    Helpers.Settings.LastLoggedInID = Helpers.Settings.StaffID;
                }
                else
                {
                    string ErrorMessage = "There has been an error posting the device OneSignal token: " + OneSigtoken;
                    new Audit().AuditLog(ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                string ErrorMessage = "There has been an error posting the device FCM token (Main Menu): " + ex.Message;
                new Audit().AuditLog(ErrorMessage);
            }
        }
    }
}
