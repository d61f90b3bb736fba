/*
 * Starts a local fake backend at /AskAI and checks the AI service and its controller against it.
 * The backend picks its answer from the prompt: a 404, a 400 with a coded JSON body, a 5 s delay,
 * or an echo of the prompt and the X-PoweredBy header. The tests check the text and chat replies,
 * the XException code expected for each failure, and the HTTP status and XError body the
 * controller returns. A fresh server is started before each test and disposed after it.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.Logging.Abstractions;
using xAiService.Controllers;
using xAiService.Interfaces;
using xCommons.Configurations;
using xCommons.Providers;
using xExceptions.Constants;
using xIdentityService.Providers;

namespace xAIService.Tests
{
    public class AskTests : IAsyncLifetime
    {
        private WebApplication server = default!;

        public async Task InitializeAsync()
        {
            // The default arm echoes the X-PoweredBy header, which CreateService configures as
            // "tests", so each expected reply ends in "via tests".
            server = await XTestHost.StartServerAsync(app => app.MapGet("/AskAI", async (HttpRequest request, string prompt) => prompt switch
            {
                "missing" => Results.NotFound(),
                "coded" => Results.Json(new { code = "TokenInvalidated" }, statusCode: 400),
                "slow" => await Task.Delay(5000).ContinueWith(_ => Results.Ok()),
                _ => Results.Json($"{prompt} via {request.Headers["X-PoweredBy"]}"),
            }));
        }

        public Task DisposeAsync()
        {
            return server.DisposeAsync().AsTask();
        }

        [Fact]
        public async Task Ask_ReturnsBackendReply()
        {
            var service = XTestHost.CreateService(server.Urls.First());

            // The & must reach the backend inside prompt rather than splitting the query, so the
            // echoed text checks that the prompt is URL-encoded.
            string text = await service.GetTextResponseAsync("hello world & more");
            ChatResponse chat = await service.GetResponseAsync("hi");

            Assert.Equal("hello world & more via tests", text);
            // The chat form is expected to wrap the same backend text in exactly one message with
            // the Assistant role.
            Assert.Equal(ChatRole.Assistant, chat.Messages.Single().Role);
            Assert.Equal("hi via tests", chat.Text);
        }

        /// <summary>
        /// The rows map backend behavior to codes. A 404 gives NotFound. A 400 whose body carries
        /// code TokenInvalidated gives that code rather than one taken from the status. The 5 s
        /// delay outruns the 3000 ms timeout that CreateService sets, giving ProxyTimeOut. Null
        /// selects a port with no listener, giving ProxyServerError.
        /// </summary>
        [Theory]
        [InlineData("missing", XException.NotFound)]
        [InlineData("coded", XException.TokenInvalidated)]
        [InlineData("slow", XException.ProxyTimeOut)]
        [InlineData(null, XException.ProxyServerError)]
        public async Task Ask_MapsBackendFailures(string? prompt, XException expected)
        {
            // For the null row the prompt actually sent is "hi", and the failure comes from the
            // closed port, not the prompt.
            var service = XTestHost.CreateService(prompt == null ? XTestHost.ClosedUrl() : server.Urls.First());

            var ex = await Assert.ThrowsAsync<XCodeException>(() => service.GetTextResponseAsync(prompt ?? "hi"));

            Assert.Equal(expected, ex.Code);
        }

        [Fact]
        public async Task Controller_AnswersReplyOrMappedStatus()
        {
            var ok = await NewController(server.Urls.First()).Ask("hello");
            var failing = NewController(XTestHost.ClosedUrl());
            // The failing controller points at a closed port, so if the empty prompt were sent it
            // would give 502; the expected 400 and ParamNotFound mean it is rejected before any
            // request.
            var empty = (ObjectResult)(await failing.Ask("")).Result!;
            var down = (ObjectResult)(await failing.Ask("hello")).Result!;

            Assert.Equal("hello via tests", Assert.IsType<OkObjectResult>(ok.Result).Value);
            Assert.Equal((400, XException.ParamNotFound), (empty.StatusCode, ((XError)empty.Value!).Code));
            Assert.Equal((502, XException.ProxyServerError), (down.StatusCode, ((XError)down.Value!).Code));
        }

        private static AiController NewController(string url)
        {
            return new AiController(XTestHost.CreateService(url));
        }

        /// <summary>
        /// Builds the controller outside DI, with a null logger and fresh configuration, sign-in
        /// and validation objects, so only the service differs between controllers.
        /// </summary>
        private class AiController : XAiServiceControllerBase
        {
            public AiController(IXAiService aiService)
                : base(NullLogger.Instance, aiService, new XAppConfiguration(), new XMemoryIdentityProvider(), new XValidationProvider())
            {
            }
        }
    }
}
