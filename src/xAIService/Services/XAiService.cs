/*
 * Sends a prompt to the configured AI endpoint and returns its answer, using the base HTTP
 * provider. GetTextResponseAsync makes the call, and GetResponseAsync wraps that text as an
 * assistant ChatMessage inside a ChatResponse.
 */
using Microsoft.Extensions.AI;
using xAiService.Extensions;
using xIdentityService.Interfaces;
using xCommons.Providers;
using RestSharp;
using Microsoft.Extensions.Logging;
using xAiService.Base;
using xAiService.Configurations;
using xAiService.Constants;
using xAiService.Interfaces;
using xHttpService.Constants;

namespace xAiService.Services
{
    public class XAiService : XBaseIdentityHttpProvider, IXAiService
    {
        public XAIServiceConfiguration Configuration { get; }

        /// <summary>
        /// Base URL, powered-by value and timeout for the base provider all come from the
        /// configuration.
        /// </summary>
        public XAiService(
            ILogger<XAiService> logger,
            IXTokenProvider tokenProvider,
            IXIdentityProvider identityProvider,
            XAIServiceConfiguration configuration,
            XValidationProvider validationProvider
            ) : base(configuration.Url, logger, configuration.XPoweredValue, configuration.DefaultClientTimeout, tokenProvider, identityProvider, validationProvider)
        {
            Configuration = configuration;
        }

        public async Task<ChatResponse> GetResponseAsync(string prompt, CancellationToken cancellationToken = default)
        {
            string response = await GetTextResponseAsync(prompt, cancellationToken);
            return new ChatResponse(new ChatMessage(ChatRole.Assistant, response));
        }

        public async Task<string> GetTextResponseAsync(string prompt, CancellationToken cancellationToken = default)
        {
            // Rejects an empty prompt before any client or request is built.
            ValidationProvider.NotEmpty(prompt
                );
            // No tokens are passed, so the request carries no Authorization value and a 401 is
            // never refreshed; it goes straight to the error mapping.
            RestClient client = GetRestClient();
            // Builds a request to AskAI?prompt=<encoded prompt> carrying the X-PoweredBy header,
            // sent below as a GET.
            RestRequest request = GetRestRequet(XAiApiEndpoint.Ask, true, queryStrings: new Dictionary<string, string>() { { XAiApiQueryParams.Prompt, prompt } });

            return await RunRestRequest<string>(client, request, XHttpMethod.GET, true, cancellationToken);
        }
    }
}
