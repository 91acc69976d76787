/*
 * Builds the row layout for the staff list on the ManageStaff page and installs it as that list's
 * item template. Each row is a ViewCell holding a horizontal StackLayout that wraps a four-row,
 * two-column grid, with caption labels on the left and bound value labels on the right. The values
 * come from bindings to the row item's StaffName, Department, Distance, AvailStatus,
 * AvailVisibility and AvailColour properties. Any item object that exposes those names can fill a
 * row.
 */
namespace ZALTALIA.Core
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class ManageStaff : ContentPage
    {

        /// <summary>
        /// Builds a new DataTemplate and assigns it to StaffListView.ItemTemplate, so calling this
        /// again replaces the earlier template.
        /// </summary>
        void LoadDataTemplate()
        {
            // The factory lambda runs for each cell the list creates, so every row gets its own
            // new set of controls and its own bindings.
            DataTemplate dt = new DataTemplate(() =>
            {
                StackLayout stackLayoutMain = new StackLayout 
                { 
                    HorizontalOptions = LayoutOptions.FillAndExpand, 
                    Orientation = StackOrientation.Horizontal
                };

                // The four Auto rows take the height of their labels, and the two equal Star
                // columns split the width in half so captions and values line up.
                Grid gridMain = new Grid
                {
                    Margin = new Thickness(5)
                    , RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                        ,new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                        ,new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                        ,new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                    }
                    , ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                        ,new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    }
                    , HorizontalOptions = LayoutOptions.FillAndExpand
                };

                // The caption labels carry fixed text. The paired "Text" labels start empty and
                // get their text from the bindings below. Of the value labels, only the name is
                // bold.
                Label labelStaffName = new Label { Text = "Staff Name: ", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), HorizontalOptions = LayoutOptions.FillAndExpand, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
                Label labelStaffNameText = new Label { StyleId = "StaffNameLabel", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), HorizontalOptions = LayoutOptions.FillAndExpand, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, IsVisible = true };
                Label labelStaffDepartment = new Label { Text = "Department: ", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), HorizontalOptions = LayoutOptions.FillAndExpand, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
                Label labelStaffDepartmentText = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center };
                Label labelStaffDistance = new Label { Text = "Distance: ", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), HorizontalOptions = LayoutOptions.FillAndExpand, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
                Label labelStaffDistanceText = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center };


                Label labelStaffStatus = new Label { Text = "Status: ", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), HorizontalOptions = LayoutOptions.FillAndExpand, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
                Label labelStaffStatusText = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center };

                // SetDynamicResource looks up "ControlNormal" in the resources and keeps each
                // label's text colour updated if that resource is replaced at runtime.
                labelStaffName.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                labelStaffNameText.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                labelStaffDepartment.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                labelStaffDepartmentText.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                labelStaffDistance.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                labelStaffDistanceText.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                labelStaffStatus.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                labelStaffStatusText.SetDynamicResource(Label.TextColorProperty, "ControlNormal");

                // These bindings set no Source, so they resolve against the cell's BindingContext,
                // which the list sets to that row's item. A missing or misnamed property leaves
                // the label blank instead of throwing.
                labelStaffNameText.SetBinding(Label.TextProperty, new Binding { Path = "StaffName" });
                labelStaffDepartmentText.SetBinding(Label.TextProperty, new Binding { Path = "Department" });
                labelStaffDistanceText.SetBinding(Label.TextProperty, new Binding { Path = "Distance" });
                // The status caption and the status value both bind IsVisible to AvailVisibility,
                // so the two hide and show together.
                labelStaffStatus.SetBinding(Label.IsVisibleProperty, new Binding { Path = "AvailVisibility" });
                labelStaffStatusText.SetBinding(Label.TextProperty, new Binding { Path = "AvailStatus" });
                labelStaffStatusText.SetBinding(Label.IsVisibleProperty, new Binding { Path = "AvailVisibility" });

                // The whole grid's background follows AvailColour, so that property needs to give
                // a Color value.
                gridMain.SetBinding(Grid.BackgroundColorProperty, new Binding { Path = "AvailColour" });

                // Children.Add takes the column before the row: captions go in column 0 and values
                // in column 1, with rows 0 to 3 for name, department, distance and status.
                gridMain.Children.Add(labelStaffName, 0, 0);
                gridMain.Children.Add(labelStaffNameText, 1, 0);
                gridMain.Children.Add(labelStaffDepartment, 0, 1);
                gridMain.Children.Add(labelStaffDepartmentText, 1, 1);
                gridMain.Children.Add(labelStaffDistance, 0, 2);
                gridMain.Children.Add(labelStaffDistanceText, 1, 2);
                gridMain.Children.Add(labelStaffStatus, 0, 3);
                gridMain.Children.Add(labelStaffStatusText, 1, 3);

                stackLayoutMain.Children.Add(gridMain);
                // The returned ViewCell is what the list shows for each item, with the stack
                // layout as its content.
                ViewCell viewCell = new ViewCell();
                viewCell.View = stackLayoutMain;
                return viewCell;
            });
            StaffListView.ItemTemplate = dt;
        }
    }
}
