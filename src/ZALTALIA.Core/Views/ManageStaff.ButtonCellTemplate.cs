/*
 * Builds, in code, a list cell: a shadowed frame holding a full-size bold button whose text binds
 * to the item's Key and whose command parameter is the bound item itself. Colors come from dynamic
 * resources, so a theme change restyles existing cells. ShiftCellTemplate only holds fields here.
 */
using Xamarin.Forms;

namespace ZALTALIA.Core
{
	public partial class ManageStaff : global::Xamarin.Forms.ContentPage
	{
		sealed partial class ButtonCellTemplate
		{
			/// <summary>
			/// Each call builds a new view tree, so every row gets its own ViewCell.
			/// </summary>
			public object LoadDataTemplate()
			{
				var frame = new Frame
				{
					Padding = new Thickness(0.0),
					Margin = new Thickness(5.0, 0.0, 5.0, 0.0),
					HasShadow = true,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand
				};
				frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryDark");
				frame.SetDynamicResource(Frame.OutlineColorProperty, "PrimaryDark");

				var button = new Button
				{
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					FontSize = 20.0,
					FontAttributes = FontAttributes.Bold
				};
				button.SetBinding(Button.TextProperty, new Binding("Key"));
				button.SetDynamicResource(Button.TextColorProperty, "ButtonText");
				button.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryDark");
				// A OneTime binding to "." sets the parameter to the whole bound item once, while
				// the button shows only its Key.
				button.SetBinding(Button.CommandParameterProperty, new Binding(".", BindingMode.OneTime));

				frame.Content = button;

				var stack = new StackLayout();
				stack.Children.Add(frame);

				return new ViewCell { View = stack };
			}
		}

		sealed partial class ShiftCellTemplate
		{
			internal object[] parentValues;
			internal ManageStaff root;
		}
	}
}
