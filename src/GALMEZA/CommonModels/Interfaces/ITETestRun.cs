namespace GALMEZA.CommonModels.Interfaces;

/// <summary>
/// A run of a script and the results of its steps.
/// </summary>
public interface ITETestRun
{
    IEnumerable<ITEStepResult> StepResults { get; }
}
