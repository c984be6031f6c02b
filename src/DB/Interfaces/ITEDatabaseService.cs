using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Databases.Interfaces;
using GALMEZA.Databases.Models;
using GALMEZA.TestExecutive.DB.Models;

namespace GALMEZA.TestExecutive.DB.Interfaces;

/// <summary>
/// Database service for the test executive: entity creation, copying, loading and deletion on top
/// of the context sets.
/// </summary>
public interface ITEDatabaseService : ITEDbContext, IDbContextBase
{
    List<TEntity> Get<TEntity>() where TEntity : class;

    void LoadSet<TEntity>() where TEntity : class;

    /// <summary>
    /// Load methods fill navigation collections of entities already in memory, so callers must run
    /// them before reading those collections.
    /// </summary>
    void LoadParameterValues(Script script);

    void LoadDataValues(DataTable dataTable);

    /// <summary>
    /// Loads key cells together with their row values so rows can be resolved from their key.
    /// </summary>
    void LoadKeysRowValues(DataTable dataTable);

    void LoadColumnData(DataTable dataTable);

    void LoadColumnData(Column column);

    /// <summary>
    /// Adds the columns both to the stored table and to the System.Data.DataTable used for display,
    /// keeping the two in step.
    /// </summary>
    void AddColumns(System.Data.DataTable systemDataTable, DataTable table, List<Column> columnsToAdd);

    DtRowData AddModelParametersScriptRow(string scriptName);

    /// <summary>
    /// With createWhenMissing false, a script with no row in the model parameter table is not given
    /// one.
    /// </summary>
    DtRowData GetModelParametersScriptRow(string scriptName, bool createWhenMissing = false);

    /// <summary>
    /// An insertAt of -1 is the default position; any other value places the column at that index.
    /// </summary>
    Column CreateColumn(string name, DataType type, DataTable dataTable, ColumnCreationConditions? columnConditions = null, DbNameAddConditions? conditions = null, int insertAt = -1);

    Data CreateData(DataTable dataTable, Column column, Data key, object initialValue, DbAddConditions? conditions = null);

    DataTable GetModelParameterTable();

    DataTable CreateModelParameterTable();

    DataTable CreateDataTable(string name, DbNameAddConditions? conditions = null);

    DataTable DuplicateDataTable(string name, DataTable tableToCopy, bool structureOnly = false);

    void CreateIUser(ITEUser newUser);

    Column CreateKeyColumn(DataTable dataTable, DbNameAddConditions? conditions = null);

    Data CreateKeyData(DataTable dataTable, Column column, object initialValue, DbAddConditions? conditions = null);

    Method CreateMethod(string name, DbNameAddConditions? conditions = null);

    MethodParameter CreateMethodParameter(CommonModels.Parameter.ParameterBase parameter, int methodId,
        DbNameAddConditions? conditions = null);

    MethodParameter CreateMethodParameter(CommonModels.Parameter.ParameterBase parameter, Method method,
        DbNameAddConditions? conditions = null);

    DtRowData CreateNewRowData(DataTable table, string? keyValue = null, IEnumerable<IDataTableCell>? explicitRowValues = null,
        DbAddConditions? conditions = null);

    Script CreateScript(string name, bool isState, bool addDefaultSteps = true, bool addToModelParameters = true,
        DbNameAddConditions? conditions = null);

    /// <summary>
    /// When updateLaterSiblingsPosition is true, siblings after insertAt are shifted so that
    /// Position stays a contiguous order within the script.
    /// </summary>
    Step CreateStep(string name, Script script, Script? state = null, Step? parent = null, Step? sibling = null,
        Method? method = null,
        bool isExpanded = true, DbNameAddConditions? conditions = null, int insertAt = -1,
        bool updateLaterSiblingsPosition = true);

    TEUser CreateUser(ITEUser user, DbNameAddConditions? conditions = null);

    TEUser CreateUser(string name, string password, WorkerUserLevel accessLevel,
        DbNameAddConditions? conditions = null);

    void DeleteColumn(Column colToDelete);

    void DeleteColumn(int columnId);

    void DeleteDataTable(DataTable dataTableToDelete);

    void DeleteDataTable(int dataTableId);

    void DeleteMethod(int methodId);

    void DeleteMethod(Method methodToDelete);

    void DeleteMethodParameter(int methodParamId);

    void DeleteMethodParameter(MethodParameter paramToDelete);

    /// <summary>
    /// softMode selects how the script is removed; deleteFromModelParamTable also removes its row
    /// from the model parameter table.
    /// </summary>
    void DeleteScript(int scriptId, bool softMode, bool deleteFromModelParamTable = true);

    void DeleteScript(Script scriptToDelete, bool softMode, bool deleteFromModelParamTable = true);

    void DeleteStep(int stepId);

    void DeleteStep(Step stepToDelete);

    DataTable DuplicateDataTable(DataTable table, DbNameAddConditions? conditions = null);

    /// <summary>
    /// Copies the script under a new name; loadPVentities decides whether parameter value entities
    /// are loaded before copying.
    /// </summary>
    Script DuplicateScript(string name, Script toCopy, bool loadPVentities = false,
        bool addToModelParameters = true, bool copyModelParametersContent = true);

    IQueryable<Method> GetExistingMethods();

    /// <summary>
    /// NoTracking queries return entities the context does not track, so changes made to them are
    /// not saved by SaveContextChanges.
    /// </summary>
    IQueryable<Method> GetExistingMethodsNoTracking();
    IQueryable<Script> GetExistingScripts(bool isState);

    IQueryable<Script> GetExistingScriptsNoTracking(bool isState);

    List<ITEUser> GetUsers();

    void LoadAllScriptCurrentData(Script script);

    /// <summary>
    /// Loads a <see cref="Script"/> from the database based on its id (null by default), the <see cref="Step"/> childs and Parent entities. 
    /// </summary>
    /// <remarks>
    /// This method loads each step based on the <see cref="Step.Position"/> in <see cref="Script.Steps"/>, the user should 
    /// create <see cref="Step"/> entities with the appropriate position values.
    /// </remarks>
    /// <param name="id">The Id of the entity in the database.</param>
    /// <param name="loadType"><see cref="ScriptLoadType"/> Determines what type of Loading this script requires.</param>
    Script? LoadScript(int id, ScriptLoadType loadType);

    /// <summary>
    /// Loads a <see cref="DataTable"/> from the database based on its id (null by default).
    /// </summary>
    /// <param name="id">The Id of the entity in the database.</param>
    public DataTable? LoadTable(int id);

    /// <summary>
    /// Loads both the key and all <see cref="Column.DataValues"/> of a given <see cref="DataTable"/> based on its properties (table id or name). 
    /// </summary>
    /// <param name="table">The table to load.</param>
    /// <param name="loadPPValues">If true, will force this instance to load the <see cref="ParameterValue"/>(s) of this instance's
    /// <see cref="Data.ParameterValues"/> if it is a custom message with at least one message parameter.</param>
    public void LoadTable(ref DataTable table, bool loadPPValues = false);

    Task LoadTableAsync(DataTable table, bool loadPPValues = false);

    void ParameterValueCopy(Step stepToFill, IEnumerable<ParameterValue> parametersToCopy, bool loadRelatedEntities);

    /// <summary>
    /// Copies a step tree under owner and parent; initialPos of -1 is the default position, and
    /// betweenContexts marks a source taken from another context.
    /// </summary>
    Step RecursiveStepCopy(Script owner, 
        Step? parent, 
        IEnumerable<Step> stepSource,
        int initialPos = -1, bool betweenContexts = false, bool loadPVentities = true, bool validateName = false, bool updateLaterSiblingsPosition = true);

    void RemoveIUser(int userId);

    void RemoveUser(int userId);

    void RemoveUser(TEUser userToDelete);

    /// <summary>
    /// Nothing created, changed or deleted through this service reaches the database until this is
    /// called.
    /// </summary>
    void SaveContextChanges();

    void UpdateUserData(ITEUser newUserData);
    public void LoadRowValues(Data data);

    void LoadScriptSteps(Script script, bool includeSPV = false);

    DataTable LoadModelParameterwRow(string modelName);
    void LoadMethodParameters(Method method);
    void LoadMethodSteps(Method method);
}
