/*
 * Normalises existing test-executive step rows with one MySQL script and records the EF Core model
 * the database should match afterwards. SqlContent returns the script for the SqlScriptMigration
 * base class. Its statements run in order, and each one relies on the one before. It clears
 * use_children_result where execute_children_cond is 0, then names and positions the Enter and
 * Leave children of state-script roots. It renumbers every sibling group from 0, deletes the
 * remaining extra children of state roots, and resets the flag columns on the steps that remain.
 * BuildTargetModel describes the tables, keys and relationships that EF Core treats as current
 * once this migration has run.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using GALMEZA.Databases.Migrations;

namespace GALMEZA.TestExecutive.DB.Migrations
{
    /// <summary>
    /// DbContext binds this migration to TestExecDbContext. EF Core orders migrations by the id in
    /// the Migration attribute, so this script runs after every migration with a smaller id.
    /// </summary>
    [DbContext(typeof(TestExecDbContext))]
    [Migration("20220401232015_AdaptOldTestExecData")]
    public class AdaptOldTestExecData : SqlScriptMigration
    {
        public override string SqlContent { get =>
                @"-- use children result is only allowed when execute_children_condition != ALWAYS (0)
                                                UPDATE `step`
                                                SET `use_children_result` = 0
                                                WHERE `execute_children_cond` = 0;
                                                
                                                -- update name and position in state main children
                                                UPDATE `step` to_update
                                                JOIN (SELECT id as script_id, is_state as in_script_state FROM script) sc
                                                ON sc.script_id = to_update.script_id AND sc.in_script_state <> 0
                                                JOIN (SELECT id as main_id FROM step WHERE step_id_parent IS NULL) main
                                                ON main.main_id = to_update.step_id_parent
                                                SET to_update.name = CASE WHEN to_update.name LIKE '%enter%' THEN 'Enter'
                                                                            WHEN to_update.name LIKE '%leave%' THEN 'Leave'
                                                                            ELSE '?'
                                                                    END,
                                                to_update.position = CASE WHEN to_update.name LIKE '%enter%' THEN '0'
                                                                                WHEN to_update.name LIKE '%leave%' THEN '1'
                                                                                ELSE '2'
                                                                        END;
                                                
                                                -- assign position 0 to all main steps
                                                UPDATE `step` to_update 
                                                SET to_update.`position` = 0
                                                WHERE to_update.`step_id_parent` IS NULL;
                                                
                                                -- assign the step sibling position continuously (e.g. {0, 1, 2, 18} for a group of siblings should end up like {0, 1, 2, 3})
                                                -- for this, it is necessary to group the steps by its step_parent_id (having it not null), and order each group by position, id (in that order, id column will help on duplicated positions)
                                                UPDATE `step` to_update
                                                JOIN (SELECT Id,
                                                        CASE step_id_parent 
                                                        WHEN @curType THEN @curRow := @curRow + 1 
                                                        ELSE @curRow := 0 
                                                        END AS created_position, 
                                                        @curType := step_id_parent as step_id_parent 
                                                        FROM (SELECT Id, step_id_parent FROM `step` WHERE step_id_parent IS NOT NULL ORDER BY step_id_parent, position, id) c 
                                                        JOIN (SELECT @curRow := 0, @curType := 0) r) position_relations 
                                                ON to_update.Id = position_relations.Id
                                                SET position = created_position;
                                                
                                                -- delete all steps that are main children for state script and are not 'enter' and 'leave' steps (position 0 and position 1)
                                                DELETE `step` FROM `step`
                                                LEFT JOIN (SELECT `id` as script_id, `is_state` as in_script_state FROM `script`) sc
                                                ON sc.script_id = `step`.script_id
                                                LEFT JOIN (SELECT id as main_id FROM `step` WHERE `step_id_parent` IS NULL) main
                                                ON main.main_id = `step`.step_id_parent
                                                WHERE sc.`in_script_state` <> 0 AND `step`.`step_id_parent` = main.main_id AND `step`.`position` NOT IN (0, 1);
                                                
                                                -- update for all main, enter and leave steps the default flag and condition values
                                                UPDATE `step` to_update
                                                LEFT JOIN (SELECT `id` as script_id, `is_state` as in_script_state FROM `script`) sc
                                                ON sc.script_id = to_update.script_id
                                                LEFT JOIN (SELECT id as main_id FROM `step` WHERE `step_id_parent` IS NULL) main
                                                ON main.main_id = to_update.step_id_parent
                                                SET to_update.`is_enabled`= 1,
                                                    to_update.`report_results` = 1,
                                                    to_update.`execute_children_cond` = 0,
                                                    to_update.`use_children_result` = 0,
                                                    to_update.`discard_group_on_fail`= 0,
                                                    to_update.`run_until_passed` = 0,
                                                    to_update.`max_attempts` = 1,
                                                    to_update.`timeout` = 0
                                                WHERE to_update.step_id_parent IS NULL OR (sc.`in_script_state` <> 0 AND to_update.`step_id_parent` = main.main_id);";
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // MySQL limits identifiers to 64 characters, which is the value recorded here. The
            // ProductVersion annotation records the EF Core version that produced this model.
            modelBuilder
                .HasAnnotation("Relational:MaxIdentifierLength", 64)
                .HasAnnotation("ProductVersion", "5.0.11");

            // A column of a data table. Its Name is required and stored as non-Unicode
            // varchar(300). Its DataTableId is mapped to a differently cased column name. MySQL
            // column names are case-insensitive, so mixed casing like this still matches the
            // lowercase names the SQL script uses.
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

                    // Boolean properties map to tinyint(1), the usual MySQL boolean storage, so
                    // the script's comparisons against 0 and 1 line up with these properties.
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

                    // A composite index on (DataTableId, Name) speeds up lookup of a column by
                    // name within one table. It is not declared unique, so it allows duplicate
                    // names.
                    b.HasIndex("DataTableId", "Name");

                    b.ToTable("column");
                });

            // A single cell value. KeyId may be null. When it is set, it points at another Data
            // row that acts as the key of the row this cell belongs to, as configured in the
            // relationships further down. Unlike ParameterValue.Value, Value here is optional.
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

                    // Nullable foreign key to another Data row. The relationship section names the
                    // inverse collection RowValues.
                    b.Property<int?>("KeyId")
                        .HasColumnType("int")
                        .HasColumnName("key_id");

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

            // A named table of data values. The Is_model_parameter column flags whether the table
            // is used as a model parameter.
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

            // A callable method with a required name and a description of up to 1000 characters.
            // Its parameters and the steps that invoke it hang off it through the relationships
            // below.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Method", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(1000)
                        .IsUnicode(false)
                        .HasColumnType("varchar(1000)");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnType("varchar(300)");

                    b.HasKey("Id");

                    b.ToTable("method");
                });

            // Describes one parameter of a Method: its type code, default, optional bounds and
            // unit, and its Position within the method's parameter list.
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
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnType("varchar(300)")
                        .HasColumnName("Default_value");

                    b.Property<string>("Description")
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnType("varchar(300)");

                    // EnumSource has no IsUnicode(false), unlike its neighbours, yet its column
                    // type is still explicitly varchar(64).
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

                    // Parity is a byte mapped to tinyint unsigned, so stored values range from 0
                    // to 255.
                    b.Property<byte>("Parity")
                        .HasColumnType("tinyint unsigned")
                        .HasColumnName("Parity");

                    b.Property<int>("Position")
                        .HasColumnType("int");

                    b.Property<string>("UnitOfMeasure")
                        .HasMaxLength(45)
                        .IsUnicode(false)
                        .HasColumnType("varchar(45)")
                        .HasColumnName("Unit_of_measure");

                    b.HasKey("Id");

                    b.HasIndex("MethodId");

                    b.ToTable("method_parameter");
                });

            // The value that one step supplies for one method parameter. The composite key
            // (StepId, MethodParameterId) allows at most one value per parameter per step. DataId
            // can optionally link the value to a Data cell.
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
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnType("varchar(300)");

                    // Because StepId is the leading key column, lookups by step use the primary
                    // key, and only DataId and MethodParameterId get separate indexes.
                    b.HasKey("StepId", "MethodParameterId");

                    b.HasIndex("DataId");

                    b.HasIndex("MethodParameterId");

                    b.ToTable("parameter_value");
                });

            // A script that owns steps. IsState maps to the is_state column that the migration
            // script tests with "<> 0" to pick out state scripts.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Script", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    b.Property<System.DateTime>("CreateDate")
                        .HasColumnType("datetime")
                        .HasColumnName("Create_date");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(1000)
                        .IsUnicode(false)
                        .HasColumnType("varchar(1000)");

                    // The SQL reads this column as `is_state` and the model names it Is_state.
                    // MySQL column-name case-insensitivity makes the two refer to the same column.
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

            // A node in a script's step tree. A null StepIdParent marks a root, which the SQL
            // calls a main step and pins to position 0. Position orders siblings under the same
            // parent, and the script renumbers them to 0..n-1. The remaining int and bool columns
            // are the execution options that the final UPDATE resets on roots and on the Enter and
            // Leave children of state roots.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Step", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    b.Property<bool>("DiscardGroupOnFail")
                        .HasColumnType("tinyint(1)")
                        .HasColumnName("Discard_group_on_fail");

                    // ExecChildrenCond is stored as a plain int. The SQL treats 0 as the condition
                    // under which use_children_result must be false.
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

                    // StateId is a second, optional link to a Script, separate from the required
                    // ScriptId owner link.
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

            // Application user mapped to the table named user. All four text properties are
            // required varchar(300), and AccessLevel is an int.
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
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnType("varchar(300)");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnType("varchar(300)");

                    b.Property<string>("Password")
                        .IsRequired()
                        .HasMaxLength(300)
                        .IsUnicode(false)
                        .HasColumnType("varchar(300)");

                    b.HasKey("Id");

                    b.ToTable("user");
                });

            // Relationships start here. A column belongs to exactly one data table, and deleting
            // the data table cascades to its columns.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Column", b =>
                {
                    b.HasOne("GALMEZA.TestExecutive.DB.DataTable", "DataTable")
                        .WithMany("Columns")
                        .HasForeignKey("DataTableId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("DataTable");
                });

            // A Data row requires both a Column and a DataTable, and deleting either removes the
            // row. The optional Key self-reference also cascades, so deleting a key cell removes
            // every cell that points at it through KeyId.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Data", b =>
                {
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

                    b.HasOne("GALMEZA.TestExecutive.DB.Data", "Key")
                        .WithMany("RowValues")
                        .HasForeignKey("KeyId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.Navigation("Column");

                    b.Navigation("DataTable");

                    b.Navigation("Key");
                });

            // Deleting a Method cascades to its parameters, and from there to their ParameterValue
            // rows, as configured further down.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.MethodParameter", b =>
                {
                    b.HasOne("GALMEZA.TestExecutive.DB.Method", "Method")
                        .WithMany("Parameters")
                        .HasForeignKey("MethodId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Method");
                });

            // The three foreign keys behave differently on delete. Deleting a Data cell sets
            // DataId to null and keeps the parameter value, while deleting the MethodParameter or
            // the Step removes the value.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.ParameterValue", b =>
                {
                    b.HasOne("GALMEZA.TestExecutive.DB.Data", "Data")
                        .WithMany("ParameterValues")
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.SetNull);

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

            // In the model, deleting a parent step cascades to its Children, and deleting a step
            // cascades to its ParameterValues. This is the configured behaviour the script's
            // DELETE of state-root children lines up with. Removing a Method or a State script
            // only nulls MethodId or StateId and keeps the step, while deleting the owning Script
            // removes the step.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Step", b =>
                {
                    b.HasOne("GALMEZA.TestExecutive.DB.Method", "Method")
                        .WithMany("Steps")
                        .HasForeignKey("MethodId")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("GALMEZA.TestExecutive.DB.Script", "Script")
                        .WithMany("Steps")
                        .HasForeignKey("ScriptId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Script is linked to Step twice. Steps goes through the required ScriptId,
                    // and StateSteps goes through the optional StateId, so the two navigations
                    // have to be named apart.
                    b.HasOne("GALMEZA.TestExecutive.DB.Script", "State")
                        .WithMany("StateSteps")
                        .HasForeignKey("StateId")
                        .OnDelete(DeleteBehavior.SetNull);

                    // This self-reference builds the step tree. StepIdParent is optional, which is
                    // how root steps exist.
                    b.HasOne("GALMEZA.TestExecutive.DB.Step", "Parent")
                        .WithMany("Children")
                        .HasForeignKey("StepIdParent")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.Navigation("Method");

                    b.Navigation("Parent");

                    b.Navigation("Script");

                    b.Navigation("State");
                });

            // The remaining blocks register the collection side of each relationship defined
            // above, so every inverse navigation is part of the snapshot.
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

            // Children is the inverse of Parent, so a step's direct children load through this
            // collection. ParameterValues holds at most one entry per method parameter, because of
            // the composite key.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Step", b =>
                {
                    b.Navigation("Children");

                    b.Navigation("ParameterValues");
                });
#pragma warning restore 612, 618
        }
    }
}
