/*
 * Builds the row layout for the address history list in code. Each row is a three-column grid
 * showing postcode, start month and end month over a full-width colour strip. The strip and every
 * label take their colour from the row item's BackgroundColour, so one property colours the whole
 * row.
 */
using Xamarin.Forms;

namespace ZALTALIA.Core
{
    public partial class ApplicationAddressHistoryPage : ContentPage
    {
        private sealed partial class bk
        {
            /// <summary>
            /// Returns object so that the method group fits the DataTemplate factory delegate. Each
            /// call builds a fresh grid, stack and cell, so no view is shared between rows.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Added before the labels so it is drawn beneath them, and it spans all three
                // columns as the row background.
                var background = new BoxView();
                background.SetBinding(BoxView.ColorProperty, "BackgroundColour");
                Grid.SetColumn(background, 0);
                Grid.SetColumnSpan(background, 3);
                grid.Children.Add(background);

                grid.Children.Add(CreateColumnLabel("Postcode", null, 0));
                // With the format MMM yyyy, a date of 15 March 2020 shows as Mar 2020 under an
                // English culture; the postcode column has no format.
                grid.Children.Add(CreateColumnLabel("AddressSince", "{0:MMM yyyy}", 1));
                grid.Children.Add(CreateColumnLabel("AddressTo", "{0:MMM yyyy}", 2));

                var stack = new StackLayout();
                stack.Children.Add(grid);

                return new ViewCell { View = stack };
            }

            private static Label CreateColumnLabel(string path, string stringFormat, int column)
            {
                var label = new Label { FontSize = 16 };
                label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: stringFormat));
                // A dynamic resource rather than a fixed colour, so the text colour follows later
                // changes to the ControlNormal resource.
                label.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                Grid.SetColumn(label, column);
                Grid.SetRow(label, 0);
                label.VerticalTextAlignment = TextAlignment.Center;
                label.HorizontalTextAlignment = TextAlignment.Center;
                label.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColour");
                return label;
            }
        }
    }
}
