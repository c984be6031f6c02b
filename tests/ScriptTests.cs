/*
 * Tests for scripts in TEDatabaseService: creation with default steps and a model-parameter row,
 * listing, duplication, hard and soft deletion, the Simple, Edit and Run load modes, the detached
 * runnable load, and copying parameter values between steps. A script is a test case or a state,
 * chosen by the boolean passed to CreateScript and GetExistingScripts. Most tests start from
 * Scenario.Save, whose test case has the root Main with the children Measure then Check, both
 * using one method and Measure using the saved state. Stored results are reread through a fresh
 * context.
 */
using GALMEZA.CommonModels;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Models;
using GALMEZA.TestExecutive.DB.Services;
using Microsoft.EntityFrameworkCore;
using static GALMEZA.TestExecutive.Tests.DatabaseFixture;
using DataTable = GALMEZA.TestExecutive.DB.DataTable;

namespace GALMEZA.TestExecutive.Tests;

[Collection(DatabaseCollection.Name)]
public class ScriptTests
{
    [Fact]
    public void CreateScript_GivesDefaultStepsAModelParameterRowAndANameUniqueAmongItsKind()
    {
        string name = Unique("Script");
        using var db = new TEDatabaseService();
        Script testCase = db.CreateScript(name, false);
        db.SaveChanges();

        // Names are unique per kind: a second test case named name becomes name + " 1" with a
        // space, while a state may reuse the name.
        Script twin = db.CreateScript(name, false);
        Script state = db.CreateScript(name, true);
        Script bare = db.CreateScript(Unique("Bare"), false, addDefaultSteps: false, addToModelParameters: false);
        db.SaveChanges();

        Assert.Equal(($"{name} 1", name), (twin.Name, state.Name));
        // A test case gets only the root Main; a state also gets Enter and Leave under it at
        // positions 0 and 1.
        Assert.Equal(["Main"], testCase.Flatten().Select(s => s.Name));
        Assert.Equal(["Main", "Enter", "Leave"], state.Flatten().Select(s => s.Name));
        Assert.Equal([0, 1], state.GetRootStep().Children.Select(s => s.Position));
        // The model-parameter row is created under the script's final name, here the renamed one.
        Assert.NotNull(db.GetModelParametersScriptRow(twin.Name));
        Assert.Empty(bare.Steps);
        // With addDefaultSteps and addToModelParameters false, both the steps and the row are
        // skipped.
        Assert.Null(db.GetModelParametersScriptRow(bare.Name));
        Assert.Throws<ArgumentException>(() => db.CreateScript(" ", false));
    }

    [Fact]
    public void GetExistingScripts_ListScriptsOfOneKind()
    {
        Scenario scenario = Scenario.Save();
        using var db = new TEDatabaseService();

        // The flag picks the kind: false lists test cases, so the state is absent; the NoTracking
        // variant returns entities the context does not track.
        Assert.Contains(db.GetExistingScripts(false), s => s.Id == scenario.TestCaseId);
        Assert.DoesNotContain(db.GetExistingScripts(false), s => s.Id == scenario.StateId);
        Script state = db.GetExistingScriptsNoTracking(true).Single(s => s.Id == scenario.StateId);
        Assert.Equal(EntityState.Detached, db.Entry(state).State);
    }

    [Fact]
    public void DuplicateScript_CopiesTheStepTreeAndTheModelParameterRowUnderTheCopysName()
    {
        Scenario scenario = Scenario.Save();
        string taken = Unique("Taken");
        int copyId;
        using (var db = new TEDatabaseService())
        {
            DataTable modelTable = db.GetModelParameterTable();
            db.LoadColumnData(modelTable);
            // A String column Serial is added to the model-parameter table when missing; it is
            // saved with the other changes below.
            if (modelTable.GetColumn("Serial") == null)
            {
                db.CreateColumn("Serial", DataType.String, modelTable);
            }
            // A script already named taken makes DuplicateScript rename the copy to taken + " 1".
            db.CreateScript(taken, false);
            Script source = db.LoadScript(scenario.TestCaseId, ScriptLoadType.Edit);
            // Children[0] is Measure because Check was created as its sibling and comes after it.
            Step measure = source.GetRootStep().Children[0];
            (measure.MaxAttempts, measure.Timeout, measure.RunUntilPassed, measure.ExecChildrenCond) = (3, 500, true, ChildrenExecuteCondition.IfFailed);
            Serial(db, source.Name).Value = "SN-source";
            Serial(db, taken).Value = "SN-taken";
            db.SaveChanges();

            // The first argument is the wanted name for the copy; the source script comes second.
            Script copy = db.DuplicateScript(taken, source);
            db.SaveChanges();
            copyId = copy.Id;
            Assert.Equal($"{taken} 1", copy.Name);
        }

        using var reader = new TEDatabaseService();
        Script loaded = reader.LoadScript(copyId, ScriptLoadType.Edit);
        Assert.Equal(["Main", "Measure", "Check"], loaded.Flatten().Select(s => s.Name));
        Step copied = loaded.GetRootStep().Children[0];
        Assert.Equal((3, 500, true, ChildrenExecuteCondition.IfFailed, scenario.StateId, scenario.MethodId),
            (copied.MaxAttempts, copied.Timeout, copied.RunUntilPassed, copied.ExecChildrenCond, copied.StateId, copied.MethodId));
        Assert.Equal(3, copied.ParameterValues.Count);
        // Exactly one of the copied values stays tied to a table row, as Measure's Limit was.
        Assert.NotNull(copied.ParameterValues.Single(pv => pv.DataId != null));
        // The copy gets its own model-parameter row holding the source's Serial value, while the
        // row of the script named taken keeps its own value.
        Assert.Equal("SN-source", Serial(reader, loaded.Name).Value);
        Assert.Equal("SN-taken", Serial(reader, taken).Value);
    }

    private static Data Serial(TEDatabaseService db, string scriptName)
        => db.GetModelParametersScriptRow(scriptName).DataValues.Single(d => d.ColumnName == "Serial");

    [Fact]
    public void DeleteScript_HardOrSoft_UnlinksStepsOfADeletedStateAndDropsTheModelParameterRow()
    {
        Scenario scenario = Scenario.Save();
        Scenario other = Scenario.Save();
        string stateName;
        using (var db = new TEDatabaseService())
        {
            Script state = db.Scripts.Find(scenario.StateId);
            stateName = state.Name;
            // Hard-deleting the state removes it and its steps, and steps of other scripts that
            // used it lose their StateId.
            db.DeleteScript(state, softMode: false);
            // Soft-deleting keeps the script but still drops its model-parameter row, as the
            // assertions below show.
            db.DeleteScript(other.TestCaseId, softMode: true);
            db.SaveChanges();
        }

        using var reader = new TEDatabaseService();
        Assert.Null(reader.Scripts.Find(scenario.StateId));
        Assert.Empty(reader.Steps.Where(s => s.ScriptId == scenario.StateId));
        Assert.All(reader.Steps.Where(s => s.ScriptId == scenario.TestCaseId), s => Assert.Null(s.StateId));
        Assert.Null(reader.GetModelParametersScriptRow(stateName));
        Assert.NotNull(reader.Scripts.Find(other.TestCaseId));
        Assert.Null(reader.GetModelParametersScriptRow(other.TestCaseName));
        Assert.Throws<ArgumentNullException>(() => reader.DeleteScript(null, false));
    }

    [Fact]
    public async Task DeleteItem_DeletesScriptsTablesAndMethodsOnly()
    {
        Scenario scenario = Scenario.Save();
        using (var db = new TEDatabaseService())
        {
            Assert.True(await db.DeleteItem(db.Scripts.Find(scenario.TestCaseId)));
            Assert.True(await db.DeleteItem(db.DataTables.Find(scenario.TableId)));
            Assert.True(await db.DeleteItem(db.Methods.Find(scenario.MethodId)));
            // DeleteItem returns true for a script, a data table or a method, and false for
            // anything else, such as the Users set itself.
            Assert.False(await db.DeleteItem(db.Users));
            db.SaveChanges();
        }

        using var reader = new TEDatabaseService();
        Assert.Null(reader.Scripts.Find(scenario.TestCaseId));
        Assert.Null(reader.DataTables.Find(scenario.TableId));
        Assert.Null(reader.Methods.Find(scenario.MethodId));
        // Deleting the test case leaves the state its steps referred to.
        Assert.NotNull(reader.Scripts.Find(scenario.StateId));
    }

    [Fact]
    public void LoadScript_SimpleEditAndRun_BringWhatEachUseNeeds()
    {
        Scenario scenario = Scenario.Save();

        using (var db = new TEDatabaseService())
        {
            // Simple loads the script without its steps.
            Assert.Empty(db.LoadScript(scenario.TestCaseId, ScriptLoadType.Simple).Steps);
        }
        using (var db = new TEDatabaseService())
        {
            Script edit = db.LoadScript(scenario.TestCaseId, ScriptLoadType.Edit);
            Step measure = edit.GetRootStep().Children[0];
            Assert.Equal(["Measure", "Check"], edit.GetRootStep().Children.Select(s => s.Name));
            Assert.Equal((scenario.MethodId, scenario.StateId, 3), (measure.Method.Id, measure.State.Id, measure.ParameterValues.Count));
            // Edit loads steps with their method, state and values but not the steps of the
            // referenced state; an unknown id throws.
            Assert.Empty(measure.State.Steps);
            Assert.Throws<InvalidOperationException>(() => db.LoadScript(-5, ScriptLoadType.Edit));
        }
        using (var db = new TEDatabaseService())
        {
            Script run = db.LoadScript(scenario.TestCaseId, ScriptLoadType.Run);
            Script state = run.GetRootStep().Children[0].State;
            // Run also loads the referenced state's own step tree.
            Assert.Equal(["Main", "Enter", "Leave"], state.Flatten().Select(s => s.Name));
            Assert.Throws<InvalidOperationException>(() => db.LoadScript(-5, ScriptLoadType.Run));
        }
    }

    [Fact]
    public void LoadFreshRunnableScript_FollowsStatesOfStatesAndStopsAtACycle()
    {
        Scenario scenario = Scenario.Save();
        int secondStateId;
        using (var db = new TEDatabaseService())
        {
            Script first = db.LoadScript(scenario.StateId, ScriptLoadType.Edit);
            Script second = db.CreateScript(Unique("Second"), true);
            // The two states now refer to each other, a cycle from first to second and back,
            // reached from the test case's Measure step.
            db.CreateStep("Into second", first, second, first.GetRootStep());
            db.CreateStep("Back to first", second, first, second.GetRootStep());
            db.SaveChanges();
            secondStateId = second.Id;
        }

        Script fresh;
        using (var db = new TEDatabaseService())
        {
            fresh = db.LoadFreshRunnableScript(scenario.TestCaseId);
            // The load leaves nothing tracked in the context, so the returned graph does not
            // depend on it.
            Assert.Empty(db.ChangeTracker.Entries());
        }

        Script firstState = fresh.GetRootStep().Children[0].State;
        Script secondState = firstState.Flatten().Single(s => s.Name == "Into second").State;
        Assert.Equal(secondStateId, secondState.Id);
        // The cycle is closed with the instance already loaded for the first state rather than a
        // new load of it, which is how the load ends at a cycle.
        Assert.Same(firstState, secondState.Flatten().Single(s => s.Name == "Back to first").State);
    }

    [Fact]
    public void LoadAllScriptCurrentData_BringsStepsStatesValuesAndTheirTables()
    {
        Scenario scenario = Scenario.Save();
        using var db = new TEDatabaseService();
        Script script = db.Scripts.Find(scenario.TestCaseId);

        db.LoadAllScriptCurrentData(script);

        Step measure = script.Steps.Single(s => s.Name == "Measure");
        ParameterValue tied = measure.ParameterValues.Single(pv => pv.Data != null);
        // The table of the tied Limit value comes with its columns, 3 entries for the two Scenario
        // added by name, and the High row's cells read 42 and mV.
        Assert.Equal(3, tied.Data.DataTable.Columns.Count);
        Assert.Equal(["42", "mV"], tied.Data.RowValues.Select(d => d.Value));
        // The state comes with its 3 steps (Main, Enter, Leave) and the method with its 3
        // parameters.
        Assert.Equal(3, measure.State.Steps.Count);
        Assert.Equal(3, measure.Method.Parameters.Count);
    }

    [Fact]
    public void LoadScriptStepsAndParameterValues_LoadStepsWithOrWithoutValues()
    {
        Scenario scenario = Scenario.Save();
        using (var db = new TEDatabaseService())
        {
            Script script = db.Scripts.Find(scenario.TestCaseId);
            db.LoadScriptSteps(script);
            // Three steps, Main, Measure and Check; without includeSPV their values stay unloaded.
            Assert.Equal(3, script.Steps.Count);
            Assert.All(script.Steps, s => Assert.Empty(s.ParameterValues));

            db.LoadParameterValues(script);
            // Measure and Check hold three values each, 6 in all, and Main holds none.
            Assert.Equal(6, script.Steps.Sum(s => s.ParameterValues.Count));
        }

        using (var db = new TEDatabaseService())
        {
            Script script = db.Scripts.Find(scenario.TestCaseId);
            db.LoadScriptSteps(script, includeSPV: true);
            Assert.Equal(6, script.Steps.Sum(s => s.ParameterValues.Count));
            Assert.Throws<ArgumentNullException>(() => db.LoadParameterValues(null));
        }
    }

    [Fact]
    public void ParameterValueCopy_ReplacesTheStepsValuesWithCopies()
    {
        Scenario scenario = Scenario.Save();
        using (var db = new TEDatabaseService())
        {
            Script script = db.LoadScript(scenario.TestCaseId, ScriptLoadType.Edit);
            Step measure = script.GetRootStep().Children[0], check = script.GetRootStep().Children[1];
            // Check's own values are removed and saved first, so the copies are the only values it
            // holds.
            check.ParameterValues.ToList().ForEach(pv => db.ParameterValues.Remove(pv));
            db.SaveChanges();

            // With loadRelatedEntities true, each copy belongs to check and has its
            // MethodParameter and Data navigations filled.
            db.ParameterValueCopy(check, measure.ParameterValues, loadRelatedEntities: true);

            Assert.All(check.ParameterValues, pv => Assert.Same(check, pv.Step));
            Assert.All(check.ParameterValues, pv => Assert.NotNull(pv.MethodParameter));
            Assert.Single(check.ParameterValues, pv => pv.Data != null);
            db.SaveChanges();
        }

        using var reader = new TEDatabaseService();
        Script reloaded = reader.LoadScript(scenario.TestCaseId, ScriptLoadType.Edit);
        // After reloading, both steps hold the same parameter, value and data row in the same
        // order.
        Assert.Equal(reloaded.GetRootStep().Children[0].ParameterValues.Select(pv => (pv.MethodParameterId, pv.Value, pv.DataId)),
            reloaded.GetRootStep().Children[1].ParameterValues.Select(pv => (pv.MethodParameterId, pv.Value, pv.DataId)));
    }
}
