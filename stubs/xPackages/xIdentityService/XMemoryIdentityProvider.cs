// Stand-in for the sign-in service (a server that can't be had here): keeps token sets in memory.
using System.Collections.Concurrent;
using xIdentityModels.Models;
using xIdentityService.Interfaces;

namespace xIdentityService.Providers
{
    public class XMemoryIdentityProvider : IXTokenProvider, IXIdentityProvider
    {
        private readonly ConcurrentDictionary<string, XTokenResponse> tokenSets = new();

        public XMemoryIdentityProvider(params XTokenResponse[] tokens)
        {
            foreach (var set in tokens)
            {
                tokenSets[set.AccessToken!] = set;
            }
        }

        public Task<XTokenResponse?> RetrieveToken(string accessToken)
        {
            return Task.FromResult(tokenSets.GetValueOrDefault(accessToken));
        }

        public Task<XTokenResponse?> RefreshTokens(XTokenResponse tokens)
        {
            var held = tokenSets.FirstOrDefault(set => set.Value.RefreshToken == tokens.RefreshToken);
            if (held.Value is null)
            {
                return Task.FromResult<XTokenResponse?>(null);
            }
            tokenSets.TryRemove(held.Key, out _);
            var refreshed = new XTokenResponse
            {
                AccessToken = Guid.NewGuid().ToString("N"),
                RefreshToken = held.Value.RefreshToken,
                ExpiresAt = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds(),
            };
            tokenSets[refreshed.AccessToken] = refreshed;
            return Task.FromResult<XTokenResponse?>(refreshed);
        }
    }
}
