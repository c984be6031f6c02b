// Uses the library as an application would: migrates the database named in appsettings.json,
// builds a small test case, loads it for running, records two attempts and manages a user.
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Parameter;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Models;
using GALMEZA.TestExecutive.DB.Services;
using StepFailType = GALMEZA.TestExecutive.Models.StepFailType;
using StepResult = GALMEZA.TestExecutive.DB.Models.StepResult;

// Migrations run before any context opens, so the tables that later contexts read and write have
// the shape the entities map.
TEDatabaseService.ApplyPendingMigrations();
Console.WriteLine($"Database migrated, {TEDatabaseService.GetPendingMigrationsCount()} migrations pending.");

// Only this id crosses from the context that builds the test case to the one that loads it; the
// first context's entities are not reused.
int testCaseId;
using (var db = new TEDatabaseService())
{
    Method method = db.CreateMethod("Measure voltage");
    db.CreateMethodParameter(new ParameterBase { Name = "Channel", DataType = DataType.Signed, DefaultValue = "1" }, method);
    // Position 1 places Limit after Channel, which keeps the default position 0.
    db.CreateMethodParameter(new ParameterBase { Name = "Limit", DataType = DataType.Double, DefaultValue = "0", Position = 1 }, method);

    DataTable limits = db.CreateDataTable("Rail limits");
    db.CreateColumn("Value", DataType.Double, limits);
    DtRowData rail3V3 = db.CreateNewRowData(limits, "3V3");
    // The new row already holds a cell for each column, found here by column name; Single throws
    // unless exactly one cell is named Value.
    rail3V3.DataValues.Single(d => d.ColumnName == "Value").Value = "3.3";
    db.CreateNewRowData(limits, "1V8").DataValues.Single(d => d.ColumnName == "Value").Value = "1.8";

    // The state script is passed to each step alongside the test case that owns it.
    Script state = db.CreateScript("Board powered", isState: true);
    Script testCase = db.CreateScript("Power board test", isState: false);
    Step check3V3 = db.CreateStep("Check 3V3 rail", testCase, state, testCase.GetRootStep(), method: method);
    check3V3.CreateParameterValues();
    // The second parameter value is tied to the 3V3 row's key, so it reports a data source instead
    // of only its default.
    check3V3.ParameterValues[1].SetDataRelation(rail3V3.GetKey());
    db.CreateStep("Check core rail", testCase, state, testCase.GetRootStep(), check3V3, method).CreateParameterValues();
    db.SaveChanges();

    // Read after SaveChanges, so it holds the key that the save assigned.
    testCaseId = testCase.Id;
    Console.WriteLine($"Saved test case '{testCase.Name}' in state '{state.Name}', method '{method.Name}', table '{limits.Name}'.");
}

using (var db = new TEDatabaseService())
{
    Script testCase = db.LoadScript(testCaseId, ScriptLoadType.Run);
    // Copied into a list so that steps[0] and steps[1] below address the root's children in their
    // stored order.
    List<Step> steps = [.. testCase.GetRootStep().Children];
    foreach (Step step in steps)
    {
        // A value bound to a data source also prints its row and table.
        IEnumerable<string> parameters = step.GenerateStepParameters().Select(p =>
            p.HasDataSource ? $"{p.Name} = {p.Value} (row {p.DataSourceRow} of {p.DataSourceTable})" : $"{p.Name} = {p.Value}");
        Console.WriteLine($"{step.Name}: {string.Join(", ", parameters)}");
    }

    var passed = RetryableStepResult.CreatePassedAttempt(steps[0], StepResultTimer.StartNew(), "3.29 V");
    // Each attempt gets its own freshly started timer; the failed one records MethodExecution as
    // its fail type.
    var failed = RetryableStepResult.CreateFailedAttempt(steps[1], StepResultTimer.StartNew(), StepFailType.MethodExecution, "0 V, rail off");
    Console.WriteLine(new StepResult(passed));
    Console.WriteLine(new StepResult(failed));

    db.GetUsers();
    TEUser user = db.CreateUser("operator", "change-me", WorkerUserLevel.Operator);
    // Saved before the users are listed again.
    db.SaveChanges();
    Console.WriteLine($"Created user '{user.Name}'. Users: {string.Join(", ", db.GetUsers().Select(u => $"{u.Name} ({u.AccessLevel})"))}");
}
