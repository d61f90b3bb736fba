using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using xExceptions.Constants;
using xHttpService.Constants;
using xIdentityModels.Models;
using xIdentityService.Providers;

namespace xAIService.Tests
{
    public class RefreshTests : IAsyncLifetime
    {
        /// <summary>
        /// Every access token here starts with "old", so the server rejects each of them at first.
        /// old1 to old3 can be refreshed; old4 has no refresh token.
        /// </summary>
        private readonly XTokenResponse[] held =
        {
            new XTokenResponse { AccessToken = "old1", RefreshToken = "r1" },
            new XTokenResponse { AccessToken = "old2", RefreshToken = "r2" },
            new XTokenResponse { AccessToken = "old3", RefreshToken = "r3" },
            new XTokenResponse { AccessToken = "old4" },
        };
        private xAiService.Interfaces.IXAiService service = default!;
        private WebApplication server = default!;

        // The server accepts only an access token that the sign-in stand-in issued on refresh.
        public async Task InitializeAsync()
        {
            // The same instance is passed to CreateService, so refreshes made by the service
            // replace entries the server's RetrieveToken reads.
            var signIn = new XMemoryIdentityProvider(held);
            server = await XTestHost.StartServerAsync(app =>
            {
                // The Bearer prefix is stripped before the lookup. UserId echoes the found set's
                // refresh token, which tells the test which set was refreshed.
                app.MapGet("/data", async (HttpRequest request) =>
                    await signIn.RetrieveToken(request.Headers.Authorization.ToString().Replace("Bearer ", "")) is { } tokens && !tokens.AccessToken!.StartsWith("old")
                        ? Results.Json(new XActionRequest { UserId = tokens.RefreshToken })
                        : Results.Unauthorized());
                // /denied refuses every request, so even a freshly refreshed token gets 401 on the
                // retry.
                app.MapGet("/denied", () => Results.Unauthorized());
            });
            service = XTestHost.CreateService(server.Urls.First(), signIn);
        }

        public Task DisposeAsync()
        {
            return server.DisposeAsync().AsTask();
        }

        [Fact]
        public async Task Unauthorized_RefreshesTokensAndRunsAgain()
        {
            // Both calls begin with rejected old tokens. Getting r1 and r2 back shows that each
            // set was refreshed and its request run again.
            var model = await service.RunRestRequest<XActionRequest>(service.GetRestClient(held[0]), service.GetRestRequet(XTestEndpoint.Data), XHttpMethod.GET);
            var response = await service.RunRestRequestByResponse<XActionRequest>(service.GetRestClient(held[1]), service.GetRestRequet(XTestEndpoint.Data), XHttpMethod.GET);

            Assert.Equal("r1", model!.UserId);
            Assert.Equal("r2", response!.Model!.UserId);
            // The response-wrapping form is expected to expose the retry's response, so its status
            // is 200 and not the first 401.
            Assert.Equal(200, (int)response.Response!.StatusCode);
        }

        [Theory]
        [InlineData(XTestEndpoint.Data, "unknown")]
        [InlineData(XTestEndpoint.Data, "old4")]
        [InlineData(XTestEndpoint.Denied, "old3")]
        public async Task Unauthorized_WithoutUsableRefresh_ThrowsTokenInvalidated(XTestEndpoint endpoint, string accessToken)
        {
            var client = service.GetRestClient(new XTokenResponse { AccessToken = accessToken, RefreshToken = "r3" });

            var ex = await Assert.ThrowsAsync<XCodeException>(() => service.RunRestRequest<XActionRequest>(client, service.GetRestRequet(endpoint), XHttpMethod.GET));

            Assert.Equal(XException.TokenInvalidated, ex.Code);
        }
    }
}
