/*
 * Contract for the AI service: its configuration and two prompt calls, layered on the base HTTP
 * provider helpers.
 */
using xAiService.Configurations;
using xAiService.Base;
using Microsoft.Extensions.AI;

namespace xAiService.Interfaces
{

    public interface IXAiService : IXBaseIdentityHttpProvider
    {
        XAIServiceConfiguration Configuration { get; }
        Task<ChatResponse> GetResponseAsync(string prompt, CancellationToken cancellationToken = default);
        Task<string> GetTextResponseAsync(string prompt, CancellationToken cancellationToken = default);
    }
}
