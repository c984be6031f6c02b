namespace GALMEZA.CommonModels.Interfaces;

/// <summary>
/// Manages the user accounts through the <see cref="ITEUser"/> shape.
/// </summary>
public interface ITEUserManager
{
    void CreateIUser(ITEUser newUser);

    void RemoveIUser(int userId);

    List<ITEUser> GetUsers();

    void UpdateUserData(ITEUser newUserData);
}
