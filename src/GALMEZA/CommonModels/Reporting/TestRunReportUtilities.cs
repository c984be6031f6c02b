using System.Text;
using GALMEZA.TestExecutive.DB.Models;

namespace GALMEZA.CommonModels.Reporting;

public static class TestRunReportUtilities
{
    /// <summary>
    /// One line for a step result: its name, Passed or Failed, the run time in seconds, the details
    /// when there are any and, for a failure, its fail type.
    /// </summary>
    public static string GetStepResultReport(StepResult stepResult)
    {
        var report = new StringBuilder();
        report.Append(stepResult.StepName);
        report.Append(" - ");
        report.Append(stepResult.Passed ? "Passed" : "Failed");
        report.Append(" (");
        report.Append(Math.Round(stepResult.DurationInSeconds, 3));
        report.Append(" s)");

        if (!string.IsNullOrEmpty(stepResult.Details))
        {
            report.Append(": \"");
            report.Append(stepResult.Details);
            report.Append('"');
        }

        if (!stepResult.Passed)
        {
            report.Append(" - FailType: <");
            report.Append(stepResult.FailType);
            report.Append('>');
        }

        return report.ToString();
    }
}
