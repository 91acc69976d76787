/*
 * Builds, in code, the row template for a list of form items. Each row is a ViewCell with its own
 * name scope, holding a grid with a bold description label and a switch. Both bind to the row's
 * item through Description, DescriptionColour and Required, and their colours follow the Primary,
 * PrimaryDark and Accent dynamic resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
	public partial class FormDefinitions : ContentPage
	{
		private static DataTemplate CreateFormItemTemplate()
		{
			// The factory runs for each cell the list creates, so every row gets fresh controls
			// and its own name scope.
			return new DataTemplate(() =>
			{
				var cell = new ViewCell();
				var nameScope = new NameScope();
				// A scope per cell lets each row register "Form" without the names clashing across
				// rows.
				NameScope.SetNameScope(cell, nameScope);

				var stack = new StackLayout
				{
					Orientation = StackOrientation.Vertical,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				};

				var grid = new Grid
				{
					Margin = new Thickness(15)
				};
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				// Four equal star columns: the label spans columns 0 to 2 (three quarters of the
				// width) and the switch sits in column 3.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				var formLabel = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					FontAttributes = FontAttributes.Bold,
					HorizontalTextAlignment = TextAlignment.Start
				};
				nameScope.RegisterName("Form", formLabel);
				// StyleId takes the registered name only when nothing has already set it.
				if (formLabel.StyleId == null)
				{
					formLabel.StyleId = "Form";
				}
				Grid.SetRow(formLabel, 0);
				Grid.SetColumn(formLabel, 0);
				Grid.SetColumnSpan(formLabel, 3);
				formLabel.SetBinding(Label.TextProperty, new Binding("Description"));
				formLabel.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
				formLabel.SetBinding(Label.TextColorProperty, new Binding("DescriptionColour"));
				grid.Children.Add(formLabel);

				var requiredSwitch = new Switch
				{
					HorizontalOptions = LayoutOptions.Start
				};
				Grid.SetRow(requiredSwitch, 0);
				Grid.SetColumn(requiredSwitch, 3);
				requiredSwitch.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
				// TwoWay, so toggling the switch writes Required back to the bound item.
				requiredSwitch.SetBinding(Switch.IsToggledProperty, new Binding("Required", BindingMode.TwoWay));
				requiredSwitch.SetDynamicResource(Switch.OnColorProperty, "PrimaryDark");
				requiredSwitch.SetDynamicResource(Switch.ThumbColorProperty, "Accent");
				grid.Children.Add(requiredSwitch);

				stack.Children.Add(grid);
				cell.View = stack;
				return cell;
			});
		}
	}
}
