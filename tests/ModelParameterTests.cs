/*
 * Tests for the model-parameter table, a data table holding one row per script keyed by the
 * script's name, and for ModelParameterService, which keeps that table present and passes script
 * changes on to registered managers. ModelTable ensures a Double column "Voltage" exists and saves
 * it, so rows added in any test carry a Voltage cell for the Voltage helper to read. Row names
 * come from Unique, so tests sharing the database do not meet each other's rows.
 */
using GALMEZA.CommonModels;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Handlers;
using GALMEZA.TestExecutive.DB.Services;
using static GALMEZA.TestExecutive.Tests.DatabaseFixture;
using DataTable = GALMEZA.TestExecutive.DB.DataTable;

namespace GALMEZA.TestExecutive.Tests;

[Collection(DatabaseCollection.Name)]
public class ModelParameterTests
{
    /// <summary>The model-parameter table, with a Double "Voltage" column.</summary>
    private static DataTable ModelTable(TEDatabaseService db)
    {
        DataTable table = db.GetModelParameterTable();
        db.LoadColumnData(table);
        // GetColumn returns null when the column is missing; the new column is saved at once so
        // later contexts see it.
        if (table.GetColumn("Voltage") == null)
        {
            db.CreateColumn("Voltage", DataType.Double, table);
            db.SaveChanges();
        }

        return table;
    }

    private static string Voltage(DtRowData row) => row.DataValues.Single(d => d.ColumnName == "Voltage").Value;

    [Fact]
    public void AddAndGetModelParametersScriptRow_KeepOneRowPerScriptName()
    {
        string name = Unique("Model"), missing = Unique("Missing");
        using var db = new TEDatabaseService();
        DataTable table = ModelTable(db);

        Assert.True(table.IsModelParameter);
        // CreateModelParameterTable hands back the existing table instead of making a second one.
        Assert.Same(table, db.CreateModelParameterTable());
        Assert.Null(db.GetModelParametersScriptRow(name));
        DtRowData added = db.AddModelParametersScriptRow(name);
        DtRowData again = db.AddModelParametersScriptRow(name);
        DtRowData created = db.GetModelParametersScriptRow(missing, createWhenMissing: true);
        db.SaveChanges();

        // Adding a name that already has a row returns that row again rather than a duplicate, and
        // a new Double cell starts at "0".
        Assert.Same(added.GetKey(), again.GetKey());
        Assert.Equal((name, "0"), (added.Key, Voltage(added)));
        Assert.Equal(missing, created.Key);
        Assert.Same(added.GetKey(), db.GetModelParametersScriptRow(name).GetKey());
        Assert.Throws<ArgumentException>(() => db.AddModelParametersScriptRow(" "));
    }

    [Fact]
    public void UpdateModelParametersScriptRowName_OldRowTakesTheNameAndARowHoldingItGoes()
    {
        string oldName = Unique("Old"), newName = Unique("New"), fresh = Unique("Fresh");
        using (var db = new TEDatabaseService())
        {
            ModelTable(db);
            db.AddModelParametersScriptRow(oldName).DataValues.Single(d => d.ColumnName == "Voltage").Value = "1.5";
            db.AddModelParametersScriptRow(newName).DataValues.Single(d => d.ColumnName == "Voltage").Value = "2.5";
            db.SaveChanges();

            // The first argument is the new name, the second the old: the old row (1.5) takes
            // newName and the row already named newName (2.5) is removed, so exactly one cell
            // holds newName afterward.
            db.UpdateModelParametersScriptRowName(newName, oldName);
            // With no row under the old name, a row is created under the new name instead.
            db.UpdateModelParametersScriptRowName(fresh, Unique("Nothing"));
            db.SaveChanges();
        }

        using var reader = new TEDatabaseService();
        Assert.Null(reader.GetModelParametersScriptRow(oldName));
        Assert.Equal("1.5", Voltage(reader.GetModelParametersScriptRow(newName)));
        Assert.Equal(1, reader.DataValues.Count(d => d.Value == newName));
        Assert.NotNull(reader.GetModelParametersScriptRow(fresh));
    }

    [Fact]
    public void RemoveModelParametersScriptRow_DeletesTheRowWithItsCells()
    {
        string name = Unique("Removed");
        int keyId;
        using (var db = new TEDatabaseService())
        {
            ModelTable(db);
            keyId = db.AddModelParametersScriptRow(name).GetKey().Id;
            db.SaveChanges();
            // Removing deletes the key cell and every cell whose KeyId points at it; removing a
            // name with no row does nothing.
            db.RemoveModelParametersScriptRow(name);
            db.RemoveModelParametersScriptRow(Unique("Nothing"));
            db.SaveChanges();
        }

        using var reader = new TEDatabaseService();
        Assert.Null(reader.GetModelParametersScriptRow(name));
        Assert.Empty(reader.DataValues.Where(d => d.Id == keyId || d.KeyId == keyId));
    }

    [Fact]
    public void LoadModelParameterwRow_LoadsThatRowOnly()
    {
        string name = Unique("Single");
        using (var db = new TEDatabaseService())
        {
            ModelTable(db);
            db.AddModelParametersScriptRow(name);
            db.AddModelParametersScriptRow(Unique("Other"));
            db.SaveChanges();
        }

        using var reader = new TEDatabaseService();
        // Only the requested row is loaded, so the key column holds a single value even though
        // another row was saved.
        DataTable table = reader.LoadModelParameterwRow(name);

        Data key = Assert.Single(table.KeyColumn.DataValues);
        Assert.Equal(name, key.Value);
        Assert.Equal("Voltage", Assert.Single(key.RowValues).ColumnName);
        using var other = new TEDatabaseService();
        // An unknown name throws rather than returning an empty table.
        Assert.Throws<InvalidOperationException>(() => other.LoadModelParameterwRow(Unique("Nothing")));
    }

    [Fact]
    public async Task ModelParameterService_MakesTheMissingTableAndTellsEachHandlerOnceEvenWhenOneFails()
    {
        using (var db = new TEDatabaseService())
        {
            db.CreateDataTable(Unique("Kept"));
            // With the model-parameter table deleted, the check below shows that constructing
            // ModelParameterService creates it again.
            db.DeleteDataTable(db.GetModelParameterTable());
            db.SaveChanges();
        }

        var service = new ModelParameterService();

        using (var db = new TEDatabaseService())
        {
            Assert.NotNull(db.GetModelParameterTable());
        }
        // Trace of the count: manager adds 1 and second adds 10 per notification, and the repeated
        // AddHandler(manager) is ignored, so AddScript, Rename and Delete give 33; after second is
        // removed, Delete of a null script adds nothing and AddScript adds 1, giving 34.
        int refreshes = 0;
        var manager = new ModelParameterManager(null, null, null, () => refreshes++);
        var second = new ModelParameterManager(null, null, null, () => refreshes += 10);
        service.AddHandler(manager);
        service.AddHandler(manager);
        service.AddHandler(second);
        var script = new Script("Script");
        await service.AddScript(script);
        await service.Rename(script, "Old name");
        await service.Delete([script]);
        service.RemoveHandler(second);
        await service.Delete([null]);
        await service.AddScript(script);

        Assert.Equal(34, refreshes);
        Assert.Same(manager, Assert.Single(service.ModelParameterManagers));

        // With a throwing handler registered ahead of manager, each of the three calls raises
        // AggregateException yet manager is still refreshed every time, taking the count from 34
        // to 37.
        service.RemoveHandler(manager);
        service.AddHandler(new ModelParameterManager(null, null, null, () => throw new InvalidOperationException("Refresh failed")));
        service.AddHandler(manager);
        await Assert.ThrowsAsync<AggregateException>(() => service.AddScript(script));
        await Assert.ThrowsAsync<AggregateException>(() => service.Rename(script, "Old name"));
        await Assert.ThrowsAsync<AggregateException>(() => service.Delete([script]));
        Assert.Equal(37, refreshes);
        await Assert.ThrowsAsync<ArgumentNullException>(() => service.AddScript(null));
        await Assert.ThrowsAsync<ArgumentException>(() => service.Rename(script, ""));
    }
}
