/*
 * Builds the item template for a task entry in a list: a ViewCell whose content is a two-column
 * grid of labels bound to the bound item's Description, CompletedBy, DateTimeCompleted and
 * ResponseToDisplay values. Colours are not fixed; they are looked up from the "Primary" and
 * "ControlNormal" resource keys, so they follow the application's resources. The cell has no
 * binding context of its own; every bound label reads from whatever object the hosting list
 * assigns to the cell.
 */
using Plugin.Iconize;
using Xamarin.Forms;

namespace ZALTALIA.Core
{
    public partial class ManageStaff : ContentPage
    {
        private sealed partial class ms
        {
            /// <summary>
            /// Returns the cell typed as object, so callers must cast it or pass it to an API that
            /// accepts object. Each call builds a fresh ViewCell and fresh labels, so no views are
            /// shared between rows.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // The 5-unit margin leaves a gap between neighbouring cells, through which the
                // cell's background shows.
                Grid grid = new Grid
                {
                    Margin = new Thickness(5),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // A dynamic resource rather than a fixed colour, so the background changes if the
                // "Primary" entry in the resource dictionary is replaced.
                grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");

                // Four auto-height rows each grow to fit their content, so long bound text makes
                // its row taller instead of being clipped.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Two equal star columns split the width left after margin and spacing evenly, so
                // each heading sits in the left half and its value in the right half.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                
                // Row 0 spans both columns, so the description is centred across the full cell
                // width.
                Label nameLabel = new Label()
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    IsVisible = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                Grid.SetColumnSpan(nameLabel, 2);
                nameLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                nameLabel.SetBinding(Label.TextProperty, new Binding("Description"));


                // Heading text is fixed; only the label beside it in column 1 is bound.
                Label completeByHeadingLabel = new Label()
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    IsVisible = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Text = "Complete By:"
                };
                Grid.SetRow(completeByHeadingLabel, 1);
                Grid.SetColumn(completeByHeadingLabel, 0);
                completeByHeadingLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");

                Label completeByContentLabel = new Label()
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    IsVisible = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(completeByContentLabel, 1);
                Grid.SetColumn(completeByContentLabel, 1);
                completeByContentLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                // Shows the item's CompletedBy value in the row whose heading reads "Complete
                // By:".
                completeByContentLabel.SetBinding(Label.TextProperty, new Binding("CompletedBy"));

                Label completedAtHeadingLabel = new Label()
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    IsVisible = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Text = "Completed At:"
                };
                Grid.SetRow(completedAtHeadingLabel, 2);
                Grid.SetColumn(completedAtHeadingLabel, 0);
                completedAtHeadingLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");

                Label completedAtContentLabel = new Label()
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    IsVisible = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(completedAtContentLabel, 2);
                Grid.SetColumn(completedAtContentLabel, 1);
                completedAtContentLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                // Binds a value that is presumably a date and time to a text property, so its
                // displayed form depends on how the binding turns that value into a string.
                completedAtContentLabel.SetBinding(Label.TextProperty, new Binding("DateTimeCompleted"));


                // Despite its name, this label has no fixed heading text; it shows the bound
                // ResponseToDisplay value across both columns of the last row.
                Label responseHeadingLabel = new Label()
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    IsVisible = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(responseHeadingLabel, 3);
                Grid.SetColumn(responseHeadingLabel, 0);
                Grid.SetColumnSpan(responseHeadingLabel, 2);
                responseHeadingLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                responseHeadingLabel.SetBinding(Label.TextProperty, new Binding("ResponseToDisplay"));

                // Row and column were set as attached properties before adding, so each label goes
                // straight into its cell when it becomes a child of the grid.
                grid.Children.Add(nameLabel); 
                grid.Children.Add(completeByHeadingLabel);
                grid.Children.Add(completeByContentLabel);
                grid.Children.Add(completedAtHeadingLabel);
                grid.Children.Add(completedAtContentLabel);
                grid.Children.Add(responseHeadingLabel);
                

                // A horizontal stack that fills and expands lets the grid take the full row width.
                StackLayout container = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { grid },
                    
                };
                

                // The stack becomes the cell's view; the grid's labels get their values once the
                // list sets the cell's binding context.
                return new ViewCell { View = container };
            }
        }
    }
}
