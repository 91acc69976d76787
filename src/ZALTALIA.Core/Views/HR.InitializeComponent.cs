/*
 * Builds the HR page in code: a searchable staff list, with a hidden holiday-request panel stacked
 * over it. Typing in either search bar filters MyItems or HolidayRequests, ignoring case.
 */
using System.Linq;
using Xamarin.Forms;
using Plugin.Iconize;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace ZALTALIA.Core
{
    public partial class HR : ContentPage
    {
        private SearchBar searchStaff, SearchHoliday;
        /// <summary>
        /// Each search bar's text change swaps in a filtered ItemsSource for its list.
        /// </summary>
        private ListView listView, HolidayListView;
        private Frame HolidayFrame;
        private Label HolidayTitle;

        private void InitializeComponent()
        {
            SetDynamicResource(BackgroundColorProperty, "Primary");
            Title = "HR";

            var rootLayout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var staffLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 10d
            };
            AbsoluteLayout.SetLayoutBounds(staffLayout, new Rectangle(0d, 0d, 1d, 1d));
            AbsoluteLayout.SetLayoutFlags(staffLayout, AbsoluteLayoutFlags.All);

            searchStaff = new SearchBar
            {
                StyleId = "searchStaff",
                Placeholder = "Name, ID, MobileNo or District",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 40d,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(SearchBar))
            };
            searchStaff.SetDynamicResource(SearchBar.TextColorProperty, "PrimaryDark");
            searchStaff.SetDynamicResource(SearchBar.PlaceholderColorProperty, "PrimaryDark");
            searchStaff.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
            searchStaff.SetDynamicResource(SearchBar.CancelButtonColorProperty, "PrimaryDark");
            searchStaff.TextChanged += (sender, e) => listView.ItemsSource = MyItems.Where(i => (i.StaffName + i.StaffID + i.MobileNo + i.District).ToLower().Contains(e.NewTextValue.ToLower()));
            staffLayout.Children.Add(searchStaff);

            listView = new ListView
            {
                StyleId = "listView",
                SeparatorVisibility = SeparatorVisibility.Default,
                HasUnevenRows = true,
                RowHeight = -1,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                IsPullToRefreshEnabled = true
            };
            listView.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
            listView.ItemSelected += OnItemSelected;
            listView.SetDynamicResource(ListView.SeparatorColorProperty, "Accent");
            listView.SetBinding(BindableObject.BindingContextProperty, "MyItems");
            listView.Refreshing += StaffRefresh;
            listView.SetValue(iOSSpecific.ListView.SeparatorStyleProperty, iOSSpecific.SeparatorStyle.FullWidth);
            listView.ItemTemplate = new DataTemplate(LoadStaffItem);
            staffLayout.Children.Add(listView);

            rootLayout.Children.Add(staffLayout);

            HolidayFrame = new Frame
            {
                StyleId = "HolidayFrame",
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10d, 10d, 10d, 10d),
                CornerRadius = 25f,
                Padding = new Thickness(10d)
            };
            AbsoluteLayout.SetLayoutBounds(HolidayFrame, new Rectangle(0d, 0d, 1d, 1d));
            HolidayFrame.SetDynamicResource(Frame.BorderColorProperty, "PrimaryDark");
            AbsoluteLayout.SetLayoutFlags(HolidayFrame, AbsoluteLayoutFlags.All);
            HolidayFrame.SetDynamicResource(Frame.OutlineColorProperty, "PrimaryDark");
            HolidayFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryDark");

            var holidayLayout = new StackLayout
            {
                Margin = new Thickness(0d, 0d, 0d, 20d)
            };

            HolidayTitle = new Label
            {
                StyleId = "HolidayTitle",
                Text = "Holiday Requests",
                BindingContext = "MyItems",
                FontSize = 20d,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20d, 0d, 20d, 0d)
            };
            HolidayTitle.SetDynamicResource(Label.TextColorProperty, "ButtonText");
            HolidayTitle.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryDark");
            holidayLayout.Children.Add(HolidayTitle);

            var holidayContent = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 10d
            };
            AbsoluteLayout.SetLayoutBounds(holidayContent, new Rectangle(0d, 0d, 1d, 1d));
            AbsoluteLayout.SetLayoutFlags(holidayContent, AbsoluteLayoutFlags.All);

            var holidayGrid = new Grid();
            holidayGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
            holidayGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            holidayGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            holidayGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            holidayGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            SearchHoliday = new SearchBar
            {
                StyleId = "SearchHoliday",
                Placeholder = "Name, ID or MobileNo:",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 40d,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(SearchBar))
            };
            SearchHoliday.SetDynamicResource(SearchBar.TextColorProperty, "PrimaryDark");
            SearchHoliday.SetDynamicResource(SearchBar.PlaceholderColorProperty, "PrimaryDark");
            SearchHoliday.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
            SearchHoliday.SetDynamicResource(SearchBar.CancelButtonColorProperty, "PrimaryDark");
            SearchHoliday.TextChanged += (sender, e) => HolidayListView.ItemsSource = HolidayRequests.Where(i => (i.StaffName + i.StaffID + MyItems.FirstOrDefault(s => s.StaffID == i.StaffID)?.MobileNo).ToLower().Contains(e.NewTextValue.ToLower()));
            Grid.SetRow(SearchHoliday, 0);
            Grid.SetColumn(SearchHoliday, 0);
            holidayGrid.Children.Add(SearchHoliday);

            var closeButton = new IconButton
            {
                Text = "md-cancel",
                VerticalOptions = LayoutOptions.Center,
                FontSize = 25d,
                Padding = new Thickness(0d),
                HorizontalOptions = LayoutOptions.Start,
                HeightRequest = 30d,
                WidthRequest = 30d,
                BorderWidth = 0d
            };
            closeButton.SetDynamicResource(Button.TextColorProperty, "PrimaryDark");
            closeButton.Clicked += CloseClicked;
            closeButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
            Grid.SetRow(closeButton, 0);
            Grid.SetColumn(closeButton, 1);
            holidayGrid.Children.Add(closeButton);

            HolidayListView = new ListView
            {
                StyleId = "HolidayListView",
                SeparatorVisibility = SeparatorVisibility.Default,
                HasUnevenRows = true,
                RowHeight = -1,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsPullToRefreshEnabled = true
            };
            HolidayListView.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
            HolidayListView.ItemSelected += OnHolidaySelected;
            HolidayListView.SetDynamicResource(ListView.SeparatorColorProperty, "Accent");
            HolidayListView.SetBinding(ListView.ItemsSourceProperty, "HolidayRequests");
            HolidayListView.Refreshing += HolidayRefresh;
            Grid.SetRow(HolidayListView, 1);
            Grid.SetColumn(HolidayListView, 0);
            Grid.SetColumnSpan(HolidayListView, 2);
            HolidayListView.SetValue(iOSSpecific.ListView.SeparatorStyleProperty, iOSSpecific.SeparatorStyle.FullWidth);
            HolidayListView.ItemTemplate = new DataTemplate(LoadHolidayItem);
            holidayGrid.Children.Add(HolidayListView);

            holidayContent.Children.Add(holidayGrid);
            holidayLayout.Children.Add(holidayContent);
            HolidayFrame.Content = holidayLayout;
            rootLayout.Children.Add(HolidayFrame);

            Content = rootLayout;
        }
    }
}
