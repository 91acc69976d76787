/*
 * Content page whose constructor only loads the layout declared in its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;


namespace ZALTALIA.Core 
{
    public partial class SelectSide : ContentPage
    {
        public SelectSide()
        {
            InitializeComponent();
        }
    }
}
