/*
 * Runs the example app in memory through WebApplicationFactory and checks its status codes and
 * bodies, using the X-Documents header to choose which documents the caller may read. Route,
 * query, body and fixed ids are covered, as are several requirements on one action and requests
 * that carry no id. Two tests skip HTTP and drive the filter and the service directly.
 */
using System.Net;
using System.Security.Claims;
using System.Text;
using Gallatro.Authorization.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.Routing;
using Xunit;

namespace Gallatro.Authorization.AspNet.Tests;

public class AuthorizationTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    /// <summary>
    /// Sends GET when there is no body and POST with JSON otherwise; a null documents value omits
    /// the header, leaving the caller unauthenticated.
    /// </summary>
    private async Task<(HttpStatusCode, string)> Send(string url, string? documents, string? jsonBody = null)
    {
        var request = new HttpRequestMessage(jsonBody is null ? HttpMethod.Get : HttpMethod.Post, url);
        if (documents is not null) request.Headers.Add("X-Documents", documents);
        if (jsonBody is not null) request.Content = new StringContent(jsonBody, Encoding.UTF8, "application/json");
        var response = await factory.CreateClient().SendAsync(request);
        return (response.StatusCode, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task OneResourceIdFromTheRoute()
    {
        Assert.Equal((HttpStatusCode.OK, "document 1"), await Send("/documents/1", "1,2"));
        // Document 3 is not among the claims 1 and 2, so the request is refused.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Send("/documents/3", "1,2")).Item1);
    }

    [Fact]
    public async Task ManyResourceIdsFromQueryOrBodyMustAllPass()
    {
        Assert.Equal((HttpStatusCode.OK, "documents 1,2"), await Send("/documents?ids=1&ids=2", "1,2"));
        // One unreadable id in the list is enough for refusal, since 3 has no claim.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Send("/documents?ids=1&ids=3", "1,2")).Item1);
        Assert.Equal((HttpStatusCode.OK, "documents 1,2"), await Send("/documents", "1,2", """{"ids":["1","2"]}"""));
        Assert.Equal(HttpStatusCode.Unauthorized, (await Send("/documents", "1,2", """{"ids":["2","3"]}""")).Item1);
    }

    [Fact]
    public async Task FixedResourceId()
    {
        Assert.Equal((HttpStatusCode.OK, "document 7"), await Send("/documents/welcome", "7"));
        Assert.Equal(HttpStatusCode.Unauthorized, (await Send("/documents/welcome", "1")).Item1);
    }

    [Fact]
    public async Task MissingResourceIdIsUnauthorizedWithItsMessage()
    {
        // Without a body this is a GET to the list endpoint with no ids query, so no id is
        // supplied and the test expects a 401 whose body is the exception's message.
        Assert.Equal((HttpStatusCode.Unauthorized, new Exceptions.ResourceIdentifierNotFoundException().Message),
            await Send("/documents", "1,2"));

        // No parameter is marked and no fixed id is given.
        var filter = new GallatroAuthorizationFilter(new GallatroAuthorizationService(), [new ReadDocument()], "");
        // The empty arguments dictionary gives the filter no parameter value to read ids from.
        var context = new ActionExecutingContext(
            new ActionContext(new DefaultHttpContext(), new RouteData(), new ActionDescriptor()), [],
            new Dictionary<string, object?>(), new object());
        // The next delegate throws, so the test fails if the filter lets the action run instead of
        // setting a result.
        await filter.OnActionExecutionAsync(context, () => throw new InvalidOperationException("The action ran."));
        Assert.Equal(new Exceptions.ResourceIdentifierNotFoundException().Message,
            Assert.IsType<UnauthorizedObjectResult>(context.Result).Value);
    }

    [Theory]
    [InlineData("/documents/index", "index")]
    [InlineData("/documents/legacy", "legacy")]
    [InlineData("/documents/legacy-index", "legacy index")]
    public async Task SeveralRequirementsWithoutResourceIds(string url, string output)
    {
        Assert.Equal((HttpStatusCode.OK, output), await Send(url, "1"));
        // With no header the user is not authenticated, so SignedIn fails on every route.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Send(url, null)).Item1);
    }

    [Theory]
    [InlineData("/documents/index")]
    [InlineData("/documents/legacy-index")]
    public async Task ResourceRequirementIsCheckedWithoutAResourceName(string url)
    {
        // Signed in, but may read no document.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Send(url, ",")).Item1);
    }

    [Fact]
    public async Task ServiceSucceedsOnlyWhenEveryRequirementIsMet()
    {
        var service = new GallatroAuthorizationService();
        var reader = new ClaimsPrincipal(new ClaimsIdentity([new Claim("document", "1")], "test"));
        // All over an empty sequence is true, so an empty set of requirements succeeds even for an
        // anonymous principal.
        Assert.True((await service.AuthorizeAsync([], new ClaimsPrincipal())).Succeeded);
        Assert.True((await service.AuthorizeAsync([new SignedIn(), new ReadDocument { Id = "1" }], reader)).Succeeded);
        Assert.False((await service.AuthorizeAsync([new SignedIn(), new ReadDocument { Id = "2" }], reader)).Succeeded);
    }
}
