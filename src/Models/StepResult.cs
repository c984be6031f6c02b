using System;
using System.Collections.Generic;
using System.Diagnostics;

using GALMEZA.CommonModels.Interfaces;
using GALMEZA.TestExecutive.DB;

namespace GALMEZA.TestExecutive.Models
{
    /// <summary>
    /// Contains the step/method result.
    /// </summary>
    [DebuggerDisplay("Step Name:{StepName} - Passed:{Passed}")]
    public class StepResult : UnorderedStepResult, ITEStepResult
    {
        /// <summary>
        /// Order of the step inside a test run.
        /// </summary>
        public int Position { get; set; }

        /// <summary>
        /// Creates an instance of <see cref="StepResult"/>.
        /// </summary>
        /// <param name="step">The step of this result.</param>
        /// <param name="parameters">The parameters used in the step execution.</param>
        /// <param name="position">The position of the step as a child of its parent.</param>
        /// <param name="startTime">The time this step has begun execution.</param>
        /// <param name="result">The result of the step execution.</param>
        /// <param name="timer">The execution timer.</param>
        /// <param name="failType">Reason why the execution has failed.</param>
        /// <param name="details">The details of this result.</param>
        /// <exception cref="ArgumentNullException">When any required input is null.</exception>
        public StepResult(Step step, ICollection<StepParameter> parameters, int position, DateTime startTime, bool result, StepResultTimer timer, StepFailType? failType = null, string details = null)
            : base(step, parameters, startTime, result, timer, failType, details)
        {
            // Position belongs only to the ordered result and is never checked against other
            // results.
            Position = position;
        }

        /// <summary>
        /// Creates an instance of <see cref="StepResult"/> based on another <see cref="UnorderedStepResult"/>.
        /// </summary>
        /// <param name="basedOn">Step run attempt result to which this object results will be deep copied.</param>
        /// <param name="position">The <see cref="StepResult.Position"/> of this <see cref="StepResult"/> (not stored in <see cref="UnorderedStepResult"/>).</param>
        /// <exception cref="ArgumentNullException"><paramref name="basedOn"/> is null.</exception>
        public StepResult(UnorderedStepResult basedOn, int position) : base(basedOn)
        {
            // The timer and parameters are shared with basedOn rather than copied, so timer calls
            // on either object affect both.
            Position = position;
        }
    }
}
