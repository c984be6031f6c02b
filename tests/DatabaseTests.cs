/*
 * Checks how TEDatabaseService is set up and opened against the test database. It covers migrating
 * an empty database, migrating through a given connection string, creating a service from options
 * and through the design-time factory, and lazy loading with and without proxies. It also checks
 * that saving a new entity graph swaps temporary ids for database keys while keeping references
 * intact. The tests that drop the database migrate it again before they end, so the other tests in
 * the collection still find the schema.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Parameter;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using MySql.EntityFrameworkCore.Extensions;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using static GALMEZA.TestExecutive.Tests.DatabaseFixture;

namespace GALMEZA.TestExecutive.Tests;

[Collection(DatabaseCollection.Name)]
public class DatabaseTests
{
    [Fact]
    public void ApplyPendingMigrations_EmptyDatabase_LeavesNoPendingMigrationAndAModelParameterTable()
    {
        DropDatabase();
        int pendingBefore = TEDatabaseService.GetPendingMigrationsCount();

        TEDatabaseService.ApplyPendingMigrations();

        // Nine migrations are pending on an empty database; the count grows with each added
        // migration.
        Assert.Equal(9, pendingBefore);
        Assert.Equal(0, TEDatabaseService.GetPendingMigrationsCount());
        using var db = new TEDatabaseService();
        DataTable modelParameters = db.GetModelParameterTable();
        Assert.Equal(TEDatabaseService.ModelParamTableName, modelParameters.Name);
    }

    [Fact]
    public void ApplyPendingMigrationsCustomConnection_MigratesThroughTheGivenConnectionAndRefusesAnEmptyOne()
    {
        var log = new LogSink();
        // Points the global Serilog logger at LogSink, so errors the service logs can be
        // inspected.
        Log.Logger = new LoggerConfiguration().WriteTo.Sink(log).CreateLogger();
        DropDatabase();

        TEDatabaseService.ApplyPendingMigrationsCustomConnection(ConnectionString);
        TEDatabaseService.ApplyPendingMigrationsCustomConnection(string.Empty);

        Assert.Equal(0, TEDatabaseService.GetPendingMigrationsCount());
        // The empty connection string does not throw; it is logged once as an error carrying
        // ArgumentOutOfRangeException.
        Assert.IsType<ArgumentOutOfRangeException>(Assert.Single(log.Events, e => e.Level == LogEventLevel.Error).Exception);
    }

    [Fact]
    public void SaveChanges_NewEntityGraph_GetsDatabaseKeysWithReferencesIntact()
    {
        using var db = new TEDatabaseService();
        DataTable table = db.CreateDataTable(Unique("Table"));
        db.CreateColumn("Value", DataType.Signed, table);
        DtRowData row = db.CreateNewRowData(table);
        Method method = db.CreateMethod(Unique("Method"));
        MethodParameter parameter = db.CreateMethodParameter(new ParameterBase { Name = "Limit", DataType = DataType.Signed }, method);
        Script script = db.CreateScript(Unique("Script"), false);
        Step step = db.CreateStep("Measure", script, parent: script.GetRootStep(), method: method);
        step.CreateParameterValues();
        step.ParameterValues[0].SetDataRelation(row.GetKey());
        // Before saving, new entities have negative ids. After saving, all ids must be positive
        // and every foreign key must match its parent's new id.
        Assert.True(table.Id < 0 && step.Id < 0 && parameter.Id < 0);

        db.SaveChanges();

        Data key = row.GetKey();
        Data cell = row.DataValues.Last();
        ParameterValue value = step.ParameterValues[0];
        Assert.All(new[] { table.Id, key.Id, cell.Id, method.Id, parameter.Id, script.Id, step.Id }, id => Assert.True(id > 0));
        Assert.Equal(table.Id, cell.Column.DataTableId);
        Assert.Equal(key.Id, cell.KeyId);
        Assert.Equal(script.Id, step.ScriptId);
        Assert.Equal(script.GetRootStep().Id, step.StepIdParent);
        Assert.Equal((step.Id, parameter.Id, key.Id), (value.StepId, value.MethodParameterId, value.DataId));
    }

    [Fact]
    public void GetLazyLoadedDatabase_LoadsNavigationsOnFirstAccessOnlyWithProxies()
    {
        int scriptId;
        using (var db = new TEDatabaseService())
        {
            Script script = db.CreateScript(Unique("Lazy"), true);
            db.SaveChanges();
            scriptId = script.Id;
        }

        using (var lazy = TEDatabaseService.GetLazyLoadedDatabase(enableProxy: true))
        {
            Script script = lazy.Scripts.Single(s => s.Id == scriptId);
            // Touching the proxies' navigations loads them: three steps, two of them under the
            // root.
            Assert.Equal(3, script.Steps.Count);
            Assert.Equal(2, script.GetRootStep().Children.Count);
            // The lazy-loaded service also turns off automatic change detection.
            Assert.False(lazy.ChangeTracker.AutoDetectChangesEnabled);
        }

        using (var plain = TEDatabaseService.GetLazyLoadedDatabase(enableProxy: false))
        {
            // Without proxies, nothing is loaded on access, so Steps stays empty.
            Assert.Empty(plain.Scripts.Single(s => s.Id == scriptId).Steps);
        }
    }

    [Fact]
    public void CreateWithOptions_OpensTheGivenDatabaseAndRefusesNoOptions()
    {
        var options = new DbContextOptionsBuilder().UseMySQL(ConnectionString).Options;

        using var db = TEDatabaseService.CreateWithOptions(options);

        Assert.NotNull(db.GetModelParameterTable());
        Assert.Throws<ArgumentNullException>(() => TEDatabaseService.CreateWithOptions(null));
    }

    [Fact]
    public void DesignTimeFactory_BuildsAContextFromTheConnectionArgumentAndRefusesNone()
    {
        // The factory is looked up by name and created with nonPublic: true, so a non-public
        // constructor is allowed.
        var factory = (IDesignTimeDbContextFactory<TestExecDbContext>)Activator.CreateInstance(
            typeof(TestExecDbContext).Assembly.GetType("GALMEZA.TestExecutive.DB.Services.DesignTimeTestExecDbContext"), nonPublic: true);

        using TestExecDbContext context = factory.CreateDbContext([ConnectionString]);

        Assert.Empty(context.Database.GetPendingMigrations());
        // No arguments means no connection string, which gives ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => factory.CreateDbContext([]));
    }

    [Fact]
    public void CreateDataTable_EmptyName_IsRefused()
    {
        using var db = new TEDatabaseService();

        // A blank name is refused rather than made unique.
        Assert.Throws<ArgumentException>(() => db.CreateDataTable(" "));
    }

    /// <summary>
    /// Keeps every event in memory for the assertions.
    /// </summary>
    private class LogSink : ILogEventSink
    {
        public List<LogEvent> Events { get; } = [];

        public void Emit(LogEvent logEvent) => Events.Add(logEvent);
    }
}
