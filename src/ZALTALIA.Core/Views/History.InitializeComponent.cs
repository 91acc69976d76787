/*
 * Builds the History page in code: two pull-to-refresh lists bound to MyItems and MyNotifications,
 * stacked vertically, with only the notification list visible initially.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Plugin.Settings;
using System.Collections.Generic;
using System.Linq;
using Com.OneSignal;
using Newtonsoft.Json;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;


namespace ZALTALIA.Core
{
	public partial class History : ContentPage
	{

		/// <summary>
		/// Assigned in InitializeComponent, so they stay null until it runs.
		/// </summary>
		ListView WorkListView, NotificationListView;


		//Builds the page: a vertical stack holding the work list and the notification list
		private void InitializeComponent()
		{
			SetDynamicResource(BackgroundColorProperty, "Primary");
			Title = "History";

			//List for primary work
			WorkListView = new ListView();
			WorkListView.StyleId = "WorkListView";
			WorkListView.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
			WorkListView.ItemSelected += OnItemSelected;
			WorkListView.SeparatorVisibility = SeparatorVisibility.Default;
			WorkListView.SetDynamicResource(ListView.SeparatorColorProperty, "Accent");
			WorkListView.HasUnevenRows = true;
			WorkListView.IsVisible = false;
			WorkListView.SetBinding(ListView.ItemsSourceProperty, new Binding("MyItems"));
			WorkListView.RowHeight = -1;
			WorkListView.VerticalOptions = LayoutOptions.FillAndExpand;
			WorkListView.HorizontalOptions = LayoutOptions.FillAndExpand;
			WorkListView.IsPullToRefreshEnabled = true;
			WorkListView.Refreshing += OnRefresh;
			WorkListView.SetValue(iOSSpecific.ListView.SeparatorStyleProperty, iOSSpecific.SeparatorStyle.FullWidth);

			//List for notifications
			NotificationListView = new ListView();
			NotificationListView.StyleId = "NotificationListView";
			NotificationListView.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
			NotificationListView.ItemSelected += OnNotificationSelected;
			NotificationListView.SeparatorVisibility = SeparatorVisibility.Default;
			NotificationListView.SetDynamicResource(ListView.SeparatorColorProperty, "Accent");
			NotificationListView.HasUnevenRows = true;
			NotificationListView.IsVisible = true;
			NotificationListView.SetBinding(ListView.ItemsSourceProperty, new Binding("MyNotifications"));
			NotificationListView.RowHeight = -1;
			NotificationListView.VerticalOptions = LayoutOptions.FillAndExpand;
			NotificationListView.HorizontalOptions = LayoutOptions.FillAndExpand;
			NotificationListView.IsPullToRefreshEnabled = true;
			NotificationListView.Refreshing += OnNotificationRefresh;
			NotificationListView.SetValue(iOSSpecific.ListView.SeparatorStyleProperty, iOSSpecific.SeparatorStyle.FullWidth);

			Content = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Children =
				{
					WorkListView,
					NotificationListView
				}
			};
		}
	}
}
