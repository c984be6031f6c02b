namespace GALMEZA.CommonModels.Interfaces;

/// <summary>
/// Marks a model (a test case or a state) that a runner can read.
/// </summary>
public interface ITEReadableModel
{
}
