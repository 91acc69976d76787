/*
 * Builds the visual template for one entry in the schedule list as a Xamarin.Forms ViewCell, made
 * of a grid of labels and one image. Each element takes its text, image, colour or visibility from
 * a named property on the cell's binding context, so the same cell shows whichever item the list
 * assigns to it. Theme colours come from dynamic resources, so a change to those resources
 * restyles existing cells. The single static method has no shared state, so each call returns a
 * new, independent cell.
 */
using System.Runtime.Serialization.Json;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    public partial class Schedule : ContentPage
    {
        /// <summary>
        /// Lays out seven auto-height rows over six equal columns. Some cells hold more than one
        /// element. Where elements overlap, the one added later is drawn on top, so the order of
        /// the Children.Add calls matters.
        /// </summary>
        private static ViewCell CreateScheduleItemCell()
        {
            // The grid's background is looked up under the "Primary" resource key and follows
            // later changes to that resource.
            var grid = new Grid { Margin = new Thickness(5d) };
            grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");

            // Auto rows size to their content. A row whose only elements are hidden through their
            // visibility bindings takes no height, so the cell shrinks when, for example, the
            // notes are hidden.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Six star columns split the width equally. Elements pick halves (span 3), the full
            // width (span 6) or single sixths from this grid.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Named sizes are resolved per platform at build time. The labels that use the fixed
            // sizes 18 and 16 instead do not follow these platform values.
            double small = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            double medium = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

            // Its background uses the same "Primary" key as the grid, so the image area blends
            // into the cell.
            var selfieImage = new Image();
            selfieImage.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
            selfieImage.SetBinding(Image.SourceProperty, "SelfieIcon");
            Grid.SetColumn(selfieImage, 0);
            Grid.SetRow(selfieImage, 0);
            selfieImage.SetBinding(VisualElement.IsVisibleProperty, "SelfieIconVisibility");
            grid.Children.Add(selfieImage);

            // The text colour is a fixed, fully opaque red rather than a theme resource, so it
            // does not change when the theme resources change.
            var unconfirmedLabel = new Label
            {
                FontSize = small,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = new Color(0.6000000238418579, 0d, 0d, 1d)
            };
            Grid.SetRow(unconfirmedLabel, 0);
            Grid.SetColumn(unconfirmedLabel, 0);
            // Spanning all six columns, this label covers the same row-0 space as the selfie image
            // in column 0. Because it is added after the image, it is drawn over the image
            // whenever both are visible.
            Grid.SetColumnSpan(unconfirmedLabel, 6);
            unconfirmedLabel.SetBinding(Label.TextProperty, "Unconfirmed");
            unconfirmedLabel.SetBinding(VisualElement.IsVisibleProperty, "UnconfirmedVisibility");
            grid.Children.Add(unconfirmedLabel);

            // Unlike the red label above, this and most later labels take their text colour from
            // the "ControlNormal" resource.
            var dateLabel = new Label
            {
                FontSize = medium,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(dateLabel, 1);
            Grid.SetColumn(dateLabel, 0);
            Grid.SetColumnSpan(dateLabel, 6);
            dateLabel.SetBinding(Label.TextProperty, "Date");
            dateLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
            grid.Children.Add(dateLabel);

            // Tail truncation keeps a long venue string on one line ending in an ellipsis, so it
            // does not push the rows below down.
            var venueLabel = new Label
            {
                FontSize = 18d,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(venueLabel, 2);
            Grid.SetColumn(venueLabel, 0);
            Grid.SetColumnSpan(venueLabel, 6);
            venueLabel.SetBinding(Label.TextProperty, "VenueAndLocation");
            venueLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
            grid.Children.Add(venueLabel);

            var roleLabel = new Label
            {
                FontSize = small,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(roleLabel, 3);
            Grid.SetColumn(roleLabel, 0);
            Grid.SetColumnSpan(roleLabel, 6);
            roleLabel.SetBinding(Label.TextProperty, "RoleName");
            roleLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
            grid.Children.Add(roleLabel);

            var timesAllocatedLabel = new Label
            {
                FontSize = 16d,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(timesAllocatedLabel, 4);
            Grid.SetColumn(timesAllocatedLabel, 0);
            // Spanning columns 0–2, this label fills the left half of row 4, while the attended
            // label fills columns 3–5.
            Grid.SetColumnSpan(timesAllocatedLabel, 3);
            timesAllocatedLabel.SetBinding(Label.TextProperty, "TimesAllocatedLabel");
            timesAllocatedLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
            grid.Children.Add(timesAllocatedLabel);

            var timesAttendedLabel = new Label
            {
                FontSize = 16d,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(timesAttendedLabel, 4);
            Grid.SetColumn(timesAttendedLabel, 3);
            Grid.SetColumnSpan(timesAttendedLabel, 3);
            timesAttendedLabel.SetBinding(Label.TextProperty, "TimesAttendedLabel");
            timesAttendedLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
            grid.Children.Add(timesAttendedLabel);

            // The four time and booking labels in row 5 each sit in one sixth of the width and set
            // no column span.
            var startTimeLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = small,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(startTimeLabel, 5);
            Grid.SetColumn(startTimeLabel, 0);
            startTimeLabel.SetBinding(Label.TextProperty, "StartTime");
            startTimeLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
            grid.Children.Add(startTimeLabel);

            var finishTimeLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = small,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(finishTimeLabel, 5);
            // Finish time goes in column 2, which leaves column 1 empty as a gap between the start
            // and finish times. Column 4 likewise separates book-on from book-off.
            Grid.SetColumn(finishTimeLabel, 2);
            finishTimeLabel.SetBinding(Label.TextProperty, "FinishTime");
            finishTimeLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
            grid.Children.Add(finishTimeLabel);

            // This label binds its text colour to the item's "OnColour" instead of the theme
            // resource, so each item can colour its own book-on state.
            var bookOnLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = small,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(bookOnLabel, 5);
            Grid.SetColumn(bookOnLabel, 3);
            bookOnLabel.SetBinding(Label.TextProperty, "BookOn");
            // If the bound property is missing or cannot be converted to a colour, the binding
            // fails without throwing and the label keeps its default colour.
            bookOnLabel.SetBinding(Label.TextColorProperty, "OnColour");
            grid.Children.Add(bookOnLabel);

            var bookOffLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = small,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(bookOffLabel, 5);
            Grid.SetColumn(bookOffLabel, 5);
            bookOffLabel.SetBinding(Label.TextProperty, "BookOff");
            bookOffLabel.SetBinding(Label.TextColorProperty, "OffColour");
            grid.Children.Add(bookOffLabel);

            // This label also sits in row 5 across all six columns. It is added last in that row,
            // so its text is drawn above the four time and booking labels.
            var leaveDatesLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = small,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(leaveDatesLabel, 5);
            Grid.SetColumn(leaveDatesLabel, 0);
            // It has no visibility binding, so it stays part of the layout for every item and
            // shows whatever "LeaveDates" holds.
            Grid.SetColumnSpan(leaveDatesLabel, 6);
            leaveDatesLabel.SetBinding(Label.TextProperty, "LeaveDates");
            leaveDatesLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
            grid.Children.Add(leaveDatesLabel);

            // Notes are cut to one truncated line, so a long note does not change the cell's
            // height beyond a single row.
            var notesLabel = new Label
            {
                FontSize = small,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            Grid.SetRow(notesLabel, 6);
            Grid.SetColumn(notesLabel, 0);
            Grid.SetColumnSpan(notesLabel, 6);
            notesLabel.SetBinding(Label.TextProperty, "Notes");
            notesLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
            // When "NotesVisibility" is false, the label is hidden and row 6 collapses to no
            // height.
            notesLabel.SetBinding(VisualElement.IsVisibleProperty, "NotesVisibility");
            grid.Children.Add(notesLabel);

            // The grid is wrapped in a stack, so its 5-unit margin is applied inside the stack.
            // This leaves a gap around the coloured grid within the cell.
            var stack = new StackLayout();
            stack.Children.Add(grid);

            // The cell exposes only the stack. Everything it shows comes from the bindings once
            // the list sets the cell's binding context.
            return new ViewCell { View = stack };
        }
    }
}
