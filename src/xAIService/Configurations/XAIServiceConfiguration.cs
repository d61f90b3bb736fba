/*
 * Holds the AI service's base URL, powered-by header value and client timeout, bound from
 * configuration.
 */
namespace xAiService.Configurations
{
    public class XAIServiceConfiguration
    {
        public string Url { get; set; } = default!;
        public string XPoweredValue { get; set; } = default!;
        public int DefaultClientTimeout { get; set; } = 360;
    }
}
