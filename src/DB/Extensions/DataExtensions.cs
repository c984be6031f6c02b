using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Editor;
using GALMEZA.CommonModels.Extensions;
using GALMEZA.Extensions;
using GALMEZA.Utilities;
using Serilog;

namespace GALMEZA.TestExecutive.DB.Extensions;

/// <summary>
/// Helpers that read and rewrite the string stored in a Data cell according to the DataType of the
/// cell's column.
/// </summary>
public static class DataExtensions
{
    private const string KeyName = "Key";

    /// <summary>
    /// Tries to extract the object from string data depending on its column <see cref="DataType"/>. 
    /// </summary>
    /// <param name="data">The object to convert from.</param>
    /// <returns>The <see cref="object"/> instance of the same type as its <see cref="Data.Column"/>.</returns>
    public static object ToObject(this Data data)
    {
        // Typed columns parse the stored string, so a value that does not fit the column type
        // reaches the caller as whatever Parse does on bad input; text-like and unknown types
        // return the raw string.
        return data.Column.DataType switch
        {
            DataType.Signed => data.Value.Parse<int>(),
            DataType.Unsigned => data.Value.Parse<ulong>(),
            DataType.Double => data.Value.Parse<double>(),
            DataType.Unsigned8 => data.Value.Parse<byte>(),
            DataType.Bool => data.Value.Parse<bool>(),
            DataType.Hex or DataType.String or DataType.Path or DataType.Message => data.Value,
            _ => data.Value
        };
    }

    /// <summary>
    /// Tries to extract the object from string data depending on its column <see cref="DataType"/> changing the
    /// value definition so that it's well defined when it used on a visual table (with <see cref="EditorTypeItem"/>.
    /// </summary>
    /// <param name="data">The object to convert from.</param>
    /// <returns>The <see cref="object"/> instance of the same type as its <see cref="Data.Column"/>.</returns>
    public static object ToSystemDataTableObject(this Data data)
    {
        // Signed and Unsigned8 items get the full range of their CLR type as bounds, for example 0
        // to 255 for Unsigned8; Unsigned uses the ulong range, as ToObject and ConvertTo do.
        return data.Column.DataType switch
        {
            DataType.Key => new EditorKeyItem(data),
            DataType.Signed => new EditorSignedItem(data, int.MinValue, int.MaxValue),
            DataType.Double => new EditorDoubleItem(data),
            DataType.Unsigned8 => new EditorUnsignedItem(data, byte.MinValue, byte.MaxValue),
            DataType.Unsigned => new EditorUnsignedItem(data, ulong.MinValue, ulong.MaxValue),
            DataType.Bool => new EditorBoolItem(data),
            DataType.Path => new EditorPathItem(data),
            DataType.Message => new EditorMessageItem(data),
            DataType.Hex => new EditorHexItem(data),
            DataType.String => new EditorStringItem(data),
            _ => data.Value
        };
    }

    /// <summary>
    /// Tries to extract the objects from string data depending on their column <see cref="DataType"/>. 
    /// Changes the value definition so that it's well defined when it used on a visual table (with <see cref="EditorTypeItem"/>.
    /// </summary>
    /// <param name="dataValues">The objects to convert from.</param>
    /// <returns>A <see cref="object"/> collection  of the same type as their <see cref="Data.Column"/>.</returns>
    public static IEnumerable<object> ToSystemDataTableObjectCol(this IEnumerable<Data> dataValues)
    {
        // Any() walks the sequence once before the loop walks it again, so a lazy source is
        // enumerated twice.
        if (!dataValues.Any())
            yield break;

        foreach (var data in dataValues)
        {
            // Items are produced lazily, so nothing is built until the caller enumerates the
            // result.
            yield return ToSystemDataTableObject(data);
        }
    }

    /// <summary>
    /// Converts the data value that this instance is carrying to the type of the parameter.
    /// </summary>
    /// <param name="targetType">The <see cref="DataType"/> to which to convert the data value.</param>
    /// <param name="logException">If true, will console log any exception that occur during conversion.</param>
    public static void ConvertTo(this Data data, DataType targetType, bool logException = false)
    {
        // Kept so the log entry can report the value that failed, because data.Value is
        // overwritten in the catch block.
        var currentVal = data.Value;
        try
        {
            // Parse, the path check and GetValidHexValue can all throw; every failure ends in the
            // catch below rather than leaving the old value in place.
            object newVal = targetType switch
            {
                DataType.Signed => currentVal.Parse<int>(),
                DataType.Double => currentVal.Parse<double>(),
                DataType.Unsigned8 => currentVal.Parse<byte>(),
                DataType.Bool => currentVal.Parse<bool>(),
                DataType.Unsigned => currentVal.Parse<ulong>(),
                DataType.Path => currentVal.IsFilePath()
                    ? currentVal.Trim()
                    : throw new InvalidOperationException("Cannot convert to filepath."),
                DataType.Hex => currentVal.GetValidHexValue(),
                _ => currentVal
            };

            // The value is always stored back as text, so a Bool column holds "True" or "False"
            // after conversion.
            data.Value = $"{newVal}";
        }
        catch (Exception ex)
        {
            // On any failure the cell is reset to the type's default string, so data.Value is
            // never left holding a value of the old type.
            data.Value = targetType.ToStringValue();
            if (logException)
                Log.Error(ex, "Cannot convert data: {Value} to type: {Target}. Defaulting to value: {DefaultValue}",
                    currentVal, targetType, data.Value);
        }
    }

    /// <summary>
    /// Requires that this <see cref="Data"/> object has the key <see cref="Column"/>. Sets a unique key value to the column by checking all other
    /// values. 
    /// If the assigned value already exists, it will change the <paramref name="newValue"/> to a value that doesn't exist. The value will
    /// be updated to the parameter <paramref name="newValue"/> + "X" (with X = number of similar names that exist in <paramref name="dataList"/>
    ///  If a new value is not supplied, the <see cref="KeyName"/> will be used
    /// </summary>
    /// <param name="dataList">The context's list of <see cref="Data"/> as key to check for values to compare to the key.</param>
    /// <param name="data"><see cref="Data"/> wrapper whose value is set if it's a valid value.</param>
    /// <param name="newValue">The target value</param>
    /// <param name="useSpace">Determines if the count separator will be a space ' ' when adding the count number or will
    /// default to no space at all.</param>
    /// <exception cref="InvalidOperationException"> If this <see cref="Column"/> is not a key <see cref="Column"/>.</exception>
    public static void SetValidDataKey(this IEnumerable<Data> dataList, Data data, string? newValue = null, bool useSpace = true)
    {
        // Every cell in dataList must belong to a key column; one non-key cell rejects the whole
        // call before anything is changed.
        if (dataList.Any(x => x.Column.IsKey is false))
            throw new InvalidOperationException("Cannot set valid data key in a non-key Column.");

        // Falls back to "Key" only when neither a requested value nor a current value exists, so
        // an existing key text is kept as the base.
        if (string.IsNullOrEmpty(newValue) && string.IsNullOrEmpty(data.Value))
            newValue = KeyName;

        // Uniqueness is checked against dataList only, so the caller must pass every key cell of
        // the table.
        dataList.SetUniqueValue(data, k => k.Value, (k, s) => k.Value = s, newValue, useSpace);
    }
}
