using System;
using GALMEZA.TestExecutive.DB;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using MySql.EntityFrameworkCore.Metadata;

namespace GALMEZA.TestExecutive.DB.Migrations
{
    [DbContext(typeof(TestExecDbContext))]
    [Migration("20220401012458_AdaptingStepTable")]
    partial class AdaptingStepTable
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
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

                    b.Property<bool>("IsKey")
                        .HasColumnType("tinyint(1)")
                        .HasColumnName("is_key");

                    b.Property<string>("Name")
                        .IsRequired()
                        .IsUnicode(false)
                        .HasMaxLength(300)
                        .HasColumnType("varchar(300)");

                    b.Property<int>("Position")
                        .HasColumnType("int");

                    b.HasKey("Id");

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

                    b.Property<int?>("KeyId")
                        .HasColumnType("int")
                        .HasColumnName("key_id");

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
                        .HasColumnName("Is_model_parameter");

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

                    b.HasKey("StepId", "MethodParameterId");

                    b.HasIndex("DataId");

                    b.HasIndex("MethodParameterId");

                    b.ToTable("parameter_value");
                });

            modelBuilder.Entity("GALMEZA.TestExecutive.DB.Script", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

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

                    b.HasOne("GALMEZA.TestExecutive.DB.Script", "State")
                        .WithMany("StateSteps")
                        .HasForeignKey("StateId")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("GALMEZA.TestExecutive.DB.Step", "Parent")
                        .WithMany("Children")
                        .HasForeignKey("StepIdParent")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.Navigation("Method");

                    b.Navigation("Parent");

                    b.Navigation("Script");

                    b.Navigation("State");
                });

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
#pragma warning restore 612, 618
        }
    }
}
