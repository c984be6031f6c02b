namespace GALMEZA.CommonModels.Interfaces;

/// <summary>
/// A value that a step gives to an <see cref="IParameter"/>.
/// </summary>
public interface IParamValue
{
}
