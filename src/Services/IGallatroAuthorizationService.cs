using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;

namespace Gallatro.Authorization.Services;

/// <summary>
/// Decides whether a user meets a set of requirements.
/// </summary>
public interface IGallatroAuthorizationService
{
    Task<AuthorizationResult> AuthorizeAsync(IEnumerable<IGallatroAuthorize> requirements, ClaimsPrincipal user);
}
