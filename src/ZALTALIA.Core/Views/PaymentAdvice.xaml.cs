/*
 * Loads the current staff member's wage slip lines from an authenticated web request each time the
 * page appears, groups them by their header text and shows them as a grouped list with tappable
 * headers. The constructor sets the header and row templates, and GetWageSlips later replaces the
 * grouped collection and rebinds the list. Tapping a header takes the first line of that group and
 * shows its period totals in an alert. A loading dialog covers the request and is hidden on
 * success, on an empty result and on error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Xamarin.Forms.PlatformConfiguration;

using ZALTALIA.Core.Helpers;
using Acr.UserDialogs;

using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Extensions;

using Newtonsoft.Json;

namespace ZALTALIA.Core
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PaymentAdvice : ContentPage
	{
        #region Binding Data Template

        public PaymentAdvice()
		{
			InitializeComponent ();
			// Both templates are set before OnAppearing fills ItemsSource, so every group header
			// and row is built by these factories.
			WageSlipListView.GroupHeaderTemplate = new DataTemplate(CreateGroupHeaderCell);
			WageSlipListView.ItemTemplate = new DataTemplate(CreatePaymentCell);
		}

		/// <summary>
		/// Starts empty and is replaced, never appended to, on each successful load.
		/// </summary>
		ObservableCollection<Grouping<object, Utils.WageSlipContent>> GroupedShifts = new ObservableCollection<Grouping<object, Utils.WageSlipContent>>();

		protected override async void OnAppearing()
		{
			// Runs on every appearance, so coming back to the page fetches the slips again and
			// rebuilds all groups.
			await GetWageSlips();
		}

		//Gets the staff member's wage slip lines and groups them by pay period
		async Task GetWageSlips()
		{
			// Any failure here, including a missing crash-reporting service, is swallowed so it
			// cannot stop the load.
			try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("GetWageSlips, PaymentAdvice"); } catch { }
			IProgressDialog Loading = UserDialogs.Instance.Loading("Loading Payment Advice");
			try
			{
				HttpResponseMessage Response = await LetsGetData.GetDataAuth("https://www.dorreria.example/dorreria/rota/WageSlips/" + Settings.CoDB + "/" + Settings.StaffID);
				string Content = Response.Content.ReadAsStringAsync().Result;
				// A body of exactly "[]" means there are no lines, and it gets the same not-found
				// alert as a failed status.
				if (Response.IsSuccessStatusCode && Content != "[]")
				{
					List<Utils.WageSlipContent> WageSlips = JsonConvert.DeserializeObject<List<Utils.WageSlipContent>>(Content);
					// Lines with equal HeaderContent share one group, in order of first
					// appearance. For example, five lines under two distinct headers give two
					// groups, and each group's Key is that header text.
					GroupedShifts = new ObservableCollection<Grouping<object, Utils.WageSlipContent>>(
						WageSlips.GroupBy(WageContents => WageContents.HeaderContent).Select(Group => new Grouping<object, Utils.WageSlipContent>(Group.Key, Group)));
					WageSlipListView.ItemsSource = GroupedShifts;
					Loading.Hide();
				}
				else
				{
					Loading.Hide();
					await DisplayAlert("Alert", "No payment advice was found for " + Settings.FirstName + " " + Settings.LastName + ".", "Ok");
				}
			}
			catch (Exception ex)
			{
				// Network and deserialization errors both end here; the spinner is hidden before
				// the alert is awaited.
				Loading.Hide();
				await DisplayAlert("Alert", "There has been an error whilst gathering your payment advice, please try again later", "Ok");
				new Audit().AuditLog("There was an error whilst gathering payment advice (PaymentAdvice): " + ex.Message);
			}
		}

		//Shows the totals of the tapped pay period
		async void Header_Clicked(object sender, EventArgs e)
		{
			// The sender is the header label, and its BindingContext is the group that the header
			// cell is bound to.
			var Group = ((BindableObject)sender).BindingContext as Grouping<object, Utils.WageSlipContent>;
			if (Group == null || Group.Count == 0) return;
			// Only the first line is read, so the alert shows that line's period, hours and pay
			// whatever the later lines hold.
			Utils.WageSlipContent Slip = Group.First();
			await DisplayAlert(Slip.Period, "Processed: " + Slip.ProcessDateString + Environment.NewLine + "Total Hours: " + Slip.TotalHours + Environment.NewLine + "Gross Pay: " + Slip.GrossPayString, "Ok");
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
			// Each header cell gets its own recognizer, and all of them route to Header_Clicked.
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
