/*
 * Rewrites stored text values into a capital-first, lowercase-rest form and records the entity
 * model EF Core expects once that rewrite is applied. Up runs raw SQL against two tables, `data`
 * and `parameter_value`. Each is joined to the table that carries its `data_type`, so only values
 * whose owning column or method parameter has type 4 are touched. Down issues no statements.
 * BuildTargetModel rebuilds the tables, keys, indexes and relationships by string names: first
 * each entity's scalar properties, then the foreign keys, then the inverse collections.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using GALMEZA.TestExecutive.DB;

namespace GALMEZA.TestExecutive.DB.Migrations
{
    /// <summary>
    /// The DbContext attribute ties this migration to TestExecDbContext, and the Migration
    /// attribute supplies the id by which EF Core orders it among the others and records it in the
    /// migrations history once applied.
    /// </summary>
    [DbContext(typeof(TestExecDbContext))]
    [Migration("20220705175747_AdaptBooleanValuesToBePascalCase")]
    public class AdaptBooleanValuesToBePascalCase : Migration
    {
        /// <summary>
        /// Changes only data, not schema; the two UPDATE statements could run in either order,
        /// since neither reads what the other writes.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each statement joins the value row to its owner to read data_type, which neither
            // value table stores itself. Worked: 'tRUE' becomes UPPER('t') + LOWER('RUE') =
            // 'True'; 'false' becomes 'False'; a single character 'x' becomes 'X' because
            // SUBSTRING from position 2 yields an empty string. SUBSTRING is 1-based in MySQL.
            // NULL and empty values are excluded by the WHERE clause and stay as they are. Running
            // it twice changes nothing further, since a converted value maps to itself.
            migrationBuilder.Sql(
                @"UPDATE `data` to_update
                                   JOIN `column` c
                                   ON to_update.`column_id` = c.`Id`
                                   SET to_update.`value` = CONCAT(UPPER(SUBSTRING(to_update.`value`, 1, 1)), LOWER(SUBSTRING(to_update.`value`, 2)))
                                   WHERE c.`data_type` = 4 AND to_update.`value` IS NOT NULL AND CHAR_LENGTH(to_update.`value`) > 0;

                                   UPDATE `parameter_value` to_update
                                   JOIN `method_parameter` m
                                   ON to_update.`method_parameter_id` = m.`Id`
                                   SET to_update.`value` = CONCAT(UPPER(SUBSTRING(to_update.`value`, 1, 1)), LOWER(SUBSTRING(to_update.`value`, 2)))
                                   WHERE m.`data_type` = 4 AND to_update.`value` IS NOT NULL AND CHAR_LENGTH(to_update.`value`) > 0;"
            );
        }

        /// <summary>
        /// Issues no SQL, so rolling back past this migration keeps values in the rewritten casing.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }

        /// <summary>
        /// Describes the model as it stands after this migration. It is built from entity names as
        /// strings, so it does not depend on the current CLR classes; EF Core reads it as this
        /// migration's target model rather than the live DbContext configuration.
        /// </summary>
        protected override void BuildTargetModel(Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder)
        {
            // A maximum identifier length of 64 matches MySQL's limit, the same dialect as the
            // backtick-quoted SQL in Up.
            modelBuilder
                .HasAnnotation("Relational:MaxIdentifierLength", 64)
                .HasAnnotation("ProductVersion", "5.0.11");

            // Column rows belong to one DataTable, wired in the relationship blocks further down,
            // and carry the data_type that Up reads for `data` rows.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Column", b =>
                {
                    // Identity key generated by the database on insert; every other single-column
                    // Id below follows the same pattern.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    b.Property<int>("DataTableId")
                        .HasColumnType("int")
                        .HasColumnName("Data_table_id");

                    b.Property<int>("DataType")
                        .HasColumnType("int")
                        .HasColumnName("Data_type");

                    b.Property<bool>("IsKey")
                        .HasColumnType("tinyint(1)")
                        .HasColumnName("is_key");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnType("varchar(300)");

                    b.Property<int>("Position")
                        .HasColumnType("int");

                    b.HasKey("Id");

                    // Non-unique composite index on table id and then name, so a lookup of a
                    // column by name within one table can use it; duplicate names in one table are
                    // not blocked here.
                    b.HasIndex(new[] { "DataTableId", "Name" });

                    b.ToTable("column");
                });

            // Data holds one cell value: it points to its Column and DataTable, and optionally to
            // another Data row through KeyId.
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

                    // Nullable, so a Data row may have no key row; the self-reference itself is
                    // configured in the relationship block below.
                    b.Property<int?>("KeyId")
                        .HasColumnType("int")
                        .HasColumnName("key_id");

                    // Not required, so the column allows NULL; Up's IS NOT NULL test leaves such
                    // rows untouched.
                    b.Property<string>("Value")
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnType("varchar(300)");

                    b.HasKey("Id");

                    b.HasIndex("ColumnId");

                    b.HasIndex("DataTableId");

                    b.HasIndex("KeyId");

                    b.ToTable("data");
                });

            // Model-parameter tables are marked by a flag rather than held in a separate table;
            // columns and data link back here.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.DataTable", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    b.Property<bool>("IsModelParameter")
                        .HasColumnType("tinyint(1)")
                        .HasColumnName("Is_model_parameter");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnType("varchar(300)");

                    b.HasKey("Id");

                    b.ToTable("data_table");
                });

            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Method", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnType("varchar(300)");

                    b.HasKey("Id");

                    b.ToTable("method");
                });

            // Method parameters carry their own data_type, read by the second UPDATE in Up, plus a
            // default, optional bounds, an optional enum source and a position within the method.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.MethodParameter", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    b.Property<int>("DataType")
                        .HasColumnType("int")
                        .HasColumnName("Data_type");

                    // Required, unlike MinValue and MaxValue, so every parameter row stores a
                    // default string.
                    b.Property<string>("DefaultValue")
                        .IsRequired()
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnType("varchar(300)")
                        .HasColumnName("Default_value");

                    // Unlike the other text columns it omits IsUnicode(false), so it keeps the
                    // provider's default character handling.
                    b.Property<string>("EnumSource")
                        .HasMaxLength(64)
                        .HasColumnType("varchar(64)")
                        .HasColumnName("Enum_source");

                    b.Property<bool>("IsOptional")
                        .HasColumnType("tinyint(1)")
                        .HasColumnName("Is_optional");

                    b.Property<string>("MaxValue")
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnType("varchar(300)")
                        .HasColumnName("Max_value");

                    b.Property<int>("MethodId")
                        .HasColumnType("int")
                        .HasColumnName("Method_id");

                    b.Property<string>("MinValue")
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnType("varchar(300)")
                        .HasColumnName("Min_value");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnType("varchar(300)");

                    // Stored as tinyint unsigned, so the range is 0 to 255.
                    b.Property<byte>("Parity")
                        .HasColumnType("tinyint unsigned")
                        .HasColumnName("Parity");

                    b.Property<int>("Position")
                        .HasColumnType("int");

                    b.HasKey("Id");

                    b.HasIndex("MethodId");

                    b.ToTable("method_parameter");
                });

            // ParameterValue has no surrogate Id; it links one step to one method parameter and
            // optionally to a Data row.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.ParameterValue", b =>
                {
                    // Together with Method_parameter_id this forms the composite key declared
                    // below.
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

                    // Required in the model, so `parameter_value` values are non-null there; Up
                    // still tests for NULL and empty alike.
                    b.Property<string>("Value")
                        .IsRequired()
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnType("varchar(300)");

                    // Composite primary key, so each step holds at most one value per method
                    // parameter; inserting a second value for the same pair fails.
                    b.HasKey("StepId", "MethodParameterId");

                    b.HasIndex("DataId");

                    b.HasIndex("MethodParameterId");

                    b.ToTable("parameter_value");
                });

            // Script rows own steps and may also be referenced as a state by steps, as set up in
            // the relationship blocks below.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Script", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    b.Property<DateTime>("CreateDate")
                        .HasColumnType("datetime")
                        .HasColumnName("Create_date");

                    b.Property<bool>("IsState")
                        .HasColumnType("tinyint(1)")
                        .HasColumnName("Is_state");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnType("varchar(300)");

                    b.HasKey("Id");

                    b.ToTable("script");
                });

            // Steps form a tree inside a script: each may have a parent step, an optional method
            // and an optional state script.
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
                        .HasColumnName("Execute_children_cond");

                    b.Property<bool>("IsEnabled")
                        .HasColumnType("tinyint(1)")
                        .HasColumnName("Is_enabled");

                    b.Property<int>("MaxAttempts")
                        .HasColumnType("int")
                        .HasColumnName("Max_attempts");

                    b.Property<int?>("MethodId")
                        .HasColumnType("int")
                        .HasColumnName("Method_id");

                    // Step names are capped at 200 characters rather than the 300 used for names
                    // elsewhere.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .IsUnicode(false)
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

            // User accounts with an access level; the password sits in a required 300-character
            // column.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.TEUser", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    b.Property<int>("AccessLevel")
                        .HasColumnType("int")
                        .HasColumnName("Access_level");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(64)
                        .IsUnicode(false)
                        .HasColumnType("varchar(64)");

                    b.Property<string>("Password")
                        .IsRequired()
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnType("varchar(300)");

                    b.HasKey("Id");

                    // Unique, so two users cannot share a name; an insert with an existing name
                    // fails at the database.
                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("user");
                });

            // Relationship configuration starts here; deleting a DataTable cascades to its
            // columns.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Column", b =>
                {
                    b.HasOne("GALMEZA.TestExecutive.DB.DataTable", "DataTable")
                        .WithMany("Columns")
                        .HasForeignKey("DataTableId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("DataTable");
                });

            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Data", b =>
                {
                    // Deleting a Column or a DataTable removes their Data rows, so a table delete
                    // reaches its cells along two cascade paths.
                    b.HasOne("GALMEZA.TestExecutive.DB.Column", "Column")
                        .WithMany("DataValues")
                        .HasForeignKey("ColumnId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("GALMEZA.TestExecutive.DB.DataTable", "DataTable")
                        .WithMany("Data")
                        .HasForeignKey("DataTableId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Self-reference without IsRequired, matching the nullable KeyId. Deleting a
                    // key row cascades to every row pointing at it, and so on down any chain.
                    b.HasOne("GALMEZA.TestExecutive.DB.Data", "Key")
                        .WithMany("RowValues")
                        .HasForeignKey("KeyId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.Navigation("Column");

                    b.Navigation("DataTable");

                    b.Navigation("Key");
                });

            // Each parameter must belong to a method and is deleted with it.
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
                    // Optional link; deleting the Data row sets DataId to null instead of removing
                    // the parameter value.
                    b.HasOne("GALMEZA.TestExecutive.DB.Data", "Data")
                        .WithMany("ParameterValues")
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.SetNull);

                    // Deleting a method parameter or a step removes its parameter values, and
                    // deleting a method reaches them through its cascaded parameters.
                    b.HasOne("GALMEZA.TestExecutive.DB.MethodParameter", "MethodParameter")
                        .WithMany("ParameterValues")
                        .HasForeignKey("MethodParameterId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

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
                    // Deleting a method keeps its steps and clears their MethodId.
                    b.HasOne("GALMEZA.TestExecutive.DB.Method", "Method")
                        .WithMany("Steps")
                        .HasForeignKey("MethodId")
                        .OnDelete(DeleteBehavior.SetNull);

                    // Script is required and cascades, while State also points to a Script but is
                    // optional and set to null when that script is deleted, so the two script
                    // links behave differently on delete.
                    b.HasOne("GALMEZA.TestExecutive.DB.Script", "Script")
                        .WithMany("Steps")
                        .HasForeignKey("ScriptId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("GALMEZA.TestExecutive.DB.Script", "State")
                        .WithMany("StateSteps")
                        .HasForeignKey("StateId")
                        .OnDelete(DeleteBehavior.SetNull);

                    // The parent self-reference cascades, so deleting a step removes its whole
                    // subtree of children.
                    b.HasOne("GALMEZA.TestExecutive.DB.Step", "Parent")
                        .WithMany("Children")
                        .HasForeignKey("StepIdParent")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.Navigation("Method");

                    b.Navigation("Parent");

                    b.Navigation("Script");

                    b.Navigation("State");
                });

            // These last blocks only name the collection side of relationships already configured
            // above; they add no keys or delete rules.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Column", b =>
                {
                    b.Navigation("DataValues");
                });

            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Data", b =>
                {
                    b.Navigation("ParameterValues");

                    b.Navigation("RowValues");
                });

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

            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Step", b =>
                {
                    b.Navigation("Children");

                    b.Navigation("ParameterValues");
                });
        }
    }
}
