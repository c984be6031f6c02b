using GALMEZA.Databases.Interfaces;

namespace GALMEZA.CommonModels.Interfaces;

/// <summary>
/// Read side of a table cell: its text value plus the other cells in the same row.
/// </summary>
public interface IReadableCellData
{
    /// <summary>
    /// A string representation of the value of this object.
    /// In a model parameter, represents its value.
    /// This property is shadowed and thus must always be valid.
    /// </summary>
    public string Value { get; set; }

    /// <summary>
    /// All the items that are in the same column of this data and/or parameter value as this data.
    /// This is used to check if we are adding a key <see cref="Data"/> to a table that doesn't have one or
    /// fill a <see cref="ParameterValue"/> to a <see cref="Method"/> with an empty set of parameters. 
    /// </summary>
    public IEnumerable<IDataTableCell> RowValues { get; }
}
