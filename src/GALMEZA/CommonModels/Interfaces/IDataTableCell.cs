namespace GALMEZA.CommonModels.Interfaces;

/// <summary>
/// A cell of a table row: its column's name and its text value.
/// </summary>
public interface IDataTableCell
{
    string? ColumnName { get; }

    string Value { get; }
}
