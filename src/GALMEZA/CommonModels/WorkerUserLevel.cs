namespace GALMEZA.CommonModels;

/// <summary>
/// Access level of a user, stored in the user table's access_level column.
/// </summary>
public enum WorkerUserLevel
{
    Admin = 1,
    Operator = 2,
    SuperUser = 99
}
