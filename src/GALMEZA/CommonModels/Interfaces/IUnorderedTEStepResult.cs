namespace GALMEZA.CommonModels.Interfaces;

/// <summary>
/// The result of one step attempt, without its place in the run.
/// </summary>
public interface IUnorderedTEStepResult
{
}
