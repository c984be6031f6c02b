/*
 * Holds one test run: barcode, nest, pass flag, error details, start and end times, the script and
 * its step results. ClearResults clears the passed flag on the step behind every result.
 */
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.TestExecutive.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALMEZA.TestExecutive.Models
{
    /// <summary>
    /// Current test run details.
    /// </summary>
    public class TestRun : ITETestRun
    {
        public int Nest { get; init; }

        public string Barcode { get; init; }

        public bool Passed { get; init; }

        public string ErrorDetails { get; init; }

        public DateTime StartTime { get; init; }

        public DateTime EndTime { get; init; }

        public Script Script { get; init; }

        /// <summary>
        /// Throws if Script was never set.
        /// </summary>
        public string ScriptName => Script.Name;

        public List<StepResult> StepResults { get; init; }
        /// <summary>
        /// The same list, seen through the interface, since StepResult implements ITEStepResult.
        /// </summary>
        IEnumerable<ITEStepResult> ITETestRun.StepResults => StepResults;

        /// <summary>
        /// Clears the passed flag for all the <see cref="StepResults"/>
        /// </summary>
        public void ClearResults() => StepResults.Select(s => s.Step).ToList().ForEach(s => s.ClearPassedFlag());
    }
}
