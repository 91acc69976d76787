/*
 * Builds, in code, the cell layout that shows one notification item. LoadDataTemplate wraps a
 * vertical stack in a ViewCell; the stack's background binds to the item's colour. Inside the
 * stack is a grid with three columns and four rows. The title and the description each span the
 * full width, followed by a row of fixed headers above a row of bound timestamps. Both label
 * helpers place a label in the grid and give it the theme text colour, and the detail helper adds
 * wrapping and a margin.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    public partial class ManageStaff : ContentPage
    {
        private sealed partial class NotificationTemplate
        {
            internal object LoadDataTemplate()
            {
                var viewCell = new ViewCell();

                var stackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // Binding paths are plain strings resolved against the cell's binding context, so
                // a misspelled property name compiles and just shows nothing.
                stackLayout.SetBinding(VisualElement.BackgroundColorProperty, "NotificationColour");

                var grid = new Grid();
                // The three equal star columns each take a third of the width; each header shares
                // its column index with its timestamp, so the header at column 0, row 2 sits above
                // the value at column 0, row 3.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // Auto rows size to their content, so a description that wraps makes its row
                // taller.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // CreateLabel takes the column before the row, so (0, 1) below means column 0, row
                // 1.
                var titleLabel = CreateLabel(0, 0, 18);
                Grid.SetColumnSpan(titleLabel, 3);
                titleLabel.SetBinding(Label.TextProperty, "Title");
                grid.Children.Add(titleLabel);

                var descriptionLabel = CreateLabel(0, 1, 16);
                Grid.SetColumnSpan(descriptionLabel, 3);
                descriptionLabel.SetBinding(Label.TextProperty, "AlertDescription");
                grid.Children.Add(descriptionLabel);

                var dueHeaderLabel = CreateDetailLabel(0, 2);
                dueHeaderLabel.Text = "Due At:";
                grid.Children.Add(dueHeaderLabel);

                var sentHeaderLabel = CreateDetailLabel(1, 2);
                sentHeaderLabel.Text = "Sent At:";
                grid.Children.Add(sentHeaderLabel);

                var respondedHeaderLabel = CreateDetailLabel(2, 2);
                respondedHeaderLabel.Text = "Responded At:";
                grid.Children.Add(respondedHeaderLabel);

                var dueLabel = CreateDetailLabel(0, 3);
                dueLabel.SetBinding(Label.TextProperty, "DateTimeToPost");
                grid.Children.Add(dueLabel);

                var sentLabel = CreateDetailLabel(1, 3);
                sentLabel.SetBinding(Label.TextProperty, "DateTimePosted");
                grid.Children.Add(sentLabel);

                var respondedLabel = CreateDetailLabel(2, 3);
                respondedLabel.SetBinding(Label.TextProperty, "DateTimeResponded");
                grid.Children.Add(respondedLabel);

                stackLayout.Children.Add(grid);
                viewCell.View = stackLayout;
                return viewCell;
            }

            private static Label CreateLabel(int column, int row, double fontSize)
            {
                var label = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = fontSize
                };
                // A dynamic resource is looked up by key and re-applied whenever that resource
                // changes, so theme switches recolour existing cells.
                label.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                Grid.SetColumn(label, column);
                Grid.SetRow(label, row);
                return label;
            }

            private static Label CreateDetailLabel(int column, int row)
            {
                var label = CreateLabel(column, row, 12);
                label.LineBreakMode = LineBreakMode.WordWrap;
                // Thickness is ordered left, top, right, bottom: no left margin and 5 on the other
                // sides.
                label.Margin = new Thickness(0, 5, 5, 5);
                return label;
            }
        }
    }
}
