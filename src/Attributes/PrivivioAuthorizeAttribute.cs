using Microsoft.AspNetCore.Mvc;

namespace Gallatro.Authorization.AspNet.Attributes;

/// <summary>
/// Attribute to be used on controllers or actions requireing authorization
/// </summary>
/// <typeparam name="T">Settings type to be used in the authorization context</typeparam>
public class PrivivioAuthorizeAttribute<T> : TypeFilterAttribute
    where T : IGallatroAuthorize, new()
{
    /// <summary>
    /// Creates a instance ot <see cref="PrivivioAuthorizeAttribute{T}"/>
    /// </summary>
    public PrivivioAuthorizeAttribute() : base(typeof(GallatroAuthorizationFilter))
    {
        // The outer array is the single constructor argument list; the inner IGallatroAuthorize[] is
        // one argument, so the filter receives all settings as one array parameter.
        Arguments = new[] { new IGallatroAuthorize[] { new T() } };
        // int.MinValue makes this filter run before other filters at the same stage.
        Order = int.MinValue;
    }
}

/// <summary>
/// Allow you to add multiple IGallatroAuthorize settings to the authorization context 
/// </summary>
public class PrivivioAuthorizeAttribute : TypeFilterAttribute
{
    /// <summary>
    /// Constructs a instance of <see cref="PrivivioAuthorizeAttribute"/>
    /// </summary>
    /// <param name="types">Types implementing <see cref="IGallatroAuthorize"/> </param>
    /// <exception cref="ArrayTypeMismatchException">Thrown when at least one type doesn't implement <see cref="IGallatroAuthorize"/></exception>
    public PrivivioAuthorizeAttribute(params Type[] types) : base(typeof(GallatroAuthorizationFilter))
    {
        var settings = new List<IGallatroAuthorize>();
        foreach (var type in types)
        {
            // Types not implementing IGallatroAuthorize are rejected before construction, so the
            // cast below cannot fail.
            if (!type.IsAssignableTo(typeof(IGallatroAuthorize)))
                throw new ArrayTypeMismatchException(type.FullName + " don't implement " + typeof(IGallatroAuthorize).FullName);

            // Only a public parameterless constructor is found; a type with none throws
            // ArgumentException instead.
            var constructor = type.GetConstructor(Array.Empty<Type>());
            if (constructor is null)
                throw new ArgumentException(type.FullName + " don't have parameterless constructor");

            settings.Add((IGallatroAuthorize)constructor.Invoke(Array.Empty<object>()));
        }


        // With no types given, the filter still runs, with an empty settings array.
        Arguments = new[] { settings.ToArray() };
        Order = int.MinValue;
    }
}
