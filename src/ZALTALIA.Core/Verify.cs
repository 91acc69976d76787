using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Com.OneSignal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Net.Http;

namespace ZALTALIA.Core
{
    internal class VerifyIndividual
    {
        //Async method for just verifying an individuals authentication
        public async static Task VerifyLogIn()
        {
            try //Update the crashlytics file with current page incase of crash
            {
                DependencyService
                    .Get<ICrashlytics>()
                    .UpdateCrashlytics(pageName: "VerifyIndividual, MainMenu");
            }
            catch //Keep native code certain of result
            {
            }
            
            // Every path below hides this dialog, and the final Hide after the try repeats it.
            IProgressDialog loading = UserDialogs.Instance.Loading(title: "Checking Authorisation", //Create a loading dialog for user
                                                                   cancelText: null,
                                                                   onCancel: null,
                                                                   maskType: null);
            try
            {
                // OS code sent with the login: 1 for Android, 2 for iOS, 0 for anything else.
                var os = 0;
                if (Device.RuntimePlatform == Device.Android) //If on android
                {
                    os = 1; //Set the OS code
                }
                else if (Device.RuntimePlatform == Device.iOS) //If on iOS
                {
                    os = 2; //Set the OS code
                }
                else //Web, UWP etc
                {
                    os = 0; //Set the OS code
                }
                
                //Set the password info
                var plainString = Helpers.Settings.PassNew; //Get the password to encrypt
                // A new 16-byte salt on each call, sent as Salty next to the encrypted password.
                var salt = Crypto.CreateSalt(16); //Create the salt
                // Encrypts Settings.PassNew using the stored Password and the salt.
                var encrypted = Crypto.EncryptAes(await SecureStorage.GetAsync("Password"), plainString, salt); //Encrypt the data
                // The streams hold the bytes unchanged. ToArray hands them back for Base64.
                var CryptStreamSalt = new System.IO.MemoryStream(salt); //Encrypt data in stream
                var CryptStreamPass = new System.IO.MemoryStream(encrypted); //Encrpyt data in stream
                var Salty = Convert.ToBase64String(CryptStreamSalt.ToArray()); //Convert into salt into string
                var encryptedPassword = Convert.ToBase64String(CryptStreamPass.ToArray()); //Convert password into string

                //Put data into the object
                var logInDetails = new Utils.LogInObj
                {
                    UserName = await SecureStorage.GetAsync("UserName"),
                    Password = encryptedPassword,
                    Salty = Salty,
                    AppVersion = AppInfo.VersionString,
                    OS = os
                };
                
                var serialisedData = JsonConvert.SerializeObject(logInDetails); //Serialise the data
                // LogIn clears the default headers first, so this request carries no old token.
                var response = await LetsGetData.LogIn(url: "https://api.example/app/login/PostLogInNew",
                                                                   data: serialisedData);
                var result = response.Content.ReadAsStringAsync().Result;
                
                if (response.IsSuccessStatusCode) //If request returns success code
                {
                    Helpers.Settings.IsApplicationPage = false;
                    // The reply is a JSON array. With several entries, the last one's values are
                    // the ones left in Settings.
                    var deserialisedData = JArray.Parse(result); //Desrialise returned data
                    Helpers.Settings.ApplicationProfile = ""; //Reset application profile

                    foreach (JObject result2 in deserialisedData.Children<JObject>())
                    {
                        var staffDetails = result2.ToObject<Utils.StaffDetails>();
                        
                        //Details to get user onto main menu
                        Helpers.Settings.CoID = staffDetails.CoID;
                        Helpers.Settings.StaffID = staffDetails.StaffID;
                        Helpers.Settings.CompanyName = staffDetails.CompanyName;
                        Helpers.Settings.AreaManager = staffDetails.AreaManager;
                        Helpers.Settings.EnableExpenseLogs = staffDetails.EnableExpenseLogs;
                        Helpers.Settings.CoDB = staffDetails.CoDB;
                        Helpers.Settings.FirstName = staffDetails.FirstName;
                        Helpers.Settings.LastName = staffDetails.LastName;
                        Helpers.Settings.PrivacyPolicyConfirmed = staffDetails.PrivacyPolicyConfirmed;
                        // LogIn has cleared the header, so the next GetDataAuth or PostDataAuth
                        // reads this token.
                        await SecureStorage.SetAsync("AuthToken", staffDetails.Token);
                        Helpers.Settings.PhotoID = staffDetails.FaceKitID;
                        Helpers.Settings.ListenerDeferralDistance = staffDetails.AppListenerDeferralDistance;
                        Helpers.Settings.ListenerDeferralTime = staffDetails.AppListenerDeferralTime;

                        // Flags arrive as strings. Here "True" or "Yes" sets the flag, and
                        // anything else falls back to default.
                        switch (staffDetails.DoNotAllowAbsenceByStaff) //If absence not allowed
                        {
                            case "False":
                            case "No":
                                Helpers.Settings.DoNotAllowAbsenceByStaff = default;
                                break;
                            case "True":
                            case "Yes":
                                Helpers.Settings.DoNotAllowAbsenceByStaff = true;
                                break;
                            default:
                                Helpers.Settings.DoNotAllowAbsenceByStaff = default;
                                break;
                        }

                        switch (staffDetails.AllowUpdateBankDetails) //If changing of bank acc allowed
                        {
                            case "False":
                            case "No":
                                Helpers.Settings.AllowUpdateBankDetails = default;
                                break;
                            case "True":
                            case "Yes":
                                Helpers.Settings.AllowUpdateBankDetails = true;
                                break;
                            default:
                                Helpers.Settings.AllowUpdateBankDetails = default;
                                break;
                        }

                        // Only "True" and "False" are matched here. "Yes" falls to default.
                        switch (staffDetails.AllowAllStaffToSelfAllocate) //If self allocating allowed
                        {
                            case "False":
                                Helpers.Settings.AllowAllStaffToSelfAllocate = default;
                                break;
                            case "True":
                                Helpers.Settings.AllowAllStaffToSelfAllocate = true;
                                break;
                            default:
                                Helpers.Settings.AllowAllStaffToSelfAllocate = default;
                                break;
                        }

                        switch (staffDetails.HidePaymentAdvice) //If payment advice hidden
                        {
                            case "False":
                                Helpers.Settings.HidePaymentAdvice = default;
                                break;
                            case "True":
                                Helpers.Settings.HidePaymentAdvice = true;
                                break;
                            default:
                                Helpers.Settings.HidePaymentAdvice = default;
                                break;
                        }

                        Helpers.Settings.AppPagesToShow = staffDetails.AppPagesToShow; //Display all pages
                        Helpers.Settings.ShiftConfirmationMessage = staffDetails.ShiftConfirmationWarningForStaff; //Warning for no shift confirmation

                        // Unlike the flags above, an unrecognised value turns offline logs on.
                        switch (staffDetails.AllowOfflinePosLogs) //If not allowing offline point logs
                        {
                            case "False":
                                Helpers.Settings.AllowOfflinePosLogs = default;
                                break;
                            case "True":
                                Helpers.Settings.AllowOfflinePosLogs = true;
                                break;
                            default:
                                Helpers.Settings.AllowOfflinePosLogs = true;
                                break;
                        }

                        // Lower-case forms are also accepted here, and an unrecognised value turns
                        // chasing on.
                        switch (staffDetails.ChaseMissingDocuments) //Notification style
                        {
                            case "false":
                            case "False":
                                Helpers.Settings.ChaseDocuments = default;
                                break;
                            case "true":
                            case "True":
                                Helpers.Settings.ChaseDocuments = true;
                                break;
                            default:
                                Helpers.Settings.ChaseDocuments = true;
                                break;
                        }
                    }

                    // Reached on any success status, even when the array was empty and nothing was
                    // stored.
                    Application.Current.MainPage = new MainMenu(); //Display control panel page
                    loading.Hide(); //Hide the dialog
                }
                else //If request returned fail code
                {
                    loading.Hide(); //Hide the dialog
                    Application.Current.MainPage = new NavigationPage(new LogIn()); //Position main page onto log in page
                }
            }
            catch (Exception e) //Catch all
            {
                var auditMessage = "There was en error verifying individual (Main Menu): " + e.Message + ".";
                var audit = new Audit(); //Add to audit file
                audit.AuditLog(auditMessage);
                loading.Hide(); //Hide the dialog
                Application.Current.MainPage = new NavigationPage(new LogIn()); //Position main page onto log in page
            }
            loading.Hide(); //Hide the dialog
        }
    }
}
