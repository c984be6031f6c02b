using System;
using System.Diagnostics;
using System.Linq;

namespace GALMEZA.TestExecutive.Models
{
    /// <summary>
    /// Represents a method execution timer.
    /// </summary>
    public class StepResultTimer
    {
        /// <summary>
        /// Two decimals here, while UnorderedStepResult keeps its own constant of three that this
        /// class never reads.
        /// </summary>
        private const int _stepDurationRoundedDecimals = 2;
        private Stopwatch _runTimeCounter;
        private bool _ended;
        /// <summary>
        /// Accumulated amount subtracted from elapsed time; it only grows until RestartTiming
        /// resets it.
        /// </summary>
        private double _compensationTimeInMillis;

        /// <summary>
        /// Gets if the timer has been disabled.
        /// </summary>
        public bool IsActivated => _ended;

        /// <summary>
        /// The time take to run the method without children run time.
        /// </summary>
        public double MethodDurationInMillis { get; private set; }

        /// <summary>
        /// The time to subtract from the actual elapsed time.
        /// </summary>
        public double TimeSinceLastFailedAttemptInMillis { get; private set; }

        /// <summary>
        /// The total time run in milliseconds. I.e, the elapsed time.
        /// </summary>
        public double TotalTimeRunInMillis => _runTimeCounter.Elapsed.TotalMilliseconds - _compensationTimeInMillis;

        /// <summary>
        /// Both factories route here so every new timer starts with zeroed durations and a fresh
        /// stopwatch.
        /// </summary>
        private StepResultTimer(bool startRunner) => RestartTiming(startRunner);

        private void RestartTiming(bool startRunner)
        {
            // IsActivated reports this flag, so a freshly created timer reads false until Disable
            // is called.
            _ended = false;

            MethodDurationInMillis = 0;
            TimeSinceLastFailedAttemptInMillis = 0;
            _compensationTimeInMillis = 0;

            _runTimeCounter = new Stopwatch();

            if (startRunner)
            {
                _runTimeCounter.Start();
            }
        }

        /// <summary>
        /// Creates a new <see cref="StepResultTimer"/> non-started instance.
        /// </summary>
        public static StepResultTimer CreateStoppedTimer() => new(false);

        /// <summary>
        /// Creates a new <see cref="StepResultTimer"/> started instance.
        /// </summary>
        public static StepResultTimer StartNew() => new(true);

        /// <summary>
        /// Sets the duration with the time this timer as been running.
        /// </summary>
        public void SetStepExecutionTime()
        {
            // Uses raw stopwatch time, so DecreaseTotalTimeRun compensation is not applied; for
            // example 1234.5678 ms becomes 1234.57.
            MethodDurationInMillis = Math.Round(_runTimeCounter.Elapsed.TotalMilliseconds, _stepDurationRoundedDecimals);
        }

        /// <summary>
        /// Sets the duration manually to the specified value.
        /// </summary>
        /// <param name="durationInMillis">The time this step took run in milliseconds.</param>
        public void SetStepExecutionTime(double durationInMillis)
        {
            MethodDurationInMillis = durationInMillis;
        }

        /// <summary>
        /// Sets the duration TimeSinceLastFailedAttemptInMillis manually to the specified value.
        /// <param name="newTimeSinceLastFailedAttemptInMillis">The new execution time in milliseconds.</param>
        /// </summary>
        public void SetLastFailedAttemptTime(double newTimeSinceLastFailedAttemptInMillis)
        {
            TimeSinceLastFailedAttemptInMillis = newTimeSinceLastFailedAttemptInMillis;
        }

        /// <summary>
        /// Sets the duration TimeSinceLastFailedAttemptInMillis using the actual run elapsed time.
        /// </summary>
        public void StageLastFailedAttemptTime()
        {
            // Raw elapsed time is staged, not TotalTimeRunInMillis, so subtracted child time is
            // still counted here.
            TimeSinceLastFailedAttemptInMillis = _runTimeCounter!.Elapsed.TotalMilliseconds;
        }

        /// <summary>
        /// Removes a predefined time from the total time run.
        /// </summary>
        /// <param name="timeToDecreaseInMillis">Time to remove in milliseconds.</param>
        public void DecreaseTotalTimeRun(double timeToDecreaseInMillis)
        {
            // Repeated calls add up; for example 5000 ms elapsed with 1200 then 800 subtracted
            // gives a total of 3000 ms.
            _compensationTimeInMillis += timeToDecreaseInMillis;
        }

        /// <summary>
        /// Disables the ability for this timer to restart if <see cref="Stop"/> was called until next <see cref="Enable"/> call.
        /// </summary>
        public void Disable()
        {
            // Stopping first means a disabled timer is never left running; Continue is then
            // ignored until Enable is called.
            Stop();
            _ended = true;
        }

        /// <summary>
        /// Enables the ability for this timer to restart if <see cref="Stop"/> was called.
        /// </summary>
        public void Enable()
        {
            // Only clears the flag and does not start the stopwatch; Continue must still be
            // called.
            _ended = false;
        }

        /// <summary>
        /// Stops the timer.
        /// </summary>
        public void Stop()
        {
            _runTimeCounter!.Stop();
        }

        /// <summary>
        /// Starts the timer.
        /// </summary>
        public void Continue()
        {
            // Once Disable has set the flag, Continue is ignored, so nested restarts cannot resume
            // a finished timer.
            if (_ended) { return; }
            _runTimeCounter!.Start();
        }
    }
}
