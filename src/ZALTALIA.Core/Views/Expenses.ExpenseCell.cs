/*
 * Builds a list cell that shows one expense as a grid of three rows and two columns, with bold
 * fixed captions on the left and data-bound values on the right. Two local helpers create and
 * place each label. The method then adds caption and value pairs row by row, wraps the grid in a
 * centred vertical stack and returns it as the cell's view. Colours come from dynamic resources,
 * except the status text colour, which is bound to the data item.
 */
using Xamarin.Forms;

namespace ZALTALIA.Core {
    public partial class Expenses : ContentPage {
        private sealed partial class eo {
            internal object LoadDataTemplate() {
                // Every caption takes its colour from the same dynamic resource, so a theme change
                // restyles it without rebuilding the cell.
                Label CreateCaption(string text, int row) {
                    var caption = new Label {
                        FontSize = 16,
                        FontAttributes = FontAttributes.Bold,
                        Text = text,
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                    Grid.SetRow(caption, row);
                    Grid.SetColumn(caption, 0);
                    caption.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                    return caption;
                }

                // The path is resolved against the cell's binding context. This helper sets no
                // text colour, so each caller chooses one.
                Label CreateValue(string path, int row) {
                    var value = new Label {
                        FontSize = 16,
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                    Grid.SetRow(value, row);
                    Grid.SetColumn(value, 1);
                    value.SetBinding(Label.TextProperty, path);
                    return value;
                }

                var cell = new ViewCell();
                var stack = new StackLayout {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                var grid = new Grid { Margin = new Thickness(15) };
                grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
                // Auto rows size to their labels, and the two star columns split the width equally
                // between captions and values.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                grid.Children.Add(CreateCaption("Claim Type:", 0));

                var title = CreateValue("ExpenseTitle", 0);
                title.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                grid.Children.Add(title);

                grid.Children.Add(CreateCaption("Claim Date:", 1));

                var receiptDate = CreateValue("DateOfReceipt", 1);
                receiptDate.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                grid.Children.Add(receiptDate);

                grid.Children.Add(CreateCaption("Claim Status:", 2));

                var status = CreateValue("ClaimStatus", 2);
                // The status colour is bound to the item instead of a resource, so each row can
                // colour its own status.
                status.SetBinding(Label.TextColorProperty, "ClaimColour");
                grid.Children.Add(status);

                stack.Children.Add(grid);
                // A new cell and layout tree are built on every call, so no views are shared
                // between cells.
                cell.View = stack;
                return cell;
            }
        }
    }
}
