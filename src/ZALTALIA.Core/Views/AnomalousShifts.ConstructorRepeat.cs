/*
 * Constructs a Xamarin.Forms page whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnomalousShifts : ContentPage {
        public AnomalousShifts() {
            // Builds the XAML-defined content; named elements are set only after this call.
            InitializeComponent();
        }
    }
}
