/*
 * Builds two list cells for a Xamarin.Forms page, one showing a task description and one a venue
 * name, each as a bold, centered, medium-size label. Both are static factories that return a new
 * ViewCell on each call, and their text binds to whatever binding context the list gives each
 * cell.
 */
using Xamarin.Forms;

namespace ZALTALIA.Core
{
    public partial class ManageTasking : ContentPage
    {
        private static ViewCell CreateTaskDescriptionCell()
        {
            // The single star row and column let the label fill the cell inside a 15-unit margin.
            var grid = new Grid { Margin = new Thickness(15) };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var label = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };
            label.SetBinding(Label.TextProperty, "TaskDescription");
            // Dynamic resources follow later changes to the "Primary" and "ControlNormal" keys, so
            // existing cells restyle.
            label.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
            label.SetDynamicResource(Label.TextColorProperty, "ControlNormal");

            grid.Children.Add(label);
            return new ViewCell { View = grid };
        }

        private static ViewCell CreateVenueNameCell()
        {
            var label = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };
            label.SetBinding(Label.TextProperty, "VenueName");
            label.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
            // No grid or margin wraps this label; its height comes from this fixed 40-unit
            // request.
            label.HeightRequest = 40;
            label.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");

            return new ViewCell { View = label };
        }
    }
}
