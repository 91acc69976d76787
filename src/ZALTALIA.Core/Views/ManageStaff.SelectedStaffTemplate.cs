/*
 * Supplies the row template for a list of selected staff. Each time a row is needed, the factory
 * builds a new cell: a horizontal stack holding one three-column grid, with the bound item's
 * FullName in the first two columns and a delete icon button in the third. The button sends the
 * row's whole item as its command parameter and raises RemoveSelectedStaff_Clicked, so the page's
 * handler can tell which entry was tapped. Colors come from dynamic resources, so theme changes
 * also reach cells that already exist.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    public partial class ManageStaff : ContentPage
    {
        public DataTemplate SelectedStaffTemplate
        {
            // Every read builds a new DataTemplate, so reading the property twice gives two
            // separate template instances.
            get
            {
                // This factory runs once per cell the list creates, so each row gets its own set
                // of controls.
                return new DataTemplate(() =>
                  {

                      ViewCell viewCell = new ViewCell();
                      StackLayout stk = new StackLayout
                      {
                          Orientation = StackOrientation.Horizontal,
                          HorizontalOptions = LayoutOptions.FillAndExpand,

                      };
                      Grid grid = new Grid { Margin= 5, HorizontalOptions = LayoutOptions.FillAndExpand};
                      grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
                      // The single 25-unit row matches the button's 25-unit HeightRequest. The
                      // three equal star columns each take a third of the width.
                      grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25,  GridUnitType.Absolute) });
                      grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                      grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                      grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });


                      Label StaffNameLabel = new Label();
                      StaffNameLabel.StyleId = "StaffNameLabel";
                      // The path is resolved against the row's BindingContext, which is the list
                      // item shown in that row.
                      StaffNameLabel.SetBinding(Label.TextProperty, new Binding("FullName"));
                      StaffNameLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                      StaffNameLabel.FontAttributes = FontAttributes.Bold;
                      StaffNameLabel.HorizontalTextAlignment = TextAlignment.Center;
                      StaffNameLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                      StaffNameLabel.IsVisible = true;
                      StaffNameLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                      StaffNameLabel.VerticalTextAlignment = TextAlignment.Center;


                      Plugin.Iconize.IconButton RemoveStafButton = new Plugin.Iconize.IconButton
                      {
                          Text = "md-delete",
                          VerticalOptions = LayoutOptions.CenterAndExpand,
                          HorizontalOptions = LayoutOptions.CenterAndExpand,
                          FontSize = 20,
                          StyleId="RemoveSelectedStaff",
                          Padding = new Thickness(1),
                          HeightRequest = 25,
                          WidthRequest = 25,
                          Margin = new Thickness(3),
                      };
                      RemoveStafButton.SetDynamicResource(Button.TextColorProperty, "PrimaryDark");
                      RemoveStafButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
                      RemoveStafButton.Clicked += RemoveSelectedStaff_Clicked;
                      // Path "." binds the parameter to the bound item itself, so the click
                      // handler gets the whole staff object rather than one property.
                      RemoveStafButton.SetBinding(Button.CommandParameterProperty, new Binding
                      {
                          Mode = BindingMode.OneWay,
                          Path = "."
                      });
                      grid.Children.Add(StaffNameLabel);
                      grid.Children.Add(RemoveStafButton);
                      Grid.SetRow(RemoveStafButton, 0);
                      Grid.SetColumn(RemoveStafButton, 2);
                      Grid.SetRow(StaffNameLabel, 0);
                      Grid.SetColumn(StaffNameLabel, 0);
                      // Spanning two columns gives the name two thirds of the width and leaves
                      // column 2 for the button.
                      Grid.SetColumnSpan(StaffNameLabel, 2);

                      stk.Children.Add(grid);


                      viewCell.View = stk;
                      return viewCell;
                  });
            }
        }



    }
}
