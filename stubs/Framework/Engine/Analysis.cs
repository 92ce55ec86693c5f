// Stand-in for the framework's signal analysis: array statistics, differentiation, integration,
// peak detection, and ASTM noise and drift of a detector signal. Everything is computed from the
// data given. Index ranges are inclusive and clamped to the array.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Agilent.LabDeviceToolkit.Analysis
{
    public static class Math
    {
        private static IEnumerable<double> Range(double[] data, int start, int stop)
        {
            start = System.Math.Max(0, start);
            stop = System.Math.Min(data.Length - 1, stop);
            for (int i = start; i <= stop; i++)
                yield return data[i];
        }

        public static double MinArray(double[] data) { return data.Min(); }
        public static double MinArray(this double[] data, int start, int stop) { return Range(data, start, stop).Min(); }
        public static double MaxArray(double[] data) { return data.Max(); }
        public static double MaxArray(this double[] data, int start, int stop) { return Range(data, start, stop).Max(); }
        public static double Mean(double[] data) { return data.Average(); }
        public static double Mean(double[] data, int start, int stop) { return Range(data, start, stop).Average(); }

        /// <summary>The sample standard deviation (n - 1).</summary>
        public static double STDV(double[] data) { return STDV(data, 0, data.Length - 1); }

        public static double STDV(double[] data, int start, int stop)
        {
            double[] values = Range(data, start, stop).ToArray();
            if (values.Length < 2)
                return 0;
            double mean = values.Average();
            return System.Math.Sqrt(values.Sum(v => (v - mean) * (v - mean)) / (values.Length - 1));
        }

        /// <summary>
        /// The derivative by central differences at step dt; the points before the first and
        /// after the last are the initial and final values.
        /// </summary>
        public static double[] Differentiate(double[] data, double dt, double initial, double final)
        {
            double[] result = new double[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                double before = i == 0 ? initial : data[i - 1];
                double after = i == data.Length - 1 ? final : data[i + 1];
                result[i] = (after - before) / (2 * dt);
            }
            return result;
        }

        /// <summary>
        /// The running integral at step dt (Simpson's rule on each point with its neighbours); the
        /// points before the first and after the last are the initial and final values.
        /// </summary>
        public static double[] Integrate(double[] data, double dt, double initial, double final)
        {
            double[] result = new double[data.Length];
            double sum = 0;
            for (int i = 0; i < data.Length; i++)
            {
                double before = i == 0 ? initial : data[i - 1];
                double after = i == data.Length - 1 ? final : data[i + 1];
                sum += (before + 4 * data[i] + after) * dt / 6;
                result[i] = sum;
            }
            return result;
        }

        /// <summary>
        /// Finds the peaks (polarity 0) or valleys (polarity 1) that pass the threshold: in each run
        /// of at least width points beyond the threshold, the extreme point. Gives each peak's
        /// value, index, and height above the lower end of its run.
        /// </summary>
        public static void PeakDetector(double[] data, double threshold, int width, int polarity, bool endOfData,
            out double[] amplitudes, out double[] locations, out double[] heights)
        {
            double sign = polarity == 0 ? 1 : -1;
            List<double> a = new List<double>(), l = new List<double>(), h = new List<double>();
            int i = 0;
            while (i < data.Length)
            {
                if (sign * data[i] < sign * threshold)
                {
                    i++;
                    continue;
                }
                int start = i;
                while (i < data.Length && sign * data[i] >= sign * threshold)
                    i++;
                if (i - start < System.Math.Max(1, width) || (i == data.Length && !endOfData))
                    continue;
                int top = start;
                for (int k = start; k < i; k++)
                    if (sign * data[k] > sign * data[top])
                        top = k;
                double edge = sign * System.Math.Min(sign * data[start], sign * data[i - 1]);
                a.Add(data[top]);
                l.Add(top);
                h.Add(System.Math.Abs(data[top] - edge));
            }
            amplitudes = a.ToArray();
            locations = l.ToArray();
            heights = h.ToArray();
        }
    }

    /// <summary>
    /// ASTM noise and drift of a detector signal over a window of minutes: the noise is the mean of
    /// the peak-to-peak values of the 30-second segments after removing each segment's straight
    /// line; the drift is the slope of the straight line through the window, per hour. Once the
    /// data fill the window, each new block gives a new calculation over the latest window.
    /// </summary>
    public class ASTMCalculator
    {
        public delegate void NewNoiseCalculationEventHandler(double noise);
        public delegate void NewDriftCalculationEventHandler(double drift);

        public event NewNoiseCalculationEventHandler NewNoiseCalculation;
        public event NewDriftCalculationEventHandler NewDriftCalculation;

        private readonly List<double> data = new List<double>();

        /// <summary>Seconds between two points.</summary>
        public double TimeInterval { get; set; }
        /// <summary>Minutes of data for the noise.</summary>
        public int NoiseDataWindowSize { get; set; }
        /// <summary>Minutes of data for the drift.</summary>
        public int DriftDataWindowSize { get; set; }
        public double CurrentNoise { get; private set; }
        public double CurrentDrift { get; private set; }

        public void InitRun()
        {
            lock (data)
                data.Clear();
            CurrentNoise = 0;
            CurrentDrift = 0;
            TimeInterval = 0;
        }

        public void AddData(double[] points)
        {
            double[] noiseWindow, driftWindow;
            lock (data)
            {
                data.AddRange(points);
                noiseWindow = Window(NoiseDataWindowSize);
                driftWindow = Window(DriftDataWindowSize);
            }
            if (noiseWindow != null)
            {
                int segment = System.Math.Max(2, (int)System.Math.Round(30 / TimeInterval));
                List<double> peakToPeak = new List<double>();
                for (int s = 0; s + segment <= noiseWindow.Length; s += segment)
                {
                    double[] part = new double[segment];
                    Array.Copy(noiseWindow, s, part, 0, segment);
                    Line(part, out double slope, out double offset);
                    double[] rest = part.Select((v, k) => v - (offset + slope * k)).ToArray();
                    peakToPeak.Add(rest.Max() - rest.Min());
                }
                CurrentNoise = peakToPeak.Count > 0 ? peakToPeak.Average() : 0;
                NewNoiseCalculation?.Invoke(CurrentNoise);
            }
            if (driftWindow != null)
            {
                Line(driftWindow, out double slope, out double offset);
                CurrentDrift = slope / TimeInterval * 3600;
                NewDriftCalculation?.Invoke(CurrentDrift);
            }
        }

        /// <summary>The latest minutes of data, or null while there are fewer.</summary>
        private double[] Window(int minutes)
        {
            if (TimeInterval <= 0 || minutes <= 0)
                return null;
            int count = (int)System.Math.Round(minutes * 60 / TimeInterval);
            if (count < 2 || data.Count < count)
                return null;
            return data.GetRange(data.Count - count, count).ToArray();
        }

        /// <summary>The least-squares straight line through the points (x = index).</summary>
        private static void Line(double[] y, out double slope, out double offset)
        {
            double n = y.Length, meanX = (n - 1) / 2, meanY = y.Average();
            double sxy = 0, sxx = 0;
            for (int k = 0; k < y.Length; k++)
            {
                sxy += (k - meanX) * (y[k] - meanY);
                sxx += (k - meanX) * (k - meanX);
            }
            slope = sxx == 0 ? 0 : sxy / sxx;
            offset = meanY - slope * meanX;
        }
    }
}
