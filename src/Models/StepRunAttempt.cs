/*
 * Pairs a test step with the result recorded for one run of it. Instances come only from the
 * static factories: the pass and fail helpers fix the outcome flag and hand off to CreateResult,
 * which builds an UnorderedStepResult attempt and wraps it through CreateStepResultExecution,
 * taking the step from the result itself. Afterwards the step stays fixed, while the result may be
 * swapped for one that references the same step id.
 */
using GALMEZA.Extensions;
using GALMEZA.TestExecutive.DB;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace GALMEZA.TestExecutive.Models
{
    public class StepRunAttempt
    {
        public Step Step { get; }
        public UnorderedStepResult StepResult { get; private set; }

        /// <summary>
        /// Private, so every instance is built through the factories below; both arguments must be
        /// non-null.
        /// </summary>
        private StepRunAttempt(Step step, UnorderedStepResult result)
        {
            if (step == null)
                throw new ArgumentNullException(nameof(step));

            if (result == null)
                throw new ArgumentNullException(nameof(result), "Result cannot be null with ignore flag being false");

            Step = step;
            StepResult = result;
        }

        /// <summary>
        /// Only the result can change after construction; Step keeps the value the constructor set.
        /// </summary>
        public void UpdateStepResult(UnorderedStepResult newResult)
        {
            if (newResult == null)
                throw new ArgumentNullException(nameof(newResult));

            // Ids are compared rather than object references, so a different UnorderedStepResult
            // for the same step is accepted, while a result for step 5 cannot replace one for step
            // 7.
            if (newResult.StepId != StepResult.StepId)
                throw new InvalidOperationException("New step result is referencing a different step '" + newResult.Step.Name +
                                                    "' than the older one '" + StepResult.Step.Name + "'.");

            StepResult = newResult;
        }

        public static StepRunAttempt CreatePassedResult(Step step,
                                                        string details = null,
                                                        DateTime? startTime = null,
                                                        StepResultTimer timer = null,
                                                        ICollection<StepParameter> parameters = null)
        {
            // Passed attempts carry no failure type, so failType is fixed to null here.
            return CreateResult(step: step,
                                result: true,
                                failType: null,
                                details: details,
                                startTime: startTime,
                                timer: timer,
                                parameters: parameters);
        }

        public static StepRunAttempt CreateFailedResult(Step step,
                                                        StepFailType? failType = null,
                                                        string details = null,
                                                        DateTime? startTime = null,
                                                        StepResultTimer timer = null,
                                                        ICollection<StepParameter> parameters = null)
        {
            // failType may stay null, so a failed attempt need not name a cause.
            return CreateResult(step: step,
                                result: false,
                                failType: failType,
                                details: details,
                                startTime: startTime,
                                timer: timer,
                                parameters: parameters);
        }

        public static StepRunAttempt CreateResult(
                                    Step step,
                                    bool result,
                                    StepFailType? failType = null,
                                    string details = null,
                                    DateTime? startTime = null,
                                    StepResultTimer timer = null,
                                    ICollection<StepParameter> parameters = null
             )
        {
            // A null startTime falls back to the local clock at the moment of this call, not when
            // the step began, so callers wanting the real start must pass it.
            return CreateStepResultExecution(UnorderedStepResult.CreateAttempt(step: step,
                                                                     parameters: parameters,
                                                                     startTime: startTime ?? DateTime.Now,
                                                                     result: result,
                                                                     timer: timer,
                                                                     failType: failType,
                                                                     details: details
                                                                     ));
        }

        /// <summary>
        /// The step is read from the result, so the wrapper and its result refer to the same step.
        /// </summary>
        public static StepRunAttempt CreateStepResultExecution(UnorderedStepResult result)
        {
            return new StepRunAttempt(result.Step, result);
        }
    }
}
