using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Net.Http;
using ZALTALIA.Views;
using ZALTALIA.Helpers;
using System.Resources;
using ZALTALIA.Resources;

namespace ZALTALIA.Core
{
    public partial class ManageStaff : ContentPage
    {
    }
}
