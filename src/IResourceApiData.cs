namespace Gallatro.Authorization.AspNet;

/// <summary>
/// A request body that carries the ids of the resources it is about.
/// </summary>
public interface IResourceApiData
{
    string[] IResourceIdentifiers { get; }
}
