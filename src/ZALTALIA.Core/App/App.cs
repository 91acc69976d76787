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

            MainPage = new NavigationPage(new LogIn());
        }
    }
}
