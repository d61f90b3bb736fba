// Stand-in for the maker's xCommons package: the helpers xAIService calls.
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;
using xExceptions.Attributes;

namespace xCommons.Extensions
{
    public static class XCommonExtensions
    {
        public static bool IsNull(this object? source)
        {
            return source is null;
        }

        public static bool IsNullOrEmpty(this string? source)
        {
            return string.IsNullOrEmpty(source);
        }

        public static bool IsValidUrl(this string source)
        {
            return Uri.TryCreate(source, UriKind.Absolute, out Uri? uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        public static string ToUrlEncoded(this string source)
        {
            return Uri.EscapeDataString(source);
        }

        public static string GetStringValue(this Enum source)
        {
            return source.GetType().GetField(source.ToString())?.GetCustomAttribute<StringValueAttribute>()?.Value ?? source.ToString();
        }

        public static string ToNormalString(this string source)
        {
            return source.Trim().ToLowerInvariant();
        }

        public static string ToJSON(this object? source)
        {
            return JsonConvert.SerializeObject(source);
        }

        public static T? FromJSON<T>(this string source)
        {
            return JsonConvert.DeserializeObject<T>(source);
        }

        public static string AsHttpParamString(this object source)
        {
            return Convert.ToString(source, CultureInfo.InvariantCulture) ?? string.Empty;
        }
    }
}
