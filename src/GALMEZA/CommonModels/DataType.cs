namespace GALMEZA.CommonModels;

/// <summary>
/// Type of a table column or method parameter. The int values are stored in the database, so they
/// must never change.
/// </summary>
public enum DataType
{
    Signed = 1,
    Double = 2,
    Unsigned8 = 3,
    Bool = 4,
    String = 5,
    DataSource = 6,
    Hex = 7,
    Key = 8,
    Unsigned = 9,
    Path = 10,
    Message = 11,
    Numeric64 = 12
}
