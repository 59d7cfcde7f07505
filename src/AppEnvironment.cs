namespace mivalix.RenmeNex.App;

/// <summary>
/// Numeric environment text maps by position, so "0" selects Local.
/// </summary>
public enum AppEnvironment
{
    Local,
    Dev,
    Test,
    Live
}
