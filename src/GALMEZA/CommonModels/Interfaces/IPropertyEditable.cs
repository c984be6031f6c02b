namespace GALMEZA.CommonModels.Interfaces;

/// <summary>
/// Marks an item whose properties are edited in a property grid.
/// </summary>
public interface IPropertyEditable
{
}
