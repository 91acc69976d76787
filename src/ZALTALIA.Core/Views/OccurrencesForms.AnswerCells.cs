/*
 * Builds two list cell layouts in code, nested in the page. One shows each item's answer text on a
 * colour taken from that item; the other shows the item itself as an image. Text and
 * image-background colours come from dynamic resources, so a theme change restyles existing cells.
 */
using Com.OneSignal.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Syncfusion.XForms.Picker;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    public partial class OccurrencesForms : ContentPage
    {
        public class HorizontalAnswer: ViewCell
        {
            public HorizontalAnswer()
            {
                var answerLayout = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
                Label answerText = new Label{};
                answerText.FontSize = 22;
                // The binding resolves against each item, so items need an IndividualAnswer
                // property; without it the label stays empty.
                answerText.SetBinding(Label.TextProperty, "IndividualAnswer");
                answerText.HorizontalTextAlignment = TextAlignment.Center;
                answerText.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                answerText.SetBinding(Label.BackgroundColorProperty, "AnswerColour");
                answerText.LineBreakMode = LineBreakMode.WordWrap;
                answerText.VerticalOptions = LayoutOptions.FillAndExpand;
                answerLayout.Children.Add(answerText);
                View = answerLayout;
            }
        }

        public class OccurrenceAnswerPageTemplate: ViewCell
        {
            public OccurrenceAnswerPageTemplate()
            {
                var answerImage = new Image
                {
                    Aspect = Aspect.AspectFill,
                    Margin = new Thickness(0,2,0,2)
                };

                answerImage.SetDynamicResource(Image.BackgroundColorProperty, "Primary");
                // The "." path binds the whole item, so each item must convert to an ImageSource,
                // such as a file name or URI string.
                answerImage.SetBinding(Image.SourceProperty, ".");
                View = answerImage;
            }
        }
    }
}
