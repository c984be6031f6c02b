using GALMEZA.CommonModels.Editor;

namespace GALMEZA.CommonModels.Extensions;

public static class DataTypeExtensions
{
    /// <summary>
    /// The type's default value as stored text: "0" for numbers, "False" for Bool, "00" for Hex and
    /// an empty string for text types.
    /// </summary>
    public static string ToStringValue(this DataType dataType) => dataType switch
    {
        DataType.Signed or DataType.Double or DataType.Unsigned8 or DataType.Unsigned or DataType.Numeric64 => "0",
        DataType.Bool => bool.FalseString,
        DataType.Hex => "00",
        _ => string.Empty
    };

    /// <summary>
    /// The type of a System.Data column that holds cells of this type, as made by the editor items.
    /// </summary>
    public static Type ToSystemDataTableType(this DataType dataType) => dataType switch
    {
        DataType.Key => typeof(EditorKeyItem),
        DataType.Signed => typeof(EditorSignedItem),
        DataType.Double => typeof(EditorDoubleItem),
        DataType.Unsigned8 or DataType.Unsigned => typeof(EditorUnsignedItem),
        DataType.Bool => typeof(EditorBoolItem),
        DataType.Path => typeof(EditorPathItem),
        DataType.Message => typeof(EditorMessageItem),
        DataType.Hex => typeof(EditorHexItem),
        DataType.String => typeof(EditorStringItem),
        _ => typeof(string)
    };
}
