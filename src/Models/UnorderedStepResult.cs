using System;
using System.Collections.Generic;
using System.Text;

using GALMEZA.CommonModels.Interfaces;
using GALMEZA.TestExecutive.DB;

namespace GALMEZA.TestExecutive.Models
{
    /// <summary>
    /// Represents the result of a step attempt.
    /// </summary>
    /// <remarks>
    /// This class needs to be in a separate file than the DB Step class (that's why it implements <see cref="IUnorderedTEStepResult"/>
    /// since causes a cyclic definition between <see cref="StepResult"/> and <see cref="Step"/>.
    /// </remarks>
    public class UnorderedStepResult : IUnorderedTEStepResult
    {
        /// <summary>
        /// Three decimals, so the reports show the run time in seconds to the millisecond.
        /// </summary>
        private const int _stepDurationRoundedDecimals = 3;

        /// <summary>
        /// Attempts passed on from one result to another share this instance, so the elapsed time
        /// spans every attempt.
        /// </summary>
        private readonly StepResultTimer _executionTimer;

        /// <summary>
        /// Set only by OverrideLastAttemptResultDueToChildren;
        /// UndoLastAttemptResultOverrideDueToChildren does nothing while it is false.
        /// </summary>
        private bool _isCurrentAttemptResultsOverriden;
        /// <summary>
        /// Snapshot taken when each attempt starts, so an override can be undone back to the
        /// attempt's own result.
        /// </summary>
        private bool _lastAttemptOriginalPassed;
        private StepFailType? _lastAttemptOriginalFailType;
        /// <summary>
        /// Snapshot of the timer's last-failed time, restored when an override is undone.
        /// </summary>
        private double _lastTimeSinceLastFailedAttemptInMillis;

        /// <summary>
        /// Gets the step id.
        /// </summary>
        public int StepId => Step.Id;

        /// <summary>
        /// Gets the step linked to this result.
        /// </summary>
        public Step Step { get; }

        /// <summary>
        ///     <inheritdoc cref="StepParameter"/>
        /// </summary>
        public ICollection<StepParameter> Parameters { get; }

        /// <summary>
        /// Gets the step name.
        /// </summary>
        /// <remarks>This property does not query any db archives, just the <see cref="Step"/> property.</remarks>
        public string StepName => Step.Name;

        /// <summary>
        /// Gets the method this step is linked to. 
        /// </summary>
        public Method? Method => Step.Method;

        /// <summary>
        /// Gets the method name linked to this step.
        /// </summary>
        /// <remarks>This property does not query any db archives, just the <see cref="Method"/> property.</remarks>
        public string? MethodName => Method?.Name;

        /// <summary>
        /// Gets the state this step is linked to. 
        /// </summary>
        public Script? State => Step.State;

        /// <summary>
        /// Gets the state name linked to this step.
        /// </summary>
        /// <remarks>This property does not query any db archives, just the <see cref="State"/> property.</remarks>
        public string? StateName => State?.Name;

        /// <summary>
        /// Gets/sets how many attempts to run this step.
        /// </summary>
        public int Attempts { get; protected set; }

        /// <summary>
        /// Gets/sets the number of attempts that led to a fail result on this step.
        /// </summary>
        public int FailedAttempts { get; protected set; }

        /// <summary>
        /// Gets the method execution time in milliseconds. i.e time without children run time.
        /// </summary>
        public double MethodDurationInMillis => _executionTimer.MethodDurationInMillis;

        /// <summary>
        /// Gets the time this method has taken to run in milliseconds.
        /// </summary>
        public double TotalTimeRunInMillis => _executionTimer.TotalTimeRunInMillis;

        /// <summary>
        /// Gets the time since the last recorded failed attempt.
        /// </summary>
        public double TimeSinceLastFailedAttemptInMillis => _executionTimer.TimeSinceLastFailedAttemptInMillis;

        /// <summary>
        /// Gets/sets the reason the method has not been executed with successful result.
        /// </summary>
        public StepFailType? FailType { get; protected set; }

        /// <summary>
        /// Gets/sets if the attempt passed.
        /// </summary>
        public bool Passed { get; protected set; }

        /// <summary>
        /// Gets the result details.
        /// </summary>
        public string Details => DetailsBuilder.ToString();

        /// <summary>
        /// Gets/sets the string builder that allows appending histories to details.
        /// </summary>
        /// <remarks>
        /// When setting, <paramref name="value"/> passed becomes the new <see cref="Details"/>.
        /// </remarks>
        protected StringBuilder DetailsBuilder { get; set; }

        /// <summary>
        /// Gets the date and time this step started execution.
        /// </summary>
        public DateTime StartTime { get; protected set; }

        /// <summary>
        /// Defines if this step uses Re-Run Flags.
        /// </summary>
        /// <remarks>This property does not query any db archives, and just relies on the property <see cref="Step.RunUntilPassed"/>.</remarks>
        public bool UseReRunFlags => Step.RunUntilPassed;

        /// <summary>
        /// Defines if the timeout has been reached when there is a fail result.
        /// </summary>
        /// <remarks><see langword="null"/> when <see cref="UseReRunFlags"/> is <see langword="false"/></remarks>
        public bool? IsTimeoutReachedOnFail { get => UseReRunFlags && Step.Timeout > 0 ? TimeSinceLastFailedAttemptInMillis >= Step.Timeout : null; }

        /// <summary>
        /// Defines if the max attempts has been reached when there is a fail result.
        /// </summary>
        /// <remarks><see langword="null"/> when <see cref="UseReRunFlags"/> is <see langword="false"/></remarks>
        public bool? AreMaxAttemptsReachedOnFail { get => UseReRunFlags && Step.MaxAttempts > 0 ? FailedAttempts >= Step.MaxAttempts : null; }

        /// <summary>
        /// Initializes the <see cref="UnorderedStepResult"/>.
        /// </summary>
        /// <param name="step">The step of this result.</param>
        /// <param name="parameters">The parameters used to set the value of the parameters of the method that can be overriden by the parameters set via config</param>
        /// <param name="startTime">The time this step has begun execution.</param>
        /// <param name="passed">The result of the step execution.</param>
        /// <param name="timer">The execution timer.</param>
        /// <param name="failType">Reason why the execution has failed.</param>
        /// <param name="details">The details of this result.</param>
        /// <exception cref="ArgumentNullException"><paramref name="step"/> or <paramref name="timer"/> are null.</exception>
        protected UnorderedStepResult(Step step, ICollection<StepParameter> parameters, DateTime startTime, bool passed, StepResultTimer timer, StepFailType? failType = null, string details = null)
        {
            // Step is dereferenced by StepId, StepName and SetPassedFlag, so it must never be
            // null.
            Step = step ?? throw new ArgumentNullException(nameof(step));
            // Parameters may be null; for example CreateAttempt passes null when none are given.
            Parameters = parameters;
            Attempts = 1;
            // The first attempt counts as failed right away when it did not pass, so
            // AreMaxAttemptsReachedOnFail sees it.
            FailedAttempts = passed ? 0 : 1;
            _executionTimer = timer ?? throw new ArgumentNullException(nameof(timer));

            // This also calls Step.SetPassedFlag, so building a result changes the shared Step's
            // flag.
            InitializeAttemptProperties(startTime, passed, failType, details);
        }

        /// <summary>
        /// Initializes the <see cref="UnorderedStepResult"/>.
        /// </summary>
        /// <param name="basedOn">Step run attempt result to which this object results will be deep copied.</param>
        /// <exception cref="ArgumentNullException">When <paramref name="basedOn"/> is null.</exception>
        protected UnorderedStepResult(UnorderedStepResult basedOn)
        {
            // No null check, so a null basedOn fails with NullReferenceException, not the
            // documented ArgumentNullException.
            Step = basedOn.Step;
            Parameters = basedOn.Parameters;
            Attempts = basedOn.Attempts;
            FailedAttempts = basedOn.FailedAttempts;
            _executionTimer = basedOn._executionTimer;

            // Reinitializing resets the override snapshots, so they are copied back from basedOn
            // just after this call.
            InitializeAttemptProperties(basedOn.StartTime, basedOn.Passed, basedOn.FailType, basedOn.Details);
            // Must come after InitializeAttemptProperties, which overwrote these fields with
            // basedOn's current, possibly overridden, result.
            _lastTimeSinceLastFailedAttemptInMillis = basedOn._lastTimeSinceLastFailedAttemptInMillis;
            _lastAttemptOriginalPassed = basedOn._lastAttemptOriginalPassed;
            _lastAttemptOriginalFailType = basedOn._lastAttemptOriginalFailType;
            _isCurrentAttemptResultsOverriden = basedOn._isCurrentAttemptResultsOverriden;
        }

        /// <summary>
        /// Creates an instance of <see cref="UnorderedStepResult"/> that represents a passed result and associated with a given <paramref name="step"/>.
        /// </summary>
        /// <param name="step">Step to associate to the result.</param>
        /// <param name="timer">Timer of the step duration.</param>
        /// <param name="details">Details of the passed result.</param>
        /// <param name="startTime">The time this step has begun execution.</param>
        /// <param name="parameters">The parameters used to set the value of the parameters of the method that can be overriden by the parameters set via config</param>
        /// <exception cref="ArgumentNullException"><paramref name="step"/> or <paramref name="timer"/> are null.</exception>
        public static UnorderedStepResult CreatePassedAttempt(Step step, StepResultTimer timer, string details = null, DateTime? startTime = default, ICollection<StepParameter> parameters = null)
            => CreateAttempt(step, true, timer, details: details, startTime: startTime, parameters: parameters);

        /// <summary>
        /// Creates an instance of <see cref="UnorderedStepResult"/> that represents a failed result and associated with a given <paramref name="step"/>.
        /// </summary>
        /// <param name="step">Step to associate to the result.</param>
        /// <param name="timer">Timer of the step duration.</param>
        /// <param name="failType">The reason why the step has failed.</param>
        /// <param name="details">Details of the passed result.</param>
        /// <param name="startTime">The time this step has begun execution.</param>
        /// <param name="parameters">The parameters used to set the value of the parameters of the method that can be overriden by the parameters set via config</param>
        /// <exception cref="ArgumentNullException"><paramref name="step"/> or <paramref name="timer"/> are null.</exception>
        public static UnorderedStepResult CreateFailedAttempt(Step step, StepResultTimer timer, StepFailType? failType, string details = null, DateTime? startTime = default, ICollection<StepParameter> parameters = null)
            => CreateAttempt(step, false, timer, failType, details, startTime, parameters);

        /// <summary>
        /// Creates an instance of <see cref="UnorderedStepResult"/> and associated with a given <paramref name="step"/>.
        /// </summary>
        /// <param name="step">Step to associate to the result.</param>
        /// <param name="result">If the step execution passed or not.</param>
        /// <param name="timer">Timer of the step duration.</param>
        /// <param name="failType">The reason why the step has failed.</param>
        /// <param name="details">Details of the passed result.</param>
        /// <param name="startTime">The time this step has begun execution.</param>
        /// <param name="parameters">The parameters used to set the value of the parameters of the method that can be overriden by the parameters set via config</param>
        /// <exception cref="ArgumentNullException"><paramref name="step"/> or <paramref name="timer"/> are null.</exception>
        public static UnorderedStepResult CreateAttempt(Step step, bool result, StepResultTimer timer, StepFailType? failType = null, string details = null, DateTime? startTime = default, ICollection<StepParameter> parameters = null)
            => new (step, parameters, startTime ?? DateTime.Now, result, timer, failType, details);

        /// <summary>
        /// Gets the attempt result report. Report includes step name, passed or failed, total time run and details if present.
        /// </summary>
        public override string ToString() => GetResultReport();

        /// <summary>
        /// Continues the step timer.
        /// </summary>
        public void ContinueTimer() => _executionTimer.Continue();

        /// <summary>
        /// Stops the step timer.
        /// </summary>
        public void StopTimer() => _executionTimer.Stop();

        /// <summary>
        /// Disables the step timer until an enable timer is called.
        /// </summary>
        public void DisableTimer() => _executionTimer.Disable();

        /// <summary>
        /// Stages the total time run as the last failed attempt time.
        /// </summary>
        public void StageLastFailedAttemptTime() => _executionTimer.StageLastFailedAttemptTime();

        /// <summary>
        /// Enables the step timer after it was previously disabled.
        /// </summary>
        /// <remarks>
        /// If the timer was not previously disabled, then this method does nothing.
        /// </remarks>
        public void EnableTimer() => _executionTimer.Enable();

        /// <summary>
        /// Removes the passed time in milliseconds from the total execution time run.
        /// </summary>
        /// <param name="deletedChildrenTimeInMillis">Amount of time in milliseconds to remove from the method execution time</param>
        public void DecreaseTotalTimeRunInMillis(double deletedChildrenTimeInMillis) => _executionTimer.DecreaseTotalTimeRun(deletedChildrenTimeInMillis);

        /// <summary>
        /// Sets the value of the attribute on the last failed attempt on the execution timer.
        /// </summary>
        /// <param name="totalTimeRunInMillis">Amount of time in milliseconds to set as the last failed attempt time.</param>
        public void SetLastFailedAttemptTime(double totalTimeRunInMillis) => _executionTimer.SetLastFailedAttemptTime(totalTimeRunInMillis);

        /// <summary>
        /// Replaces this attempt result with a new one and incrementing the attempt counter and the fail attempts counter if new result is fail
        /// </summary>
        /// <param name="newResult">New result to replace this one with.</param>
        /// <exception cref="ArgumentNullException"><paramref name="newResult"/> is null.</exception>
        public void UpdateResultWithNewAttempt(UnorderedStepResult newResult)
        {
            // All fields are read before IncreaseAttempts runs, so newResult being this instance
            // still records its own values.
            if (newResult is null) { throw new ArgumentNullException(nameof(newResult)); }

            var passed = newResult.Passed;
            var details = newResult.Details;
            var startTime = newResult.StartTime;
            var failType = newResult.FailType;

            // Counts are updated first; the non-compensating initialize call below never changes
            // FailedAttempts again.
            IncreaseAttempts(passed);
            InitializeAttemptProperties(startTime, passed, failType, details);
            // Takes the new attempt's method duration, but this result keeps its own timer for
            // total run time.
            _executionTimer.SetStepExecutionTime(newResult.MethodDurationInMillis);
        }

        /// <summary>
        /// Appends string values to the <see cref="Details"/> property.
        /// </summary>
        /// <param name="detailsToAppend">Details value to append to the <see cref="Details"/> property.</param>
        public void AppendToDetails(string detailsToAppend)
        {
            // A blank line separates appended blocks, and every appended block ends with a
            // newline.
            if (DetailsBuilder.Length > 0) { DetailsBuilder.AppendLine(); }

            DetailsBuilder.AppendLine(detailsToAppend);
        }

        /// <summary>
        /// Overrides the result due to children.
        /// </summary>
        /// <param name="newResult">New step run attempt passed or failed result.</param>
        /// <param name="failType">If <paramref name="newResult"/> is fail, reason type.</param>
        public void OverrideLastAttemptResultDueToChildren(bool newResult, StepFailType? failType = null)
        {
            // Compensation keeps FailedAttempts in step with the override, for example a failed
            // attempt forced to pass lowers it by one.
            SetAttemptResultProperties(newResult, true, failType);

            // Records the failed time after subtraction of child time, unlike
            // StageLastFailedAttemptTime, which records raw elapsed time.
            if (!newResult) { SetLastFailedAttemptTime(TotalTimeRunInMillis); }

            _isCurrentAttemptResultsOverriden = true;
        }

        /// <summary>
        /// Undoes the result override due to children.
        /// </summary>
        public void UndoLastAttemptResultOverrideDueToChildren()
        {
            if (!_isCurrentAttemptResultsOverriden) { return; }

            // Restores the result captured at attempt start; compensation reverses the
            // failed-count change made by the override.
            SetAttemptResultProperties(_lastAttemptOriginalPassed, true, _lastAttemptOriginalFailType);
            SetLastFailedAttemptTime(_lastTimeSinceLastFailedAttemptInMillis);
            _isCurrentAttemptResultsOverriden = false;
        }

        /// <summary>
        /// Undoes the removal of children duration from the total time run in milliseconds.
        /// </summary>
        /// <param name="deletedChildrenTimeInMillis">Amount of time in milliseconds passed to the total time run compensation.</param>
        public void UndoDeletedChildrenTimeInTotalTimeRun(double deletedChildrenTimeInMillis)
        {
            // Gives the removed time back to the total run time.
            DecreaseTotalTimeRunInMillis(-deletedChildrenTimeInMillis);
            EnableTimer();
        }

        /// <summary>
        /// Gets the minimal attempt result report. Report includes method name, passed or failed, total time run and details if present.
        /// </summary>
        public string GetMinimalResultReport()
        {
            var stringBuilder = new StringBuilder();

            stringBuilder.Append(StepName);
            stringBuilder.Append('-');
            stringBuilder.Append(Passed ? "Passed" : "Failed");
            stringBuilder.Append(" (");
            // Milliseconds are shown as seconds to three decimals, for example 1234.5678 ms
            // appears as 1.235.
            stringBuilder.Append(Math.Round(TotalTimeRunInMillis / 1000, _stepDurationRoundedDecimals)); // Round to ms precision
            stringBuilder.Append(" s)");

            if (!string.IsNullOrEmpty(Details))
            {
                stringBuilder.Append(": \"");
                stringBuilder.Append(Details);
                stringBuilder.Append('"');
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Gets the attempt result report. Report includes step name, passed or failed, total time run and details if present.
        /// </summary>
        public string GetResultReport()
        {
            var stringBuilder = new StringBuilder();

            stringBuilder.Append(StepName);
            stringBuilder.Append(" - ");
            stringBuilder.Append(Passed ? "Passed" : "Failed");
            stringBuilder.Append(" (");
            stringBuilder.Append(Math.Round(TotalTimeRunInMillis / 1000, _stepDurationRoundedDecimals)); // Round to ms precision
            stringBuilder.Append(" s)");

            if (!string.IsNullOrEmpty(Details))
            {
                stringBuilder.Append(": \"");
                stringBuilder.Append(Details);
                stringBuilder.Append('"');
            }

            // A failed result always has a FailType, because SetAttemptResultProperties rejects a
            // fail without one.
            if (!Passed)
            {
                stringBuilder.Append(" - ");
                stringBuilder.Append("FailType: <");
                stringBuilder.Append(FailType);
                stringBuilder.Append('>');
            }

            return stringBuilder.ToString();
        }

        private void InitializeAttemptProperties(DateTime startTime, bool result, StepFailType? failType = null, string details = null)
        {
            // false means FailedAttempts is left alone; the constructor and IncreaseAttempts have
            // already counted this attempt.
            SetAttemptResultProperties(result, false, failType);

            _lastAttemptOriginalPassed = Passed;
            _lastAttemptOriginalFailType = FailType;
            // Taken from the shared timer, so it reflects whatever was last staged or set on it.
            _lastTimeSinceLastFailedAttemptInMillis = TimeSinceLastFailedAttemptInMillis;
            _isCurrentAttemptResultsOverriden = false;

            DetailsBuilder = new StringBuilder(details ?? string.Empty);
            StartTime = startTime;
        }

        private void SetAttemptResultProperties(bool newResult, bool compensateFailingAttempts, StepFailType? failType = null)
        {
            // A pass must have no fail type and a fail must have one; compensation relies on
            // FailType.HasValue meaning failed.
            if (newResult && failType.HasValue) { throw new InvalidOperationException($"Step result passed but fail type is defined to {failType}."); }
            if (!newResult && !failType.HasValue) { throw new InvalidOperationException($"Step result failed but fail type is not defined."); }

            // Read before Passed is overwritten so the change in failed count can be worked out.
            var wasFailingResult = !Passed;

            Passed = newResult;
            FailType = failType;
            // Keeps the Step's passed flag in line with every result change, overrides included.
            Step.SetPassedFlag(newResult);

            if (!compensateFailingAttempts) { return; }

            // A fail turned into a pass gives back one failed attempt; a fail replaced by another
            // fail changes nothing.
            if (wasFailingResult && !FailType.HasValue) { FailedAttempts--; }
            if (!wasFailingResult && FailType.HasValue) { FailedAttempts++; }
        }

        private void IncreaseAttempts(bool result)
        {
            // Passed attempts raise only Attempts.
            if (!result) { FailedAttempts++; }

            Attempts++;
        }
    }
}
