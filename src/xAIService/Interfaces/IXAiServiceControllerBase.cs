/*
 * Contract for the controller's Ask action, which reads the prompt from the query string.
 */
using Microsoft.AspNetCore.Mvc;

namespace xAiService.Interfaces
{
    public interface IXAiServiceControllerBase
    {
        Task<ActionResult<string>> Ask([FromQuery] string prompt, CancellationToken cancellationToken = default);
    }
}
