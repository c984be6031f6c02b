namespace GALMEZA.CommonModels.Interfaces;

/// <summary>
/// The result of a step in a test run. Results that are not kept in a tree have no parent and no
/// children.
/// </summary>
public interface ITEStepResult
{
    ITEStepResult? Parent => null;

    IEnumerable<ITEStepResult> Children => [];
}
