// Stands in for ModernHttpClient: the headless phone's network; every request goes to the server in ZALTALIA_SERVER (default http://127.0.0.1:5080), path and query kept.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Headless;

namespace ModernHttpClient
{
    public class TLSConfig
    {
        public bool DangerousAcceptAnyServerCertificateValidator { get; set; }
        public bool DangerousAllowInsecureHTTPLoads { get; set; }
    }

    public class NativeMessageHandler : DelegatingHandler
    {
        public NativeMessageHandler() : this(false, new TLSConfig()) { }
        /// <summary>
        /// throwOnCaptiveNetwork is ignored and the TLSConfig flags are only stored, whereas the
        /// real handler applies them to its native connection.
        /// </summary>
        public NativeMessageHandler(bool throwOnCaptiveNetwork, TLSConfig tLSConfig) : base(new HttpClientHandler()) { TLSConfig = tLSConfig; }

        public TLSConfig TLSConfig { get; }
        public TimeSpan? Timeout { get; set; }
        public bool DisableCaching { get; set; }

        static string Server => (Environment.GetEnvironmentVariable("ZALTALIA_SERVER") is string s && s.Trim().Length > 0 ? s.Trim() : "http://127.0.0.1:5080").TrimEnd('/');

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.RequestUri = new Uri(Server + request.RequestUri.PathAndQuery);
            if (DisableCaching) request.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true, NoStore = true };
            MainThread.BeginWork();
            try
            {
                using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    if (Timeout is TimeSpan t && t > TimeSpan.Zero) timeout.CancelAfter(t);
                    return await base.SendAsync(request, timeout.Token).ConfigureAwait(false);
                }
            }
            finally { MainThread.EndWork(); }
        }
    }
}
