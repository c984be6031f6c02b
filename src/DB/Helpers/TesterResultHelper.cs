/*
 * Builds the record stored for a finished test run from the run, its script, its steps and its
 * step results. One run-level part holds the script name, barcode, nest, pass flag, error details,
 * start and end times, and the root step's total duration. A list of per-step parts is built by
 * matching each step result to its step by id. The run-level part is built first, so a missing
 * root step stops the build before any step result is read.
 */
using GALMEZA.CommonModels;
using GALMEZA.TestExecutive.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALMEZA.TestExecutive.DB.Helpers
{
    /// <summary>
    /// provides methods for generating the tester result models
    /// </summary>
    public static class TesterResultHelper
    {
        /// <summary>
        /// generates the tester result model to store the logs
        /// </summary>
        /// <param name="modelRun">the script that was run</param>
        /// <param name="steps">a list of all non virtual steps</param>
        /// <param name="testRun">the test results and details</param>
        /// <param name="stepResults">a list of all the step results</param>
        public static TesterResultModel GenerateTesterResultModel(Script modelRun, List<Step> steps, TestRun testRun,
                                                                  List<StepResult> stepResults)
        {
            var scriptRun = GenerateScriptRunData(testRun, steps, modelRun, stepResults);
            // ToList forces the deferred iterator here, so its argument checks and missing-step
            // exceptions are thrown inside this call and not later, when the runs would first be
            // enumerated.
            var runs = GenerateSingleResultRuns(stepResults, steps).ToList();

            return new TesterResultModel(scriptRun, runs);
        }

        private static ScriptRunData GenerateScriptRunData(TestRun testRun, List<Step> steps, Script modelRun,
                                                           IEnumerable<StepResult> stepResults)
        {
            if (testRun == null) { throw new ArgumentNullException(nameof(testRun)); }
            if (modelRun == null) { throw new ArgumentNullException(nameof(modelRun)); }

            // The root is the step with no parent id; SingleOrDefault throws if more than one step
            // has no parent, and yields null if none does.
            var mainStep = steps.SingleOrDefault(s => !s.StepIdParent.HasValue);

            if (mainStep == null) { throw new InvalidOperationException("Could not find main step result. Could not get main step result."); }

            // The run duration is not End minus Start but the root step result's own total time
            // run.
            var time = new ScriptTimeRecord(testRun.StartTime, testRun.EndTime, CalculateTotalDuration(stepResults, mainStep));
            var definition = new ScriptDefinitionData(modelRun.Name, testRun.Barcode, testRun.Nest);
            var performData = new ScriptPerformData(GetResult(testRun), testRun.ErrorDetails);

            return new ScriptRunData(definition, performData, time);
        }

        private static double? CalculateTotalDuration(IEnumerable<StepResult> stepResults, Step mainStep)
        {
            // A null result list gives a null duration, and an empty one gives 0 without needing a
            // root step result.
            if (stepResults is null) return null;
            if (!stepResults.Any()) return 0;

            if (mainStep is null) { throw new ArgumentNullException(nameof(mainStep)); }

            // SingleOrDefault also throws if two results point at the root step id.
            var mainResult = stepResults.SingleOrDefault(s => s.Step.Id == mainStep.Id);

            if (mainResult == null) { throw new InvalidOperationException("Could not find main step result. Could not get test run duration."); }

            return mainResult?.TotalTimeRunInMillis;
        }

        private static IEnumerable<SingleResultRun> GenerateSingleResultRuns(List<StepResult> stepResults, List<Step> steps)
        {
            if (stepResults == null) { throw new ArgumentNullException(nameof(stepResults)); }
            if (steps == null) { throw new ArgumentNullException(nameof(steps)); }

            if (stepResults.Count == 0) { yield break; }

            // ToDictionary throws on duplicate step ids. Lookups then take the step from the steps
            // list, not the Step object held by the result.
            var stepIdDictionary = steps.ToDictionary(x => x.Id, y => y);
            foreach (var stepResult in stepResults)
            {
                // Every result must refer to a step in the list, so results for steps left out of
                // the list fail the whole model.
                if (!stepIdDictionary.ContainsKey(stepResult.Step.Id)) { throw new InvalidOperationException($"Could not find the step with id {stepResult.Step.Id}."); }

                yield return GenerateSingleResultRuns(stepResult, stepIdDictionary[stepResult.Step.Id]);
            }
        }

        private static SingleResultRun GenerateSingleResultRuns(StepResult stepResult, Step step)
        {
            if (stepResult == null) { throw new ArgumentNullException(nameof(stepResult)); }
            if (step == null) { throw new ArgumentNullException(nameof(step)); }

            // Names are trimmed, so a name made only of spaces counts as missing and the step is
            // rejected; a null state name is allowed through.
            var stepName = step.Name?.Trim();
            var methodName = step.Method?.Name?.Trim(); // Cached value since it's used multiple times.
            var state = step.State?.Name;

            if (string.IsNullOrWhiteSpace(stepName)) { throw new ArgumentException($"Could not load the step for the step with id {stepName}.", nameof(step)); }
            if (string.IsNullOrWhiteSpace(methodName)) { throw new ArgumentException($"Could not load the method for the step with id {stepName}.", nameof(step)); }

            var time = new RunTimeRecord(stepResult.StartTime, stepResult.TotalTimeRunInMillis);
            var info = new RunMethodData(stepResult.Position, methodName, state);
            var performData = new RunPerformData(GetResult(stepResult), stepResult.Attempts, stepResult.Details);


            return new SingleResultRun(stepName, performData, info, time);
        }

        private static bool GetResult(TestRun testRun)
        {
            return testRun.Passed;
        }

        private static bool GetResult(StepResult stepResult)
        {
            return stepResult.Passed;
        }
    }
}
