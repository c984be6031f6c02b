namespace GALMEZA.CommonModels.Interfaces;

/// <summary>
/// A user account of the test executive.
/// </summary>
public interface ITEUser : IKeyData, INameData
{
    WorkerUserLevel AccessLevel { get; set; }

    string Password { get; set; }
}
