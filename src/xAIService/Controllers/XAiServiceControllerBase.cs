/*
 * Exposes the AI service over HTTP as an abstract MVC controller. Its GET Ask action passes the
 * prompt from the query string to IXAiService.GetTextResponseAsync and returns the text with 200
 * OK. Any exception is turned into a response by the inherited GetExceptionActionResult. All
 * constructor arguments except the AI service go to XIBaseProviderController.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using xAiService.Interfaces;
using xCommons.Configurations;
using xCommons.Providers;
using xIdentityService.Controllers;
using xIdentityService.Interfaces;

namespace xAiService.Controllers
{
    public abstract class XAiServiceControllerBase : XIBaseProviderController, IXAiServiceControllerBase
    {
        private readonly IXAiService aiService;

        protected XAiServiceControllerBase(
            ILogger logger,
            IXAiService aiService,
            XAppConfiguration appConfiguration,
            IXIdentityProvider identityProvider,
            XValidationProvider validationProvider
            ) : base(logger, appConfiguration, identityProvider, validationProvider)
        {
            this.aiService = aiService;
        }

        [HttpGet("Ask")]
        public virtual async Task<ActionResult<string>> Ask([FromQuery] string prompt, CancellationToken cancellationToken = default)
        {
            try
            {
                string result = await aiService.GetTextResponseAsync(prompt, cancellationToken);
                return Ok(result);
            }
            catch (Exception ex)
            {
                return GetExceptionActionResult(ex);
            }
        }
    }
}
