/*
 * Holds one step's outcome within one test run, linked to both by StepId and TestRunId and
 * optionally by the Step and TestRun references. The (stepId, testRunId) constructor sets a
 * not-yet-run state, and Clone goes through the copy constructor to give a shallow copy.
 */
using GALMEZA.CommonModels.Interfaces;
using System;
using System.ComponentModel;

namespace GALMEZA.TestExecutive.DB
{
    public class StepResult : IKeyData, ICloneable
    {
        public int Id { get; set; }

        public int StepId { get; set; }

        public int TestRunId { get; set; }

        /// <summary>
        /// Null means no verdict yet, which is the value the new-result constructor sets.
        /// </summary>
        public bool? Result { get; set; }

        public DateTime StartTime { get; set; }

        public double Duration { get; set; }

        public int Attempts { get; set; }
        public string Details { get; set; }

        public Step Step { get; set; }

        [ReadOnly(true)]
        public TestRun TestRun  { get; set; }

        public StepResult()
        {

        }
        /// <summary>
        /// Id becomes -1 when no index is given, and StartTime is stamped when the object is built,
        /// not when the step starts.
        /// </summary>
        public StepResult(int stepId, int testRunId, int newStepResultIdx = -1):this()
        {

            Id = newStepResultIdx;
            StepId = stepId;
            TestRunId = testRunId;
            Duration = 0;
            Attempts = 0;
            Result = null;
            StartTime = DateTime.Now;
            Details = string.Empty;
        }
        /// <summary>
        /// Step and TestRun references are shared with basedOn, not duplicated.
        /// </summary>
        public StepResult(StepResult basedOn):this()
        {
            Id = basedOn.Id;
            StepId = basedOn.StepId;
            TestRunId = basedOn.TestRunId;
            Result = basedOn.Result;
            StartTime = basedOn.StartTime;
            Duration = basedOn.Duration;
            Attempts = basedOn.Attempts;
            Details = basedOn.Details;
            Step = basedOn.Step;
            TestRun = basedOn.TestRun;
        }

        public object Clone() => new StepResult(this);
    }
}
