using System;
using System.Collections.Generic;
using ZedGraph;

namespace Agilent.JALTERIX.GUI.ZedGraphWrapper
{
   /// <summary>
   /// Implements ZedGraph's IpointList-interface, which allows to separate
   /// data (u might deposit data within child-class)
   /// from the drawing-procedure, which will be handled by ZedGraph.
   /// 
   /// This class realises a sorting-algo for incomming point-lists,
   /// to parse and then sent to the chart as NOT irregular points.
   /// (see. ZedGraph.LineItem - irregular type)
   /// On the way 'inside the filter' the filter uses the tool-kit points.
   /// 
   /// Within this class there can be realized the algo-zoo for filters. For example
   /// reducing equidistant point-clouds, constant scrolling-filters, up to
   /// non-equidistant signal-processing filters like min/max sensitiv
   /// </summary>
   public class PointListFilter : IPointList, ICloneable
   {

      /// <summary>
      /// Define a interface to a data source. It will be inherited by the child classes.
      /// </summary>
      protected IPointListDataSource mDataIF = null;

      protected int mNumViewPts = -1; //Parse-point display; negative value = uninitialized
      protected int mViewFirstIdx = -1; // first point to be rendered; negative value = uninitialized
      protected int mViewLastIdx = -1; // LAST point to be rendered; negative value = uninitialized
      private double mMinX = 0;
      private double mMaxX = 0;

      /// <summary>
      /// defines if data are from type it's xvalue in equidistant intervals
      /// </summary>
      public Boolean IsEquidistantData = true;

      //------------------------------------------------------------------------->
      // constructors
      //------------------------------------------------------------------------->
      /// <summary>
      /// Default constructor. Currently can't be accessed by the public (needed to implement IClonable)
      /// </summary>
      protected PointListFilter()
      {
         mDataIF = null;
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="dataIF"></param>
      private PointListFilter(IPointListDataSource dataIF)
      {
         mDataIF = dataIF;
      }
      /// <summary>
      /// Copy-Constructor
      /// </summary>
      /// <param name="src"></param>
      private PointListFilter(PointListFilter src)
      {
         this.mDataIF = src.mDataIF;
         this.mNumViewPts = src.mNumViewPts;
         this.mViewFirstIdx = src.mViewFirstIdx;
         this.mViewLastIdx = src.mViewLastIdx;
         this.mMinX = src.mMinX;
         this.mMaxX = src.mMaxX;
         this.IsEquidistantData = src.IsEquidistantData;
      }

      public int Count
      {
         get
         {
            int numRaw;
            int len;

            if (mDataIF == null)
               throw new NullReferenceException("Missed to initialize mDataIF. Must be set before first access!");

            // After SetBounds with maxPts 0, the list reports empty without touching the data.
            if (mNumViewPts == 0)
               return 0;

            // The limits only apply when both view indices are set. Otherwise every raw point is
            // reported, undecimated.
            numRaw = mDataIF.NumRawPoints; // if mViewFirstIdx < 0 or mViewLastInx < 0 we whish to plot all available data
            if ((mViewFirstIdx >= 0) && (mViewLastIdx >= 0))
            {
               len = mViewLastIdx - mViewFirstIdx + 1;
               // if there are more data filled ->limit to filled raw-data
               if (numRaw > len)
                  numRaw = len;
               // both in one code section for we need exact point value of 'numViewPts' or none
               if (numRaw > mNumViewPts)
                  numRaw = mNumViewPts;
            }
            return numRaw;
         }
      }

      public PointPair this[int index]
      {
         get
         {
            double yValue, xValue;
            int indLen, pt, ptSel;
            double sign;

            if ((mViewFirstIdx >= 0) && (mViewLastIdx >= 0))
            {
               if (mNumViewPts > 0)
               {

                  indLen = mViewLastIdx - mViewFirstIdx + 1;

                  //---> perform indice-filter if we want plot more points then we can see 
                  if (indLen > mNumViewPts)
                  {
                     // Maps the screen slot to a raw index, spreading indLen raw points over
                     // mNumViewPts slots. Example: first=0, indLen=1000, 100 slots, index 7 gives
                     // pt=70.
                     pt = mViewFirstIdx + (int)(((double)index * indLen) / mNumViewPts);
                     ptSel = pt;
                     if (index >= 0)
                     {
                        // Even slots take the largest y and odd slots the smallest, so each pair
                        // of slots keeps a peak and a dip. Averaging would flatten narrow spikes.
                        if ((index % 2) == 0)// parse for maximum
                        {
                           sign = double.MinValue;
                           // The window reaches one step back and one step forward (step = indLen
                           // / mNumViewPts, 10 in the example). Indices outside the raw data are
                           // skipped because GetRawPointAt returns false for them.
                           for (int i = pt - indLen / mNumViewPts; i <= pt + indLen / mNumViewPts; i++)
                              if (mDataIF.GetRawPointAt(i, out xValue, out yValue))
                              {
                                 if (yValue > sign)
                                 {
                                    ptSel = i;
                                    sign = yValue;
                                 }
                              }
                        }
                        else //parse for minimum
                        {
                           sign = double.MaxValue;
                           // The minimum window only looks forward, two steps from pt. Windows can
                           // overlap, so a raw point may be chosen for more than one slot.
                           for (int i = pt; i <= pt + 2 * (indLen / mNumViewPts); i++)
                              if (mDataIF.GetRawPointAt(i, out xValue, out yValue))
                              {
                                 if (yValue < sign)
                                 {
                                    ptSel = i;
                                    sign = yValue;
                                 }
                              }
                        }

                        // From here on, index holds a raw index, not a slot number. The final
                        // lookup below reads the selected point.
                        index = ptSel;
                     }
                  }
                  else
                  {
                     // No decimation is needed when the range fits the slots. The slot index is
                     // only shifted to the start of the visible range.
                     index = index + mViewFirstIdx;
                  }
               }
            }

            //send dummy values if line is cleared.
            if (mDataIF.GetRawPointAt(index, out xValue, out yValue))
               return new PointPair(xValue, yValue);
            else
               return new PointPair(double.MaxValue, double.MaxValue);
         }
      }

      #region IClonable Members
      /// <summary>
      /// Clones
      /// </summary>
      /// <returns></returns>
      public object Clone()
      {
         return new PointListFilter(this);
      }
      #endregion

      public void SetBounds(double minX, double maxX, int maxPts)
      {
         double absMin, other, absMax, xValue;
         int idxMin, idxMax;

         // The requested range is stored before any clamping. The non-equidistant paths filter by
         // these raw x values.
         mMinX = minX;
         mMaxX = maxX;
         // initialize mViewFirst and mViewLast and mViewMax for more speed getting values
         if (mDataIF.NumRawPoints > 1)
         {
            //search start and endpoint inside the raw-data for updating
            if (IsEquidistantData == false)
            { // choose all data
               mViewFirstIdx = 0;
               mViewLastIdx = mDataIF.NumRawPoints - 1;
               mNumViewPts = mDataIF.NumRawPoints;

            }
            else
            { // average data algorithmus
               // Decimation only takes place in the equidistant case. Non-equidistant data is
               // shown in full.
               mNumViewPts = maxPts;

               mDataIF.GetRawPointAt(0, out absMin, out other);
               mDataIF.GetRawPointAt(mDataIF.NumRawPoints - 1, out absMax, out other);
               // The step is derived from the first and last x, so it assumes a constant spacing.
               // Example: x from 0 to 99 over 100 points gives a step of 1.0.
               xValue = (absMax - absMin) / (mDataIF.NumRawPoints - 1);

               if (minX < absMin)
                  minX = absMin;
               if (maxX > absMax)
                  maxX = absMax;

               // The first index rounds down, and the last index is counted back from the end and
               // also rounds down. This way the visible range never loses a partial point at
               // either edge.
               idxMin = (int)((minX - absMin) / xValue);
               idxMax = mDataIF.NumRawPoints - 1 - (int)((absMax - maxX) / xValue);

               // The first index is capped at NumRawPoints, not NumRawPoints-1. GetCurrentVals
               // limits its count against NumRawPoints for this reason.
               idxMin = Math.Max(Math.Min(idxMin, mDataIF.NumRawPoints), 0);
               idxMax = Math.Max(Math.Min(idxMax, mDataIF.NumRawPoints - 1), 0);

               mViewFirstIdx = idxMin;
               mViewLastIdx = idxMax;
            }
         }
      }

      /// <summary>
      /// Returns all y (double) values between the selected xMin and Max values.
      /// </summary>
      /// <returns>array With all Y values between the given X Min Max</returns>
      public double[] GetCurrentYVals()
      {
         int j, i;
         double[] result;
         double nu;

         // Equidistant reads go by index and depend on SetBounds having run. With unset indices
         // (-1), the array is sized for a single point.
         if (IsEquidistantData)
         {
            j = 0;
            i = mViewFirstIdx;
            result = new double[mViewLastIdx - mViewFirstIdx + 1];
            while (i <= mViewLastIdx)
               mDataIF.GetRawPointAt(i++, out nu, out result[j++]);
            return result;
         }
         else
         {
            List<double> xValues = new List<double>();
            double valx;
            i = 0;
            // This path walks the data in order and stops at the first x above the range, so it
            // relies on x rising.
            while (mDataIF.GetRawPointAt(i++, out valx, out nu))
            {
               if (valx > mMaxX)
                  return xValues.ToArray();
               else if (valx >= mMinX)
                  xValues.Add(nu);
            }
            return xValues.ToArray();
         }
      }

      public List<PointPair> GetCurrentVals()
      {
         List<PointPair> xValues = new List<PointPair>();
         int i;
         int count;
         double xVal, yVal;

         // Before SetBounds the view is unset and every raw point is shown, as in Count.
         if ((mViewFirstIdx < 0) || (mViewLastIdx < 0))
            return GetRawValRange(double.MinValue, double.MaxValue);
         if (IsEquidistantData)
         {
            // A view holding exactly one point (first == last) returns an empty list here.
            if (mViewLastIdx > mViewFirstIdx)
            {
               count = mViewLastIdx - mViewFirstIdx + 1; // pt no. fst..last
               if (mViewFirstIdx + count > mDataIF.NumRawPoints)
                  count = mDataIF.NumRawPoints - mViewFirstIdx;
               i = mViewFirstIdx;
               while (i < mViewFirstIdx + count)
               {
                  mDataIF.GetRawPointAt(i, out xVal, out yVal);
                  xValues.Add(new PointPair(xVal, yVal));
                  i++;
               }
            }
            return xValues;
         }
         else
         {
            return GetRawValRange(mMinX, mMaxX);
         }
      }

      public List<PointPair> GetRawValRange(double startXVal, double endXVal)
      {
         List<PointPair> xValues = new List<PointPair>();
         double valx, nu;
         int i = 0;
         // The scan stops at the first x beyond endXVal, so x must be ascending for the result to
         // be complete.
         while (mDataIF.GetRawPointAt(i++, out valx, out nu))
         {
            if (valx > endXVal)
               return xValues;
            else if (valx >= startXVal)
               xValues.Add(new PointPair(valx, nu));
         }
         return xValues;
      }

      /// <summary>
      /// gets the maximum X value from dataIF
      /// </summary>
      /// <returns></returns>
      public double GetRawMaxX()
      {
         double xValue = 0.0;
         double nu = 0.0;
         // An empty source returns 0.0 rather than failing.
         if (mDataIF.NumRawPoints != 0)
            mDataIF.GetRawPointAt(mDataIF.NumRawPoints - 1, out xValue, out nu);
         return xValue;
      }

      public double GetRawMinX()
      {
         double xValue = 0.0;
         double nu = 0.0;
         if (mDataIF.NumRawPoints != 0)
            mDataIF.GetRawPointAt(0, out xValue, out nu);
         return xValue;
      }

  
   }
}
