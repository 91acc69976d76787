/*
 * Content page whose constructor only creates the controls its XAML declares.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;


namespace ZALTALIA.Core 
{
    public partial class TempStaffPage : ContentPage
    {
        public TempStaffPage()
        {
            InitializeComponent();
        }
    }
}
