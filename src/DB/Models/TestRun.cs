/*
 * Holds the in-memory results of a test run. These are step parameters with an optional
 * data-source row, a per-step timer, a mutable per-step result that gathers attempts, and fixed
 * snapshots of steps and runs. A RetryableStepResult is created for the first attempt with a
 * StepResultTimer, and each later attempt is merged in through UpdateResultWithNewAttempt. A
 * parent's result can be overridden because of its children and later restored. The copy
 * constructor shares the timer by reference, so stopping, disabling or compensating time on one
 * result is seen by the other. StepResult takes a snapshot of a retryable result, rounding
 * durations and mapping the retry flags to states, and TestRun groups those snapshots and searches
 * them for failures.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.CommonModels.Reporting;
using GALMEZA.CommonModels.Tests;
using GALMEZA.Extensions;
using StepFailType = GALMEZA.TestExecutive.Models.StepFailType;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GALMEZA.TestExecutive.DB.Models
{
  /// <summary>
  /// Bundles one selected data-table row for a step parameter: the table name, the row key and the
  /// column-to-value map. Null or empty names and a null map are rejected at construction, though
  /// whitespace-only names pass.
  /// </summary>
  public class DataSourceContainer
  {
    public string DataTableName { get; }
    public string DataTableRow { get; }
    /// <summary>
    /// The caller's dictionary instance is kept as is, so later changes to it show through in every
    /// parameter holding this container, and lookups use whatever key comparer it was built with.
    /// </summary>
    public Dictionary<string, string> DataSourceDic { get; }

    public DataSourceContainer(string dataTableName, string rowKey, Dictionary<string, string> dataSourceDic)
    {
      if (string.IsNullOrEmpty(dataTableName))
      {
        throw new ArgumentException($"'{nameof(dataTableName)}' cannot be null or empty.", nameof(dataTableName));
      }
      if (string.IsNullOrEmpty(rowKey))
      {
        throw new ArgumentException($"'{nameof(rowKey)}' cannot be null or empty.", nameof(rowKey));
      }
      if (dataSourceDic == null)
      {
        throw new ArgumentNullException(nameof(dataSourceDic));
      }

      DataTableName = dataTableName;
      DataTableRow = rowKey;
      DataSourceDic = dataSourceDic;
    }
  }

  /// <summary>
  /// A named step parameter with its raw Value and DataType, optionally bound to a data-source row
  /// whose columns are read by name through the Contains, Get and TryGet methods.
  /// </summary>
  public class StepParameter
  {
    private readonly DataSourceContainer _dataSourceContainer;
    public string Name { get; }
    public string Value { get; }
    public DataType DataType { get; }
    /// <summary>
    /// These forwarders return null rather than throwing when no container was given; HasDataSource
    /// is the check the lookup methods make before touching the dictionary.
    /// </summary>
    public string DataSourceTable => _dataSourceContainer?.DataTableName;
    public string DataSourceRow => _dataSourceContainer?.DataTableRow;
    public bool HasDataSource => _dataSourceContainer != null;
    private Dictionary<string, string> DataSourceDic => _dataSourceContainer?.DataSourceDic;

    public StepParameter(
      string name,
      string value,
      DataType dataType,
      DataSourceContainer dataSourceContainer = null)
    {
      Name = name;
      Value = value;
      DataType = dataType;
      _dataSourceContainer = dataSourceContainer;
    }

    /// <summary>
    /// Returns false when there is no data source, instead of throwing as the Get and TryGet
    /// variants do; only a blank column name throws.
    /// </summary>
    public bool ContainsDataValue(string columnName)
    {
      if (string.IsNullOrWhiteSpace(columnName))
      {
        throw new ArgumentException($"'{nameof(columnName)}' cannot be null or whitespace.", nameof(columnName));
      }
      if (!HasDataSource)
      {
        return false;
      }
      return DataSourceDic.ContainsKey(columnName);
    }
    /// <summary>
    /// Reads the column as a string through GetDataValue, with all of its exceptions, then converts
    /// it with the Parse&lt;T&gt; extension.
    /// </summary>
    public T GetDataValue<T>(string columnName) => GetDataValue(columnName).Parse<T>();
    /// <summary>
    /// Strict lookup: throws InvalidOperationException both when the parameter has no data source
    /// and when the row lacks the column, naming the parameter, row and table in the message.
    /// </summary>
    public string GetDataValue(string columnName)
    {
      if (string.IsNullOrWhiteSpace(columnName))
      {
        throw new ArgumentException($"'{nameof(columnName)}' cannot be null or whitespace.", nameof(columnName));
      }

      if (!HasDataSource)
      {
        throw new InvalidOperationException($"Could not get data value for column '{columnName}' in parameter '{Name}'. Data source content is null.");
      }
      if (!DataSourceDic.TryGetValue(columnName, out var value))
      {
        throw new InvalidOperationException($"Could not get data value for column '{columnName}' in parameter '{Name}'. Column data is missing in selected row '{DataSourceRow}', table '{DataSourceTable}'.");
      }

      return value;
    }
    /// <summary>
    /// Mixed contract: a missing data source still throws, but a missing column only returns false,
    /// with value left at its default.
    /// </summary>
    public bool TryGetDataValue(string columnName, out string value)
    {
      if (string.IsNullOrWhiteSpace(columnName))
      {
        throw new ArgumentException($"'{nameof(columnName)}' cannot be null or whitespace.", nameof(columnName));
      }

      if (!HasDataSource)
      {
        throw new InvalidOperationException($"Could not get data value for column '{columnName}' in parameter '{Name}'. Data source content is null.");
      }

      return DataSourceDic.TryGetValue(columnName, out value);
    }
    /// <summary>
    /// Applies the same strict checks as GetDataValue, then converts the stored text to bytes with
    /// the HexStringToByteArray extension.
    /// </summary>
    public byte[] GetDataByteArray(string columnName)
    {
      if (string.IsNullOrWhiteSpace(columnName))
      {
        throw new ArgumentException($"'{nameof(columnName)}' cannot be null or whitespace.", nameof(columnName));
      }

      if (!HasDataSource)
      {
        throw new InvalidOperationException($"Could not get byte array data value for column '{columnName}' in parameter '{Name}'. Data source content is null.");
      }
      if (!DataSourceDic.TryGetValue(columnName, out var value))
      {
        throw new InvalidOperationException($"Could not get byte array data value for column '{columnName}' in parameter '{Name}'. Column data is missing in selected row '{DataSourceRow}', table '{DataSourceTable}'.");
      }

      return value.HexStringToByteArray(false);
    }
    /// <summary>
    /// Most lenient lookup: returns null both when there is no data source and when the column is
    /// absent, so callers cannot tell the two cases apart; a blank column name still throws.
    /// </summary>
    public string GetDataValueOrDefault(string columnName)
    {
      if (string.IsNullOrWhiteSpace(columnName))
      {
        throw new ArgumentException($"'{nameof(columnName)}' cannot be null or whitespace.", nameof(columnName));
      }

      if (!HasDataSource)
      {
        return null;
      }
      return DataSourceDic.GetValueOrDefault(columnName);
    }

    /// <summary>
    /// Returns the raw Value and ignores any data-source binding.
    /// </summary>
    public override string ToString() => Value;
  }

  /// <summary>
  /// Wraps a Stopwatch for one step and tracks three things: total running time minus a
  /// compensation amount, the method's own duration, and the time of the last failed attempt.
  /// StartNew begins counting at once, while CreateStoppedTimer waits for Continue.
  /// </summary>
  public class StepResultTimer
  {
    private const int _stepDurationRoundedDecimals = 2;
    private System.Diagnostics.Stopwatch _runTimeCounter;
    private bool _ended;
    private double _compensationTimeInMillis;
    /// <summary>
    /// True after Disable and until Enable; while it is true, Continue does not restart the
    /// stopwatch.
    /// </summary>
    public bool IsActivated => _ended;
    public double MethodDurationInMillis { get; private set; }
    public double TimeSinceLastFailedAttemptInMillis { get; private set; }
    /// <summary>
    /// Example: 500 ms elapsed with 120 ms removed through DecreaseTotalTimeRun gives 380 ms; a
    /// negative decrease adds time back.
    /// </summary>
    public double TotalTimeRunInMillis => _runTimeCounter.Elapsed.TotalMilliseconds - _compensationTimeInMillis;

    private StepResultTimer(bool startRunner)
    {
      RestartTiming(startRunner);
    }
    /// <summary>
    /// Resets every measurement and replaces the stopwatch with a new one, so any time counted
    /// before is discarded.
    /// </summary>
    private void RestartTiming(bool startRunner)
    {
      _ended = false;
      MethodDurationInMillis = 0;
      TimeSinceLastFailedAttemptInMillis = 0;
      _compensationTimeInMillis = 0;

      _runTimeCounter = new System.Diagnostics.Stopwatch();
      if (startRunner)
      {
        _runTimeCounter.Start();
      }
    }

    public static StepResultTimer CreateStoppedTimer() => new(false);
    public static StepResultTimer StartNew() => new(true);

    public void SetStepExecutionTime()
    {
      // Uses the raw elapsed time, without the compensation applied to TotalTimeRunInMillis,
      // rounded to 2 decimals: 1234.5678 ms becomes 1234.57.
      MethodDurationInMillis = Math.Round(_runTimeCounter.Elapsed.TotalMilliseconds, _stepDurationRoundedDecimals);
    }
    public void SetStepExecutionTime(double durationInMillis)
    {
      MethodDurationInMillis = durationInMillis;
    }
    public void SetLastFailedAttemptTime(double newTimeSinceLastFailedAttemptInMillis)
    {
      TimeSinceLastFailedAttemptInMillis = newTimeSinceLastFailedAttemptInMillis;
    }
    public void StageLastFailedAttemptTime()
    {
      // Captures the raw stopwatch reading, not the compensated total that is passed in when a
      // result is overridden to failed.
      TimeSinceLastFailedAttemptInMillis = _runTimeCounter.Elapsed.TotalMilliseconds;
    }
    /// <summary>
    /// Accumulates, so repeated calls add up, and a negative argument reverses an earlier decrease.
    /// </summary>
    public void DecreaseTotalTimeRun(double timeToDecreaseInMillis)
    {
      _compensationTimeInMillis += timeToDecreaseInMillis;
    }

    /// <summary>
    /// Stops counting and blocks Continue until Enable is called; Enable alone does not restart the
    /// stopwatch.
    /// </summary>
    public void Disable()
    {
      Stop();
      _ended = true;
    }
    public void Enable()
    {
      _ended = false;
    }
    public void Stop()
    {
      _runTimeCounter.Stop();
    }
    public void Continue()
    {
      if (_ended)
      {
        return;
      }
      _runTimeCounter.Start();
    }
  }

  /// <summary>
  /// Mutable result of one step across its attempts. The first attempt is built through a Create
  /// method and later ones are merged with UpdateResultWithNewAttempt. The last attempt can be
  /// overridden because of children and later restored from snapshots taken when that attempt was
  /// recorded.
  /// </summary>
  public class RetryableStepResult
  {
    /// <summary>
    /// Shared by reference with any result built through the copy constructor, so timer operations
    /// on either one affect both.
    /// </summary>
    private readonly StepResultTimer _executionTimer;
    /// <summary>
    /// Set by an override and cleared either by undo or by recording a new attempt; undo does
    /// nothing while it is false.
    /// </summary>
    private bool _isCurrentAttemptResultsOverriden;
    /// <summary>
    /// Snapshots of the attempt as first recorded, taken in InitializeAttemptProperties. Repeated
    /// overrides leave them untouched, so a single undo returns to the recorded result.
    /// </summary>
    private bool _lastAttemptOriginalPassed;
    private StepFailType? _lastAttemptOriginalFailType;
    private double _lastTimeSinceLastFailedAttemptInMillis;

    #region Step Properties
    public int StepId => Step.Id;
    public Step Step { get; }
    public ICollection<StepParameter> Parameters { get; }
    public string StepName => Step.Name;
    public Method Method => Step.Method;
    public string MethodName => Method?.Name;
    public Script State => Step.State;
    public string StateName => State?.Name;
    public int Attempts { get; protected set; }
    public int FailedAttempts { get; protected set; }
    #endregion
    #region Step Timer
    public double MethodDurationInMillis => _executionTimer.MethodDurationInMillis;
    public double DurationInMillis => _executionTimer.TotalTimeRunInMillis;
    public double DurationInSeconds => DurationInMillis / 1000;
    public double TimeSinceLastFailedAttemptInMillis => _executionTimer.TimeSinceLastFailedAttemptInMillis;
    #endregion
    #region Last Attempt Properties
    public StepFailType? FailType { get; protected set; }
    public bool Passed { get; protected set; }
    public string Details => DetailsBuilder.ToString();
    protected StringBuilder DetailsBuilder { get; set; }
    public DateTime StartTime { get; protected set; }
    public bool UseReRunFlags => Step.RunUntilPassed;
    /// <summary>
    /// Null unless the step has RunUntilPassed set and a positive Timeout. Example: with Timeout
    /// 5000, 5200 ms since the last failed attempt gives true and 4800 ms gives false.
    /// </summary>
    public bool? IsTimeoutReachedOnFail => UseReRunFlags && Step.Timeout > 0 ? TimeSinceLastFailedAttemptInMillis >= Step.Timeout : null;
    /// <summary>
    /// Null unless RunUntilPassed is set and MaxAttempts is positive; with MaxAttempts 3, the third
    /// failed attempt makes it true.
    /// </summary>
    public bool? AreMaxAttemptsReachedOnFail => UseReRunFlags && Step.MaxAttempts > 0 ? FailedAttempts >= Step.MaxAttempts : null;
    #endregion

    /// <summary>
    /// Records the first attempt: Attempts is 1, and FailedAttempts is 1 only if that attempt
    /// failed. Step and timer must not be null, but parameters may be.
    /// </summary>
    protected RetryableStepResult(Step step, ICollection<StepParameter> parameters, DateTime startTime, bool passed, StepResultTimer timer, StepFailType? failType = null, string details = null)
    {
      if (step == null)
      {
        throw new ArgumentNullException(nameof(step));
      }
      if (timer == null)
      {
        throw new ArgumentNullException(nameof(timer));
      }

      Step = step;
      Parameters = parameters;
      Attempts = 1;
      FailedAttempts = passed ? 0 : 1;
      _executionTimer = timer;

      InitializeAttemptProperties(startTime, passed, failType, details);
    }
    /// <summary>
    /// Copies the counters and shares the step, parameter collection and timer references with the
    /// source.
    /// </summary>
    protected RetryableStepResult(RetryableStepResult basedOn)
    {
      Step = basedOn.Step;
      Parameters = basedOn.Parameters;
      Attempts = basedOn.Attempts;
      FailedAttempts = basedOn.FailedAttempts;
      _executionTimer = basedOn._executionTimer;

      // Initialization resets the override snapshots and flag, so they are copied back from the
      // source afterwards to keep a pending override undoable.
      InitializeAttemptProperties(basedOn.StartTime, basedOn.Passed, basedOn.FailType, basedOn.Details);
      _lastTimeSinceLastFailedAttemptInMillis = basedOn._lastTimeSinceLastFailedAttemptInMillis;
      _lastAttemptOriginalPassed = basedOn._lastAttemptOriginalPassed;
      _lastAttemptOriginalFailType = basedOn._lastAttemptOriginalFailType;
      _isCurrentAttemptResultsOverriden = basedOn._isCurrentAttemptResultsOverriden;
    }

    public static RetryableStepResult CreatePassedAttempt(Step step, StepResultTimer timer, string details = null, DateTime? startTime = null, ICollection<StepParameter> parameters = null) => CreateAttempt(step, true, timer, null, details, startTime, parameters);
    public static RetryableStepResult CreateFailedAttempt(Step step, StepResultTimer timer, StepFailType? failType, string details = null, DateTime? startTime = null, ICollection<StepParameter> parameters = null) => CreateAttempt(step, false, timer, failType, details, startTime, parameters);
    /// <summary>
    /// StartTime defaults to DateTime.Now when not given. SetAttemptResultProperties throws
    /// InvalidOperationException for a passed result with a fail type or a failed result without
    /// one.
    /// </summary>
    public static RetryableStepResult CreateAttempt(Step step, bool result, StepResultTimer timer, StepFailType? failType = null, string details = null, DateTime? startTime = null, ICollection<StepParameter> parameters = null)
    {
      return new RetryableStepResult(step, parameters, startTime ?? DateTime.Now, result, timer, failType, details);
    }

    public void ContinueTimer()
    {
      _executionTimer.Continue();
    }
    public void StopTimer()
    {
      _executionTimer.Stop();
    }
    public void DisableTimer()
    {
      _executionTimer.Disable();
    }

    public void StageLastFailedAttemptTime()
    {
      _executionTimer.StageLastFailedAttemptTime();
    }

    public void EnableTimer()
    {
      _executionTimer.Enable();
    }

    /// <summary>
    /// The argument is subtracted from the total run time; pass a negative value to add time back,
    /// as UndoDeletedChildrenTimeInTotalTimeRun does.
    /// </summary>
    public void DecreaseTotalTimeRunInMillis(double deletedChildrenTimeInMillis)
      => _executionTimer.DecreaseTotalTimeRun(deletedChildrenTimeInMillis);
    public void SetLastFailedAttemptTime(double totalTimeRunInMillis)
      => _executionTimer.SetLastFailedAttemptTime(totalTimeRunInMillis);

    /// <summary>
    /// Counts the new attempt, then replaces the result, fail type, details and start time and
    /// retakes the override snapshots, which drops any pending override. Example: a first attempt
    /// failed (1 of 1 failed) and the new attempt passes, giving Attempts 2 and FailedAttempts 1.
    /// Only the method duration is taken from the new result's timer; this result keeps its own
    /// timer for total time.
    /// </summary>
    public void UpdateResultWithNewAttempt(RetryableStepResult newResult)
    {
      if (newResult == null)
      {
        throw new ArgumentNullException(nameof(newResult));
      }

      var passed = newResult.Passed;
      var details = newResult.Details;
      var startTime = newResult.StartTime;
      var failType = newResult.FailType;
      IncreaseAttempts(passed);
      InitializeAttemptProperties(startTime, passed, failType, details);
      _executionTimer.SetStepExecutionTime(newResult.MethodDurationInMillis);
    }
    /// <summary>
    /// Adds a line break first when text already exists; after an earlier append, which already
    /// ended in a newline, this leaves one blank line between entries.
    /// </summary>
    public void AppendToDetails(string detailsToAppend)
    {
      if (DetailsBuilder.Length > 0)
      {
        DetailsBuilder.AppendLine();
      }
      DetailsBuilder.AppendLine(detailsToAppend);
    }

    /// <summary>
    /// Changes the result without counting a new attempt and adjusts FailedAttempts through
    /// compensation. A forced failure also records the current compensated duration as the time of
    /// the last failed attempt.
    /// </summary>
    public void OverrideLastAttemptResultDueToChildren(bool newResult, StepFailType? failType = null)
    {
      SetAttemptResultProperties(newResult, true, failType);
      if (!newResult)
      {
        SetLastFailedAttemptTime(DurationInMillis);
      }
      _isCurrentAttemptResultsOverriden = true;
    }
    /// <summary>
    /// Example: an attempt failed with FailedAttempts 1, and an override to passed lowers it to 0.
    /// Undo restores the failure with its original fail type, raises the count back to 1, and
    /// returns the last-failed time to its snapshot.
    /// </summary>
    public void UndoLastAttemptResultOverrideDueToChildren()
    {
      if (!_isCurrentAttemptResultsOverriden)
      {
        return;
      }

      SetAttemptResultProperties(_lastAttemptOriginalPassed, true, _lastAttemptOriginalFailType);
      SetLastFailedAttemptTime(_lastTimeSinceLastFailedAttemptInMillis);
      _isCurrentAttemptResultsOverriden = false;
    }
    public void UndoDeletedChildrenTimeInTotalTimeRun(double deletedChildrenTimeInMillis)
    {
      // Gives the removed time back to TotalTimeRunInMillis, then lets Continue restart the
      // stopwatch that Disable blocked.
      DecreaseTotalTimeRunInMillis(-deletedChildrenTimeInMillis);
      EnableTimer();
    }


    /// <summary>
    /// Sets the result without compensation, then snapshots it for later undo and clears the
    /// override flag. The snapshots come after the result is set so that they hold the new
    /// attempt's values.
    /// </summary>
    private void InitializeAttemptProperties(DateTime startTime, bool result, StepFailType? failType = null, string details = null)
    {
      SetAttemptResultProperties(result, false, failType);

      _lastAttemptOriginalPassed = Passed;
      _lastAttemptOriginalFailType = FailType;
      _lastTimeSinceLastFailedAttemptInMillis = TimeSinceLastFailedAttemptInMillis;
      _isCurrentAttemptResultsOverriden = false;
      DetailsBuilder = new StringBuilder(details ?? string.Empty);
      StartTime = startTime;
    }
    /// <summary>
    /// Enforces that a passed result has no fail type and a failed one has one. The check runs
    /// before any field changes, so a rejected call leaves the result untouched. The result is also
    /// copied onto the step through SetPassedFlag.
    /// </summary>
    private void SetAttemptResultProperties(bool newResult, bool compensateFailingAttempts, StepFailType? failType = null)
    {
      if (newResult && failType.HasValue)
      {
        throw new InvalidOperationException($"Step result passed but fail type is defined to {failType}.");
      }
      if (!newResult && !failType.HasValue)
      {
        throw new InvalidOperationException("Step result failed but fail type is not defined.");
      }

      var oldResult = Passed;
      Passed = newResult;
      FailType = failType;
      Step.SetPassedFlag(newResult);

      if (!compensateFailingAttempts)
      {
        return;
      }
      // Do not count this attempt in the number of failing attempts if the original result failed and now it is passed.
      if (!oldResult && newResult)
      {
        FailedAttempts--;
      }
      // Increase the number of failing attempts if the original result was passed and now it is failed because of children
      if (oldResult && !newResult)
      {
        FailedAttempts++;
      }
    }
    /// <summary>
    /// Called before the new attempt's result is applied, so the failed count already includes the
    /// incoming attempt.
    /// </summary>
    private void IncreaseAttempts(bool result)
    {
      if (!result)
      {
        FailedAttempts += 1;
      }
      Attempts += 1;
    }
  }

  /// <summary>
  /// Representation of the result of a step execution.
  /// </summary>
  public class StepResult : ITEStepResult
  {
    /// <summary>
    /// Snapshot durations are rounded to 3 decimals, one more than the timer's method duration:
    /// 1234.56789 ms becomes 1234.568.
    /// </summary>
    private const int _stepDurationRoundedDecimals = 3;

    public int Position { get; set; }
    public bool Passed { get; init; }
    public StepFailType? FailType { get; init; }

    public string StepName { get; init; }
    public string MethodName { get; init; }
    public string StateName { get; init; }
    public int Attempts { get; init; }
    public DateTime StartTime { get; init; }
    public double DurationInMillis { get; init; }
    public double DurationInSeconds => DurationInMillis / 1000;
    public string Details { get; init; }

    #region Hierarchy
    /// <summary>
    /// The interface reaches the same parent and children through the explicit members below, typed
    /// as ITEStepResult.
    /// </summary>
    public StepResult Parent { get; set; }
    public List<StepResult> Children { get; init; }
    ITEStepResult ITEStepResult.Parent => Parent;
    IEnumerable<ITEStepResult> ITEStepResult.Children => Children;
    #endregion

    #region Extension Properties
    public Step Step { get; init; }
    public ICollection<StepParameter> Parameters { get; init; }
    public int FailedAttempts { get; init; }
    public double MethodDurationInMillis { get; init; }
    public double TimeSinceLastFailedAttemptInMillis { get; init; }
    public StepTimeoutState TimeoutCondition { get; init; }
    public StepMaxAttemptsState MaxAttemptsCondition { get; init; }
    #endregion

    #region Constructors
    public StepResult()
    {
      Children = new();
    }
    /// <summary>
    /// Copies the retryable result's current values into a detached snapshot with position 0, no
    /// parent and no children. Details are trimmed of surrounding whitespace unless trimDetails is
    /// false. The step and parameter collection are shared references.
    /// </summary>
    public StepResult(RetryableStepResult basedOn, bool trimDetails = true)
    {
      if (basedOn == null)
      {
        throw new ArgumentNullException(nameof(basedOn));
      }

      this.Passed = basedOn.Passed;
      this.StepName = basedOn.StepName;
      this.MethodName = basedOn.MethodName;
      this.StateName = basedOn.StateName;
      this.Attempts = basedOn.Attempts;
      this.StartTime = basedOn.StartTime;
      this.DurationInMillis = Math.Round(basedOn.DurationInMillis, _stepDurationRoundedDecimals);
      this.Details = trimDetails ? basedOn.Details?.Trim() : basedOn.Details;

      this.FailType = basedOn.FailType;
      this.Step = basedOn.Step;
      this.Parameters = basedOn.Parameters;
      this.FailedAttempts = basedOn.FailedAttempts;
      this.MethodDurationInMillis = Math.Round(basedOn.MethodDurationInMillis, _stepDurationRoundedDecimals);
      this.TimeSinceLastFailedAttemptInMillis = Math.Round(basedOn.TimeSinceLastFailedAttemptInMillis, _stepDurationRoundedDecimals);

      this.TimeoutCondition = GetTimeoutState(basedOn);
      this.MaxAttemptsCondition = GetMaxAttemptsState(basedOn);

      Position = 0;
      Parent = null;
      Children = new();
    }
    /// <summary>
    /// Maps the nullable flag to three states: null becomes NotRelevant, false becomes NotReached
    /// and true becomes Reached. GetMaxAttemptsState does the same for attempts.
    /// </summary>
    private static StepTimeoutState GetTimeoutState(RetryableStepResult basedOn)
    {
      return basedOn.IsTimeoutReachedOnFail switch
      {
        null => StepTimeoutState.NotRelevant,
        false => StepTimeoutState.NotReached,
        true => StepTimeoutState.Reached
      };
    }
    private static StepMaxAttemptsState GetMaxAttemptsState(RetryableStepResult basedOn)
    {
      return basedOn.AreMaxAttemptsReachedOnFail switch
      {
        null => StepMaxAttemptsState.NotRelevant,
        false => StepMaxAttemptsState.NotReached,
        true => StepMaxAttemptsState.Reached
      };
    }
    #endregion

    /// <summary>
    /// Delegates to TestRunReportUtilities for the textual report of this result.
    /// </summary>
    public override string ToString() => TestRunReportUtilities.GetStepResultReport(this);
  }

  /// <summary>
  /// Groups the step result snapshots of one script run with its overall outcome, timing and error
  /// details.
  /// </summary>
  public class TestRun : ITETestRun
  {
    public int Nest { get; init; }
    public string SerialCode { get; init; }
    public bool Passed { get; init; }
    public string ErrorDetails { get; init; }

    public DateTime StartTime { get; init; }
    public DateTime EndTime { get; init; }
    public double DurationInSeconds { get; init; }
    public Script Script { get; init; }
    /// <summary>
    /// Dereferences Script, so reading it throws when no script was set.
    /// </summary>
    public string ScriptName => Script.Name;

    public List<StepResult> StepResults { get; init; }
    IEnumerable<ITEStepResult> ITETestRun.StepResults => StepResults;

    /// <summary>
    /// Clears the passed flag on every step referenced by the results; the results themselves keep
    /// their Passed values.
    /// </summary>
    public void ClearResults()
    {
      foreach (var step in StepResults.Select(s => s.Step))
        step.ClearPassedFlag();
    }
    /// <summary>
    /// Returns null for a run with no results or a run marked passed. Otherwise it returns the
    /// first result that failed with a fail type other than ChildrenInherited, which is still null
    /// if every failure is inherited.
    /// </summary>
    public StepResult GetFirstFailedStepResult()
    {
      if (StepResults == null || !StepResults.Any())
      {
        return null;
      }
      if (Passed)
      {
        return null;
      }

      return StepResults.FirstOrDefault(sr => sr.Passed == false && sr.FailType.HasValue && sr.FailType != StepFailType.ChildrenInherited);
    }
    /// <summary>
    /// Uses the same filter as GetFirstFailedStepResult, searched from the end.
    /// </summary>
    public StepResult GetLastFailedStepResult()
    {
      if (StepResults == null || !StepResults.Any())
      {
        return null;
      }
      if (Passed)
      {
        return null;
      }

      return StepResults.LastOrDefault(sr => sr.Passed == false && sr.FailType.HasValue && sr.FailType != StepFailType.ChildrenInherited);
    }
  }
}
