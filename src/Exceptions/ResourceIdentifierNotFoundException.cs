namespace Gallatro.Authorization.Exceptions;

/// <summary>
/// Thrown when a resource requirement finds no resource id to check.
/// </summary>
public class ResourceIdentifierNotFoundException : Exception
{
    public ResourceIdentifierNotFoundException() : base("No resource identifier was found.")
    {
    }
}
