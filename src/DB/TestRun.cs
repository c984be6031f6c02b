/*
 * Holds one execution of a script on a given nest, with its timing, barcode, verdict and
 * StepResult records. Every constructor chains to the parameterless one, so a newly built TestRun
 * always has a non-null StepResults. Clone copies through the copy constructor.
 */
using GALMEZA.CommonModels.Interfaces; 
using System;
using System.Collections.Generic;

#pragma warning disable CS8632

namespace GALMEZA.TestExecutive.DB
{
    public class TestRun : IKeyData, ICloneable
    {
        public int Id { get; set; }

        public int ScriptId { get; set; }

        public int Nest { get; set; }

        public DateTime TestStart { get; set; }

        public DateTime? TestEnd { get; set; }

        public int? Duration { get; set; }

        public string? Barcode { get; set; }

        public bool? Result { get; set; }

        public string? ErrorText { get; set; }

        public Script? Script { get; set; }

        public ICollection<StepResult> StepResults { get; set; }

        public TestRun()
        {
            // The shown StepResult does not override Equals, so set membership is by reference.
            StepResults = new HashSet<StepResult>();
        }
        /// <summary>
        /// Id becomes -1 when no index is given, and TestStart and TestEnd keep their default
        /// values here.
        /// </summary>
        public TestRun(int scriptId, int nest, int newTestRunIdx = -1):this()
        {
            Nest = nest;
            ScriptId = scriptId;
            Id = newTestRunIdx;
            Duration = 0;
            Result = null;
            Barcode = string.Empty;
            ErrorText = string.Empty;
        }
        public TestRun(TestRun basedOn):this()
        {
            Id = basedOn.Id;
            ScriptId = basedOn.ScriptId;
            Nest = basedOn.Nest;
            TestStart = basedOn.TestStart;
            TestEnd = basedOn.TestEnd;
            Duration = basedOn.Duration;
            Barcode = basedOn.Barcode;
            Result = basedOn.Result;
            ErrorText = basedOn.ErrorText;
            Script = basedOn.Script;
            // The copy gets its own set holding the same StepResult objects, so an edit to one
            // result shows in both runs. A null source collection leaves the empty set from the
            // chained constructor.
            if (basedOn.StepResults != null)
                StepResults = new HashSet<StepResult>(basedOn.StepResults);
        }

        public object Clone() => new TestRun(this);
    }
}
