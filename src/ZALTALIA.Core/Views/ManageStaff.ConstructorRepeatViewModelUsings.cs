/*
 * Constructs the ManageStaff content page. The constructor does nothing beyond calling
 * InitializeComponent to create the page's declared controls.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZXing.Net.Mobile.Forms;

using ZALTALIA.Core.Messages;
using ZALTALIA.Core.ViewModels;

using Rg.Plugins.Popup.Extensions;

namespace ZALTALIA.Core
{
    public partial class ManageStaff : ContentPage
    {
        public ManageStaff()
        {
            InitializeComponent();
        }
    }
}
