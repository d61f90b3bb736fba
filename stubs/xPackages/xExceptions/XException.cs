// Stand-in for the maker's xExceptions package: the error codes, the exception carrying one, and the error body.
using Newtonsoft.Json;
using System.Text.Json.Serialization;
using xCommons.Extensions;

namespace xExceptions.Constants
{
    public enum XException
    {
        ProxyTimeOut,
        TokenInvalidated,
        NotFound,
        ProxyServerError,
        ParamNotFound,
        AddXAIServiceFailed,
    }

    public class XCodeException : Exception
    {
        public XException Code { get; }

        public XCodeException(XException code, string? message = null) : base(message ?? code.ToString())
        {
            Code = code;
        }
    }

    public class XError
    {
        [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
        public XException? Code { get; set; }
        public string? Message { get; set; }

        public Exception ToException()
        {
            return new XCodeException(Code!.Value, Message);
        }
    }

    public static class XExceptionExtensions
    {
        public static Exception ToException(this XException source)
        {
            return new XCodeException(source);
        }

        public static void Throw(this XException source)
        {
            throw source.ToException();
        }

        public static XError? ToXError(this string? source)
        {
            try
            {
                XError? error = source.IsNullOrEmpty() ? null : source!.FromJSON<XError>();
                return error?.Code is null ? null : error;
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
