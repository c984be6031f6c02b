/*
 * Holds the options record for creating a column and the Entity Framework Core context for the
 * test executive tables. Both constructors run InitializeDbContext, which registers every entity
 * type for indexing and then creates the configuration manager. OnModelCreating sets the primary
 * keys, stores the text properties as non-Unicode, and wires each relationship with its foreign
 * key and delete behaviour. The explicit LoadCollection passes interface calls on to the base
 * context's loader.
 */
using System;
using System.Collections.Generic;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Databases.Interfaces;
using GALMEZA.Databases.Models;
using GALMEZA.TestExecutive.DB.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace GALMEZA.TestExecutive.DB
{
    /// <summary>
    /// A positional record, so two instances with equal AddRowData and DefaultDataValue compare
    /// equal, and DefaultDataValue is null when omitted.
    /// </summary>
    public record ColumnCreationConditions(bool AddRowData, string DefaultDataValue = null)
    {
        /// <summary>
        /// One shared instance with AddRowData true and no default value; its positional properties
        /// are init-only, so a with-expression yields a copy rather than changing this instance.
        /// </summary>
        public static readonly ColumnCreationConditions DefaultConditions = new ColumnCreationConditions(true, null);
    }

    /// <summary>Implements the database context.</summary>
    public class TestExecDbContext : CustomDbContextBase, ITEDbContext
    {
        #region Constructors

        public static readonly string SchemaName = "test-exec";

        public static readonly string ConnSettingNameStr = "TEDatabaseService";

        /// <summary>
        /// Returns the static name, so the base class and any static caller read the same value.
        /// </summary>
        protected override string ConnSettingName => TestExecDbContext.ConnSettingNameStr;

        /// <summary>
        /// Takes provider and connection settings from the supplied options, yet still runs the
        /// same initialisation as the parameterless constructor.
        /// </summary>
        public TestExecDbContext(DbContextOptions options) : base(options)
        {
            InitializeDbContext();
        }

        /// <summary>
        /// Initializes a new instance of the associated <see cref="TestExecDbContext" /> class.
        /// </summary>
        public TestExecDbContext() : base(DatabaseServerType.MySql, typeof(TestExecDbContext).Namespace)
        {
            // The base receives MySql as the server type and this class's namespace string; the
            // initialisation below matches the other constructor.
            InitializeDbContext();
        }

        /// <summary>
        /// Registration must come before the configuration manager is built, because the manager is
        /// given this context once its types are registered.
        /// </summary>
        private void InitializeDbContext()
        {
            // Nine types, the same entities that the DbSet properties below expose.
            List<Type> indexedTypesList = [
                typeof(Column), 
                typeof(Data),
                typeof(DataTable),
                typeof(Method),
                typeof(MethodParameter),
                typeof(ParameterValue),
                typeof(Script),
                typeof(Step),
                typeof(TEUser)
            ];

            RegisterIndexTypes(indexedTypesList);
            Configuration = new DbConfigurationManager(this);
        }

        #endregion

        #region Database entities (Tables)

        /// <summary>
        /// The Data entity is exposed as DataValues, not as Data.
        /// </summary>
        public virtual DbSet<Column> Columns { get; set; }

        public virtual DbSet<Data> DataValues { get; set; }

        public virtual DbSet<DataTable> DataTables { get; set; }

        public virtual DbSet<Method> Methods { get; set; }

        public virtual DbSet<MethodParameter> MethodParameters { get; set; }

        public virtual DbSet<ParameterValue> ParameterValues { get; set; }

        public virtual DbSet<Script> Scripts { get; set; }

        public virtual DbSet<Step> Steps { get; set; }

        public virtual DbSet<TEUser> Users { get; set; }

        /// <summary>
        /// An ordinary property rather than a DbSet, so EF Core does not treat it as an entity set.
        /// </summary>
        public IDbConfigurationManager Configuration { get; set; }

        #endregion

        /// <summary>
        /// Model creation method
        /// </summary>
        /// <param name="modelBuilder"></param>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Keys
            modelBuilder.Entity<Column>().HasKey(s => s.Id);
            modelBuilder.Entity<Data>().HasKey(s => s.Id);
            modelBuilder.Entity<DataTable>().HasKey(s => s.Id);
            modelBuilder.Entity<Method>().HasKey(s => s.Id);
            modelBuilder.Entity<MethodParameter>().HasKey(s => s.Id);
            // Composite key, so a step can hold at most one value for each method parameter.
            modelBuilder.Entity<ParameterValue>().HasKey(e => new { e.StepId, e.MethodParameterId });
            modelBuilder.Entity<Script>().HasKey(s => s.Id);
            modelBuilder.Entity<Step>().HasKey(s => s.Id);
            modelBuilder.Entity<TEUser>().HasKey(s => s.Id);

            // Column
            modelBuilder.Entity<Column>()
                .Property(e => e.Name)
                .IsUnicode(false);

            // Deleting a column also deletes all of its Data cells.
            modelBuilder.Entity<Column>()
                .HasMany(e => e.DataValues)
                .WithOne(e => e.Column)
                .IsRequired()
                .HasForeignKey(e => e.ColumnId)
                .OnDelete(DeleteBehavior.Cascade);

            // A non-unique index, so two columns in one table may share a name at the database
            // level, unlike the unique user-name index below.
            modelBuilder.Entity<Column>()
                .HasIndex(e => new { e.DataTableId, e.Name });

            // Data
            modelBuilder.Entity<Data>()
                .Property(e => e.Value)
                .IsUnicode(false);

            // Deleting a Data row keeps its parameter values and clears their DataId.
            modelBuilder.Entity<Data>()
                .HasMany(e => e.ParameterValues)
                .WithOne(e => e.Data)
                .IsRequired(false)
                .HasForeignKey(e => e.DataId)
                .OnDelete(DeleteBehavior.SetNull);

            // Self-reference between rows: a key cell has a null KeyId, as Data.IsKey expects, and
            // each other cell in its row points to it. Deleting the key cell cascades to that
            // row's cells.
            modelBuilder.Entity<Data>()
                .HasMany(e => e.RowValues)
                .WithOne(e => e.Key)
                .IsRequired(false)
                .HasForeignKey(e => e.KeyId)
                .OnDelete(DeleteBehavior.Cascade);

            // DataTable
            modelBuilder.Entity<DataTable>()
                .Property(e => e.Name)
                .IsUnicode(false);

            // Deleting a table removes its columns, which in turn remove their Data cells.
            modelBuilder.Entity<DataTable>()
                .HasMany(e => e.Columns)
                .WithOne(e => e.DataTable)
                .IsRequired()
                .HasForeignKey(e => e.DataTableId)
                .OnDelete(DeleteBehavior.Cascade);

            // Data also hangs directly from its table, so deleting a table reaches each cell both
            // through this link and through its column.
            modelBuilder.Entity<DataTable>()
                .HasMany(e => e.Data)
                .WithOne(e => e.DataTable)
                .IsRequired()
                .HasForeignKey(e => e.DataTableId)
                .OnDelete(DeleteBehavior.Cascade);

            // Method
            modelBuilder.Entity<Method>()
                .Property(e => e.Name)
                .IsUnicode(false);

            // Deleting a method keeps its steps and only clears their MethodId.
            modelBuilder.Entity<Method>()
                .HasMany(e => e.Steps)
                .WithOne(e => e.Method)
                .IsRequired(false)
                .HasForeignKey(e => e.MethodId)
                .OnDelete(DeleteBehavior.SetNull);

            // Parameters belong to their method; deleting the method removes them, and through the
            // MethodParameter relationship below, their values as well.
            modelBuilder.Entity<Method>()
                .HasMany(e => e.Parameters)
                .WithOne(e => e.Method)
                .IsRequired()
                .HasForeignKey(e => e.MethodId)
                .OnDelete(DeleteBehavior.Cascade);

            // MethodParameter
            modelBuilder.Entity<MethodParameter>()
                .Property(e => e.Name)
                .IsUnicode(false);

            modelBuilder.Entity<MethodParameter>()
                .Property(e => e.DefaultValue)
                .IsUnicode(false);

            modelBuilder.Entity<MethodParameter>()
                .Property(e => e.MinValue)
                .IsUnicode(false);

            modelBuilder.Entity<MethodParameter>()
                .Property(e => e.MaxValue)
                .IsUnicode(false);

            modelBuilder.Entity<MethodParameter>()
                .HasMany(e => e.ParameterValues)
                .WithOne(e => e.MethodParameter)
                .IsRequired()
                .HasForeignKey(e => e.MethodParameterId)
                .OnDelete(DeleteBehavior.Cascade);

            // Script
            modelBuilder.Entity<Script>()
                .Property(e => e.Name)
                .IsUnicode(false);

            // A script owns its steps, and deleting the script deletes them.
            modelBuilder.Entity<Script>()
                .HasMany(e => e.Steps)
                .WithOne(e => e.Script)
                .IsRequired()
                .HasForeignKey(e => e.ScriptId)
                .OnDelete(DeleteBehavior.Cascade);

            // A second, optional link from Step to Script through StateId; deleting that script
            // only clears StateId on those steps.
            modelBuilder.Entity<Script>()
                .HasMany(e => e.StateSteps)
                .WithOne(e => e.State)
                .IsRequired(false)
                .HasForeignKey(e => e.StateId)
                .OnDelete(DeleteBehavior.SetNull);

            // Step
            modelBuilder.Entity<Step>()
                .Property(e => e.Name)
                .IsUnicode(false);

            modelBuilder.Entity<Step>()
                .HasMany(e => e.ParameterValues)
                .WithOne(e => e.Step)
                .IsRequired()
                .HasForeignKey(e => e.StepId)
                .OnDelete(DeleteBehavior.Cascade);

            // Steps form a tree through StepIdParent; deleting a parent deletes its children, and
            // their children in turn.
            modelBuilder.Entity<Step>()
                .HasMany(e => e.Children)
                .WithOne(e => e.Parent)
                .IsRequired(false)
                .HasForeignKey(e => e.StepIdParent)
                .OnDelete(DeleteBehavior.Cascade);

            // ParameterValue
            modelBuilder.Entity<ParameterValue>()
                .Property(e => e.Value)
                .IsUnicode(false);

            // TEUser
            modelBuilder.Entity<TEUser>()
                .Property(e => e.Name)
                .IsUnicode(false);

            // Unique index, so saving a second user with an existing name fails in the database.
            modelBuilder.Entity<TEUser>()
                .HasIndex(e => e.Name)
                .IsUnique();

            modelBuilder.Entity<TEUser>()
                .Property(e => e.Password)
                .IsUnicode(false);
        }

        /// <summary>
        /// Explicit implementation, so calls made through IDbContextBase reach the base context's
        /// collection loading.
        /// </summary>
        void IDbContextBase.LoadCollection<TEntity, TProperty>(TEntity entity, System.Linq.Expressions.Expression<Func<TEntity, IEnumerable<TProperty>>> propertyExpression)
        {
            base.LoadCollection(entity, propertyExpression);
        }
    }
}
