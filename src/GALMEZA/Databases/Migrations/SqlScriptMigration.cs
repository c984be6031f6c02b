using Microsoft.EntityFrameworkCore.Migrations;

namespace GALMEZA.Databases.Migrations;

/// <summary>
/// A migration whose upgrade is one SQL script.
/// </summary>
public abstract class SqlScriptMigration : Migration
{
    /// <summary>The SQL that the upgrade runs, as one command.</summary>
    public abstract string SqlContent { get; }

    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.Sql(SqlContent);
    }
}
