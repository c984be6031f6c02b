using System;
using System.Collections.Generic;

namespace GALMEZA.TestExecutive.Models
{
    /// <summary>
    /// Represents a parameter's data container.
    /// </summary>
    public class DataSourceContainer
    {
        /// <summary>
        /// Gets the data table name.
        /// </summary>
        public string DataTableName { get; }

        /// <summary>
        /// Gets the row key.
        /// </summary>
        public string DataTableRow { get; }

        /// <summary>
        /// Gets the dictionary with column names as keys and data table cell values as values, from the row with key DataTableRow in the table with name DataTableName.
        /// </summary>
        public Dictionary<string, string> DataSourceDic { get; }

        /// <summary>
        /// <inheritdoc cref="DataSourceContainer"/>
        /// </summary>
        /// <param name="dataTableName"><inheritdoc cref="DataTableName" path="/summary"/></param>
        /// <param name="rowKey"><inheritdoc cref="DataTableRow" path="/summary"/></param>
        /// <param name="dataSourceDic"><inheritdoc cref="DataSourceDic" path="/summary"/></param>
        public DataSourceContainer(string dataTableName, string rowKey, Dictionary<string, string> dataSourceDic)
        {
            if (string.IsNullOrEmpty(dataTableName)) { throw new ArgumentException($"'{nameof(dataTableName)}' cannot be null or empty.", nameof(dataTableName)); }

            if (string.IsNullOrEmpty(rowKey)) { throw new ArgumentException($"'{nameof(rowKey)}' cannot be null or empty.", nameof(rowKey)); }

            DataTableName = dataTableName;
            DataTableRow = rowKey;
            DataSourceDic = dataSourceDic ?? throw new ArgumentNullException(nameof(dataSourceDic));
        }
    }
}
