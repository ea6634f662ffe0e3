using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;

namespace Gallatro.Authorization.Services;

/// <summary>
/// Succeeds when the user meets every requirement it is given; none given is a success.
/// </summary>
public class GallatroAuthorizationService : IGallatroAuthorizationService
{
    public Task<AuthorizationResult> AuthorizeAsync(IEnumerable<IGallatroAuthorize> requirements, ClaimsPrincipal user)
    {
        return Task.FromResult(requirements.All(r => r.IsAuthorized(user))
            ? AuthorizationResult.Success()
            : AuthorizationResult.Failed());
    }
}
