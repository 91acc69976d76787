using Xamarin.Forms;
using ZALTALIA.Core.Helpers;
using Utils;
using System.Net.Http;
using System.Globalization;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using ZALTALIA.Core.Messages;
using Acr.UserDialogs;
using Syncfusion.SfPicker.XForms;

namespace ZALTALIA.Core
{
	public partial class LogIn : ContentPage
    {
		public LogIn()
		{
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("Login, LogIn");
            }
            catch { }
            CultureInfo CultureDecimal = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            CultureDecimal.NumberFormat.NumberDecimalSeparator = ".";
            InitializeComponent();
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
                CellImage.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
                CellImage.SetBinding(Image.SourceProperty, ".");
                return new ViewCell { View = CellImage };
            });
        }
    }
}
