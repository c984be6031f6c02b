using GALMEZA.TestExecutive.DB;

namespace GALMEZA.CommonModels.Interfaces;

/// <summary>
/// Shape of a step inside a Script, shared so steps can be compared and copied without the concrete
/// Step type.
/// </summary>
public interface IComparableStep : IKeyData
{
    /// <summary>
    /// The script associated to this Step, can be null if its only intent is to group other steps
    /// whose are set with <see cref="UseChildrenResult"/>. 
    /// </summary>
    Method? Method { get; set; }
    
    /// <summary>
    /// The <see cref="DB.Script"/> that this Step is parent to. 
    /// </summary>
    Script State { get; set; }

    /// <summary>
    /// Determines if this step will be executed or skipped.
    /// </summary>
    bool IsEnabled { get; set; }

    /// <summary>
    /// This <see cref="IComparableStep"/> position within its owner's <see cref="Script.Steps"/>.
    /// This can be used to label this step if <see cref="INameData.Name"/> is null.
    /// </summary>
    int Position { get; set; }

    /// <summary>
    /// If set as a summary, if this Step fails, will break from the parent and show this step as the reason.  
    /// </summary>
    bool DiscardGroupOnFail { get; set; }

    /// <summary>
    /// Determines when should this Step execute its children.
    /// </summary>
    ChildrenExecuteCondition ExecChildrenCond { get; set; }

    /// <summary>
    /// When true, will run this <see cref="Method"/> associated to this Step until passes or until the max attempts
    /// have been reached.
    /// </summary>
    /// <remarks>If used by a <see cref="DiscardGroupOnFail"/> step that is run multiple times and one pass will stop looping
    /// (<see cref="RunUntilPassed"/> == true) and not discarding the  group.</remarks>
    bool RunUntilPassed { get; set; }

    /// <summary>
    /// Used in complement with <see cref="RunUntilPassed"/>. Determines a max number of attempts to run this
    /// step until pass (if <see cref="RunUntilPassed"/> is true).
    /// </summary>
    int MaxAttempts { get; set; }

    /// <summary>
    /// Determines a time in seconds to wait until exiting execution.
    /// </summary>
    int Timeout { get; set; }

    /// <summary>
    /// Determines if the result of the execution of this instance will be the result of the execution
    /// of all of its <see cref="Children"/> executions (aside from <see cref="IComparableStep"/> with <see cref="DiscardGroupOnFail"/> = true.
    /// </summary>
    /// <remarks>Typically used only by <see cref="IComparableStep"/> with no <see cref="Method"/></remarks>
    bool UseChildrenResult { get; set; }

    /// <summary>
    /// Determines if the result of this <see cref="IComparableStep"/> and its sub steps results will be
    /// reported at the given stage (i.e. at the <see cref="Script"/> 'State' or at the individual step level).
    /// </summary>
    bool ReportResults { get; set; }
}
