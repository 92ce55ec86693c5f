// Stand-in for the test engine's test result (the framework's Xml namespace): what a test records
// while it runs (named values, signals, signal collections, tables and comment). The
// Host's runner prints it.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Agilent.LabDeviceToolkit.Xml
{
    /// <summary>A named result value with its unit, validity and limits.</summary>
    public class NAMEDVALUE
    {
        public string NAME { get; set; }
        public string VALUE { get; private set; }
        public string UNIT { get; private set; }
        public bool ISVALID { get; private set; }
        public string EXTENDED_INFO { get; set; }
        public LIMITS LIMITS { get; set; }
        public bool SHOWTOUSER { get; set; } = true;

        public string SET_VALUE { set { VALUE = value; } }
        public string SET_UNIT { set { UNIT = value; } }
        public bool SET_ISVALID { set { ISVALID = value; } }
    }

    public class NAMEDVALUES : List<NAMEDVALUE>
    {
        public NAMEDVALUE Add(string name, string value, string unit, bool isValid = true)
        {
            NAMEDVALUE named = new NAMEDVALUE { NAME = name, SET_VALUE = value, SET_UNIT = unit, SET_ISVALID = isValid };
            lock (this)
                base.Add(named);
            return named;
        }
    }

    /// <summary>A signal: y values taken at a fixed x step.</summary>
    public class SIGNAL
    {
        private readonly List<double> y = new List<double>();

        public string NAME { get; set; }
        public string X_LABEL { get; set; }
        public string Y_LABEL { get; set; }
        public double X_STEP { get; private set; }
        public bool X_STEPSpecified { get; private set; }

        public void SET_XSTEP(double start, double step)
        {
            X_STEP = step;
            X_STEPSpecified = true;
        }

        public void AddDataPointY(double value)
        {
            lock (y)
                y.Add(value);
        }

        public void AddDataPointsY(IEnumerable<double> values)
        {
            lock (y)
                y.AddRange(values);
        }

        /// <summary>The y values so far; null while there are none.</summary>
        public double[] GetSignalDataY()
        {
            lock (y)
                return y.Count == 0 ? null : y.ToArray();
        }
    }

    public class SIGNALS : List<SIGNAL>
    {
        public SIGNAL Add(string name, Color color)
        {
            SIGNAL signal = new SIGNAL { NAME = name };
            lock (this)
                base.Add(signal);
            return signal;
        }
    }

    /// <summary>Signals drawn in one graph.</summary>
    public class SIGNALCOLLECTION
    {
        public string NAME { get; set; }
        public string X_LABEL { get; set; }
        public string Y_LABEL { get; set; }
        public SIGNALS SIGNALS { get; } = new SIGNALS();

        public SIGNAL AddSignal(string name, Color color)
        {
            return SIGNALS.Add(name, color);
        }

        public void SET_GRAPH_YAXIS_SCALE(double min, double max)
        {
        }
    }

    public class SIGNALCOLLECTIONS : List<SIGNALCOLLECTION>
    {
        public SIGNALCOLLECTION Add(string name)
        {
            SIGNALCOLLECTION collection = new SIGNALCOLLECTION { NAME = name };
            lock (this)
                base.Add(collection);
            return collection;
        }

        public SIGNALCOLLECTION Add(string name, DISPLAYLEVEL level, string xLabel, string yLabel)
        {
            SIGNALCOLLECTION collection = Add(name);
            collection.X_LABEL = xLabel;
            collection.Y_LABEL = yLabel;
            return collection;
        }
    }

    /// <summary>A table of text rows under named columns.</summary>
    public class TABLE
    {
        public string NAME { get; set; }
        public List<string> COLUMNS { get; set; }
        public List<List<string>> ROWS { get; } = new List<List<string>>();

        public void AddRow(List<string> row)
        {
            lock (ROWS)
                ROWS.Add(row);
        }
    }

    public class TABLES : List<TABLE>
    {
        public TABLE Add(string name, List<string> columns)
        {
            TABLE table = new TABLE { NAME = name, COLUMNS = columns };
            lock (this)
                base.Add(table);
            return table;
        }
    }

    /// <summary>The result of one test run.</summary>
    public class TESTRESULT
    {
        public TESTSTATUS? STATUS { get; internal set; }
        public string COMMENT { get; private set; }
        public NAMEDVALUES NAMEDVALUES { get; } = new NAMEDVALUES();
        public SIGNALS SIGNALS { get; } = new SIGNALS();
        public SIGNALCOLLECTIONS SIGNALCOLLECTIONS { get; } = new SIGNALCOLLECTIONS();
        public TABLES TABLES { get; } = new TABLES();

        public string SET_COMMENT { set { COMMENT = value; } }

        public void SET_PROGRESS(int value, int max, int min = 0)
        {
        }
    }
}
