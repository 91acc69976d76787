/*
 * Builds the menu page in code: a list whose header holds a logo, six icon buttons and an
 * unsynced-data banner, with a company-name footer below.
 */
using Plugin.Iconize;
using Xamarin.Forms;

namespace ZALTALIA.Core
{
    public partial class MainMenuMaster : ContentPage
    {
        private ListView MenuItemsListView;
        private Image CompanyLogo;
        private IconButton iOSNFC;
        private IconButton QRCode;
        private IconButton SyncButton;
        private Label SyncLabel;
        private Label CompanyNameLabel;

        /// <summary>
        /// Colours use dynamic resources, so they follow theme changes; every header button shares
        /// the Button_Clicked handler.
        /// </summary>
        private void InitializeComponent()
        {
            SetDynamicResource(BackgroundColorProperty, "Primary");

            var rootLayout = new StackLayout();

            MenuItemsListView = new ListView
            {
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true
            };
            MenuItemsListView.SetBinding(ListView.ItemsSourceProperty, "MenuItems");
            MenuItemsListView.SetDynamicResource(BackgroundColorProperty, "PrimaryDark");

            var headerGrid = new Grid();
            headerGrid.SetDynamicResource(BackgroundColorProperty, "PrimaryDark");
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            CompanyLogo = new Image { VerticalOptions = LayoutOptions.CenterAndExpand };
            CompanyLogo.SetDynamicResource(BackgroundColorProperty, "LogoBackground");
            Grid.SetRow(CompanyLogo, 0);
            Grid.SetRowSpan(CompanyLogo, 2);
            Grid.SetColumnSpan(CompanyLogo, 8);
            Grid.SetColumn(CompanyLogo, 0);
            headerGrid.Children.Add(CompanyLogo);

            var poweredByLabel = new Label
            {
                Text = "Powered by DORRERIA",
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            poweredByLabel.SetDynamicResource(Label.TextColorProperty, "ButtonText");
            poweredByLabel.SetDynamicResource(BackgroundColorProperty, "PrimaryDark");
            poweredByLabel.SetDynamicResource(StyleProperty, "SubtitleStyle");
            Grid.SetRow(poweredByLabel, 2);
            Grid.SetColumn(poweredByLabel, 1);
            Grid.SetColumnSpan(poweredByLabel, 6);
            headerGrid.Children.Add(poweredByLabel);

            IconButton CreateIconButton(string classId, string icon, int column)
            {
                var button = new IconButton
                {
                    ClassId = classId,
                    Text = icon,
                    FontSize = 25,
                    Padding = new Thickness(1),
                    WidthRequest = 30,
                    HeightRequest = 30,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(2),
                    VerticalOptions = LayoutOptions.Center
                };
                button.SetDynamicResource(BackgroundColorProperty, "PrimaryDark");
                button.SetDynamicResource(Button.TextColorProperty, "ButtonText");
                Grid.SetColumn(button, column);
                Grid.SetRow(button, 3);
                button.Clicked += Button_Clicked;
                headerGrid.Children.Add(button);
                return button;
            }

            iOSNFC = CreateIconButton("NFC", "md-nfc", 1);
            QRCode = CreateIconButton("QR", "md-center-focus-strong", 2);
            CreateIconButton("Welfare", "md-favorite", 3);
            CreateIconButton("Duress", "md-warning", 4);
            SyncButton = CreateIconButton("Sync", "md-sync", 5);
            CreateIconButton("LogOut", "md-exit-to-app", 6);

            SyncLabel = new Label
            {
                Text = "You have unsynced data!",
                BackgroundColor = Color.Purple,
                FontSize = 15,
                HeightRequest = 30,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            SyncLabel.SetDynamicResource(Label.TextColorProperty, "ButtonText");
            Grid.SetRow(SyncLabel, 4);
            Grid.SetColumn(SyncLabel, 1);
            Grid.SetColumnSpan(SyncLabel, 6);
            headerGrid.Children.Add(SyncLabel);

            MenuItemsListView.Header = headerGrid;

            var itemTemplate = new MenuItemTemplate();
            itemTemplate.root = this;
            MenuItemsListView.ItemTemplate = new DataTemplate(itemTemplate.LoadDataTemplate);
            rootLayout.Children.Add(MenuItemsListView);

            var footerGrid = new Grid();
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });

            CompanyNameLabel = new Label
            {
                FontSize = 23,
                HeightRequest = 30,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            CompanyNameLabel.SetDynamicResource(Label.TextProperty, "CompanyName");
            CompanyNameLabel.SetDynamicResource(Label.TextColorProperty, "ButtonText");
            CompanyNameLabel.SetDynamicResource(BackgroundColorProperty, "PrimaryDark");
            CompanyNameLabel.SetDynamicResource(StyleProperty, "SubtitleStyle");
            Grid.SetRow(CompanyNameLabel, 0);
            footerGrid.Children.Add(CompanyNameLabel);
            rootLayout.Children.Add(footerGrid);

            Content = rootLayout;
        }
    }
}
