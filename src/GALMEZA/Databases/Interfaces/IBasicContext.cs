namespace GALMEZA.Databases.Interfaces;

/// <summary>
/// Marks a database context of the application.
/// </summary>
public interface IBasicContext
{
}
