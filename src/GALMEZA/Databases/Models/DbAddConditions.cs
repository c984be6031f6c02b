namespace GALMEZA.Databases.Models;

/// <summary>
/// How a new entity is created: whether it is added to the context at once.
/// </summary>
public record DbAddConditions(bool AddToDbContext)
{
    public static readonly DbAddConditions DefaultConditions = new(true);
}

/// <summary>
/// How a new named entity is created: whether it is added to the context at once, and whether its
/// name is made unique among its siblings.
/// </summary>
public record DbNameAddConditions(bool AddToDbContext, bool ValidateName) : DbAddConditions(AddToDbContext)
{
    public static new readonly DbNameAddConditions DefaultConditions = new(true, true);
}
