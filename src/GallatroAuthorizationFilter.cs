/*
 * Authorizes a request in the action-filter stage, after model binding has filled ActionArguments.
 * The filter gathers its requirements and turns each resource-typed requirement into one instance
 * per resource identifier. Identifiers come from the action argument marked for the resource name,
 * or from a fixed identifier. It then asks the authorization service, and it answers 401 when the
 * check fails or no identifier is found. OnAuthorizationAsync does nothing.
 */
using Gallatro.Authorization.AspNet.Extents;
using Gallatro.Authorization.Exceptions;
using Gallatro.Authorization.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Gallatro.Authorization.AspNet;

public class GallatroAuthorizationFilter : Attribute, IAsyncAuthorizationFilter, IAsyncActionFilter
{
    private readonly IGallatroAuthorizationService _authService;
    private readonly IGallatroAuthorize[] _requirements;

    private readonly string? _resourceName;

    private readonly string? _resourceIdentifier;

    public GallatroAuthorizationFilter(IGallatroAuthorizationService authService, IGallatroAuthorize[] requirements,
        string? resourceName = null, string? resourceIdentifier = null)
    {
        _authService = authService;
        _requirements = requirements;
        _resourceName = resourceName;
        _resourceIdentifier = resourceIdentifier;
    }

    public Task OnAuthorizationAsync(AuthorizationFilterContext context) => Task.CompletedTask;

    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        try
        {
            var requirements = GetResourceSpecificRequirements(context).ToArray();
            var authResult = await _authService.AuthorizeAsync(requirements, context.HttpContext.User);
            if (!authResult.Succeeded)
            {
                // Setting Result and returning without calling next stops the action from running.
                context.Result = new UnauthorizedObjectResult(authResult);
                return;
            }
        }
        catch (ResourceIdentifierNotFoundException e)
        {
            context.Result = new UnauthorizedObjectResult(e.Message);
            return;
        }

        await next();
    }

    private List<IGallatroAuthorize> GetResourceSpecificRequirements(ActionExecutingContext context)
    {
        // Requirements without a resource type are kept unchanged. The others are expanded per
        // identifier below.
        List<IGallatroAuthorize> result =
            [.. _requirements.Where(r => r.ResourceTypeIdentity is null)];
        List<IGallatroAuthorize> resourceRequirements =
            [.. _requirements.Where(r => r.ResourceTypeIdentity is not null)];
        // Without a resource name or any resource-typed requirement, no id is needed, so none is
        // looked up and every requirement is checked as it is.
        if (_resourceName is null || !resourceRequirements.Any()) return [.. _requirements];


        var controllerParameterDescriptor = context.GetResourceIdentifierParameterDescriptor(_resourceName);

        object? parameter = null;
        // If no parameter matches or no argument is bound, parameter stays null and only the fixed
        // identifier can stand in.
        if (controllerParameterDescriptor is null ||
            !context.ActionArguments.TryGetValue(controllerParameterDescriptor.Name, out parameter))
        {
            if (_resourceIdentifier is null)
            {
                throw new ResourceIdentifierNotFoundException();
            }
        }

        // For example, a string "42" gives ["42"], and a string list gives all its items. A null
        // or any other type gives the fixed identifier, or an empty array when there is none.
        var resourceIdentifiers = parameter switch
        {
            IEnumerable<string> enumerable => enumerable.ToArray(),
            IResourceApiData rApiData => rApiData.IResourceIdentifiers,
            string s => [s,],
            _ => _resourceIdentifier is null ? [] : [_resourceIdentifier,],
        };
        // This exception is caught in OnActionExecutionAsync and turned into a 401.
        if (resourceIdentifiers.Length == 0)
        {
            throw new ResourceIdentifierNotFoundException();
        }

        // Two resource requirements and three identifiers add six instances to the result.
        foreach (var requirement in resourceRequirements)
        {
            var instances = resourceIdentifiers.Select(i => requirement.Instantiate(i));
            result.AddRange(instances);
        }


        return result;
    }
}
