/*
 * Exercises the step tree through TEDatabaseService by opening short-lived service instances that
 * create or load a script, edit its steps and save, then checking the stored result from a fresh
 * instance. Scenario.Save supplies an existing test case, method, state and data table for the
 * tests that need data already in place. The other tests build their own methods, tables and
 * scripts inline, with names from Unique. Several tests depend on the load type: Run and Edit
 * loads differ in whether tied data rows are available when parameters are generated.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Parameter;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Models;
using GALMEZA.TestExecutive.DB.Services;
using static GALMEZA.TestExecutive.Tests.DatabaseFixture;

namespace GALMEZA.TestExecutive.Tests;

/// <summary>
/// Shares an xUnit collection with the other database tests, so xUnit does not run them in parallel
/// with these.
/// </summary>
[Collection(DatabaseCollection.Name)]
public class StepTests
{
    /// <summary>
    /// Sorts by Position rather than by collection order, so assertions check the stored sibling
    /// order even when Children comes back in a different order after a reload.
    /// </summary>
    private static string[] Names(Step parent) => parent.Children.OrderBy(s => s.Position).Select(s => s.Name).ToArray();

    [Fact]
    public void CreateStepAndDeleteStep_KeepSiblingPositionsInOrder()
    {
        int scriptId;
        using (var db = new TEDatabaseService())
        {
            Script script = db.CreateScript(Unique("Steps"), false);
            Step main = script.GetRootStep();
            Step a = db.CreateStep("A", script, parent: main);
            db.CreateStep("B", script, parent: main);
            // Passing sibling places C directly after A and ahead of B, as the reloaded order
            // below confirms.
            db.CreateStep("C", script, parent: main, sibling: a);
            // insertAt 0 puts the new step first and shifts the others down one. Because a sibling
            // is already named A, the new step is renamed to A 1.
            Step first = db.CreateStep("A", script, parent: main, insertAt: 0);
            db.CreateStep("A child", script, parent: a);
            db.SaveChanges();

            Assert.Equal((0, "A 1"), (main.Position, first.Name));
            // Right after the inserts the positions are contiguous from zero, in Children order,
            // before any reload.
            Assert.Equal([0, 1, 2, 3], main.Children.Select(s => s.Position));
            scriptId = script.Id;
        }

        using (var db = new TEDatabaseService())
        {
            Step main = db.LoadScript(scriptId, ScriptLoadType.Edit).GetRootStep();
            // Expected order traced: A at 0, B at 1, C inserted after A pushes B to 2, then A 1 at
            // 0 shifts them to A 1, A, C, B.
            Assert.Equal(["A 1", "A", "C", "B"], Names(main));
            // Delete by id and by entity are both covered. Deleting A also removes A child, so
            // only the root, A 1 and B remain.
            db.DeleteStep(main.Children.Single(s => s.Name == "A").Id);
            db.DeleteStep(main.Children.Single(s => s.Name == "C"));
            db.SaveChanges();
            Assert.Throws<ArgumentNullException>(() => db.DeleteStep(null));
        }

        using var reader = new TEDatabaseService();
        Script reloaded = reader.LoadScript(scriptId, ScriptLoadType.Edit);
        Assert.Equal(["A 1", "B"], Names(reloaded.GetRootStep()));
        // After the deletions the remaining positions are renumbered to 0 and 1. Order() keeps the
        // check independent of load order.
        Assert.Equal([0, 1], reloaded.GetRootStep().Children.Select(s => s.Position).Order());
        Assert.Equal(3, reloaded.Steps.Count);
    }

    [Fact]
    public void RecursiveStepCopy_CopiesATreeFromAnotherContextWithSettingsAndValues()
    {
        Scenario scenario = Scenario.Save();
        Script source;
        // The source is loaded in another context that is disposed before copying, so its entities
        // do not belong to db.
        using (var other = new TEDatabaseService())
        {
            source = other.LoadScript(scenario.TestCaseId, ScriptLoadType.Edit);
        }

        int targetId;
        using (var db = new TEDatabaseService())
        {
            Script target = db.CreateScript(Unique("Target"), false);
            // betweenContexts is true because the source tree comes from the disposed context. The
            // copy, named Main like its source root, goes under the target's own root.
            Step copy = db.RecursiveStepCopy(target, target.GetRootStep(), [source.GetRootStep()], betweenContexts: true);
            db.SaveChanges();
            Assert.Equal("Main", copy.Name);
            targetId = target.Id;
        }

        using var reader = new TEDatabaseService();
        Script copied = reader.LoadScript(targetId, ScriptLoadType.Edit);
        Step measure = copied.Flatten().Single(s => s.Name == "Measure");
        // Depth-first order: the target root Main, the copied Main, then its Measure and Check
        // children.
        Assert.Equal(["Main", "Main", "Measure", "Check"], copied.Flatten().Select(s => s.Name));
        // The copy keeps the state and method ids and all three parameter values.
        Assert.Equal((scenario.StateId, scenario.MethodId, 3), (measure.StateId, measure.MethodId, measure.ParameterValues.Count));
        // Exactly one copied value still points at a data row.
        Assert.Single(measure.ParameterValues, pv => pv.DataId != null);
    }

    [Fact]
    public void StepTree_NavigatesMovesAndPassesFlagsToItsParents()
    {
        using var db = new TEDatabaseService();
        Script script = db.CreateScript(Unique("Tree"), false);
        Step main = script.GetRootStep();
        Step group = db.CreateStep("Group", script, parent: main, isExpanded: false);
        Step second = db.CreateStep("Second", script, parent: main, isExpanded: false);
        Step leaf = db.CreateStep("Leaf", script, parent: group, isExpanded: false);
        Step other = db.CreateStep("Other", script, parent: group, isExpanded: false);

        // Flatten lists steps depth first, each parent before its children.
        Assert.Equal(["Main", "Group", "Leaf", "Other", "Second"], script.Flatten().Select(s => s.Name));
        // The path runs from the root down to the step itself, inclusive.
        Assert.Equal([main, group, other], other.GetStepNodePath());
        Assert.Equal(1, other.GlobalPos());

        // Setting IsHit on a leaf marks every ancestor as executing children.
        leaf.IsHit = true;
        Assert.True(group.IsExecutingChildren && main.IsExecutingChildren);
        // Expanding a step also expands every ancestor.
        leaf.IsExpanded = true;
        Assert.True(group.IsExpanded && main.IsExpanded);
        // CollapseParent collapses only the direct parent, leaving main expanded.
        other.CollapseParent();
        Assert.False(group.IsExpanded);
        Assert.True(main.IsExpanded);
        other.ExpandParent();
        Assert.True(group.IsExpanded);
        leaf.IsSelected = true;
        // Collapsing from the leaf with main as the common parent also clears the leaf's own
        // selection and expansion.
        leaf.CollapseUntilCommonParent(leaf, main.Id);
        Assert.False(leaf.IsSelected || leaf.IsExpanded);

        // From Leaf the closest selection is its sibling Other, which is selected by default. With
        // select false, only the lookup happens, and Other stays selected from the previous call.
        Assert.Same(other, leaf.GetClosestSelection());
        Assert.Same(leaf, other.GetClosestSelection(select: false));
        Assert.True(other.IsSelected);
        // The root has no sibling or parent to fall back to, so the result is null.
        Assert.Null(main.GetClosestSelection());

        // Moving up swaps positions with the previous sibling and returns true. At position 0 it
        // returns false instead.
        Assert.True(other.Move(moveUp: true));
        Assert.Equal(["Other", "Leaf"], Names(group));
        Assert.Equal((0, 1), (other.Position, leaf.Position));
        Assert.False(other.Move(moveUp: true));
        Assert.True(second.Move(moveUp: true));
        Assert.Equal(["Second", "Group"], Names(main));
        // The root has no siblings, so moving it throws rather than returning false.
        Assert.Throws<InvalidOperationException>(() => main.Move(true));
    }

    [Fact]
    public void ChangeMethodStateAndDataRelation_UpdateTheStepAndItsValues()
    {
        Scenario scenario = Scenario.Save();
        using var db = new TEDatabaseService();
        Method method = db.LoadMethod(scenario.MethodId);
        Script state = db.Scripts.Find(scenario.StateId);
        Data low = TEDatabaseService.GetKeyData(db.LoadTable(scenario.TableId), "Low");
        Script script = db.CreateScript(Unique("Change"), false);
        Step step = db.CreateStep("Step", script, parent: script.GetRootStep());

        step.ChangeMethod(method);
        step.ParameterValues[0].Value = "7";
        // Applying the same method again keeps the user-edited value 7, as the assertion below
        // checks.
        step.ChangeMethod(method);
        step.ChangeState(state);
        ParameterValue limit = step.ParameterValues[1];
        // Tying the value to a row clears its literal Value to an empty string.
        limit.SetDataRelation(low);
        db.SaveChanges();

        Assert.Equal((method.Id, state.Id, "7"), (step.MethodId, step.StateId, step.ParameterValues[0].Value));
        // With method and state set, the step holds three values, and only the third is hidden
        // from the user.
        Assert.Equal([true, true, false], step.ParameterValues.Select(pv => pv.IsUserVisible));
        Assert.Equal((low.Id, ""), (limit.DataId, limit.Value));
        // Erasing the relation restores the literal value 0 and clears DataId.
        limit.EraseDataRelation();
        Assert.Equal((null, "0"), (limit.DataId, limit.Value));
        // Setting method and state to null removes every parameter value.
        step.ChangeMethod(null);
        step.ChangeState(null);
        Assert.Equal((null, null, 0), (step.MethodId, step.StateId, step.ParameterValues.Count));
        Assert.Throws<ArgumentNullException>(() => limit.SetDataRelation(null));
    }

    [Fact]
    public void EraseDataRelation_BeforeSaving_LeavesTheValueUntied()
    {
        int scriptId;
        using (var db = new TEDatabaseService())
        {
            Method method = db.CreateMethod(Unique("Erase"));
            db.CreateMethodParameter(new ParameterBase { Name = "Limit", DataType = DataType.Signed, DefaultValue = "0" }, method);
            DataTable table = db.CreateDataTable(Unique("Erase"));
            Script script = db.CreateScript(Unique("Erase"), false);
            Step step = db.CreateStep("Step", script, parent: script.GetRootStep(), method: method);
            step.CreateParameterValues();
            // The row is created and tied before any save, then untied in the same context, so no
            // relation is stored.
            step.ParameterValues[0].SetDataRelation(db.CreateNewRowData(table, "Low", []).GetKey());
            step.ParameterValues[0].EraseDataRelation();
            db.SaveChanges();
            scriptId = script.Id;
        }
        using var reloaded = new TEDatabaseService();
        // A Run load is used because generating parameters needs the data to be available.
        Script run = reloaded.LoadScript(scriptId, ScriptLoadType.Run);

        var parameter = Assert.Single(run.GetRootStep().Children[0].GenerateStepParameters());

        // The value falls back to the default 0 and reports no data source.
        Assert.Equal(("0", false), (parameter.Value, parameter.HasDataSource));
    }

    [Fact]
    public void GenerateStepParameters_OnARunnableScript_GivesVisibleValuesInOrderAndTheTiedRowsCells()
    {
        Scenario scenario = Scenario.Save();
        using var db = new TEDatabaseService();
        Script script = db.LoadScript(scenario.TestCaseId, ScriptLoadType.Run);

        var measure = script.GetRootStep().Children[0].GenerateStepParameters().ToList();
        var check = script.GetRootStep().Children[1].GenerateStepParameters().ToList();

        // Only user-visible values appear, in parameter order. Limit takes 42 from the tied High
        // row.
        Assert.Equal([("Channel", "1"), ("Limit", "42")], measure.Select(p => (p.Name, p.Value)));
        Assert.False(measure[0].HasDataSource);
        Assert.Equal(("High", "mV", 42), (measure[1].DataSourceRow, measure[1].GetDataValue("Unit"), measure[1].GetDataValue<int>("Value")));
        // Only the table name's prefix is checked.
        Assert.StartsWith("Limits", measure[1].DataSourceTable);
        // The second step's Limit has no tie, so it keeps its literal 0.
        Assert.Equal([("Channel", "1"), ("Limit", "0")], check.Select(p => (p.Name, p.Value)));
    }

    [Fact]
    public void GenerateStepParameters_TiedRowNotLoaded_Throws()
    {
        Scenario scenario = Scenario.Save();
        using var db = new TEDatabaseService();
        // An Edit load with only the method loaded leaves the tied data row out of the context.
        db.LoadMethod(scenario.MethodId);
        Script script = db.LoadScript(scenario.TestCaseId, ScriptLoadType.Edit);

        // Generation fails on the missing row, and the ArgumentException arrives wrapped in an
        // AggregateException.
        var error = Assert.Throws<AggregateException>(() => script.GetRootStep().Children[0].GenerateStepParameters());
        Assert.IsType<ArgumentException>(error.InnerException);
    }

    [Fact]
    public void GenerateStepParameters_DataSourceParameterWithoutRow_KeepsItsValue()
    {
        using var db = new TEDatabaseService();
        Method method = db.CreateMethod(Unique("Source"));
        // A DataSource parameter with no row tied keeps its default "-" rather than failing.
        db.CreateMethodParameter(new ParameterBase { Name = "Source", DataType = DataType.DataSource, DefaultValue = "-" }, method);
        Script script = db.CreateScript(Unique("Source"), false);
        Step step = db.CreateStep("Step", script, parent: script.GetRootStep(), method: method);
        step.CreateParameterValues();

        var parameter = Assert.Single(step.GenerateStepParameters());

        Assert.Equal(("-", DataType.DataSource, false), (parameter.Value, parameter.DataType, parameter.HasDataSource));
    }
}
