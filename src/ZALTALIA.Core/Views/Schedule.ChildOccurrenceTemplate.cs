/*
 * Builds the visual layout for one item of a list as a Xamarin.Forms ViewCell. The layout is a
 * two-by-three grid: the date and incident ID sit side by side on top, and the title and
 * description each span the full width below them. Every label takes its text from a binding and
 * its colour from the "ControlNormal" resource, so the data and the theme both reach the cell at
 * runtime.
 */
using Xamarin.Forms;

namespace ZALTALIA.Core {
    
    
    /// <summary>
    /// Schedule
    /// </summary>
    public partial class Schedule : ContentPage {
        private sealed partial class rd
        {
            /// <summary>
            /// Creates a fresh cell and fresh labels on each call, returned as object. The bindings
            /// name no source, so they resolve against the BindingContext the cell is given.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid();
                // Two equal star columns split the width evenly; a width of 300 gives 150 to each
                // column.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // Three equal star rows each get a third of the grid's height.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                var dateLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
                Grid.SetColumn(dateLabel, 0);
                Grid.SetRow(dateLabel, 0);
                // A dynamic resource keeps following the key, so replacing "ControlNormal"
                // recolours cells that are already shown.
                dateLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                dateLabel.SetBinding(Label.TextProperty, "DateOfIncident");
                grid.Children.Add(dateLabel);

                var incidentLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
                Grid.SetColumn(incidentLabel, 1);
                Grid.SetRow(incidentLabel, 0);
                incidentLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                incidentLabel.SetBinding(Label.TextProperty, "IncidentID");
                grid.Children.Add(incidentLabel);

                var titleLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 20,
                    FontAttributes = FontAttributes.Bold
                };
                Grid.SetColumn(titleLabel, 0);
                Grid.SetRow(titleLabel, 1);
                // Spanning both columns centres the title across the full width instead of only
                // the left half.
                Grid.SetColumnSpan(titleLabel, 2);
                titleLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                titleLabel.SetBinding(Label.TextProperty, "FormTitle");
                grid.Children.Add(titleLabel);

                var descriptionLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 18
                };
                Grid.SetColumn(descriptionLabel, 0);
                Grid.SetRow(descriptionLabel, 2);
                Grid.SetColumnSpan(descriptionLabel, 2);
                descriptionLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                descriptionLabel.SetBinding(Label.TextProperty, "FormDescription");
                grid.Children.Add(descriptionLabel);

                // CenterAndExpand centres the grid inside the cell and lets it take up the spare
                // space.
                var stack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                stack.Children.Add(grid);

                var cell = new ViewCell();
                cell.View = stack;
                return cell;
            }
        }
    }
}
