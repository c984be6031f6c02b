/*
 * Tests for step results and step parameters as plain objects, with no database context, in two
 * parallel model sets, the database models and the runner models, plus the core StepParameter. A
 * result is built per attempt from a step and a timer, merged with later attempts by
 * UpdateResultWithNewAttempt, and can have its last attempt overridden as failed because of
 * children and then undone. Each test checks attempt counts, timeout and attempt-limit flags,
 * rounding and report text against fixed timer values.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Tests;
using GALMEZA.TestExecutive.DB;
using DbModels = GALMEZA.TestExecutive.DB.Models;
using RunModels = GALMEZA.TestExecutive.Models;
using StepFailType = GALMEZA.TestExecutive.Models.StepFailType;

namespace GALMEZA.TestExecutive.Tests;

/// <summary>
/// The results, timers and step parameters that a run of a script fills in, as a runner uses them.
/// A stopped timer with removed time given back holds a fixed run time.
/// </summary>
public class StepResultTests
{
    /// <summary>
    /// The defaults give a step that is not retried: one attempt, no timeout, RunUntilPassed off.
    /// </summary>
    private static Step NewStep(string name = "Measure", bool runUntilPassed = false, int maxAttempts = 1, int timeout = 0)
        => new(name, 1, null, 0, newStepIdx: 7) { RunUntilPassed = runUntilPassed, MaxAttempts = maxAttempts, Timeout = timeout };

    /// <summary>
    /// Decreasing by a negative amount adds it, so TimerAt(2500) reports 2500 ms of run time.
    /// </summary>
    private static RunModels.StepResultTimer TimerAt(double millis)
    {
        var timer = RunModels.StepResultTimer.CreateStoppedTimer();
        timer.DecreaseTotalTimeRun(-millis);
        return timer;
    }

    [Fact]
    public void RetryableStepResult_CountsAttemptsThroughOverridesAndUndos()
    {
        // Two attempts allowed and a 100 ms timeout; the timer gives the first, failed attempt 150
        // ms.
        Step step = NewStep(runUntilPassed: true, maxAttempts: 2, timeout: 100);
        var timer = DbModels.StepResultTimer.CreateStoppedTimer();
        timer.DecreaseTotalTimeRun(-150);
        var result = DbModels.RetryableStepResult.CreateFailedAttempt(step, timer, StepFailType.MethodExecution, "first");
        // After one failure neither limit counts as reached, and step.Passed is already false, so
        // creating the result also sets the step.
        Assert.Equal((1, 1, false, false), (result.Attempts, result.FailedAttempts, result.Passed, step.Passed));
        Assert.Equal((false, false), (result.IsTimeoutReachedOnFail, result.AreMaxAttemptsReachedOnFail));

        // A passing second attempt raises Attempts to 2, keeps the one failure and replaces
        // Details.
        result.UpdateResultWithNewAttempt(DbModels.RetryableStepResult.CreatePassedAttempt(step, DbModels.StepResultTimer.CreateStoppedTimer(), "second"));
        Assert.Equal((2, 1, true, "second"), (result.Attempts, result.FailedAttempts, result.Passed, result.Details));

        // Overriding turns the passed attempt into a failure: 2 failures, 150 ms since the last
        // failed attempt, which exceeds 100 ms, and 2 of 2 attempts used, so both flags read true.
        result.OverrideLastAttemptResultDueToChildren(false, StepFailType.ChildrenInherited);
        Assert.Equal((2, false, StepFailType.ChildrenInherited, 150.0), (result.FailedAttempts, result.Passed, result.FailType, result.TimeSinceLastFailedAttemptInMillis));
        Assert.Equal((true, true), (result.IsTimeoutReachedOnFail, result.AreMaxAttemptsReachedOnFail));

        // The first undo restores 1 failure, the pass and a null FailType and sets the time since
        // the last failure to 0; the second, with no override pending, changes nothing.
        result.UndoLastAttemptResultOverrideDueToChildren();
        result.UndoLastAttemptResultOverrideDueToChildren();
        Assert.Equal((1, true, null, 0.0), (result.FailedAttempts, result.Passed, result.FailType, result.TimeSinceLastFailedAttemptInMillis));
        Assert.True(step.Passed);
        // For a step that is not retried the timeout flag is null rather than false.
        Assert.Null(DbModels.RetryableStepResult.CreatePassedAttempt(NewStep(), timer).IsTimeoutReachedOnFail);
    }

    /// <summary>
    /// Passes an existing result to the base constructor that takes one, so the test can copy a
    /// database result.
    /// </summary>
    private class CopiedRetryableResult(DbModels.RetryableStepResult basedOn) : DbModels.RetryableStepResult(basedOn);

    [Fact]
    public void ResultsCopiedWithAPendingOverride_UndoToTheirLastFailedTime()
    {
        Step step = NewStep(runUntilPassed: true, maxAttempts: 5, timeout: 2000);
        var dbTimer = DbModels.StepResultTimer.CreateStoppedTimer();
        // Both timers hold 2500 ms in total with the last failed attempt at 100 ms, against a 2000
        // ms timeout.
        dbTimer.DecreaseTotalTimeRun(-2500);
        dbTimer.SetLastFailedAttemptTime(100);
        var runTimer = TimerAt(2500);
        runTimer.SetLastFailedAttemptTime(100);
        var dbResult = DbModels.RetryableStepResult.CreatePassedAttempt(step, dbTimer);
        var runResult = RunModels.UnorderedStepResult.CreatePassedAttempt(step, runTimer);
        // The pending override travels with each copy; undoing on the copy returns to the 100 ms
        // recorded before, so the 2000 ms timeout reads as not reached.
        dbResult.OverrideLastAttemptResultDueToChildren(false, StepFailType.ChildrenInherited);
        runResult.OverrideLastAttemptResultDueToChildren(false, StepFailType.ChildrenInherited);

        var dbCopy = new CopiedRetryableResult(dbResult);
        var runCopy = new RunModels.StepResult(runResult, 5);
        dbCopy.UndoLastAttemptResultOverrideDueToChildren();
        runCopy.UndoLastAttemptResultOverrideDueToChildren();

        Assert.Equal((100.0, false), (dbCopy.TimeSinceLastFailedAttemptInMillis, dbCopy.IsTimeoutReachedOnFail));
        Assert.Equal((100.0, false), (runCopy.TimeSinceLastFailedAttemptInMillis, runCopy.IsTimeoutReachedOnFail));
    }

    [Fact]
    public void RetryableStepResult_PassWithFailTypeOrFailWithoutOne_IsRefused()
    {
        var timer = DbModels.StepResultTimer.CreateStoppedTimer();
        var result = DbModels.RetryableStepResult.CreatePassedAttempt(NewStep(), timer);

        // A pass may not carry a FailType and a failure must have one;
        // OverrideLastAttemptResultDueToChildren(false) without a FailType is likewise refused.
        Assert.Throws<InvalidOperationException>(() => DbModels.RetryableStepResult.CreateAttempt(NewStep(), true, timer, StepFailType.MethodExecution));
        Assert.Throws<InvalidOperationException>(() => DbModels.RetryableStepResult.CreateFailedAttempt(NewStep(), timer, null));
        Assert.Throws<InvalidOperationException>(() => result.OverrideLastAttemptResultDueToChildren(false));
        Assert.Throws<ArgumentNullException>(() => DbModels.RetryableStepResult.CreatePassedAttempt(null, timer));
        Assert.Throws<ArgumentNullException>(() => result.UpdateResultWithNewAttempt(null));
    }

    [Fact]
    public void RetryableStepResult_TimerCallsAndChildrenTimeRemoval()
    {
        // Disabling freezes the timer: ContinueTimer and 20 ms of sleep leave the duration
        // unchanged.
        var result = DbModels.RetryableStepResult.CreatePassedAttempt(NewStep(), DbModels.StepResultTimer.StartNew());
        result.DisableTimer();
        double stopped = result.DurationInMillis;

        result.ContinueTimer();
        Thread.Sleep(20);
        Assert.Equal(stopped, result.DurationInMillis);

        // Removing 100 ms of children time and giving it back restores the duration to six
        // decimals.
        result.DecreaseTotalTimeRunInMillis(100);
        result.UndoDeletedChildrenTimeInTotalTimeRun(100);
        Assert.Equal(stopped, result.DurationInMillis, 6);

        // This ContinueTimer does let time accrue, so after the stop the duration is at least 20
        // ms longer, and staging sets the time since the last failed attempt to that full
        // duration.
        result.ContinueTimer();
        Thread.Sleep(20);
        result.StopTimer();
        result.StageLastFailedAttemptTime();
        Assert.True(result.DurationInMillis >= stopped + 20);
        Assert.Equal(result.DurationInMillis, result.TimeSinceLastFailedAttemptInMillis, 6);
    }

    [Fact]
    public void DbStepResult_RoundsTrimsAndReportsAttemptStates()
    {
        var timer = DbModels.StepResultTimer.CreateStoppedTimer();
        timer.DecreaseTotalTimeRun(-1234.56789);
        timer.SetStepExecutionTime(12.34567);
        // Total 1234.56789 ms and method time 12.34567 ms on a failed first attempt of three, with
        // no timeout.
        var attempt = DbModels.RetryableStepResult.CreateFailedAttempt(NewStep(runUntilPassed: true, maxAttempts: 3), timer, StepFailType.MethodExecution);
        attempt.AppendToDetails("Out of range");
        attempt.AppendToDetails("Retried");

        // The stored StepResult rounds both durations to three decimals, 1234.568 and 12.346, and
        // joins appended details with an empty line between them.
        var result = new DbModels.StepResult(attempt);

        Assert.Equal((1234.568, 12.346), (result.DurationInMillis, result.MethodDurationInMillis));
        Assert.Equal($"Out of range{Environment.NewLine}{Environment.NewLine}Retried", result.Details);
        // With Timeout 0 the timeout state is NotRelevant, and one of three attempts leaves max
        // attempts NotReached.
        Assert.Equal((StepTimeoutState.NotRelevant, StepMaxAttemptsState.NotReached), (result.TimeoutCondition, result.MaxAttemptsCondition));
        // The report gives seconds to three decimals, 1234.568 ms as 1.235 s, then the quoted
        // details and the fail type; the expected text interpolates 1.235, so it follows the
        // current culture's decimal separator, and a passed result with no details ends after the
        // time.
        Assert.Equal($"Measure - Failed ({1.235} s): \"{result.Details}\" - FailType: <MethodExecution>", result.ToString());
        Assert.Equal($"Measure - Passed ({0} s)", new DbModels.StepResult(DbModels.RetryableStepResult.CreatePassedAttempt(NewStep(), DbModels.StepResultTimer.CreateStoppedTimer())).ToString());
    }

    [Fact]
    public void DbTestRun_FindsOwnFailuresAndClearsResults()
    {
        // Builds a stored result for a fresh step with a zero timer.
        DbModels.StepResult Result(string name, bool passed, StepFailType? failType = null)
            => new(DbModels.RetryableStepResult.CreateAttempt(NewStep(name), passed, DbModels.StepResultTimer.CreateStoppedTimer(), failType));
        // Group and Parent fail only by inheritance from children; First and Last fail on their
        // own.
        List<DbModels.StepResult> results =
        [
            Result("Group", false, StepFailType.ChildrenInherited), Result("First", false, StepFailType.MethodExecution),
            Result("Ok", true), Result("Last", false, StepFailType.EnterState), Result("Parent", false, StepFailType.ChildrenInherited)
        ];
        var failed = new DbModels.TestRun { Passed = false, StepResults = results };

        // The first and last failures skip ChildrenInherited entries, giving First and Last; a
        // passed run or an empty list yields null.
        Assert.Equal(("First", "Last"), (failed.GetFirstFailedStepResult().StepName, failed.GetLastFailedStepResult().StepName));
        Assert.Null(new DbModels.TestRun { Passed = true, StepResults = results }.GetFirstFailedStepResult());
        Assert.Null(new DbModels.TestRun { Passed = false, StepResults = [] }.GetLastFailedStepResult());
        failed.ClearResults();
        // ClearResults resets each step's Passed to null.
        Assert.All(results, r => Assert.Null(r.Step.Passed));
    }

    [Fact]
    public void DbStepParameter_ReadsItsRowsCells()
    {
        // The database variant turns "0x0A1B" into the bytes 0x0A and 0x1B; the runner variant
        // further down accepts "0A1B" with no prefix.
        var source = new DbModels.DataSourceContainer("Limits", "High", new() { ["Value"] = "42", ["Bytes"] = "0x0A1B" });
        var parameter = new DbModels.StepParameter("Limit", "42", DataType.Signed, source);
        var plain = new DbModels.StepParameter("Channel", "1", DataType.Signed);

        Assert.Equal(("Limits", "High"), (parameter.DataSourceTable, parameter.DataSourceRow));
        Assert.Equal((true, false, false), (parameter.ContainsDataValue("Value"), parameter.ContainsDataValue("Unit"), plain.ContainsDataValue("Value")));
        Assert.Equal(("42", 42), (parameter.GetDataValue("Value"), parameter.GetDataValue<int>("Value")));
        Assert.True(parameter.TryGetDataValue("Value", out string value) && value == "42");
        Assert.False(parameter.TryGetDataValue("Unit", out _));
        Assert.Equal([0x0A, 0x1B], parameter.GetDataByteArray("Bytes"));
        // GetDataValueOrDefault returns null for a missing column and for a parameter with no data
        // source instead of throwing.
        Assert.Equal(("42", null, null), (parameter.GetDataValueOrDefault("Value"), parameter.GetDataValueOrDefault("Unit"), plain.GetDataValueOrDefault("Value")));
        // The throwing readers fail with InvalidOperationException on a missing column or a
        // parameter without a source, and TryGetDataValue also throws when there is no source at
        // all.
        Assert.Throws<InvalidOperationException>(() => parameter.GetDataValue("Unit"));
        Assert.Throws<InvalidOperationException>(() => plain.GetDataValue("Value"));
        Assert.Throws<InvalidOperationException>(() => plain.TryGetDataValue("Value", out _));
        Assert.Throws<InvalidOperationException>(() => parameter.GetDataByteArray("Unit"));
        // The hex text in Bytes does not convert to int, so the typed read fails with
        // FormatException.
        Assert.Throws<FormatException>(() => parameter.GetDataValue<int>("Bytes"));
        // A blank column name, an empty row name and a null cell dictionary are all refused.
        Assert.Throws<ArgumentException>(() => parameter.ContainsDataValue(" "));
        Assert.Throws<ArgumentException>(() => new DbModels.DataSourceContainer("Limits", "", []));
        Assert.Throws<ArgumentNullException>(() => new DbModels.DataSourceContainer("Limits", "High", null));
    }

    [Fact]
    public void StepResultTimer_DisableStopsItUntilEnabled()
    {
        // Disable stops the timer; Continue while disabled leaves IsActivated true but adds no
        // time, and only after Enable does Continue resume.
        var timer = RunModels.StepResultTimer.StartNew();
        Thread.Sleep(20);
        timer.Disable();
        double stopped = timer.TotalTimeRunInMillis;
        timer.Continue();
        Thread.Sleep(20);

        Assert.True(timer.IsActivated);
        Assert.Equal(stopped, timer.TotalTimeRunInMillis);
        timer.Enable();
        timer.Continue();
        Thread.Sleep(20);
        timer.Stop();
        // Without an argument, SetStepExecutionTime takes the total run time rounded to two
        // decimals as the method duration.
        timer.SetStepExecutionTime();
        Assert.True(timer.TotalTimeRunInMillis >= stopped + 20);
        Assert.Equal(Math.Round(timer.TotalTimeRunInMillis, 2), timer.MethodDurationInMillis);
        timer.SetLastFailedAttemptTime(5);
        Assert.Equal(5, timer.TimeSinceLastFailedAttemptInMillis);
    }

    [Fact]
    public void UnorderedStepResult_CountsAttemptsAndReports()
    {
        Step step = NewStep(runUntilPassed: true, maxAttempts: 2, timeout: 1000);
        // A retried step with 2 attempts and a 1000 ms timeout; the first attempt fails after
        // 1234.56789 ms, yet both flags still read false.
        var result = RunModels.UnorderedStepResult.CreateFailedAttempt(step, TimerAt(1234.56789), StepFailType.MethodExecution, "Low");
        Assert.Equal((false, false), (result.IsTimeoutReachedOnFail, result.AreMaxAttemptsReachedOnFail));
        // The minimal report drops the spaces around the dash and leaves out the fail type.
        Assert.Equal($"Measure - Failed ({1.235} s): \"Low\" - FailType: <MethodExecution>", result.GetResultReport());
        Assert.Equal($"Measure-Failed ({1.235} s): \"Low\"", result.GetMinimalResultReport());

        // A passed 0 ms attempt, then overridden, gives 2 attempts, 2 failures and the unrounded
        // 1234.56789 ms since the last failure, so both the 1000 ms timeout and the attempt limit
        // count as reached.
        result.UpdateResultWithNewAttempt(RunModels.UnorderedStepResult.CreatePassedAttempt(step, TimerAt(0)));
        result.OverrideLastAttemptResultDueToChildren(false, StepFailType.ChildrenInherited);
        Assert.Equal((2, 2, 1234.56789), (result.Attempts, result.FailedAttempts, result.TimeSinceLastFailedAttemptInMillis));
        Assert.Equal((true, true), (result.IsTimeoutReachedOnFail, result.AreMaxAttemptsReachedOnFail));
        result.UndoLastAttemptResultOverrideDueToChildren();
        // Undoing restores one failure and the pass; the total stays 1234.56789 ms, reported as
        // 1.235 s.
        Assert.Equal((1, true, $"Measure - Passed ({1.235} s)"), (result.FailedAttempts, result.Passed, result.ToString()));

        result.DecreaseTotalTimeRunInMillis(1000);
        result.UndoDeletedChildrenTimeInTotalTimeRun(1000);
        Assert.Equal(1234.56789, result.TotalTimeRunInMillis, 6);
        // A failure needs a FailType, a pass may not have one, and a null timer is refused.
        Assert.Throws<InvalidOperationException>(() => RunModels.UnorderedStepResult.CreateAttempt(step, false, TimerAt(0)));
        Assert.Throws<InvalidOperationException>(() => RunModels.UnorderedStepResult.CreateAttempt(step, true, TimerAt(0), StepFailType.ExitState));
        Assert.Throws<ArgumentNullException>(() => RunModels.UnorderedStepResult.CreatePassedAttempt(step, null));
    }

    [Fact]
    public void StepRunAttemptAndOrderedResults_KeepTheirStep()
    {
        Step step = NewStep();
        var timer = TimerAt(0);
        var passed = RunModels.StepRunAttempt.CreatePassedResult(step, "fine", timer: timer);
        var failed = RunModels.StepRunAttempt.CreateFailedResult(step, StepFailType.MethodNotFound, timer: timer);
        // Setting Id to 8 on this other step gives the mismatch check below a result from a
        // different step.
        var other = RunModels.StepRunAttempt.CreateResult(NewStep("Other") , true, timer: timer);
        other.Step.Id = 8;

        // passed takes over failed's result for the same step, so it now reads not passed with
        // MethodNotFound.
        passed.UpdateStepResult(failed.StepResult);

        Assert.Same(step, passed.Step);
        Assert.Equal((false, StepFailType.MethodNotFound), (passed.StepResult.Passed, passed.StepResult.FailType));
        // A result from another step is refused, and a passed result without a timer throws
        // ArgumentNullException.
        Assert.Throws<InvalidOperationException>(() => passed.UpdateStepResult(other.StepResult));
        Assert.Throws<ArgumentNullException>(() => RunModels.StepRunAttempt.CreatePassedResult(step));

        // A runner StepResult carries a Position, taken either with an attempt's result or set
        // directly; ordered keeps the failure adopted above.
        var ordered = new RunModels.StepResult(passed.StepResult, 3);
        var direct = new RunModels.StepResult(step, [], 4, DateTime.Now, true, timer);
        var run = new RunModels.TestRun { StepResults = [ordered, direct] };
        Assert.Equal((3, false, 4, true), (ordered.Position, ordered.Passed, direct.Position, direct.Passed));
        // ClearResults resets the step shared by these results back to null.
        run.ClearResults();
        Assert.Null(step.Passed);
    }

    [Fact]
    public void RunStepParameter_ReadsItsRowsCells()
    {
        // Here "0A1B" yields the same two bytes with no 0x prefix, and ToString gives the
        // parameter's value.
        var source = new RunModels.DataSourceContainer("Limits", "High", new() { ["Value"] = "42", ["Bytes"] = "0A1B" });
        var parameter = new RunModels.StepParameter("Limit", "42", DataType.Signed, source);
        var plain = new RunModels.StepParameter("Channel", "1", DataType.Signed);

        Assert.Equal(("Limits", "High", true), (parameter.DataSourceTable, parameter.DataSourceRow, parameter.HasDataSource));
        Assert.Equal((true, false), (parameter.ContainsDataValue("Value"), plain.ContainsDataValue("Value")));
        Assert.Equal((42L, "42"), (parameter.GetDataValue<long>("Value"), parameter.ToString()));
        Assert.True(parameter.TryGetDataValue("Value", out _));
        Assert.Equal([0x0A, 0x1B], parameter.GetDataByteArray("Bytes"));
        Assert.Equal((null, null), (parameter.GetDataValueOrDefault("Unit"), plain.GetDataValueOrDefault("Value")));
        Assert.Throws<InvalidOperationException>(() => parameter.GetDataValue("Unit"));
        Assert.Throws<InvalidOperationException>(() => plain.GetDataByteArray("Bytes"));
        // An empty table name is refused.
        Assert.Throws<ArgumentException>(() => new RunModels.DataSourceContainer("", "High", []));
    }

    [Fact]
    public void CoreStepParameter_ReadsItsDictionaryAndClonesIt()
    {
        var parameter = new Core.Models.StepParameter("Limit", "42", DataType.Signed, new() { ["Max"] = "7", ["On"] = "True" });

        // Clone copies the dictionary, so a key added to the clone's DataSourceDic does not reach
        // the original.
        var clone = (Core.Models.StepParameter)parameter.Clone();
        clone.DataSourceDic["Extra"] = "x";

        // The indexer and GetValue read the dictionary, and the generic form converts, "7" to 7
        // and "True" to true.
        Assert.Equal(("7", "7", 7, true), (parameter["Max"], parameter.GetValue("Max"), parameter.GetValue<int>("Max"), parameter.GetValue<bool>("On")));
        Assert.False(parameter.DataSourceDic.ContainsKey("Extra"));
        Assert.Equal(("Limit", "42", DataType.Signed), (clone.Name, clone.ToString(), clone.DataType));
        // With a null dictionary, GetValue throws KeyNotFoundException.
        Assert.Throws<KeyNotFoundException>(() => new Core.Models.StepParameter("Empty", "", DataType.String, null).GetValue("Max"));
    }
}
