/*
 * Attaches GallatroAuthorizationFilter to an action or controller through TypeFilterAttribute,
 * which passes the Arguments array by position to the filter's constructor and takes the
 * authorization service from dependency injection. The generic form creates one requirement from
 * T, and the non-generic form creates one per given type.
 */
using Microsoft.AspNetCore.Mvc;

namespace Gallatro.Authorization.AspNet.Attributes;

public class GallatroAuthorizeAttribute<T> : TypeFilterAttribute where T : IGallatroAuthorize, new()
{
    

    public GallatroAuthorizeAttribute(string resourceIdentifier) : base(typeof(GallatroAuthorizationFilter))
    {
        // The arguments are, in order: the requirements, the resource name and the resource
        // identifier. Here the resource name is an empty string rather than null.
        Arguments = [new IGallatroAuthorize[] { new T(), }, string.Empty, resourceIdentifier,];
        // The lowest possible Order puts this filter ahead of any filter with a higher Order in
        // the same stage.
        Order = Int32.MinValue;
    }
    public GallatroAuthorizeAttribute(string resourceIdentifier, string resourceName) : base(
        typeof(GallatroAuthorizationFilter))
    {
        // When the identifier is null it is left out, so the filter's parameter takes its null
        // default.
        Arguments = resourceIdentifier is null
            ? [new IGallatroAuthorize[] { new T(), }, resourceName,]
            : [new IGallatroAuthorize[] { new T(), }, resourceName, resourceIdentifier,];
        Order = Int32.MinValue;
    }
    public GallatroAuthorizeAttribute() : base(
        typeof(GallatroAuthorizationFilter))
    {
        // No identifier is passed, so the filter has no fixed identifier to fall back on.
        Arguments = [new IGallatroAuthorize[] { new T(), }, string.Empty,];
        Order = Int32.MinValue;
    }
}

public class GallatroAuthorizeAttribute : TypeFilterAttribute
{
    protected string ResourceName { get; set; }
    public GallatroAuthorizeAttribute(params Type[] types) : base(typeof(GallatroAuthorizationFilter))
    {
        List<IGallatroAuthorize> requirements = new List<IGallatroAuthorize>();
        // A type that does not implement the interface, or has no public parameterless
        // constructor, throws when the attribute is constructed.
        foreach (var type in types)
        {
            if (!type.IsAssignableTo(typeof(IGallatroAuthorize)))
            {
                throw new ArrayTypeMismatchException(type.FullName + " don't implement " +
                                                     typeof(IGallatroAuthorize).FullName);
            }

            var constructor = type.GetConstructor(Type.EmptyTypes);
            if (constructor == null)
            {
                throw new ArgumentException(type.FullName + " don't have parameterless constructor");
            }

            requirements.Add((IGallatroAuthorize)constructor.Invoke([]));
        }

        // Only the requirements are passed, so the resource name stays null and the filter skips
        // the identifier lookup.
        Arguments = [requirements.ToArray(),];
        Order = Int32.MinValue;
    }
}
