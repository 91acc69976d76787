/*
 * Sets up the login page: the constructor prepares a dot-decimal culture, builds the XAML and
 * gives PhotoList an image cell template, where each row shows its bound item as a picture over
 * the Primary theme colour.
 */
using Xamarin.Forms;
using ZALTALIA.Core.Helpers;
using Utils;
using System.Net.Http;
using System.Globalization;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using ZALTALIA.Core.Messages;
using Acr.UserDialogs;
using Syncfusion.SfPicker.XForms;

namespace ZALTALIA.Core
{
	public partial class LogIn : ContentPage
    {
        CultureInfo CultureDecimal;
        string AssistanceNumericOnly;
        ObservableCollection<string> PhotoSelection = new ObservableCollection<string>();
        bool _logInStarted, rememberMe, StopApplication;
        int _loginAttempts;
        IProgressDialog _loadingDialog;
        string userName, pword, dataUrl;
        long DocID;
        decimal Latitude, Longitude;

        // The theme a company without its own colours gets
        string Primary = "#006633", PrimaryDark = "#004d26", ControlNormal = "#eeeeee", ButtonText = "#ffffff", Accent = "#f8c028", Gray = "#999999", LogoBackground = "#ffffff", CompanyLogo = "";

		public LogIn()
		{
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("Login, LogIn");
            }
            catch { }
            // InvariantCulture is read-only, so it is cloned before its decimal separator is set.
            CultureDecimal = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            CultureDecimal.NumberFormat.NumberDecimalSeparator = ".";
            InitializeComponent();
            // Set after InitializeComponent, which creates PhotoList from the XAML.
            PhotoList.ItemTemplate = CreateImageCellTemplate();
        }

        static DataTemplate CreateImageCellTemplate()
        {
            return new DataTemplate(() =>
            {
                Image CellImage = new Image
                {
                    Aspect = Aspect.AspectFill,
                    Margin = new Thickness(0, 2, 0, 2)
                };
                // A dynamic resource, so the background follows later changes to the Primary
                // resource.
                CellImage.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
                // Path "." binds Source to the whole item, so each item must itself be an image
                // source or text convertible to one.
                CellImage.SetBinding(Image.SourceProperty, ".");
                return new ViewCell { View = CellImage };
            });
        }
    }
}
