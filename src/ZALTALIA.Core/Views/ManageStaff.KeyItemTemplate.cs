/*
 * Builds a list item template in code. Each item appears as a bold button labelled with the item's
 * Key, placed inside a shadowed frame, inside a stack layout, wrapped in a ViewCell. Colours come
 * from dynamic resources, so later changes to those resources also reach cells already created.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    public partial class ManageStaff : ContentPage
    {
        private DataTemplate CreateKeyItemTemplate()
        {
            // The factory lambda runs once per cell, so each cell gets its own button, frame and
            // layout.
            return new DataTemplate(() =>
            {
                var button = new Button
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    FontSize = 16d,
                    FontAttributes = FontAttributes.Bold
                };
                button.SetBinding(Button.TextProperty, "Key");
                button.SetDynamicResource(Button.TextColorProperty, "ButtonText");
                button.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryDark");
                // The path "." binds the whole item, so any command the button runs receives the
                // item itself as its parameter.
                button.SetBinding(Button.CommandParameterProperty, new Binding(".", BindingMode.TwoWay));

                // Zero padding lets the button fill the frame, and the 5-unit left and right
                // margins keep neighbouring cells apart.
                var frame = new Frame
                {
                    Padding = new Thickness(0d),
                    Margin = new Thickness(5d, 0d, 5d, 0d),
                    HasShadow = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = button
                };
                frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryDark");
                frame.SetDynamicResource(Frame.OutlineColorProperty, "PrimaryDark");

                var layout = new StackLayout();
                layout.Children.Add(frame);

                return new ViewCell { View = layout };
            });
        }
    }
}
