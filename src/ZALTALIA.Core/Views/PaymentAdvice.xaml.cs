using System.Net.Http;
using System.Net.Http.Headers;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

using ZALTALIA.Core.Models;
using Acr.UserDialogs;

using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Extensions;

using Newtonsoft.Json;

using ZALTALIA.Core.ViewModels;

namespace ZALTALIA.Core
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PaymentAdvice : ContentPage
	{
        #region Binding Data Template

        public PaymentAdvice()
		{
			InitializeComponent ();
			WageSlipListView.GroupHeaderTemplate = new DataTemplate(CreateGroupHeaderCell);
		}

		private ViewCell CreateGroupHeaderCell()
		{
			var frame = new Frame
			{
				Padding = 0,
				HasShadow = true,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = 0
			};
			frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryDark");
			frame.SetDynamicResource(Frame.OutlineColorProperty, "PrimaryDark");

			var header = new Label
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				FontSize = 18,
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center
			};
			header.SetBinding(Label.TextProperty, "Key");
			header.SetDynamicResource(Label.TextColorProperty, "ButtonText");
			header.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryDark");

			var headerTap = new TapGestureRecognizer();
			headerTap.Tapped += Header_Clicked;
			header.GestureRecognizers.Add(headerTap);

			frame.Content = header;

			var layout = new StackLayout();
			layout.Children.Add(frame);

			return new ViewCell { View = layout };
		}

		#endregion
	}
}
