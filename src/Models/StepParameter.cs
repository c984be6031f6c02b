using GALMEZA.CommonModels;
using GALMEZA.Extensions;
using System;
using System.Collections.Generic;

namespace GALMEZA.TestExecutive.Models
{
    /// <summary>
    /// Represents a step parameter.
    /// </summary>
    public class StepParameter
    {
        /// <summary>
        /// Null means the parameter has no data source; every data accessor checks HasDataSource
        /// before touching the dictionary.
        /// </summary>
        private readonly DataSourceContainer? _dataSourceContainer;

        /// <summary>
        /// Gets the parameter's name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the parameter's value.
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// Gets the parameter's data type.
        /// </summary>
        public DataType DataType { get; }

        /// <summary>
        /// Gets the parameter data source table name.
        /// </summary>
        public string? DataSourceTable => _dataSourceContainer?.DataTableName;

        /// <summary>
        /// Gets the row key in which the parameter value is stored in the data source file.
        /// </summary>
        public string? DataSourceRow => _dataSourceContainer?.DataTableRow;

        /// <summary>
        /// Defines if this <see cref="StepParameter"/> has a data source reference.
        /// </summary>
        public bool HasDataSource => _dataSourceContainer != null;

        /// <summary>
        /// Gets the data source dictionary containing the data values from the table row.
        /// </summary>
        private Dictionary<string, string>? DataSourceDic => _dataSourceContainer?.DataSourceDic;

        /// <summary>
        /// <inheritdoc cref="StepParameter"/>
        /// </summary>
        /// <param name="name"><inheritdoc cref="Name" path="/summary"/></param>
        /// <param name="value"><inheritdoc cref="Value" path="/summary"/></param>
        /// <param name="dataType"><inheritdoc cref="DataType" path="/summary"/></param>
        /// <param name="dataSourceContainer"><inheritdoc cref="DataSourceContainer" path="/summary"/></param>
        public StepParameter(string name, string value, DataType dataType, DataSourceContainer? dataSourceContainer = null)
        {
            // Name, value and data type are stored as given with no null or empty checks.
            Name = name;
            Value = value;
            DataType = dataType;
            // A null container is allowed and makes HasDataSource false.
            _dataSourceContainer = dataSourceContainer;
        }

        /// <summary>
        /// Defines if a given column name is present in a data table row.
        /// </summary>
        /// <param name="columnName">Column Name to look for in the data table.</param>
        public bool ContainsDataValue(string columnName)
        {
            // Blank column names throw even when there is no data source, so callers see the
            // argument error before the missing-source result.
            if (string.IsNullOrWhiteSpace(columnName)) { throw new ArgumentException($"'{nameof(columnName)}' cannot be null or whitespace.", nameof(columnName)); }

            // Without a data source this reports false instead of throwing, unlike GetDataValue
            // and TryGetDataValue.
            if (!HasDataSource) { return false; } // No data source to search through.

            return DataSourceDic!.ContainsKey(columnName!); // DataSourceDic is not null since HasDataSource is true.
        }

        /// <summary>
        /// Gets the column value from the data table in generic type format.
        /// </summary>
        /// <typeparam name="T">String, int, sbyte, byte, uint, short, ushort, long, ulong, double, Decimal, char or bool type.</typeparam>
        /// <param name="columnName">Column Name to look for in the data table.</param>
        public T GetDataValue<T>(string columnName)
        {
            // A missing source or column throws from the string overload before Parse runs;
            // conversion failures come from Parse.
            return GetDataValue(columnName).Parse<T>();
        }

        /// <summary>
        /// Gets the column value from the data table.
        /// </summary>
        /// <param name="columnName">Column Name to look for in the data table.</param>
        /// <exception cref="InvalidOperationException">When no data source is provided.</exception>
        /// <exception cref="InvalidOperationException">When no column is not found.</exception>
        public string GetDataValue(string columnName)
        {
            if (string.IsNullOrWhiteSpace(columnName)) { throw new ArgumentException($"'{nameof(columnName)}' cannot be null or whitespace.", nameof(columnName)); }

            // Unlike ContainsDataValue, a missing data source is an error here rather than a false
            // result.
            if (!HasDataSource) { throw new InvalidOperationException($"Could not get data value for column '{columnName}' in parameter '{Name}'. Data source content is null."); }

            // Column lookup uses the dictionary's own comparer, so case sensitivity depends on how
            // the dictionary was built.
            if (!DataSourceDic!.TryGetValue(columnName, out var result)) { throw new InvalidOperationException($"Could not get data value for column '{columnName}' in parameter '{Name}'. Column data is missing in selected row '{DataSourceRow}', table '{DataSourceTable}'."); }

            return result;
        }

        /// <summary>
        /// Tries to get the column value from the DataSourceDic. Returns true if TryGetValue succeeds
        /// </summary>
        /// <param name="columnName">Column Name to look for in the data table.</param>
        /// <param name="value">Column Value to look for in the data table.</param>
        /// <exception cref="InvalidOperationException">When no data source is provided.</exception>
        public bool TryGetDataValue(string columnName, out string value)
        {
            if (string.IsNullOrWhiteSpace(columnName)) { throw new ArgumentException($"'{nameof(columnName)}' cannot be null or whitespace.", nameof(columnName)); }

            // Only a missing column returns false; a missing data source still throws, so callers
            // wanting no exceptions should check HasDataSource first.
            if (!HasDataSource) { throw new InvalidOperationException($"Could not get data value for column '{columnName}' in parameter '{Name}'. Data source content is null."); }

            return DataSourceDic!.TryGetValue(columnName, out value!);
        }

        /// <summary>
        /// Gets the hexstring datavalue and formats to byte array 
        /// </summary>
        /// <param name="columnName">Column Name to look for in the data table.</param>
        /// <exception cref="InvalidOperationException">When no data source is provided.</exception>
        /// <exception cref="InvalidOperationException">When no column is not found.</exception>
        public byte[] GetDataByteArray(string columnName)
        {
            if (string.IsNullOrWhiteSpace(columnName)) { throw new ArgumentException($"'{nameof(columnName)}' cannot be null or whitespace.", nameof(columnName)); }

            if (!HasDataSource) { throw new InvalidOperationException($"Could not get byte array data value for column '{columnName}' in parameter '{Name}'. Data source content is null."); }

            if (!DataSourceDic!.TryGetValue(columnName, out var parameterValue)) { throw new InvalidOperationException($"Could not get byte array data value for column '{columnName}' in parameter '{Name}'. Column data is missing in selected row '{DataSourceRow}', table '{DataSourceTable}'."); }

            // The value is read as a hex string and converted with the flag false; the parse rules
            // are those of HexStringToByteArray.
            return parameterValue.HexStringToByteArray(false);
        }

        /// <summary>
        /// Gets the column value from the data table or null if the key is not present.
        /// </summary>
        /// <param name="columnName">Column Name to look for in the data table.</param>
        public string? GetDataValueOrDefault(string columnName)
        {
            if (string.IsNullOrWhiteSpace(columnName))
            {
                throw new ArgumentException($"'{nameof(columnName)}' cannot be null or whitespace.", nameof(columnName));
            }
            // Returns null both when there is no data source and when the column is absent, so the
            // two cases cannot be told apart.
            if(!HasDataSource) { return null; }

            return DataSourceDic!.GetValueOrDefault(columnName);
        }

        /// <summary>
        /// returns this.Value.
        /// </summary>
        public override string ToString() => Value;
    }
}
