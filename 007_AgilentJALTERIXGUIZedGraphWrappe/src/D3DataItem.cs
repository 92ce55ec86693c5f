using System;
using System.Drawing;

using ZedGraph;



namespace Agilent.JALTERIX.GUI.ZedGraphWrapper {
    /// <summary>
    /// A D3DataItem is a 3rd dimension version of the LinItem.
    /// It hsa all its funcionality plus data can be added in the 3rd dimension and
    /// will yield respective gray/color values for the format ZZ.
    /// ALL ZZ DATA must be in the interval [0,1].
    /// However the displayed intesity however can be spread over the min/max values of z
    /// or can directly be taken from the Z-value.
    /// If AutoRangeZ ir true, the value range for the intensities are taken from min/max data.
    /// If it is false those values can be set via member function.
    /// </summary>
    /// 

    public class D3DataItem : LineItem, ICloneable {
        /// <summary>
        /// Three dimensional Copy Constructor. 
        /// Called when the system copies the graphics object of the GUI
        /// </summary>
        /// <param name="rhs"> Object that is not initialized yet.</param>

        public D3DataItem (D3DataItem rhs) : base (rhs) {
		minX = rhs.minX;
		minY = rhs.minY;
		minZ = rhs.minZ;
		maxX = rhs.maxX;
		maxY = rhs.maxY;
		maxZ = rhs.maxZ;
		minDistX = rhs.minDistX;
		minDistY = rhs.minDistY;
		grayMax = rhs.grayMax;
		grayMin = rhs.grayMin;
		autoRangeZ = rhs.autoRangeZ;
		useLogColorScale = rhs.useLogColorScale;
		eps = rhs.eps;
		// Copying the cache flag lets the copy reuse the extrema and spacing above without
		// rescanning its points.
		mMinMaxCalculated = rhs.mMinMaxCalculated;
        }

        /// <summary>
        /// Function needed for the clone tmplate as imlemented in ZedGraph but
        /// dismissed when the above constructor was applied. It is called when the 
        /// object that holds the object is to be cloned.
        /// </summary>
        object ICloneable.Clone () {
            // Cloning through ICloneable returns a D3DataItem, so the copy keeps the Z range,
            // scale and spacing settings.
            return new D3DataItem (this);
        }
        /// <summary>
        /// Main constructor for applications.
        /// </summary>
        /// <param name="label"> describes data</param>
        public D3DataItem (string label, double epsilon) : base(label) {
            eps = epsilon;
            // Defaults are auto Z range and log color scale. With log on, Z values and the range
            // minimum must be positive, because PseudoColor takes the log of gray / grayMin.
            autoRangeZ = true;
            useLogColorScale = true;
	}


        /// <summary>
        ///  This function adds a 3D point to the 3 dimensional data item.
        /// </summary>
        /// <param name="x"> intensity</param>
        /// <param name="y"> intensity</param>
        /// <param name="z"> intensity </param>
        public void Add3DPoint (double x, double y, double z) {
            PointPair pointPair = new PointPair(x,y,z);
            Add3DPoint(pointPair);
        }

        public void Add3DPoint (PointPair pointPair) {
            // An added point can change the extrema and spacing, so the next Draw or ScaleAxes
            // rescans.
            mMinMaxCalculated = false;
            AddPoint(pointPair);
        }

        /// <summary>
        ///  Cleamn  function to test if the 3d Data Item has 
        /// any elements .
        /// </summary>
        /// <returns> True if the structure is empty.</returns>
        public bool IsEmpty () {
            if (_points.Count > 0) return false;
            return true;
        }
        /// <summary>
        /// See ZedGraph documentation for description. This fucntion contains the
        /// necessary code to scale the x and y axes and to draw the three dimentional
        /// shapes --along with the gray levels.
        /// 
        /// Note that shapes are rectancgles now and one really has to scale the x/y first
        /// individually then overload later.
        /// </summary>
        /// <param name="g"> The graphics object to draw things onto.</param>
        /// <param name="pane"> see ZedGraph documentation.</param>
        /// <param name="pos"> see ZedGraph documentation</param>
        /// <param name="scaleFactor"> see ZedGraph documentation</param>
        public override void Draw (Graphics g, ZedGraph.GraphPane pane, int pos, float scaleFactor) {
            // An empty list would leave the extrema at their sentinel values, so nothing is drawn.
            if (Points.Count == 0)
                return;

            ZedGraph.Axis xAxis = GetXAxis(pane);
            ZedGraph.Axis yAxis = GetYAxis(pane);

            // Tile size and color range depend on the cached scan, so it must be current before
            // sizing.
            CalcMinMaxDistOfPointList();
            
            // A tile is as wide and tall in pixels as the smallest point spacing, so neighbouring
            // tiles on a regular grid touch without overlapping.
            float pixelWidth = (float) Math.Abs(xAxis.Scale.Transform(0.0) - xAxis.Scale.Transform(minDistX));    
            float pixelHeight = (float) Math.Abs(yAxis.Scale.Transform(0.0) - yAxis.Scale.Transform(minDistY));   

            for(int i = 0; i < Points.Count; ++i) {
                PointPair pointPair = Points[i];
				// Each tile is centered on its point. The left edge is at X - minDistX/2, and
				// because pixel y grows downward the top edge is at Y + minDistY/2. With spacing
				// 0.5, a point at x=2 covers 1.75 to 2.25.
				float xpixRect = xAxis.Scale.Transform(pointPair.X - minDistX/2);
				float ypixRect = yAxis.Scale.Transform(pointPair.Y + minDistY/2);
				// The brush holds a GDI handle, so it is disposed after each tile.
				using (SolidBrush brush = new SolidBrush(PseudoColor(pointPair.Z))) {
                    g.FillRectangle(brush, xpixRect, ypixRect, pixelWidth, pixelHeight);
                }
            }
        }
        /// <summary>
        /// See ZedGraph code, necessary to prevent crashes by switching off default legend display.
        /// </summary>
        /// <param name="g"></param>
        /// <param name="pane"></param>
        /// <param name="rect"></param>
        /// <param name="scaleFactor"></param>
        public override void DrawLegendKey(Graphics g, ZedGraph.GraphPane pane, RectangleF rect, float scaleFactor) {
			// No key is drawn, and the legend of the whole pane is hidden, which also removes the
			// entries of other curves on it.
			pane.Legend.IsVisible = false;
    	}

        /// <summary>
        /// See ZedGraph documentation for use of function. 
        /// There only to prevent intereferences with ZedGraph defaults/interference with
        /// multiple use of the classes functions.
        /// </summary>
        /// <param name="pane"></param>
        /// <param name="i"></param>
        /// <param name="coords"></param>
        /// <returns></returns>
		public override bool GetCoords(GraphPane pane, int i, out string coords) {
            return (base.GetCoords(pane, i, out coords));
        }
        /// <summary>
        /// Function returns the min max x/y values as well as the minmal distance between
        /// a point and the closest neighbour. A better function would also consider
        /// Delta_x vs Delta_y min and max distances to deal will data with strongly
        /// unequal locations as for example in pseudo optical densinty data where 
        /// the vertical densiry is not continous, thus producing empty white spaces between
        /// the drawn pixels. 
        /// </summary>
        private void CalcMinMaxDistOfPointList() {
            // Results stay cached until a point is added or the log setting changes. The pair loop
            // is quadratic: 1000 points give about 500,000 comparisons.
            if (!mMinMaxCalculated) {
                minX = double.MaxValue;
                minY = double.MaxValue;
                minZ = double.MaxValue;
                maxX = double.MinValue;
                maxY = double.MinValue;
                maxZ = double.MinValue;
                minDistX = double.MaxValue;
                minDistY = double.MaxValue;
                if (Points == null) {
                    minX = 0; minY = 0; minZ = 0;
                    maxX = 1; maxY = 1; maxZ = 1;
                    minDistX = 1; minDistY = 1;
                } else {
                    for (int i = 0; i < Points.Count; i++) {
                        PointPair pointPair = Points[i];
                        minX = Math.Min(minX, pointPair.X);
                        minY = Math.Min(minY, pointPair.Y);
                        minZ = Math.Min(minZ, pointPair.Z);
                        maxX = Math.Max(maxX, pointPair.X);
                        maxY = Math.Max(maxY, pointPair.Y);
                        maxZ = Math.Max(maxZ, pointPair.Z);
                        for (int j = i+1; j < Points.Count; j++) {
                            PointPair pointPair2 = Points[j];
                            // Differences at or below eps count as the same column or row, so
                            // small jitter cannot shrink the tiles. With eps 1e-6, x values 1.0
                            // and 1.0000001 add no spacing.
                            if (Math.Abs(pointPair.X - pointPair2.X) > eps)
                                minDistX = Math.Min(minDistX, Math.Abs(pointPair.X - pointPair2.X));
                            if (Math.Abs(pointPair.Y - pointPair2.Y) > eps)
                                minDistY = Math.Min(minDistY, Math.Abs(pointPair.Y - pointPair2.Y));
                            
                        }
                    }
                    // Lets cover the rare case where all the points are the same, and our min/max = 0,0
                    if (minDistX == double.MaxValue) minDistX = 1.0;
                    // A single point, or points that all share one coordinate, leave no spacing,
                    // so 1.0 is used instead.
                    if (minDistY == double.MaxValue) minDistY = 1.0;
                    // A manual range set by SetRangeZ(min, max) survives the rescan.
                    if (autoRangeZ) {
                        SetRangeZ();
                    }
                    mMinMaxCalculated = true;
                }
            }
        }

        /// <summary>
        ///  Routine to drive the pseudo coloring. While it looks more complicated than it should
        ///  this is a plain copy of the original pseudo colors scale as implemented in JALTERIX GUI
        ///  All gray values inside the box interval are mapped to colors taht are relative of this.
        /// </summary>
        /// <param name="gray"> range [0,1] </param>
        /// <returns> color mappped from the gray value </returns>
        private System.Drawing.Color PseudoColor(double gray) {
            double r, d;
            byte red, green, blue;
            // This maps gray to d, where 0 and 1 are the ends of the range. Log example: a range
            // of 0.01 to 1 and gray 0.1 give d = log 10 / log 100 = 0.5.
            // A flat range (all z equal) would give 0/0; its value takes the low end of the scale.
            if (gray == grayMin && grayMax == grayMin)
                d = 0;
            else if (useLogColorScale)
			d = Math.Log (gray / grayMin) / Math.Log (grayMax / grayMin);
		else
			d = (gray - grayMin) / (grayMax - grayMin);

		// Values below the range show as dark gray and values above it as light gray, outside the
		// color scale.
		if (d < 0)
			return System.Drawing.Color.FromArgb (255, 100, 100, 100);
		if (d > 1.0)
			return System.Drawing.Color.FromArgb (255, 230, 230, 230);
		// A d in [0,1] becomes an angle of 0.5 to 5.5 radians along the sine/cosine color cycle.
		// For example, d = 0 gives r = 0.5 and the color (66, 15, 188).
		r = (d * 5.0) + 0.5;
		red = (byte)(127.5 * (1 - Math.Sin (r)));
		green = (byte)(127.5 * (1 - Math.Cos (r)));
		blue = (byte)(127.5 * (1 + Math.Sin (r)));
		return System.Drawing.Color.FromArgb (red, green, blue);
	}

        public void ScaleAxes (LanviMexControl agc) {
			CalcMinMaxDistOfPointList();
			// Half a spacing of padding on each side keeps the edge tiles fully visible. Points
			// from 0 to 10 with spacing 2 give an axis from -1 to 11.
			agc.GraphPane.XAxis.Scale.Max = maxX + minDistX / 2;
			agc.GraphPane.XAxis.Scale.Min = minX - minDistX / 2;
			agc.GraphPane.YAxis.Scale.Max = maxY + minDistY / 2;
			agc.GraphPane.YAxis.Scale.Min = minY - minDistY / 2;
			// AxisChange recomputes the axis layout before the forced repaint.
			agc.AxisChange();
			agc.Invalidate();
			agc.Refresh();
		}

        /// <summary>
        /// Public function to enable automatic range detection of min max for the intensity
        /// mapping
        /// </summary>
        public void SetRangeZ() {
			autoRangeZ = true;
			// This copies the Z extremes from the last scan.
			grayMax = maxZ;
			grayMin = minZ;
		}

        /// <summary>
        ///  Sets min and max values for the rendered intensity data
        /// </summary>
        /// <param name="min"> lower range of gray values</param>
        /// <param name="max"> upper range of gray values</param>
        public void SetRangeZ (double min, double max) {
			// Turning auto range off keeps later rescans from replacing these bounds.
			autoRangeZ = false;
			grayMax = max;
			grayMin = min;
		}

        /// <summary>
        ///  Sets log scale on or off for gray scale rendering
        /// </summary>
        /// <param name="TrueFalse"> is a tmplate for a boolean. True -> log on. False -> Linear Scale.</param>
        public void SetLogScaleZ (bool TrueFalse) {
			useLogColorScale = TrueFalse;
			// Clearing the cache makes the next Draw or ScaleAxes rescan.
			mMinMaxCalculated = false;
		}

        public double GetRangeZmin() {
            return grayMin;
        }

        public double GetRangeZmax() {
            return grayMax;
        }


        /*
         **
         ** Private data and vars.
         **
         */
        private double minX;
        private double minY;
        private double minZ;
        private double maxX;
        private double maxY;
        private double maxZ;
        private double minDistX;
        private double minDistY;
        private double grayMax;
        private double grayMin;
        private bool   autoRangeZ;
        private bool   useLogColorScale;
        private double eps;
        private bool   mMinMaxCalculated = false ;

    }
}
