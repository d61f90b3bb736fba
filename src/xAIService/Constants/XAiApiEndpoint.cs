/*
 * Maps the Ask endpoint to the AskAI path and names its prompt query key.
 */
using xExceptions.Attributes;

namespace xAiService.Constants
{
    public enum XAiApiEndpoint
    {
        [StringValue("AskAI")]
        Ask = 0,
    }

    public struct XAiApiQueryParams
    {
        public const string Prompt = "prompt";
    }
}
