/*
 * Checks that both attribute constructors refuse requirement types they cannot use. A type that is
 * not an IGallatroAuthorize is expected to throw ArrayTypeMismatchException, and a requirement
 * that lacks a parameterless constructor is expected to throw ArgumentException.
 */
using Gallatro.Authorization.AspNet.Attributes;
using Xunit;

namespace Gallatro.Authorization.AspNet.Tests;

public class AttributeTests
{
    private class NoParameterlessConstructor : IGallatroAuthorize
    {
        /// <summary>
        /// The single int parameter leaves no parameterless constructor, which is what the second
        /// case relies on.
        /// </summary>
        public NoParameterlessConstructor(int _) { }
        public string? ResourceTypeIdentity => null;
        public IGallatroAuthorize Instantiate(string resourceIdentifier) => this;
        public bool IsAuthorized(System.Security.Claims.ClaimsPrincipal user) => true;
    }

    [Fact]
    public void TypesThatAreNoRequirementOrCannotBeMadeAreRejected()
    {
        Assert.Throws<ArrayTypeMismatchException>(() => new GallatroAuthorizeAttribute(typeof(string)));
        Assert.Throws<ArgumentException>(() => new GallatroAuthorizeAttribute(typeof(NoParameterlessConstructor)));
        Assert.Throws<ArrayTypeMismatchException>(() => new PrivivioAuthorizeAttribute(typeof(string)));
        Assert.Throws<ArgumentException>(() => new PrivivioAuthorizeAttribute(typeof(NoParameterlessConstructor)));
    }
}
