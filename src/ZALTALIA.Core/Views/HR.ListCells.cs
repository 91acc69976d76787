/*
 * Builds the HR page's list cells in code. The staff cell comes from a separate template class.
 * The request cell is a ViewCell whose grid of labels reads staff name, description, status,
 * status colour and leave dates from each item's binding context, with colours taken from app
 * resources.
 */
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    public partial class HR : ContentPage
    {
        /// <summary>
        /// Builds the list cell that shows a single absence request.
        /// </summary>
        private object LoadStaffItem() => new StaffCellTemplate().LoadDataTemplate();

        /// <summary>
        /// Each call builds a new cell with its own label instances; nothing is cached or shared
        /// between calls.
        /// </summary>
        private object LoadHolidayItem() => CreateRequestCell();

        /// <summary>
        /// Static, so it reads no page state; every value shown comes from bindings or resource
        /// keys resolved once the cell is attached.
        /// </summary>
        private static ViewCell CreateRequestCell()
        {
            // The four equal star columns each take a quarter of the width, so a span of 4 fills a
            // row and a span of 2 fills half. At 400 units wide, for example, description and
            // status get 200 each.
            var grid = new Grid
            {
                Margin = new Thickness(5),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            // A dynamic resource follows the "Primary" key, so the background updates if that
            // resource is replaced while the app is running.
            grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");

            var staffNameLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };
            // The "StaffName" path resolves against the cell's BindingContext; if the item has no
            // such property, the label keeps its default empty text.
            staffNameLabel.SetBinding(Label.TextProperty, "StaffName");
            staffNameLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
            Grid.SetRow(staffNameLabel, 0);
            Grid.SetColumn(staffNameLabel, 0);
            Grid.SetColumnSpan(staffNameLabel, 4);
            grid.Children.Add(staffNameLabel);

            // Tail truncation keeps a long description inside its half of row 1 rather than
            // letting it run into the status beside it.
            var descriptionLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalTextAlignment = TextAlignment.Center
            };
            descriptionLabel.SetBinding(Label.TextProperty, "Description");
            descriptionLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
            Grid.SetRow(descriptionLabel, 1);
            Grid.SetColumn(descriptionLabel, 0);
            Grid.SetColumnSpan(descriptionLabel, 2);
            grid.Children.Add(descriptionLabel);

            var statusLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            statusLabel.SetBinding(Label.TextProperty, "AbsenceStatus");
            // Text colour is bound per item rather than taken from a resource, so each request can
            // show its own status colour; "AbsenceColour" must yield a Color.
            statusLabel.SetBinding(Label.TextColorProperty, "AbsenceColour");
            Grid.SetRow(statusLabel, 1);
            Grid.SetColumn(statusLabel, 2);
            Grid.SetColumnSpan(statusLabel, 2);
            grid.Children.Add(statusLabel);

            // A fixed caption with no binding, so it reads the same on every cell.
            var datesCaptionLabel = new Label
            {
                Text = "Request Dates:",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };
            datesCaptionLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
            Grid.SetRow(datesCaptionLabel, 2);
            Grid.SetColumn(datesCaptionLabel, 0);
            Grid.SetColumnSpan(datesCaptionLabel, 4);
            grid.Children.Add(datesCaptionLabel);

            // A fixed size of 18, unlike the platform named sizes used for the other labels.
            var leaveDatesLabel = new Label
            {
                FontSize = 18,
                HorizontalTextAlignment = TextAlignment.Center
            };
            leaveDatesLabel.SetBinding(Label.TextProperty, "LeaveDates");
            leaveDatesLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
            Grid.SetRow(leaveDatesLabel, 3);
            Grid.SetColumn(leaveDatesLabel, 0);
            Grid.SetColumnSpan(leaveDatesLabel, 4);
            grid.Children.Add(leaveDatesLabel);

            var stack = new StackLayout();
            stack.Children.Add(grid);

            return new ViewCell { View = stack };
        }
    }
}
