namespace GALMEZA.CommonModels.Interfaces;

/// <summary>
/// A named parameter and the values that steps give it.
/// </summary>
public interface IParameter : INameData
{
    IEnumerable<IParamValue> ParameterValues { get; }
}
