/*
 * Checks whether a table's first column, treated as its key column, already holds a given value,
 * in async and blocking forms that each load that column's DataValues through the context before
 * searching, and return false for a table with no columns.
 */
using GALMEZA.TestExecutive.DB.Services;
using Microsoft.EntityFrameworkCore;

namespace GALMEZA.TestExecutive.DB.Extensions;

public static class DataTableExtensions
{
    public static async Task<bool> HasKeyAsync(this DataTable dataTable, TEDatabaseService ctx, string keyValue)
    {
        if (dataTable.Columns.Count == 0)
        {
            return false;
        }
        // Loads the stored values before the search; matching uses exact, case-sensitive string
        // equality.
        await ctx.Entry(dataTable.Columns[0]).Collection(x => x.DataValues!).LoadAsync();
        return dataTable.Columns[0].DataValues.FirstOrDefault(x => x.Value == keyValue) != null;
    }

    public static bool HasKey(this DataTable dataTable, TEDatabaseService ctx, string keyValue)
    {
        if (dataTable.Columns.Count == 0)
        {
            return false;
        }
        ctx.Entry(dataTable.Columns[0]).Collection(x => x.DataValues!).Load();
        return dataTable.Columns[0].DataValues.FirstOrDefault(x => x.Value == keyValue) != null;
    }
}
