/*
 * Exercises the data-table model through TEDatabaseService against the shared test database:
 * creating tables, columns and rows, loading them in parts, duplicating, deleting, and converting
 * cell values. Tests that need stored data call SaveTable, which saves through its own service and
 * returns only the id. They then read the table back through fresh service instances, so the
 * assertions see what the database holds and not what one context happens to track. Names come
 * from Unique, so tests sharing the database never collide. The tests on search, conversion, key
 * naming and ModelUtilities build Column and Data objects directly and open no service.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Editor;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.CommonModels.Parameter;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Extensions;
using GALMEZA.TestExecutive.DB.Services;
using GALMEZA.TestExecutive.DB.Utilities;
using static GALMEZA.TestExecutive.Tests.DatabaseFixture;
using DataTable = GALMEZA.TestExecutive.DB.DataTable;

namespace GALMEZA.TestExecutive.Tests;

/// <summary>
/// Joins the database collection, so these tests run one at a time with DatabaseTests and share the
/// fixture that empties and migrates the database once.
/// </summary>
[Collection(DatabaseCollection.Name)]
public class DataTableTests
{
    /// <summary>
    /// Smallest cell CreateNewRowData accepts: the name of the column it belongs to and the value
    /// as text.
    /// </summary>
    private record Cell(string ColumnName, string Value) : IDataTableCell;

    /// <summary>A saved table with a Signed "Value" column and the rows Low (1) and High (2).</summary>
    private static int SaveTable(string name)
    {
        // The service is disposed on return, so its tracked entities are gone and callers must
        // load the table again by id.
        using var db = new TEDatabaseService();
        DataTable table = db.CreateDataTable(name);
        db.CreateColumn("Value", DataType.Signed, table);
        db.CreateNewRowData(table, "Low", [new Cell("Value", "1")]);
        db.CreateNewRowData(table, "High", [new Cell("Value", "2")]);
        // Saving before reading table.Id is what gives the table its database id; unsaved entities
        // have negative ids, as DatabaseTests shows.
        db.SaveChanges();
        return table.Id;
    }

    [Fact]
    public void CreateDataTable_GivesAUniqueNameAndAKeyColumn()
    {
        string name = Unique("Table");
        using var db = new TEDatabaseService();

        DataTable first = db.CreateDataTable(name);
        // A second table with the same name is expected to get the suffix " 1", so table names are
        // unique.
        DataTable second = db.CreateDataTable(name);
        db.SaveChanges();

        Assert.Equal($"{name} 1", second.Name);
        // A new table starts with exactly one column, the key column named Key of type Key, and a
        // second key column is refused.
        Column key = Assert.Single(first.Columns);
        Assert.Same(key, first.KeyColumn);
        Assert.Equal(("Key", DataType.Key), (key.Name, key.DataType));
        Assert.Throws<InvalidOperationException>(() => db.CreateKeyColumn(first));
    }

    [Fact]
    public async Task LoadTable_ByIdRefAndAsync_BringsColumnsInOrderWithTheirCells()
    {
        int id = SaveTable(Unique("Load"));

        using var db = new TEDatabaseService();
        // Loading by id is expected to give the columns in order, key first, with their cells.
        DataTable byId = db.LoadTable(id);
        Assert.Equal(["Key", "Value"], byId.Columns.Select(c => c.Name));
        Assert.Equal(["1", "2"], byId.GetColumn("Value").DataValues.Select(d => d.Value));

        using var other = new TEDatabaseService();
        // A fresh service per overload keeps entities tracked by one load from filling in the next
        // one's navigations.
        DataTable byRef = other.DataTables.Find(id);
        other.LoadTable(ref byRef, loadPPValues: true);
        // Four cells: the two key cells and the two Value cells of Low and High.
        Assert.Equal(4, byRef.Data.Count);

        using var third = new TEDatabaseService();
        DataTable loaded = third.DataTables.Find(id);
        await third.LoadTableAsync(loaded);
        Assert.Equal(["Low", "High"], loaded.KeyColumn.DataValues.Select(d => d.Value));
        // An id that matches no table throws rather than returning null.
        Assert.Throws<InvalidOperationException>(() => third.LoadTable(-99));
    }

    [Fact]
    public void LoadDataValuesColumnDataAndRowValues_FillTheCollectionsTheyName()
    {
        int id = SaveTable(Unique("Parts"));
        using var db = new TEDatabaseService();
        DataTable table = db.DataTables.Find(id);

        // LoadDataValues fills table.Data with all four cells of both columns.
        db.LoadDataValues(table);
        Assert.Equal(4, table.Data.Count);

        db.LoadColumnData(table);
        Data low = TEDatabaseService.GetKeyData(table, "Low");
        // After the column data is loaded, the Low key cell is found and LoadRowValues gives it
        // the single non-key cell of its row, 1.
        db.LoadRowValues(low);
        Assert.Equal("1", Assert.Single(low.RowValues).Value);

        Column value = table.GetColumn("Value");
        db.LoadColumnData(value);
        db.LoadKeysRowValues(table);
        // Generate is expected to accept either an entry from GetDataKeys or a key cell, and
        // GetKey returns the very same cell.
        Assert.Equal(["Low", "High"], table.GetDataKeys().Select(k => DtRowData.Generate(table, k).Key));
        Assert.Same(low, DtRowData.Generate(table, low).GetKey());
    }

    [Fact]
    public void DuplicateDataTable_CopiesColumnsAndOptionallyTheRows()
    {
        int id = SaveTable(Unique("Source"));
        using var db = new TEDatabaseService();
        DataTable source = db.DataTables.Find(id);

        // Three copies: one with rows, one with columns only, and one from the overload without a
        // name.
        DataTable full = db.DuplicateDataTable(Unique("Full"), source);
        DataTable structure = db.DuplicateDataTable(Unique("Structure"), source, structureOnly: true);
        DataTable empty = db.DuplicateDataTable(source);
        db.SaveChanges();

        using var reader = new TEDatabaseService();
        // Read back through another service, so the assertions see stored rows rather than the
        // tracked copies.
        DataTable copy = reader.LoadTable(full.Id);
        reader.LoadKeysRowValues(copy);
        Assert.Equal(["Low", "High"], copy.KeyColumn.DataValues.Select(d => d.Value));
        Assert.Equal("2", Assert.Single(TEDatabaseService.GetKeyData(copy, "High").RowValues).Value);
        Assert.Equal(["Key", "Value"], reader.LoadTable(structure.Id).Columns.Select(c => c.Name));
        Assert.Empty(reader.LoadTable(structure.Id).Data);
        // The unnamed overload takes the source's name with the suffix " 1" and is expected to
        // hold only a key column.
        Assert.Equal($"{source.Name} 1", empty.Name);
        Assert.Single(empty.Columns);
    }

    [Fact]
    public void DeleteDataTable_ParameterValuesOnItsRowsFallBackToTheDefault()
    {
        int tableId = SaveTable(Unique("Deleted"));
        int stepId;
        using (var db = new TEDatabaseService())
        {
            DataTable table = db.LoadTable(tableId);
            Method method = db.CreateMethod(Unique("Method"));
            // The default 5 is the value the step's parameter must fall back to once its linked
            // row is gone.
            db.CreateMethodParameter(new ParameterBase { Name = "Limit", DataType = DataType.Signed, DefaultValue = "5" }, method);
            Script script = db.CreateScript(Unique("Script"), false);
            Step step = db.CreateStep("Step", script, parent: script.GetRootStep(), method: method);
            step.CreateParameterValues();
            // Links the step's only parameter value to the High key cell of the table deleted
            // below.
            step.ParameterValues[0].SetDataRelation(TEDatabaseService.GetKeyData(table, "High"));
            db.SaveChanges();
            stepId = step.Id;
        }

        using (var db = new TEDatabaseService())
        {
            // Deleting in a service of its own means nothing tracked at creation takes part.
            db.DeleteDataTable(tableId);
            db.SaveChanges();
        }

        using var reader = new TEDatabaseService();
        ParameterValue value = reader.ParameterValues.Single(pv => pv.StepId == stepId);
        // The link is cleared and the default applies, DataId null and Value 5, while the table
        // and every one of its cells are gone.
        Assert.Equal((null, "5"), (value.DataId, value.Value));
        Assert.Null(reader.DataTables.Find(tableId));
        Assert.Empty(reader.DataValues.Where(d => d.DataTableId == tableId));
    }

    [Fact]
    public void CreateColumn_LastOrAtAPosition_GivesEveryRowACell()
    {
        using var db = new TEDatabaseService();
        DataTable table = db.CreateDataTable(Unique("Columns"));
        // The rows exist before these columns are added, so each CreateColumn call must give both
        // rows a cell.
        db.CreateNewRowData(table, "A");
        db.CreateNewRowData(table, "B");

        Column flag = db.CreateColumn("Flag", DataType.Bool, table);
        // The trailing 1 places Note at position 1, and the conditions give each row the value
        // n/a.
        Column note = db.CreateColumn("Note", DataType.String, table, new ColumnCreationConditions(true, "n/a"), null, 1);
        db.SaveChanges();

        Assert.Equal(["Key", "Note", "Flag"], table.Columns.Select(c => c.Name));
        Assert.Equal((1, 1), (note.Position, flag.Position));
        // Bool cells default to False, and every new cell is tied to its row's key.
        Assert.Equal(["False", "False"], flag.DataValues.Select(d => d.Value));
        Assert.Equal(["n/a", "n/a"], note.DataValues.Select(d => d.Value));
        Assert.All(flag.DataValues, d => Assert.NotNull(d.Key));
    }

    [Fact]
    public void CreateColumn_TableWithoutKeyColumn_Throws()
    {
        using var db = new TEDatabaseService();
        // Built directly, this table has no key column.
        var table = new DataTable(Unique("No key"));

        // A null table gives ArgumentNullException, and a table without a key column gives
        // InvalidOperationException for both columns and rows.
        Assert.Throws<ArgumentNullException>(() => db.CreateColumn("Value", DataType.Signed, null));
        Assert.Throws<InvalidOperationException>(() => db.CreateColumn("Value", DataType.Signed, table));
        Assert.Throws<InvalidOperationException>(() => db.CreateNewRowData(table));
    }

    [Fact]
    public void DeleteColumn_ByIdOrEntity_RemovesItWithItsCells()
    {
        int id = SaveTable(Unique("Drop"));
        using (var db = new TEDatabaseService())
        {
            DataTable table = db.LoadTable(id);
            Column extra = db.CreateColumn("Extra", DataType.String, table);
            // Extra is saved first, so both overloads of DeleteColumn act on stored columns.
            db.SaveChanges();
            db.DeleteColumn(table.GetColumn("Value").Id);
            db.DeleteColumn(extra);
            // A null column must not throw.
            db.DeleteColumn(null);
            db.SaveChanges();
        }

        using var reader = new TEDatabaseService();
        DataTable reloaded = reader.LoadTable(id);
        Assert.Equal("Key", Assert.Single(reloaded.Columns).Name);
        // Two cells remain: the keys Low and High.
        Assert.Equal(2, reader.DataValues.Count(d => d.DataTableId == id));
    }

    [Fact]
    public void UpdateColumnsAndGetModifiedColumns_RenameAndRetypeWithOrWithoutConversion()
    {
        using var db = new TEDatabaseService();
        DataTable table = db.CreateDataTable(Unique("Update"));
        Column number = db.CreateColumn("Number", DataType.String, table);
        Column text = db.CreateColumn("Text", DataType.String, table);
        db.CreateNewRowData(table, "A", [new Cell("Number", "12"), new Cell("Text", "abc")]);
        db.CreateNewRowData(table, "B", [new Cell("Number", "x"), new Cell("Text", "def")]);
        // Clones are edited, so the table's own columns keep their name and type until
        // UpdateColumns applies the change.
        List<Column> edited = [(Column)number.Clone(), (Column)text.Clone()];
        edited[0].DataType = DataType.Signed;
        (edited[1].Name, edited[1].DataType) = ("Renamed", DataType.Bool);

        // Only the two edited clones are reported; the copy of the key column renamed to K is not
        // among them.
        Assert.Equal(edited, DataTable.GetModifiedColumns(table.Columns, [.. edited, new Column(table.KeyColumn) { Name = "K" }]));
        // With conversion, 12 stays 12 and x becomes 0. Without conversion, Text's values are
        // replaced by the Bool default, False.
        table.UpdateColumns([edited[0]], attemptDataConversion: true);
        table.UpdateColumns([edited[1]], attemptDataConversion: false);

        Assert.Equal(["12", "0"], number.DataValues.Select(d => d.Value));
        Assert.Equal("Renamed", text.Name);
        Assert.Equal(["False", "False"], text.DataValues.Select(d => d.Value));
        // A copy that matches its column yields nothing.
        Assert.Empty(DataTable.GetModifiedColumns(table.Columns, [new Column(number)]));
        Assert.Throws<ArgumentNullException>(() => table.UpdateColumns(null, true));
    }

    [Fact]
    public void SearchDataValues_MatchWholeValuesOrCommaSeparatedParts()
    {
        var column = new Column("Codes", DataType.String, 1, 1);
        column.DataValues = [new Data { Value = "A, B,,C" }, new Data { Value = "B" }, new Data { Value = " B" }, new Data { Value = null }];

        // As whole values, only the cell B matches B, and C matches nothing. With the comma
        // option, the first cell also matches through its part " B", while the cell " B" and the
        // null value do not.
        Assert.Same(column.DataValues[1], column.SearchDataValue("B"));
        Assert.Null(column.SearchDataValue("C"));
        Assert.Equal([column.DataValues[0], column.DataValues[1]], column.SearchDataValues("B", considerCommaSeparator: true));
        Assert.Equal([column.DataValues[1]], column.SearchDataValues("B", considerCommaSeparator: false));
    }

    [Fact]
    public void AddColumns_FillsTheNewSystemColumnRowByRowWithEditorItems()
    {
        int id = SaveTable(Unique("System"));
        using var db = new TEDatabaseService();
        DataTable table = db.LoadTable(id);
        var system = new System.Data.DataTable();
        // The System.Data table starts with the key column and one row per key, and AddColumns
        // fills in the rest.
        system.Columns.Add(table.KeyColumn.ToSystemDataColumn());
        foreach (object key in table.KeyColumn.DataValues.ToSystemDataTableObjectCol())
        {
            system.Rows.Add(key);
        }

        // Value is added as an EditorSignedItem column, and each row gets its cell's value, so 1
        // and 2 land on Low and High.
        db.AddColumns(system, table, [table.GetColumn("Value")]);

        Assert.Equal(typeof(EditorSignedItem), system.Columns["Value"].DataType);
        Assert.Equal(["1", "2"], system.Rows.Cast<System.Data.DataRow>().Select(r => r["Value"].ToString()));
        // An empty cell list converts to an empty list.
        Assert.Empty(Array.Empty<Data>().ToSystemDataTableObjectCol());
    }

    [Fact]
    public void AddColumns_RowWithoutACellInTheColumn_Throws()
    {
        int id = SaveTable(Unique("Missing cell"));
        using var db = new TEDatabaseService();
        DataTable table = db.LoadTable(id);
        // With ColumnCreationConditions(false) the rows get no cell in Bare, so AddColumns meets a
        // row without a cell and throws.
        Column bare = db.CreateColumn("Bare", DataType.String, table, new ColumnCreationConditions(false));
        db.SaveChanges();
        var system = new System.Data.DataTable();
        system.Columns.Add(table.KeyColumn.ToSystemDataColumn());
        system.Rows.Add(table.KeyColumn.DataValues[0].ToSystemDataTableObject());

        Assert.Throws<InvalidOperationException>(() => db.AddColumns(system, table, [bare]));
        Assert.Throws<ArgumentNullException>(() => db.AddColumns(null, table, [bare]));
    }

    [Fact]
    public void CreateNewRowData_KeepsKeysUniqueAndTakesTheLastExplicitValue()
    {
        using var db = new TEDatabaseService();
        DataTable table = db.CreateDataTable(Unique("Rows"));
        db.CreateColumn("Value", DataType.Signed, table);
        db.CreateColumn("Name", DataType.String, table);

        // A null key gives the default Key, and when a column is given twice, the last value, 7,
        // wins.
        DtRowData first = db.CreateNewRowData(table, null, [new Cell("Value", "1"), new Cell("Value", "7")]);
        DtRowData second = db.CreateNewRowData(table);
        DtRowData named = db.CreateNewRowData(table, "Row");
        DtRowData repeated = db.CreateNewRowData(table, "Row");
        db.SaveChanges();

        Assert.Equal(["Key", "Key 1", "Row", "Row 1"], new[] { first, second, named, repeated }.Select(r => r.Key));
        // Cells in column order: key, Value, then Name. An unset Signed cell is 0 and an unset
        // String cell is empty.
        Assert.Equal(["Key", "7", ""], first.DataValues.Select(d => d.Value));
        Assert.Equal(["Key 1", "0", ""], second.DataValues.Select(d => d.Value));
        Assert.True(TEDatabaseService.HasKeyData(table, "Row 1"));
        Assert.False(TEDatabaseService.HasKeyData(table, "Row 2"));
        Assert.Same(named.GetKey(), TEDatabaseService.GetKeyData(table, "Row"));
        Assert.Null(TEDatabaseService.GetKeyData(table, "Nothing"));
        // A blank key is refused with ArgumentException here but with InvalidOperationException by
        // GetUniqueKeyValue.
        Assert.Throws<ArgumentException>(() => TEDatabaseService.HasKeyData(table, " "));
        // With these four rows, the expected free default is Key 5, and the base Row gives Row1
        // with no space.
        Assert.Equal("Key 5", TEDatabaseService.GetUniqueKeyValue(table.KeyColumn));
        Assert.Equal("Row1", TEDatabaseService.GetUniqueKeyValue(table.KeyColumn, "Row"));
        Assert.Throws<InvalidOperationException>(() => TEDatabaseService.GetUniqueKeyValue(table.KeyColumn, " "));
    }

    [Fact]
    public void CreateKeyDataAndCreateData_AddCellsToTheTable()
    {
        using var db = new TEDatabaseService();
        DataTable table = db.CreateDataTable(Unique("Cells"));
        Column value = db.CreateColumn("Value", DataType.Double, table);

        Data key = db.CreateKeyData(table, table.KeyColumn, "K");
        // The double 1.5 is stored as the text 1.5, and ToObject reads it back as a double because
        // the column is Double.
        Data cell = db.CreateData(table, value, key, 1.5);
        db.SaveChanges();

        Assert.Equal((key.Id, "1.5"), (cell.KeyId, cell.Value));
        // KeyValue gives the linked key's text, and a clone keeps it.
        Assert.Equal(("K", "1.5"), (cell.KeyValue, ((Data)cell.Clone()).KeyValue));
        Assert.Equal(1.5, cell.ToObject());
        // Two stored cells: the key K and its value.
        Assert.Equal(2, db.DataValues.Count(d => d.DataTableId == table.Id));
    }

    [Fact]
    public async Task HasKey_LooksUpStoredKeysOfTheFirstColumn()
    {
        int id = SaveTable(Unique("Has key"));
        using var db = new TEDatabaseService();
        DataTable table = db.DataTables.Find(id);
        // Only the columns are loaded, not the cells; HasKey is given db so it can look the keys
        // up.
        db.Entry(table).Collection(t => t.Columns).Load();

        Assert.True(table.HasKey(db, "High"));
        // Key matching is case-sensitive.
        Assert.False(table.HasKey(db, "high"));
        Assert.True(await table.HasKeyAsync(db, "Low"));
        // A table with no columns matches no key.
        Assert.False(new DataTable("Empty").HasKey(db, "Low"));
    }

    [Fact]
    public void ToObjectAndConvertTo_ReadCellsByColumnTypeAndFallBackToTheDefault()
    {
        // Detached cell whose column alone sets how the text is read.
        Data Cell(DataType type, string value) => new() { Value = value, Column = new Column("C", type, 1, 1) };

        Assert.Equal(-3, Cell(DataType.Signed, "-3").ToObject());
        // Unsigned reads as ulong, Unsigned8 as byte, and Hex stays text.
        Assert.Equal(ulong.MaxValue, Cell(DataType.Unsigned, ulong.MaxValue.ToString()).ToObject());
        Assert.Equal((byte)255, Cell(DataType.Unsigned8, "255").ToObject());
        Assert.Equal(true, Cell(DataType.Bool, "True").ToObject());
        Assert.Equal("0a", Cell(DataType.Hex, "0a").ToObject());
        // ToSystemDataTableObject wraps Unsigned in an editor item but gives DataSource text as it
        // is.
        Assert.IsType<EditorUnsignedItem>(Cell(DataType.Unsigned, "1").ToSystemDataTableObject());
        Assert.Equal("x", Cell(DataType.DataSource, "x").ToSystemDataTableObject());

        (DataType Type, string Value, string Expected)[] conversions =
        [
            (DataType.Signed, "12", "12"), (DataType.Signed, "1.5", "0"), (DataType.Unsigned8, "256", "0"),
            (DataType.Bool, "true", "True"), (DataType.Bool, "yes", "False"), (DataType.Hex, "0xa1f", "0A1F"),
            (DataType.Hex, "zz", "00"), (DataType.Path, " /tmp/a.txt ", "/tmp/a.txt"), (DataType.Path, "/tmp/", ""),
            (DataType.Unsigned, "-1", "0"), (DataType.String, "same", "same")
        ];
        // Each case starts as a String cell. Text that does not fit the target becomes the type's
        // default: 1.5 to Signed gives 0, 256 to Unsigned8 gives 0, and zz to Hex gives 00. A path
        // is trimmed, and one ending in a separator becomes empty.
        foreach (var (type, value, expected) in conversions)
        {
            Data data = Cell(DataType.String, value);
            data.ConvertTo(type, logException: true);
            Assert.Equal(expected, data.Value);
        }
    }

    [Fact]
    public void SetValidDataKey_MakesTheKeyUniqueAndRefusesNonKeyCells()
    {
        var keyColumn = new Column("Key", DataType.Key, 1, 0);
        Data Key(string value) => new() { Value = value, Column = keyColumn };
        List<Data> keys = [Key("Key"), Key("A"), Key("A 1")];
        Data blank = Key(""), named = Key("A"), kept = Key("B");

        // Blank takes Key 1 because Key is taken, A takes A 2 because A and A 1 are taken, and B
        // is free and kept.
        keys.SetValidDataKey(blank);
        keys.SetValidDataKey(named, "A");
        keys.SetValidDataKey(kept);

        Assert.Equal(["Key 1", "A 2", "B"], new[] { blank.Value, named.Value, kept.Value });
        List<Data> mixed = [Key("K"), new() { Value = "1", Column = new Column("V", DataType.Signed, 1, 1) }];
        // A list holding a cell that is not a key is refused.
        Assert.Throws<InvalidOperationException>(() => mixed.SetValidDataKey(Key("X")));
    }

    [Fact]
    public void ModelUtilities_GiveTypeDefaultsAndFreeNames()
    {
        Assert.Equal(0, ModelUtilities.GetDefaultTypeValue(ModelUtilities.IntegerDataType));
        Assert.Equal(0.0, ModelUtilities.GetDefaultTypeValue(ModelUtilities.FloatDataType));
        Assert.Equal(false, ModelUtilities.GetDefaultTypeValue(ModelUtilities.BooleanDataType));
        Assert.Equal("00", ModelUtilities.GetDefaultTypeValue(ModelUtilities.HexadecimalDataType));
        Assert.Equal("-", ModelUtilities.GetDefaultTypeValue(ModelUtilities.StringDataType, isStepParameter: true));
        Assert.Equal("", ModelUtilities.GetDefaultTypeValue(ModelUtilities.DataSourceDataType));

        // The first free number is appended: with T and T 1 taken the result is T 2, and with no
        // names it is T.
        Assert.Equal("T 2", ModelUtilities.GetValidName("T", ["T", "T 1"]));
        Assert.Equal("T", ModelUtilities.GetValidName("T", []));
    }
}
