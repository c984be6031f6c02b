/*
 * Checks user account storage through TEDatabaseService: users are created from fields, from an
 * ITEUser implementation and through CreateIUser, then updated and removed by entity, by id and
 * through the interface. Each test writes with one service instance and verifies the stored rows
 * through a fresh one, so the assertions read saved state rather than tracked entities.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Services;
using static GALMEZA.TestExecutive.Tests.DatabaseFixture;

namespace GALMEZA.TestExecutive.Tests;

[Collection(DatabaseCollection.Name)]
public class UserTests
{
    /// <summary>
    /// Minimal ITEUser implementation that feeds the interface-based overloads CreateUser and
    /// UpdateUserData.
    /// </summary>
    private class Account : ITEUser
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public WorkerUserLevel AccessLevel { get; set; }
        public string Password { get; set; }
    }

    [Fact]
    public void CreateUsers_GetUsersListsThemWithUniqueNames()
    {
        string name = Unique("user");
        using (var db = new TEDatabaseService())
        {
            db.CreateUser(name, "secret", WorkerUserLevel.Admin);
            // Reusing a name gives the new user a numeric suffix, here name 1, then name 2 for the
            // next duplicate.
            TEUser twin = db.CreateUser(name, "other", WorkerUserLevel.Operator);
            TEUser copy = db.CreateUser(new Account { Name = name, Password = "p", AccessLevel = WorkerUserLevel.SuperUser });
            db.CreateIUser(new TEUser(Unique("iuser"), "p", WorkerUserLevel.Operator));
            db.SaveChanges();
            Assert.Equal(($"{name} 1", $"{name} 2"), (twin.Name, copy.Name));
        }

        using var reader = new TEDatabaseService();
        List<ITEUser> users = reader.GetUsers();
        Assert.Equal(3, users.Count(u => u.Name.StartsWith(name)));
        // The first account keeps its own level and password despite the later duplicates.
        Assert.Equal((WorkerUserLevel.Admin, "secret"), users.Where(u => u.Name == name).Select(u => (u.AccessLevel, u.Password)).Single());
        // A blank name or an empty password is rejected with ArgumentException, and a null user
        // with ArgumentNullException.
        Assert.Throws<ArgumentException>(() => reader.CreateUser(" ", "p", WorkerUserLevel.Admin));
        Assert.Throws<ArgumentException>(() => reader.CreateUser("name", "", WorkerUserLevel.Admin));
        Assert.Throws<ArgumentNullException>(() => reader.CreateUser(null));
    }

    [Fact]
    public void UpdateAndRemoveUsers_ChangeTheStoredAccounts()
    {
        int updatedId, removedId, removedById, removedByInterfaceId;
        using (var db = new TEDatabaseService())
        {
            TEUser[] users = [.. Enumerable.Range(0, 4).Select(_ => db.CreateUser(Unique("user"), "p", WorkerUserLevel.Operator))];
            db.SaveChanges();
            (updatedId, removedId, removedById, removedByInterfaceId) = (users[0].Id, users[1].Id, users[2].Id, users[3].Id);

            // UpdateUserData finds the stored account by Id and overwrites its name, password and
            // level.
            db.UpdateUserData(new Account { Id = updatedId, Name = "renamed " + updatedId, Password = "new", AccessLevel = WorkerUserLevel.Admin });
            db.RemoveUser(users[1]);
            db.RemoveUser(removedById);
            db.RemoveIUser(removedByInterfaceId);
            db.SaveChanges();
            // An unknown id throws InvalidOperationException on update, while RemoveUser with an
            // unknown id throws ArgumentNullException.
            Assert.Throws<InvalidOperationException>(() => db.UpdateUserData(new Account { Id = -42 }));
            Assert.Throws<ArgumentNullException>(() => db.RemoveUser(-42));
        }

        using var reader = new TEDatabaseService();
        TEUser updated = reader.Users.Find(updatedId);
        Assert.Equal(("renamed " + updatedId, "new", WorkerUserLevel.Admin), (updated.Name, updated.Password, updated.AccessLevel));
        // All three removal paths, by entity, by id and through the interface, delete the stored
        // rows.
        Assert.Empty(reader.Users.Where(u => u.Id == removedId || u.Id == removedById || u.Id == removedByInterfaceId));
    }
}
