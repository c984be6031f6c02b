using GALMEZA.Databases.Models;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Services;
using Microsoft.EntityFrameworkCore;
using MySql.EntityFrameworkCore.Extensions;

namespace GALMEZA.TestExecutive.Tests;

/// <summary>
/// The tests on the database run one at a time against the stand-in's test-exec database, which
/// the fixture empties and migrates once.
/// </summary>
[CollectionDefinition(Name)]
public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
{
    public const string Name = "Database";
}

public class DatabaseFixture
{
    public DatabaseFixture()
    {
        DropDatabase();
        TEDatabaseService.ApplyPendingMigrations();
    }

    public static string ConnectionString => CustomDbContextBase.GetConnectionString(TestExecDbContext.ConnSettingNameStr);

    public static void DropDatabase()
    {
        using var context = new TestExecDbContext(new DbContextOptionsBuilder<TestExecDbContext>().UseMySQL(ConnectionString).Options);
        context.Database.EnsureDeleted();
    }

    /// <summary>A name that no other test uses.</summary>
    public static string Unique(string name) => $"{name} {Guid.NewGuid().ToString("N")[..8]}";
}
