using Lannetra.Core.Helpers;
using Microsoft.AspNetCore.Builder;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Lannetra.Tests
{
    /// <summary>
    /// Starts the backend stand-in (stubs/FitnessApi) once, in-process on a free loopback port, and routes the app's
    /// shared HttpClient to it: both hosts the repositories name are rewritten to that address.
    /// </summary>
    public static class BackendStandIn
    {
        static readonly Lazy<Uri> Address = new Lazy<Uri>(() =>
        {
            var app = FitnessApi.FitnessApiServer.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default", "Warning" });
            app.StartAsync().GetAwaiter().GetResult();
            return new Uri(app.Urls.First());
        });

        /// <summary>A fresh, signed-out client on Context, as the app has before any repository exists.</summary>
        public static void Route() =>
            Context.Instance.HttpClient = new HttpClient(new LoopbackHandler(Address.Value) { InnerHandler = new HttpClientHandler() });

        class LoopbackHandler : DelegatingHandler
        {
            readonly Uri _target;
            public LoopbackHandler(Uri target) => _target = target;

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                request.RequestUri = new UriBuilder(request.RequestUri) { Scheme = _target.Scheme, Host = _target.Host, Port = _target.Port }.Uri;
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
