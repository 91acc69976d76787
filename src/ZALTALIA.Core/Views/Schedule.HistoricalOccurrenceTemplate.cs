/*
 * Builds the row layout for a schedule list entry in code. Four italic labels sit in a two-column,
 * three-row grid: the date and the incident ID share the top row, and the form title and
 * description each span the full width below. Every label takes its text from a binding path and
 * its color from the "ControlNormal" resource. The grid is wrapped in a centered stack and
 * returned inside a ViewCell.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    [XamlFilePath("Views/Schedule.xaml")]
    public partial class Schedule : ContentPage
    {
        /// <summary>
        /// Each call builds a fresh, unshared view tree. The result is typed as object but is
        /// always a ViewCell, so bindings resolve against whatever BindingContext the cell
        /// receives.
        /// </summary>
        internal static object LoadScheduleItemTemplate()
        {
            // Star sizing splits the space evenly: two columns of equal width and three rows of
            // equal height, so a 300-unit-wide cell gives each column 150 units.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            var dateLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Italic
            };
            Grid.SetColumn(dateLabel, 0);
            Grid.SetRow(dateLabel, 0);
            // A dynamic resource, not a fixed color, so the text recolors if the resource is
            // replaced at runtime.
            dateLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
            // Binding paths are plain strings, so a renamed property is not caught at compile
            // time; the label just shows nothing.
            dateLabel.SetBinding(Label.TextProperty, "DateOfIncident");
            grid.Children.Add(dateLabel);

            var incidentLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Italic
            };
            Grid.SetColumn(incidentLabel, 1);
            Grid.SetRow(incidentLabel, 0);
            incidentLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
            incidentLabel.SetBinding(Label.TextProperty, "IncidentID");
            grid.Children.Add(incidentLabel);

            var titleLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 20,
                FontAttributes = FontAttributes.Bold | FontAttributes.Italic
            };
            Grid.SetColumn(titleLabel, 0);
            Grid.SetRow(titleLabel, 1);
            // Spanning both columns lets the larger title center across the whole row rather than
            // in the left half.
            Grid.SetColumnSpan(titleLabel, 2);
            titleLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
            titleLabel.SetBinding(Label.TextProperty, "FormTitle");
            grid.Children.Add(titleLabel);

            var descriptionLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 18,
                FontAttributes = FontAttributes.Italic
            };
            Grid.SetColumn(descriptionLabel, 0);
            Grid.SetRow(descriptionLabel, 2);
            Grid.SetColumnSpan(descriptionLabel, 2);
            descriptionLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
            descriptionLabel.SetBinding(Label.TextProperty, "FormDescription");
            grid.Children.Add(descriptionLabel);

            var stack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            stack.Children.Add(grid);

            // Wrapping the layout in a ViewCell makes it usable as a list cell.
            return new ViewCell { View = stack };
        }
    }
}
