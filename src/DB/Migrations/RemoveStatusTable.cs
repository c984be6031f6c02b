/*
 * Drops the `status` table and describes the schema that results once that has run. The class
 * gives its SqlScriptMigration base a single MySQL statement through SqlContent. It overrides
 * BuildTargetModel to describe the whole model after the drop. That model is built in three
 * passes: first each entity's properties, keys, indexes and table name; then each relationship
 * with its delete rule; then the collection navigations on the principal side. No status entity
 * appears among the entities listed, which matches the drop.
 */
using System;
using GALMEZA.Databases.Migrations;
using GALMEZA.TestExecutive.DB;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace GALMEZA.TestExecutive.DB.Migrations;

/// <summary>
/// Ties the migration to TestExecDbContext so EF Core tooling applies it only for that context. EF
/// Core sorts migrations by ID, so the leading digits of the Migration ID set where this one falls
/// among the others.
/// </summary>
[DbContext(typeof(TestExecDbContext))]
[Migration("20220330235748_RemoveStatusTable")]
public class RemoveStatusTable : SqlScriptMigration
{
    /// <summary>
    /// IF EXISTS turns the drop into a no-op instead of an error when the table is already gone, so
    /// the statement still succeeds against a database that never had it. The backtick quoting is
    /// MySQL syntax.
    /// </summary>
    public override string SqlContent => "DROP TABLE IF EXISTS `status`;";

    /// <summary>
    /// This class defines no Up or Down builder operations of its own, so the schema change comes
    /// only from SqlContent, and this method only describes the resulting model.
    /// </summary>
    protected override void BuildTargetModel(ModelBuilder modelBuilder)
    {
        // 64 is MySQL's identifier length limit; EF Core uses it to truncate generated key, index
        // and constraint names that would be longer.
        modelBuilder
            .HasAnnotation("Relational:MaxIdentifierLength", 64)
            .HasAnnotation("ProductVersion", "5.0.11");

        modelBuilder.Entity("GALMEZA.TestExecutive.DB.Column", b =>
        {
            b.Property<int>("Id")
                .ValueGeneratedOnAdd()
                .HasColumnType("int");

            b.Property<int>("DataTableId")
                .HasColumnType("int")
                .HasColumnName("Data_table_id");

            b.Property<int>("DataType")
                .HasColumnType("int")
                .HasColumnName("Data_type");

            // MySQL has no separate boolean column type, so each bool in this model maps to
            // tinyint(1) holding 0 or 1.
            b.Property<bool>("IsKey")
                .HasColumnType("tinyint(1)");

            // IsUnicode(false) plus HasMaxLength(300) gives varchar(300) instead of a Unicode
            // type, and IsRequired makes the column NOT NULL.
            b.Property<string>("Name")
                .IsRequired()
                .IsUnicode(false)
                .HasMaxLength(300)
                .HasColumnType("varchar(300)");

            b.Property<int>("Position")
                .HasColumnType("int");

            b.HasKey("Id");

            // This composite index is not unique, so two columns in one table may share a name.
            // Because DataTableId leads it, it also serves the foreign key to DataTable. That is
            // why no separate DataTableId index is declared here, unlike in Data below.
            b.HasIndex("DataTableId", "Name");

            b.ToTable("column");
        });

        modelBuilder.Entity("GALMEZA.TestExecutive.DB.Data", b =>
        {
            b.Property<int>("Id")
                .ValueGeneratedOnAdd()
                .HasColumnType("int");

            b.Property<int>("ColumnId")
                .HasColumnType("int")
                .HasColumnName("Column_id");

            b.Property<int>("DataTableId")
                .HasColumnType("int")
                .HasColumnName("data_table_id");

            // Nullable, so a Data row with no KeyId points at no key row; see the self-referencing
            // Key relationship below.
            b.Property<int?>("KeyId")
                .HasColumnType("int")
                .HasColumnName("key_id");

            // Unlike most strings in this model, Value has no IsRequired, so the column may hold
            // NULL.
            b.Property<string>("Value")
                .IsUnicode(false)
                .HasMaxLength(300)
                .HasColumnType("varchar(300)");

            b.HasKey("Id");

            b.HasIndex("ColumnId");

            b.HasIndex("DataTableId");

            b.HasIndex("KeyId");

            b.ToTable("data");
        });

        modelBuilder.Entity("GALMEZA.TestExecutive.DB.DataTable", b =>
        {
            b.Property<int>("Id")
                .ValueGeneratedOnAdd()
                .HasColumnType("int");

            b.Property<bool>("IsModelParameter")
                .HasColumnType("tinyint(1)")
                .HasColumnName("IsModelParameter");

            b.Property<string>("Name")
                .IsRequired()
                .IsUnicode(false)
                .HasMaxLength(300)
                .HasColumnType("varchar(300)");

            b.HasKey("Id");

            b.ToTable("data_table");
        });

        modelBuilder.Entity("GALMEZA.TestExecutive.DB.Method", b =>
        {
            b.Property<int>("Id")
                .ValueGeneratedOnAdd()
                .HasColumnType("int");

            b.Property<string>("Description")
                .IsRequired()
                .IsUnicode(false)
                .HasMaxLength(1000)
                .HasColumnType("varchar(1000)");

            b.Property<string>("Name")
                .IsRequired()
                .IsUnicode(false)
                .HasMaxLength(300)
                .HasColumnType("varchar(300)");

            b.HasKey("Id");

            b.ToTable("method");
        });

        modelBuilder.Entity("GALMEZA.TestExecutive.DB.MethodParameter", b =>
        {
            b.Property<int>("Id")
                .ValueGeneratedOnAdd()
                .HasColumnType("int");

            b.Property<int>("DataType")
                .HasColumnType("int")
                .HasColumnName("Data_type");

            b.Property<string>("DefaultValue")
                .IsRequired()
                .IsUnicode(false)
                .HasMaxLength(300)
                .HasColumnType("varchar(300)")
                .HasColumnName("Default_value");

            b.Property<string>("Description")
                .IsUnicode(false)
                .HasMaxLength(300)
                .HasColumnType("varchar(300)");

            // EnumSource omits IsUnicode(false), yet it still becomes varchar(64) because the
            // column type is set explicitly.
            b.Property<string>("EnumSource")
                .HasMaxLength(64)
                .HasColumnType("varchar(64)")
                .HasColumnName("Enum_source");

            b.Property<bool>("IsOptional")
                .HasColumnType("tinyint(1)")
                .HasColumnName("Is_optional");

            b.Property<string>("MaxValue")
                .IsUnicode(false)
                .HasMaxLength(300)
                .HasColumnType("varchar(300)")
                .HasColumnName("Max_value");

            b.Property<int>("MethodId")
                .HasColumnType("int")
                .HasColumnName("Method_id");

            b.Property<string>("MinValue")
                .IsUnicode(false)
                .HasMaxLength(300)
                .HasColumnType("varchar(300)")
                .HasColumnName("Min_value");

            b.Property<string>("Name")
                .IsRequired()
                .IsUnicode(false)
                .HasMaxLength(300)
                .HasColumnType("varchar(300)");

            // tinyint unsigned holds 0 to 255, which is exactly the range of a C# byte, so no
            // value can overflow either way.
            b.Property<byte>("Parity")
                .HasColumnType("tinyint unsigned")
                .HasColumnName("Parity");

            b.Property<int>("Position")
                .HasColumnType("int");

            b.Property<string>("UnitOfMeasure")
                .IsUnicode(false)
                .HasMaxLength(45)
                .HasColumnType("varchar(45)")
                .HasColumnName("Unit_of_measure");

            b.HasKey("Id");

            b.HasIndex("MethodId");

            b.ToTable("method_parameter");
        });

        modelBuilder.Entity("GALMEZA.TestExecutive.DB.ParameterValue", b =>
        {
            b.Property<int>("StepId")
                .HasColumnType("int")
                .HasColumnName("Step_id");

            b.Property<int>("MethodParameterId")
                .HasColumnType("int")
                .HasColumnName("Method_parameter_id");

            b.Property<int?>("DataId")
                .HasColumnType("int")
                .HasColumnName("Data_id");

            b.Property<bool>("IsUserVisible")
                .HasColumnType("tinyint(1)")
                .HasColumnName("Is_user_visible");

            b.Property<string>("Value")
                .IsRequired()
                .IsUnicode(false)
                .HasMaxLength(300)
                .HasColumnType("varchar(300)");

            // The composite key allows exactly one value per parameter per step. A second row with
            // the same StepId and MethodParameterId pair is rejected as a duplicate key.
            b.HasKey("StepId", "MethodParameterId");

            b.HasIndex("DataId");

            // The primary key index leads with StepId, so it cannot serve lookups or the foreign
            // key on MethodParameterId alone; this separate index does. StepId needs no index of
            // its own.
            b.HasIndex("MethodParameterId");

            b.ToTable("parameter_value");
        });

        modelBuilder.Entity("GALMEZA.TestExecutive.DB.Script", b =>
        {
            b.Property<int>("Id")
                .ValueGeneratedOnAdd()
                .HasColumnType("int");

            // MySQL datetime stores no time zone or offset, so the zone a value was written in is
            // not recorded.
            b.Property<DateTime>("CreateDate")
                .HasColumnType("datetime")
                .HasColumnName("Create_date");

            b.Property<string>("Description")
                .IsRequired()
                .IsUnicode(false)
                .HasMaxLength(1000)
                .HasColumnType("varchar(1000)");

            b.Property<bool>("IsState")
                .HasColumnType("tinyint(1)")
                .HasColumnName("Is_state");

            b.Property<string>("Name")
                .IsRequired()
                .IsUnicode(false)
                .HasMaxLength(300)
                .HasColumnType("varchar(300)");

            b.HasKey("Id");

            b.ToTable("script");
        });

        modelBuilder.Entity("GALMEZA.TestExecutive.DB.Step", b =>
        {
            b.Property<int>("Id")
                .ValueGeneratedOnAdd()
                .HasColumnType("int");

            b.Property<bool>("DiscardGroupOnFail")
                .HasColumnType("tinyint(1)")
                .HasColumnName("Discard_group_on_fail");

            b.Property<int>("ExecChildrenCond")
                .HasColumnType("int")
                .HasColumnName("Exec_children_cond");

            b.Property<bool>("IsEnabled")
                .HasColumnType("tinyint(1)")
                .HasColumnName("Is_enabled");

            b.Property<int>("MaxAttempts")
                .HasColumnType("int")
                .HasColumnName("Max_attempts");

            // Nullable, so a step may exist without a method; see the NoAction relationship below.
            b.Property<int?>("MethodId")
                .HasColumnType("int")
                .HasColumnName("Method_id");

            b.Property<string>("Name")
                .IsRequired()
                .IsUnicode(false)
                .HasMaxLength(200)
                .HasColumnType("varchar(200)");

            b.Property<int>("Position")
                .HasColumnType("int");

            b.Property<bool>("ReportResults")
                .HasColumnType("tinyint(1)")
                .HasColumnName("Report_results");

            b.Property<bool>("RunUntilPassed")
                .HasColumnType("tinyint(1)")
                .HasColumnName("Run_until_passed");

            b.Property<int>("ScriptId")
                .HasColumnType("int")
                .HasColumnName("Script_id");

            b.Property<int?>("StateId")
                .HasColumnType("int")
                .HasColumnName("State_id");

            // Nullable, so a step with no StepIdParent has no parent and sits at the top of its
            // tree.
            b.Property<int?>("StepIdParent")
                .HasColumnType("int")
                .HasColumnName("Step_id_parent");

            b.Property<int>("Timeout")
                .HasColumnType("int");

            b.Property<bool>("UseChildrenResult")
                .HasColumnType("tinyint(1)")
                .HasColumnName("Use_children_result");

            b.HasKey("Id");

            b.HasIndex("MethodId");

            b.HasIndex("ScriptId");

            b.HasIndex("StateId");

            b.HasIndex("StepIdParent");

            b.ToTable("step");
        });

        modelBuilder.Entity("GALMEZA.TestExecutive.DB.TEUser", b =>
        {
            b.Property<int>("Id")
                .ValueGeneratedOnAdd()
                .HasColumnType("int");

            b.Property<int>("AccessLevel")
                .HasColumnType("int")
                .HasColumnName("Access_level");

            b.Property<string>("Email")
                .IsRequired()
                .IsUnicode(false)
                .HasMaxLength(300)
                .HasColumnType("varchar(300)");

            b.Property<string>("Name")
                .IsRequired()
                .IsUnicode(false)
                .HasMaxLength(300)
                .HasColumnType("varchar(300)");

            b.Property<string>("Password")
                .IsRequired()
                .IsUnicode(false)
                .HasMaxLength(300)
                .HasColumnType("varchar(300)");

            b.HasKey("Id");

            b.ToTable("user");
        });

        modelBuilder.Entity("GALMEZA.TestExecutive.DB.Column", b =>
        {
            // Required and cascading: deleting a DataTable deletes its columns. Through the
            // Column-to-Data cascade below, it also deletes those columns' Data rows.
            b.HasOne("GALMEZA.TestExecutive.DB.DataTable", "DataTable")
                .WithMany("Columns")
                .HasForeignKey("DataTableId")
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();

            b.Navigation("DataTable");
        });

        modelBuilder.Entity("GALMEZA.TestExecutive.DB.Data", b =>
        {
            b.HasOne("GALMEZA.TestExecutive.DB.Column", "Column")
                .WithMany("DataValues")
                .HasForeignKey("ColumnId")
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();

            // Data reaches DataTable both directly and through Column, and both paths cascade.
            // Deleting a table therefore removes each of its Data rows by either route.
            b.HasOne("GALMEZA.TestExecutive.DB.DataTable", "DataTable")
                .WithMany("Data")
                .HasForeignKey("DataTableId")
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();

            // Self-reference: a Data row can point at another Data row as its key. Cascade means
            // deleting that key row deletes every row that names it in KeyId. No IsRequired is
            // set, since KeyId is nullable.
            b.HasOne("GALMEZA.TestExecutive.DB.Data", "Key")
                .WithMany("RowValues")
                .HasForeignKey("KeyId")
                .OnDelete(DeleteBehavior.Cascade);

            b.Navigation("Column");

            b.Navigation("DataTable");

            b.Navigation("Key");
        });

        modelBuilder.Entity("GALMEZA.TestExecutive.DB.MethodParameter", b =>
        {
            b.HasOne("GALMEZA.TestExecutive.DB.Method", "Method")
                .WithMany("Parameters")
                .HasForeignKey("MethodId")
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();

            b.Navigation("Method");
        });

        modelBuilder.Entity("GALMEZA.TestExecutive.DB.ParameterValue", b =>
        {
            // SetNull keeps a parameter value when its Data row is deleted and only clears DataId,
            // which is why DataId must stay nullable. The required Value column keeps its content.
            b.HasOne("GALMEZA.TestExecutive.DB.Data", "Data")
                .WithMany("ParameterValues")
                .HasForeignKey("DataId")
                .OnDelete(DeleteBehavior.SetNull);

            b.HasOne("GALMEZA.TestExecutive.DB.MethodParameter", "MethodParameter")
                .WithMany("ParameterValues")
                .HasForeignKey("MethodParameterId")
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();

            // Deleting a step deletes its parameter values. Together with the Script and Parent
            // cascades below, removing a script or a parent step clears the values of every step
            // removed with it.
            b.HasOne("GALMEZA.TestExecutive.DB.Step", "Step")
                .WithMany("ParameterValues")
                .HasForeignKey("StepId")
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();

            b.Navigation("Data");

            b.Navigation("MethodParameter");

            b.Navigation("Step");
        });

        modelBuilder.Entity("GALMEZA.TestExecutive.DB.Step", b =>
        {
            // NoAction leaves the check to the database, and in MySQL this behaves like RESTRICT.
            // Deleting a Method that steps still reference is rejected rather than cascading or
            // clearing MethodId.
            b.HasOne("GALMEZA.TestExecutive.DB.Method", "Method")
                .WithMany("Steps")
                .HasForeignKey("MethodId")
                .OnDelete(DeleteBehavior.NoAction);

            // Required and cascading: deleting a Script deletes all of its steps.
            b.HasOne("GALMEZA.TestExecutive.DB.Script", "Script")
                .WithMany("Steps")
                .HasForeignKey("ScriptId")
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();

            // This is a second, optional link to Script through StateId, kept apart from ScriptId
            // by its own navigation pair, State and StateSteps. No OnDelete is given, so EF Core's
            // default for an optional relationship applies here, not a cascade.
            b.HasOne("GALMEZA.TestExecutive.DB.Script", "State")
                .WithMany("StateSteps")
                .HasForeignKey("StateId");

            // Deleting a step cascades to its children, and from them to their children, down the
            // whole tree.
            b.HasOne("GALMEZA.TestExecutive.DB.Step", "Parent")
                .WithMany("Children")
                .HasForeignKey("StepIdParent")
                .OnDelete(DeleteBehavior.Cascade);

            b.Navigation("Method");

            b.Navigation("Parent");

            b.Navigation("Script");

            b.Navigation("State");
        });

        // These final blocks declare the collection side of each relationship above. They name the
        // same navigations passed to WithMany, so EF Core pairs each with its reference
        // navigation.
        modelBuilder.Entity("GALMEZA.TestExecutive.DB.Column", b =>
        {
            b.Navigation("DataValues");
        });

        modelBuilder.Entity("GALMEZA.TestExecutive.DB.Data", b =>
        {
            b.Navigation("ParameterValues");

            b.Navigation("RowValues");
        });

        // Columns and Data are the inverses of the two DataTable references; Data is reachable
        // both here and through each Column's DataValues.
        modelBuilder.Entity("GALMEZA.TestExecutive.DB.DataTable", b =>
        {
            b.Navigation("Columns");

            b.Navigation("Data");
        });

        modelBuilder.Entity("GALMEZA.TestExecutive.DB.Method", b =>
        {
            b.Navigation("Parameters");

            b.Navigation("Steps");
        });

        modelBuilder.Entity("GALMEZA.TestExecutive.DB.MethodParameter", b =>
        {
            b.Navigation("ParameterValues");
        });

        modelBuilder.Entity("GALMEZA.TestExecutive.DB.Script", b =>
        {
            b.Navigation("StateSteps");

            b.Navigation("Steps");
        });

        // Children is the inverse of Parent, so StepIdParent links steps into a tree within a
        // script.
        modelBuilder.Entity("GALMEZA.TestExecutive.DB.Step", b =>
        {
            b.Navigation("Children");

            b.Navigation("ParameterValues");
        });
    }
}
