/*
 * Builds a list row for the staff page: a four-column grid with a bold date label across the first
 * three columns and a numeric shifts entry in the fourth. Both controls are bound by property name
 * to whatever binding context the cell receives, and their colours come from dynamic resources.
 */
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Extensions;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    public partial class ManageStaff : ContentPage
    {
        /// <summary>
        /// Static and stateless, so each call returns a new, independent cell.
        /// </summary>
        private static ViewCell CreateShiftsPerDayCell()
        {
            var layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Four equal star columns split the width into quarters: the label gets three and the
            // entry one.
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var dateLabel = new Label
            {
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 3, 3, 0)
            };
            dateLabel.SetBinding(Label.TextProperty, "FullDateStartFin", BindingMode.TwoWay);
            Grid.SetColumn(dateLabel, 0);
            Grid.SetColumnSpan(dateLabel, 3);
            // A dynamic resource, unlike a static lookup, follows later changes to the
            // "ControlNormal" resource.
            dateLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
            grid.Children.Add(dateLabel);

            var shiftsEntry = new Entry
            {
                Placeholder = "Shifts",
                Margin = new Thickness(2),
                Keyboard = Keyboard.Numeric,
                HeightRequest = 40,
                WidthRequest = 15,
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.End
            };
            // TwoWay writes typed text back to ShiftsPerDay; the numeric keyboard only picks the
            // on-screen keyboard and does not validate the text.
            shiftsEntry.SetBinding(Entry.TextProperty, "ShiftsPerDay", BindingMode.TwoWay);
            shiftsEntry.SetDynamicResource(Entry.TextColorProperty, "ControlNormal");
            shiftsEntry.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
            Grid.SetColumn(shiftsEntry, 3);
            grid.Children.Add(shiftsEntry);

            layout.Children.Add(grid);

            // The layout becomes the cell's single root view.
            return new ViewCell { View = layout };
        }
    }
}
