// Stand-in for the test engine's generic test methods: the base of test procedures whose steps
// name the methods to call (the test set's Call elements, README "The test set"), the plug-in data
// built from the test's definition (its values and its result values, judged against their
// limits after the last step), the module under test, and the framework's trace and unit names.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.LC.Data;
using Agilent.LabDeviceToolkit.Windows.Forms;
using Agilent.LabDeviceToolkit.Xml;

namespace Agilent.LabDeviceToolkit.LC.GenericTestMethods
{
    /// <summary>
    /// A test procedure whose steps call its public methods by name, in the test set's order.
    /// After the last step each result value with a limit is compared with it: a value outside
    /// (or never measured) fails the test.
    /// </summary>
    public abstract class GenericTestProcedure : LCBase
    {
        private List<List<string[]>> calls = new List<List<string[]>>();
        private List<string> moduleTypes = new List<string>();

        protected GenericTestProcedure()
        {
            MethodInvoker = new Control();
            TestAutomation.Started += (s, e) => Load();
            TestAutomation.Finishing += (s, e) => Record();
            Procedure.Procedure_NextStep += RunStep;
        }

        /// <summary>The test's values and result values.</summary>
        public PluginData PluginData { get; private set; }

        /// <summary>The first module of the instrument of a type the test set names for the test.</summary>
        public LC1100Module ModuleUnderTest { get; private set; }

        /// <summary>True when no operator attends the run (the Host's --test runner).</summary>
        public bool UnattendedFlag
        {
            get { return OperatorAnswers.Unattended; }
        }

        /// <summary>The control that operator dialogs are shown through.</summary>
        public ISynchronizeInvoke MethodInvoker { get; private set; }

        /// <summary>Takes the step calls and module types of the test's definition.</summary>
        internal void Define(TestSetEntry definition)
        {
            calls = definition.Steps.Select(s => s.Calls).ToList();
            moduleTypes = definition.Modules;
        }

        private void Load()
        {
            ModuleUnderTest = Instrument?.Modules.FirstOrDefault(m => moduleTypes.Any(t => string.Equals(t, m.ModuleType, StringComparison.OrdinalIgnoreCase)));
            PluginData data = new PluginData();
            foreach (VALUE v in Values.VALUE)
            {
                data.TestValues[v.NAME] = v.VALUEVAL;
                if (double.TryParse(v.VALUEVAL, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                    data.ResultValues[v.NAME] = new DataResultValue { Value = number, IsValid = true };
            }
            foreach (LIMITRANGE limit in Limits)
            {
                if (!data.ResultValues.ContainsKey(limit.NAME))
                    data.ResultValues[limit.NAME] = new DataResultValue();
                data.ResultValues[limit.NAME].Limit = limit;
            }
            foreach (KeyValuePair<string, DataResultValue> r in data.ResultValues)
                r.Value.TestXmlItem = TestResult.NAMEDVALUES.Add(r.Key, "", r.Value.Limit?.UNIT ?? "", false);
            PluginData = data;
        }

        private void RunStep()
        {
            int index = Procedure.CurrentStepIndex;
            foreach (string[] call in index < calls.Count ? calls[index] : new List<string[]>())
            {
                if (TestAutomation.EndStatus != null)
                    return;
                Call(call[0], call.Skip(1).Where(a => a != null).ToArray());
            }
            if (TestAutomation.EndStatus != null)
                return;
            if (index == Procedure.Steps.Count - 1)
                Judge();
            Procedure.PerformNextStep();
        }

        /// <summary>Calls the public method of that name with the arguments converted to its parameters.</summary>
        private void Call(string name, string[] args)
        {
            MethodInfo method = GetType().GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
            if (method == null)
                throw new MissingMethodException(GetType().Name, name);
            object[] values = method.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
            try
            {
                method.Invoke(this, values);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>Compares each result value that has a limit; the first one outside fails the test.</summary>
        private void Judge()
        {
            string outside = null;
            foreach (KeyValuePair<string, DataResultValue> r in PluginData.ResultValues)
            {
                DataResultValue v = r.Value;
                v.IsValid = !double.IsNaN(v.Value) && (v.Limit == null || v.Limit.CompareTo(v.Value) == 0);
                if (!v.IsValid && v.Limit != null && outside == null)
                    outside = double.IsNaN(v.Value) ? r.Key + " was not measured" : string.Format(CultureInfo.InvariantCulture, "{0} {1} is outside {2}", r.Key, v.ValueStr, v.Limit);
            }
            if (outside != null)
            {
                TestResult.SET_COMMENT = outside;
                TestAutomation.Finish(TESTSTATUS.FAILED);
            }
        }

        /// <summary>Writes the result values into the test result.</summary>
        private void Record()
        {
            if (PluginData == null)
                return;
            foreach (DataResultValue v in PluginData.ResultValues.Values)
            {
                v.TestXmlItem.SET_VALUE = v.ValueStr;
                v.TestXmlItem.SET_ISVALID = v.IsValid;
                if (v.Limit != null)
                    v.TestXmlItem.LIMITS = new LIMITS { v.Limit };
            }
        }
    }
}

namespace Agilent.LabDeviceToolkit.LC.Data
{
    /// <summary>The data a generic test works on: its values (text) and its result values.</summary>
    public class PluginData
    {
        public Dictionary<string, string> TestValues { get; } = new Dictionary<string, string>();
        public Dictionary<string, DataResultValue> ResultValues { get; } = new Dictionary<string, DataResultValue>();
    }

    /// <summary>A result value of a test: a number (NaN until set), its limit and its row in the result.</summary>
    public class DataResultValue
    {
        public double Value { get; set; } = double.NaN;

        /// <summary>The value as text ("" while it has none); set, it is read as a number.</summary>
        public string ValueStr
        {
            get { return double.IsNaN(Value) ? "" : Value.ToString("0.###", CultureInfo.InvariantCulture); }
            set { Value = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : double.NaN; }
        }

        public bool IsValid { get; set; }
        public LIMITRANGE Limit { get; set; }
        public NAMEDVALUE TestXmlItem { get; set; }
    }
}

namespace Agilent.LabDeviceToolkit.LC.LocalizedStrings
{
    /// <summary>The framework's unit names.</summary>
    public static class Units
    {
        public static string Microliter_per_Minute
        {
            get { return "µL/min"; }
        }
    }
}

namespace Agilent.LabDeviceToolkit
{
    /// <summary>The framework's trace: lines go to System.Diagnostics.Trace.</summary>
    public static class EPTrace
    {
        public static void Info(string text)
        {
            Trace.WriteLine(text, "Info");
        }

        /// <summary>Traces the name of the calling method.</summary>
        public static void Method()
        {
            MethodBase caller = new StackFrame(1).GetMethod();
            Trace.WriteLine(caller.DeclaringType?.Name + "." + caller.Name, "Method");
        }

        public static void InstrumentCommand(string command)
        {
            Trace.WriteLine(command, "Command");
        }
    }
}

namespace Agilent.LabDeviceToolkit.Xml
{
    /// <summary>Who a result item is shown to.</summary>
    public enum DISPLAYLEVEL
    {
        sUser
    }
}
