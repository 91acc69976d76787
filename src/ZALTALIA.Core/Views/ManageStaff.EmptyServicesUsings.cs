using System.Net.Http.Headers;
using ZALTALIA.Core.Models;
using ZALTALIA.Core.Resources;
using ZALTALIA.Core.Services;
using ZALTALIA.Core.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    public partial class ManageStaff : ContentPage
    {
    }
}
