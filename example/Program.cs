/*
 * Hosts a small web app whose document endpoints are guarded by requirement attributes. A
 * middleware turns an X-Documents header into a signed-in user holding one document claim per
 * listed id. It is registered before MapControllers, so the user is in place when the controller
 * actions are reached. ReadDocument checks those claims, either bound to one id through
 * Instantiate or unbound. SignedIn only checks that the user is authenticated, and DocumentBatch
 * exposes body ids through IResourceApiData.
 */
using System.Security.Claims;
using Gallatro.Authorization;
using Gallatro.Authorization.AspNet;
using Gallatro.Authorization.AspNet.Attributes;
using Gallatro.Authorization.Attributes;
using Gallatro.Authorization.Services;
using Microsoft.AspNetCore.Mvc;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers();
builder.Services.AddScoped<IGallatroAuthorizationService, GallatroAuthorizationService>();
var app = builder.Build();

// Stand-in for sign-in: a request with an X-Documents header (e.g. "X-Documents: 1,2") is made a signed-in user
// who may read the documents it lists.
app.Use((context, next) =>
{
    if (context.Request.Headers.TryGetValue("X-Documents", out var documents))
    {
        // Empty and blank entries are dropped, so "1, 2" gives ["1","2"] and "," gives no ids at
        // all.
        var ids = documents.ToString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Giving the identity an authentication type makes it authenticated even with zero claims,
        // which is how the "," header yields a user who passes SignedIn but may read nothing.
        context.User = new ClaimsPrincipal(new ClaimsIdentity(ids.Select(id => new Claim("document", id)), "X-Documents"));
    }

    return next(context);
});
app.MapControllers();
app.Run();

/// <summary>
/// Reading a document: bound to an id, the user must have that document; unbound, any document.
/// </summary>
public class ReadDocument : IGallatroAuthorize
{
    public string? Id { get; init; }
    public string? ResourceTypeIdentity => "document";
    public IGallatroAuthorize Instantiate(string resourceIdentifier) => new ReadDocument { Id = resourceIdentifier };
    /// <summary>
    /// Unbound, any document claim passes; bound, one claim must equal Id, so claims 1 and 2 pass
    /// Id "2" and fail Id "3".
    /// </summary>
    public bool IsAuthorized(ClaimsPrincipal user) => user.FindAll("document").Any(c => Id is null || c.Value == Id);
}

/// <summary>
/// Being signed in; about no resource.
/// </summary>
public class SignedIn : IGallatroAuthorize
{
    public string? ResourceTypeIdentity => null;
    /// <summary>
    /// There is nothing to bind, so the same instance serves every id.
    /// </summary>
    public IGallatroAuthorize Instantiate(string resourceIdentifier) => this;
    public bool IsAuthorized(ClaimsPrincipal user) => user.Identity?.IsAuthenticated == true;
}

public class DocumentBatch : IResourceApiData
{
    public string[] Ids { get; set; } = [];
    string[] IResourceApiData.IResourceIdentifiers => Ids;
}

[Route("documents")]
public class DocumentsController : ControllerBase
{
    [HttpGet("{id}")]
    [GallatroAuthorize<ReadDocument>]
    public string Read([GallatroResourceIdentifier("")] string id) => $"document {id}";

    [HttpGet]
    [GallatroAuthorize<ReadDocument>(null!, "ids")]
    public string ReadMany([FromQuery, GallatroResourceIdentifier("ids")] List<string> ids) =>
        $"documents {string.Join(",", ids)}";

    [HttpPost]
    [GallatroAuthorize<ReadDocument>(null!, "batch")]
    public string ReadBatch([FromBody, GallatroResourceIdentifier("batch")] DocumentBatch batch) =>
        $"documents {string.Join(",", batch.Ids)}";

    [HttpGet("welcome")]
    [GallatroAuthorize<ReadDocument>("7")]
    public string ReadWelcome() => "document 7";

    [HttpGet("index")]
    [GallatroAuthorize(typeof(SignedIn), typeof(ReadDocument))]
    public string Index() => "index";

    [HttpGet("legacy")]
    [PrivivioAuthorize<SignedIn>]
    public string Legacy() => "legacy";

    [HttpGet("legacy-index")]
    [PrivivioAuthorize(typeof(SignedIn), typeof(ReadDocument))]
    public string LegacyIndex() => "legacy index";
}
