/*
 * Holds integer codes for column and parameter data types, gives a default value for each code,
 * and makes a name unique against a list by appending a number.
 */
using GALMEZA.CommonModels;

namespace GALMEZA.TestExecutive.DB.Utilities;

public static class ModelUtilities
{
    /// <summary>
    /// MinDataType and MaxDataType mark the valid code range 1 to 7.
    /// </summary>
    public const int MinDataType = 1;
    public const int IntegerDataType = 1;
    public const int FloatDataType = 2;
    public const int SmallIntegerDataType = 3;
    public const int BooleanDataType = 4;
    public const int StringDataType = 5;
    public const int DataSourceDataType = 6;
    public const int HexadecimalDataType = 7;

    public const int MaxDataType = 7;

    /// <summary>
    /// Gets default value for given data type.
    /// </summary>
    /// <param name="currentDataType">Current column data type.</param>
    /// <param name="isStepParameter">Treat like step parameter?</param>
    public static object GetDefaultTypeValue(int currentDataType, bool isStepParameter = false)
    {
        // Integer and small integer both return a boxed int 0 and float returns a boxed double
        // 0.0. String, data source and any unknown code return "-" for step parameters and an
        // empty string otherwise.
        return currentDataType switch
        {
            IntegerDataType => 0,
            FloatDataType => 0.0,
            SmallIntegerDataType => 0,
            BooleanDataType => false,
            StringDataType => isStepParameter ? "-" : string.Empty,
            DataSourceDataType => isStepParameter ? "-" : string.Empty,
            HexadecimalDataType => "00",
            _ => isStepParameter ? "-" : string.Empty,
        };
    }

    ///<summary>
    /// Append a number starting from 1 to lastName if needed
    ///</summary>
    public static string GetValidName(string lastName, List<string> nameList)
    {
        // A null or empty list accepts the name as it is.
        if (nameList == null || nameList.Count <= 0)
        {
            return lastName;
        }

        int i = 1;
        var newDTname = lastName;
        // The comparison is case-sensitive, and each suffix is added to the original name instead
        // of piling up; "Table" against "Table" and "Table 1" returns "Table 2".
        while (nameList.Any(x => string.Compare(x, newDTname) == 0))
        {
            newDTname = lastName + $" {i++}";
        }

        return newDTname;
    }
}
