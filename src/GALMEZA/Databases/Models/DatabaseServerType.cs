namespace GALMEZA.Databases.Models;

/// <summary>
/// The database server a context connects to.
/// </summary>
public enum DatabaseServerType
{
    MySql
}
