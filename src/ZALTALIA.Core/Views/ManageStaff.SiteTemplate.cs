/*
 * Builds a list cell template that shows each item's VenueName as a bold, centred label coloured
 * by the ControlNormal resource.
 */
using ModernHttpClient;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.Settings;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    public partial class ManageStaff : ContentPage
    {
        /// <summary>
        /// The factory runs for each cell created, so every cell gets its own Label instance.
        /// </summary>
        DataTemplate demoTemplate = new DataTemplate(() =>
        {
            Label venuename = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 3, 3, 0),
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(venuename, 0);
            // A dynamic resource lets the text colour follow a runtime change to ControlNormal.
            venuename.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
            // Resolves against the list item bound to the cell, which must expose VenueName.
            venuename.SetBinding(Label.TextProperty, "VenueName");
            return new ViewCell
            {
                View = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children =
                {
                            venuename
                        }
                }
            };
        });
    }
}
