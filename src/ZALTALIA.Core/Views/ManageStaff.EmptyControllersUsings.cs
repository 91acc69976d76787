using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZALTALIA.Core.Classes;
using ZALTALIA.Core.Pages;
using ZALTALIA.Core.Models;
using ZALTALIA.Core.Controllers;
using Acr.UserDialogs;

namespace ZALTALIA.Core
{
    public partial class ManageStaff : ContentPage
    {
    }
}
