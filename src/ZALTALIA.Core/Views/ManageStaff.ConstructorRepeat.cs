/*
 * Creates the ManageStaff page, and the constructor only loads its generated XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    public partial class ManageStaff : ContentPage
    {
        public ManageStaff ()
        {
            InitializeComponent ();

        }
    }
}
