/*
 * Helpers the tests share. They build a service provider the way a host app would, start a
 * throwaway HTTP server on the loopback address, and produce a URL nothing listens on.
 * XTestEndpoint supplies the request paths through StringValue texts, including one with an {id}
 * placeholder. CreateService fills in a fixed configuration section, and the tests' expectations
 * depend on its "tests" header value and 3000 ms timeout.
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using xAiService.DI;
using xAiService.Interfaces;
using xCommons.Providers;
using xExceptions.Attributes;
using xIdentityService.Interfaces;
using xIdentityService.Providers;

namespace xAIService.Tests
{
    public enum XTestEndpoint
    {
        [StringValue("data")]
        Data,
        [StringValue("denied")]
        Denied,
        [StringValue("users/{id}/items")]
        UserItems,
    }

    // What a host app does: its parts, the sign-in stand-in, then AddXAIService; and a small server on 127.0.0.1.
    public static class XTestHost
    {
        public static ServiceProvider CreateProvider(IDictionary<string, string?> settings, XMemoryIdentityProvider? signIn = null)
        {
            signIn ??= new XMemoryIdentityProvider();
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddSingleton<XValidationProvider>();
            services.AddSingleton<IXTokenProvider>(signIn);
            services.AddSingleton<IXIdentityProvider>(signIn);
            // AddXAIService reads its section from an in-memory configuration built from settings;
            // a missing key simply stays absent.
            services.AddXAIService(new ConfigurationBuilder().AddInMemoryCollection(settings).Build());
            return services.BuildServiceProvider();
        }

        public static IXAiService CreateService(string url, XMemoryIdentityProvider? signIn = null)
        {
            var settings = new Dictionary<string, string?>
            {
                ["AIServiceConfiguration:Url"] = url,
                ["AIServiceConfiguration:XPoweredValue"] = "tests",
                ["AIServiceConfiguration:DefaultClientTimeout"] = "3000",
            };
            return CreateProvider(settings, signIn).GetRequiredService<IXAiService>();
        }

        public static async Task<WebApplication> StartServerAsync(Action<WebApplication> map)
        {
            var builder = WebApplication.CreateBuilder();
            // Port 0 lets the system pick a free port; after StartAsync, Urls reports the real
            // bound address the tests read.
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            // Clearing the log providers keeps server logging out of the test output.
            builder.Logging.ClearProviders();
            var app = builder.Build();
            map(app);
            await app.StartAsync();
            return app;
        }

        /// <summary>
        /// Binds an ephemeral loopback port only to learn its number, then releases it. Nothing is
        /// started on that port, so connections to the URL fail.
        /// </summary>
        public static string ClosedUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://127.0.0.1:{port}";
        }
    }
}
