/*
 * Builds the row template for a list of employment references. Each row is a ViewCell holding a
 * StackLayout that wraps a four-column grid. A full-width coloured box sits behind four labels
 * showing status, company name, start month and end month. All bindings resolve against the item
 * the list assigns to the cell, so that item must expose the bound property names.
 */
using Plugin.Iconize;
using Syncfusion.SfPicker.XForms;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    public partial class ApplicationEmploymentRefPage : ContentPage
    {

        /// <summary>
        /// The returned template runs its factory whenever the list needs a new cell, so every cell
        /// gets its own freshly built controls and none are shared between rows.
        /// </summary>
        private DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();

                // The grid is the stack's only child.
                var stack = new StackLayout();

                //grid for row
                var grid = new Grid()
                {
                    ColumnDefinitions =
                    {
                         new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                         new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                         new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                         new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                    },
                    RowDefinitions =
                    {
                         new RowDefinition {Height = new GridLength(0, GridUnitType.Auto)}
                    }
                };

                // Added before the labels so it is drawn beneath them, and spans all four columns
                // so the bound colour fills the whole row width, including gaps around the centred
                // labels.
                var rowbg = new BoxView();
                rowbg.SetBinding(BoxView.ColorProperty, new Binding("BackgroundColour"));
                rowbg.SetValue(Grid.ColumnProperty, 0);
                rowbg.SetValue(Grid.ColumnSpanProperty, 4);
                grid.Children.Add(rowbg);

                //status
                var status = new Label
                {
                    FontSize = 16,
                };
                // Centre alignment is set on the text rather than the label, so each label still
                // fills its quarter-width column.
                status.SetBinding(Label.TextProperty, "EmploymentStatus");
                // A dynamic resource is looked up by key and updates the text colour if the
                // "ControlNormal" resource is replaced later, unlike a fixed colour.
                status.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                // Each label repeats the row colour, so its background matches the box behind it.
                status.SetBinding(Label.BackgroundColorProperty, "BackgroundColour");
                status.SetValue(Grid.ColumnProperty, 0);
                status.SetValue(Grid.RowProperty, 0);
                status.VerticalTextAlignment = TextAlignment.Center;
                status.HorizontalTextAlignment = TextAlignment.Center;
                grid.Children.Add(status);

                //employer name
                var name = new Label
                {
                    FontSize = 16,
                };
                // The company name sits in the second column, at the same width and alignment as
                // the other three.
                name.SetBinding(Label.TextProperty, "CompanyName");
                name.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                name.SetBinding(Label.BackgroundColorProperty, "BackgroundColour");
                name.SetValue(Grid.ColumnProperty, 1);
                name.SetValue(Grid.RowProperty, 0);
                name.VerticalTextAlignment = TextAlignment.Center;
                name.HorizontalTextAlignment = TextAlignment.Center;
                grid.Children.Add(name);

                //from
                var from = new Label
                {
                    FontSize = 16,
                };
                // The "{0:MMM yyyy}" string format shows only an abbreviated month name and a
                // four-digit year, dropping the day and time.
                from.SetBinding(Label.TextProperty, new Binding("EmployedSince", BindingMode.Default, null, null, "{0:MMM yyyy}"));
                from.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                from.SetBinding(Label.BackgroundColorProperty, "BackgroundColour");
                from.SetValue(Grid.ColumnProperty, 2);
                from.SetValue(Grid.RowProperty, 0);
                from.VerticalTextAlignment = TextAlignment.Center;
                from.HorizontalTextAlignment = TextAlignment.Center;
                grid.Children.Add(from);

                //to
                var to = new Label
                {
                    FontSize = 16,
                };
                // The end date uses the same month-and-year format, so both date columns line up
                // the same way.
                to.SetBinding(Label.TextProperty, new Binding("EmployedTo", BindingMode.Default, null, null, "{0:MMM yyyy}"));
                to.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                to.SetBinding(Label.BackgroundColorProperty, "BackgroundColour");
                to.SetValue(Grid.ColumnProperty, 3);
                to.SetValue(Grid.RowProperty, 0);
                to.VerticalTextAlignment = TextAlignment.Center;
                to.HorizontalTextAlignment = TextAlignment.Center;
                grid.Children.Add(to);

                // The stack becomes the cell's view, and the finished cell is returned for the
                // list to bind.
                stack.Children.Add(grid);
                cell.View = stack;
                return cell;
            });
        }
    }
}
