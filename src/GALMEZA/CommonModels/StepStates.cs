namespace GALMEZA.CommonModels.Tests;

/// <summary>
/// Whether a step's timeout was reached when it failed; NotRelevant when the step is not rerun.
/// </summary>
public enum StepTimeoutState
{
    NotRelevant,
    NotReached,
    Reached
}

/// <summary>
/// Whether a step's maximum attempts were reached when it failed; NotRelevant when the step is not
/// rerun.
/// </summary>
public enum StepMaxAttemptsState
{
    NotRelevant,
    NotReached,
    Reached
}
