/*
 * Treats an XAIServiceConfiguration as valid only when it is non-null and its Url is non-empty and
 * passes IsValidUrl; the other fields are not checked.
 */
using xAiService.Configurations;
using xCommons.Extensions;

namespace xAiService.Extensions
{
    public static class ModelExtensions
    {
        public static bool IsValid(this XAIServiceConfiguration source)
        {
            return !source.IsNull()
                && !source.Url.IsNullOrEmpty()
                && source.Url.IsValidUrl()
                ;
        }
    }
}
