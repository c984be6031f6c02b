namespace GALMEZA.TestExecutive.DB;

/// <summary>
/// Determines when a <see cref="IComparableStep"/> should execute its <see cref="IComparableStep.Children"/>. 
/// </summary>
public enum ChildrenExecuteCondition
{
    /// <summary>
    /// Execute the children regardless of this step execution result.
    /// </summary>
    Always,
    /// <summary>
    /// Execute the children only if this step execution passed.
    /// </summary>
    IfPassed,
    /// <summary>
    /// Execute the children only if this step execution failed.
    /// </summary>
    IfFailed
}
