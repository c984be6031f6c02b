using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.CommonModels.Parameter;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Services;
using static GALMEZA.TestExecutive.Tests.DatabaseFixture;
using DataTable = GALMEZA.TestExecutive.DB.DataTable;

namespace GALMEZA.TestExecutive.Tests;

/// <summary>
/// A saved method "Measure" (Channel = 1, Limit = 0, optional Trace), a table with the columns
/// Value and Unit and the rows Low (1, V) and High (42, mV), a state, and a test case whose Main
/// step has the children "Measure" (the method, in the state, its Limit tied to the row High) and
/// "Check" (the method).
/// </summary>
internal record Scenario(int MethodId, int TableId, int StateId, int TestCaseId, string TestCaseName)
{
    private record Cell(string ColumnName, string Value) : IDataTableCell;

    public static Scenario Save()
    {
        using var db = new TEDatabaseService();
        Method method = db.CreateMethod(Unique("Measure"));
        db.CreateMethodParameter(new ParameterBase { Name = "Channel", DataType = DataType.Signed, DefaultValue = "1" }, method);
        db.CreateMethodParameter(new ParameterBase { Name = "Limit", DataType = DataType.Signed, DefaultValue = "0", Position = 1 }, method);
        db.CreateMethodParameter(new ParameterBase { Name = "Trace", DataType = DataType.String, IsOptional = true, Position = 2 }, method);

        DataTable table = db.CreateDataTable(Unique("Limits"));
        db.CreateColumn("Value", DataType.Signed, table);
        db.CreateColumn("Unit", DataType.String, table);
        db.CreateNewRowData(table, "Low", [new Cell("Value", "1"), new Cell("Unit", "V")]);
        DtRowData high = db.CreateNewRowData(table, "High", [new Cell("Value", "42"), new Cell("Unit", "mV")]);

        Script state = db.CreateScript(Unique("Powered"), true);
        Script testCase = db.CreateScript(Unique("Board"), false);
        Step measure = db.CreateStep("Measure", testCase, state, testCase.GetRootStep(), method: method);
        measure.CreateParameterValues();
        measure.ParameterValues[1].SetDataRelation(high.GetKey());
        db.CreateStep("Check", testCase, parent: testCase.GetRootStep(), sibling: measure, method: method).CreateParameterValues();
        db.SaveChanges();

        return new Scenario(method.Id, table.Id, state.Id, testCase.Id, testCase.Name);
    }
}
