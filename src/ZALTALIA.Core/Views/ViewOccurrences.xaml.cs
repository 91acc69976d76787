using Xamarin.Forms;

namespace ZALTALIA.Core
{
    // One occurrence, read only: opened from the occurrence list of Manage Staff
    public partial class ViewOccurrences : ContentPage
    {
        public ViewOccurrences(IncidentQuestions Occurrence)
        {
            InitializeComponent();
            // The XAML bindings read their values from this occurrence.
            BindingContext = Occurrence;
        }
    }
}
