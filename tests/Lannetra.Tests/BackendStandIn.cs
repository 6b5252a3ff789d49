using Lannetra.Core.Helpers;
using System;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Lannetra.Tests
{
    /// <summary>
    /// Starts the backend stand-in (stubs/FitnessApi) once, in-process on a free loopback port, on the first call the
    /// app makes, and routes the app's one shared HttpClient to it: both hosts the repositories name are rewritten to
    /// that address.
    /// </summary>
    public static class BackendStandIn
    {
        static readonly Lazy<Uri> Address = new Lazy<Uri>(() =>
        {
            var app = FitnessApi.FitnessApiServer.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default", "Warning" });
            app.StartAsync().GetAwaiter().GetResult();
            return new Uri(app.Urls.First());
        });

        static readonly HttpClient Client = new HttpClient(new LoopbackHandler { InnerHandler = new HttpClientHandler() });

        /// <summary>The app keeps one client for the process (Context); its repositories and services take it when created.</summary>
        [ModuleInitializer]
        internal static void RouteTheApp() => Context.Instance.HttpClient = Client;

        /// <summary>The app's client signed out, as a fresh install has it.</summary>
        public static void Route() => Client.DefaultRequestHeaders.Authorization = null;

        internal class LoopbackHandler : DelegatingHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                request.RequestUri = new UriBuilder(request.RequestUri) { Scheme = Address.Value.Scheme, Host = Address.Value.Host, Port = Address.Value.Port }.Uri;
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
