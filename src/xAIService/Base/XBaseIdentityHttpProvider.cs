/*
 * Provides the shared HTTP plumbing for identity-aware RestSharp calls. A caller gets a client
 * from GetRestClient, which can carry tokens, and builds a request with GetRestRequet from an
 * endpoint enum plus path, query and header values. The caller then passes both to RunRestRequest
 * or RunRestRequestByResponse. Those run the call on the thread pool and map failures to
 * XException values. On a 401 with a stored refreshable token, they refresh through the identity
 * provider, rebuild the client and retry once, marking the request with a header first. The token
 * and identity providers are used only in that refresh path.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;
using RestSharp;
using RestSharp.Authenticators;
using Microsoft.Extensions.Logging;
using xCommons.Providers;
using xIdentityModels.Models;
using xCommons.Extensions;
using xIdentityService.Models;
using xIdentityService.Constants;
using xExceptions.Constants;
using xIdentityModels.Extensions;
using xHttpService.Constants;
using xIdentityService.Interfaces;

namespace xAiService.Base
{
    /// <summary>
    /// Subclasses supply the base URL, powered-by value, timeout and providers through the
    /// constructor, as XAiService does from its configuration.
    /// </summary>
    public abstract class XBaseIdentityHttpProvider : IXBaseIdentityHttpProvider
    {
        /// <summary>
        /// Used to look up the stored token set for a request's access token after a 401.
        /// </summary>
        private readonly IXTokenProvider tokenProvider;
        /// <summary>
        /// Exchanges a refreshable token set for new tokens before the single retry.
        /// </summary>
        private readonly IXIdentityProvider identityProvider;

        public string BaseUrl { get; }
        public ILogger Logger { get; }
        public string XPoweredValue { get; }
        public int DefaultClientTimeout { get; }
        public XValidationProvider ValidationProvider { get; }

        public XBaseIdentityHttpProvider(
            string baseUrl,
            ILogger logger,
            string poweredValue,
            int defaultClientTimeout,
            IXTokenProvider tokenProvider,
            IXIdentityProvider identityProvider,
            XValidationProvider validationProvider
            )
        {
            Logger = logger;
            BaseUrl = baseUrl;
            XPoweredValue = poweredValue;

            this.tokenProvider = tokenProvider;
            ValidationProvider = validationProvider;
            this.identityProvider = identityProvider;

            DefaultClientTimeout = defaultClientTimeout;
        }

        public HttpClient GetHttpClient()
        {
            // Each call creates a new handler and HttpClient. The callback logs every server
            // certificate check and accepts only when there are no SSL policy errors, so chain or
            // name errors fail the connection.
            var clientHandler = new System.Net.Http.HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (sender, cert, chain, sslPolicyErrors) =>
                {
                    Logger.LogInformation("XSSL Handler: {newLine}, sender: {sender}, {newLine} cert: {cert}, {newLine} chain: {chain}, {newLine} sslPolicyErrors: {sslPolicyErrors}",
                        Environment.NewLine, sender, Environment.NewLine, cert, Environment.NewLine, chain, Environment.NewLine, sslPolicyErrors);
                    return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                },
                ClientCertificateOptions = System.Net.Http.ClientCertificateOption.Manual
            };
            return new System.Net.Http.HttpClient(clientHandler);
        }

        /// <summary>
        /// With null tokens the client carries no authentication; otherwise each token part that is
        /// present is attached on its own, so a set with only a refresh token still gets that
        /// header.
        /// </summary>
        public RestClient GetRestClient(XTokenResponse? tokens = null)
        {
            RestClient client = new RestClient(BaseUrl);
            if (!tokens.IsNull() && !tokens!.AccessToken.IsNullOrEmpty())
            {
                // The access token becomes a bearer Authorization value applied by the
                // authenticator to requests sent through this client.
                client.Authenticator = new JwtAuthenticator(tokens!.AccessToken!);
            }
            if (!tokens.IsNull() && !tokens!.RefreshToken.IsNullOrEmpty())
            {
                // Refresh token and expiry travel as default headers on every request sent through
                // this client.
                client.AddDefaultHeader("refresh_token", tokens!.RefreshToken!);
            }
            // Expiry is sent only when it is positive; zero or negative values add no header.
            if (!tokens.IsNull() && tokens!.ExpiresAt > 0)
            {
                client.AddDefaultHeader("expires_at", $"{tokens!.ExpiresAt!.AsHttpParamString()}");
            }
            // RestSharp's client timeout counts milliseconds, so the configuration default of 360
            // gives 0.36 seconds.
            client.Timeout = DefaultClientTimeout;
            // Same rule as GetHttpClient: every check is logged and only a certificate with no
            // policy errors is accepted.
            client.RemoteCertificateValidationCallback = (object sender, X509Certificate? cert, X509Chain? chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) =>
            {
                Logger.LogInformation("XSSL Handler: {newLine}, sender: {sender}, {newLine} cert: {cert}, {newLine} chain: {chain}, {newLine} sslPolicyErrors: {sslPolicyErrors}",
                    Environment.NewLine, sender, Environment.NewLine, cert, Environment.NewLine, chain, Environment.NewLine, sslPolicyErrors);
                return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
            };

            return client;
        }

        /// <summary>
        /// Builds a relative request: endpoint path, then path placeholder replacement, then query
        /// string, then headers.
        /// </summary>
        public RestRequest GetRestRequet(Enum endpoint, bool addXPoweredValue = true, IDictionary<string, string>? @params = null, IDictionary<string, string>? headers = null, IDictionary<string, string>? queryStrings = null)
        {
            // The endpoint's StringValue attribute gives the path; for example, XAiApiEndpoint.Ask
            // gives AskAI.
            string path = endpoint.GetStringValue();

            if (!@params.IsNull() && @params!.Count > 0)
            {
                foreach (var param in @params!)
                {
                    // Each key is replaced literally wherever it occurs, e.g. key {id} with value
                    // 42 turns users/{id} into users/42. Only values are URL-encoded, and a key
                    // absent from the path changes nothing.
                    path = path.Replace(param.Key, param.Value.ToUrlEncoded());
                }
            }
            if (!queryStrings.IsNull() && queryStrings!.Count > 0)
            {
                // Pairs are appended in dictionary enumeration order with unencoded keys. For
                // example, {prompt: hi, n: 2} on AskAI gives AskAI?prompt=hi&n=2 once the trailing
                // & is cut.
                path += "?";
                foreach (var param in queryStrings!)
                {
                    path += param.Key + "=" + param.Value.ToUrlEncoded() + "&";
                }
                if (path.EndsWith("&"))
                {
                    path = path.Substring(0, path.Length - 1);
                }
            }
            // No verb is set here; RunRestRequest picks it by calling the matching client method.
            var request = new RestRequest(path, DataFormat.Json);
            if (addXPoweredValue)
            {
                // On by default, so every request carries the configured powered-by value unless
                // the caller opts out.
                request.AddHeader("X-PoweredBy", XPoweredValue);
            }
            if (!headers.IsNull() && headers!.Count > 0)
            {
                foreach (var header in headers!)
                {
                    // Caller headers are added after X-PoweredBy.
                    request.AddHeader(header.Key, header.Value);
                }
            }

            return request;
        }

        /// <summary>
        /// Sends the request with the chosen verb and returns the body deserialized as T. A failure
        /// either triggers one token refresh and retry or is mapped to an XException.
        /// </summary>
        public async Task<T?> RunRestRequest<T>(RestClient client, RestRequest request, XHttpMethod method, bool supportRefreshingTokens = true, CancellationToken cancellationToken = default)
        {
            // The token is given only to Task.Run, so it can cancel the work only before it
            // starts; the synchronous RestSharp call itself never sees it.
            return await Task.Run(async () =>
            {
                IRestResponse? resp = null;
                // Only GET, PUT, POST and DELETE are dispatched; any other value leaves resp null.
                switch (method)
                {
                    case XHttpMethod.GET:
                        resp = client.Get(request);
                        break;
                    case XHttpMethod.PUT:
                        resp = client.Put(request);
                        break;
                    case XHttpMethod.POST:
                        resp = client.Post(request);
                        break;
                    case XHttpMethod.DELETE:
                        resp = client.Delete(request);
                        break;
                }
                // Failures are handled in order: timeout text, then refresh on 401, then a
                // structured error in the body, then status-based mapping.
                if (!resp.IsSuccessful)
                {
                    Logger.LogError($"Error: {resp.ErrorMessage}");
                    Logger.LogError($"Exception: {resp.ErrorException.ToJSON()}");
                    // A transport error message containing "timed out" maps to ProxyTimeOut before
                    // any status code is looked at.
                    if (!resp.ErrorMessage.IsNullOrEmpty() && resp.ErrorMessage!.Contains("timed out"))
                    {
                        XException.ProxyTimeOut.Throw();
                    }
                    if (supportRefreshingTokens && resp.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // True when this request already carries the marker header that the retry
                        // path adds, which blocks a second refresh when the comparison matches.
                        bool isRefreshed = request.Parameters.Any(rp => rp.Name == XParam.IsRefreshed.GetStringValue() && rp.Value!.ToString()!.ToNormalString() == true.ToJSON());
                        Logger.LogInformation($"isRefreshed: {isRefreshed}");
                        XTokenResponse? tokens = null;
                        // The bearer value is read from an Authorization parameter on the request.
                        // Without one, accessToken stays empty, no refresh is tried, and the 401
                        // falls through to the mapping below.
                        var accessToken = request.Parameters.FirstOrDefault(rp => rp.Name!.ToNormalString() == "Authorization".ToNormalString())?.Value?.ToString();
                        if (!accessToken.IsNullOrEmpty())
                        {
                            accessToken = accessToken!.Replace("Bearer ", "");
                            if (!accessToken.IsNullOrEmpty())
                            {
                                // The stored token set is found by access token; a null result or
                                // a set that is not refreshable also skips the refresh.
                                tokens = await tokenProvider.RetrieveToken(accessToken!);
                            }
                        }
                        if (!isRefreshed &&
                            !accessToken.IsNullOrEmpty()
                            && !tokens.IsNull()
                            && tokens!.IsRefreshable()
                            )
                        {
                            // The marker goes onto the same request object before the retry, so a
                            // 401 on the retry is not refreshed again.
                            request.AddHeader(XParam.IsRefreshed.GetStringValue(), true.ToJSON());
                            XTokenResponse? refreshedTokens = await identityProvider.RefreshTokens(tokens!);
                            // A new client carries the refreshed tokens, and its timeout is then
                            // set to Timeout.Infinite in place of DefaultClientTimeout.
                            client = GetRestClient(refreshedTokens);
                            client.Timeout = Timeout.Infinite;

                            // The retry runs with default refresh support and a default
                            // cancellation token; its result or exception becomes this call's
                            // outcome.
                            return await RunRestRequest<T>(client, request, method);
                        }

                    }
                    // A structured error parsed from the body takes precedence. Otherwise 401 maps
                    // to TokenInvalidated, 404 to NotFound, and any other failure to
                    // ProxyServerError.
                    var error = resp.Content.ToXError();
                    if (!error.IsNull())
                    {
                        throw error!.ToException();
                    }
                    if (resp.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        XException.TokenInvalidated.Throw();
                    }
                    if (resp.StatusCode == HttpStatusCode.NotFound)
                    {
                        XException.NotFound.Throw();
                    }
                    XException.ProxyServerError.Throw();
                }

                // On success the content is deserialized with FromJSON; XAiService uses T = string
                // for the AI answer.
                return resp!.Content!.FromJSON<T>();
            },
cancellationToken);
        }

        /// <summary>
        /// Same flow as RunRestRequest, including the single refresh retry, but it returns the raw
        /// IRestResponse along with the model. After a refresh, the wrapper holds the retried
        /// response.
        /// </summary>
        public async Task<XBaseRestResponse<T>?> RunRestRequestByResponse<T>(RestClient client, RestRequest request, XHttpMethod method, bool supportRefreshingTokens = true, CancellationToken cancellationToken = default)
        {
            return await Task.Run(async () =>
            {
                IRestResponse? resp = null;

                switch (method)
                {
                    case XHttpMethod.GET:
                        resp = client.Get(request);
                        break;
                    case XHttpMethod.PUT:
                        resp = client.Put(request);
                        break;
                    case XHttpMethod.POST:
                        resp = client.Post(request);
                        break;
                    case XHttpMethod.DELETE:
                        resp = client.Delete(request);
                        break;
                }


                if (!resp.IsSuccessful)
                {
                    Logger.LogError($"Error: {resp.ErrorMessage}");
                    Logger.LogError($"Exception: {resp.ErrorException.ToJSON()}");
                    if (!resp.ErrorMessage.IsNullOrEmpty() && resp.ErrorMessage!.Contains("timed out"))
                    {
                        XException.ProxyTimeOut.Throw();
                    }
                    if (supportRefreshingTokens && resp.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        bool isRefreshed = request.Parameters.Any(rp => rp.Name == XParam.IsRefreshed.GetStringValue() && rp.Value!.ToString()!.ToNormalString() == true.ToJSON());
                        Logger.LogInformation($"isRefreshed: {isRefreshed}");
                        XTokenResponse? tokens = null;
                        var accessToken = request.Parameters.FirstOrDefault(rp => rp.Name!.ToNormalString() == "Authorization".ToNormalString())?.Value?.ToString();
                        if (!accessToken.IsNullOrEmpty())
                        {
                            accessToken = accessToken!.Replace("Bearer ", "");
                            if (!accessToken.IsNullOrEmpty())
                            {
                                tokens = await tokenProvider.RetrieveToken(accessToken!);
                            }
                        }
                        if (!isRefreshed &&
                            !accessToken.IsNullOrEmpty()
                            && !tokens.IsNull()
                            && tokens!.IsRefreshable()
                            )
                        {
                            request.AddHeader(XParam.IsRefreshed.GetStringValue(), true.ToJSON());
                            XTokenResponse? refreshedTokens = await identityProvider.RefreshTokens(tokens!);
                            client = GetRestClient(refreshedTokens);
                            client.Timeout = Timeout.Infinite;

                            return await RunRestRequestByResponse<T>(client, request, method);
                        }

                    }
                    var error = resp.Content.ToXError();
                    if (!error.IsNull())
                    {
                        throw error!.ToException();
                    }
                    if (resp.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        XException.TokenInvalidated.Throw();
                    }
                    if (resp.StatusCode == HttpStatusCode.NotFound)
                    {
                        XException.NotFound.Throw();
                    }
                    XException.ProxyServerError.Throw();
                }

                return new XBaseRestResponse<T>()
                {
                    Response = resp,
                    Model = resp!.Content!.FromJSON<T>()
                };
            },
cancellationToken);
        }

        /// <summary>
        /// Chooses one identifier for selecting a user, after clearing any kinds the caller
        /// excludes.
        /// </summary>
        public string? GetUserSelectByParam(XActionRequest model, bool forceNotNull = true, ICollection<xIdentityModels.Constants.XUserSelectBy>? excludes = null)
        {
            // The model must be non-null; that check is delegated to ValidationProvider.
            ValidationProvider.NotNull(model);

            string? UserId = model!.UserId;
            string? UserName = model.UserName;
            string? Email = model.Email;
            string? MobileNumber = model.MobileNumber;

            // Excluded kinds are nulled before selection, so they cannot win even when they hold a
            // value.
            if (excludes != null)
            {
                if (excludes.Contains(xIdentityModels.Constants.XUserSelectBy.Id))
                {
                    UserId = null;
                }
                if (excludes.Contains(xIdentityModels.Constants.XUserSelectBy.Email))
                {
                    Email = null;
                }
                if (excludes.Contains(xIdentityModels.Constants.XUserSelectBy.MobileNumber))
                {
                    MobileNumber = null;
                }
                if (excludes.Contains(xIdentityModels.Constants.XUserSelectBy.UserName))
                {
                    UserName = null;
                }
            }

            // Precedence is UserId, then UserName, Email, MobileNumber. Example: UserId empty,
            // UserName bob but excluded, Email set gives Email. If all are empty, the result is
            // null.
            string? userSelectByParam =
                UserId.IsNullOrEmpty()
                ? UserName.IsNullOrEmpty()
                    ? Email.IsNullOrEmpty()
                        ? MobileNumber.IsNullOrEmpty()
                            ? null : MobileNumber
                        : Email
                    : UserName
                : UserId;

            // With forceNotNull false, a model with no usable identifier returns null instead of
            // raising ParamNotFound.
            if (forceNotNull && userSelectByParam.IsNullOrEmpty())
            {
                XException.ParamNotFound.Throw();
            }
            return userSelectByParam;
        }
    }
}
