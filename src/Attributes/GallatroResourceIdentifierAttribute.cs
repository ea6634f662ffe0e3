namespace Gallatro.Authorization.Attributes;

/// <summary>
/// Marks the action parameter that holds the resource id(s) for the given resource name.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter)]
public class GallatroResourceIdentifierAttribute : Attribute
{
    public string ResourceName { get; }

    public GallatroResourceIdentifierAttribute(string resourceName)
    {
        ResourceName = resourceName;
    }
}
