/*
 * Creates the first MySQL schema for the test executive and pairs it with an Entity Framework Core
 * target model. SqlContent returns one literal SQL script, which builds the hyphenated `test-exec`
 * schema and its tables, indexes and foreign keys. BuildTargetModel separately describes the
 * entities, properties, keys, indexes and relationships that EF Core attaches to this migration.
 * Neither part is generated from the other, so changing one leaves the other untouched.
 * BuildTargetModel works in three passes: each entity's properties and table, then the
 * relationships between entities, then the collection navigations on the principal side.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using GALMEZA.Databases.Migrations;

namespace GALMEZA.TestExecutive.DB.Migrations {
    /// <summary>
    /// EF Core sorts migrations by this id and records applied ids in its history table. The string
    /// must stay unchanged once the migration has run against any database, because a different id
    /// makes EF treat it as a new, unapplied migration. DbContextAttribute binds the migration to
    /// TestExecDbContext, so tooling and the migrator consider it only for that context.
    /// </summary>
    [MigrationAttribute("20220314192629_FirstMigration")]
    [DbContextAttribute(typeof(TestExecDbContext))]
    public class FirstMigration : SqlScriptMigration {
        /// <summary>
        /// Verbatim string holding the MySQL script, so backslashes reach MySQL as written; the
        /// text contains no double quotes, which a verbatim literal would need doubled. The script
        /// saves UNIQUE_CHECKS, FOREIGN_KEY_CHECKS and SQL_MODE in session variables and turns both
        /// checks off. It sets a strict mode, so invalid or out-of-range values raise errors
        /// instead of being truncated and zero dates are rejected. It restores all three settings
        /// at the end, but only if execution reaches those final SET lines. Every statement puts
        /// the schema name in backticks because of its hyphen.
        /// </summary>
        public override string SqlContent { get => @"-- MySQL Workbench Forward Engineering
                                                SET @OLD_UNIQUE_CHECKS=@@UNIQUE_CHECKS, UNIQUE_CHECKS=0;
                                                SET @OLD_FOREIGN_KEY_CHECKS=@@FOREIGN_KEY_CHECKS, FOREIGN_KEY_CHECKS=0;
                                                SET @OLD_SQL_MODE=@@SQL_MODE, SQL_MODE='ONLY_FULL_GROUP_BY,STRICT_TRANS_TABLES,NO_ZERO_IN_DATE,NO_ZERO_DATE,ERROR_FOR_DIVISION_BY_ZERO,NO_ENGINE_SUBSTITUTION';
                                                SET AUTOCOMMIT = 0;

                                                START TRANSACTION;

                                                -- -----------------------------------------------------
                                                -- Schema mydb
                                                -- -----------------------------------------------------
                                                -- -----------------------------------------------------
                                                -- Schema test-exec
                                                -- -----------------------------------------------------

                                                -- -----------------------------------------------------
                                                -- Schema test-exec
                                                -- -----------------------------------------------------
                                                CREATE SCHEMA IF NOT EXISTS `test-exec` DEFAULT CHARACTER SET latin1 COLLATE latin1_general_ci ;

                                                USE `test-exec` ;

                                                -- -----------------------------------------------------
                                                -- Table `test-exec`.`data_table`
                                                -- -----------------------------------------------------
                                                CREATE TABLE IF NOT EXISTS `test-exec`.`data_table` (
                                                `id` INT(11) NOT NULL AUTO_INCREMENT,
                                                `name` VARCHAR(300) NOT NULL,
                                                `is_deleted` TINYINT(1) NOT NULL DEFAULT '0',
                                                PRIMARY KEY (`id`))
                                                ENGINE = InnoDB
                                                AUTO_INCREMENT = 9
                                                DEFAULT CHARACTER SET = latin1
                                                COLLATE = latin1_general_ci;


                                                -- -----------------------------------------------------
                                                -- Table `test-exec`.`column`
                                                -- -----------------------------------------------------
                                                CREATE TABLE IF NOT EXISTS `test-exec`.`column` (
                                                `id` INT(11) NOT NULL AUTO_INCREMENT,
                                                `name` VARCHAR(300) NULL DEFAULT NULL,
                                                `is_deleted` TINYINT(1) NULL DEFAULT NULL,
                                                `data_table_id` INT(11) NOT NULL,
                                                `data_type` INT(1) NULL DEFAULT NULL,
                                                PRIMARY KEY (`id`),
                                                INDEX `fk_column_data_table1_idx` (`data_table_id` ASC),
                                                CONSTRAINT `fk_column_data_table1`
                                                FOREIGN KEY (`data_table_id`)
                                                REFERENCES `test-exec`.`data_table` (`id`)
                                                ON DELETE NO ACTION
                                                ON UPDATE NO ACTION)
                                                ENGINE = InnoDB
                                                AUTO_INCREMENT = 39
                                                DEFAULT CHARACTER SET = latin1
                                                COLLATE = latin1_general_ci;


                                                -- -----------------------------------------------------
                                                -- Table `test-exec`.`row`
                                                -- -----------------------------------------------------
                                                CREATE TABLE IF NOT EXISTS `test-exec`.`row` (
                                                `id` INT(11) NOT NULL AUTO_INCREMENT,
                                                `name` VARCHAR(300) NOT NULL,
                                                `is_deleted` TINYINT(1) NULL DEFAULT NULL,
                                                `data_table_id` INT(11) NOT NULL,
                                                PRIMARY KEY (`id`),
                                                INDEX `fk_row_data_table1_idx` (`data_table_id` ASC),
                                                CONSTRAINT `fk_row_data_table1`
                                                FOREIGN KEY (`data_table_id`)
                                                REFERENCES `test-exec`.`data_table` (`id`)
                                                ON DELETE NO ACTION
                                                ON UPDATE NO ACTION)
                                                ENGINE = InnoDB
                                                AUTO_INCREMENT = 196
                                                DEFAULT CHARACTER SET = latin1
                                                COLLATE = latin1_general_ci;


                                                -- -----------------------------------------------------
                                                -- Table `test-exec`.`data`
                                                -- -----------------------------------------------------
                                                CREATE TABLE IF NOT EXISTS `test-exec`.`data` (
                                                `id` INT(11) NOT NULL AUTO_INCREMENT,
                                                `value` VARCHAR(300) NULL DEFAULT NULL,
                                                `data_type` INT(1) NULL DEFAULT NULL,
                                                `row_id` INT(11) NOT NULL,
                                                `column_id` INT(11) NOT NULL,
                                                `timestamp` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                                                `data_table_id` INT(11) NOT NULL,
                                                PRIMARY KEY (`id`),
                                                INDEX `fk_data_row1_idx` (`row_id` ASC),
                                                INDEX `fk_data_column1_idx` (`column_id` ASC),
                                                CONSTRAINT `fk_data_column1`
                                                FOREIGN KEY (`column_id`)
                                                REFERENCES `test-exec`.`column` (`id`)
                                                ON DELETE NO ACTION
                                                ON UPDATE NO ACTION,
                                                CONSTRAINT `fk_data_row1`
                                                FOREIGN KEY (`row_id`)
                                                REFERENCES `test-exec`.`row` (`id`)
                                                ON DELETE NO ACTION
                                                ON UPDATE NO ACTION)
                                                ENGINE = InnoDB
                                                AUTO_INCREMENT = 1179
                                                DEFAULT CHARACTER SET = latin1
                                                COLLATE = latin1_general_ci;


                                                -- -----------------------------------------------------
                                                -- Table `test-exec`.`method`
                                                -- -----------------------------------------------------
                                                CREATE TABLE IF NOT EXISTS `test-exec`.`method` (
                                                `id` INT(11) NOT NULL AUTO_INCREMENT,
                                                `name` VARCHAR(300) NOT NULL,
                                                `description` TEXT NULL DEFAULT NULL,
                                                `revision` INT(11) NOT NULL,
                                                `is_deleted` TINYINT(1) NOT NULL DEFAULT '0',
                                                PRIMARY KEY (`id`))
                                                ENGINE = InnoDB
                                                AUTO_INCREMENT = 33
                                                DEFAULT CHARACTER SET = latin1
                                                COLLATE = latin1_general_ci;


                                                -- -----------------------------------------------------
                                                -- Table `test-exec`.`method_parameter`
                                                -- -----------------------------------------------------
                                                CREATE TABLE IF NOT EXISTS `test-exec`.`method_parameter` (
                                                `id` INT(11) NOT NULL AUTO_INCREMENT,
                                                `method_id` INT(11) NOT NULL,
                                                `name` VARCHAR(300) NOT NULL,
                                                `description` TEXT NULL DEFAULT NULL,
                                                `default_value` VARCHAR(300) NOT NULL,
                                                `data_type` INT(1) NOT NULL,
                                                `is_optional` TINYINT(1) NOT NULL DEFAULT '0',
                                                `min_value` VARCHAR(300) NULL DEFAULT NULL,
                                                `max_value` VARCHAR(300) NULL DEFAULT NULL,
                                                `unit_of_measure` VARCHAR(45) NULL DEFAULT NULL,
                                                PRIMARY KEY (`id`),
                                                INDEX `fk_test_parameter_test1_idx` (`method_id` ASC),
                                                CONSTRAINT `fk_test_parameter_test1`
                                                FOREIGN KEY (`method_id`)
                                                REFERENCES `test-exec`.`method` (`id`)
                                                ON DELETE NO ACTION
                                                ON UPDATE NO ACTION)
                                                ENGINE = InnoDB
                                                AUTO_INCREMENT = 227
                                                DEFAULT CHARACTER SET = latin1
                                                COLLATE = latin1_general_ci;


                                                -- -----------------------------------------------------
                                                -- Table `test-exec`.`model`
                                                -- -----------------------------------------------------
                                                CREATE TABLE IF NOT EXISTS `test-exec`.`model` (
                                                `id` INT(11) NOT NULL AUTO_INCREMENT,
                                                `name` VARCHAR(300) NOT NULL,
                                                `description` TEXT NULL DEFAULT NULL,
                                                `revision` INT(11) NOT NULL DEFAULT '0',
                                                `create_date` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                                                `is_deleted` TINYINT(1) NOT NULL DEFAULT '0',
                                                `is_state` TINYINT(1) NOT NULL DEFAULT '0',
                                                `options` TEXT NULL DEFAULT NULL,
                                                PRIMARY KEY (`id`))
                                                ENGINE = InnoDB
                                                AUTO_INCREMENT = 5
                                                DEFAULT CHARACTER SET = latin1
                                                COLLATE = latin1_general_ci;


                                                -- -----------------------------------------------------
                                                -- Table `test-exec`.`step`
                                                -- -----------------------------------------------------
                                                CREATE TABLE IF NOT EXISTS `test-exec`.`step` (
                                                `id` INT(11) NOT NULL AUTO_INCREMENT,
                                                `step_id_parent` INT(11) NULL DEFAULT NULL,
                                                `model_id` INT(11) NOT NULL,
                                                `method_id` INT(11) NOT NULL,
                                                `name` VARCHAR(200) NOT NULL COMMENT 'Name of the step',
                                                `position` INT(11) NOT NULL DEFAULT '0' COMMENT 'The sort position on the step sequence.',
                                                `report_errors` TINYINT(1) NOT NULL DEFAULT '0',
                                                `report_results` TINYINT(1) NOT NULL DEFAULT '0',
                                                `max_attempts` INT(11) NOT NULL DEFAULT '1' COMMENT 'Maximum number of attempts for the step to pass',
                                                `timeout` BIGINT(20) NULL DEFAULT '0' COMMENT 'Response timeout value',
                                                `discard_on_fail` TINYINT(1) NOT NULL DEFAULT '0',
                                                `is_enabled` TINYINT(1) NOT NULL DEFAULT '1',
                                                `is_deleted` TINYINT(1) NOT NULL DEFAULT '0',
                                                `is_user_changeable` TINYINT(1) NOT NULL DEFAULT '1',
                                                `group_id` INT(11) NULL DEFAULT NULL,
                                                `state` VARCHAR(200) NULL DEFAULT NULL,
                                                `run_until` TINYINT(1) NOT NULL DEFAULT '0',
                                                `run_until_cond` TINYINT(1) NOT NULL DEFAULT '0',
                                                `exec_substeps` TINYINT(1) NOT NULL DEFAULT '0',
                                                `exec_substeps_cond` TINYINT(1) NOT NULL DEFAULT '0',
                                                `use_substeps_result` TINYINT(1) NOT NULL DEFAULT '0',
                                                PRIMARY KEY (`id`),
                                                INDEX `fk_step_model1_idx` (`model_id` ASC),
                                                INDEX `fk_step_method1_idx` (`method_id` ASC),
                                                INDEX `fk_step_step1_idx` (`step_id_parent` ASC),
                                                CONSTRAINT `fk_step_method1`
                                                FOREIGN KEY (`method_id`)
                                                REFERENCES `test-exec`.`method` (`id`)
                                                ON DELETE NO ACTION
                                                ON UPDATE NO ACTION,
                                                CONSTRAINT `fk_step_model1`
                                                FOREIGN KEY (`model_id`)
                                                REFERENCES `test-exec`.`model` (`id`)
                                                ON DELETE NO ACTION
                                                ON UPDATE NO ACTION,
                                                CONSTRAINT `fk_step_step1`
                                                FOREIGN KEY (`step_id_parent`)
                                                REFERENCES `test-exec`.`step` (`id`)
                                                ON DELETE NO ACTION
                                                ON UPDATE NO ACTION)
                                                ENGINE = InnoDB
                                                AUTO_INCREMENT = 2750
                                                DEFAULT CHARACTER SET = latin1
                                                COLLATE = latin1_general_ci;


                                                -- -----------------------------------------------------
                                                -- Table `test-exec`.`state_relation`
                                                -- -----------------------------------------------------
                                                CREATE TABLE IF NOT EXISTS `test-exec`.`state_relation` (
                                                `model_id` INT(11) NOT NULL,
                                                `step_id` INT(11) NOT NULL,
                                                PRIMARY KEY (`model_id`, `step_id`),
                                                INDEX `fk_step_relation_model1_idx` (`model_id` ASC),
                                                INDEX `fk_step_relation_step1_idx` (`step_id` ASC),
                                                CONSTRAINT `fk_step_relation_model1`
                                                FOREIGN KEY (`model_id`)
                                                REFERENCES `test-exec`.`model` (`id`)
                                                ON DELETE NO ACTION
                                                ON UPDATE NO ACTION,
                                                CONSTRAINT `fk_step_relation_step1`
                                                FOREIGN KEY (`step_id`)
                                                REFERENCES `test-exec`.`step` (`id`)
                                                ON DELETE NO ACTION
                                                ON UPDATE NO ACTION)
                                                ENGINE = InnoDB
                                                DEFAULT CHARACTER SET = latin1
                                                COLLATE = latin1_general_ci;


                                                -- -----------------------------------------------------
                                                -- Table `test-exec`.`status`
                                                -- -----------------------------------------------------
                                                CREATE TABLE IF NOT EXISTS `test-exec`.`status` (
                                                `idstatus` INT(11) NOT NULL AUTO_INCREMENT,
                                                `label` VARCHAR(300) NULL DEFAULT NULL,
                                                PRIMARY KEY (`idstatus`))
                                                ENGINE = InnoDB
                                                DEFAULT CHARACTER SET = latin1
                                                COLLATE = latin1_general_ci;


                                                -- -----------------------------------------------------
                                                -- Table `test-exec`.`step_parameter_value`
                                                -- -----------------------------------------------------
                                                CREATE TABLE IF NOT EXISTS `test-exec`.`step_parameter_value` (
                                                `step_id` INT(11) NOT NULL,
                                                `method_parameter_id` INT(11) NOT NULL,
                                                `value` VARCHAR(300) NOT NULL,
                                                `is_user_changeable` TINYINT(1) NOT NULL DEFAULT '1',
                                                `is_user_visible` TINYINT(1) NOT NULL DEFAULT '1',
                                                `data_table_source_id` INT(11) NOT NULL,
                                                `data_id` INT(11) NULL DEFAULT NULL,
                                                `data_table_id` INT(11) NULL DEFAULT NULL,
                                                PRIMARY KEY (`step_id`, `method_parameter_id`),
                                                INDEX `fk_step_has_method_parameter_method_parameter1_idx` (`method_parameter_id` ASC),
                                                INDEX `fk_step_has_method_parameter_step1_idx` (`step_id` ASC),
                                                INDEX `fk_step_parameter_value_data1_idx` (`data_id` ASC),
                                                INDEX `fk_step_parameter_value_data_table1_idx` (`data_table_id` ASC),
                                                CONSTRAINT `fk_step_has_method_parameter_method_parameter1`
                                                FOREIGN KEY (`method_parameter_id`)
                                                REFERENCES `test-exec`.`method_parameter` (`id`)
                                                ON DELETE NO ACTION
                                                ON UPDATE NO ACTION,
                                                CONSTRAINT `fk_step_has_method_parameter_step1`
                                                FOREIGN KEY (`step_id`)
                                                REFERENCES `test-exec`.`step` (`id`)
                                                ON DELETE NO ACTION
                                                ON UPDATE NO ACTION,
                                                CONSTRAINT `fk_step_parameter_value_data1`
                                                FOREIGN KEY (`data_id`)
                                                REFERENCES `test-exec`.`data` (`id`)
                                                ON DELETE NO ACTION
                                                ON UPDATE NO ACTION,
                                                CONSTRAINT `fk_step_parameter_value_data_table1`
                                                FOREIGN KEY (`data_table_id`)
                                                REFERENCES `test-exec`.`data_table` (`id`)
                                                ON DELETE NO ACTION
                                                ON UPDATE NO ACTION)
                                                ENGINE = InnoDB
                                                DEFAULT CHARACTER SET = latin1
                                                COLLATE = latin1_general_ci;


                                                -- -----------------------------------------------------
                                                -- Table `test-exec`.`test_run`
                                                -- -----------------------------------------------------
                                                CREATE TABLE IF NOT EXISTS `test-exec`.`test_run` (
                                                `id` INT(11) NOT NULL AUTO_INCREMENT,
                                                `model_id` INT(11) NOT NULL,
                                                `nest` TINYINT(1) NOT NULL DEFAULT '1',
                                                `test_start` DATETIME NOT NULL,
                                                `barcode` VARCHAR(300) NULL DEFAULT NULL,
                                                `test_end` DATETIME NULL DEFAULT NULL,
                                                `result` VARCHAR(1) NULL DEFAULT NULL,
                                                `error_text` TEXT NULL DEFAULT NULL,
                                                PRIMARY KEY (`id`),
                                                INDEX `fk_test_run_model1_idx` (`model_id` ASC),
                                                CONSTRAINT `fk_test_run_model1`
                                                FOREIGN KEY (`model_id`)
                                                REFERENCES `test-exec`.`model` (`id`)
                                                ON DELETE NO ACTION
                                                ON UPDATE NO ACTION)
                                                ENGINE = InnoDB
                                                DEFAULT CHARACTER SET = latin1
                                                COLLATE = latin1_general_ci;


                                                -- -----------------------------------------------------
                                                -- Table `test-exec`.`step_result`
                                                -- -----------------------------------------------------
                                                CREATE TABLE IF NOT EXISTS `test-exec`.`step_result` (
                                                `id` INT(11) NOT NULL AUTO_INCREMENT,
                                                `step_id` INT(11) NOT NULL,
                                                `test_run_id` INT(11) NOT NULL COMMENT 'Parent test run',
                                                `result` VARCHAR(1) NOT NULL COMMENT 'Step result where P is passed and F is Failed',
                                                `error_text` VARCHAR(300) NULL DEFAULT NULL COMMENT 'If the result fails put error text here.',
                                                `start_time` DATETIME NOT NULL,
                                                `duration` DOUBLE NOT NULL COMMENT 'Duration in seconds',
                                                `attempts` INT(11) NOT NULL DEFAULT '1' COMMENT 'Number of attempts used for step execution',
                                                `details` VARCHAR(300) NULL DEFAULT NULL COMMENT 'Any addional details to be logged for the step run',
                                                PRIMARY KEY (`id`),
                                                INDEX `fk_step_result_step1_idx` (`step_id` ASC),
                                                INDEX `fk_step_result_test_run1_idx` (`test_run_id` ASC),
                                                CONSTRAINT `fk_step_result_step1`
                                                FOREIGN KEY (`step_id`)
                                                REFERENCES `test-exec`.`step` (`id`)
                                                ON DELETE NO ACTION
                                                ON UPDATE NO ACTION,
                                                CONSTRAINT `fk_step_result_test_run1`
                                                FOREIGN KEY (`test_run_id`)
                                                REFERENCES `test-exec`.`test_run` (`id`)
                                                ON DELETE NO ACTION
                                                ON UPDATE NO ACTION)
                                                ENGINE = InnoDB
                                                DEFAULT CHARACTER SET = latin1
                                                COLLATE = latin1_general_ci;


                                                -- -----------------------------------------------------
                                                -- Table `test-exec`.`step_variable`
                                                -- -----------------------------------------------------
                                                CREATE TABLE IF NOT EXISTS `test-exec`.`step_variable` (
                                                `id` INT(11) NOT NULL AUTO_INCREMENT,
                                                `step_result_id` INT(11) NOT NULL,
                                                `name` VARCHAR(300) NOT NULL COMMENT 'Name of the output variable',
                                                `unit_of_measure` VARCHAR(45) NULL DEFAULT NULL COMMENT 'Unit of measure of the output variable',
                                                `data_type` INT(1) NOT NULL COMMENT 'Format data type',
                                                `value` VARCHAR(300) NOT NULL,
                                                PRIMARY KEY (`id`),
                                                INDEX `fk_output_step_result1_idx` (`step_result_id` ASC),
                                                CONSTRAINT `fk_output_step_result1`
                                                FOREIGN KEY (`step_result_id`)
                                                REFERENCES `test-exec`.`step_result` (`id`)
                                                ON DELETE NO ACTION
                                                ON UPDATE NO ACTION)
                                                ENGINE = InnoDB
                                                DEFAULT CHARACTER SET = latin1
                                                COLLATE = latin1_general_ci;


                                                -- -----------------------------------------------------
                                                -- Table `test-exec`.`user`
                                                -- -----------------------------------------------------
                                                CREATE TABLE IF NOT EXISTS `test-exec`.`user` (
                                                `id` INT(11) NOT NULL AUTO_INCREMENT,
                                                `name` VARCHAR(300) NOT NULL COMMENT 'Full name of the user',
                                                `email` VARCHAR(300) NOT NULL COMMENT 'Company email',
                                                `access_level` INT(2) NOT NULL DEFAULT '2' COMMENT 'System access levels:\\n1 : Admin Access\\n2: Operator Access\\n99: Super User',
                                                `password` VARCHAR(300) NOT NULL COMMENT 'Encrypted password',
                                                PRIMARY KEY (`id`),
                                                UNIQUE INDEX `email_UNIQUE` (`email` ASC))
                                                ENGINE = InnoDB
                                                DEFAULT CHARACTER SET = latin1
                                                COLLATE = latin1_general_ci;

                                                COMMIT; 

                                                SET SQL_MODE=@OLD_SQL_MODE;
                                                SET FOREIGN_KEY_CHECKS=@OLD_FOREIGN_KEY_CHECKS;
                                                SET UNIQUE_CHECKS=@OLD_UNIQUE_CHECKS;"; }
        /// <summary>
        /// Builds the model that EF Core exposes as this migration's TargetModel; it only creates
        /// metadata and sends no SQL. Entities are named by string rather than by CLR type, so the
        /// method still compiles if those classes are renamed or removed. Each Entity call for a
        /// name adds to the same entity, which is why the same name can appear up to three times,
        /// once per pass.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder) {
            // MaxIdentifierLength 64 matches MySQL's limit on table, column and index names, and
            // EF uses it when it builds or shortens generated names. ProductVersion records the EF
            // Core version the model was built with.
            modelBuilder
                .HasAnnotation("Relational:MaxIdentifierLength", 64)
                .HasAnnotation("ProductVersion", "5.0.11");

            // First pass for Column: rows of table `column`, each owned by one DataTable through
            // DataTableId. Properties without HasColumnName, such as IsKey and Position, map to
            // columns with the same name as the property.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Column", b => {
                // ValueGeneratedOnAdd marks Id as assigned by the database on insert. A new entity
                // is added with Id 0 and receives the generated value after saving. Every other
                // entity with a single Id key in this model uses the same pattern.
                b.Property<int>("Id")
                                        .ValueGeneratedOnAdd()
                                        .HasColumnType("int");
                // HasColumnName overrides the property name for the physical column, so
                // DataTableId is read from and written to Data_table_id.
                b.Property<int>("DataTableId")
                                        .HasColumnType("int")
                                        .HasColumnName("Data_table_id");
                // DataType is stored as a plain int code, and this model gives it no range or
                // default.
                b.Property<int>("DataType")
                                        .HasColumnType("int")
                                        .HasColumnName("Data_type");
                // A bool stored as tinyint(1): false is written as 0 and true as 1.
                b.Property<bool>("IsKey")
                                        .HasColumnType("tinyint(1)");
                // IsRequired makes Name NOT NULL, so saving a Column whose Name is null fails. An
                // empty string still passes, because only null is rejected. HasMaxLength(300) with
                // IsUnicode(false) yields a non-Unicode varchar(300) column.
                b.Property<string>("Name")
                                        .IsRequired()
                                        .HasMaxLength(300)
                                        .IsUnicode(false)
                                        .HasColumnType("varchar(300)");
                // Position has no default in this model, so a new Column is saved with 0 unless
                // the caller sets it.
                b.Property<int>("Position")
                                        .HasColumnType("int");
                b.HasKey("Id");
                // Composite, non-unique index on (DataTableId, Name). It serves lookups of a
                // column by name within one table, and it also covers lookups by DataTableId alone
                // because that is its leading part. Two columns with the same name in one table
                // are still allowed.
                b.HasIndex("DataTableId", "Name");
                b.ToTable("column");
            });

            // First pass for Data: one stored value, tied to a Column and a DataTable and
            // optionally to another Data row through KeyId.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Data", b => {
                b.Property<int>("Id")
                                        .ValueGeneratedOnAdd()
                                        .HasColumnType("int");
                // Maps ColumnId to Column_id. The casing differs from data_table_id below, and
                // each property is bound to exactly the name given.
                b.Property<int>("ColumnId")
                                        .HasColumnType("int")
                                        .HasColumnName("Column_id");
                b.Property<int>("DataTableId")
                                        .HasColumnType("int")
                                        .HasColumnName("data_table_id");
                // KeyId is int?, so its column is nullable. A Data row with KeyId null has no key
                // row, while a non-null KeyId must name another Data row through the
                // self-relationship declared in the second pass.
                b.Property<int?>("KeyId")
                                        .HasColumnType("int")
                                        .HasColumnName("key_id");
                // Value is optional text of at most 300 characters; no IsRequired is set, so null
                // is accepted.
                b.Property<string>("Value")
                                        .HasMaxLength(300)
                                        .IsUnicode(false)
                                        .HasColumnType("varchar(300)");
                // Every foreign-key column of Data gets its own single-column index below, so
                // joins and lookups by column, table or key row can use an index.
                b.HasKey("Id");
                b.HasIndex("ColumnId");
                b.HasIndex("DataTableId");
                b.HasIndex("KeyId");
                b.ToTable("data");
            });

            // First pass for DataTable: a named container that Columns and Data rows both point
            // to.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.DataTable", b => {
                b.Property<int>("Id")
                                        .ValueGeneratedOnAdd()
                                        .HasColumnType("int");
                // HasColumnName repeats the property name here, so the physical column is
                // IsModelParameter exactly, not an underscored form like the other mapped names.
                b.Property<bool>("IsModelParameter")
                                        .HasColumnType("tinyint(1)")
                                        .HasColumnName("IsModelParameter");
                // Name is required and limited to 300 non-Unicode characters, the same rule as
                // Column.Name.
                b.Property<string>("Name")
                                        .IsRequired()
                                        .HasMaxLength(300)
                                        .IsUnicode(false)
                                        .HasColumnType("varchar(300)");
                b.HasKey("Id");
                b.ToTable("data_table");
            });

            // First pass for Method: an entry that MethodParameters hang from and Steps can point
            // to.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Method", b => {
                b.Property<int>("Id")
                                        .ValueGeneratedOnAdd()
                                        .HasColumnType("int");
                // Description is required and limited to 1000 non-Unicode characters, so a Method
                // with a null description cannot be saved; an empty string is accepted.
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

            // First pass for MethodParameter: one parameter of a Method, with its name, data type
            // code, default, optional bounds, unit and a Position for its order. The default and
            // bounds are varchar columns, so they are kept as text whatever DataType holds.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.MethodParameter", b => {
                b.Property<int>("Id")
                                        .ValueGeneratedOnAdd()
                                        .HasColumnType("int");
                b.Property<int>("DataType")
                                        .HasColumnType("int")
                                        .HasColumnName("Data_type");
                // DefaultValue is required, so a parameter cannot be saved with null here,
                // although an empty string passes.
                b.Property<string>("DefaultValue")
                                        .IsRequired()
                                        .HasMaxLength(300)
                                        .IsUnicode(false)
                                        .HasColumnType("varchar(300)")
                                        .HasColumnName("Default_value");
                // Description is optional here and capped at 300 characters.
                b.Property<string>("Description")
                                        .HasMaxLength(300)
                                        .IsUnicode(false)
                                        .HasColumnType("varchar(300)");
                // EnumSource is optional and capped at 64 characters, with its column type fixed
                // explicitly as varchar(64).
                b.Property<string>("EnumSource")
                                        .HasMaxLength(64)
                                        .HasColumnType("varchar(64)")
                                        .HasColumnName("Enum_source");
                // IsOptional has no default in this model, so it is saved as false (0) unless set.
                b.Property<bool>("IsOptional")
                                        .HasColumnType("tinyint(1)")
                                        .HasColumnName("Is_optional");
                // MaxValue and MinValue below are optional text bounds of up to 300 characters;
                // null means no bound is stored.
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
                // A byte maps to tinyint unsigned, so Parity holds 0 to 255, and the property type
                // itself prevents any value outside that range.
                b.Property<byte>("Parity")
                                        .HasColumnType("tinyint unsigned")
                                        .HasColumnName("Parity");
                // Position has no default here, so a new parameter is saved with 0 unless set;
                // with several parameters left at 0, their relative order is not fixed by this
                // column.
                b.Property<int>("Position")
                                        .HasColumnType("int");
                // UnitOfMeasure is optional and capped at 45 characters.
                b.Property<string>("UnitOfMeasure")
                                        .HasMaxLength(45)
                                        .IsUnicode(false)
                                        .HasColumnType("varchar(45)")
                                        .HasColumnName("Unit_of_measure");
                b.HasKey("Id");
                // Indexes MethodId so a method's parameters can be found without a full scan.
                b.HasIndex("MethodId");
                b.ToTable("method_parameter");
            });

            // First pass for ParameterValue: the value a Step gives one MethodParameter, mapped to
            // table parameter_value. Value is required text, and DataId can optionally point at a
            // stored Data row.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.ParameterValue", b => {
                b.Property<int>("StepId")
                                        .HasColumnType("int")
                                        .HasColumnName("Step_id");
                b.Property<int>("MethodParameterId")
                                        .HasColumnType("int")
                                        .HasColumnName("Method_parameter_id");
                // DataId is int?, so a parameter value need not refer to any Data row.
                b.Property<int?>("DataId")
                                        .HasColumnType("int")
                                        .HasColumnName("Data_id");
                // IsUserVisible has no default in this model, so a new value is saved as not
                // visible (0) unless set.
                b.Property<bool>("IsUserVisible")
                                        .HasColumnType("tinyint(1)")
                                        .HasColumnName("Is_user_visible");
                b.Property<string>("Value")
                                        .IsRequired()
                                        .HasMaxLength(300)
                                        .IsUnicode(false)
                                        .HasColumnType("varchar(300)");
                // Composite primary key (StepId, MethodParameterId), so a step holds at most one
                // value per parameter. Adding a second ParameterValue with the same pair fails, in
                // the change tracker if both are tracked and otherwise at the database. Neither
                // part is generated, so both ids must be set before saving. Because StepId leads
                // the key, lookups by step use it, and only DataId and MethodParameterId get
                // separate indexes.
                b.HasKey("StepId", "MethodParameterId");
                b.HasIndex("DataId");
                b.HasIndex("MethodParameterId");
                b.ToTable("parameter_value");
            });

            // First pass for Script: a name, a required description of up to 1000 characters, a
            // creation time and two flags. Steps reach a Script through two separate relationships
            // declared in the second pass.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Script", b => {
                b.Property<int>("Id")
                                        .ValueGeneratedOnAdd()
                                        .HasColumnType("int");
                // CreateDate has no default configured in this model, so an unset property keeps
                // DateTime's default value when saved.
                b.Property<DateTime>("CreateDate")
                                        .HasColumnType("datetime")
                                        .HasColumnName("Create_date");
                b.Property<string>("Description")
                                        .IsRequired()
                                        .HasMaxLength(1000)
                                        .IsUnicode(false)
                                        .HasColumnType("varchar(1000)");
                // IsDeleted is a flag column. This model defines no query filter on it, so queries
                // return flagged rows unless they exclude them explicitly.
                b.Property<bool>("IsDeleted")
                                        .HasColumnType("tinyint(1)")
                                        .HasColumnName("Is_deleted");
                b.Property<bool>("IsState")
                                        .HasColumnType("tinyint(1)")
                                        .HasColumnName("Is_state");
                // Name is required and limited to 300 non-Unicode characters.
                b.Property<string>("Name")
                                        .IsRequired()
                                        .HasMaxLength(300)
                                        .IsUnicode(false)
                                        .HasColumnType("varchar(300)");
                b.HasKey("Id");
                b.ToTable("script");
            });

            // First pass for Step: one node in a script's step tree. ScriptId ties it to its
            // Script, StepIdParent to an optional parent Step, MethodId to an optional Method and
            // StateId to an optional Script.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Step", b => {
                b.Property<int>("Id")
                                        .ValueGeneratedOnAdd()
                                        .HasColumnType("int");
                b.Property<bool>("DiscardGroupOnFail")
                                        .HasColumnType("tinyint(1)")
                                        .HasColumnName("Discard_group_on_fail");
                // ExecChildrenCond is an int rather than a bool, so it can hold more than two
                // codes; this model sets no range for it.
                b.Property<int>("ExecChildrenCond")
                                        .HasColumnType("int")
                                        .HasColumnName("Exec_children_cond");
                b.Property<bool>("IsDeleted")
                                        .HasColumnType("tinyint(1)")
                                        .HasColumnName("Is_deleted");
                b.Property<bool>("IsEnabled")
                                        .HasColumnType("tinyint(1)")
                                        .HasColumnName("Is_enabled");
                // MaxAttempts has no default in this model, so a new Step is saved with 0 unless
                // the caller sets it.
                b.Property<int>("MaxAttempts")
                                        .HasColumnType("int")
                                        .HasColumnName("Max_attempts");
                // MethodId is int?, so a Step may have no Method, yet it still needs a Script
                // because ScriptId is not nullable.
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
                // ScriptId is a non-nullable int, so every Step must belong to a Script.
                b.Property<int>("ScriptId")
                                        .HasColumnType("int")
                                        .HasColumnName("Script_id");
                // StateId is a second, optional link to the Script table, separate from ScriptId;
                // the navigation names given in the second pass keep the two links apart.
                b.Property<int?>("StateId")
                                        .HasColumnType("int")
                                        .HasColumnName("State_id");
                // StepIdParent is null for a root step; a non-null value names the parent Step in
                // the same table.
                b.Property<int?>("StepIdParent")
                                        .HasColumnType("int")
                                        .HasColumnName("Step_id_parent");
                // Timeout is a 32-bit int with no default or bound in this model.
                b.Property<int>("Timeout")
                                        .HasColumnType("int");
                b.Property<bool>("UseChildrenResult")
                                        .HasColumnType("tinyint(1)")
                                        .HasColumnName("Use_children_result");
                // Id is the key, and each of the four foreign keys gets its own index, so a
                // script's steps, a method's steps, the steps tied to a state and a step's
                // children can each be found through an index.
                b.HasKey("Id");
                b.HasIndex("MethodId");
                b.HasIndex("ScriptId");
                b.HasIndex("StateId");
                b.HasIndex("StepIdParent");
                b.ToTable("step");
            });

            // First pass for TEUser: a user account mapped to table user, with required Email,
            // Name and Password of up to 300 characters each.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.TEUser", b => {
                b.Property<int>("Id")
                                        .ValueGeneratedOnAdd()
                                        .HasColumnType("int");
                // AccessLevel is a plain int with no range or default in this model, so an unset
                // value is saved as 0.
                b.Property<int>("AccessLevel")
                                        .HasColumnType("int")
                                        .HasColumnName("Access_level");
                // Email is required, and this model declares no index on it.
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

            // Second pass: relationships. Column to DataTable is required and cascades, so
            // deleting a DataTable deletes its Columns, and through the next block each Column's
            // Data rows.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Column", b => {
                b.HasOne("GALMEZA.TestExecutive.DB.DataTable", "DataTable")
                                        .WithMany("Columns")
                                        .HasForeignKey("DataTableId")
                                        .OnDelete(DeleteBehavior.Cascade)
                                        .IsRequired();
                // Registers DataTable as this relationship's reference navigation, so EF fills it
                // when it loads or fixes up related entities.
                b.Navigation("DataTable");
            });

            // A Data row depends on both its Column and its DataTable, each link required and
            // cascading. Deleting a DataTable therefore reaches its Data rows by two paths:
            // directly and through its Columns.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Data", b => {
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
                // Self-relationship: Key points to another Data row, and RowValues lists the rows
                // that point back to it. The link is optional because KeyId is nullable, but it
                // still cascades. For example, if rows 5 and 6 have KeyId 4, deleting row 4
                // removes both, and any rows keyed on 5 or 6 follow.
                b.HasOne("GALMEZA.TestExecutive.DB.Data", "Key")
                                        .WithMany("RowValues")
                                        .HasForeignKey("KeyId")
                                        .OnDelete(DeleteBehavior.Cascade);
                b.Navigation("Column");
                b.Navigation("DataTable");
                b.Navigation("Key");
            });

            // Deleting a Method cascades to its MethodParameters, and from each of those to its
            // ParameterValues in the next block.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.MethodParameter", b => {
                b.HasOne("GALMEZA.TestExecutive.DB.Method", "Method")
                                        .WithMany("Parameters")
                                        .HasForeignKey("MethodId")
                                        .OnDelete(DeleteBehavior.Cascade)
                                        .IsRequired();
                b.Navigation("Method");
            });

            modelBuilder.Entity("GALMEZA.TestExecutive.DB.ParameterValue", b => {
                // The Data link is optional and uses SetNull, so deleting a Data row clears DataId
                // on the ParameterValues that used it rather than removing them.
                b.HasOne("GALMEZA.TestExecutive.DB.Data", "Data")
                                        .WithMany("ParameterValues")
                                        .HasForeignKey("DataId")
                                        .OnDelete(DeleteBehavior.SetNull);
                // The MethodParameter link is required and cascades, so removing a parameter also
                // removes every step's value for it.
                b.HasOne("GALMEZA.TestExecutive.DB.MethodParameter", "MethodParameter")
                                        .WithMany("ParameterValues")
                                        .HasForeignKey("MethodParameterId")
                                        .OnDelete(DeleteBehavior.Cascade)
                                        .IsRequired();
                // The Step link uses NoAction, so under this model's constraint, deleting a Step
                // that still has ParameterValues is refused unless those values are removed first.
                b.HasOne("GALMEZA.TestExecutive.DB.Step", "Step")
                                        .WithMany("ParameterValues")
                                        .HasForeignKey("StepId")
                                        .OnDelete(DeleteBehavior.NoAction)
                                        .IsRequired();
                b.Navigation("Data");
                b.Navigation("MethodParameter");
                b.Navigation("Step");
            });

            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Step", b => {
                // The Method link is optional and uses NoAction, so under this model's constraint
                // a Method cannot be deleted while Steps still reference it.
                b.HasOne("GALMEZA.TestExecutive.DB.Method", "Method")
                                        .WithMany("Steps")
                                        .HasForeignKey("MethodId")
                                        .OnDelete(DeleteBehavior.NoAction);
                // The Script link is required and uses NoAction, so a Script with Steps cannot be
                // deleted until its Steps are removed or moved to another Script.
                b.HasOne("GALMEZA.TestExecutive.DB.Script", "Script")
                                        .WithMany("Steps")
                                        .HasForeignKey("ScriptId")
                                        .OnDelete(DeleteBehavior.NoAction)
                                        .IsRequired();
                // The State link reuses Script with its own navigation pair, State and StateSteps,
                // so EF keeps it apart from the Script and Steps pair. No OnDelete is given, so EF
                // Core's default for an optional relationship, ClientSetNull, applies: StateId is
                // nulled on tracked Steps only, and the database constraint gets no action.
                b.HasOne("GALMEZA.TestExecutive.DB.Script", "State")
                                        .WithMany("StateSteps")
                                        .HasForeignKey("StateId");
                // Parent and Children form the step tree. The link is optional with the default
                // delete behavior, so deleting a Step nulls StepIdParent on its tracked children,
                // while untracked children make the delete fail under this model's constraint.
                b.HasOne("GALMEZA.TestExecutive.DB.Step", "Parent")
                                        .WithMany("Children")
                                        .HasForeignKey("StepIdParent");
                b.Navigation("Method");
                b.Navigation("Parent");
                b.Navigation("Script");
                b.Navigation("State");
            });

            // Third pass: collection navigations on the principal side. Each name here must match
            // a WithMany above, such as DataValues for the Column to Data link.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Column", b => {
                b.Navigation("DataValues");
            });

            // ParameterValues comes from ParameterValue.Data (SetNull), and RowValues comes from
            // the Key self-relationship (Cascade).
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Data", b => {
                b.Navigation("ParameterValues");
                b.Navigation("RowValues");
            });

            // Columns and Data are the two collections that the cascades from a DataTable travel
            // through.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.DataTable", b => {
                b.Navigation("Columns");
                b.Navigation("Data");
            });

            // Parameters collects the cascading MethodParameter link, and Steps collects the
            // NoAction link from Step.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Method", b => {
                b.Navigation("Parameters");
                b.Navigation("Steps");
            });

            // Lists every step's value for this parameter; these are the rows removed when the
            // parameter is deleted.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.MethodParameter", b => {
                b.Navigation("ParameterValues");
            });

            // A Script exposes two collections: Steps for links through ScriptId and StateSteps
            // for links through StateId. One Step can appear in one Script's Steps and another
            // Script's StateSteps.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Script", b => {
                b.Navigation("StateSteps");
                b.Navigation("Steps");
            });

            // Children holds only the direct child steps; deeper descendants are reached by
            // following Children again on each child.
            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Step", b => {
                b.Navigation("Children");
                b.Navigation("ParameterValues");
            });
        }
    }
}
