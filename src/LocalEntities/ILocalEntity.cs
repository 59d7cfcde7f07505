namespace mivalix.RenmeNex.App.LocalEntities;

/// <summary>
/// A row of the local SQLite database, keyed by its Id.
/// </summary>
public interface ILocalEntity
{
    int? Id { get; set; }
}
