/*
 * Names the configuration section that GetXAIServiceConfiguration binds.
 */
namespace xAiService.Constants
{
    public struct ConfigurationNodeNames
    {
        public const string AI_SERVICE_NODE = "AIServiceConfiguration";
    }
}
