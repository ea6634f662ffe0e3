using System.Security.Claims;

namespace Gallatro.Authorization;

/// <summary>
/// A requirement that a user must meet, optionally about one resource.
/// </summary>
public interface IGallatroAuthorize
{
    /// <summary>
    /// The type of resource the requirement is about, or null when it is about none.
    /// </summary>
    string? ResourceTypeIdentity { get; }

    /// <summary>
    /// Returns the same requirement bound to one resource id.
    /// </summary>
    IGallatroAuthorize Instantiate(string resourceIdentifier);

    /// <summary>
    /// Tells whether the user meets the requirement.
    /// </summary>
    bool IsAuthorized(ClaimsPrincipal user);
}
