namespace GALMEZA.TestExecutive.DB
{
    public record DtRowData(DataTable DataTable, string Key, IEnumerable<Data> DataValues)
    {        
        public Data GetKey()
        {
            // The key cell is the first cell whose column is marked IsKey, or null if there is
            // none.
            return DataValues.FirstOrDefault(d => d.Column.IsKey);
        }

        /// <summary>
        /// Generates a new instance based on a key data cell.
        /// </summary>
        public static DtRowData Generate(DataTable dataTable, Data keyData)
        {
            // The key cell goes first, followed by the other cells of its row taken from
            // keyData.RowValues.
            List<Data> cellValues = new() { keyData };
            cellValues.AddRange(keyData.RowValues);

            return new DtRowData(dataTable, keyData.Value, cellValues);
        }
    }
}
