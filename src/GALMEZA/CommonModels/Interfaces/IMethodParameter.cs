namespace GALMEZA.CommonModels.Interfaces;

/// <summary>
/// Marks a parameter of a method.
/// </summary>
public interface IMethodParameter
{
}
