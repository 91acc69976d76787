/*
 * Wraps one shared static HttpClient for JSON GET and POST calls, byte downloads and login.
 * Because the client is shared, any default header set by one method applies to later calls of all
 * methods. The authenticated methods add a bearer token from secure storage once, and LogIn clears
 * all default headers so the next authenticated call reads the token again.
 */
using ModernHttpClient;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZALTALIA.Core
{
    public class LetsGetData
    {
        /// <summary>
        /// Created once per process; the native handler gets a 30-second timeout with caching
        /// turned off.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient(new NativeMessageHandler(false, new TLSConfig()) { Timeout = new TimeSpan(0, 0, 30), DisableCaching = true });

        private static void AddGzipEncoding()
        {
            StringWithQualityHeaderValue gzip = new StringWithQualityHeaderValue("gzip");
            // The check keeps repeated calls from stacking duplicate gzip entries in
            // Accept-Encoding.
            if (!httpClient.DefaultRequestHeaders.AcceptEncoding.Contains(gzip))
            {
                httpClient.DefaultRequestHeaders.AcceptEncoding.Add(gzip);
            }
        }

        public static async Task<HttpResponseMessage> GetData(string Address)
        {
            AddGzipEncoding();

            return await httpClient.GetAsync(Address);
        }

        public static async Task<HttpResponseMessage> GetDataAuth(string Address)
        {
            // The token is read only while no Authorization header exists, so a token stored later
            // is not picked up until LogIn clears the headers.
            if(httpClient.DefaultRequestHeaders.Authorization == null)
            {
                httpClient.DefaultRequestHeaders.Add("Authorization",
                    "Bearer " + await SecureStorage.GetAsync("AuthToken"));
            }

            AddGzipEncoding();

            return await httpClient.GetAsync(Address);
        }

        public static async Task<HttpResponseMessage> PostData(string Address, string Request)
        {
            HttpContent content = new StringContent(Request, Encoding.UTF8, "application/json");

            return await httpClient.PostAsync(Address, content);
        }

        public static async Task<HttpResponseMessage> PostDataAuth(string url, string data)
        {
            if (httpClient.DefaultRequestHeaders.Authorization == null)
            {
                httpClient.DefaultRequestHeaders.Add("Authorization",
                    "Bearer " + await SecureStorage.GetAsync("AuthToken"));
            }

            HttpContent content = new StringContent(data, Encoding.UTF8, "application/json");

            return await httpClient.PostAsync(url, content);
        }

        public static async Task<byte[]> GetByteArray(string PDFLink)
        {
            return await httpClient.GetByteArrayAsync(PDFLink);
        }

        public static async Task<HttpResponseMessage> LogIn(string url, string data)
        {
            HttpContent content = new StringContent(data, Encoding.UTF8, "application/json");
            // Clearing drops the bearer token and the gzip entry, so the login request goes out
            // without them; later GET calls add gzip back.
            httpClient.DefaultRequestHeaders.Clear();

            return await httpClient.PostAsync(url, content);
        }
    }
}
