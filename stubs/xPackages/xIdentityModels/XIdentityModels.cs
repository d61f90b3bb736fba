// Stand-in for the maker's xIdentityModels package: token sets and user selectors.
using xCommons.Extensions;
using xIdentityModels.Models;

namespace xIdentityModels.Constants
{
    public enum XUserSelectBy
    {
        Id,
        UserName,
        Email,
        MobileNumber,
    }
}

namespace xIdentityModels.Models
{
    public class XTokenResponse
    {
        public string? AccessToken { get; set; }
        public string? RefreshToken { get; set; }
        public long? ExpiresAt { get; set; }
    }

    public class XActionRequest
    {
        public string? UserId { get; set; }
        public string? UserName { get; set; }
        public string? Email { get; set; }
        public string? MobileNumber { get; set; }
    }
}

namespace xIdentityModels.Extensions
{
    public static class XTokenExtensions
    {
        public static bool IsRefreshable(this XTokenResponse source)
        {
            return !source.RefreshToken.IsNullOrEmpty();
        }
    }
}
