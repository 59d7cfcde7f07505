namespace mivalix.RenmeNex.App.LocalEntities.Attributes;

/// <summary>
/// Marks an entity that is downloaded from the server: its rows come from api/Lookups/{Endpoint}.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class LookupEndpointAttribute : Attribute
{
    public LookupEndpointAttribute(string endpoint)
    {
        Endpoint = endpoint;
    }

    public string Endpoint { get; }
}
