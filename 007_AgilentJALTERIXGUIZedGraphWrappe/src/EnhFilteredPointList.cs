using System.Collections.Generic;
using System;

namespace Agilent.JALTERIX.GUI.ZedGraphWrapper
{
   /// <summary>
   /// Enhances <see cref="PointListFilter"/> by providing a raw-data-container.
   /// </summary>
   public class EnhFilteredPointList : PointListFilter, IPointListDataSource
   {
      /// <summary>
      /// The X-Container
      /// </summary>
      private List<double> mX;
      /// <summary>
      /// the y value container
      /// </summary>
      private List<double> mY;


      //---- Constructors ----//
      /// <summary>
      /// Default constructor allocates empty raw containers.
      /// </summary>
      public EnhFilteredPointList()
      {
         // The list is its own data source. Every constructor must set mDataIF, because the base
         // class throws or dereferences when it is null.
         mDataIF = this;
         mX = new List<double>();
         mY = new List<double>();
      }
      /// <summary>
      /// Creates a filter container for IPointList and fills the container with given y values.
      /// </summary>
      /// <param name="yValues"></param>
      public EnhFilteredPointList(double[] yValues)
      {
         mDataIF = this;
         mX = new List<double>();
         mY = new List<double>();
         // X values are the indices 0, 1, 2, ..., which makes this data equidistant with a step of
         // 1.
         double nr = 0;
         foreach (double val in yValues)
         {
            Add(nr, val);
            nr = nr + 1;
         }
      }
      /// <summary>
      /// Constructs a copy from bothx and y containers.
      /// </summary>
      /// <param name="rhs"></param>
      public EnhFilteredPointList(EnhFilteredPointList rhs)
      {
         mDataIF = this;
         mX = new List<double>();
         mY = new List<double>();
         double valx, valy;
         // The values are copied element by element, so the clone shares no list with rhs. The
         // view indices and bounds of rhs are not copied.
         foreach (double val in rhs.mX)
         {
            valx = val;
            mX.Add(valx);
         }
         foreach (double val in rhs.mY)
         {
            valy = val;
            mY.Add(valy);
         }
      }


      //---- IMPLEMENT INTERCE OF IPointListDataSource ----//
      /// <summary>
      /// Number of elements in cointainer (x and y cont are alsways in sync)
      /// </summary>
      public int NumRawPoints { get { return mX.Count; } }


      /// <summary>
      /// gets the val-pair at given position
      /// </summary>
      /// <param name="pos"></param>
      /// <param name="x"></param>
      /// <param name="y"></param>
      /// <returns></returns>
      public bool GetRawPointAt(int pos, out double x, out double y)
      {
         // Both lists are checked because SetRaw(List, List) can leave them with different
         // lengths.
         if ((pos <= -1) ||
             (pos >= mX.Count) ||
             (pos >= mY.Count))
         {
            x = 0.0;
            y = 0.0;
            return false;
         }
         try
         {
            x = mX[pos];
            y = mY[pos];
            return true;
         }
         catch (System.ArgumentOutOfRangeException)
         {

         }
         x = 0.0;
         y = 0.0;
         return false;
      }


      #region IClonable Members

      /// <summary>
      /// Returns a clone object of this object.
      /// </summary>
      /// <returns></returns>
      public new object Clone()
      {
         return new EnhFilteredPointList(this);
      }

      #endregion

      //---- SOME MORE METHODS TO EDIT valPair-POINT cloud FOR THIS CLASS ----//
      /// <summary>
      /// Adds val-pair at end of cloud.
      /// </summary>
      /// <param name="x"></param>
      /// <param name="y"></param>
      public void Add(double x, double y)
      {
         mX.Add(x);
         mY.Add(y);
      }

      /// <summary>
      /// Trims all points before the last <code>numElements</code>
      /// </summary>
      /// <param name="numElements"></param>
      public void TrimTo(int numElements)
      {
         int indx;

         // Example: 120 points with TrimTo(100) removes the first 20. A count at or below
         // numElements is left untouched.
         indx = mX.Count - numElements;
         if (indx > 0)
         {
            // The same range is removed from both lists to keep x and y paired.
            mX.RemoveRange(0, indx);
            mY.RemoveRange(0, indx);
         }
      }

      /// <summary>
      /// Clears to point cloud.
      /// </summary>
      public void Clear()
      {
         mX.Clear();
         mY.Clear();
         // TrimExcess releases capacity, so refilling after Clear reallocates the lists.
         mX.TrimExcess();
         mY.TrimExcess();
      }
      /// <summary>
      /// Returns container size.
      /// </summary>
      /// <returns></returns>
      public int GetRawCount()
      {
         return mX.Count;
      }


      /// <summary>
      /// Provides the val-pair at given position.
      /// </summary>
      /// <param name="pos"></param>
      /// <param name="x"></param>
      /// <param name="y"></param>
      /// <returns></returns>
      public bool GetRaw(int pos, out double x, out double y)
      {
         if ((pos < 0) || (pos >= mX.Count))
         {
            x = 0;
            y = 0;
         }
         else
         {
            x = mX[pos];
            y = mY[pos];
            return true;
         }
         return false;
      }


      /// <summary>
      /// Get out x and y list.
      /// </summary>
      /// <param name="x"></param>
      /// <param name="y"></param>
      public void GetRaw(out List<double> x, out List<double> y)
      {
         // The internal lists are handed out directly. Any change a caller makes to them alters
         // this data and can break the x/y pairing.
         x = mX;
         y = mY;
      }


      /// <summary>
      /// Sets a value pair at given position.
      /// </summary>
      /// <param name="pos"></param>
      /// <param name="x"></param>
      /// <param name="y"></param>
      /// <returns></returns>
      public bool SetRaw(int pos, double x, double y)
      {
         if ((pos < 0) || (pos >= mX.Count))
            return false;
         mX[pos] = x;
         mY[pos] = y;
         return true;
      }

      /// <summary>
      /// Sets the pointlistFilter x and y.  Please set before Graphe.Add(...) to get the display updated.
      /// </summary>
      /// <param name="x"></param>
      /// <param name="y"></param>
      public void SetRaw(List<double> x, List<double> y)
      {
         // Copies are stored, so later changes to the caller's lists have no effect here. Lengths
         // are not checked.
         mX = new List<double>(x);
         mY = new List<double>(y);
      }



   }
}
