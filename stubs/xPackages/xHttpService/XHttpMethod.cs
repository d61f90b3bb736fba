// Stand-in for the maker's xHttpService package: the HTTP methods a request runs with.
namespace xHttpService.Constants
{
    public enum XHttpMethod
    {
        GET,
        PUT,
        POST,
        DELETE,
    }
}
