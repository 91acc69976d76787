/*
 * Builds in code the row each personal reference shows in a list: a cell whose three equal columns
 * hold the relationship, the referee's forename and the month and year known since, over a colour
 * bound from the item.
 */
using Syncfusion.Licensing;
using Plugin.Settings;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    public partial class ApplicationPersonalRefPage : ContentPage
    {
        private static object LoadReferenceTemplate()
        {
            // Three star columns share the width equally, and the single auto row sizes to its
            // tallest label.
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // The box spans all three columns behind the labels, and each label binds the same
            // BackgroundColour, so the whole row shows one colour.
            var background = new BoxView();
            background.SetBinding(BoxView.ColorProperty, "BackgroundColour");
            Grid.SetColumn(background, 0);
            Grid.SetColumnSpan(background, 3);
            grid.Children.Add(background);

            grid.Children.Add(CreateReferenceLabel("PersonalRelationship", null, 0));
            grid.Children.Add(CreateReferenceLabel("ReferenceForename", null, 1));
            // "{0:MMM yyyy}" shows KnownSince as the current culture's abbreviated month name and
            // a four-digit year; the null format on the other labels shows the bound value as it
            // is.
            grid.Children.Add(CreateReferenceLabel("KnownSince", "{0:MMM yyyy}", 2));

            var stack = new StackLayout();
            stack.Children.Add(grid);

            return new ViewCell { View = stack };
        }

        private static Label CreateReferenceLabel(string path, string stringFormat, int column)
        {
            var label = new Label
            {
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: stringFormat));
            // A dynamic resource, so the text follows the "ControlNormal" colour that App sets
            // from Settings, and changes if that resource is replaced.
            label.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
            Grid.SetColumn(label, column);
            Grid.SetRow(label, 0);
            label.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColour");
            return label;
        }
    }
}
