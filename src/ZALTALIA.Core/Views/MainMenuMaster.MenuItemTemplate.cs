/*
 * Builds the list cell for each main-menu entry in code: an icon and a title bound to the item's
 * Icon and Title properties, laid out in a grid inside a padded stack. Each LoadDataTemplate call
 * returns a new cell from CreateMenuItemCell. Colours come from dynamic resources, so theme
 * changes reach cells already shown.
 */
using Plugin.Iconize;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
	public partial class MainMenuMaster : ContentPage
	{
		sealed class MenuItemTemplate
		{
			internal MainMenuMaster root;

			internal object LoadDataTemplate () => CreateMenuItemCell ();
		}

		internal static ViewCell CreateMenuItemCell ()
		{
			var iconLabel = new IconLabel
			{
				FontSize = 25,
				Padding = new Thickness (1),
				WidthRequest = 30,
				HeightRequest = 30,
				HorizontalTextAlignment = TextAlignment.Center,
				Margin = new Thickness (0)
			};
			// The path is resolved against each cell's binding context, so menu items need an Icon
			// property.
			iconLabel.SetBinding (Label.TextProperty, "Icon");
			iconLabel.SetDynamicResource (VisualElement.BackgroundColorProperty, "Primary");
			iconLabel.SetDynamicResource (Label.TextColorProperty, "ControlNormal");

			var titleLabel = new Label
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 20
			};
			titleLabel.SetBinding (Label.TextProperty, "Title");
			titleLabel.SetDynamicResource (Label.TextColorProperty, "ControlNormal");
			// Column 1 with a span of 2 gives the title two of the three equal columns, leaving
			// the icon the first third.
			Grid.SetColumn (titleLabel, 1);
			Grid.SetColumnSpan (titleLabel, 2);

			var grid = new Grid ();
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
			grid.Children.Add (iconLabel);
			grid.Children.Add (titleLabel);

			var stack = new StackLayout
			{
				Padding = new Thickness (5, 7),
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			// Same Primary background as the icon, so the padding around the grid matches it.
			stack.SetDynamicResource (VisualElement.BackgroundColorProperty, "Primary");
			stack.Children.Add (grid);

			return new ViewCell { View = stack };
		}
	}
}
