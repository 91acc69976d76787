/*
 * Builds the row template for a staff list. Each item becomes a ViewCell holding a three-column,
 * four-row grid of labels and one status button, all filled by bindings against the item's
 * properties. Text and background colours come from dynamic resources, so they follow changes to
 * those resource entries while the cell is alive. Taps on the button go to the page's AlterStatus
 * handler, with the row's own item available as the button's command parameter.
 */
using Xamarin.Forms;

namespace ZALTALIA.Core
{
    public partial class ManageStaff : ContentPage
    {
        private DataTemplate CreateStaffItemTemplate()
        {
            // The factory runs once for each cell the list creates. Every cell therefore gets its
            // own controls and its own handler subscription. Bindings resolve against whatever
            // item the list sets as the cell's binding context.
            return new DataTemplate(() => {

                ViewCell cell = new ViewCell();

                StackLayout wrapper = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };


                // Columns 0 and 1 split equally the width left after the fixed 100-unit column 2.
                // For example, a 400-wide row, ignoring column spacing, gives 150 to each. All
                // four rows size to their content.
                Grid root = new Grid();
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Absolute) });

                root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });


                Label lblVenueName = new Label();
                lblVenueName.SetDynamicResource(Label.TextColorProperty, "ControlNormal"); // THIS IS A SYNAMIC RESOURCE
                lblVenueName.SetBinding(Label.TextProperty, new Binding("VenueName"));
                lblVenueName.HorizontalTextAlignment = TextAlignment.Center;
                lblVenueName.VerticalTextAlignment = TextAlignment.Center;
                lblVenueName.FontSize = 14;
                root.Children.Add(lblVenueName, 0, 0); // COL 0, ROW 0


                Label lblIncidentID = new Label();
                lblIncidentID.SetDynamicResource(Label.TextColorProperty, "ControlNormal"); // THIS IS A SYNAMIC RESOURCE
                lblIncidentID.SetBinding(Label.TextProperty, new Binding("IncidentID"));
                lblIncidentID.HorizontalTextAlignment = TextAlignment.Center;
                lblIncidentID.VerticalTextAlignment = TextAlignment.Center;
                root.Children.Add(lblIncidentID, 1, 0); // COL 1, ROW 0


                Label lblStaffName = new Label();
                lblStaffName.SetDynamicResource(Label.TextColorProperty, "ControlNormal"); // THIS IS A SYNAMIC RESOURCE
                lblStaffName.SetBinding(Label.TextProperty, new Binding("StaffName"));
                lblStaffName.HorizontalTextAlignment = TextAlignment.Start;
                lblStaffName.VerticalTextAlignment = TextAlignment.Center;
                lblStaffName.FontSize = 14;
                lblStaffName.Margin = new Thickness(2, 0, 0, 0);
                // The four-argument Add takes exclusive right and bottom bounds, so (0, 2, 1, 2)
                // means columns 0 to 1 in row 1. It sets the span itself, to the same value as
                // here.
                lblStaffName.SetValue(Grid.ColumnSpanProperty, 2);
                root.Children.Add(lblStaffName, 0, 2, 1, 2); // COL 0, ROW 1, Span 2


                // The 100 width request matches the fixed third column, so the button fills that
                // column.
                Button btnAction = new Button
                {
                    CornerRadius = 20,
                    Padding = new Thickness(2, 2, 2, 2),
                    Margin = new Thickness(0, 2, 0, 0),
                    WidthRequest = 100,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                // The handler is attached inside the factory, so each created cell's button raises
                // AlterStatus on this page.
                btnAction.Clicked += AlterStatus;

                btnAction.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryDark"); // THIS IS A SYNAMIC RESOURCE

                // Path "." binds the whole row item rather than one property. The tapped item can
                // then be read from the sender's CommandParameter when Clicked fires.
                btnAction.SetBinding(Button.CommandParameterProperty,
                                                    new Binding
                                                    {
                                                        Mode = BindingMode.TwoWay,
                                                        Path = "."
                                                    });

                // Caption and colour both come from the item, so a status change appears on the
                // button once the item raises property change notifications.
                btnAction.SetBinding(Button.TextColorProperty, new Binding("StatusColour"));
                btnAction.SetBinding(Button.TextProperty, new Binding("StatusText"));
                btnAction.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button));
                // The span is set before Add because the three-argument Add places the view only
                // by column and row. The button then covers rows 0 and 1, beside the venue,
                // incident and staff labels.
                btnAction.SetValue(Grid.RowSpanProperty, 2);
                root.Children.Add(btnAction, 2, 0);


                Label lblFormTitle = new Label();
                lblFormTitle.SetDynamicResource(Label.TextColorProperty, "ControlNormal"); // THIS IS A SYNAMIC RESOURCE
                lblFormTitle.SetBinding(Label.TextProperty, new Binding("FormTitle"));
                lblFormTitle.HorizontalTextAlignment = TextAlignment.Center;
                lblFormTitle.FontSize = 18;
                lblFormTitle.FontAttributes = FontAttributes.Bold;
                lblFormTitle.SetValue(Grid.ColumnSpanProperty, 2);
                root.Children.Add(lblFormTitle, 0, 2, 2, 3); // COL 0, ROW 2, Span 2


                Label lblDate = new Label();
                lblDate.SetDynamicResource(Label.TextColorProperty, "ControlNormal"); // THIS IS A SYNAMIC RESOURCE
                lblDate.SetBinding(Label.TextProperty, new Binding("DateOfIncident"));
                lblDate.HorizontalTextAlignment = TextAlignment.Center;
                lblDate.VerticalTextAlignment = TextAlignment.Center;
                lblDate.SetValue(Grid.RowSpanProperty, 2);
                // Like the button, the date sits in column 2 but spans rows 2 and 3, lining up
                // beside the form title and description.
                root.Children.Add(lblDate, 2, 2); // COL 2, ROW 2, row span 2


                Label lblDescription = new Label();
                lblDescription.SetDynamicResource(Label.TextColorProperty, "ControlNormal"); // THIS IS A SYNAMIC RESOURCE
                lblDescription.SetBinding(Label.TextProperty, new Binding("FormDescription"));
                lblDescription.HorizontalTextAlignment = TextAlignment.Center;
                lblDescription.FontSize = 16;
                lblDescription.SetValue(Grid.ColumnSpanProperty, 2);
                root.Children.Add(lblDescription, 0, 2, 3, 4);  // COL 0, ROW 3, Span 2

                // The grid is wrapped in a centred StackLayout, which becomes the cell's entire
                // view.
                wrapper.Children.Add(root);

                cell.View = wrapper;

                return cell;

            });

        }
    }
}
