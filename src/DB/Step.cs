/*
 * A test step entity mapped to the step table, combining persisted settings and foreign keys with
 * transient view state that raises change notifications through SetProperty. Steps form a tree
 * through Parent and Children, and the expansion, execution-highlight and collapse helpers work by
 * walking up the Parent chain. GenerateStepParameters turns the user-visible parameter values into
 * StepParameter objects; a parameter that references a data cell takes the value of that row's
 * "Value" column and carries the whole row as a DataSourceContainer. ChangeMethod and ChangeState
 * keep each navigation property in step with its foreign key, and ChangeMethod rebuilds the
 * parameter values.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Extensions;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.MVVM;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics;
using GALMEZA.TestExecutive.DB.Models;
using Serilog;
using DataType = GALMEZA.CommonModels.DataType;

#pragma warning disable CS8618 // Non-nullable field must contain a non-null value when exiting constructor. Consider declaring as nullable.

namespace GALMEZA.TestExecutive.DB
{
    /// <summary>
    /// One static state/method call with concrete parameter value.
    /// </summary>
    [Table("step")]
    [DebuggerDisplay("{Name}, Id: {Id}")]
    public partial class Step : BindableBase, IKeyData, INameData, ICloneable, ISearchableItem, IPositionable, IComparableStep, IBasicTreeNode
    {
        #region PersistedMembers

        public int Id { get; set; }

        [Column("Script_id")]
        public int ScriptId { get; set; }

        /// <summary>
        /// Null when the step has no method; ChangeMethod sets this together with Method.
        /// </summary>
        [Column("Method_id")]
        public int? MethodId { get; set; }

        /// <summary>
        /// Key of the Script held in State; ChangeState keeps both in step, and null means no
        /// state.
        /// </summary>
        [Column("State_id")]
        public int? StateId { get; set; }

        // Parent
        [Column("Step_id_parent")]
        public int? StepIdParent { get; set; }

        [NotMapped]
        private string _name;

        /// <summary>
        /// Also returned by SearchProperty, so searches match on this name.
        /// </summary>
        [Required]
        [StringLength(200)]
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        /// <summary>
        /// Treated as the step's index in Parent.Children by GetClosestSelection, and added up
        /// along the parent chain by GlobalPos.
        /// </summary>
        public int Position { get; set; }

        [NotMapped]
        private bool _isEnabled;

        [Column("Is_enabled")]
        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        private int _timeout;
        public int Timeout
        {
            get => _timeout;
            set => SetProperty(ref _timeout, value);
        }

        [NotMapped]
        private int _maxAttempts;

        [Column("Max_attempts")]
        public int MaxAttempts
        {
            get => _maxAttempts;
            set => SetProperty(ref _maxAttempts, value);
        }

        [NotMapped]
        private bool _reportResults;

        [Column("Report_results")]
        public bool ReportResults
        {
            get => _reportResults;
            set => SetProperty(ref _reportResults, value);
        }

        [NotMapped]
        private bool _discardGroupOnFail;

        [Column("Discard_group_on_fail")]
        public bool DiscardGroupOnFail
        {
            get => _discardGroupOnFail;
            set => SetProperty(ref _discardGroupOnFail, value);
        }

        [NotMapped]
        private bool _runUntilPassed;

        [Column("Run_until_passed")]
        public bool RunUntilPassed
        {
            get => _runUntilPassed;
            set => SetProperty(ref _runUntilPassed, value);
        }

        private ChildrenExecuteCondition _execChildrenCondition;

        /// <summary>
        /// Defaults to Always; also set indirectly when SelectedExecutionOption is given an option
        /// whose Context is a ChildrenExecuteCondition.
        /// </summary>
        [Column("Execute_children_cond")]
        public ChildrenExecuteCondition ExecChildrenCond
        {
            get => _execChildrenCondition;
            set => SetProperty(ref _execChildrenCondition, value);
        }

        private bool _useChildrenResult;

        [Column("Use_children_result")]
        public bool UseChildrenResult
        {
            get => _useChildrenResult;
            set => SetProperty(ref _useChildrenResult, value);
        }

        #endregion

        #region PersistedNavigation

        private Method _method;
        public virtual Method Method
        {
            get => _method;
            set => SetProperty(ref _method, value);
        }

        /// <summary>
        /// A state is itself a Script, keyed by StateId.
        /// </summary>
        private Script _state;
        // State
        public virtual Script State
        {
            get => _state;
            set => SetProperty(ref _state, value);
        }

        //Parameter values
        private ObservableCollection<ParameterValue> _parameterValues;
        /// <summary>
        /// Rebuilt by CreateParameterValues whenever ChangeMethod switches to a different method,
        /// giving one entry per method parameter.
        /// </summary>
        public virtual ObservableCollection<ParameterValue> ParameterValues
        {
            get => _parameterValues;
            set => SetProperty(ref _parameterValues, value);
        }

        public virtual Script Script { get; set; }
        public virtual Step Parent { get; set; }
        public virtual ObservableCollection<Step> Children { get; set; }

        /// <summary>
        /// These explicit implementations expose the same Parent and Children to code that walks
        /// IBasicTreeNode trees.
        /// </summary>
        IBasicTreeNode IBasicTreeNode.Parent => Parent;

        IEnumerable<IBasicTreeNode> IBasicTreeNode.Children => Children;
        #endregion


        #region TransientMemberwStorageBinding
        /// <summary>
        /// Null means no result: the constructor and ClearPassedFlag set it to null, and
        /// SetPassedFlag sets true or false.
        /// </summary>
        private bool? _passed;

        [NotMapped]
        public bool? Passed
        {
            get => _passed;
            set => SetProperty(ref _passed, value);
        }

        private bool _hasBreakpoint;

        [NotMapped]
        public bool HasBreakpoint
        {
            get => _hasBreakpoint;
            set => SetProperty(ref _hasBreakpoint, value);
        }

        private bool _isHit;

        [NotMapped]
        public bool IsHit
        {
            get => _isHit;
            set
            {
                // The parent's IsExecutingChildren is updated before this step's own flag, and
                // that setter climbs further, so marking step C under B under A sets B and then A
                // as executing children; clearing the hit clears them the same way.
                if (Parent != null && Parent.IsExecutingChildren != value)
                {
                    Parent.IsExecutingChildren = value;
                }

                SetProperty(ref _isHit, value);
            }
        }

        private bool _isExecutingChildren;
        [NotMapped]
        public bool IsExecutingChildren
        {
            get => _isExecutingChildren;
            set
            {
                // The inequality check stops the climb at the first ancestor that already holds
                // the value.
                if (Parent != null && Parent.IsExecutingChildren != value)
                {
                    Parent.IsExecutingChildren = value;
                }

                SetProperty(ref _isExecutingChildren, value);
            }
        }

        [NotMapped]
        public bool HasEnabledChildren => Children?.Any(s => s.IsEnabled) == true;

        private bool _isExpanded;
        [NotMapped]
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                // Only expanding climbs: setting true expands each collapsed ancestor in turn,
                // while collapsing leaves the parents untouched.
                if (value && Parent != null && !Parent.IsExpanded)
                {
                    Parent.IsExpanded = value;
                }

                SetProperty(ref _isExpanded, value);
            }
        }

        private bool _isSelected;
        [NotMapped]
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        [NotMapped]
        public bool IsRoot => !StepIdParent.HasValue || IsEnterOrLeave;

        /// <summary>
        /// Setting the parent's IsExpanded also expands every collapsed ancestor above it, through
        /// that property's setter.
        /// </summary>
        public void ExpandParent()
        {
            if (Parent == null)
            {
                return;
            }
            Parent.IsExpanded = true;
        }

        public void SetPassedFlag(bool passed)
        {
            Passed = passed;
        }

        public void ClearPassedFlag()
        {
            Passed = null;
        }

        /// <summary>
        /// Works on the step argument rather than on this instance. Moving up one parent at a time,
        /// it clears selection, expansion and search marks until it reaches a step under
        /// desiredParentId; for example, with desiredParentId 5, a step whose StepIdParent is 5 and
        /// that has a parent returns at once without changes.
        /// </summary>
        public void CollapseUntilCommonParent(Step step, int? desiredParentId)
        {
            if (step != null && step.Parent != null && step.StepIdParent == desiredParentId)
            {
                return;
            }

            step.IsSelected = false;
            step.IsExpanded = false;
            step.IsSearchHit = false;
            step.SearchQuery = string.Empty;

            // The walk stops before a root parent, so the root itself keeps its state.
            if (step.Parent.IsRoot)
            {
                return;
            }
            CollapseUntilCommonParent(step.Parent, desiredParentId);
        }

        public void CollapseParent()
        {
            CollapseParent(Parent);
        }

        /// <summary>
        /// Recursion runs all the way to the top; root steps, Enter and Leave included, keep their
        /// expansion and selection, but the walk still continues past them.
        /// </summary>
        void CollapseParent(Step step)
        {
            if (step == null)
            {
                return;
            }

            if (!step.IsRoot)
            {
                step.IsExpanded = false;
                step.IsSelected = false;
            }

            CollapseParent(step.Parent);
        }

        /// <summary>
        /// Adds this step's Position to the Position of every ancestor; for example, Position 2
        /// under a parent at 1 under a root at 0 gives 3.
        /// </summary>
        public int GlobalPos()
        {
            var parent = Parent;
            var pos = Position;
            while (parent != null)
            {
                pos += parent.Position;
                parent = parent.Parent;
            }

            return pos;
        }

        /// <summary>
        /// The list is built from this step upward and then reversed, so for A &gt; B &gt; C called
        /// on C the result is A, B, C.
        /// </summary>
        public IEnumerable<Step> GetStepNodePath()
        {
            var nodePath = new List<Step>();
            var currentNode = this;
            while (true)
            {
                nodePath.Add(currentNode);
                if (currentNode.Parent == null)
                {
                    break;
                }
                currentNode = currentNode.Parent;
            }

            nodePath.Reverse();
            return nodePath;
        }

        [NotMapped]
        public bool IsEnterOrLeave { get; set; }
        #endregion

        #region SearchRelatedMembers
        private bool _isSearchHit;

        [NotMapped]
        public bool IsSearchHit
        {
            get => _isSearchHit;
            set => SetProperty(ref _isSearchHit, value);
        }

        private bool _isCut;

        [NotMapped]
        public bool IsCut
        {
            get => _isCut;
            set => SetProperty(ref _isCut, value);
        }

        private string _searchQuery;

        [NotMapped]
        public string SearchQuery
        {
            get => _searchQuery;
            set => SetProperty(ref _searchQuery, value);
        }
        #endregion

        #region ExecutionTabBindings
        private bool _isReadOnly;

        [NotMapped]
        public bool IsReadOnly
        {
            get => _isReadOnly;
            set => SetProperty(ref _isReadOnly, value);
        }

        private ObjectWrapperModel _selectedExecutionOption;
        [NotMapped]
        public ObjectWrapperModel SelectedExecutionOption
        {
            get => _selectedExecutionOption;
            set
            {
                // An option with a null Context leaves ExecChildrenCond unchanged; any other
                // Context is cast to ChildrenExecuteCondition, and the cast throws
                // InvalidCastException for a value of another type.
                if (value.Context != null)
                {
                    ExecChildrenCond = (ChildrenExecuteCondition)value.Context;
                }

                SetProperty(ref _selectedExecutionOption, value);
            }
        }
        #endregion

        public string SearchProperty => Name;

        /// <summary>
        /// GetDataSourceContainer matches this column name without regard to case when it
        /// substitutes a parameter value from a data row.
        /// </summary>
        public const string DataTableReplaceColumnName = "Value";


        public static readonly string MainStepName = "Main";
        public static readonly string StateEnterStepName = "Enter";
        public static readonly string StateLeaveStepName = "Leave";

        /// <summary>
        /// Gives a new step its defaults: enabled, one attempt, results reported, Timeout 0,
        /// children always executed, not expanded, not selected, and Passed cleared to null.
        /// </summary>
        public Step()
        {
            // Needed so that the new items can be bound
            Children = new ObservableCollection<Step>();
            ParameterValues = new ObservableCollection<ParameterValue>();

            IsEnabled = true;
            MaxAttempts = 1;
            DiscardGroupOnFail = false;
            ReportResults = true;
            Timeout = 0;
            RunUntilPassed = false;
            UseChildrenResult = false;
            ExecChildrenCond = ChildrenExecuteCondition.Always;
            IsExpanded = false;
            IsReadOnly = false;
            IsSelected = false;
            ClearPassedFlag();
        }
#pragma warning restore CS8618 // Non-nullable field must contain a non-null value when exiting constructor. Consider declaring as nullable.

        /// <summary>
        /// Chains to the parameterless constructor for defaults and sets only the ids; Id is
        /// newStepIdx, which is -1 when it is left out, and the Method, State and Parent
        /// navigations stay null.
        /// </summary>
        public Step(string name, int scriptId, int? methodId,
            int position, int? parentId = null, int? stateId = null, int newStepIdx = -1) : this()
        {
            Name = name;
            Id = newStepIdx;

            ScriptId = scriptId;
            StepIdParent = parentId;
            StateId = stateId;
            Position = position;

            MethodId = methodId;
        }

        /// <summary>
        /// Duplicates an existing Step: a shallow copy sharing the Method, State, Script, Parent,
        /// children and parameter values with the source; Id is left at 0.
        /// </summary>
        public Step(Step basedOn)
        {
            // Does not chain to the parameterless constructor, so transient state such as
            // IsSelected, IsExpanded and Passed keeps its type default instead of being copied;
            // Children and ParameterValues are new collections that hold the same elements.
            Name = basedOn.Name;
            ScriptId = basedOn.ScriptId;
            MethodId = basedOn.MethodId;
            StateId = basedOn.StateId;
            StepIdParent = basedOn.StepIdParent;
            Position = basedOn.Position;
            IsEnabled = basedOn.IsEnabled;
            Timeout = basedOn.Timeout;
            MaxAttempts = basedOn.MaxAttempts;
            ReportResults = basedOn.ReportResults;
            DiscardGroupOnFail = basedOn.DiscardGroupOnFail;
            RunUntilPassed = basedOn.RunUntilPassed;
            ExecChildrenCond = basedOn.ExecChildrenCond;
            UseChildrenResult = basedOn.UseChildrenResult;
            Method = basedOn.Method;
            State = basedOn.State;
            Script = basedOn.Script;
            Parent = basedOn.Parent;
            Children = new ObservableCollection<Step>(basedOn.Children);
            ParameterValues = new ObservableCollection<ParameterValue>(basedOn.ParameterValues);
        }

        /// <summary>
        /// Uses the copy constructor, so the clone is shallow in the same way.
        /// </summary>
        public object Clone() => new Step(this);

        /// <summary>
        /// Clears first and then adds one ParameterValue per parameter of Method, each built with
        /// the step's current Id; when Method is null the list is left empty.
        /// </summary>
        public void CreateParameterValues()
        {
            ParameterValues.Clear();

            if (Method == null)
            {
                return;
            }

            foreach (var param in Method.Parameters)
            {
                ParameterValues.Add(new ParameterValue(Id, param));
            }
        }

        public void ChangeMethod(Method method)
        {
            // A different instance with the same Id is also a no-op, which keeps the existing
            // parameter values and any edits made to them.
            if (method != null && method.Id == MethodId)
            {
                return;
            }

            // A null method clears MethodId and empties ParameterValues.
            Method = method;
            MethodId = method?.Id;
            CreateParameterValues();
        }

        public void ChangeState(Script state)
        {
            // A null state clears both State and StateId.
            State = state;
            StateId = state?.Id;
        }

        /// <summary>
        /// Move topmost step item among children collection, if item can be moved in the given direction.
        /// </summary>
        /// <returns>True if Step has been moved, False if it has not.</returns>
        public bool Move(bool moveUp)
        {
            // Both checks throw instead of returning false; the result of the MoveOnce extension
            // on the parent's children is returned as it is.
            if (Parent == null)
            {
                throw new InvalidOperationException("Step parent is null, cannot move.");
            }

            if (Parent.Children == null || !Parent.Children.Any())
            {
                throw new InvalidOperationException("Parent children collection is empty.");
            }

            return Parent.Children.MoveOnce(this, moveUp);
        }

        /// <summary>
        /// Returns null and changes nothing when there is no parent. An only child selects its
        /// parent; otherwise a step at Position 0 takes the next sibling and any other step the
        /// previous one, so Position 3 selects Parent.Children[2]. Position must therefore match
        /// the step's index among its siblings.
        /// </summary>
        public Step GetClosestSelection(bool select = true, bool expand = true)
        {
            var selectedStep = this;
            if (Parent == null)
            {
                return null;
            }
            Step newlySelectedStep = selectedStep.Parent;

            if (selectedStep.Parent.Children.Count > 1)
            {
                int direction = selectedStep.Position == 0 ? +1 : -1;
                newlySelectedStep = selectedStep.Parent.Children[selectedStep.Position + direction];
            }
            newlySelectedStep.IsSelected = select;
            newlySelectedStep.IsExpanded = expand;

            return newlySelectedStep;
        }

        public IEnumerable<StepParameter> GenerateStepParameters()
        {
            // Only user-visible values are kept, and the result array has exactly this many slots.
            List<ParameterValue> notFilteredValues = ParameterValues.Where(pv => pv.IsUserVisible).ToList(); // Grid Visible only parameters
            StepParameter[] stepParams = new StepParameter[notFilteredValues.Count];

            // Each iteration writes only its own slot i, so the output keeps the order of
            // ParameterValues even though iterations run in parallel.
            Parallel.ForEach(notFilteredValues, (paramValue, state, i) =>
                {
                    var valueType = paramValue.MethodParameter.DataType;
                    var name = paramValue.MethodParameter.Name;
                    var value = paramValue.Value;
                    DataSourceContainer dataSource = null;

                    // A DataSource parameter with no DataId is only logged; it keeps its own value
                    // and gets a null data source.
                    if (valueType == DataType.DataSource)
                    {
                        if (!paramValue.DataId.HasValue)
                        {
                            Log.Debug("Parameter value '{StepParameterName}' for step '{StepName}', Id: {StepId} has data type {ParamValueType} but no data is provided.", name, Name, Id, valueType);
                        }
                    }

                    // Any parameter with a DataId, whatever its type, gets a data source and may
                    // have its value replaced.
                    if (paramValue.DataId.HasValue)
                    {
                        dataSource = GetDataSourceContainer(this, paramValue, ref value);
                    }

                    stepParams[i] = new StepParameter(name, value, valueType, dataSource);
                }
            );

            return stepParams;
        }

        /// <summary>
        /// Copies every cell of the referenced row into a column-name dictionary and replaces value
        /// with the cell from the "Value" column. For a row with Value "3.3" and Unit "V", value
        /// becomes "3.3" and the container holds both entries, along with the table name and the
        /// referenced cell's own value. A blank column name throws InvalidOperationException, and
        /// an exact duplicate name makes Dictionary.Add throw.
        /// </summary>
        static DataSourceContainer GetDataSourceContainer(Step stepToRun, ParameterValue parameterValue, ref string value)
        {
            if (parameterValue is null)
                throw new ArgumentNullException(nameof(parameterValue));

            var dataValues = parameterValue.Data;

            if (dataValues is null)
                throw new ArgumentException("Parameter value does not contain a referenced data.", nameof(parameterValue));

            var columnValues = new Dictionary<string, string>();
            bool valueInDatasourceFound = false;

            foreach (var columnValue in dataValues.RowValues)
            {
                var colName = columnValue.Column.Name;

                if (string.IsNullOrWhiteSpace(colName))
                {
                    throw new InvalidOperationException($"Table '{dataValues.DataTable.Name}' contains a column with no name.");
                }

                columnValues.Add(colName, columnValue.Value);
                // Columns named "Value" and "value" are different dictionary keys, so both can be
                // present; the flag makes only the first one in row order replace the parameter
                // value.
                if (!valueInDatasourceFound && string.Equals(colName, DataTableReplaceColumnName, StringComparison.OrdinalIgnoreCase))
                {
                    value = GetDataBasedValueAndLog(parameterValue, columnValue, stepToRun.Name);

                    Log.Debug("Parameter value '{StepParameterName}' for step '{StepName}' has changed its value to table-stored value '{ParameterValue}'", parameterValue.MethodParameter.Name, stepToRun.Name, value);

                    valueInDatasourceFound = true;
                }
            }

            return new DataSourceContainer(dataValues.DataTable.Name, dataValues.Value, columnValues);
        }

        /// <summary>
        /// Returns the table cell's string unchanged: when the parameter and column data types
        /// differ, a warning is logged but no conversion takes place.
        /// </summary>
        static string GetDataBasedValueAndLog(ParameterValue parameterValue, Data dataCellToAssign, string stepToRunName)
        {
            var valueType = parameterValue.MethodParameter.DataType;
            var dbType = dataCellToAssign.Column.DataType;
            var tableValue = dataCellToAssign.Value;
            var key = dataCellToAssign.Key.Value;
            var column = dataCellToAssign.Column.Name;
            var tableName = dataCellToAssign.DataTable.Name;
            Log.Debug("Parameter value is about to be changed with table-stored value in column '{ColumnName}', row '{RowName}', DT '{DataTableName}'.", column, key, tableName);

            if (valueType != dbType)
            {
                Log.Warning("Parameter value '{StepParameterName}' for step '{StepName}' has different data type than the table-stored value in column '{ColumnName}', row '{RowName}', DT '{DataTableName}' (Column type: {ColumnType}, Parameter Type: {ParamValueType}). Value '{ValueToAssign}' will be assigned.", parameterValue.MethodParameter.Name, stepToRunName, column, key, tableName, dbType, valueType, tableValue);

            }

            return tableValue;
        }
    }
}
