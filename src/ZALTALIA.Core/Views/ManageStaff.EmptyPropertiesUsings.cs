using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZALTALIA.Core.Properties;
using Newtonsoft.Json;
using System.Net.Http;


namespace ZALTALIA.Core
{
	public partial class ManageStaff : ContentPage
	{
		
	}
}
