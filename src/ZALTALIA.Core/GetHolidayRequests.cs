using System.Net.Http;
using System.Threading.Tasks;
using ZALTALIA.Core.Helpers;

namespace ZALTALIA.Core
{
    /// <summary>
    /// Returns the raw response. Status checking and parsing are left to the caller.
    /// </summary>
    public interface IReturnDataFilter
    {
        Task<HttpResponseMessage> GetReturnDataAsync();
    }

    // Gets the company's absence requests (array of Utils.HolidayRequests) between two dates (Unix seconds) for the HR page
    public class GetHolidayRequests : IReturnDataFilter
    {
        private readonly long RangeFrom;
        private readonly long RangeTo;

        public GetHolidayRequests(long RangeFrom, long RangeTo)
        {
            this.RangeFrom = RangeFrom;
            this.RangeTo = RangeTo;
        }

        public async Task<HttpResponseMessage> GetReturnDataAsync()
        {
            // Both bounds go into the path as Unix seconds, from then to, in that order.
            return await LetsGetData.GetDataAuth("https://www.staffhub.example/api/rota/HolidayRequests/" + Settings.CoDB + "/" + RangeFrom + "/" + RangeTo);
        }
    }
}
