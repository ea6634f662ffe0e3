using System.Reflection;
using Gallatro.Authorization.Attributes;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Gallatro.Authorization.AspNet.Extents;

public static class ActionExecutingContextExtent
{
    /// <summary>
    /// Returns the first action parameter whose GallatroResourceIdentifier attribute matches the
    /// resource name, or null when none does.
    /// </summary>
    public static ControllerParameterDescriptor? GetResourceIdentifierParameterDescriptor(
        this ActionExecutingContext context, string name)
    {
        // Parameters that are not controller parameters have no ParameterInfo, so they never
        // match.
        return context.ActionDescriptor.Parameters.FirstOrDefault(p =>
            p is ControllerParameterDescriptor desc
            && desc.ParameterInfo
                .GetCustomAttributes<GallatroResourceIdentifierAttribute>()
                .Any(a => a.ResourceName == name)
        ) as ControllerParameterDescriptor;
    }
}
