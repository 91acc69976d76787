/*
 * Builds one list row showing a site name and a rota status as a two-by-two grid of labels. The
 * grid sits inside a stack layout, and the stack becomes the row's view. The left column holds
 * fixed captions, and the right column shows values bound to the cell's binding context. Colours
 * come from dynamic resources, so they follow theme changes. Each call returns a new, independent
 * cell and shares no state.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    public partial class ManageStaff : ContentPage
    {
        private static ViewCell CreateRotaCell()
        {
            // The cell's BindingContext, set by whoever hosts the cell, supplies the VenueName and
            // RotaStatus values bound below.
            var cell = new ViewCell();

            var stack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // A dynamic resource is looked up by key and re-applied whenever that resource
            // changes, unlike a one-time static assignment.
            grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
            // Two equal star rows and two equal star columns split the cell into quadrants, e.g.
            // 300 units wide gives 150 per column.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The platform medium font size is read once and reused by all four labels.
            double mediumSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

            var siteNameCaption = new Label
            {
                Text = "Site Name: ",
                FontSize = mediumSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(3, 3, 0, 0)
            };
            siteNameCaption.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
            Grid.SetRow(siteNameCaption, 0);
            Grid.SetColumn(siteNameCaption, 0);
            grid.Children.Add(siteNameCaption);

            var venueNameLabel = new Label
            {
                FontSize = mediumSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 3, 3, 0)
            };
            // If the context lacks VenueName, the binding fails and the label stays empty rather
            // than throwing.
            venueNameLabel.SetBinding(Label.TextProperty, "VenueName");
            venueNameLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
            Grid.SetRow(venueNameLabel, 0);
            Grid.SetColumn(venueNameLabel, 1);
            grid.Children.Add(venueNameLabel);

            var eventStatusCaption = new Label
            {
                Text = "Event Status: ",
                FontSize = mediumSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(3, 0, 0, 3),
                LineBreakMode = LineBreakMode.NoWrap
            };
            eventStatusCaption.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
            Grid.SetRow(eventStatusCaption, 1);
            Grid.SetColumn(eventStatusCaption, 0);
            grid.Children.Add(eventStatusCaption);

            var rotaStatusLabel = new Label
            {
                FontSize = mediumSize,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 3, 3)
            };
            // Unlike the other three labels, the status value is not bold.
            rotaStatusLabel.SetBinding(Label.TextProperty, "RotaStatus");
            rotaStatusLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
            Grid.SetRow(rotaStatusLabel, 1);
            Grid.SetColumn(rotaStatusLabel, 1);
            grid.Children.Add(rotaStatusLabel);

            stack.Children.Add(grid);
            // The stack, not the grid, is the cell's root view.
            cell.View = stack;
            return cell;
        }
    }
}
