using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Linq;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Extensions;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.MVVM;
using DataType = GALMEZA.CommonModels.DataType;

namespace GALMEZA.TestExecutive.DB
{
    [Table("column")]
    public partial class Column : BindableBase, IKeyData, INameData, ICloneable
    {
        #region Private members

        /// <summary>
        /// Backing field so that renames raise property-change notifications through SetProperty.
        /// </summary>
        private string _name;
        private System.Collections.ObjectModel.ObservableCollection<Data> _dataValues;

        /// <summary>
        /// Separator used when one Data value holds several comma-separated entries;
        /// SearchDataValues splits on it.
        /// </summary>
        public const char DataValueSeparator = ',';

        #endregion

        #region Entity Properties

        /// <summary>
        /// Column's ID
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Previous Column <see cref="DataTableId"/>
        /// </summary>
        [Column("Data_table_id")]
        public int DataTableId { get; set; }

        [Required]
        [StringLength(300)] // Must be 1 bigger than MaxLength in GUI
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        /// <summary>
        /// Column's DataType: String, Numeric or Bool
        /// </summary>
        [Column("Data_type")]
        public DataType DataType { get; set; }

        /// <summary>
        /// Determines if Column is a 'Key' column.
        /// </summary>
        [Column("is_key")]
        public bool IsKey { get; set; }

        public int Position { get; set; }

        #endregion

        #region Navigation Properties

        public virtual DataTable DataTable { get; set; }

        public virtual System.Collections.ObjectModel.ObservableCollection<Data> DataValues
        {
            get => _dataValues;
            set => SetProperty(ref _dataValues, value);
        }

        #endregion

        /// <summary>
        /// Initialize a new Column object. The <see cref="DataType"/> defaults to <see cref="CommonModels.DataType.String"/>.
        /// </summary>
        public Column()
        {
            // Starts with an empty collection so searches and enumeration do not meet a null list
            // on a new column.
            DataValues = [];
            DataType = DataType.String;
            Name = "Column";
        }

        /// <summary>
        /// Initialize a new Column with the specified parameters.
        /// </summary>
        /// <param name="name">Name of the new Column</param>
        /// <param name="type">DataType of the new Column</param>
        /// <param name="dataTableId">DataTableId to which this Column belongs.</param>
        /// <param name="position">Position of the new Column</param>
        /// <param name="newColumnIdx">New Column's ID</param>
        public Column(string name, DataType type, int dataTableId, int position, int newColumnIdx = -1) : this()
        {
            // Defaults to -1, so an unsaved column carries a negative Id until the database
            // assigns one.
            Id = newColumnIdx;
            Name = name;
            DataType = type;
            DataTableId = dataTableId;
            // IsKey is derived from the type here; a Key-typed column always starts as the table's
            // key column.
            IsKey = type == DataType.Key;
            Position = position;
        }

        /// <summary>
        /// Duplicates an existing Column
        /// </summary>
        /// <param name="basedOn">The Column being duplicated</param>
        public Column(Column basedOn)
        {
            // Shallow copy sharing the DataTable and Data instances with the source; Id is kept.
            Id = basedOn.Id;
            Name = basedOn.Name;
            DataType = basedOn.DataType;
            DataTableId = basedOn.DataTableId;
            IsKey = basedOn.IsKey;
            Position = basedOn.Position;
            DataTable = basedOn.DataTable;
            DataValues = new System.Collections.ObjectModel.ObservableCollection<Data>(basedOn.DataValues);
        }

        public object Clone()
        {
            return new Column(this);
        }

        public Data SearchDataValue(string valueToSearch)
        {
            // Exact, case-sensitive match on the whole Value; returns null when nothing matches
            // and does not split on commas.
            return DataValues.FirstOrDefault(x => x.Value == valueToSearch);
        }

        /// <summary>
        /// Yields every Data whose value equals valueToSearch by ordinal comparison. With
        /// considerCommaSeparator, a value such as "A, B,,C" is split into "A", "B" and "C"
        /// (trimmed, empties dropped) and matches if any part equals the search text. A null
        /// DataValues or a null item or value yields nothing.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Data> SearchDataValues(string valueToSearch, bool considerCommaSeparator)
        {
            if (DataValues != null)
            {
                if (DataValues.Any() == false) yield break;

                foreach (Data dataToTest in DataValues)
                {
                    if (dataToTest == null) continue;

                    string value = dataToTest.Value;
                    if (value != null)
                    {
                        // If requested, consider comma-separated values within Data.
                        // Useful to find Data rows within comma-separated values.
                        if (considerCommaSeparator && value.Contains(DataValueSeparator))
                        {
                            // Values without a comma skip this branch, so a single value is
                            // compared untrimmed: " A" does not match "A".
                            if (value.Split(DataValueSeparator).Select(s => s.Trim()).Where(s => !String.IsNullOrEmpty(s)).ToList().Any(v => CompareDataValues(valueToSearch, v)))
                            {
                                yield return dataToTest;
                            }
                        }
                        else
                        {
                            if (String.Equals(value, valueToSearch, StringComparison.Ordinal))
                            {
                                yield return dataToTest;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ordinal, so case and culture differences count as a mismatch.
        /// </summary>
        private static bool CompareDataValues(string valueOne, string valueTwo)
        {
            return String.Equals(valueTwo, valueOne, StringComparison.Ordinal);
        }

        /// <summary>
        /// Expression is set to empty so the System.Data column holds plain values, not a computed
        /// expression.
        /// </summary>
        public System.Data.DataColumn ToSystemDataColumn()
        {
            return new System.Data.DataColumn
            {
                ColumnName = Name,
                Expression = String.Empty,
                DataType = DataType.ToSystemDataTableType()
            };
        }

        public override string ToString()
        {
            return $"Column: {Name}";
        }
    }
}
