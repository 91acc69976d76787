using System.Net.Http;
using System.Threading.Tasks;
using ZALTALIA.Core.Helpers;

namespace ZALTALIA.Core
{
    // Gets the company's staff list (array of Utils.HRDetails) for the HR page
    public class FetchStaffData
    {
        public async Task<HttpResponseMessage> GetReturnDataAsync()
        {
            // Needs Settings.CoDB set by login. The request carries the stored bearer token.
            return await LetsGetData.GetDataAuth("https://www.staffhub.example/api/staff/HRDetails/" + Settings.CoDB);
        }
    }
}
