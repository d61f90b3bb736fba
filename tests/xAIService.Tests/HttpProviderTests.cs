/*
 * Checks without any server how the service builds RestSharp requests and chooses a user selector.
 * One request fills a path placeholder, a custom header and two query strings. Another is built
 * with false and is expected to carry nothing. The selector test widens the exclusion list one
 * step at a time to trace the order in which fields are tried.
 */
using RestSharp;
using xExceptions.Constants;
using xIdentityModels.Constants;
using xIdentityModels.Models;

namespace xAIService.Tests
{
    public class HttpProviderTests
    {
        /// <summary>
        /// No request is sent, so nothing needs to listen at this address; it only serves as the
        /// base for BuildUri.
        /// </summary>
        private readonly xAiService.Interfaces.IXAiService service = XTestHost.CreateService("http://127.0.0.1:5100");

        [Fact]
        public void GetRestRequet_BuildsPathQueryAndHeaders()
        {
            var request = service.GetRestRequet(XTestEndpoint.UserItems,
                @params: new Dictionary<string, string> { { "{id}", "a b" } },
                headers: new Dictionary<string, string> { { "X-Trace", "7" } },
                queryStrings: new Dictionary<string, string> { { "q", "x&y" }, { "n", "1" } });
            var plain = service.GetRestRequet(XTestEndpoint.Data, false);

            // Worked example: {id} becomes "a b" escaped as a%20b, the & in x&y is escaped as %26,
            // and the query strings keep their insertion order, q then n.
            Assert.Equal("/users/a%20b/items?q=x%26y&n=1", service.GetRestClient().BuildUri(request).PathAndQuery);
            // The X-PoweredBy header carries the "tests" value that CreateService configures,
            // added next to the caller's X-Trace header.
            Assert.Equal("tests", request.Parameters.Single(p => p.Name == "X-PoweredBy" && p.Type == ParameterType.HttpHeader).Value);
            Assert.Equal("7", request.Parameters.Single(p => p.Name == "X-Trace").Value);
            Assert.Equal("data", plain.Resource);
            // With false as the second argument the request is expected to have no parameters at
            // all, not even the X-PoweredBy header.
            Assert.Empty(plain.Parameters);
        }

        [Fact]
        public void GetUserSelectByParam_PicksFirstNotExcluded()
        {
            var model = new XActionRequest { UserId = "id", UserName = "name", Email = "mail", MobileNumber = "phone" };
            var excludes = new List<XUserSelectBy>();
            var picked = new List<string?>();

            // Each round excludes one more selector after picking, so the expected picks run id,
            // name, mail, phone, and then null once all four are excluded.
            foreach (var by in new[] { XUserSelectBy.Id, XUserSelectBy.UserName, XUserSelectBy.Email, XUserSelectBy.MobileNumber })
            {
                picked.Add(service.GetUserSelectByParam(model, false, excludes));
                excludes.Add(by);
            }
            picked.Add(service.GetUserSelectByParam(model, false, excludes));

            Assert.Equal(new[] { "id", "name", "mail", "phone", null }, picked);
            // With true as the second argument, the same exhausted exclusion list is expected to
            // throw ParamNotFound instead of giving null.
            Assert.Equal(XException.ParamNotFound, Assert.Throws<XCodeException>(() => service.GetUserSelectByParam(model, true, excludes)).Code);
        }
    }
}
