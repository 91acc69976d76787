/*
 * Builds, in code, a cell for one shift row: a two-column grid holding three caption/value label
 * pairs, where the values bind to StaffName, Department and Distance on the cell's binding
 * context. CreateShiftLabel gives every label the same font, alignment, color resource and grid
 * position, so CreateShiftCell only sets text or bindings. The grid is wrapped in two stack
 * layouts, and the staff name label is registered by name in a scope belonging to the cell.
 */
using System.Net.Http;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    public partial class AnomalousShifts : ContentPage
    {
        /// <summary>
        /// Each call builds a new cell tree. The bindings hold only property paths, so their values
        /// come from whatever binding context the cell later receives.
        /// </summary>
        private static ViewCell CreateShiftCell()
        {
            var grid = new Grid
            {
                Margin = new Thickness(5),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            // A dynamic resource, unlike a static value, updates the background whenever the
            // "Primary" entry in the resource dictionaries changes.
            grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");

            var staffNameCaption = CreateShiftLabel(0, 0, true);
            staffNameCaption.Text = "Staff Name: ";
            grid.Children.Add(staffNameCaption);

            // Unlike the department and distance values, the staff name value is bold, like the
            // captions.
            var staffNameLabel = CreateShiftLabel(0, 1, true);
            staffNameLabel.SetBinding(Label.TextProperty, "StaffName");
            grid.Children.Add(staffNameLabel);

            var departmentCaption = CreateShiftLabel(1, 0, true);
            departmentCaption.Text = "Department: ";
            grid.Children.Add(departmentCaption);

            var departmentLabel = CreateShiftLabel(1, 1, false);
            departmentLabel.SetBinding(Label.TextProperty, "Department");
            grid.Children.Add(departmentLabel);

            var distanceCaption = CreateShiftLabel(2, 0, true);
            distanceCaption.Text = "Distance: ";
            grid.Children.Add(distanceCaption);

            var distanceLabel = CreateShiftLabel(2, 1, false);
            distanceLabel.SetBinding(Label.TextProperty, "Distance");
            grid.Children.Add(distanceLabel);

            var innerStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            innerStack.Children.Add(grid);

            var outerStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            outerStack.Children.Add(innerStack);

            var cell = new ViewCell { View = outerStack };

            // Each cell gets its own name scope, so "StaffNameLabel" resolves within this cell and
            // repeated cells cannot collide on that name.
            var nameScope = new NameScope();
            NameScope.SetNameScope(cell, nameScope);
            ((INameScope)nameScope).RegisterName("StaffNameLabel", staffNameLabel);
            // StyleId is only filled in when empty, so a value that is already set is kept.
            if (staffNameLabel.StyleId == null)
            {
                staffNameLabel.StyleId = "StaffNameLabel";
            }

            return cell;
        }

        /// <summary>
        /// Row and column are zero-based grid indices, and bold switches the font weight only. Text
        /// color follows the dynamic "ControlNormal" resource.
        /// </summary>
        private static Label CreateShiftLabel(int row, int column, bool bold)
        {
            var label = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            };
            if (bold)
            {
                label.FontAttributes = FontAttributes.Bold;
            }
            label.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            return label;
        }
    }
}
