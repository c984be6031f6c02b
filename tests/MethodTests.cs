/*
 * Tests for storing methods and their parameters through TEDatabaseService against the shared test
 * database: creation with clashing names, loading with or without parameters and steps, and
 * deleting single parameters or whole methods. A test writes with one context and, where it checks
 * what was stored, reads back through a second new context, so the assertions see the database
 * rather than objects the writer still tracks. Scenario.Save supplies a method with three
 * parameters that two steps use.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Parameter;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Services;
using Microsoft.EntityFrameworkCore;
using static GALMEZA.TestExecutive.Tests.DatabaseFixture;

namespace GALMEZA.TestExecutive.Tests;

[Collection(DatabaseCollection.Name)]
public class MethodTests
{
    [Fact]
    public void CreateMethodAndParameters_KeepNamesUniqueAndCarryTheParameterOver()
    {
        string name = Unique("Method");
        int methodId;
        using (var db = new TEDatabaseService())
        {
            Method method = db.CreateMethod(name);
            // A second method with the same name is renamed with a bare number, name + "1" with no
            // space, while the first keeps its name.
            Method twin = db.CreateMethod(name);
            var parameter = new ParameterBase
            {
                Name = "Port", DataType = DataType.Hex, DefaultValue = "0A", MinValue = "00", MaxValue = "FF",
                IsOptional = true, Position = 1, Parity = ParityType.Even, EnumSource = "Ports"
            };
            db.CreateMethodParameter(parameter, method);
            db.SaveChanges();
            // The overload taking an id runs after the first SaveChanges because method.Id only
            // holds the stored key once saved; this second "Port" clashes with the first.
            db.CreateMethodParameter(new ParameterBase { Name = "Port", DataType = DataType.Bool }, method.Id);
            db.SaveChanges();
            Assert.Equal($"{name}1", twin.Name);
            methodId = method.Id;
        }

        using var reader = new TEDatabaseService();
        Method loaded = reader.LoadMethod(methodId);
        MethodParameter port = loaded.Parameters[1];
        // The later "Port" comes back first and renamed "Port 1", while the first keeps its name;
        // port, at index 1, must still carry every field set above.
        Assert.Equal(["Port 1", "Port"], loaded.Parameters.Select(p => p.Name));
        Assert.Equal((DataType.Hex, "0A", "00", "FF", true, 1, ParityType.Even, "Ports"),
            (port.DataType, port.DefaultValue, port.MinValue, port.MaxValue, port.IsOptional, port.Position, port.Parity, port.EnumSource));
        Assert.Throws<ArgumentNullException>(() => reader.CreateMethodParameter(null, loaded));
        Assert.Throws<ArgumentException>(() => reader.CreateMethod(""));
    }

    [Fact]
    public void LoadMethodParametersStepsAndExistingMethods_ReadWhatIsStored()
    {
        Scenario scenario = Scenario.Save();
        using var db = new TEDatabaseService();
        // With loadParameters false the collection stays empty until LoadMethodParameters fills
        // it.
        Method method = db.LoadMethod(scenario.MethodId, loadParameters: false);
        Assert.Empty(method.Parameters);

        db.LoadMethodParameters(method);
        db.LoadMethodSteps(method);

        Assert.Equal(3, method.Parameters.Count);
        Assert.Equal(["Check", "Measure"], method.Steps.Select(s => s.Name).Order());
        // GetExistingMethods brings each method's parameters along; the NoTracking variant does
        // the same but leaves the entity Detached.
        Assert.Equal(3, db.GetExistingMethods().Single(m => m.Id == scenario.MethodId).Parameters.Count);
        Method untracked = db.GetExistingMethodsNoTracking().Single(m => m.Id == scenario.MethodId);
        Assert.Equal(3, untracked.Parameters.Count);
        Assert.Equal(EntityState.Detached, db.Entry(untracked).State);
    }

    [Fact]
    public void DeleteMethodParameter_UnsavedLeavesTheMethodSavedGoesWithItsValues()
    {
        Scenario scenario = Scenario.Save();
        using (var db = new TEDatabaseService())
        {
            Method method = db.LoadMethod(scenario.MethodId);
            // A parameter created but never saved can be deleted; it is simply dropped from the
            // method's collection.
            MethodParameter unsaved = db.CreateMethodParameter(new ParameterBase { Name = "Extra" }, method);
            db.DeleteMethodParameter(unsaved);
            Assert.DoesNotContain(unsaved, method.Parameters);

            db.DeleteMethodParameter(method.Parameters.Single(p => p.Name == "Limit").Id);
            db.SaveChanges();
        }

        using var reader = new TEDatabaseService();
        Assert.Equal(["Channel", "Trace"], reader.LoadMethod(scenario.MethodId).Parameters.Select(p => p.Name));
        // Measure and Check held three values each, 6 in all; deleting Limit takes one value from
        // each step, leaving 4.
        Assert.Equal(4, reader.ParameterValues.Count(pv => pv.MethodParameter.MethodId == scenario.MethodId));
        Assert.Throws<ArgumentNullException>(() => reader.DeleteMethodParameter(null));
    }

    [Fact]
    public void DeleteMethod_StepsStayUnlinked()
    {
        Scenario scenario = Scenario.Save();
        using (var db = new TEDatabaseService())
        {
            db.DeleteMethod(scenario.MethodId);
            db.SaveChanges();
        }

        using var reader = new TEDatabaseService();
        Assert.Null(reader.Methods.Find(scenario.MethodId));
        // The test case keeps its 3 steps (Main, Measure, Check): deleting the method clears their
        // MethodId and removes their parameter values instead of deleting the steps.
        List<Step> steps = reader.Steps.Include(s => s.ParameterValues).Where(s => s.ScriptId == scenario.TestCaseId).ToList();
        Assert.Equal(3, steps.Count);
        Assert.All(steps, s => Assert.Null(s.MethodId));
        Assert.All(steps, s => Assert.Empty(s.ParameterValues));
    }
}
