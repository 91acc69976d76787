using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZXing.Net.Mobile.Forms;
using Syncfusion.SfPicker.XForms;
using Plugin.Settings;
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using ZALTALIA.Core.Models;
using ZALTALIA.Core.Services.REST;
using ZALTALIA.Core.Services.REST.COVID;
using ZALTALIA.Core.Resources;
using Rg.Plugins.Popup.Extensions;
using ZALTALIA.Core.ViewModels;
using ZALTALIA.Core.Services;
using ZALTALIA.Core.Views.Lab;
using ZALTALIA.Core.Views.Lab.AddModification;
using ZALTALIA.Core.Views.Covid;

namespace ZALTALIA.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManageStaff : ContentPage
    {
    }
}
