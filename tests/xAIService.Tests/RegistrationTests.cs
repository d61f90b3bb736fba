/*
 * Checks that AddXAIService binds the AIServiceConfiguration section and registers the service.
 * The configuration object the service exposes is expected to be the same instance as the one
 * resolved from the provider. Registration is expected to throw AddXAIServiceFailed when Url is
 * missing or not a URL.
 */
using Microsoft.Extensions.DependencyInjection;
using xAiService.Configurations;
using xAiService.Interfaces;
using xExceptions.Constants;

namespace xAIService.Tests
{
    public class RegistrationTests
    {
        [Fact]
        public void AddXAIService_RegistersServiceWithSection()
        {
            var provider = XTestHost.CreateProvider(new Dictionary<string, string?>
            {
                ["AIServiceConfiguration:Url"] = "http://127.0.0.1:5100",
                ["AIServiceConfiguration:XPoweredValue"] = "host",
                ["AIServiceConfiguration:DefaultClientTimeout"] = "1234",
            });

            var service = provider.GetRequiredService<IXAiService>();

            Assert.Same(provider.GetRequiredService<XAIServiceConfiguration>(), service.Configuration);
            // The timeout arrives as the string "1234" and is expected as the number 1234.
            Assert.Equal(("http://127.0.0.1:5100", "host", 1234), (service.BaseUrl, service.XPoweredValue, service.DefaultClientTimeout));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("not a url")]
        public void AddXAIService_WithoutValidUrl_Throws(string? url)
        {
            var settings = new Dictionary<string, string?>();
            if (url != null)
            {
                settings["AIServiceConfiguration:Url"] = url;
            }

            // The throw is expected while CreateProvider registers or builds services, before any
            // service is resolved.
            var ex = Assert.Throws<XCodeException>(() => XTestHost.CreateProvider(settings));

            Assert.Equal(XException.AddXAIServiceFailed, ex.Code);
        }
    }
}
