using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Extensions;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.CommonModels.Parameter;
using GALMEZA.CommonModels.Utilities;
using GALMEZA.Databases.Interfaces;
using GALMEZA.Databases.Models;
using GALMEZA.TestExecutive.DB.Extensions;
using GALMEZA.TestExecutive.DB.Interfaces;
using GALMEZA.TestExecutive.DB.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Query;
using MySql.EntityFrameworkCore.Extensions;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace GALMEZA.TestExecutive.DB.Services
{
    public partial class TEDatabaseService : TestExecDbContext, ITEUserManager, ITEDatabaseService
    {
        private const string _keyColumnName = "Key";
        private const DataType _keyColumnDataType = DataType.Key;
        public const string ModelParamTableName = "Model Parameters";

        public Guid InstanceId { get; private set; } = Guid.NewGuid();

        private TEDatabaseService(DbContextOptions options, bool initializeModelParameters = true) : base(options)
        {
            if (!initializeModelParameters)
            {
                return;
            }

            CreateModelParameterWhenMissing();
        }

        public TEDatabaseService(): base()
        {
            CreateModelParameterWhenMissing();
        }

        private void CreateModelParameterWhenMissing()
        {
            // The model-parameter table is created whenever the database holds none, even beside
            // other data tables.
            if (!DataTables.Any(d => d.IsModelParameter))
            {
                CreateModelParameterTable();
                SaveChanges();
            }
        }

        public static TEDatabaseService GetLazyLoadedDatabase(bool enableProxy = false)
        {
            TEDatabaseService lazyDb = new();

            // These settings use the Configuration members of the base context; proxies stay
            // enabled only when enableProxy is true.
            lazyDb.Configuration.LazyLoadingEnabled = true;
            lazyDb.Configuration.ValidateOnSaveEnabled = false;
            lazyDb.Configuration.AutoDetectChangesEnabled = false;

            if (!enableProxy)
            {
                lazyDb.Configuration.ProxyCreationEnabled = false;
            }

            return lazyDb;
        }

        public static TEDatabaseService CreateWithOptions(DbContextOptions options)
        {
            ArgumentNullException.ThrowIfNull(options);
            return new TEDatabaseService(options);
        }

        #region General

        /// <summary>
        /// Tells the DB context to load a database set.
        /// </summary>
        /// <typeparam name="TEntity">Database set type.</typeparam>
        public void LoadSet<TEntity>() where TEntity : class
        {
            Set<TEntity>().Load();
        }

        /// <summary>
        /// Gets a DB context database set.
        /// </summary>
        /// <typeparam name="TEntity">Database set entity.</typeparam>
        /// <returns>An IEnumerable set.</returns>
        public List<TEntity> Get<TEntity>()
            where TEntity : class
        {
            return Set<TEntity>().ToList();
        }

        /// <summary>
        /// Deletes a database item from any of the relevant types.
        /// </summary>
        /// <param name="item">The database item to delete.</param>
        /// <returns>False if there is no valid databse item called <paramref name="item"/>.</returns>
        public override async Task<bool> DeleteItem(object item)
        {
            bool success = true;
            // DeleteItemBase runs on a thread-pool thread and uses this context, so no other
            // operation may run on the same context until the task completes.
            await Task.Run(() => success = DeleteItemBase(item));
            return success;
        }

        private bool DeleteItemBase(object item)
        {
            if (item is Script script)
            {
                // Scripts deleted through this path are always hard-deleted and their
                // model-parameter row is removed.
                DeleteScript(script, false, true);
                return true;
            }
            if (item is DataTable dataTable)
            {
                DeleteDataTable(dataTable);
                return true;
            }
            if (item is Method method)
            {
                DeleteMethod(method);
                return true;
            }

            return false;
        }
        #endregion

        #region CoreDatabase Abstract Class
        /// <summary>
        /// Addition of data tables load collection.
        /// </summary>
        /// <param name="dataTable">Data table to load all data.</param>
        public void LoadDataValues(DataTable dataTable)
        {
            base.LoadCollection(dataTable, dt => dt.Data);
        }

        /// <summary>
        /// Addition of columns load collection.
        /// </summary>
        /// <param name="dataTable">Data table to load all column data.</param>
        public void LoadColumnData(DataTable dataTable)
        {
            Entry(dataTable).Collection(d => d.Columns).Query().Include(d => d.DataValues).Load();
        }
        #endregion

        #region Data Tables
        /// <summary>
        /// Creates a new <see cref="DataTable"/> instance, names it with <paramref name="name"/> and adds it to the database.
        /// </summary>
        /// <param name="name">Data table name.</param>
        /// <returns>A null value if table creation failed for some reason.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public DataTable CreateDataTable(string name, DbNameAddConditions? conditions = null)
        {
            ValidateNameStringContent<DataTable>(name);

            DataTable dataTable = new(name, GetIndexValue<DataTable>());

            conditions ??= DbNameAddConditions.DefaultConditions;

            if (conditions.ValidateName)
            {
                DataTables.Local.SetValidName(dataTable, name);
            }
            if (conditions.AddToDbContext)
            {
                DataTables.Add(dataTable);
            }

            CreateKeyColumn(dataTable, conditions);

            return dataTable;
        }

        /// <summary>
        /// Duplicates the columns and row values from one table to another but with a different name.
        /// </summary>
        /// <param name="name">Name of the new <see cref="DataTable"/>.</param>
        /// <param name="structureOnly">If true, only the data table structure will be copied，so no data values.</param>
        /// <param name="tableToCopy">The data table to copy.</param>
        /// <returns>A deep copy of <paramref name="tableToCopy"/>.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public DataTable DuplicateDataTable(string name, DataTable tableToCopy, bool structureOnly = false)
        {
            LoadColumnData(tableToCopy);
            DataTable copiedData = CreateDataTable(name);

            // The key column is skipped because CreateDataTable has already added one to the new
            // table.
            foreach (Column column in tableToCopy.Columns.Where(static c => !c.IsKey))
            {
                // Columns are created with new(false), so no default cells are added; the cells
                // come only from CopyTableData below.
                CreateColumn(column.Name, column.DataType, copiedData, new(false));
            }

            // The KeyColumn of the source table is read after LoadColumnData, so its data values
            // are already in memory here.
            if (!structureOnly && tableToCopy.KeyColumn.DataValues.Count > 0)
            {
                CopyTableData(ref copiedData, tableToCopy);
            }

            return copiedData;
        }

        private void CopyTableData(ref DataTable copiedDtToFill, DataTable tableToCopy)
        {
            Dictionary<string, Data> keyDataDic = new();
            Column copiedTableKeyColumn = copiedDtToFill.KeyColumn;
            foreach (Data keyData in tableToCopy.KeyColumn.DataValues)
            {
                // Add throws on a duplicate key value, so the source key column must hold unique
                // values.
                keyDataDic.Add(keyData.Value, CreateKeyData(copiedDtToFill, copiedTableKeyColumn, keyData.Value));
            }
            // ToDictionary throws if the copied table holds two columns with the same name.
            Dictionary<string, Column> nameColumnDic = copiedDtToFill.Columns.ToDictionary(static k => k.Name);

            foreach (Column column in tableToCopy.Columns.Where(static c => !c.IsKey))
            {
                foreach (Data data in column.DataValues)
                {
                    if (!nameColumnDic.TryGetValue(column.Name, out Column copiedColumn))
                    {
                        throw new InvalidOperationException($"Could not get any copyable column with the name '{column.Name}'.");
                    }

                    if (data.Key == null)
                    {
                        throw new InvalidOperationException($"Key data has non-key column '{column.Name}' but no key data is referenced.");
                    }

                    string keyValue = data.Key.Value;
                    if (!keyDataDic.TryGetValue(keyValue, out Data copiedKeyData))
                    {
                        throw new InvalidOperationException($"Could not get any copyable key data with the name '{keyValue}'.");
                    }

                    CreateData(copiedDtToFill, copiedColumn, copiedKeyData, data.Value);
                }
            }
        }

        public DataTable? GetModelParameterTable()
        {
            return DataTables.FirstOrDefault(d => d.IsModelParameter);
        }

        /// <summary>
        /// Loads only one row from the model parameter table.
        /// </summary>
        /// <param name="modelName">Row <see cref="Data"/> value to load from the first column in the model parameters table.</param>
        /// <returns>The loaded <see cref="DataTable"/>.</returns>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="InvalidOperationException"></exception>
        public DataTable LoadModelParameterwRow(string modelName)
        {
            if (string.IsNullOrWhiteSpace(modelName))
            {
                throw new ArgumentException($"'{nameof(modelName)}' cannot be null or whitespace.", nameof(modelName));
            }

            DataTable table = GetModelParameterTable() ?? 
                throw new InvalidOperationException("Could not find model parameters table.");

            // Only the key column is queried, and only its cells whose value equals modelName are
            // included together with their row values and columns, so a single row is loaded.
            Entry(table).Collection(d => d.Columns).Query()
                .Where(c => c.IsKey)
                .Include(c => c.DataValues.Where(data => data.Value.Equals(modelName)))
                .ThenInclude(data => data.RowValues)
                .ThenInclude(d => d.Column).Load();

            // If no column is loaded or no key cell matches modelName, an exception is thrown
            // instead of returning a partly filled table.
            if (!table.Columns.Any())
            {
                throw new InvalidOperationException("Could not load model parameters table properly. No columns were loaded.");
            }
            if (!table.KeyColumn.DataValues.Any())
            {
                throw new InvalidOperationException("Could not load model parameters table properly. No data cells were loaded.");
            }

            return table;
        }

        public DataTable CreateModelParameterTable()
        {
            DataTable? existingModelParams = GetModelParameterTable();
            if(existingModelParams != null)
            {
                return existingModelParams;
            }

            // CreateDataTable adds the table with its key column; the flag is set afterwards, so
            // nothing is saved until SaveChanges runs.
            DataTable dataTable = CreateDataTable(ModelParamTableName);
            dataTable.IsModelParameter = true;
            return dataTable;
        }

        public DataTable LoadTable(int id)
        {
            DataTable table = DataTables.Find(id) ?? throw new InvalidOperationException($"Table with id: {id} not found");

            LoadTable(ref table);
            return table;
        }

        public void LoadTable(ref DataTable table, bool loadPPValues = false)
        {
            ArgumentNullException.ThrowIfNull(table);
            GetTableLoadIQuery(table).Load();

            if(loadPPValues)
            {
                GetTableLoadPPValuesQuery(table).Load();
            }
        }

        public async Task LoadTableAsync(DataTable table, bool loadPPValues = false)
        {
            ArgumentNullException.ThrowIfNull(table);
            await GetTableLoadIQuery(table).LoadAsync();

            if (loadPPValues)
            {
                await GetTableLoadPPValuesQuery(table).LoadAsync();
            }
        }

        private IIncludableQueryable<Column, ICollection<Data>?> GetTableLoadIQuery(DataTable table)
        {
            return Entry(table).Collection(x => x.Columns)
                                .Query()
                                .OrderBy(x => x.Position)
                                .Include(c => c.DataValues);
        }

        private IIncludableQueryable<Data, MethodParameter?> GetTableLoadPPValuesQuery(DataTable table)
        {
            return Entry(table).Collection(t => t.Data)
                                .Query()
                                .Include(d => d.ParameterValues)
                                .ThenInclude(pv => pv.MethodParameter);
        }

        public DataTable DuplicateDataTable(DataTable table, DbNameAddConditions? conditions = null)
        {
            return CreateDataTable(table.Name, conditions);
        }

        /// <summary>
        /// Deletes a data table from the database using its Id.
        /// </summary>
        /// <param name="dataTableId">Data table Id.</param>
        public void DeleteDataTable(int dataTableId)
        {
            DeleteDataTable(DataTables.Find(dataTableId));
        }

        /// <summary>
        /// Deletes a data table from the database.
        /// </summary>
        /// <param name="dataTableToDelete">The table to delete.</param>
        public void DeleteDataTable(DataTable? dataTableToDelete)
        {
            if (dataTableToDelete == null)
            {
                throw new ArgumentNullException(nameof(dataTableToDelete));
            }

            // The parameter values and their method parameters must be loaded first, because the
            // loop below reads MethodParameter.DefaultValue.
            LoadTable(ref dataTableToDelete, true);

            // Every parameter value that points at a key cell of this table is unlinked and falls
            // back to its method parameter's default before the table is removed.
            foreach (var keyData in dataTableToDelete.GetDataKeys().Where(static k => k.ParameterValues.Count > 0))
            {
                foreach (var pv in keyData.ParameterValues)
                {
                    pv.Data = null;
                    pv.Value = pv.MethodParameter.DefaultValue;
                }
            }

            DataTables.Remove(dataTableToDelete);
        }
        #endregion


        #region Columns
        /// <summary>
        /// Addition of columns load collection.
        /// </summary>
        /// <param name="column">Column to load all data.</param>
        public void LoadColumnData(Column column)
        {
            base.LoadCollection(column, c => c.DataValues);
        }

        /// <summary>
        /// Add new columns to an existing <see cref="System.Data.DataTable"/>.
        /// </summary>
        /// <param name="systemDataTable"><see cref="System.Data.DataTable"/> instance to add the new columns.</param>
        /// <param name="table">Provides all information that <paramref name="systemDataTable"/> is missing, such as <see cref="Column"/>s, <see cref="DataValues"/>s, row keys, and others.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void AddColumns(System.Data.DataTable systemDataTable, DataTable table, List<Column> columnsToAdd)
        {
            if (systemDataTable == null)
            {
                throw new ArgumentNullException(nameof(systemDataTable));
            }
            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }
            if (columnsToAdd == null)
            {
                throw new ArgumentNullException(nameof(columnsToAdd));
            }

            foreach (var column in columnsToAdd)
            {
                systemDataTable.Columns.Add(column.ToSystemDataColumn());

                // The key column is looked up on every pass through the loop; a table without one
                // throws before any rows are filled.
                Column? keyColumn = table.KeyColumn ?? throw new InvalidOperationException($"Could not get key column from table '{table.Name}'.");
                Entry(column).Collection(e => e.DataValues).Load();
                Entry(keyColumn).Collection(e => e.DataValues).Load();

                if (column.DataValues.Any(static d => d.KeyId == null))
                {
                    throw new InvalidOperationException($"At least one data value from the column '{column.Name}' does not contain a key reference.");
                }

                // ToDictionary throws if two cells of the column share a KeyId, so each row may
                // hold at most one cell per column.
                Dictionary<int, Data> columnData = column.DataValues.ToDictionary(static d => d.KeyId!.Value);
                // Key values must be unique within the key column, or ToDictionary throws.
                Dictionary<string, Data> keyColumnDic = keyColumn.DataValues.ToDictionary(static d => d.Value);

                foreach (System.Data.DataRow row in systemDataTable.Rows)
                {
                    Data rowKeyData = GetRowKeyData(row, keyColumnDic ,keyColumn);

                    if(rowKeyData == null)
                    {
                        throw new InvalidOperationException("Could not get key Db data from a row.");
                    }
                    if (!columnData.TryGetValue(rowKeyData.Id, out Data? valueData))
                    {
                        throw new InvalidOperationException($"There is no data from the column '{column.Name}' that belongs to the row with the key '{rowKeyData.Value}'.");
                    }

                    row[column.Name] = valueData.ToSystemDataTableObject();
                }
            }
        }

        private static Data GetRowKeyData(System.Data.DataRow row, Dictionary<string, Data> keyDataDic, Column keyColumn)
        {
            var keyObj = row[keyColumn.Name] ?? throw new InvalidOperationException("Could not get the key cell obj from a row.");
            // The cell's text form is used as the lookup key, so it must match the stored key
            // Data.Value exactly.
            string keyStr = keyObj.ToString()!;

            if (!keyDataDic.TryGetValue(keyStr, out var rowKeyData))
            {
                throw new InvalidOperationException($"There is no key data with the value of '{keyStr}'.");
            }

            return rowKeyData;
        }

        /// <summary>
        /// Creates a new <see cref="Column"/> instance, then adds it to the database, and to an instance of <see cref="DataTable"/>
        /// and, if <paramref name="dataTable"/> has at least one key column, also adds as many <see cref="Data"/> instances as the key columns have.
        /// </summary>
        /// <param name="name">Column name.</param>
        /// <param name="type">Column data type.</param>
        /// <param name="dataTable">The table where the new column will be located and the converter between rows and columns.</param>
        /// <returns>The new <see cref="Column"/> instance.</returns>
        /// <exception cref="ArgumentException"></exception>
        public Column CreateColumn(string name, DataType type, DataTable dataTable, ColumnCreationConditions? columnConditions = null, DbNameAddConditions? conditions = null, int position = -1)
        {
            if (dataTable == null)
            {
                throw new ArgumentNullException(nameof(dataTable));
            }

            ValidateNameStringContent<Column>(name);
            // The new column's position defaults to the current column count, so it is placed last
            // unless a position is given.
            Column column = new(name, type, dataTable.Id, dataTable.Columns.Count, GetIndexValue<Column>())
            {
                DataTable = dataTable
            };

            conditions ??= DbNameAddConditions.DefaultConditions;

            if (conditions.ValidateName)
            {
                dataTable.Columns.SetValidName(column);
            }

            if (position != -1)
            {
                column.Position = position;
                // Insert throws when position is greater than Columns.Count.
                dataTable.Columns.Insert(position, column);
            }

            if (position == -1)
            {
                dataTable.Columns.Add(column);
            }

            if (conditions.AddToDbContext)
            {
                Columns.Add(column);
            }

            columnConditions ??= ColumnCreationConditions.DefaultConditions;
            if (columnConditions.AddRowData)
            {
                // Each existing row gets a cell holding either the given default value or the
                // type's default string form.
                string data = columnConditions.DefaultDataValue ?? column.DataType.ToStringValue();
                foreach (Data key in dataTable.GetDataKeys())
                {
                    CreateData(dataTable, column, key, data, conditions);
                }
            }

            return column;
        }

        /// <summary>
        /// Creates a new <see cref="Column"/> instance for key columns. This column's <see cref="Column.Name"/> is always "Key" and its <see cref="Column.DataType"/> is always <see cref="DataType.Key"/>
        /// Then it adds it to the database, and to an instance of <see cref="DataTable"/>
        /// and, if <paramref name="dataTable"/> has at least one key column, also adds as many <see cref="Data"/> instances as the key columns have.
        /// </summary>
        /// <param name="dataTable">The table where the new key column will be located and the converter between rows and columns.</param>
        /// <returns>The new <see cref="Column"/> instance.</returns>
        public Column CreateKeyColumn(DataTable dataTable, DbNameAddConditions? conditions = null)
        {
            // A key column may only be the first column, so it can only be added to a table that
            // has no columns yet.
            if (dataTable.Columns.Count > 0)
            {
                throw new InvalidOperationException($"Cannot not add default column if dataTable already has a column.");
            }

            // new(false) stops default row cells from being created, because a key column holds
            // the key cells themselves.
            ColumnCreationConditions columnConditions = new(false);
            return CreateColumn(_keyColumnName, _keyColumnDataType, dataTable, columnConditions, conditions);
        }

        /// <summary>
        /// Deletes a column from the database using its Id.
        /// </summary>
        /// <param name="columnId">Column Id.</param>
        public void DeleteColumn(int columnId)
        {
            DeleteColumn(Columns.Find(columnId));
        }

        /// <summary>
        /// Deletes a column from the database.
        /// </summary>
        /// <param name="column">The column to delete.</param>
        public void DeleteColumn(Column? column)
        {
            if(column == null)
            {
                return;
            }

            Columns.Remove(column);
        }
        #endregion Columns

        #region Data
        /// <summary>
        /// Addition of data load collection.
        /// </summary>
        /// <param name="data">Data to load all row values</param>
        public void LoadRowValues(Data data)
        {
            base.LoadCollection(data, d => d.RowValues);
        }

        public void LoadKeysRowValues(DataTable dataTable)
        {
            foreach (Data key in dataTable.GetDataKeys())
            {
                base.LoadCollection(key, d => d.RowValues);
            }
        }

        /// <summary>
        /// Creates a new <see cref="Data"/> instance as key data. Use this method for only key columns.
        /// </summary>
        /// <param name="table">Data table to create on.</param>
        /// <param name="keyValue">Key value.</param>
        /// <param name="explicitRowValues">Explicitly state column values. Column names almost must not be repeated, but if they are, the de facto value will be the last in the list order.</param>
        public DtRowData CreateNewRowData(DataTable table, string? keyValue = null, IEnumerable<IDataTableCell>? explicitRowValues = null, DbAddConditions? conditions = null)
        {
            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }

            List<Data> dataOfRow = new();
            Column? keyColumn = table.KeyColumn;
            if (keyColumn == null)
            {
                throw new InvalidOperationException($"Could not find key column for table '{table}'.");
            }

            Data keyData = CreateKeyData(table, keyColumn, null, conditions);

            // The key value is set through SetValidDataKey, which may adjust keyValue, so callers
            // must read the key back from the returned row.
            keyColumn.DataValues.SetValidDataKey(keyData, keyValue);
            dataOfRow.Add(keyData);

            Dictionary<string, string> explicitValueDic = GetExplicitValueDic(explicitRowValues);

            foreach (var column in table.Columns.OrderBy(static x => x.Position).Where(static c => !c.IsKey))
            {
                string columnDefaultValue = explicitValueDic.ContainsKey(column.Name)
                                            ? explicitValueDic[column.Name]
                                            : column.DataType.ToStringValue();

                dataOfRow.Add(CreateData(table, column, keyData, columnDefaultValue, conditions));
            }

            return new DtRowData(table, keyData.Value, dataOfRow);
        }

        public static string GetUniqueKeyValue(Column keyColumn, string? defaultKeyParam = null)
        {
            var keyValueSet = keyColumn.DataValues.Select(static d => d.Value).ToHashSet();
            string defaultValue;
            int index;
            if (defaultKeyParam == null)
            {
                // The default key is "Key n", where n is the current row count plus 1; with 3 rows
                // this gives "Key 4". On a clash a number is appended, giving "Key 45", "Key 46"
                // and so on.
                index = keyColumn.DataValues.Count + 1;
                defaultValue = $"{_keyColumnName} {index}";
            }
            else
            {
                // With an explicit key the first clash appends 1: "A" becomes "A1", then "A2".
                index = 0;
                defaultValue = defaultKeyParam;
            }

            // Only a whitespace-only defaultKeyParam can reach this check; the generated form
            // always has text.
            if (string.IsNullOrWhiteSpace(defaultValue))
            {
                throw new InvalidOperationException("Key initial value is empty.");
            }

            string keyValue = defaultValue;
            while (keyValueSet.Contains(keyValue))
            {
                keyValue = $"{defaultValue}{++index}";
            }

            return keyValue;
        }

        private static Dictionary<string, string> GetExplicitValueDic<TDataTableCell>(IEnumerable<TDataTableCell>? explicitRowValues)
            where TDataTableCell : IDataTableCell
        {
            if (explicitRowValues == null || !explicitRowValues.Any())
            {
                return new();
            }

            Dictionary<string, string> explicitValueDic = new();
            foreach (var cell in explicitRowValues)
            {
                // A repeated column name keeps the last value in the list.
                explicitValueDic[cell.ColumnName] = cell.Value;
            }

            return explicitValueDic;
        }

        /// <summary>
        /// Checks if a table has a user defined key data.
        /// </summary>
        /// <param name="table">Key value owner.</param>
        /// <param name="keyValue">Key name.</param>
        /// <returns>True if a <see cref="Data"/> in the <see cref="DataTable.KeyColumn"/> passes the value check, false otherwise.</returns>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="ArgumentNullException"></exception>
        public static bool HasKeyData(DataTable table, string keyValue)
        {
            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }
            if (string.IsNullOrWhiteSpace(keyValue))
            {
                throw new ArgumentException($"'{nameof(keyValue)}' cannot be null or whitespace.", nameof(keyValue));
            }
            if (table.KeyColumn == null)
            {
                throw new InvalidOperationException($"Could not find key column from table {table.Name}");
            }

            return table.KeyColumn.DataValues.Any(data => data.Value != null && data.Value.Equals(keyValue, StringComparison.Ordinal));
        }

        /// <summary>
        /// Gets the <see cref="Data"/> from the key column from a <see cref="DataTable"/> using a <see cref="string"/> key.
        /// </summary>
        /// <param name="table">Data owner.</param>
        /// <param name="keyValue">Key data value.</param>
        /// <returns>The found data if exists; null otherwise.</returns>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="ArgumentNullException"></exception>
        public static Data? GetKeyData(DataTable table, string keyValue)
        {
            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }
            if (string.IsNullOrWhiteSpace(keyValue))
            {
                throw new ArgumentException($"'{nameof(keyValue)}' cannot be null or whitespace.", nameof(keyValue));
            }
            if (table.KeyColumn == null)
            {
                throw new InvalidOperationException($"Could not find key column from table {table.Name}");
            }

            return table.KeyColumn.DataValues.FirstOrDefault(data => data.Value != null && data.Value.Equals(keyValue, StringComparison.Ordinal));
        }

        public Data CreateKeyData(DataTable dataTable, Column column, object? initialValue, DbAddConditions? conditions = null)
        {
            return CreateData(dataTable, column, null, initialValue, conditions);
        }

        public Data CreateData(DataTable dataTable, Column column, Data? key, object? initialValue, DbAddConditions? conditions = null)
        {
            Data data = new(dataTable.Id, column.Id, key?.Id, initialValue, GetIndexValue<Data>())
            {
                DataTable = dataTable,
                Column = column,
                Key = key,
            };


            conditions ??= DbAddConditions.DefaultConditions;
            if (conditions.AddToDbContext)
            {
                DataValues.Add(data);
            }

            return data;
        }
        #endregion Data

        #region Methods
        public IQueryable<Method> GetExistingMethods()
        {
            return Methods
                .Include(x => x.Parameters);
        }

        public IQueryable<Method> GetExistingMethodsNoTracking()
        {
            return Methods
                .AsNoTracking()
                .Include(x => x.Parameters);
        }

        public void LoadMethodParameters(Method method)
        {
            base.LoadCollection(method, m => m.Parameters);
        }

        public void LoadMethodSteps(Method method)
        {
            base.LoadCollection(method, m => m.Steps);
        }

        public Method CreateMethod(string name, DbNameAddConditions? conditions = null)
        {
            ValidateNameStringContent<Method>(name);
            Method newMethod = new(name, GetIndexValue<Method>());

            conditions ??= DbNameAddConditions.DefaultConditions;
            if (conditions.ValidateName)
            {
                Methods.Local.SetValidName(newMethod, name, false);
            }
            if (conditions.AddToDbContext)
            {
                Methods.Add(newMethod);
            }

            return newMethod;
        }

        public void DeleteMethod(int methodId)
        {
            DeleteMethod(Methods.Find(methodId));
        }

        public void DeleteMethod(Method? methodToDelete)
        {
            if (methodToDelete == null)
            {
                throw new ArgumentNullException(nameof(methodToDelete));
            }
            // The steps, their parameter values and the parameters are loaded so the context
            // tracks every dependent entity before the method is removed.
            Entry(methodToDelete).Collection(m => m.Steps).Query().Include(s => s.ParameterValues).Load();
            Entry(methodToDelete).Collection(m => m.Parameters).Load();

            // Steps are detached from the method by clearing MethodId, so removing the method
            // leaves its steps in place.
            EraseMethodStepsRelation(methodToDelete.Steps);

            Methods.Remove(methodToDelete);
        }

        private static void EraseMethodStepsRelation(ICollection<Step>? steps)
        {
            if(steps == null || steps.Count == 0)
            {
                return;
            }

            foreach (Step step in steps)
            {
                step.MethodId = null;
            }
        }


        /// <summary>
        /// Loads a <see cref="Method"/> instance from its Id. 
        /// </summary>
        /// <param name="id">Method Id.</param>
        /// <param name="loadParameters">True to load its children as well, false otherwise to load only the <see cref="Method"/>.</param>
        /// <returns></returns>
        public Method LoadMethod(int id, bool loadParameters = true)
        {
            Method method = Find<Method>(id);

            if (loadParameters)
            {
                Entry(method).Collection(x => x.Parameters).Query().OrderBy(x => x.Position).Load();
            }

            return method;
        }

        /// <summary>
        /// Main create method for method parameters. Always add a method parameter to a database through this method, never through <see cref="MethodParameters"/>.<see cref="DbSet{TEntity}.Add(TEntity)"/>.
        /// </summary>
        /// <param name="parameter">The ParameterBase object to add as method parameter. If <paramref name="parameter"/> has the value column name, this column will not be able to add
        /// as column, as <see cref="MethodParameter"/> does not have such functionallity.</param>
        /// <param name="methodId">Method Id to fill in <see cref="Method.Parameters"/>.</param>
        /// <returns>The new instance of <see cref="MethodParameter"/>.</returns>
        public MethodParameter CreateMethodParameter(ParameterBase parameter, int methodId, DbNameAddConditions? conditions = null)
        {
            return CreateMethodParameter(parameter, Methods.Find(methodId), conditions);
        }

        /// <summary>
        /// Main create method for method parameters. Always add a method parameter to a database through this method, never through <see cref="MethodParameters"/>.<see cref="DbSet{TEntity}.Add(TEntity)"/>.
        /// </summary>
        /// <param name="parameter">The ParameterBase object to add as method parameter. If <paramref name="parameter"/> has the value column name, this column will not be able to add
        /// as column, as <see cref="MethodParameter"/> does not have such functionallity.</param>
        /// <param name="method"><see cref="Method"/> to fill in <see cref="Method.Parameters"/>.</param>
        /// <returns>The new instance of <see cref="MethodParameter"/>.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public MethodParameter CreateMethodParameter(ParameterBase parameter, Method method, DbNameAddConditions? conditions = null)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            ValidateNameStringContent<MethodParameter>(parameter.Name);
            conditions ??= DbNameAddConditions.DefaultConditions;

            MethodParameter methodParam = new(parameter, method.Id, parameter.Position, GetIndexValue<MethodParameter>())
            {
                Method = method
            };

            if (conditions.ValidateName)
            {
                method.Parameters.SetValidName(methodParam);
            }

            // The parameter is added to the method's collection even when AddToDbContext is false.
            method.Parameters.Add(methodParam);
            if (conditions.AddToDbContext)
            {
                MethodParameters.Add(methodParam);
            }

            return methodParam;
        }

        public void DeleteMethodParameter(int methodParamId)
        {
            DeleteMethodParameter(MethodParameters.Find(methodParamId));
        }

        /// <summary>
        /// Main way to delete a method parameter from a database. Always delete a method parameter to a database through this method, never through <see cref="MethodParameters"/>.<see cref="DbSet{TEntity}.Remove(TEntity)"/>.
        /// </summary>
        /// <param name="paramToDelete">Method parameter to delete from the database</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void DeleteMethodParameter(MethodParameter paramToDelete)
        {
            if (paramToDelete == null)
            {
                throw new ArgumentNullException(nameof(paramToDelete));
            }

            var state = Entry(paramToDelete).State;
            var method = paramToDelete.Method;
            if (method != null)
            {
                method.Parameters.Remove(paramToDelete);
            }

            // An entity that is Detached or only Added was never saved, so removing it from the
            // parent collection is enough.
            if (state == EntityState.Detached || state == EntityState.Added)
            {
                return;
            }

            // The parameter values are loaded so the context sees those that depend on the
            // parameter before it is removed.
            Entry(paramToDelete).Collection(x => x.ParameterValues).Load();

            MethodParameters.Remove(paramToDelete);
        }
        #endregion Methods

        #region Scripts
        public void LoadParameterValues(Script script)
        {
            if (script == null)
            {
                throw new ArgumentNullException(nameof(script));
            }
            if (script.Steps == null || script.Steps.Count == 0)
            {
                return;
            }

            foreach (Step step in script.Steps)
            {
                base.LoadCollection(step, s => s.ParameterValues);
            }
        }

        public void ParameterValueCopy(Step stepToFill, IEnumerable<ParameterValue> parametersToCopy, bool loadRelatedEntities)
        {
            // Existing parameter values are only dropped from the collection, not removed from the
            // context.
            stepToFill.ParameterValues.Clear();
            foreach (var pv in parametersToCopy)
            {
                ParameterValue pvCopy = new()
                {
                    DataId = pv.DataId,
                    MethodParameterId = pv.MethodParameterId,
                    IsUserVisible = pv.IsUserVisible,
                    SelectedEnumValue = pv.SelectedEnumValue,
                    Step = stepToFill,
                    StepId = stepToFill.Id,
                    Value = pv.Value,
                };

                if (loadRelatedEntities)
                {
                    // Find goes to the database only when the entity is not already tracked.
                    pvCopy.Data = pv.DataId == null ? null : Find<Data>(pv.DataId);
                    pvCopy.MethodParameter = Find<MethodParameter>(pv.MethodParameterId);
                }

                ParameterValues.Add(pvCopy);
            }
        }

        /// <summary>
        /// Loads all data values related to a script. Only useful for state machines editing.
        /// </summary>
        /// <param name="script"></param>
        public void LoadAllScriptCurrentData(Script script)
        {
            Methods.AsQueryable()
                .Include(static m => m.Parameters)
                .Load();

            Entry(script).Collection(s => s.Steps).Query()
                .Include(static s => s.State)
                .Include(static s => s.ParameterValues)
                .ThenInclude(static pv => pv.Data)
                .ThenInclude(static d => d!.DataTable)
                .Load();

            LoadScriptRelatedTables(script);

            if (!script.IsState)
            {
                // Only a test case follows its referenced states; a state does not load states
                // further down, so this recursion is one level deep.
                foreach (var state in script.Steps
                                                .Where(static step => step.StateId != null)
                                                .Select(static step => step.State!)
                                                .Distinct())
                {
                    LoadAllScriptCurrentData(state);
                }
            }
        }

        private void LoadScriptRelatedTables(Script script)
        {
            foreach (var dataTable in script.Steps.SelectMany(static s => s.ParameterValues)
                                                    .Where(static pv => pv.Data != null)
                                                    .Select(static pv => pv.Data!.DataTable!).Distinct())
            {
                LoadColumnData(dataTable);
                LoadKeysRowValues(dataTable);
            }
        }

        /// <summary>
        /// Load only the steps of a script.
        /// </summary>
        /// <param name="script">Script to load its steps.</param>
        /// <param name="includeSPV">Include each step's <see cref="ParameterValue"/>s as well.</param>
        public void LoadScriptSteps(Script script, bool includeSPV = false)
        {
            if (includeSPV)
            {
                Entry(script).Collection(s => s.Steps).Query().OrderBy(x => x.Position).Include(s => s.ParameterValues).Load();
                return;
            }

            Entry(script).Collection(s => s.Steps).Query().OrderBy(x => x.Position).Load();
        }

        /// <summary>
        /// Creates a new <see cref="Script"/> instance and:
        /// <list type="bullet">
        /// <item>1. Set the script as a state or a test case, depending if <paramref name="isState"/> is true or not respectively.</item>
        /// <item>2. Sets a valid name to the script, adds it to the <see cref="Script"/> list and adds it to <see cref="DataTable"/> if needed with the use of <see cref="AddModelParametersScriptRow(string)"/>.</item>
        /// <item>3. Adds default <see cref="Step"/>s using <see cref="CreateStep(string, Script, Script?, Step?, Step?, Method?, bool, DbNameAddConditions?, int, bool)"/>
        /// </item>
        /// </list>
        /// </summary>
        /// <param name="name">The new script's name.</param>
        /// <param name="isState">True sets the script as state; false sets it as a test case.</param>
        /// <param name="addDefaultSteps">Automatically add default <see cref="Step"/>s to the new <see cref="Script"/>.</param>
        /// <param name="addToModelParameters">Add a new row to the <see cref="GetModelParameterTable"/> using this script's name as its key value.</param>
        /// <returns>A new <see cref="Script"/></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public Script CreateScript(string name, bool isState, bool addDefaultSteps = true, bool addToModelParameters = true, DbNameAddConditions? conditions = null)
        {
            ValidateNameStringContent<Script>(name);

            conditions ??= DbNameAddConditions.DefaultConditions;
            Script newScript = new(name, isState, GetIndexValue<Script>());

            if (conditions.ValidateName)
            {
                // Name validation is limited to scripts of the same kind, so a state and a test
                // case may share a name.
                Scripts.AsQueryable().Where(x => x.IsState == isState).SetValidName(newScript, name);
            }

            if (addDefaultSteps)
            {
                Step mainStep = CreateStep(Step.MainStepName, newScript);

                if (isState)
                {
                    CreateStep(Step.StateEnterStepName, newScript, parent: mainStep);
                    CreateStep(Step.StateLeaveStepName, newScript, parent: mainStep);
                }
            }

            // The model-parameter row is added even when AddToDbContext is false, so the row and
            // the script can diverge.
            if (addToModelParameters)
            {
                AddModelParametersScriptRow(newScript.Name);
            }

            if (conditions.AddToDbContext)
            {
                Scripts.Add(newScript);
            }

            return newScript;
        }

        /// <summary>
        /// Creates a new script as a deep copy of <paramref name="toCopy"/>;<br/>
        /// </summary>
        /// <param name="name">The name of the new <see cref="Script"/>.</param>
        /// <param name="toCopy">The <see cref="Script"/> to copy.</param>
        /// <param name="loadPVentities">Load the <see cref="ParameterValue.Data"/> and <see cref="ParameterValue.MethodParameter"/> entities from <paramref name="toCopy"/> to <see cref="ParameterValue"/>s from the new <see cref="Script"/>.</param>
        /// <param name="addToModelParameters">If true, a new model parameter row (<see cref="DataTable.IsModelParameter"/> == true) entry will be created using <paramref name="name"/> as the key name. If false, a new row entry won't be created.</param>
        /// <param name="copyModelParametersContent">Used in addtion of addToModelParameters. This parameter copies the desired value in the model parameters row from <paramref name="toCopy"/> to new script.</param>
        /// If true, the values from model parameters row from <paramref name="toCopy"/> to new script will be copied to the new script, if such values exist, with the same key as <paramref name="toCopy"/>. If false, the new script will have default values.</param>
        /// <returns>A new instance of a <see cref="Script"/> as a copy of <paramref name="toCopy"/></returns>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="ArgumentNullException"></exception>
        public Script DuplicateScript(string name, Script toCopy, bool loadPVentities = false, bool addToModelParameters = true, bool copyModelParametersContent = true)
        {
            Script duplicateScript = CreateScript(name, toCopy.IsState, false, addToModelParameters);

            // The source is reloaded in edit mode so its steps, children and parameter values are
            // in memory before the tree is copied.
            Script toCopyLoaded = LoadScript(toCopy.Id, ScriptLoadType.Edit);

            // Only the root step is passed in, and the recursion copies every descendant beneath
            // it, so the new script gets the whole step tree.
            RecursiveStepCopy(duplicateScript, null, [toCopyLoaded.GetRootStep()], betweenContexts: false, loadPVentities: loadPVentities);
            if(addToModelParameters && copyModelParametersContent)
            {
                CopyModelParametersRow(duplicateScript.Name, toCopy);
            }

            return duplicateScript;
        }

        private void CopyModelParametersRow(string newScriptName, Script baseScript)
        {
            DtRowData newRow = GetModelParametersScriptRow(newScriptName, true) ?? 
                throw new InvalidOperationException($"Could not create model parameters new script {newScriptName} row.");

            DtRowData? baseRow = GetModelParametersScriptRow(baseScript.Name);
            if(baseRow == null)
            {
                Log.Warning("Base script '{BaseScriptName}' does not have any content in the model parameters table", baseScript.Name);
                // When the base script has no row, a default one is created for it and the new row
                // keeps its default values.
                AddModelParametersScriptRow(baseScript.Name);
                return;
            }

            var baseKey = baseRow.GetKey();
            var newKey = newRow.GetKey();

            // Both rows must have the same number of cells; cells are then matched by column name,
            // not by position.
            if(baseKey.RowValues.Count != newKey.RowValues.Count)
            {
                throw new InvalidOperationException($"Base and new model parameters row have different lengths. Base: {baseKey.RowValues.Count}. New: {newKey.RowValues.Count}");
            }

            var newScriptBaseRowDic = newKey.RowValues.ToDictionary(static k => k.ColumnName);
            foreach (var valueData in baseKey.RowValues)
            {
                if(!newScriptBaseRowDic.TryGetValue(valueData.ColumnName, out Data? newData))
                {
                    throw new InvalidOperationException($"Could not get new row data for column with name '{valueData.ColumnName}'.");
                }

                newData.Value = valueData.Value;
            }
        }

        /// <summary>
        /// Creates copies of a <see cref="Step"/> list recursively and assigns it to a <see cref="Script"/>.
        /// </summary>
        /// <param name="owner">New <see cref="Step"/> (<see cref="Step.Script"/>) owner.</param>
        /// <param name="parent">Parent of the current step copy. Will add the new copies inside the children of this if not null.</param>
        /// <param name="stepSource">Source step to copy. Will copy all descendants recursively if is not null.</param>
        /// <param name="betweenContexts">True (default value) to indicate that the source step is being copied from other <see cref="DbContext"/>. False if the source step is being copied inside the same context;
        /// if this is true, then the source step's navigation properties will be made accesible. Otherwise, all FKs properties will be read and will try to query all the FKs entities in this context.</param>
        /// <param name="loadPVentities">When copying a step's <see cref="ParameterValue"/>s from required values of steps that might be missing from the new context, like <see cref="ParameterValue.Data"/> and <see cref="ParameterValue.MethodParameter"/>,
        /// indicates that data should be loaded or not. Not only this allows to achieve a faster copying but can also avoid certain conflicts when no data will be changed. When creating a new script editor instance, these entities must be loaded, but adding a Step
        /// to a <see cref="Script"/> won't require these entities to be loaded, is just a matter of changing the foreign keys of <see cref="ParameterValue.DataId"/> and <see cref="ParameterValue.MethodParameterId"/> on each step by the new corresponding ids, as the main foreign key the cloned steps need is to be added as children.</param>
        /// <returns>The new <see cref="Step"/> copy of <paramref name="stepSource"/>.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public Step? RecursiveStepCopy(Script owner, Step? parent, IEnumerable<Step> stepSource, int initialPos = -1, bool betweenContexts = false, bool loadPVentities = true,
            bool validateName = false, bool updateLaterSiblingsPosition = true)
        {
            Step? copy = null;

            foreach (Step step in stepSource)
            {
                Script? state = betweenContexts ? Find<Script>(step.StateId) : step.State;
                Method? method = betweenContexts ? Find<Method>(step.MethodId) : step.Method;

                // validateName is forwarded only at this level; the nested call below falls back
                // to its default of false, so child copies keep their source names unchanged.
                copy = CreateStep(step.Name, owner, state, parent, null, method, false, new(true, validateName), initialPos, updateLaterSiblingsPosition);

                copy.IsEnabled = step.IsEnabled;
                copy.DiscardGroupOnFail = step.DiscardGroupOnFail;
                copy.ReportResults = step.ReportResults;
                copy.MaxAttempts = step.MaxAttempts;
                copy.Timeout = step.Timeout;
                copy.RunUntilPassed = step.RunUntilPassed;
                copy.ExecChildrenCond = step.ExecChildrenCond;
                copy.UseChildrenResult = step.UseChildrenResult;

                ParameterValueCopy(copy, step.ParameterValues, loadPVentities);

                if (step.Children.Any())
                {
                    // The recursive call passes loadPVentities on but not initialPos, so nested
                    // copies load related entities as their root does and are appended after
                    // existing children.
                    RecursiveStepCopy(owner, copy, step.Children, betweenContexts: betweenContexts, loadPVentities: loadPVentities);
                }
            }

            return copy;
        }

        #region Retrieve items
        public IQueryable<Script> GetExistingScripts(bool isState)
        {
            return Scripts.Where(s => s.IsState == isState);
        }

        public IQueryable<Script> GetExistingScriptsNoTracking(bool isState)
        {
            return Scripts
                .AsNoTracking()
                .Where(s => s.IsState == isState);
        }
        #endregion Retrieve items

        #region Script deletes
        public void DeleteScript(int scriptId, bool softMode, bool deleteFromModelParamTable = true)
        {
            DeleteScript(Scripts.Find(scriptId), softMode, deleteFromModelParamTable);
        }

        public void DeleteScript(Script? scriptToDelete, bool softMode, bool deleteFromModelParamTable = true)
        {
            if (scriptToDelete == null)
            {
                throw new ArgumentNullException(nameof(scriptToDelete));
            }

            if (scriptToDelete.IsState)
            {
                // Steps that reference this state are loaded and unlinked so the state can be
                // deleted without breaking them.
                Entry(scriptToDelete).Collection(s => s.StateSteps).Load();
                DeleteStateReferences(scriptToDelete);
            }

            if (softMode)
            {
                SoftDeleteScript(scriptToDelete, deleteFromModelParamTable);
                return;
            }

            HardDeleteScript(scriptToDelete, deleteFromModelParamTable);
        }

        private static void DeleteStateReferences(Script scriptToDelete)
        {
            foreach (var refStep in scriptToDelete.StateSteps)
            {
                refStep.StateId = null;
            }
            scriptToDelete.StateSteps.Clear();
        }

        private void SoftDeleteScript(Script scriptToDelete, bool deleteFromModelParamTable)
        {
            // A soft delete only marks the script Modified and keeps the record; only the
            // model-parameter row is removed.
            Entry(scriptToDelete).State = EntityState.Modified;

            if (deleteFromModelParamTable == false)
            {
                return;
            }

            // A missing model-parameter table throws here before anything is removed.
            _ = GetModelParameterTable() ?? throw new InvalidOperationException("Could not get model parameters table from DB.");
            RemoveModelParametersScriptRow(scriptToDelete.Name);
        }

        private void HardDeleteScript(Script? scriptToDelete, bool deleteFromModelParamTable)
        {
            if (scriptToDelete == null)
            {
                throw new ArgumentNullException(nameof(scriptToDelete));
            }

            if (deleteFromModelParamTable)
            {
                _ = GetModelParameterTable() ?? throw new InvalidOperationException("Could not get model parameters table from DB.");
                RemoveModelParametersScriptRow(scriptToDelete.Name);
            }

            Scripts.Remove(scriptToDelete);
        }
        #endregion Script deletes

        #region LoadScripts
        /// <summary>
        /// Loads a fresh runnable script with a fresh DbContext. Useful atomization scenarios when tests can run in parallel.
        /// </summary>
        /// <param name="id"><see cref="Script"/> Id to get.</param>
        /// <returns>A fresh instance of <see cref="Script"/> runnable.</returns>
        public Script LoadFreshRunnableScript(int id)
        {
            using TEDatabaseService db = new((DbContextOptions)this.GetService<IDbContextOptions>(), initializeModelParameters: false);
            var result = db.LoadScript(id, ScriptLoadType.Run);

            HashSet<int> stateIds = new() { id };
            Queue<int> idsToVisit = new(result.Steps.Where(static step => step.StateId != null)
                                                .Select(static step => step.StateId!.Value));

            while (idsToVisit.Count > 0)
            {
                int stateId = idsToVisit.Dequeue();
                // The set is seeded with the script id itself, so a state that refers back to the
                // starting script is never loaded again; the check also stops cycles between
                // states from looping forever.
                if (!stateIds.Add(stateId))
                {
                    continue;
                }

                Script alreadyLoadedState = db.LoadRunnableScriptBase(stateId) ??
                                                throw new InvalidOperationException($"Cannot find a valid state with id: {stateId}");

                var refStates = alreadyLoadedState.Steps.Where(static step => step.StateId != null)
                                                        .Select(static step => step.StateId!.Value);

                foreach (int sId in refStates)
                {
                    idsToVisit.Enqueue(sId);
                }
            }
            // The states are loaded into the same short-lived context as the result, so they are
            // reached through the result's navigation properties rather than returned.
            return result;
        }

        public Script LoadScript(int id, ScriptLoadType loadType)
        {
            return loadType switch
            {
                ScriptLoadType.Simple => LoadSimpleScript(id),
                ScriptLoadType.Edit => LoadEditableScript(id),
                ScriptLoadType.Run => LoadRunnableScript(id),
                _ => throw new NotImplementedException($"Script load type '{loadType}' is not recognized.")
            };
        }

        private Script LoadSimpleScript(int id)
        {
            return Scripts.Find(id);
        }

        private Script LoadEditableScript(int id)
        {
            return LoadEditableScriptBase(id) ??
                throw new InvalidOperationException($"Cannot find a valid script with id: {id}");
        }

        private Script? LoadEditableScriptBase(int id)
        {
            Script? script = Scripts.Find(id);
            if (script == null)
            {
                return null;
            }

            Entry(script).Collection(sc => sc.Steps).Query()
                    .Include(step => step.Method)
                    .Include(s => s.State)
                    .Include(s => s.ParameterValues)
                    .Include(s => s.Children.OrderBy(x => x.Position))
                    .Load();

            return script;
        }

        private Script? LoadRunnableScript(int id)
        {
            // All methods with parameters and all tables with columns are loaded up front so
            // runnable steps resolve them from the context.
            Methods.Include(m => m.Parameters)
                .Load();
            DataTables.Include(d => d.Columns)
                .Load();

            Script? runnableScript = LoadRunnableScriptBase(id);
            if(runnableScript == null)
            { 
                throw new InvalidOperationException($"Cannot find a valid script with id: {id}");
            }

            if (!runnableScript.IsState)
            {
                var stateIds = runnableScript.Steps
                                                    .Where(static step => step.StateId != null)
                                                    .Select(static step => step.StateId!.Value)
                                                    .ToHashSet();

                // All referenced states are loaded in one call; a state's own states are not
                // followed here.
                LoadRunnableScriptsBase(stateIds.ToArray());
            }

            return runnableScript;
        }

        private Script? LoadRunnableScriptBase(int id)
        {
            return LoadRunnableScriptsBase(id).FirstOrDefault();
        }

        /// <summary>
        /// Loads the scripts with the given ids for running: their steps in position order, linked
        /// as trees, with the parameter values and, for a value tied to a table row, the row's key
        /// cell and its other cells. The methods with their parameters and the tables with their
        /// columns are loaded up front by <see cref="LoadRunnableScript"/>.
        /// </summary>
        private List<Script> LoadRunnableScriptsBase(params int[] ids)
        {
            List<Script> scripts = Scripts.Where(s => ids.Contains(s.Id)).ToList();

            Steps.Where(s => ids.Contains(s.ScriptId))
                .OrderBy(s => s.Position)
                .Include(s => s.ParameterValues.OrderBy(pv => pv.MethodParameter.Position))
                .ThenInclude(pv => pv.Data!)
                .ThenInclude(d => d.RowValues)
                .Load();

            return scripts;
        }
        #endregion LoadScripts

        #region Model Parameters

        /// <summary>
        /// Adds to the <see cref="GetModelParameterTable"/> a new row that contains only pre-validated default values.
        /// This means that <see cref="DataType.String"/> columns will bee assigned <see cref="Data.Value"/> = "", <see cref="DataType.Bool"/>
        /// will be assigned "False" etc. 
        /// </summary>
        /// <param name="scriptName">The new script's name.</param>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="InvalidOperationException"></exception>
        public DtRowData AddModelParametersScriptRow(string scriptName)
        {
            if (string.IsNullOrWhiteSpace(scriptName))
            {
                throw new ArgumentException($"'{nameof(scriptName)}' cannot be null or whitespace.", nameof(scriptName));
            }

            DataTable modelParameterTable = GetModelParameterTable() ??
                                                throw new InvalidOperationException("Could not get model parameters table from DB.");

            LoadColumnData(modelParameterTable);

            // If a row already exists for this name it is returned as it is, so repeated calls
            // never add duplicate rows.
            Data? existingKeyData = GetKeyData(modelParameterTable, scriptName);
            if (existingKeyData != null)
            {
                return DtRowData.Generate(modelParameterTable, existingKeyData);
            }

            DtRowData newScriptRow = CreateNewRowData(modelParameterTable, scriptName);
            // CreateNewRowData may rename the key when it clashes, for example by appending a
            // number, so a changed key means the requested script name could not be used as the
            // row key.
            if (!scriptName.Trim().Equals(newScriptRow.Key.Trim()))
            {
                throw new InvalidOperationException($"Key value '{scriptName}' is already being used by another key.");
            }

            return newScriptRow;
        }

        /// <summary>
        /// Gets <see cref="IDataTableRow"/> with the provided <paramref name="scriptName"/>.
        /// </summary>
        /// <param name="scriptName">Script name key.</param>
        /// <param name="createWhenMissing">When true, creates a new default entry for <paramref name="scriptName"/> when this doesn't exist.</param>
        /// <returns>An <see cref="IDataTableRow"/> if exists, null when <paramref name="scriptName"/> does not exists and false was passed in <paramref name="createWhenMissing"/>.</returns>
        /// <exception cref="InvalidOperationException"></exception>
        public DtRowData? GetModelParametersScriptRow(string scriptName, bool createWhenMissing = false)
        {
            if (string.IsNullOrWhiteSpace(scriptName))
            {
                throw new ArgumentException($"'{nameof(scriptName)}' cannot be null or whitespace.", nameof(scriptName));
            }

            DataTable modelParameterTable = GetModelParameterTable() ??
                                                throw new InvalidOperationException("Could not get model parameters table from DB.");

            LoadColumnData(modelParameterTable);

            Data? existingKeyData = GetKeyData(modelParameterTable, scriptName);
            if (existingKeyData == null)
            {
                if (!createWhenMissing)
                {
                    return null;
                }

                return AddModelParametersScriptRow(scriptName);
            }

            return DtRowData.Generate(modelParameterTable, existingKeyData);
        }

        /// <summary>
        /// Updates an existing model parameter row. If <paramref name="oldName"/> does not exist, a new row is created with the content of <paramref name="newName"/>.
        /// <br/>
        /// <paramref name="newName"/> is required as field txt box validation will not allow two existing scripts or models to have the same name. 
        /// So when <paramref name="oldName"/> is renamed and an existing y model parameter has already <paramref name="newName"/> as value in its single row, the model parameter row of <paramref name="oldName"/> will be renamed as <paramref name="newName"/> 
        /// and the existing model parameter that had <paramref name="newName"/> will be deleted. The validation changed has
        /// been to say "the actual renaming is the old one against the new name in all Scripts and Models", so the <paramref name="oldName"/> model
        /// parameter will be the one renamed and the the current existing one will be the deleted one.
        /// </summary>
        /// <param name="newName">Name to be assigned.</param>
        /// <param name="oldName">Previous key name.</param>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="InvalidOperationException"></exception>
        public void UpdateModelParametersScriptRowName(string newName, string oldName)
        {
            if (string.IsNullOrWhiteSpace(newName))
            {
                throw new ArgumentException($"'{nameof(newName)}' cannot be null or whitespace.", nameof(newName));
            }
            if (string.IsNullOrWhiteSpace(oldName))
            {
                throw new ArgumentException($"'{nameof(oldName)}' cannot be null or whitespace.", nameof(oldName));
            }

            DataTable modelParameterTable = GetModelParameterTable() ??
                                                throw new InvalidOperationException("Could not get model parameters table from DB.");

            LoadColumnData(modelParameterTable);

            // Any row already holding newName is removed first, so the renamed row of oldName
            // becomes the only one with that key.
            if(HasKeyData(modelParameterTable, newName))
            {
                RemoveModelParametersScriptRow(newName);
            }

            Data? oldNameData = GetKeyData(modelParameterTable, oldName);
            if (oldNameData == null)
            {
                AddModelParametersScriptRow(newName);
                return;
            }

            // Only the key value changes; the row's other cells stay attached to the same key
            // data.
            oldNameData.Value = newName;
        }

        /// <summary>
        /// Removes model parameter row from a <see cref="ModelParamTableName"/> using its key name.
        /// </summary>
        /// <param name="scriptName">Key data name.</param>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="Exception"></exception>
        public void RemoveModelParametersScriptRow(string scriptName)
        {
            if (string.IsNullOrWhiteSpace(scriptName))
            {
                throw new ArgumentException($"'{nameof(scriptName)}' cannot be null or whitespace.", nameof(scriptName));
            }

            DataTable modelParameterTable = GetModelParameterTable() ??
                                                throw new InvalidOperationException("Could not get model parameters table from DB.");

            LoadColumnData(modelParameterTable);

            Data? foundKeyData = GetKeyData(modelParameterTable, scriptName);
            if (foundKeyData == null)
            {
                return;
            }

            // Only the key cell is removed, which deletes the row as a whole; the row's other
            // cells follow according to the model's delete behaviour.
            DataValues.Remove(foundKeyData);
        }

        #endregion Model Parameters

        #endregion Scripts

        #region Steps

        public Step CreateStep(string name, Script script, Script? state = null, Step? parent = null, Step? sibling = null,
                                    Method? method = null, bool isExpanded = true, DbNameAddConditions? conditions = null, int insertAt = -1, bool updateLaterSiblingsPosition = true)
        {
            ValidateNameStringContent<Step>(name);

            if (script == null)
            {
                throw new ArgumentNullException(nameof(script));
            }

            conditions ??= DbNameAddConditions.DefaultConditions;
            // Position rule: a root step goes to 0, a step with no sibling is appended at the end
            // of the parent's children, and a step with a sibling goes right after it. For
            // example, a sibling at Position 2 gives 3. A non-default insertAt overrides all
            // three.
            int pos = parent == null ? 0 :
                    sibling == null ? parent.Children.Count : sibling.Position + 1;

            if (insertAt != -1)
            {
                pos = insertAt;
            }
            Step newStep = new(name, script.Id, method?.Id, pos, parent?.Id, state?.Id, GetIndexValue<Step>())
            {
                State = state,
                Script = script,
                Method = method,
                Parent = parent,
                IsSelected = false,
            };

            if (parent != null)
            {

                if(conditions.ValidateName && parent.Children.Count > 0)
                {
                    parent.Children.SetValidName(newStep);
                }

                // Insert throws when pos is greater than the current child count, so insertAt must
                // lie within 0..Children.Count.
                parent.Children.Insert(pos, newStep);

                if (updateLaterSiblingsPosition)
                {
                    // Every child after the new one is shifted up by one. For example, inserting
                    // at 1 into positions 0,1,2 leaves the old 1 and 2 at 2 and 3.
                    foreach (var item in parent.Children.Skip(pos + 1))
                    {
                        item.Position++;
                    }
                }
            }

            if (conditions.AddToDbContext)
            {
                Steps.Add(newStep);
            }

            newStep.IsExpanded = isExpanded;

            return newStep;
        }

        public void DeleteStep(int stepId)
        {
            DeleteStep(Steps.Find(stepId));
        }

        public void DeleteStep(Step? stepToDelete)
        {
            if(stepToDelete == null)
            {
                throw new ArgumentNullException(nameof(stepToDelete));
            }

            // Removing the step from the set alone leaves its siblings' positions unchanged; the
            // loop below renumbers the siblings.
            Steps.Remove(stepToDelete);

            var parent = stepToDelete.Parent;
            if(parent == null)
            {
                return;
            }

            parent.Children.Remove(stepToDelete);
            stepToDelete.Children.Clear();

            // The remaining siblings are renumbered 0..n-1 in list order, so gaps left by the
            // deleted step are closed.
            int pos = 0;
            foreach (Step sibling in parent.Children)
            {
                sibling.Position = pos++;
            }
        }

        #endregion Steps


        #region Users
        #region Concrete ITEUser

        public TEUser CreateUser(ITEUser user, DbNameAddConditions? conditions = null)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            conditions ??= DbNameAddConditions.DefaultConditions;

            // The Id is written onto the caller's object before it is copied or wrapped.
            user.Id = GetIndexValue<TEUser>();
            TEUser result = user as TEUser ?? new(user);

            if (conditions.ValidateName)
            {
                // Only users already tracked in memory are checked for name clashes.
                result.Name = NameDataUtlities.GetValidName(Users.Local.Select(u => u.Name), result.Name);
            }

            if (conditions.AddToDbContext)
            {
                Users.Add(result);
            }

            return result;
        }

        public TEUser CreateUser(string name, string password, WorkerUserLevel accessLevel, DbNameAddConditions? conditions = null)
        {
            ValidateNameStringContent<TEUser>(name);

            if (string.IsNullOrWhiteSpace(password))
            {
                throw new ArgumentException($"'{nameof(password)}' cannot be null or whitespace", nameof(password));
            }

            conditions ??= DbNameAddConditions.DefaultConditions;
            TEUser newUser = new(name, password, accessLevel, GetIndexValue<TEUser>());

            if (conditions.ValidateName)
            {
                Users.Local.SetValidName(newUser);
            }
            if (conditions.AddToDbContext)
            {
                Users.Add(newUser);
            }

            return newUser;
        }

        public void RemoveUser(int userId)
        {
            RemoveUser(Users.Find(userId));
        }

        public void RemoveUser(TEUser? userToDelete)
        {
            if (userToDelete == null)
            {
                throw new ArgumentNullException(nameof(userToDelete));
            }

            Users.Remove(userToDelete);
        }
        #endregion Concrete ITEUser

        #region ITEUser
        public void CreateIUser(ITEUser newUser)
        {
            CreateUser(newUser);
        }

        public void RemoveIUser(int userId)
        {
            RemoveUser(userId);
        }

        public List<ITEUser> GetUsers()
        {
            return Users.ToList<ITEUser>();
        }

        public void UpdateUserData(ITEUser newUserData)
        {
            if (newUserData == null)
            {
                throw new ArgumentNullException(nameof(newUserData));
            }

            TEUser? foundUser = Users.Find(newUserData.Id);
            if (foundUser == null)
            {
                throw new InvalidOperationException($"Could not find a valid user with Id \"{newUserData.Id}\"");
            }

            foundUser.SetData(newUserData);
        }
        #endregion ITEUser
        #endregion Users

        #region Data base operations
        /// <summary>
        /// Saves changes to the database using <see cref="DbContext.SaveChanges()"/>.
        /// </summary>
        public void SaveContextChanges()
        {
            SaveChanges();
        }

        /// <summary>
        /// Applies pending migrations to the existing context.
        /// </summary>
        public static void ApplyPendingMigrationsCustomConnection(string connectionString)
        {
            try
            {
                var appliedMigrations = ApplyPendingMigrationsBaseWithCustomConnection(connectionString);
                // Exceptions are logged and swallowed, so a failed migration never reaches the
                // caller.
                if (appliedMigrations.Any())
                {
                    LogAppliedMigrations(appliedMigrations);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Could not check database migration");
            }
        }

        /// <summary>
        /// Applies pending migrations to the existing context.
        /// </summary>
        public static void ApplyPendingMigrations()
        {
            try
            {
                var appliedMigrations = ApplyPendingMigrationsBase();
                if (appliedMigrations.Any())
                {
                    LogAppliedMigrations(appliedMigrations);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Could not check test exec DB migrations.");
            }

        }

        private static void LogAppliedMigrations(IEnumerable<string> appliedMigrations)
        {
            foreach (var dbMigration in appliedMigrations)
            {
                Log.Information("Migration '{DbMigration}' was applied", dbMigration);
            }
        }

        public static int GetPendingMigrationsCount()
        {
            using TestExecDbContext? context = GenerateContextFromOptions();
            if (context == null)
            {
                return 0;
            }

            var pendingMigrations = context.Database.GetPendingMigrations();
            if (pendingMigrations == null)
            {
                return 0;
            }

            return pendingMigrations.Count();
        }

        private static IEnumerable<string> ApplyPendingMigrationsBase()
        {
            using TestExecDbContext context = GenerateContextFromOptions();

            var pendingMigrations = context.Database.GetPendingMigrations();
            if (pendingMigrations.Any())
            {
                context.Database.Migrate();
            }

            // The pending list is read before Migrate runs, so it names exactly the migrations
            // that were just applied.
            return pendingMigrations;
        }

        private static IEnumerable<string> ApplyPendingMigrationsBaseWithCustomConnection(string connectionString)
        {
            using TestExecDbContext context = GenerateContextWithCustomConnectionString(connectionString);

            var pendingMigrations = context.Database.GetPendingMigrations();
            if (pendingMigrations.Any())
            {
                context.Database.Migrate();
            }

            return pendingMigrations;
        }

        private static TestExecDbContext GenerateContextFromOptions()
        {
            DbContextOptionsBuilder<TestExecDbContext> optionsBuilder = new();
            optionsBuilder.UseMySQL(CustomDbContextBase.GetConnectionString(ConnSettingNameStr));
            return new TestExecDbContext(optionsBuilder.Options);
        }

        private static TestExecDbContext GenerateContextWithCustomConnectionString(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentOutOfRangeException(nameof(connectionString), "Connection string cannot be null or empty");
            }

            DbContextOptionsBuilder<TestExecDbContext> optionsBuilder = new();
            optionsBuilder.UseMySQL(connectionString);
            return new TestExecDbContext(optionsBuilder.Options);
        }
        #endregion Data base operations

        #region Interface Implementations
        #region IDbContextBase

        void IDbContextBase.LoadCollection<TEntity, TProperty>(TEntity entity, Expression<Func<TEntity, IEnumerable<TProperty>>> propertyExpression)
        {
            base.LoadCollection(entity, propertyExpression);
        }
        #endregion IDbContextBase
        #endregion
    }
}
