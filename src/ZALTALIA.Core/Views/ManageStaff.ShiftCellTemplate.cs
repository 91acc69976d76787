/*
 * Builds in code the list cell for one shift row: a ViewCell holding a bordered Frame around a
 * Grid of five equal columns, with a date label and four buttons. Text and border colour bind to
 * properties of the cell's binding context, while text and background colours come from the
 * "ControlNormal" and "Primary" dynamic resources, so theme changes reach existing cells. Each
 * button carries the whole row item as its CommandParameter and sends clicks to handlers reached
 * through root, which can then tell which shift was tapped.
 */
using Plugin.Iconize;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    public partial class ManageStaff : ContentPage
    {
        private sealed partial class ShiftCellTemplate
        {
            /// <summary>
            /// Each call builds a new cell with its own controls and name scope, so no two cells
            /// share an element.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                // A separate scope per cell keeps the "StaffButton" and "StatusButton" names
                // registered below unique within one cell; one shared scope would get the same
                // names once for every cell.
                var nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);

                var frame = new Frame
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(1)
                };
                // One-way binding to HighlightColour on the row item; the Padding of 1 leaves a
                // thin ring between the border and the grid.
                frame.SetBinding(Frame.BorderColorProperty, new Binding("HighlightColour", BindingMode.OneWay));

                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
                // Each column is 1 star, so each of the five gets a fifth of the width, matching
                // the column indices 0 to 4 set below.
                for (int column = 0; column < 5; column++)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                }

                var dateLabel = new Label
                {
                    FontSize = 13,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    IsVisible = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(dateLabel, 0);
                // The format gives the abbreviated weekday, then a two-digit day and month, day
                // first; the weekday name follows the current culture.
                dateLabel.SetBinding(Label.TextProperty, new Binding("Date", stringFormat: "{0:ddd, dd/MM}"));
                dateLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                dateLabel.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
                grid.Children.Add(dateLabel);

                var startTimeButton = new Button
                {
                    Margin = new Thickness(1),
                    HeightRequest = 40,
                    FontSize = 13,
                    Padding = new Thickness(1)
                };
                startTimeButton.SetBinding(Button.TextProperty, new Binding("StartTime", BindingMode.OneWay));
                startTimeButton.SetDynamicResource(Button.TextColorProperty, "ControlNormal");
                startTimeButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
                Grid.SetColumn(startTimeButton, 1);
                // The handler is attached to every new cell's button, so all rows share one
                // handler and tell rows apart only by the sender's CommandParameter.
                startTimeButton.Clicked += root.StartTimeButton_Clicked;
                // "." binds to the whole binding context, the row item itself. No Command is set,
                // so the parameter only carries the item to the Clicked handler.
                startTimeButton.SetBinding(Button.CommandParameterProperty, new Binding(".", BindingMode.OneWay));
                grid.Children.Add(startTimeButton);

                var finishTimeButton = new Button
                {
                    Margin = new Thickness(1),
                    HeightRequest = 40,
                    FontSize = 13,
                    Padding = new Thickness(1)
                };
                finishTimeButton.SetBinding(Button.TextProperty, new Binding("FinishTime", BindingMode.OneWay));
                finishTimeButton.SetDynamicResource(Button.TextColorProperty, "ControlNormal");
                finishTimeButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
                Grid.SetColumn(finishTimeButton, 2);
                finishTimeButton.Clicked += root.FinishButton_Clicked;
                finishTimeButton.SetBinding(Button.CommandParameterProperty, new Binding(".", BindingMode.OneWay));
                grid.Children.Add(finishTimeButton);

                // The staff and status buttons are taller and use a smaller font than the time
                // buttons. WidthRequest is small, but the star column still sets the space the
                // button gets.
                var staffButton = new Button
                {
                    StyleId = "StaffButton",
                    Margin = new Thickness(2),
                    HeightRequest = 60,
                    WidthRequest = 25,
                    FontSize = 10
                };
                ((INameScope)nameScope).RegisterName("StaffButton", staffButton);
                staffButton.SetBinding(Button.TextProperty, new Binding("StaffName", BindingMode.OneWay));
                staffButton.SetDynamicResource(Button.TextColorProperty, "ControlNormal");
                staffButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
                Grid.SetColumn(staffButton, 3);
                staffButton.Clicked += root.StaffButton_Clicked;
                staffButton.SetBinding(Button.CommandParameterProperty, new Binding(".", BindingMode.OneWay));
                grid.Children.Add(staffButton);

                var statusButton = new Button
                {
                    StyleId = "StatusButton",
                    Margin = new Thickness(2),
                    HeightRequest = 60,
                    WidthRequest = 25,
                    FontSize = 10
                };
                ((INameScope)nameScope).RegisterName("StatusButton", statusButton);
                statusButton.SetBinding(Button.TextProperty, new Binding("ShiftStatus", BindingMode.OneWay));
                statusButton.SetDynamicResource(Button.TextColorProperty, "ControlNormal");
                statusButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
                Grid.SetColumn(statusButton, 4);
                statusButton.Clicked += root.StatusButton_Clicked;
                statusButton.SetBinding(Button.CommandParameterProperty, new Binding(".", BindingMode.OneWay));
                grid.Children.Add(statusButton);

                // Nesting order matters: the grid fills the frame, and the frame becomes the
                // cell's only view.
                frame.Content = grid;
                cell.View = frame;
                return cell;
            }
        }
	}
}
