/*
 * Xamarin.Forms page whose constructor only loads its layout from XAML compiled at build time.
 */
using ZALTALIA.Core.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ZALTALIA.Core.Helpers.APIHelper;

namespace ZALTALIA.Core
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AnomalousShifts : ContentPage
	{
		public AnomalousShifts ()
		{
			// Creates the XAML elements, so code that uses them must come after this call.
			InitializeComponent ();
		}
	}
}
