/*
 * Content page built from XAML that is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManageStaff : ContentPage
    {
        public ManageStaff ()
        {
            // Creates the controls declared in the page's XAML.
            InitializeComponent ();

        }
    }
}
