/*
 * Exposes the Entity Framework sets for columns, data values, tables, methods, method parameters,
 * scripts, parameter values, steps and users, joined with the base context, basic context and
 * disposal contracts.
 */
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Databases.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace GALMEZA.TestExecutive.DB.Interfaces;

public interface ITEDbContext : IDbContextBase, IBasicContext, IDisposable
{
    DbSet<Column> Columns { get; set; }

    DbSet<Data> DataValues { get; set; }

    DbSet<DataTable> DataTables { get; set; }

    DbSet<MethodParameter> MethodParameters { get; set; }

    DbSet<Method> Methods { get; set; }

    DbSet<Script> Scripts { get; set; }

    DbSet<ParameterValue> ParameterValues { get; set; }

    DbSet<Step> Steps { get; set; }

    DbSet<TEUser> Users { get; set; }
}
