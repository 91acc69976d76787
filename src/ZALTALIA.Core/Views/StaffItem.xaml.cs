/*
 * Reusable view whose constructor loads the controls declared in its XAML.
 */
using Xamarin.Forms;

namespace ZALTALIA.Core
{
    public partial class StaffItem : ContentView
    {
        public StaffItem ()
        { 
            InitializeComponent ();
        }
    }
}
