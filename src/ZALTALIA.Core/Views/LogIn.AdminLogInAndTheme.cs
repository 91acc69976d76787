/*
 * Handles the admin login button and applies the company theme. ConfirmClicked encrypts the typed
 * password with a fresh salt and posts the username, ciphertext, salt, app version and an OS code
 * as JSON. On success it copies the returned staff record into settings, stores the auth token in
 * secure storage, writes each theme colour into the application resources and replaces the main
 * page with the menu. On failure it writes an audit entry and offers help or connection advice.
 * GetTheme fetches theme rows for CoDB and applies only those whose CoID matches, writing to the
 * same resources and settings, so whichever of the two runs last decides the colours.
 */
#pragma warning disable CS4014
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Com.OneSignal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SignaturePad.Forms;
using Syncfusion.SfPicker.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ZALTALIA.Core.Helpers.Settings;
namespace ZALTALIA.Core
{
  /// <summary>
  /// Page to allow logging in.
  ///  </summary>
  
  public partial class LogIn : ContentPage
  {
    /// <summary>
    /// Entry point for the confirm button. The outer catch only writes an audit entry, so nothing
    /// thrown here, including a failed cast of sender, escapes this async void handler.
    /// </summary>
    private async void ConfirmClicked(object sender, EventArgs e)
    {
      try
      {
        // Identify which button was pressed.


        #region responce message from a log in using an app login

        if (Device.RuntimePlatform == Device.Android)
          try
          {
            // Android-only breadcrumb; any failure is swallowed so that logging cannot stop the
            // login.
            var crashlytics =
              DependencyService.Get<ICrashlytics>();

            crashlytics.UpdateCrashlytics(
              "ConfirmClicked, LogIn");


          }
          catch (Exception)
          {
          }

        // The cast throws if sender is not a Button, and that exception lands in the outer catch,
        // not the inner one.
        var buttonId = ((Button)sender).ClassId;



        try
        {


          // Each branch below hides this dialog before it shows an alert, opens the help guide or
          // navigates away.
          _loadingDialog = UserDialogs.Instance.Loading("Logging In");

          // OS code sent to the server: 1 for Android, 2 for iOS and 0 for any other platform.
          var OS = 0;

          if (Device.RuntimePlatform == Device.Android)
          {
            OS = 1;
          }
          else if (Device.RuntimePlatform == Device.iOS)
          {
            OS = 2;
          }
          else
          {
            OS = 0;
          }

          var key = PassNew;
          // A new 16-byte salt is made on every attempt, so the same password gives a different
          // ciphertext each time; the salt is sent with the request.
          var salt = Crypto.CreateSalt(16);
          var logInAttempt = Crypto.EncryptAes(AdminPassword.Text, key, salt);

          var saltyByte = new System.IO.MemoryStream(salt);
          var passesByte = new System.IO.MemoryStream(logInAttempt);

          // Base64 makes the bytes fit in JSON; for example, the 16 salt bytes become 24
          // characters, since 16 bytes make 6 groups of 3 and each group becomes 4 characters.
          var salty = Convert.ToBase64String(saltyByte.ToArray());
          var pass = Convert.ToBase64String(passesByte.ToArray());

          // Request body built from the typed username, the Base64 ciphertext and salt, the
          // installed app version and the OS code.
          var body = JsonConvert.SerializeObject(
             new Utils.LogInObj
             { UserName = AdminInput.Text,
               Password = pass,
               Salty = salty, AppVersion=AppInfo.VersionString,
               OS=OS
           });

          // the response will either be a successful attempt or an exception error
          var responce = await LetsGetData.LogIn("https://portal.example/api/login/AdminLogIn", body);

          // The body is read by blocking on Result; only the success branch parses it.
          var content = responce.Content.ReadAsStringAsync().Result;

          //a successful attempt
          if (responce.IsSuccessStatusCode)
          {
            // A successful response clears the application-page flag before the staff record is
            // loaded.
            IsApplicationPage = false;

            // The server returns a JSON array of staff objects. Each row overwrites the same
            // settings, so with several rows the last one wins, and an empty array leaves
            // _shiftDetails as it was before.
            var jsonBus = JArray.Parse(content);
            // The application profile is reset at every successful login.
            Helpers.Settings.ApplicationProfile = "";

            foreach (JObject root in jsonBus.Children<JObject>())
            {
              var staffDetails = root.ToObject<Utils.StaffDetails>();
              _shiftDetails = staffDetails;
              CoID = staffDetails.CoID;
              StaffID = staffDetails.StaffID;
              CompanyName = staffDetails.CompanyName;
              CoDB = staffDetails.CoDB;
              FirstName = staffDetails.FirstName;
              LastName = staffDetails.LastName;
              // SuperAdmin here and AreaManager below are set to true whatever the returned record
              // holds.
              SuperAdmin = true;
              // The token goes to secure storage under the key "AuthToken" instead of plain
              // settings.
              await SecureStorage.SetAsync(nameof(AuthToken), staffDetails.Token);
              MobNo = staffDetails.MobileNo;
              UserID = staffDetails.UserID;
              AreaManager = true;
              // The page list and the permission flags that follow are copied unchanged from the
              // server record.
              AppPagesToShow = staffDetails.AppPagesToShow;
              CanApproveAbsences = staffDetails.CanApproveAbsences;
              CanAddTasks = staffDetails.CanAddTasks;
              CanBookAbsences = staffDetails.CanBookAbsences;
              CanEditApplication = staffDetails.CanEditApplication;
              CanEditRota = staffDetails.CanEditRota;
              CanEditTasks = staffDetails.CanEditTasks;
              CanManageRota = staffDetails.CanManageRota;
              CanManageStaff = staffDetails.CanManageStaff;
              CanNotifyStaff = staffDetails.CanNotifyStaff;
              CanViewUploadedDocuments = staffDetails.CanViewUploadedDocuments;
              CanUploadDeleteUploadedDocuments = staffDetails.CanUploadDeleteUploadedDocuments;
            }

            // Set theme
            if (Device.RuntimePlatform == Device.Android)
              try
              {
                var crashlytics =
                  DependencyService.Get<ICrashlytics>();

                // Tags crash reports with the user's full name and with CoDB plus StaffID.
                crashlytics.UpdateCrashlyticsLogIn(
                  _shiftDetails.FirstName + " " + _shiftDetails.LastName,
                  _shiftDetails.CoDB + " " + _shiftDetails.StaffID,
                  "Verify PostLogIn, LogIn");


              }
              catch (Exception)
              {
              }

            // Each colour follows the same rule: a non-empty hex value from the server is used and
            // saved to settings; otherwise the unqualified fallback value is applied to the
            // resource and written back to settings.
            if (_shiftDetails.Primary != null && _shiftDetails.Primary !="")
            {
              Application.Current.Resources["Primary"] = Color.FromHex(_shiftDetails.Primary);
              Helpers.Settings.Primary = _shiftDetails.Primary;
            }
            else
            {
              Application.Current.Resources["Primary"] = Color.FromHex(Primary);
              Helpers.Settings.Primary = Primary;
            }

            // PrimaryDark gets the same non-empty check as the other colours.
            if (_shiftDetails.PrimaryDark != null && _shiftDetails.PrimaryDark != "")
            {
              Application.Current.Resources["PrimaryDark"] = Color.FromHex(_shiftDetails.PrimaryDark);
              Helpers.Settings.PrimaryDark = _shiftDetails.PrimaryDark;
              if (Device.RuntimePlatform == Device.Android)
              {
                // At this point PrimaryDark refers to the value just saved, but Accent still holds
                // the value stored before this login, because Accent is only updated further down.
                DependencyService.Get<IUpdateNativeColours>().UpdateColour(PrimaryDark, Accent);
              }
            }
            else
            {
              Application.Current.Resources["PrimaryDark"] = Color.FromHex(PrimaryDark);
              Helpers.Settings.PrimaryDark = PrimaryDark;
              if (Device.RuntimePlatform == Device.Android)
              {
                DependencyService.Get<IUpdateNativeColours>()
                  .UpdateColour(PrimaryDark, Accent);
              }
            }

            if (_shiftDetails.ControlNormal != null && _shiftDetails.ControlNormal != "")
            {
              Application.Current.Resources["ControlNormal"] = Color.FromHex(_shiftDetails.ControlNormal);
              Helpers.Settings.ControlNormal = _shiftDetails.ControlNormal;
            }
            else
            {
              Application.Current.Resources["ControlNormal"] = Color.FromHex(ControlNormal);
              Helpers.Settings.ControlNormal = ControlNormal;
            }

            if (_shiftDetails.ButtonText != null && _shiftDetails.ButtonText != "")
            {
              Application.Current.Resources["ButtonText"] = Color.FromHex(_shiftDetails.ButtonText);
              Helpers.Settings.ButtonText = _shiftDetails.ButtonText;
            }
            else
            {
              Application.Current.Resources["ButtonText"] = Color.FromHex(ButtonText);
              Helpers.Settings.ButtonText = ButtonText;
            }

            if (_shiftDetails.Accent != null && _shiftDetails.Accent != "")
            {
              Application.Current.Resources["Accent"] = Color.FromHex(_shiftDetails.Accent);
              Helpers.Settings.Accent = _shiftDetails.Accent;
            }
            else
            {
              Application.Current.Resources["Accent"] = Color.FromHex(Accent);
              Helpers.Settings.Accent = Accent;
            }

            if (_shiftDetails.Gray != null && _shiftDetails.Gray != "")
            {
              Application.Current.Resources["Gray"] = Color.FromHex(_shiftDetails.Gray);
              Helpers.Settings.Gray = _shiftDetails.Gray;
            }
            else
            {
              Application.Current.Resources["Gray"] = Color.FromHex(Gray);
              Helpers.Settings.Gray = Gray;
            }

            if (_shiftDetails.LogoBackground != null && _shiftDetails.LogoBackground != "")
            {
              Application.Current.Resources["LogoBackground"] = Color.FromHex(_shiftDetails.LogoBackground);
              Helpers.Settings.LogoBackground = _shiftDetails.LogoBackground;
            }
            else
            {
              Application.Current.Resources["LogoBackground"] = Color.FromHex(LogoBackground);
              Helpers.Settings.LogoBackground = LogoBackground;
            }

            // The logo is only saved to settings; it is not placed in the application resources.
            if (_shiftDetails.CompanyLogo != null && _shiftDetails.CompanyLogo != "")
            {
              Helpers.Settings.CompanyLogo = _shiftDetails.CompanyLogo;
            }
            else
            {
              Helpers.Settings.CompanyLogo = CompanyLogo;
            }

            //Remeber Me?
            if (CoID != 0 && UserID != 0) 
            {
              _loadingDialog.Hide();

              // The typed admin username is kept in secure storage under "AdminUserName".
              await SecureStorage.SetAsync("AdminUserName", AdminInput.Text);
              VerifyUser = false;

              PageNavigation = 13;
              // Replacing MainPage discards this login page rather than pushing a new page on top
              // of it.
              Application.Current.MainPage = new MainMenu();
            }
            else
            {
              // The audit text masks the password and records only userName.
              var failed = "A User has attempted and failed to log on using Mobile Number: " +
                           userName + " and Password ********";


              // Add an audit
              if (CoDB != null)
              {
                // The audit method depends on CoDB: AuditLog is used when it is set, otherwise
                // DOHLog is called with the password field's text.
                new Audit().AuditLog(failed);
              }/*null if log in failure at beginning of log in process*/ else { new Audit().DOHLog(password.Text, failed); }

              _loadingDialog.Hide();

              await DisplayAlert("Failed to log in",
                "Your details have not been recognised. Please ensure you have entered the correct details and try again." +
                 "This may be due to restrictions set for this feature.", "Ok");

             

            }
          }
          else// Unsuccessfull attempt  
          {
            
            // Substring throws if the password field has fewer than two characters, and
            // Convert.ToInt16 throws on text that is not a number; either exception goes to the
            // catch below.
            CoID = Convert.ToInt16(password.Text.Substring(0, 2));

            // Concatenating the response uses HttpResponseMessage.ToString, which adds the status
            // code and headers to the audit text.
            var fail = "There was an error during the log in process, the server responded with: " + responce + ".";

            // Add an audit
            if (CoDB != null)
            {
              new Audit().AuditLog(fail);
            }/*null if log in failure at beginning of log in process*/ else { new Audit().DOHLog(password.Text, fail); }

            _loadingDialog.Hide();

            //check if the user would like to open the QuickHelp PopUp
            var response = await UserDialogs.Instance.ConfirmAsync("There has been an error during the log in process, would you like to view help documentation?", "Alert", "Yes", "No");

            //if user has responded with yes then open the popup
            if (response)
            {
              // Opacity is set to 0 before the view is shown, so FadeTo animates it from invisible
              // to fully visible.
              HelpGuideView.Opacity = 0;
              HelpGuideView.IsVisible = true;
              await HelpGuideView.FadeTo(1);
            }
          }
        }
        catch (Exception ex)
        {
          // Add an audit
          if (ex.Message.Contains("Unable to resolve host")) // check error message for no connection.
          {

            var log = "There was an error during a log on attempt (login) for a staff memmber using Mobile Number: " +
                      userName + " and Password ********" + ": " + ex.Message + ".";

            // Add an audit
            if (CoDB != null)
            {
              new Audit().AuditLog(log);
            }/*null if log in failure at beginning of log in process*/ else { new Audit().DOHLog(password.Text, log); }

            _loadingDialog.Hide();


            // The user gets connection advice only, with no help guide offered.
            await UserDialogs.Instance.AlertAsync("There has been an error with your data connection, please refresh your connection by turning off then on your mobile data/wifi. If the problem persists please call our support line.", "Refresh Connection", "Ok");
          }
          else// all other error messages
          {
            var log = "There was an error during a log on attempt (login) for a staff memmber using Mobile Number: " +
                      userName + " and Password ********" + ": " + ex.Message + ".";

            // Add an audit
            if (CoDB != null)
            {
              new Audit().AuditLog(log);
            }/*null if log in failure at beginning of log in process*/ else { new Audit().DOHLog(password.Text, log); }

            _loadingDialog.Hide();

            //check if the user would like to open the QuickHelp PopUp
            var response = await UserDialogs.Instance.ConfirmAsync("There has been an error during the log in process, would you like to view help documentation?", "Alert", "Yes", "No");

            //if user has responded with yes then open the popup
            if (response)
            {
              HelpGuideView.Opacity = 0;
              HelpGuideView.IsVisible = true;
              await HelpGuideView.FadeTo(1);
            }
          }
        }
        #endregion

      }
      catch (Exception ex)
      {
        // Last resort for anything the inner handlers did not catch; it is logged without hiding
        // the dialog or alerting the user.
        var log = "There was an error whilst confirm click (LogIn): " + ex.Message;

        // Add an audit
        new Audit().AuditLog(log);
      }


    }


    /// <summary>
    /// Loads the theme for the current CoDB and applies every returned row whose CoID matches the
    /// logged-in company, setting the resource and saving the hex value for each colour that is
    /// present.
    /// </summary>
    private async Task GetTheme()
    {
      try
      {


        if (Device.RuntimePlatform == Device.Android)
          try
          {
            var crashlytics =
              DependencyService.Get<ICrashlytics>();

            crashlytics.UpdateCrashlytics(
              "GetTheme, LogIn");


          }
          catch (Exception)
          {
          }
        // CoDB is appended to the path as it stands; the call uses the authenticated GET helper.
        var response = await LetsGetData.GetDataAuth("https://portal.example/api/login/GetTheme/" + CoDB); // Perform call to rest api

        var content = response.Content.ReadAsStringAsync().Result;

        // An empty array "[]" counts as a failure, so a company with no theme rows produces an
        // audit entry whose text ends with "[]".
        if (response.IsSuccessStatusCode && response.Content.ReadAsStringAsync().Result != "[]")
        {
          // The logo is cleared before the loop, so if no row matches CoID or no row has a
          // non-empty logo, CompanyLogo stays empty.
          Helpers.Settings.CompanyLogo = "";
          foreach (var jsonLive in JArray.Parse(content).Children<JObject>())
          {
            var setting = jsonLive.ToObject<Utils.Theme>();

            // Rows for other companies are skipped; if several rows match, later ones overwrite
            // earlier ones.
            if (setting.CoID == CoID)
            {
              // A null colour leaves the existing resource and setting unchanged; only non-null
              // values are applied.
              if (setting.Primary != null)// this sets the Company Primary colour
              {
                Application.Current.Resources["Primary"] = Color.FromHex(setting.Primary);
                Helpers.Settings.Primary = setting.Primary;

              }
              if (setting.PrimaryDark != null)
              {
                Application.Current.Resources["PrimaryDark"] = Color.FromHex(setting.PrimaryDark);
                Helpers.Settings.PrimaryDark = setting.PrimaryDark;

              }
              if (setting.ControlNormal != null)
              {
                Application.Current.Resources["ControlNormal"] = Color.FromHex(setting.ControlNormal);
                Helpers.Settings.ControlNormal = setting.ControlNormal;

              }
              if (setting.ButtonText != null)
              {
                Application.Current.Resources["ButtonText"] = Color.FromHex(setting.ButtonText);
                Helpers.Settings.ButtonText = setting.ButtonText;
              }
              if (setting.Accent != null)
              {
                Application.Current.Resources["Accent"] = Color.FromHex(setting.Accent);
                Helpers.Settings.Accent = setting.Accent;

              }
              if (setting.Gray != null)
              {
                Application.Current.Resources["Gray"] = Color.FromHex(setting.Gray);
                Helpers.Settings.Gray = setting.Gray;

              }
              if (setting.LogoBackground != null)
              {
                Application.Current.Resources["LogoBackground"] = Color.FromHex(setting.LogoBackground);
                Helpers.Settings.LogoBackground = setting.LogoBackground;
              }
              if (setting.CompanyLogo != null && setting.CompanyLogo != "")
              {
                Helpers.Settings.CompanyLogo = setting.CompanyLogo;
              }

              // The native update reads both colours from settings, so a colour this row lacks
              // falls back to whatever was stored earlier.
              if (Device.RuntimePlatform == Device.Android)
              {
                DependencyService.Get<IUpdateNativeColours>()
                  .UpdateColour(Helpers.Settings.PrimaryDark, Helpers.Settings.Accent);
              }

            }
          }

        }
        else
        {
          // On failure the body is read again and included in the audit text.
          var error = "There was a server error whilst gathering theme Settings: " + response.Content.ReadAsStringAsync()
                        .Result;

          // Add an audit
          new Audit().AuditLog(error);
        }
      }
      catch (Exception ex)
      {
        // Network and parsing exceptions end here and are audited, leaving the current colours in
        // place.
        var error = "There was a critical error whilst gathering theme Settings (login): " + ex.Message;

        // Add an audit
        new Audit().AuditLog(error);
      }
    }

  }
}
