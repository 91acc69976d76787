/*
 * Builds in code the list cell for one form question: a two-row grid with the question text and an
 * icon on top and the answer below, each bound to whatever item becomes the cell's binding
 * context. Every call returns a new ViewCell typed as object, the shape a DataTemplate load
 * function takes.
 */
using Plugin.Iconize;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    public partial class OccurrencesForms : ContentPage
    {
        private sealed partial class pi
        {
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    Margin = new Thickness(15)
                };
                // A dynamic resource looks up the "Primary" key and follows later changes to it,
                // so theme switches recolour existing cells.
                grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The two star columns split the width left after the auto column, which fits the
                // icon: 300 wide with a 30-wide icon gives 135 each.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var questionLabel = new Label
                {
                    StyleId = "FormQuestion",
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                Grid.SetRow(questionLabel, 0);
                Grid.SetColumn(questionLabel, 0);
                // Spanning both star columns gives the question all text width while leaving
                // column 2 to the icon, so they never overlap.
                Grid.SetColumnSpan(questionLabel, 2);
                // Paths resolve against the cell's binding context; a missing property leaves the
                // text at its default.
                questionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
                questionLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                grid.Children.Add(questionLabel);

                var iconLabel = new IconLabel();
                iconLabel.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
                iconLabel.SetBinding(Label.TextProperty, new Binding("Icon"));
                iconLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryDark");
                // The icon sits only in row 0, so the answer row's third column stays empty.
                Grid.SetRow(iconLabel, 0);
                Grid.SetColumn(iconLabel, 2);
                iconLabel.FontSize = 25;
                grid.Children.Add(iconLabel);

                var answerLabel = new Label
                {
                    StyleId = "FormAnswer",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Start
                };
                Grid.SetRow(answerLabel, 1);
                Grid.SetColumn(answerLabel, 0);
                Grid.SetColumnSpan(answerLabel, 2);
                // Binds DisplayAnswer, not a raw answer value, so the item decides how the answer
                // reads.
                answerLabel.SetBinding(Label.TextProperty, new Binding("DisplayAnswer"));
                answerLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                grid.Children.Add(answerLabel);

                // Centering the stack centres the grid within the cell.
                var stack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                stack.Children.Add(grid);

                var cell = new ViewCell
                {
                    View = stack
                };
                return cell;
            }
        }
    }
}
