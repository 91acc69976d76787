/*
 * Builds the template cell for a notification list in ManageStaff. Every visible value comes from
 * bindings on the cell's binding context, so each item needs NotificationColour,
 * NotificationTitle, NotificationIcon and NotificationMessage properties. The background colour
 * sits on the outer stack, and a grid inside it places the title above the icon and message.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    public partial class ManageStaff : ContentPage
    {
        private ViewCell CreateNotificationCell()
        {
            var cell = new ViewCell();

            var container = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            container.SetBinding(VisualElement.BackgroundColorProperty, "NotificationColour");

            // A 2x2 grid: the auto column is as wide as the icon and the star column takes the
            // rest. The auto top row fits the title, and the star row holds the icon and message.
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var titleLabel = new Label();
            Grid.SetColumn(titleLabel, 0);
            Grid.SetRow(titleLabel, 0);
            // Spanning both columns centres the title across the full width rather than over the
            // icon column.
            Grid.SetColumnSpan(titleLabel, 2);
            // As a dynamic resource, the text colour follows later changes to ButtonText instead
            // of staying fixed.
            titleLabel.SetDynamicResource(Label.TextColorProperty, "ButtonText");
            titleLabel.SetBinding(Label.TextProperty, "NotificationTitle");
            titleLabel.HorizontalTextAlignment = TextAlignment.Center;
            titleLabel.FontSize = 22;
            grid.Children.Add(titleLabel);

            var iconImage = new Image();
            Grid.SetColumn(iconImage, 0);
            Grid.SetRow(iconImage, 1);
            iconImage.SetBinding(Image.SourceProperty, "NotificationIcon");
            grid.Children.Add(iconImage);

            var messageLabel = new Label();
            Grid.SetColumn(messageLabel, 1);
            Grid.SetRow(messageLabel, 1);
            messageLabel.SetDynamicResource(Label.TextColorProperty, "ButtonText");
            messageLabel.SetBinding(Label.TextProperty, "NotificationMessage");
            messageLabel.HorizontalTextAlignment = TextAlignment.Center;
            messageLabel.FontSize = 18;
            messageLabel.LineBreakMode = LineBreakMode.WordWrap;
            // The left margin is zero so the message sits against the icon, while the other sides
            // get 5.
            messageLabel.Margin = new Thickness(0, 5, 5, 5);
            grid.Children.Add(messageLabel);

            container.Children.Add(grid);
            cell.View = container;
            return cell;
        }
    }
}
