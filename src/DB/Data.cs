using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.MVVM;

namespace GALMEZA.TestExecutive.DB
{
    /// <summary>
    /// One cell of a data table. A cell with no KeyId is itself a row key; every other cell points
    /// to its row key through Key.
    /// </summary>
    [Table("data")]
    public class Data : BindableBase, IReadableCellData, ISearchableItem, IKeyData, ICloneable, ITestExecutiveData
    {
        #region Private members

        private string _value;

        #endregion

        #region Entity Properties

        public int Id { get; set; }

        /// <summary>
        /// Previous Data <see cref="DataColumn"/> Id
        /// </summary>
        [Column("Column_id")]
        public int ColumnId { get; set; }

        /// <summary>
        /// Previous Column Data Table ID
        /// </summary>
        [Column("data_table_id")]
        public int DataTableId { get; set; }

        /// <summary>
        /// Optional, unlike Column.Name; the value constructor stores an empty string in place of
        /// null.
        /// </summary>
        [StringLength(300)] // Must be 1 bigger than MaxLength in GUI
        public string Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        #endregion

        #region Navigation Properties

        public virtual Column Column { get; set; }

        public virtual DataTable DataTable { get; set; }

        public virtual ICollection<ParameterValue> ParameterValues { get; set; }

        /// <summary>
        /// Null marks this cell as a key; otherwise it names the key cell of the row this cell
        /// belongs to.
        /// </summary>
        [Column("key_id")]
        public int? KeyId { get; set; }

        public virtual Data Key { get; set; }

        /// <summary>
        /// Cells whose Key points to this one, meaning the other cells in the row of a key cell.
        /// </summary>
        public virtual ICollection<Data> RowValues { get; set; }

        IEnumerable<IDataTableCell> IReadableCellData.RowValues => RowValues;

        #endregion

        public string SearchProperty => Value;

        public ITestExecutiveData KeyObj => Key;

        public string ColumnName => Column?.Name;

        /// <summary>
        /// Returns the <see cref="Key"/> <see cref="Data"/>'s <see cref="Data.Value"/> if the <see cref="Data"/> object has a reference to it.
        /// If there is no reference, returns its own <see cref="Data.Value"/>.
        /// This property is useful to iterate over a Data Row and retrieve its Key Value instead of null to print and find row data values.
        /// </summary>
        public string KeyValue => KeyId.HasValue && Key != null ? Key.Value : Value;

        /// <summary>
        /// True exactly when KeyId is null, matching the row-key rule above.
        /// </summary>
        public bool IsKey => !KeyId.HasValue;

        public Data()
        {
            ParameterValues = new HashSet<ParameterValue>();
            RowValues = new HashSet<Data>();
        }

        /// <summary>
        /// Id defaults to -1 for cells not yet saved; a null value is stored as an empty string.
        /// </summary>
        public Data(int dataTableId, int columnId, int? dataKeyId = null, object value = null, int newDataIdx = -1) : this()
        {
            Id = newDataIdx;
            KeyId = dataKeyId;
            ColumnId = columnId;
            DataTableId = dataTableId;
            Value = value?.ToString() ?? String.Empty;
        }

        /// <summary>
        /// Copies only scalar fields; navigation properties are left unset, including
        /// ParameterValues and RowValues, which stay null.
        /// </summary>
        public Data(Data basedOn)
        {
            Id = basedOn.Id;
            KeyId = basedOn.KeyId;
            ColumnId = basedOn.ColumnId;
            DataTableId = basedOn.DataTableId;
            Value = basedOn.Value;
        }

        public object Clone()
        {
            return new Data(this);
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
