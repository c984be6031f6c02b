using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using GALMEZA.CommonModels.Extensions;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.MVVM;
using GALMEZA.TestExecutive.DB.Extensions;
using System.Collections.ObjectModel;

namespace GALMEZA.TestExecutive.DB
{
    /// <summary>
    /// Holds both columns and all cells; cells are also linked directly to the table through
    /// DataTableId.
    /// </summary>
    [Table("data_table")]
    public class DataTable : BindableBase, IKeyData, INameData, ICloneable
    {
        #region Private members

        private System.Collections.ObjectModel.ObservableCollection<Column> _columns;
        private System.Collections.ObjectModel.ObservableCollection<Data> _data;

        #endregion

        #region Entity Properties

        /// <summary>
        /// <see cref="IKeyData.Id"/>
        /// </summary>
        public int Id { get; set; }

        [Required]
        [StringLength(300)]
        public string Name { get; set; }

        /// <summary>
        /// Boolean indicating whether this <see cref="DataTable"/> is a Model parameter table.
        /// </summary>
        [Column("Is_model_parameter")]
        public bool IsModelParameter { get; set; }

        #endregion

        #region Navigation Properties

        /// <summary>
        /// Backing setter goes through SetProperty so replacing the whole collection is observed by
        /// bindings.
        /// </summary>
        public virtual System.Collections.ObjectModel.ObservableCollection<Column> Columns
        {
            get => _columns;
            set => SetProperty(ref _columns, value);
        }

        public virtual System.Collections.ObjectModel.ObservableCollection<Data> Data
        {
            get => _data;
            set => SetProperty(ref _data, value);
        }

        #endregion

        /// <summary>
        /// Initialize a new <see cref="DataTable"/> object without specifying a name.
        /// </summary>
        public DataTable()
        {
            Data = new ObservableCollection<Data>();
            Columns = new ObservableCollection<Column>();
        }

        /// <summary>
        /// Initialize a new <see cref="DataTable"/> object with the specified name.
        /// </summary>
        public DataTable(string name, int newDataTableIdx = -1) : this()
        {
            // Id defaults to -1 so an unsaved table is told apart from stored ones.
            Name = name;
            Id = newDataTableIdx;
        }

        /// <summary>
        /// Duplicate an existing <see cref="DataTable"/>
        /// </summary>
        /// <param name="basedOn"><see cref="DataTable"/> being duplicated</param>
        public DataTable(DataTable basedOn)
        {
            // Shallow copy: the same Column instances are shared with the source, Id stays 0 and
            // Data is left null.
            Name  = basedOn.Name;
            Columns = new ObservableCollection<Column>(basedOn.Columns);
        }

        /// <summary>
        /// Implements a simple ToString function which returns the <see cref="Name"/>, if it is defined, otherwise calls <see cref="Object.ToString"/>
        /// </summary>
        /// <returns>This object's string representation</returns>
        public override string ToString()
        {
            return Name ?? base.ToString();
        }

        public object Clone()
        {
            return new DataTable(this);
        }

        public Column GetColumn(string columnName)
        {
            // Exact, case-sensitive name match; the first match wins and null means no such
            // column.
            return Columns.FirstOrDefault(x => x.Name == columnName);
        }

        /// <summary>The data table column that represents keys, if there is one.</summary>
        public Column KeyColumn
        {
            // SingleOrDefault throws if more than one column has IsKey set, so a table must have
            // at most one key column.
            get
            {
                // Key column is assumed to have IsKey == true, and DataType == Key
                return Columns.SingleOrDefault(c => c.IsKey);
            }
        }

        /// <summary>Gets the list of keys used by data in this data table.</summary>
        public IEnumerable<Data> GetDataKeys()
        {
            // KeyColumn is computed again on each read, so this scans the columns twice.
            if (KeyColumn == null)
                throw new InvalidOperationException("Could not get key column.");

            // Returns a snapshot list; later changes to the column's values do not show in it.
            return KeyColumn.DataValues.ToList();
        }

        /// <summary>
        /// Modifies the list of columns. It's possible to change the name, type, which columns exist, and the order of columns.
        /// Keys are not affected.
        /// </summary>
        /// <param name="columnsToUpdate">Columns to update.</param>
        /// <param name="attemptDataConversion">If true, then if the data type of a column changes, an attempt will be made to
        /// convert all values in that column's data to the new type.</param>
        public void UpdateColumns(System.Collections.Generic.List<Column> columnsToUpdate, bool attemptDataConversion)
        {
            if (columnsToUpdate == null)
                throw new ArgumentNullException(nameof(columnsToUpdate));

            // Types are captured before any update so each change is detected against the state on
            // entry.
            var oldTypes = Columns.ToDictionary(k => k.Id, v => v.DataType);
            var columns = Columns.ToDictionary(k => k.Id, v => v);

            foreach (var updateColumn in columnsToUpdate)
            {
                Column column;
                // Entries whose Id is not among the current columns are ignored; columns are never
                // added or removed here, and Position is not touched.
                if (columns.TryGetValue(updateColumn.Id, out column))
                {
                    column.Name = updateColumn.Name;

                    // If the data type is different, then the data is now
                    // invalid (at least in terms of the original type).
                    // Attempt to convert it to the new type.
                    if (oldTypes.TryGetValue(updateColumn.Id, out var oldType) == false || oldType != updateColumn.DataType)
                    {
                        column.DataType = updateColumn.DataType;

                        foreach (var data in column.DataValues)
                        {
                            if (attemptDataConversion)
                            {
                                data.ConvertTo(updateColumn.DataType);
                            }
                            else
                            {
                                // Without conversion, every cell is overwritten with the new
                                // type's default string, discarding the old values.
                                data.Value = updateColumn.DataType.ToStringValue();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns all columns which are different. The names and types
        /// can be different. <paramref name="modifiableColumns"/> is limited
        /// to columns whose data type can be changed. See
        /// <see cref="MiscExtensions.CanChangeDataType"/>.
        /// </summary>
        public static List<Column> GetModifiedColumns(
            ICollection<Column> oldColumns,
            ICollection<Column> modifiableColumns)
        {
            var modified = new System.Collections.Generic.List<Column>();

            foreach (var oldColumn in oldColumns)
            {
                var newColumn = modifiableColumns.FirstOrDefault(col => col.Id == oldColumn.Id);
                // Columns missing from the new set, and key columns, are never reported.
                if (newColumn == null || newColumn.IsKey)
                    continue;

                // Ordinal comparison, so a change of letter case alone counts as a rename.
                if (String.Compare(oldColumn.Name, newColumn.Name, StringComparison.Ordinal) != 0 ||
                    oldColumn.DataType != newColumn.DataType)
                {
                    modified.Add(newColumn);
                }
            }

            return modified;
        }
    }
}
