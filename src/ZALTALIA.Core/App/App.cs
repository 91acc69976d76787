using System;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using Xamarin.Forms;
using ZALTALIA.Core.Helpers;

namespace ZALTALIA.Core
{
    /// <summary>
    /// The app's start: the platform host creates it, it sets the theme every page uses and opens the log in page
    /// </summary>
    public class App : Application
    {
        public App()
        {
            Resources = new ResourceDictionary
            {
                { "Primary", Color.FromHex(Settings.Primary) },
                { "PrimaryDark", Color.FromHex(Settings.PrimaryDark) },
                { "ControlNormal", Color.FromHex(Settings.ControlNormal) },
                { "ButtonText", Color.FromHex(Settings.ButtonText) },
                { "Accent", Color.FromHex(Settings.Accent) },
                { "Gray", Color.FromHex(Settings.Gray) },
                { "LogoBackground", Color.FromHex(Settings.LogoBackground) }
            };

            OneSignal.Current.StartInit("zaltalia-staff-app").HandleNotificationOpened(NotificationOpened).EndInit();
            OneSignal.Current.IdsAvailable((playerID, pushToken) => Settings.OneSigToken = playerID);

            MainPage = new NavigationPage(new LogIn());
        }

        // A tapped notification: History shows it (a shift offer to confirm) and marks it read, now or after the next log in
        void NotificationOpened(OSNotificationOpenedResult result)
        {
            OSNotificationPayload payload = result.notification.payload;
            Settings.NotificationTitle = payload.title;
            Settings.NotificationBody = payload.body;
            Settings.QuestionID = Convert.ToInt32(payload.additionalData["ID"]);
            Settings.ShiftShareID = Convert.ToInt64(payload.additionalData["ShiftShareID"]);
            Settings.IsAShiftOffer = Settings.ShiftShareID != 0;
            Settings.PageNavigation = 2;
            if (Settings.StaffID != 0)
            {
                MainPage = new MainMenu();
            }
        }
    }
}
