/*
 * Records the outcome of running one test step: the step, pass/fail, a separate state pass/fail,
 * details, start time and an attempt count. Timing is read from a StepResultTimer. A later run can
 * overwrite the outcome through UpdateResults, which copies the result fields and pushes the new
 * duration into this result's existing timer. Attempts only changes through IncreaseAttempts.
 */
using GALMEZA.TestExecutive.DB;
using System;

namespace GALMEZA.TestExecutive.Models
{
    public class UnorderableStepResult
    {
        /// <summary>
        /// Backs both timing properties; the first two constructors fall back to an inactive timer
        /// instead of leaving it null.
        /// </summary>
        private readonly StepResultTimer _executionTimer;

        //must be exposed as int and not an entity because runtime stepResult needs to be serialized,
        //Step object could contain excess junk
        public int StepId => this.Step.Id;


        public Step Step { get; protected set; }

        public int Attempts { get; protected set; }

        public double DurationInSeconds => _executionTimer.DurationInSeconds;

        public double TimeSinceFirstRunInMillis => _executionTimer.TimeSinceFirstRunInMillis;

        public Boolean Passed { get; protected set; }

        public String Details { get; protected set; }

        public DateTime StartTime { get; protected set; }

        //Sometimes the state of things is a different pass/fail from the actual
        public Boolean? StatePassed { get; private set; }

        /// <summary>
        /// For callers that have only a measured duration: an inactive timer is created and given
        /// that duration.
        /// </summary>
        public UnorderableStepResult(Step step, DateTime startTime, Boolean result, Boolean? stateResult, Double durationInSeconds,
            String details = null)
        {
            Step = step;
            Attempts = 1;
            SetUpdatableProperties(startTime, result, stateResult, details);
            _executionTimer = StepResultTimer.GetInactiveTimer();
            _executionTimer.SetStepExecutionTime(durationInSeconds);
        }

        /// <summary>
        /// A null timer becomes an inactive timer.
        /// </summary>
        public UnorderableStepResult(Step step, DateTime startTime, Boolean result, Boolean? stateResult, StepResultTimer timer = null, 
            String details = null)
        {
            Step = step;
            Attempts = 1;
            SetUpdatableProperties(startTime, result, stateResult, details);
            _executionTimer = timer ?? StepResultTimer.GetInactiveTimer();
        }

        /// <summary>
        /// Copies the attempt count as well, so a copy continues the source's count rather than
        /// restarting at 1.
        /// </summary>
        public UnorderableStepResult(UnorderableStepResult basedOn)
        {
            Step = basedOn.Step;
            Attempts = basedOn.Attempts;
            SetUpdatableProperties(basedOn.StartTime, basedOn.Passed, basedOn.StatePassed, basedOn.Details);
            _executionTimer = basedOn._executionTimer;
        }

        public void IncreaseAttempts()
        {
            Attempts++;
        }

        public void StopTimeSinceFirstRun()
        {
            _executionTimer.StopTimeSinceFirstRun();
        }

        /// <summary>
        /// Attempts is left unchanged here. StatePassed is overwritten even with null, unlike in
        /// SetResult.
        /// </summary>
        public void UpdateResults(UnorderableStepResult newResult)
        {
            if (newResult == null) throw new ArgumentNullException(nameof(newResult));
            var passed = newResult.Passed;
            var details = newResult.Details;
            var startTime = newResult.StartTime;
            var statePassed = newResult.StatePassed;

            SetUpdatableProperties(startTime, passed, statePassed, details);

            var duration = newResult.DurationInSeconds;
            _executionTimer.SetStepExecutionTime(duration);
        }

        protected void SetUpdatableProperties(DateTime startTime, Boolean result, Boolean? stateResult, String details = null)
        {
            Passed = result;
            StatePassed = stateResult;
            // Null details become an empty string, so Details is never null after any constructor
            // or update.
            Details = details ?? string.Empty;
            StartTime = startTime;
        }

        public void SetResult(Boolean result, Boolean? explicitStateResult = null)
        {
            Passed = result;
            // A null argument keeps the previous StatePassed, so this method cannot clear it.
            if (explicitStateResult != null)
            {
                StatePassed = explicitStateResult;
            }
        }
    }
}
