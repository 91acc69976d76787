using ZALTALIA.Core;
using ZALTALIA.Core.Models;
using ZALTALIA.Core.Services;
using Com.OneSignal;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class History : ContentPage
    {
    }
}
