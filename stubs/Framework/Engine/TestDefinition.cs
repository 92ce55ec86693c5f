// Stand-in for the test engine's test definition (the framework's Xml namespace): the status a
// test ends with, its values, limits and steps as the test set defines them (README, "The test
// set"), the procedure that walks the steps, and the test's approximate time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Agilent.LabDeviceToolkit.Xml
{
    /// <summary>How a test ended.</summary>
    public enum TESTSTATUS
    {
        PASSED,
        FAILED,
        ERROR,
        ABORTED
    }

    /// <summary>A named text value of a test (the test set's Value element).</summary>
    public class VALUE
    {
        public string NAME { get; set; }
        public string VALUEVAL { get; set; }
    }

    /// <summary>The values of a test; the indexer gives null for a name that is missing.</summary>
    public class VALUES
    {
        public List<VALUE> VALUE = new List<VALUE>();

        public VALUE this[string name]
        {
            get { return VALUE.FirstOrDefault(v => v.NAME == name); }
        }
    }

    /// <summary>A limit: a value is inside from LOWERLIMIT to UPPERLIMIT; an open end is infinite.</summary>
    public class LIMITRANGE
    {
        public string NAME { get; set; }
        public double LOWERLIMIT { get; set; } = double.NegativeInfinity;
        public double UPPERLIMIT { get; set; } = double.PositiveInfinity;
        public string UNIT { get; set; }

        /// <summary>The limit's single value (its low end, else its high end).</summary>
        public double LIMITVAL
        {
            get { return double.IsInfinity(LOWERLIMIT) ? UPPERLIMIT : LOWERLIMIT; }
        }

        /// <summary>0 when the value is inside, above 0 when above the range, below 0 when below.</summary>
        public int CompareTo(double value)
        {
            if (value < LOWERLIMIT)
                return -1;
            if (value > UPPERLIMIT)
                return 1;
            return 0;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0} .. {1}] {2}", LOWERLIMIT, UPPERLIMIT, UNIT).Trim();
        }
    }

    /// <summary>The limits of a test or of a named value.</summary>
    public class LIMITS : List<LIMITRANGE>
    {
        public LIMITRANGE GetLimitRange(string name)
        {
            LIMITRANGE limit = Find(l => l.NAME == name);
            if (limit == null)
                throw new KeyNotFoundException("The test set defines no limit " + name);
            return limit;
        }

        public LIMITRANGE GetLimitValue(string name)
        {
            return GetLimitRange(name);
        }
    }

    /// <summary>A step of a test; STEPAPPROXTIME is in minutes.</summary>
    public class STEP
    {
        public string STEPNAME { get; set; }
        public double STEPAPPROXTIME { get; set; }
    }

    /// <summary>The test's own description: its approximate time.</summary>
    public class TESTXML
    {
        public string APPROXIMATE_TIME { get; private set; }

        public void SET_APPROXIMATE_TIME(string time)
        {
            APPROXIMATE_TIME = time;
        }
    }

    /// <summary>
    /// Walks the steps of a test. PerformNextStep may be called from any thread, also from inside
    /// a step: it moves the current step at once (a later packet sees the new step), and the engine
    /// then raises Procedure_NextStep for it on its own thread; past the last step the test passes.
    /// </summary>
    public class TestProcedure
    {
        public delegate void Procedure_NextStepEventHandler();

        public event Procedure_NextStepEventHandler Procedure_NextStep;

        private readonly object gate = new object();
        private readonly Queue<int> requested = new Queue<int>();
        internal AutoResetEvent Moved = new AutoResetEvent(false);

        public List<STEP> Steps { get; } = new List<STEP>();

        public int CurrentStepIndex { get; private set; }

        public STEP CurrentStep
        {
            get { return CurrentStepIndex < Steps.Count ? Steps[CurrentStepIndex] : null; }
        }

        /// <summary>The test's own run: once it has ended, the test takes no further step.</summary>
        internal Agilent.LabDeviceToolkit.TestAutomationControl Automation;

        /// <summary>Moves to the next step (the last step stays current when there is none).</summary>
        public void PerformNextStep()
        {
            lock (gate)
            {
                if (Automation?.EndStatus != null)
                    return;
                int next = CurrentStepIndex + 1;
                if (next < Steps.Count)
                    CurrentStepIndex = next;
                requested.Enqueue(next);
            }
            Moved.Set();
        }

        /// <summary>Resets the procedure to before its first step.</summary>
        internal void Reset()
        {
            lock (gate)
            {
                requested.Clear();
                CurrentStepIndex = -1;
            }
        }

        /// <summary>Takes the step that the oldest pending request moved to; null when none is pending.</summary>
        internal int? TakeRequest()
        {
            lock (gate)
                return requested.Count == 0 ? (int?)null : requested.Dequeue();
        }

        /// <summary>Makes that step current and raises Procedure_NextStep for it.</summary>
        internal void Enter(int index)
        {
            lock (gate)
                CurrentStepIndex = index;
            Procedure_NextStep?.Invoke();
        }
    }
}
