namespace GALMEZA.Databases.Interfaces;

/// <summary>
/// Switches of a database context's loading, tracking and saving behaviour.
/// </summary>
public interface IDbConfigurationManager
{
    /// <summary>Navigation properties load when first read (with <see cref="ProxyCreationEnabled"/>).</summary>
    bool LazyLoadingEnabled { get; set; }

    /// <summary>The proxies of entities read from the database may load navigations (with <see cref="LazyLoadingEnabled"/>).</summary>
    bool ProxyCreationEnabled { get; set; }

    /// <summary>Changes to tracked entities are found without an explicit call.</summary>
    bool AutoDetectChangesEnabled { get; set; }

    /// <summary>New and changed entities are checked against their data annotations on save.</summary>
    bool ValidateOnSaveEnabled { get; set; }
}
