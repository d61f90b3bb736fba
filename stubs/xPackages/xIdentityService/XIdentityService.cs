// Stand-in for the maker's xIdentityService package: the REST response, its params, the sign-in interfaces and the controller base.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using RestSharp;
using xCommons.Configurations;
using xCommons.Providers;
using xExceptions.Attributes;
using xExceptions.Constants;
using xIdentityModels.Models;
using xIdentityService.Interfaces;

namespace xIdentityService.Models
{
    public class XBaseRestResponse<T>
    {
        public IRestResponse? Response { get; set; }
        public T? Model { get; set; }
    }
}

namespace xIdentityService.Constants
{
    public enum XParam
    {
        [StringValue("X-IsRefreshed")]
        IsRefreshed,
    }
}

namespace xIdentityService.Interfaces
{
    public interface IXTokenProvider
    {
        Task<XTokenResponse?> RetrieveToken(string accessToken);
    }

    public interface IXIdentityProvider
    {
        Task<XTokenResponse?> RefreshTokens(XTokenResponse tokens);
    }
}

namespace xIdentityService.Controllers
{
    public abstract class XIBaseProviderController : ControllerBase
    {
        private readonly ILogger logger;

        protected XIBaseProviderController(ILogger logger, XAppConfiguration appConfiguration, IXIdentityProvider identityProvider, XValidationProvider validationProvider)
        {
            this.logger = logger;
        }

        protected ActionResult GetExceptionActionResult(Exception ex)
        {
            logger.LogError(ex, "Request failed");
            XException? code = (ex as XCodeException)?.Code;
            int status = code switch
            {
                XException.ParamNotFound => StatusCodes.Status400BadRequest,
                XException.TokenInvalidated => StatusCodes.Status401Unauthorized,
                XException.NotFound => StatusCodes.Status404NotFound,
                XException.ProxyServerError => StatusCodes.Status502BadGateway,
                XException.ProxyTimeOut => StatusCodes.Status504GatewayTimeout,
                _ => StatusCodes.Status500InternalServerError,
            };
            return StatusCode(status, new XError { Code = code, Message = ex.Message });
        }
    }
}
