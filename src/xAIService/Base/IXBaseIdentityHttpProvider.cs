/*
 * Contract for a base HTTP provider. It builds RestSharp clients and requests against a base URL,
 * runs them with error mapping and optional token refresh, and picks one user identifier from an
 * action request. IXAiService extends it, so the AI service exposes all of these helpers as well.
 */
using RestSharp;
using xCommons.Providers;
using xHttpService.Constants;
using xIdentityModels.Constants;
using xIdentityModels.Models;
using xIdentityService.Models;

namespace xAiService.Base
{
    public interface IXBaseIdentityHttpProvider
    {
        string BaseUrl { get; }
        Microsoft.Extensions.Logging.ILogger Logger { get; }
        string XPoweredValue { get; }
        int DefaultClientTimeout { get; }
        XValidationProvider ValidationProvider { get; }
        HttpClient GetHttpClient();
        RestClient GetRestClient(XTokenResponse? tokens = null);
        RestRequest GetRestRequet(Enum endpoint, bool addXPoweredValue = true, IDictionary<string, string>? @params = null, IDictionary<string, string>? headers = null, IDictionary<string, string>? queryStrings = null);
        Task<T?> RunRestRequest<T>(RestClient client, RestRequest request, XHttpMethod method, bool supportRefreshingTokens = true, CancellationToken cancellationToken = default);
        Task<XBaseRestResponse<T>?> RunRestRequestByResponse<T>(RestClient client, RestRequest request, XHttpMethod method, bool supportRefreshingTokens = true, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns the first non-empty user identifier of the model, in the precedence the
        /// implementation fixes; excluded kinds are never chosen.
        /// </summary>
        string? GetUserSelectByParam(XActionRequest model, bool forceNotNull = true, ICollection<XUserSelectBy>? excludes = null);
    }
}
