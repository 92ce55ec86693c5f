/*
 * Extends the ZedGraph control with its own mouse handling for drag zoom, pan and wheel zoom,
 * several y-axis auto-scaling modes, a single-visible-y-axis mode with an active curve,
 * timer-driven auto-scroll along X, CSV export and extra context-menu entries. The mouse down,
 * move and up handlers share the drag fields (_isZooming, _isPanning, _dragPane, _dragAxis,
 * _dragStartPt, _dragEndPt) and the pending _zoomState, which is saved on press and pushed onto
 * the pane's zoom stack once a drag has changed the view. The wheel, drag, y-axis dialog and
 * unzoom paths end in SendZoomEvent, which may switch _AutoScaleMode off, re-runs AxisChange and
 * raises both zoom events. Changes of the X range go through SetXScaleRange, so PointListFilter
 * sources receive the new bounds before the axis is fixed. The overridden AxisChange replaces
 * ZedGraph's y scaling unless the mode is ZedGraphDefaultScaling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.ComponentModel;
using System.Globalization;
using System.IO;

using ZedGraph;

using Agilent.JALTERIX.GUI.ZedGraphWrapper.Resources;


namespace Agilent.JALTERIX.GUI.ZedGraphWrapper
{
    ///////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Wrapper component over <see cref="ZedGraphControl">ZedGraphControl</see>. 
    /// It provides additional functionality useful for Agilent applications. 
    /// For example:
    /// <code>
    /// Agilent.JALTERIX.GUI.ZedGraphWrapper.LanviMexControl lanviMex1 = new LanviMexControl();
    /// </code>
    /// <para>
    /// Display the Agilent.JALTERIX.GUI.ZedGraphWrapper.LanviMexControl object within a Windows form:
    /// </para>
    /// <code>
    /// 	if (!this.Controls.Contains(lanviMex1))
    ///       this.Controls.Add(lanviMex1);
    /// </code>
    /// </summary>
    ///////////////////////////////////////////////////////////////////////
    public class LanviMexControl : ZedGraphControl
    {
        #region private event
        /// <summary>
        /// The event that will be triggered if the <see cref="LanviMexControl">LanviMexControl</see>
        /// is zoomed.
        /// </summary>
        private ZoomEventHandler zoomEvent;
        #endregion private event
        #region member fields

        /// <summary>
        /// Backing delegate of the second zoom event declared further down; SendZoomEvent raises it
        /// with the original sender of the change, ahead of the hidden ZoomEvent.
        /// </summary>
        private ZoomEventHandlerAgilent m_zoomEventAgilent;

        /// <summary>
        /// internal member field for property ShowAutoScaleMenuItem
        /// </summary>
        private bool _ShowAutoScaleMenuItem;
        /// <summary>
        /// internal member field for property ShowAutoScrollMenuItem
        /// </summary>
        private bool _ShowAutoScrollMenuItem;
        /// <summary>
        /// internal member field for property ShowZoomFullMenuItem
        /// </summary>
        private bool _ShowZoomFullMenuItem;
        /// <summary>
        ///  internal member field for property ShowExportCSVMenuItem
        /// </summary>
        private bool _ShowExportCSVMenuItem;
        /// <summary>
        ///  internal member field for property DoAutoScroll
        /// </summary>
        private bool _DoAutoScroll;
        /// <summary>
        ///  internal member field for property DoAutoUpdate
        /// </summary>
        private bool _DoAutoUpdate;

        /// <summary>
        /// An extra text element to be shown in the lower left corner of 
        /// the GraphPane
        /// </summary>
        private TextObj _InfoTextObj;

        /// <summary>
        /// The axis that is currently panned, null if the whole pane is panned
        /// </summary>
        private Axis _dragAxis = null;

        /// <summary>
        /// True from a pan-qualified mouse press until mouse up; while it is set, MouseMoveHandler
        /// shifts scales through HandlePanMove.
        /// </summary>
        private bool _isPanning = false;

        /// <summary>
        /// True from a zoom-qualified press inside the chart rect until mouse up; while it is set,
        /// moves redraw the rubber-band frame and mouse up applies it in HandleZoomFinish.
        /// </summary>
        private bool _isZooming = false;

        /// <summary>
        /// When true, only the y axis of the active curve is shown; the context-menu toggle updates
        /// visibility as well, while the SingleYAxisMode setter only stores the flag.
        /// </summary>
        private bool _SingleYAxisMode = false;
        /// <summary>
        /// Backing field of ShowYAxisReductionMenuItem; it only decides whether the single-axis
        /// toggle appears in the context menu.
        /// </summary>
        private bool _EnableSingleYAxisMode = false;
        private bool _MouseClickSelectsActiveCurve = false;
        /// <summary>
        /// Index into GraphPane.CurveList of the active curve, or -1 when none is active;
        /// SetActiveCurve stores valid indexes and AddCurve clamps it to the last curve.
        /// </summary>
        private int _SelectedAxis = 0;
        /// <summary>
        /// Palette the two-argument AddCurve cycles through by curve count, so the eleventh curve
        /// reuses the first color.
        /// </summary>
        private static readonly Color[] COLORS =
            new Color[]{
         Color.Red,
         Color.Blue,
         Color.Green,
         Color.Orange,
         Color.DarkMagenta,
         Color.DarkTurquoise,
         Color.DeepPink,
         Color.YellowGreen,
         Color.Purple,
         Color.BlueViolet};

        /// <summary>
        /// Template cloned into each normal legend label; the constructor derives it from the
        /// legend font with size 9 and no rotation.
        /// </summary>
        private FontSpec _LegendFontSpec;
        /// <summary>
        /// Template for the active curve's legend label: a bold, underlined clone of
        /// _LegendFontSpec made in the constructor.
        /// </summary>
        private FontSpec _LegendFontSpecActiveCurve;
        /// <summary>
        /// Widths applied by SetActiveCurve in single y-axis mode only, this one to inactive line
        /// curves and _LineWidthActiveCurve to the active one.
        /// </summary>
        private int _LineWidth = 1;
        private int _LineWidthActiveCurve = 1;

        /// <summary>
        /// Client-coordinate drag anchor; HandlePanMove moves it to the latest mouse point after
        /// every step, while a zoom drag keeps it at the press point.
        /// </summary>
        private Point _dragStartPt;
        /// <summary>
        /// Opposite corner of the zoom frame, clamped to the chart rect; it starts one pixel right
        /// of and below the anchor.
        /// </summary>
        private Point _dragEndPt;
        /// <summary>
        /// Pane under the mouse at press time; MouseUpHandler only finishes a drag when it is set
        /// and clears it afterwards.
        /// </summary>
        private GraphPane _dragPane = null;
        /// <summary>
        /// Pending pre-change snapshot from ZoomStateSave; ZoomStatePush moves it onto a pane's
        /// zoom stack and clears it, so at most one snapshot is pending at a time.
        /// </summary>
        private ZoomState _zoomState = null;
        /// <summary>
        /// Selects how the overridden AxisChange scales the y axes; rubber-band zooms, pans and
        /// wheel zooms on a Y axis set it to AutoScaleOff through SendZoomEvent.
        /// </summary>
        private YAxisScaleMode _AutoScaleMode;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Assigning a new template does not restyle existing labels; it is cloned into them on the
        /// next SetActiveCurve or AddCurve call.
        /// </summary>
        [Bindable(false)]
        [Description("Defines font spec for non-active curves in case of single y-axis mode")]
        [Category("Agilent Extensions")]
        [NotifyParentProperty(true)]
        public FontSpec LegendFontSpec
        {
            get { return _LegendFontSpec; }
            set { _LegendFontSpec = value; }
        }

        /// <summary>
        /// Like LegendFontSpec, only picked up when SetActiveCurve runs again.
        /// </summary>
        [Description("Defines font spec for active curves in case of single y-axis mode")]
        [Bindable(false)]
        [Category("Agilent Extensions")]
        [NotifyParentProperty(true)]
        public FontSpec LegendFontSpecActiveCurve
        {
            get { return _LegendFontSpecActiveCurve; }
            set { _LegendFontSpecActiveCurve = value; }
        }

        /// <summary>
        /// Shows every y axis that belongs to the curve at the given CurveList index and hides all
        /// others; curves sharing that axis keep it visible. Example: curves A and B use axis 0 and
        /// C uses axis 1; index 1 shows axis 0 and hides axis 1. An index outside 0 to Count-1,
        /// including -1, leaves visibility unchanged.
        /// </summary>
        private void SetSingleYAxisVisibility(int axis)
        {
            if ((GraphPane.CurveList.Count > axis) && axis >= 0)
            {
                CurveItem SelectedCurve = GraphPane.CurveList[axis];
                foreach (CurveItem iCurve in GraphPane.CurveList)
                {
                    // The comparison is by axis reference, so a shared axis is set once per curve
                    // using it, always to the same value.
                    iCurve.GetYAxis(GraphPane).IsVisible = SelectedCurve.GetYAxis(GraphPane) == iCurve.GetYAxis(GraphPane);
                }
            }
        }

        /// <summary>
        /// Makes every y axis used by a curve visible again; axes that no curve uses keep their
        /// state.
        /// </summary>
        private void SetAllYAxisVisibility()
        {
            foreach (CurveItem iCurve in GraphPane.CurveList)
            {
                iCurve.GetYAxis(GraphPane).IsVisible = true;
            }
        }

        /// <summary>
        /// Read by SetActiveCurve only in single y-axis mode; a new value has no effect until
        /// SetActiveCurve runs again.
        /// </summary>
        [Bindable(false)]
        [NotifyParentProperty(true)]
        [Description("Defines line width for non-active curves in case of single y-axis mode")]
        [Category("Agilent Extensions")]
        public int LineWidth
        {
            get
            {
                return _LineWidth;
            }
            set
            {
                _LineWidth = value;
            }
        }

        [Category("Agilent Extensions")]
        [Description("Defines line width for active curve in case of single y-axis mode")]
        [NotifyParentProperty(true)]
        [Bindable(false)]
        public int LineWidthActiveCurve
        {
            get
            {
                return _LineWidthActiveCurve;
            }
            set
            {
                _LineWidthActiveCurve = value;
            }
        }

        /// <summary>
        /// Checked in SwitchSingleAxis_MouseDownEvent together with single y-axis mode, the left
        /// button and the Control key as the only modifier.
        /// </summary>
        [Description("Defines whether the active curve can be selected by mouse click (Left Button + CTRL, single y-axis mode only)")]
        [NotifyParentProperty(true)]
        [Category("Agilent Extensions")]
        [Bindable(false)]
        public bool MouseClickSelectsActiveCurve
        {
            get
            {
                return _MouseClickSelectsActiveCurve;
            }
            set
            {
                _MouseClickSelectsActiveCurve = value;
            }
        }

        #endregion member fields
        #region private methods

        /// <summary>
        /// Handler for the base control's own ZoomEvent, subscribed in the constructor: it pushes
        /// the current X range into any PointListFilter sources and re-raises the change through
        /// SendZoomEvent with the pane as sender.
        /// </summary>
        private void LanviMexControl_ZoomEvent(ZedGraphControl sender, ZoomState oldState, ZoomState newState)
        {
            this.SetXScaleRange(this.GraphPane.XAxis.Scale.Min, this.GraphPane.XAxis.Scale.Max);
            this.SendZoomEvent(this.GraphPane, oldState, newState);
        }

        /// <summary>
        /// Replaces the base press handling and picks one of three drags, checked in order: pan of
        /// a single axis when the press hits an axis, rubber-band zoom inside the chart rect, and
        /// whole-pane pan when nothing is hit. Each case needs the matching enable flags and one of
        /// the two configured button and modifier-key pairs.
        /// </summary>
        private bool MouseDownHandler(object sender, System.Windows.Forms.MouseEventArgs e)
        {

            Point mousePt = new Point(e.X, e.Y);

            // Find the master pane where the scroll occurred

            GraphPane pane = this.MasterPane.FindPane(mousePt);
            // Nothing starts when the press is outside every pane or the main pane has no curves.
            if ((pane != null) && (this.GraphPane.CurveList.Count > 0))
            {
                // Find the axis under this point
                object obj = null;
                int index = -1;
                // obj receives the nearest object under the point (an axis, curve, legend and so
                // on) or null; index is not used here.
                pane.FindNearestObject(mousePt, this.CreateGraphics(), out obj, out index);

                // Is this over an axis, then pan the axis
                if ((obj is Axis) && (this.IsEnableHPan || this.IsEnableVPan) &&
                    (((e.Button == this.PanButtons) && (Control.ModifierKeys == this.PanModifierKeys)) ||
                    ((e.Button == this.PanButtons2) && (Control.ModifierKeys == this.PanModifierKeys2))))
                {
                    _isPanning = true;
                    _dragStartPt = mousePt;
                    _dragPane = pane;
                    _dragAxis = (Axis)obj;
                    // The snapshot is taken before anything moves, so HandlePanFinish can compare
                    // against it and push it for undo.
                    this.ZoomStateSave(pane, ZedGraph.ZoomState.StateType.Pan);
                }

                // not over an axis, but still in the chart rect, set the "zoomIn" rectangle
                else if ((this.IsEnableHZoom || this.IsEnableVZoom) &&
                    pane.Chart.Rect.Contains(mousePt) &&
                       ((e.Button == this.ZoomButtons && Control.ModifierKeys == this.ZoomModifierKeys) ||
                        (e.Button == this.ZoomButtons2 && Control.ModifierKeys == this.ZoomModifierKeys2)))
                {
                    _isZooming = true;
                    _dragStartPt = mousePt;
                    _dragEndPt = mousePt;
                    // The one-pixel offset gives the first frame a 1x1 size before any mouse move.
                    _dragEndPt.Offset(1, 1);
                    _dragPane = pane;
                    this.ZoomStateSave(pane, ZedGraph.ZoomState.StateType.Zoom);
                }
                // otherwise (outside the chart, but in the pane rect) it's a pan
                else if (obj == null &&
                    (this.IsEnableHPan || this.IsEnableVPan) &&
                    ((e.Button == this.PanButtons && Control.ModifierKeys == this.PanModifierKeys) ||
                     (e.Button == this.PanButtons2 && Control.ModifierKeys == this.PanModifierKeys2)))
                {
                    // Whole-pane pan: _dragAxis stays null, which makes HandlePanMove shift all X
                    // and Y axes. This branch is reached only when no object lies under the press
                    // and the zoom case did not match.
                    _isPanning = true;
                    _dragStartPt = mousePt;
                    _dragPane = pane;
                    this.ZoomStateSave(pane, ZedGraph.ZoomState.StateType.Pan);
                }
            }
            // Always true, even when no drag starts, so the base control does no press processing
            // of its own; SwitchSingleAxis_MouseDownEvent, registered on the same event, still
            // runs afterwards.
            return true;
        }

        /// <summary>
        /// Drives an active drag and returns true; with no drag it returns false, so the base
        /// control keeps its normal mouse-move behavior.
        /// </summary>
        private bool MouseMoveHandler(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (this.MasterPane != null && (_isZooming || _isPanning))
            {
                base.SetCursor(e.Location);
                if (_isZooming)
                    HandleZoomMove(e.Location);
                if (_isPanning)
                    HandlePanMove(e.Location);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Completes a zoom or a pan, zoom taking precedence if both flags were set, then resets
        /// every drag field and the cursor whether or not a drag was active.
        /// </summary>
        private bool MouseUpHandler(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (this.MasterPane != null && _dragPane != null)
            {
                if (_isZooming)
                    HandleZoomFinish(sender, e);
                else if (_isPanning)
                    HandlePanFinish(_dragAxis);
            }

            // Cleared after finishing so later moves without a new press cannot continue the drag.
            _dragAxis = null;
            _dragPane = null;
            _isZooming = false;
            _isPanning = false;

            Cursor.Current = System.Windows.Forms.Cursors.Default;
            return true;
        }

        /// <summary>
        /// Replaces the base wheel handling, which the constructor unsubscribes. The object under
        /// the pointer decides the zoom: a Y axis zooms only itself around the pointer value, an X
        /// axis moves only its minimum, and the chart area zooms all axes by ZoomStepFraction
        /// through ZoomScale. Afterwards it syncs filter bounds, recalculates the pane, pushes the
        /// saved state and raises the zoom events with the hit object as sender.
        /// </summary>
        private void MouseWheelHandler(object sender, MouseEventArgs e)
        {
            // With no curves the wheel does nothing and the event is left unhandled.
            if (((List<CurveItem>)GraphPane.CurveList).Count == 0)
                return;

            if ((this.IsEnableVZoom || this.IsEnableHZoom) &&
                this.MasterPane != null &&
                e.Delta != 0)
            {
                int index = -1;
                // FindChartRect returns the pane only when the point lies inside its chart rect;
                // that pane then serves as the hit object itself.
                GraphPane pane = this.MasterPane.FindChartRect(new PointF(e.X, e.Y));
                // if we didn't find the axis, search again harder.  We need the axis to do the
                // IsZoomOnMouseCenter stuff, but we can't find the axis if the mouse pointer is
                // outside of the Axis Rect (but still on the Chart).
                object type = pane;

                // Outside the chart rect the pane is looked up by its full rect, and the nearest
                // object there, such as an axis, becomes the hit object.
                if (type == null)
                {
                    pane = this.MasterPane.FindPane(new PointF(e.X, e.Y));
                    if (pane != null)
                        pane.FindNearestObject(new PointF(e.X, e.Y), this.CreateGraphics(), out type, out index);
                }

                // Nothing under the pointer: no zoom and no saved state.
                if (type == null)
                    return;

                // Save the state before the change
                ZoomState oldState = this.ZoomStateSave(pane, ZedGraph.ZoomState.StateType.WheelZoom);
                // Calculate zoom fraction
                double zoomFraction = 1.0 + (e.Delta < 0 ? 1.0 : -1.0) * ZoomStepFraction;

                if (type is YAxis)
                {
                    // For Y Axis zoom, update the affected YAxes
                    YAxis axis = (YAxis)type;
                    // Both ends move toward the data value under the pointer in proportion to
                    // their distance, scaled by Delta/2000. Example: Min 0, Max 100, pointer at 40
                    // and Delta 120 (factor 0.06) give Max 96.4 and Min 2.4, so 40 stays under the
                    // pointer; a negative Delta widens the range the same way.
                    double center = axis.Scale.ReverseTransform(e.Y);

                    axis.Scale.Max -= (axis.Scale.Max - center) * e.Delta / 2000;
                    axis.Scale.Min += (center - axis.Scale.Min) * e.Delta / 2000;
                }
                else if (type is XAxis)
                {
                    XAxis axis = (XAxis)type;
                    // Only the minimum moves, by Delta/1000 of its distance to the pointer value,
                    // so the right edge stays where it is. Example: Min 0, Max 100, pointer at 50
                    // and Delta 120 give Min 6.
                    double center = axis.Scale.ReverseTransform(e.X);
                    axis.Scale.Min += e.Delta/1000.0 * (center - axis.Scale.Min);
                }
                else if (type is GraphPane)
                {
                    PointF pt = new PointF(e.X, e.Y);
                    double xCenter, x2Center;
                    double[] yCenter, y2Center;
                    // ReverseTransform fills the X and X2 values and one value per Y and Y2 axis,
                    // indexed like YAxisList and Y2AxisList.
                    pane.ReverseTransform(pt, out xCenter, out x2Center, out yCenter, out y2Center);

                    // For zoom in/out with the wheel, do it on both axes and all ranges
                    if (this.IsEnableHZoom)
                    {
                        // With IsZoomOnMouseCenter, which the constructor sets to true, the zoom
                        // is centered on the pointer's data value.
                        ZoomScale(pane.XAxis, zoomFraction, xCenter, this.IsZoomOnMouseCenter);
                        ZoomScale(pane.X2Axis, zoomFraction, x2Center, this.IsZoomOnMouseCenter);

                    }
                    if (this.IsEnableVZoom)
                    {
                        for (int i = 0; i < pane.YAxisList.Count; i++)
                        {
                            ZoomScale(pane.YAxisList[i], zoomFraction, yCenter[i], this.IsZoomOnMouseCenter);
                        }
                        for (int i = 0; i < pane.Y2AxisList.Count; i++)
                        {
                            ZoomScale(pane.Y2AxisList[i], zoomFraction, y2Center[i], this.IsZoomOnMouseCenter);
                        }
                    }
                }
                // Runs before the pane recalculation so filtered point lists already match the new
                // X range.
                this.SetXScaleRange(this.GraphPane.XAxis.Scale.Min, this.GraphPane.XAxis.Scale.Max);

                // Do the actual zoom
                using (Graphics g = this.CreateGraphics())
                {
                    // This is GraphPane.AxisChange, not the control's override; the override runs
                    // afterwards inside SendZoomEvent.
                    pane.AxisChange(g);
                }
                // Add a snapshot to the ZoomStack
                this.ZoomStatePush(pane);
                // The sender is the hit object, and only a Y axis sender switches auto-scaling
                // off. For the chart area the mode stays, and the AxisChange inside SendZoomEvent
                // then recomputes the y axes from the data in the Lanes, Full and Unified modes,
                // so only the X zoom remains visible there.
                this.SendZoomEvent(type, oldState,
                                    new ZoomState(pane, ZoomState.StateType.WheelZoom));

                // Make sure we don't scroll if we're Zooming
                if (e is HandledMouseEventArgs)
                    ((HandledMouseEventArgs)e).Handled = true;


                this.Refresh();
            }
        }

        /// <summary>
        /// Zoom the graph based on the zoomFraction which should be between 0 and 1.
        /// The Axis should have its Min, Max, and MajorStep properties set appropriately.
        /// </summary>
        /// <param name="axis">the <see cref="Axis"/> to be scaled</param>
        /// <param name="zoomFraction">the fractional amount by which to zoom,
        /// a number less than 1.0 causes a zoom in, a value larger than 1.0 causes a
        /// zoom out
        /// </param>
        /// <param name="centerVal">The center of the zoom</param>
        /// <param name="isZoomOnCenter">True to center the zoom on <paramref name="centerVal"/>,
        /// false to center the zoom on the center of the axis range</param>
        protected void ZoomScale(Axis axis, double zoomFraction, double centerVal,
                bool isZoomOnCenter)
        {
            if (axis != null && zoomFraction > 0.0001 && zoomFraction < 1000)
            {
                double minVal = axis.Scale.Min;
                double maxVal = axis.Scale.Max;
                // Without centering on the given value, the zoom stays symmetric about the middle
                // of the current range.
                if (!isZoomOnCenter)
                    centerVal = (maxVal + minVal) / 2.0;

                // Take the inverse since we are using the fractional parameter
                zoomFraction = 1.0 - zoomFraction;

                // Null axes and fractions outside 0.0001 to 1000 are ignored above. Example: Min
                // 0, Max 100, center 50 and zoomFraction 0.9 give a factor of 0.1, so Max becomes
                // 95 and Min 5; zoomFraction 1.1 gives -0.1, Max 105 and Min -5.
                axis.Scale.Max -= (axis.Scale.Max - centerVal) * zoomFraction;
                axis.Scale.Min += (centerVal - axis.Scale.Min) * zoomFraction;
            }
        }

        /// <summary>
        /// Second MouseDown handler. A click on a legend entry makes that curve active, or clears
        /// the active curve when the entry already is active, and in single y-axis mode the visible
        /// axis follows. Outside the legend, a Control+left click near a LineItem does the same
        /// when single y-axis mode and MouseClickSelectsActiveCurve are both on. As the
        /// later-registered handler, its true result is the value the multicast MouseDownEvent
        /// returns.
        /// </summary>
        private bool SwitchSingleAxis_MouseDownEvent(ZedGraph.ZedGraphControl sender, MouseEventArgs e)
        {
            // 1st check legend part of graphWindow
            int SelectedCurveState = -1;
            // FindPoint sets SelectedCurveState to the index of the hit legend entry, or -1 when
            // the point is not on an entry.
            GraphPane.Legend.FindPoint(new PointF(e.X, e.Y), GraphPane, 1.0f, out SelectedCurveState);
            // error handling
            if (SelectedCurveState != -1)
            {
                // A legend click restyles the active curve in any mode; only the axis visibility
                // update is limited to single y-axis mode.
                if (SelectedCurveState != _SelectedAxis)
                {
                    SetActiveCurve(SelectedCurveState);
                    // set axis visibilities and redisplay if single axis mode
                    if (_SingleYAxisMode)
                    {
                        SetSingleYAxisVisibility(SelectedCurveState);
                        AxisChange();
                        this.Refresh();
                    }
                }
                else
                {
                    // Clicking the active entry again deselects it: SetActiveCurve(-1) restyles
                    // all curves as inactive, and SetSingleYAxisVisibility(-1) leaves axis
                    // visibility as it is.
                    _SelectedAxis = -1;
                    SetActiveCurve(-1);
                    // set axis visibilities and redisplay if single axis mode
                    SetSingleYAxisVisibility(-1);
                    AxisChange();
                    this.Refresh();
                }
            }
            else
            {
                if (_SingleYAxisMode &&
                    MouseClickSelectsActiveCurve &&
                    (e.Button == MouseButtons.Left) &&
                    ((Control.ModifierKeys == Keys.Control)))
                {
                    // get the object under the mouse pointer --> switch over the 
                    // curve Elem
                    object found;
                    int indexfound = 0;
                    GraphPane.FindNearestObject(new PointF(e.X, e.Y), this.CreateGraphics(), out found, out indexfound);
                    // Only line curves can be selected this way; their index is looked up in
                    // CurveList by reference.
                    if (found is LineItem)
                    {
                        // get the number/index of curve
                        SelectedCurveState = this.GraphPane.CurveList.IndexOf(found as CurveItem);
                        // error handling
                        if (SelectedCurveState != -1)
                        {
                            if (SelectedCurveState != _SelectedAxis)
                            {
                                SetActiveCurve(SelectedCurveState);
                                // set axis visibilities and redisplay if single axis mode
                                if (_SingleYAxisMode)
                                {
                                    SetSingleYAxisVisibility(SelectedCurveState);
                                    AxisChange();
                                    this.Refresh();
                                }
                            }
                            else
                            {
                                _SelectedAxis = -1;
                                SetActiveCurve(-1);
                                // set axis visibilities and redisplay if single axis mode
                                SetSingleYAxisVisibility(-1);
                                AxisChange();
                                this.Refresh();
                            }
                        }
                    }

                }

            }

            return true;
        }

        /// <summary>
        /// Restyles every curve as inactive, then, for an index inside CurveList, marks that curve
        /// active and stores the index in _SelectedAxis. Inactive labels get a fresh clone of the
        /// normal legend font in the curve's color and their y axis loses its major grid; the
        /// active curve gets the active font clone, its axis grid and, with more than one curve in
        /// single y-axis mode, the active line width. An out-of-range index only resets and leaves
        /// _SelectedAxis unchanged, so deselecting callers set it to -1 themselves.
        /// </summary>
        public void SetActiveCurve(int idx)
        {

            // switch off
            foreach (CurveItem iCurve in GraphPane.CurveList)
            {
                // use legend fonts
                iCurve.Label.FontSpec = _LegendFontSpec.Clone();
                // Each curve gets its own clone, so coloring one label leaves the others and the
                // template alone.
                iCurve.Label.FontSpec.FontColor = iCurve.Color;
                // Curves sharing an axis turn its grid off together; the active curve turns its
                // axis grid back on below.
                iCurve.GetYAxis(GraphPane).MajorGrid.IsVisible = false;
                if (SingleYAxisMode && iCurve is LineItem)
                {
                    ((LineItem)iCurve).Line.Width = _LineWidth;
                }
            }

            if ((0 <= idx) && (idx < GraphPane.CurveList.Count))
            {
                _SelectedAxis = idx;

                // set new font
                GraphPane.CurveList[idx].Label.FontSpec = _LegendFontSpecActiveCurve.Clone();
                GraphPane.CurveList[idx].Label.FontSpec.FontColor = GraphPane.CurveList[idx].Color;
                GraphPane.CurveList[idx].GetYAxis(GraphPane).MajorGrid.IsVisible = true;

                if ((GraphPane.CurveList.Count > 1) &&
                    SingleYAxisMode &&
                    (GraphPane.CurveList[idx] is LineItem))
                {
                    ((LineItem)GraphPane.CurveList[idx]).Line.Width = _LineWidthActiveCurve;
                }

            }

        }

        ///<summary>
        ///	Add a new data set to the GraphPane.
        /// Each new data set will be plotted on a different y axis.
        /// Also, assign a new color from the COLORS array to each data set.
        ///</summary>	 
        ///
        /// <param name="pointList">The list of data points for this curve.</param>
        /// <param name="name">The name of the curve, shown in the legend.</param>		
        /// <returns>A LineItem object representing the new curve.</returns>
        public LineItem AddCurve(IPointList pointList, string name)
        {
            // Example: with 11 curves already present, 11 % 10 = 1 picks Blue.
            int colorIndex = GraphPane.CurveList.Count % COLORS.Length;

            return AddCurve(pointList, name, COLORS[colorIndex]);
        }
        ///<summary>
        ///	Add a new data set to the GraphPane.
        /// Each new data set will be plotted on a different y axis,
        /// unless a curve with the same name already exists.
        ///</summary>	 
        /// 
        /// <param name="pointList">The list of data points for this curve.</param>
        /// <param name="name">The name of the curve, shown in the legend.</param>		
        /// <param name="color">The color of the curve.</param>		
        /// <returns>A LineItem object representing the new curve.</returns>
        public LineItem AddCurve(IPointList pointList, string name, Color color)
        {
            GraphPane pane = GraphPane;

            // using the same traceName will have the same y
            // axes since they should use the same scale.
            
            //  Hide the axis caption, for not cramming too much stuff to the graph
            bool showLegend_YAxis_Scale_Caption = true;
            // A curve whose label text equals name makes the new curve share its y axis and hides
            // the new curve's legend entry. The loop casts each existing curve to LineItem, so the
            // pane is expected to hold only LineItem curves; the match is on the full label text,
            // which UpdateMagnitudeLabel may have extended with a " * 10^n" suffix.
            int YAxisIdx = 0;
            foreach (LineItem iCurve in pane.CurveList)
            {
                if (iCurve.Label.Text == name)
                {
                    showLegend_YAxis_Scale_Caption = false;
                    YAxisIdx = iCurve.YAxisIndex;
                    break;
                }
            }
            // The new axis is always built but joins YAxisList only when no curve with the same
            // name exists.
            YAxis axis = new YAxis(name);
            axis.Color = color;
            axis.AxisGap = 1;
            axis.MajorGrid.IsZeroLine = false;
            axis.Title.IsOmitMag = true;
            axis.Title.IsVisible = false;
            axis.Scale.FormatAuto = true;
            axis.Scale.MagAuto = false;

            // Tick labels copy the X axis tick font, take the curve color and are rotated by 90
            // degrees.
            axis.Scale.FontSpec = new FontSpec(pane.XAxis.Scale.FontSpec);
            axis.Scale.FontSpec.FontColor = color;
            axis.Scale.FontSpec.Angle = 90;

            // pane.AddCurve appends to CurveList, so the counts below already include the new
            // curve.
            LineItem Curve = pane.AddCurve(name, pointList, color);
            Curve.Symbol.Type = SymbolType.Default;
            // Provisional index: the matched curve's axis, or 0 until the new axis is added below.
            Curve.YAxisIndex = YAxisIdx;


            // This font, derived from the axis font, is kept only in single y-axis mode, where it
            // is unrotated and scaled to 75 percent; otherwise the legend template replaces it.
            Curve.Label.FontSpec = new FontSpec(axis.Scale.FontSpec);
            if (_SingleYAxisMode == false)
            {
                // use legend fonts
                Curve.Label.FontSpec = _LegendFontSpec.Clone();
                Curve.Label.FontSpec.FontColor = Curve.Color;
            }
            else
            {
                // in case of singleyaxis mode
                Curve.Label.FontSpec.Angle = 0;
                Curve.Label.FontSpec.Size = Curve.Label.FontSpec.Size * 0.75f;
            }

            Curve.Label.IsVisible = showLegend_YAxis_Scale_Caption;

            if (showLegend_YAxis_Scale_Caption == true)
            {
                pane.YAxisList.Add(axis);
                // get new YAxisIndex from pane
                Curve.YAxisIndex = pane.YAxisList.IndexOf(axis);
            }
            // Keeps the active index inside CurveList; a negative value is left alone.
            if (_SelectedAxis > (GraphPane.CurveList.Count - 1))
            {
                _SelectedAxis = GraphPane.CurveList.Count - 1;
            }

            // Only show the selected curve in singleyaxis mode
            if ( _SingleYAxisMode )
            {
                // After the clamp above, this is true only when the active index points at the new
                // curve, as when the first curve is added with _SelectedAxis 0; the new curve then
                // also gets the active styling.
                axis.IsVisible = (_SelectedAxis >= 0) && ((pane.CurveList.Count <= _SelectedAxis) ||
                        (pane.CurveList[_SelectedAxis].Equals(Curve)));
                if (axis.IsVisible)
                    SetActiveCurve(_SelectedAxis);
            }

            return Curve;
        }

        /// <summary>
        /// Recalculates the scales of all axes according to the selected y axis scale mode.
        /// </summary>
        public override void AxisChange()
        {
            // ZedGraphDefaultScaling hands the whole job to ZedGraph's own auto scaling.
            if (_AutoScaleMode == YAxisScaleMode.ZedGraphDefaultScaling)
            {
                base.AxisChange();
            }
            else
            {
                // The custom path runs under a lock on this control and stops at once when the
                // control is disposed or has no master pane.
                lock (this)
                {
                    if (this.BeenDisposed || this.MasterPane == null)
                        return;

                    Graphics g = this.CreateGraphics();
                    GraphPane pane = this.GraphPane;
                    // These start values let the first Math.Min and Math.Max take the first
                    // curve's range.
                    double unifiedMax = double.MinValue;
                    double unifiedMin = double.MaxValue;
                    int curveCount = pane.CurveList.Count;
                    int laneIndex = 0;
                    double xMin, xMax, yMin, yMax, grace;

                    // Unified mode first finds one y range across all curves; the per-curve loop
                    // below then assigns that range to every axis.
                    if (_AutoScaleMode == YAxisScaleMode.AutoScaleUnified)
                    {
                        // common y range over all curves
                        foreach (CurveItem curve in pane.CurveList)
                        {
                            curve.GetRange(out xMin, out xMax, out yMin, out yMax,
                                pane.IsIgnoreInitial, pane.IsBoundedRanges, pane);
                            unifiedMin = Math.Min(unifiedMin, yMin);
                            unifiedMax = Math.Max(unifiedMax, yMax);
                        }
                        // A flat range is widened by 0.1 on each side, then grace adds
                        // _GracePercentage percent of the span to both ends. Example: 10 to 20
                        // with 5 percent gives 9.5 to 20.5; a constant 3 with 0 percent gives 2.9
                        // to 3.1.
                        if (unifiedMax == unifiedMin)
                        {
                            unifiedMax += 0.1;
                            unifiedMin -= 0.1;
                        }
                        grace = (unifiedMax - unifiedMin) * (_GracePercentage / 100.0);
                        unifiedMax += grace;
                        unifiedMin -= grace;
                    }

                    foreach (CurveItem curve in pane.CurveList)
                    {
                        // Curves without points leave their axis alone and take no lane, although
                        // curveCount still counts them.
                        if (curve.Points.Count > 0)
                        {
                            curve.GetRange(out xMin, out xMax, out yMin, out yMax,
                                pane.IsIgnoreInitial, pane.IsBoundedRanges, pane);
                            if (yMax == yMin)
                            {
                                yMax += 0.1;
                                yMin -= 0.1;
                            }
                            grace = (yMax - yMin) * (_GracePercentage / 100.0);
                            yMax += grace;
                            yMin -= grace;

                            // Curves sharing an axis each write it in turn, so in Full and Lanes
                            // modes the last such curve's range wins.
                            Axis axis = curve.GetYAxis(pane);
                            switch (_AutoScaleMode)
                            {
                                // Off computes no new range; PickScale works from the axis's
                                // current settings.
                                case YAxisScaleMode.AutoScaleOff:
                                    axis.Scale.PickScale(pane, g, pane.CalcScaleFactor());
                                    break;
                                // Stacks curves in horizontal bands: each axis spans curveCount
                                // times the curve's range, and laneIndex shifts the data down by
                                // whole bands. Example with 3 curves: lane 0 gets Max = yMax and
                                // Min = yMin - 2*range, so its data fills the top third; lane 2
                                // gets Max = yMax + 2*range and Min = yMin, the bottom third.
                                case YAxisScaleMode.AutoScaleLanes:
                                    // each curve gets its own horizontal lane
                                    double range = yMax - yMin;
                                    axis.Scale.Max = yMax + laneIndex * range;
                                    axis.Scale.Min = yMin - (curveCount - laneIndex - 1) * range;
                                    axis.Scale.PickScale(pane, g, pane.CalcScaleFactor());
                                    break;
                                case YAxisScaleMode.AutoScaleFull:
                                    axis.Scale.Min = yMin;
                                    axis.Scale.Max = yMax;
                                    axis.Scale.PickScale(pane, g, pane.CalcScaleFactor());
                                    break;
                                case YAxisScaleMode.AutoScaleUnified:
                                    axis.Scale.Min = unifiedMin;
                                    axis.Scale.Max = unifiedMax;
                                    axis.Scale.PickScale(pane, g, pane.CalcScaleFactor());
                                    break;
                            }
                            laneIndex++;
                        }
                    }

                    // The X axis is re-picked from its current settings, so the Min and Max fixed
                    // by SetXScaleRange with auto off stay in place.
                    pane.XAxis.Scale.PickScale(pane, g, pane.CalcScaleFactor());
                    g.Dispose();
                    // Invalidate only schedules a repaint; callers that need an immediate redraw
                    // call Refresh afterwards.
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Stores the mode and applies it at once with AxisChange and Refresh, whereas the
        /// YAutoScaleMode property setter only stores it.
        /// </summary>
        public void SetYAutoScaleMode(YAxisScaleMode mode)
        {
            _AutoScaleMode = mode;
            AxisChange();
            this.Refresh();
        }

        public YAxisScaleMode GetYAutoScaleMode()
        {
            return _AutoScaleMode;
        }

        /// <summary>
        /// Percent of each y span added above and below by the custom AxisChange; 0 adds nothing.
        /// SetGracePercentage does not rescale, so a new value applies from the next AxisChange.
        /// </summary>
        private double _GracePercentage = 0.00;
        public void SetGracePercentage(double percentage)
        {
            _GracePercentage = percentage;
        }

        /// <summary>
        /// Passes the new X range together with the control's display width in pixels to every
        /// curve whose point source is a PointListFilter, then fixes the X axis to that range with
        /// auto-scaling off. Callers run it before AxisChange so the filtered lists match what is
        /// drawn.
        /// </summary>
        public void SetXScaleRange(double xMin, double xMax)
        {
            foreach (CurveItem actCurve in GraphPane.CurveList)
            {
                if (actCurve.Points is PointListFilter)
                {
                    var filter = actCurve.Points as PointListFilter;
                    filter.SetBounds(xMin, xMax, DisplayRectangle.Width);
                }
                
            }

            GraphPane.XAxis.Scale.MinAuto = false;
            GraphPane.XAxis.Scale.MaxAuto = false;
            GraphPane.XAxis.Scale.Min = xMin;
            GraphPane.XAxis.Scale.Max = xMax;
        }

        /// <summary>
        /// Get or set the string that is displayed in the info text object
        /// in the lower-left corner of the <see cref="GraphPane"/> display area
        /// </summary>
        public string InfoText
        {
            // Text of the TextObj created in the constructor at pane fraction (0.01, 0.99),
            // aligned left and bottom.
            get { return this._InfoTextObj.Text; }
            set
            {
                _InfoTextObj.Text = value;
                this.Invalidate();
                // Update after Invalidate repaints at once instead of waiting for the message
                // queue.
                this.Update();
            }
        }

        /// <summary>
        /// The delegate for the new ZoomEventHandlerAgilent event defined for this,
        /// <see cref="LanviMexControl">LanviMexControl</see>.
        /// </summary>
        public delegate void ZoomEventHandlerAgilent(object sender, ZedGraph.ZoomState oldState,
                        ZedGraph.ZoomState newState);


        /// <summary>
        /// The new event hides the base ZoomEvent. Handlers attached through this type land in
        /// zoomEvent, which SendZoomEvent raises together with ZoomEventAgilent.
        /// </summary>
        [Bindable(false)]
        [System.ComponentModel.Browsable(false)]
        public new event ZedGraph.ZedGraphControl.ZoomEventHandler ZoomEvent
        {
            // Lock-free add: combine with the current delegate and publish through
            // CompareExchange; if another thread replaced zoomEvent in between, the returned value
            // differs from the one read and the loop retries with it.
            add
            {
                ZedGraph.ZedGraphControl.ZoomEventHandler ZE = zoomEvent;
                ZedGraph.ZedGraphControl.ZoomEventHandler obj;
                do
                {
                    obj = ZE;
                    ZedGraph.ZedGraphControl.ZoomEventHandler value2 = (ZedGraph.ZedGraphControl.ZoomEventHandler)
                        Delegate.Combine(obj, value);
                    ZE = Interlocked.CompareExchange<ZedGraph.ZedGraphControl.ZoomEventHandler>(ref zoomEvent, value2, obj);
                }
                while (ZE != obj);
            }
            // Same retry loop as add, using Delegate.Remove.
            remove
            {
                ZedGraph.ZedGraphControl.ZoomEventHandler ZE = zoomEvent;
                ZedGraph.ZedGraphControl.ZoomEventHandler obj;
                do
                {
                    obj = ZE;
                    ZedGraph.ZedGraphControl.ZoomEventHandler value2 =
                        (ZedGraph.ZedGraphControl.ZoomEventHandler)
                        Delegate.Remove(obj, value);
                    ZE = Interlocked.CompareExchange<ZedGraph.ZedGraphControl.ZoomEventHandler>(ref zoomEvent, value2, obj);
                }
                while (ZE != obj);
            }
        }

        /// <summary>
        /// An event to trigger when the Agilent GraphPane is zoomed.
        /// </summary>
        [Description("Subscribe to this event to be notified when the graph is zoomed or panned")]
        [Category("Agilent Extensions")]
        [Bindable(true)]
        public event Agilent.JALTERIX.GUI.ZedGraphWrapper.LanviMexControl.ZoomEventHandlerAgilent ZoomEventAgilent
        {
            // Same compare-exchange retry pattern, applied to this event's own backing delegate
            // field.
            add
            {
                Agilent.JALTERIX.GUI.ZedGraphWrapper.LanviMexControl.ZoomEventHandlerAgilent ZE = this.m_zoomEventAgilent;
                LanviMexControl.ZoomEventHandlerAgilent obj;
                do
                {
                    obj = ZE;
                    LanviMexControl.ZoomEventHandlerAgilent value2 = (LanviMexControl.ZoomEventHandlerAgilent)
                        Delegate.Combine(obj, value);
                    ZE = Interlocked.
                        CompareExchange
                        <Agilent.JALTERIX.GUI.ZedGraphWrapper.LanviMexControl.ZoomEventHandlerAgilent>
                        (ref this.m_zoomEventAgilent, value2, obj);
                }
                while (ZE != obj);

            }
            remove
            {
                Agilent.JALTERIX.GUI.ZedGraphWrapper.LanviMexControl.ZoomEventHandlerAgilent ZE = this.m_zoomEventAgilent;
                LanviMexControl.ZoomEventHandlerAgilent obj;
                do
                {
                    obj = ZE;
                    LanviMexControl.ZoomEventHandlerAgilent value2 =
                        (Agilent.JALTERIX.GUI.ZedGraphWrapper.LanviMexControl.ZoomEventHandlerAgilent)
                        Delegate.Remove(obj, value);
                    ZE = Interlocked.
                        CompareExchange
                        <Agilent.JALTERIX.GUI.ZedGraphWrapper.LanviMexControl.ZoomEventHandlerAgilent>
                        (ref this.m_zoomEventAgilent, value2, obj);
                }
                while (ZE != obj);

            }
        }

        /// <summary>
        /// Adjusts the y axis scale mode according to the kind of zoom and
        /// forwards the event to the subscribers of ZoomEventAgilent.
        /// </summary>
        /// <param name="sender">The object that caused the zoom.</param>
        /// <param name="oldState">The properties of the old state of the GraphPane.</param>
        /// <param name="newState">The properties of the GraphPane in its current new state.</param>
        private void SendZoomEvent(object sender, ZoomState oldState, ZoomState newState)
        {
            // Rubber-band zooms switch y auto-scaling and auto-scroll off, so the selected region
            // is neither rescaled nor moved by the auto-update timer.
            if (newState.Type == ZoomState.StateType.Zoom)
            {
                _AutoScaleMode = YAxisScaleMode.AutoScaleOff;
                _DoAutoScroll = false;
            }
            else if (newState.Type == ZoomState.StateType.WheelZoom && sender is YAxis)
            {
                // Wheel zooms change the mode only when done on a Y axis; wheel zooms on the chart
                // area or an X axis keep it.
                _AutoScaleMode = YAxisScaleMode.AutoScaleOff; // automatically switch off the autoscale mode
            }
            else if (newState.Type == ZoomState.StateType.Pan)
            {
                // Pans, whether of one axis or the whole pane, also switch auto-scaling off.
                _AutoScaleMode = YAxisScaleMode.AutoScaleOff; // automatically switch off the autoscale mode
            }


            // Runs AxisChange and Refresh even when the mode did not change.
            SetYAutoScaleMode(this._AutoScaleMode);
            
            // Runs after AxisChange so the labels show the magnitudes just picked.
            UpdateMagnitudeLabel();

            if (newState.Type == ZoomState.StateType.Pan)
                Refresh();    // redraw the graph

            // The custom event receives the original sender (pane or axis); the hidden ZoomEvent
            // is raised with the control itself, matching its ZedGraphControl signature.
            if (this.m_zoomEventAgilent != null)
                this.m_zoomEventAgilent(sender, oldState, newState);
            if (this.zoomEvent != null)
                this.zoomEvent(this, oldState, newState);
        }

        /// <summary>
        /// Keeps each legend label in step with its y axis magnitude: an existing " * 10^" suffix
        /// is cut off and a new one appended when Mag is not 0. Example: "Pressure" with Mag 3
        /// becomes "Pressure * 10^3", and returns to "Pressure" once Mag is 0. The axis is taken
        /// from YAxisList by the curve's YAxisIndex.
        /// </summary>
        private void UpdateMagnitudeLabel()
        {
            foreach (CurveItem curve in base.GraphPane.CurveList)
            {
                int mag = ((ZedGraph.Axis)this.GraphPane.YAxisList[curve.YAxisIndex]).Scale.Mag;
                int rind = curve.Label.Text.IndexOf(" * 10^");
                string vText = curve.Label.Text;
                if (rind != -1)
                    vText = vText.Substring(0, rind);
                if (0 != mag)
                {
                    curve.Label.Text = vText + " * 10^" + mag.ToString();
                }
                else
                {
                    curve.Label.Text = vText;
                }
            }
        }

        /// <summary>
        /// Runs every time the context menu opens. It removes the base item named set_default,
        /// translates the base items before it through the resource strings of the current UI
        /// culture, then adds the optional entries chosen by the Show properties and an About item.
        /// </summary>
        void LanviMexControl_ContextMenuBuilder(ZedGraphControl sender, ContextMenuStrip menuStrip,
                                Point mousePt, ZedGraphControl.ContextMenuObjectState objState)
        {
            IEnumerator ie = menuStrip.Items.GetEnumerator();
            while (ie.MoveNext())
            {

                // Every item is cast to ToolStripMenuItem, so the base menu is expected to contain
                // only such items.
                ToolStripMenuItem item = (ToolStripMenuItem)ie.Current;
                // The loop breaks right after the removal, since the enumerator is no longer valid
                // once the collection changes; items after set_default keep their text.
                if (("set_default") == item.Name)
                {
                    menuStrip.Items.Remove(item);
                    break;
                }
                else
                {
                    // An item is renamed only when the resources hold a non-empty string keyed by
                    // its Name.
                    if (!String.IsNullOrEmpty(
                        Agilent.JALTERIX.GUI.ZedGraphWrapper.Resources.Strings.ResourceManager.
                            GetString(item.Name, CultureInfo.CurrentUICulture)))
                    {
                        item.Text = Agilent.JALTERIX.GUI.ZedGraphWrapper.Resources.Strings.
                            ResourceManager.GetString(item.Name, CultureInfo.CurrentUICulture);
                    }
                }
            }

            // All three top entries are inserted at index 0, so the last one inserted ends up
            // first: AutoScroll, then the AutoScaling submenu, then ZoomFull, then the base items.
            if (ShowZoomFullMenuItem)
            {
                ToolStripMenuItem itemZoomFull = new ToolStripMenuItem(
                        Agilent.JALTERIX.GUI.ZedGraphWrapper.Resources.Strings.
                        MNU_ScaleFull, null, new EventHandler(OnMenuItemZoomFull));
                menuStrip.Items.Insert(0, itemZoomFull);
            }

            if (ShowAutoScaleMenuItem)
            {
                ToolStripMenuItem item0 = new ToolStripMenuItem(
                        Agilent.JALTERIX.GUI.ZedGraphWrapper.Resources.Strings.MNU_AutoScaleOff, null,
                        new EventHandler(OnTlspAutoscaleClk));
                // Each submenu item carries its mode in Tag for OnTlspAutoscaleClk, and the item
                // matching the current mode is shown checked.
                item0.Tag = YAxisScaleMode.AutoScaleOff;
                if (_AutoScaleMode == YAxisScaleMode.AutoScaleOff) item0.CheckState = CheckState.Checked;
                ToolStripMenuItem item1 = new ToolStripMenuItem(
                        Agilent.JALTERIX.GUI.ZedGraphWrapper.Resources.Strings.MNU_AutoScaleLanes, null,
                        new EventHandler(OnTlspAutoscaleClk));
                item1.Tag = YAxisScaleMode.AutoScaleLanes;
                if (_AutoScaleMode == YAxisScaleMode.AutoScaleLanes) item1.CheckState = CheckState.Checked;
                ToolStripMenuItem item2 = new ToolStripMenuItem(
                        Agilent.JALTERIX.GUI.ZedGraphWrapper.Resources.Strings.MNU_AutoScaleFull, null,
                        new EventHandler(OnTlspAutoscaleClk));
                item2.Tag = YAxisScaleMode.AutoScaleFull;
                if (_AutoScaleMode == YAxisScaleMode.AutoScaleFull) item2.CheckState = CheckState.Checked;
                ToolStripMenuItem item3 = new ToolStripMenuItem(
                        Agilent.JALTERIX.GUI.ZedGraphWrapper.Resources.Strings.MNU_AutoScaleUnified, null,
                        new EventHandler(OnTlspAutoscaleClk));
                item3.Tag = YAxisScaleMode.AutoScaleUnified;
                if (_AutoScaleMode == YAxisScaleMode.AutoScaleUnified) item3.CheckState = CheckState.Checked;

                ToolStripMenuItem[] items = new ToolStripMenuItem[4];
                items[0] = item0;
                items[1] = item1;
                items[2] = item2;
                items[3] = item3;

                ToolStripMenuItem parent =
                    new ToolStripMenuItem(
                        Agilent.JALTERIX.GUI.ZedGraphWrapper.Resources.Strings.MNU_AutoScaling, null, items);
                menuStrip.Items.Insert(0, parent);
            }

            if (ShowAutoScrollMenuItem)
            {
                ToolStripMenuItem tlspmniCtxtMenu = new ToolStripMenuItem(
                        Agilent.JALTERIX.GUI.ZedGraphWrapper.Resources.Strings.MNU_AutoScroll, null,
                        new EventHandler(this.OnMenuItemAutoScroll));
                tlspmniCtxtMenu.Checked = _DoAutoScroll;
                // CheckOnClick lets the menu flip the check mark itself; OnMenuItemAutoScroll then
                // reads the result.
                tlspmniCtxtMenu.CheckOnClick = true;

                menuStrip.Items.Insert(0, tlspmniCtxtMenu);
            }

            if (ShowExportCSVMenuItem)
            {
                ToolStripMenuItem tlspmniCtxtMenu = new ToolStripMenuItem(
                        Agilent.JALTERIX.GUI.ZedGraphWrapper.Resources.Strings.MNU_Export_CSV, null,
                        new EventHandler(this.OnMenuItemExportCSV));

                // Export, the single-axis toggle and About are appended after the base items, in
                // that order.
                menuStrip.Items.Add(tlspmniCtxtMenu);
            }

            if (ShowYAxisReductionMenuItem)
            {
                ToolStripMenuItem tlspmniSwitchNumYAxis =
                    new ToolStripMenuItem(
                    Agilent.JALTERIX.GUI.ZedGraphWrapper.Resources.Strings.MNU_ShowSingleAxis,
                    null, new EventHandler(this.OnContextMenuNumYAxisClicked));
                tlspmniSwitchNumYAxis.Checked = _SingleYAxisMode;
                tlspmniSwitchNumYAxis.CheckOnClick = true;

                menuStrip.Items.Add(tlspmniSwitchNumYAxis);
            }

            // About is added every time; its Name, Tag and Text all use the same resource string.
            ToolStripMenuItem m_about = new ToolStripMenuItem();
            m_about.Name = Agilent.JALTERIX.GUI.ZedGraphWrapper.Resources.Strings.MNU_About;
            m_about.Tag = Agilent.JALTERIX.GUI.ZedGraphWrapper.Resources.Strings.MNU_About ;
            m_about.Text = Agilent.JALTERIX.GUI.ZedGraphWrapper.Resources.Strings.MNU_About;
            m_about.Click += new EventHandler(this.MenuItem_About_Click);
            menuStrip.Items.Add(m_about);
        }
        /// <summary>
        /// Reads the mode from the clicked item's Tag and applies it through SetYAutoScaleMode only
        /// when it differs, so choosing the current mode again does not rescale.
        /// </summary>
        private void OnTlspAutoscaleClk(object sender, EventArgs e)
        {
            YAxisScaleMode tmp = _AutoScaleMode;
            switch ((YAxisScaleMode)((sender as ToolStripMenuItem).Tag))
            {
                case YAxisScaleMode.AutoScaleOff: _AutoScaleMode = YAxisScaleMode.AutoScaleOff; break;
                case YAxisScaleMode.AutoScaleLanes: _AutoScaleMode = YAxisScaleMode.AutoScaleLanes; break;
                case YAxisScaleMode.AutoScaleFull: _AutoScaleMode = YAxisScaleMode.AutoScaleFull; break;
                case YAxisScaleMode.AutoScaleUnified: _AutoScaleMode = YAxisScaleMode.AutoScaleUnified; break;
            }
            if (tmp != _AutoScaleMode)
            {
                SetYAutoScaleMode(_AutoScaleMode);
            }
        }
        private void OnMenuItemAutoScroll(object sender, EventArgs e)
        {
            // CheckOnClick has already flipped the state when Click fires, so this reads the new
            // value.
            this._DoAutoScroll = ((sender as ToolStripMenuItem).CheckState == CheckState.Checked);
        }

        /// <summary>
        /// Writes each curve that has points to a CSV file: a header with the X axis title and
        /// curve label, then one x,y line per point in invariant culture, so decimals always use a
        /// point. Filtered curves export PointListFilter.GetCurrentVals, other curves a copy of
        /// every point. Existing files are replaced without asking, since OverwritePrompt is off
        /// and FileMode.Create truncates.
        /// </summary>
        private void OnMenuItemExportCSV(object sender, EventArgs e)
        {
            SaveFileDialog saveCSVDialog = new SaveFileDialog();
            saveCSVDialog.OverwritePrompt = false;

            saveCSVDialog.Filter = Agilent.JALTERIX.GUI.ZedGraphWrapper.Resources.Strings.DLGSaveFileFilter;
            saveCSVDialog.DefaultExt = ".CSV";

            if (DialogResult.OK == saveCSVDialog.ShowDialog(this))
            {
                foreach (CurveItem curve in GraphPane.CurveList)
                {
                    List<PointPair> activeData = null; // query the shadow data store in case of filtered points
                    if (curve.NPts > 0)
                    {
                        PointListFilter pointListFilter = curve.Points as PointListFilter;
                        
                        if (pointListFilter != null)
                            activeData = pointListFilter.GetCurrentVals();
                        else
                        {
                            activeData = new List<PointPair>();
                            for (int i = 0; i < curve.NPts; i++)
                            {
                                activeData.Add(new PointPair(curve.Points[i].X,curve.Points[i].Y));    
                            }
                            
                        }
                    }

                    // Curves without points produce no file.
                    if ((null != activeData) && activeData.Count > 0)
                    {
                        // The dataset is separated in CSV files in case of multi curves
                        string fileName;
                        // A single curve uses the chosen path as is. With several curves each gets
                        // its own file in the chosen folder: "run.csv" with curves A and B gives
                        // "run_A.csv" and "run_B.csv". Characters invalid in file names, such as a
                        // slash in a label, become underscores, and the label includes any " *
                        // 10^n" suffix.
                        if (1 == GraphPane.CurveList.Count)
                            fileName = saveCSVDialog.FileName;
                        else
                        {
                            fileName = Path.GetFileNameWithoutExtension(saveCSVDialog.FileName);
                            fileName = fileName + "_" + curve.Label.Text +
                                    Path.GetExtension(saveCSVDialog.FileName);

                            foreach (char c in Path.GetInvalidFileNameChars())
                                fileName = fileName.Replace(c, '_');
                            fileName = Path.Combine(Path.GetDirectoryName(saveCSVDialog.FileName), fileName);
                        }
                        FileStream myStream = new FileStream(fileName, FileMode.Create);
                        StreamWriter myStWriter = new StreamWriter(myStream);

                        myStWriter.WriteLine("{0},{1}", GraphPane.XAxis.Title.Text, curve.Label.Text);

                            foreach (PointPair p in activeData)
                                myStWriter.WriteLine(
                                    String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                        "{0},{1}", p.X, p.Y));

                        // Close flushes the writer and closes the underlying FileStream.
                        myStWriter.Close();
                    }
                }
            }
        }
        
        private void OnMenuItemZoomFull(object sender, EventArgs e)
        {
            ZoomFull();
        }

        /// <summary>
        /// Resets the view to all data: the y axes switch to lane auto-scaling and X spans from the
        /// smallest to the largest X of all curves. Filtered curves report their raw extremes
        /// through GetRawMinX and GetRawMaxX; other curves contribute their first and last point,
        /// which assumes ascending X. The range passes through SetXScaleRange before labels and
        /// axes are recalculated.
        /// </summary>
        public void ZoomFull()
        {
            // calculate absolute min and max for content and do zoom out
            Scale axis = this.GraphPane.XAxis.Scale;
            double xMax = double.MinValue;
            double xMin = double.MaxValue;

            // SetYAutoScaleMode already runs AxisChange and Refresh once with the old X range; the
            // AxisChange at the end repeats the scaling with the new range.
            this.SetYAutoScaleMode(YAxisScaleMode.AutoScaleLanes);


            foreach (CurveItem curve in GraphPane.CurveList)
            {
                var filteredPoints = curve.Points as PointListFilter;
                if (filteredPoints != null)
                {
                    xMax = Math.Max(xMax, filteredPoints.GetRawMaxX());   
                    xMin = Math.Min(xMin, filteredPoints.GetRawMinX());
                }
                else if (curve.Points.Count > 0)
                {
                    xMin = Math.Min(xMin, curve.Points[0].X);
                    xMax = Math.Max(xMax, curve.Points[curve.Points.Count - 1].X);
                }
            }

            axis.Min = xMin;
            axis.Max = xMax;
            SetXScaleRange(axis.Min, axis.Max);
            this.UpdateMagnitudeLabel();

            // the axis change should maximize all y axes
            AxisChange();
        }
        private void MenuItem_About_Click(object sender, EventArgs e)
        {
            AboutBox ab = new AboutBox();
            ab.ShowDialog(this);
        }
        /// <summary>
        /// Toggles single y-axis mode. Turning it on shows only the first curve's axis and makes
        /// that curve active; turning it off shows all curve axes and clears the active curve. Both
        /// paths rescale and redraw.
        /// </summary>
        private void OnContextMenuNumYAxisClicked(object sender, EventArgs e)
        {
            _SingleYAxisMode = !_SingleYAxisMode;
            if (_SingleYAxisMode)
            {
                SetSingleYAxisVisibility(0);
                SetActiveCurve(0);
            }
            else
            {
                SetAllYAxisVisibility();
                SetActiveCurve(-1);
            }
            AxisChange();
            this.Refresh();
        }

        /// <summary>
        /// Windows Forms timer, so Tick runs on the UI thread; the constructor creates it with a
        /// 1000 ms interval and only EnableAutoUpdate starts it.
        /// </summary>
        private System.Windows.Forms.Timer _autoUpdateTimer = null;

        /// <summary>
        /// With auto-scroll on and curves present, keeps the current X width and moves the window
        /// so that it ends at the largest X in the data. In every case it then resyncs filter
        /// bounds, magnitude labels and axes.
        /// </summary>
        private void OnAutoUpdateTimer_Tick(object sender, System.EventArgs e)
        {

            if (GraphPane != null &&
                GraphPane.XAxis != null && null != GraphPane.XAxis.Scale)
            {
                var scale = GraphPane.XAxis.Scale;

                if (_DoAutoScroll &&
                (((List<CurveItem>)this.GraphPane.CurveList).Count > 0))
                {
                    // find maximum data range
                    double range = scale.Max - scale.Min;
                    // Starting from the old Min means the window never ends left of it. Example:
                    // Min 0, Max 60 and a newest X of 75 give a window from 15 to 75.
                    double max = scale.Min;

                    foreach (CurveItem curve in GraphPane.CurveList)
                    {
                        if (curve.NPts > 0)
                        {
                            // Unfiltered curves contribute their last point, which assumes
                            // ascending X.
                            var filter = curve.Points as PointListFilter;
                            if (filter != null)
                                max = Math.Max(max, filter.GetRawMaxX());
                            else
                                max = Math.Max(max, curve.Points[curve.NPts - 1].X);
                        }
                    }
                    // shift viewport to this position
                    scale.Min = max - range;
                    scale.Max = max;
                }

                this.SetXScaleRange(scale.Min, scale.Max);
                this.UpdateMagnitudeLabel();

                this.AxisChange();
            }
        }


        /// <summary>
        /// sets indivdual y axis scale ranges in y auto scale mode.
        /// </summary>
        /// <param name="oldState">zoomstate at setup scale range dialog</param>
        /// <param name="curve">curve for which the yaxis scale has to be set</param>
        /// <param name="axis">curve belonging yaxis</param>
        /// <param name="scaleRangeDlg">dialog containing the scale settings</param>
        /// <returns>true if all fine otherwise false</returns>
        private bool ScaleOneYAxis(ZoomState oldState, CurveItem curve, YAxis axis,
                                    ScaleRangeAdjust scaleRangeDlg)
        {
            double scaleRange = 0;
            // The range is parsed in the current culture; unparsable, zero or negative input
            // leaves the axis untouched and returns false.
            if (!Double.TryParse(scaleRangeDlg.EDBRange.Text, out scaleRange))
                return false;
            if (scaleRange <= 0)
                return false;
            // Start option 0 centers the window on the middle of the curve's full y range: ymin 2,
            // ymax 8 and range 10 give 0 to 10.
            if (scaleRangeDlg.CbxStartVal.SelectedIndex == 0)
            {
                // center (of full range) value is chosen
                double xmin, xmax, ymin, ymax;
                curve.GetRange(out xmin, out xmax, out ymin, out ymax, true, false, this.GraphPane);
                double centerVal = (ymin + ymax) / 2;
                axis.Scale.Max = centerVal + (scaleRange / 2);
                axis.Scale.Min = centerVal - (scaleRange / 2);
            }
            else
            {
                // min value is chosen
                double minVal;
                // Any other selection reads the combo box text as the lower bound.
                if (!Double.TryParse(scaleRangeDlg.CbxStartVal.Text, out minVal))
                    return false;
                axis.Scale.Max = minVal + scaleRange;
                axis.Scale.Min = minVal;
            }
            // Reported as a wheel zoom from a Y axis, which makes SendZoomEvent switch
            // auto-scaling off so the entered range is kept.
            SendZoomEvent(axis, oldState, new ZoomState(this.GraphPane, ZoomState.StateType.WheelZoom));

            return true;
        }

        /// <summary>
        /// Double-click handler, subscribed in InitializeComponent. On a Y axis it opens
        /// ScaleRangeAdjust for the first curve using that axis and can apply the same range to
        /// other visible axes; on the X axis it sets a timespan ending at the current Max; anywhere
        /// else it undoes one zoom step. Returning true stops the base control from handling the
        /// double-click.
        /// </summary>
        private bool DoubleClickEventAgilent(ZedGraphControl sender, MouseEventArgs e)
        {
            MouseEventArgs coord = (MouseEventArgs)e;
            // Allow double click setpoint for Y AxisScale 
            object obj;
            int index;
            this.GraphPane.FindNearestObject(new PointF(coord.X, coord.Y), this.CreateGraphics(), out obj, out index);
            if (obj is YAxis)
            {
                YAxis YAx = obj as YAxis;
                // get the corresponding curve
                CurveItem curve = null;
                foreach (CurveItem ic in this.GraphPane.CurveList)
                {
                    if (ic.GetYAxis(this.GraphPane) == YAx)
                    {
                        curve = ic;
                        // Candidates for the same settings: curves whose axis differs from the
                        // clicked one and is currently visible.
                        List<CurveItem> furtherCurves = new List<CurveItem>();
                        foreach (CurveItem furtherCurve in this.GraphPane.CurveList)
                        {
                            if (furtherCurve.GetYAxis(this.GraphPane).IsVisible)
                                if (furtherCurve.GetYAxis(this.GraphPane) != YAx)
                                    furtherCurves.Add(furtherCurve);
                        }
                        // do scale range dialog
                        ScaleRangeAdjust scaleRangeDlg = new ScaleRangeAdjust();
                        // The dialog opens at the clicked point, converted to screen coordinates.
                        Point location =
                            this.PointToScreen(coord.Location);
                        scaleRangeDlg.Top = location.Y;
                        scaleRangeDlg.Left = location.X;

                        scaleRangeDlg.Text =
                            String.Format(CultureInfo.CurrentUICulture,
                                          Strings.ScaleRangeAdjustTitle, curve.Label.Text);
                        scaleRangeDlg.CbxStartVal.SelectedIndex = 0;
                        scaleRangeDlg.AddFurtherCurvesToSelectBox(furtherCurves);
                        if (DialogResult.OK == scaleRangeDlg.ShowDialog(this))
                        {
                            //Save zoom state
                            ZoomState oldState = 
                                        ZoomStateSave(this.GraphPane, ZoomState.StateType.WheelZoom);

                            // The state is saved once before any axis changes, and every axis
                            // reports against it. A parse failure returns right away; axes already
                            // rescaled stay that way.
                            if (!ScaleOneYAxis(oldState, curve, YAx, scaleRangeDlg))
                                return true;
                            
                            // rescale further axes
                            List<CurveItem> selFurtherCurves = scaleRangeDlg.GetSelectedFurtherCurves();
                            foreach (CurveItem actCurve in selFurtherCurves)
                            {
                                YAxis axis = (YAxis)actCurve.GetYAxis(GraphPane);
                                if (!ScaleOneYAxis(oldState, actCurve, axis, scaleRangeDlg))
                                    return true;
                            }

                            AxisChange();
                            Update();
                        }

                        // Only the first curve found on the clicked axis is handled.
                        break;
                    }
                }
            }
            else if (obj is XAxis)
            {
                XAxis XAx = obj as XAxis;
                ScaleRangeAdjust scaleRangeDlg = new ScaleRangeAdjust();
                Point location = this.PointToScreen(coord.Location);
                scaleRangeDlg.Top = location.Y;
                scaleRangeDlg.Left = location.X;

                // The start-value box does not apply to the X axis, so only a timespan is asked
                // for.
                scaleRangeDlg.CbxStartVal.Enabled = false;
                scaleRangeDlg.Text = Strings.ScaleRangeAdjustTitleTimespan;

                if (DialogResult.OK == scaleRangeDlg.ShowDialog())
                {
                    double timespan;
                    if (!Double.TryParse(scaleRangeDlg.EDBRange.Text, out timespan))
                        return true;
                    if (timespan <= 0)
                        return true;
                    // The right edge stays put: Max 120 and a timespan of 30 give 90 to 120.
                    XAx.Scale.Min = XAx.Scale.Max - timespan;
                    this.SetXScaleRange(XAx.Scale.Min, XAx.Scale.Max);
                    AxisChange();
                    this.Update();
                }
            }

            else
            {
                // unzoom the pane
                ZoomState oldState = new ZoomState(this.GraphPane, ZoomState.StateType.Zoom);
                // ZedGraph's ZoomOut restores the most recent state on the pane's zoom stack.
                ZoomOut(this.GraphPane);
                this.SetXScaleRange(this.GraphPane.XAxis.Scale.Min, this.GraphPane.XAxis.Scale.Max);

                // The Zoom type makes SendZoomEvent switch auto-scaling and auto-scroll off.
                SendZoomEvent(this.GraphPane, oldState,
                                            new ZoomState(this.GraphPane, ZoomState.StateType.Zoom));
                this.Refresh();
            }
            return true;

        }

        private void SetAxisAutoScale(Axis axis, bool isActive)
        {
            axis.Scale.MaxAuto = isActive;
            axis.Scale.MinAuto = isActive;
            
        }

        /// <summary>
        /// Applies one mouse move of a pan. The anchor and current point are turned into data
        /// values, and PanScale shifts each scale by their difference. With an axis under the press
        /// only that axis moves, X only with horizontal pan and Y only with vertical pan; otherwise
        /// X, X2 and every Y and Y2 axis move. The anchor then becomes the current point, so each
        /// move shifts by its own increment.
        /// </summary>
        private Point HandlePanMove(Point mousePt)
        {
            double[] yCenStart, yCenEnd;
            double[] y2CenStart, y2CenEnd;

            double xCenStart, x2CenStart;
            double xCenEnd, x2CenEnd;

            // ReverseTransform retrieves the cartesian coordinate at a point
            _dragPane.ReverseTransform(_dragStartPt, out xCenStart, out x2CenStart,
                           out yCenStart, out y2CenStart);
            _dragPane.ReverseTransform(mousePt, out xCenEnd, out x2CenEnd,
                           out yCenEnd, out y2CenEnd);

            if (_dragAxis != null)
            {
                if (this.IsEnableHPan && _dragAxis is XAxis)
                {
                    // Values come from the dragged axis's own scale, so a secondary Y axis pans in
                    // its own units.
                    double PrevXValue = _dragAxis.Scale.ReverseTransform(_dragStartPt.X);
                    double CurrXValue = _dragAxis.Scale.ReverseTransform(mousePt.X);
                    PanScale(_dragAxis, PrevXValue, CurrXValue);
                }

                if (this.IsEnableVPan && _dragAxis is YAxis)
                {
                    double PrevYValue = _dragAxis.Scale.ReverseTransform(_dragStartPt.Y);
                    double CurrYValue = _dragAxis.Scale.ReverseTransform(mousePt.Y);
                    PanScale(_dragAxis, PrevYValue, CurrYValue);
                }
                Refresh();
            }
            else
            {
                if (this.IsEnableHPan)
                {
                    // shift direction horizontally
                    PanScale(_dragPane.XAxis, xCenStart, xCenEnd);
                    PanScale(_dragPane.X2Axis, x2CenStart, x2CenEnd);
                }

                if (this.IsEnableVPan)
                {
                    // The arrays hold one entry per Y and Y2 axis, in list order.
                    for (int i = 0; i < yCenStart.Length; i++)
                        PanScale(_dragPane.YAxisList[i], yCenStart[i], yCenEnd[i]);

                    for (int i = 0; i < y2CenStart.Length; i++)
                        PanScale(_dragPane.Y2AxisList[i], y2CenStart[i], y2CenEnd[i]);

                }

                this.Refresh();
            }

            _dragStartPt = mousePt;
            return mousePt;
        }
        /// <summary>
        /// Runs on mouse up after a pan. Only when the pane differs from the snapshot taken at
        /// press time is that snapshot pushed onto the zoom stack and the zoom event raised, with
        /// the dragged axis or the pane as sender.
        /// </summary>
        private void HandlePanFinish(Axis axis)
        {
            if (_dragPane != null && _zoomState != null && _zoomState.IsChanged(_dragPane))
            {
                ZoomState oldState = _zoomState;
                // ZoomStatePush also clears _zoomState, so oldState keeps the reference for the
                // event.
                ZoomStatePush(_dragPane);
                this.SetXScaleRange(this.GraphPane.XAxis.Scale.Min, this.GraphPane.XAxis.Scale.Max);

                if (axis != null)
                    this.SendZoomEvent(axis, oldState,
                        new ZoomState(_dragPane, ZoomState.StateType.Pan));
                else
                    this.SendZoomEvent(this.GraphPane, oldState,
                        new ZoomState(_dragPane, ZoomState.StateType.Pan));
                this.Refresh();
            }
        }

        /// <summary>
        /// Rubber-band feedback: DrawReversibleFrame draws by inverting screen pixels, so drawing
        /// the old frame a second time erases it before the new one is drawn. The end point is
        /// clamped to the chart rect.
        /// </summary>
        private void HandleZoomMove(Point mousePt)
        {
            // Erase the old zoom rect
            Rectangle oldRect = CalcScreenRect(_dragStartPt, _dragEndPt);
            ControlPaint.DrawReversibleFrame(oldRect, this.BackColor, FrameStyle.Dashed);

            // Figure out the new zoom rect
            _dragEndPt = Point.Round(BoundPointToRect(mousePt, _dragPane.Chart.Rect));
            Rectangle newRect = CalcScreenRect(_dragStartPt, _dragEndPt);

            // Redraw the zoom rect
            ControlPaint.DrawReversibleFrame(newRect, this.BackColor, FrameStyle.Dashed);
        }

        /// <summary>
        /// Applies the rubber-band selection on mouse up. The drag must exceed 4 pixels in each
        /// enabled direction: with both zooms on, a 10 by 3 pixel drag does nothing, while with
        /// only horizontal zoom it is enough. X and X2 take the selected span when horizontal zoom
        /// is on, every Y and Y2 axis when vertical zoom is on, all with auto-scaling off.
        /// </summary>
        private void HandleZoomFinish(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Figure out the new selection box
            PointF newPoint = BoundPointToRect(new Point(e.X, e.Y), _dragPane.Chart.Rect);

            // test to see if the mouse has been dragged out the selected window
            if ((Math.Abs(newPoint.X - _dragStartPt.X) > 4 || !this.IsEnableHZoom) &&
                (Math.Abs(newPoint.Y - _dragStartPt.Y) > 4 || !this.IsEnableVZoom))
            {

                double x1, x2, y1, y2;
                double[] x11, x22, y11, y22;

                // ZedGraph's overload returns X, X2, the Y array and the Y2 array in that order,
                // so y1 and y2 hold the X2 values, x11 and y11 the Y values, and x22 and y22 the
                // Y2 values at start and end.
                _dragPane.ReverseTransform(_dragStartPt, out x1, out y1, out x11, out x22);
                _dragPane.ReverseTransform(newPoint, out x2, out y2, out y11, out y22);

                if (this.IsEnableHZoom)
                {
                    _dragPane.XAxis.Scale.Min = Math.Min(x1, x2);
                    _dragPane.XAxis.Scale.MinAuto = false;
                    _dragPane.XAxis.Scale.Max = Math.Max(x1, x2);
                    _dragPane.XAxis.Scale.MaxAuto = false;

                    _dragPane.X2Axis.Scale.Min = Math.Min(y1, y2);
                    _dragPane.X2Axis.Scale.MinAuto = false;
                    _dragPane.X2Axis.Scale.Max = Math.Max(y1, y2);
                    _dragPane.X2Axis.Scale.MaxAuto = false;
                }
                if (this.IsEnableVZoom)
                {
                    for (int i = 0; i < x11.Length; i++)
                    {
                        _dragPane.YAxisList[i].Scale.Min = Math.Min(x11[i], y11[i]);
                        _dragPane.YAxisList[i].Scale.Max = Math.Max(x11[i], y11[i]);

                        _dragPane.YAxisList[i].Scale.MinAuto = false;
                        _dragPane.YAxisList[i].Scale.MaxAuto = false;
                    }
                    for (int i = 0; i < x22.Length; i++)
                    {

                        _dragPane.Y2AxisList[i].Scale.Min = Math.Min(x22[i], y22[i]);
                        _dragPane.Y2AxisList[i].Scale.Max = Math.Max(x22[i], y22[i]);

                        _dragPane.Y2AxisList[i].Scale.MinAuto = false;
                        _dragPane.Y2AxisList[i].Scale.MaxAuto = false;
                    }
                }

                // Add a new state to the zoom stack
                ZoomState oldState = this._zoomState;
                // The press-time snapshot becomes the undo entry and the old state passed with the
                // event.
                this.ZoomStatePush(_dragPane);
                this.SetXScaleRange(this.GraphPane.XAxis.Scale.Min, this.GraphPane.XAxis.Scale.Max);

                this.SendZoomEvent(this.GraphPane, oldState,
                                    new ZoomState(_dragPane, ZoomState.StateType.Zoom));

                // Redraw with the new axis scaling
                _dragPane.AxisChange(this.CreateGraphics());
                this.Refresh();
            }
        }
        /// <summary>
        /// Synchronize two axes by assigning the scale properties of the source to the destination axis
        /// </summary>
        /// <param name="source">the sychronization source axis</param>
        /// <param name="dest">the destination axis</param>
        private void Synchronize(Axis source, Axis dest)
        {
            // Copies range, step sizes and the matching auto flags, so dest keeps or drops
            // auto-scaling exactly as source does.
            dest.Scale.Min = source.Scale.Min;
            dest.Scale.Max = source.Scale.Max;
            dest.Scale.MajorStep = source.Scale.MajorStep;
            dest.Scale.MinorStep = source.Scale.MinorStep;
            dest.Scale.MinAuto = source.Scale.MinAuto;
            dest.Scale.MaxAuto = source.Scale.MaxAuto;
            dest.Scale.MajorStepAuto = source.Scale.MajorStepAuto;
            dest.Scale.MinorStepAuto = source.Scale.MinorStepAuto;
        }

        /// <summary>
        /// Clamps each coordinate into the rect on its own: with the rect spanning x 50 to 450, x
        /// 500 becomes 450 while an inside y is kept.
        /// </summary>
        private PointF BoundPointToRect(Point mousePt, RectangleF rect)
        {
            PointF newPoint = new PointF(mousePt.X, mousePt.Y);
            if (mousePt.X < rect.X)
                newPoint.X = rect.X;
            if (mousePt.X > rect.Right)
                newPoint.X = rect.Right;
            if (mousePt.Y < rect.Y)
                newPoint.Y = rect.Y;
            if (mousePt.Y > rect.Bottom)
                newPoint.Y = rect.Bottom;
            return newPoint;
        }

        /// <summary>
        /// Turns two client points into a screen rectangle for DrawReversibleFrame, sized end minus
        /// start, so the size can be negative when dragging up or left. During a zoom with one
        /// direction disabled, the frame spans the full chart height (vertical zoom off) or width
        /// (horizontal zoom off).
        /// </summary>
        private Rectangle CalcScreenRect(Point mousePt1, Point mousePt2)
        {
            Point newOriginScreen = this.PointToScreen(mousePt1);
            Size newSize = new Size(
                                    mousePt2.X - mousePt1.X,
                                    mousePt2.Y - mousePt1.Y
                                    );
            Rectangle retVal = new Rectangle(
                                        newOriginScreen,
                                        newSize
                                        );

            if (_isZooming)
            {
                Rectangle chartRect = Rectangle.Round(_dragPane.Chart.Rect);
                Point newChartOriginSCreen = this.PointToScreen(chartRect.Location);

                if (!this.IsEnableVZoom)
                {
                    retVal.Y = newChartOriginSCreen.Y;
                    retVal.Height = chartRect.Height + 1;
                }
                else if (!this.IsEnableHZoom)
                {
                    retVal.X = newChartOriginSCreen.X;
                    retVal.Width = chartRect.Width + 1;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Replaces any pending snapshot with one of the pane as it is now and returns it; a later
        /// save discards a snapshot that was never pushed.
        /// </summary>
        private ZoomState ZoomStateSave(GraphPane primaryPane, ZoomState.StateType type)
        {
            // Clean up any existing saved state
            this.ZoomStateClear();
            // Create a new one with the current state of the passed GraphPane
            _zoomState = new ZoomState(primaryPane, type);
            return _zoomState;
        }

        /// <summary>
        /// A null pending state pushes nothing.
        /// </summary>
        private void ZoomStatePush(GraphPane primaryPane)
        {
            // Add the zoomstate to the stack
            if (_zoomState != null)
                primaryPane.ZoomStack.Add(_zoomState);

            // Clear the zoomstate just for completeness
            this.ZoomStateClear();
        }

        private void ZoomStateClear()
        {
            // Just clears out the current ZoomState value
            _zoomState = null;
        }
        #endregion private methods
        #region public properties
        /// <summary>
        /// The setter only stores the mode; SetYAutoScaleMode also rescales.
        /// </summary>
        [Bindable(true)]
        [NotifyParentProperty(true)]
        [DefaultValue(YAxisScaleMode.AutoScaleOff)]
        [Category("Agilent Extensions")]
        [Description("selects initial YAxis scale mode")]
        public YAxisScaleMode YAutoScaleMode
        {
            get { return _AutoScaleMode; }
            set { _AutoScaleMode = value; }
        }

        /// <summary>
        /// Read by the auto-update tick; rubber-band zooms clear it through SendZoomEvent.
        /// </summary>
        [Bindable(true)]
        [NotifyParentProperty(true)]
        [Category("Agilent Extensions")]
        [DefaultValue(false)]
        [Description("true to enable autoscroll")]
        public bool DoAutoScroll
        {
            get { return this._DoAutoScroll; }
            set { _DoAutoScroll = value; }
        }

        [Bindable(true)]
        [NotifyParentProperty(true)]
        [Category("Agilent Extensions")]
        [DefaultValue(false)]
        [Description("true to show zoom full menu item")]
        public bool ShowZoomFullMenuItem
        {
            get { return this._ShowZoomFullMenuItem; }
            set { _ShowZoomFullMenuItem = value; }
        }

        [Bindable(true)]
        [NotifyParentProperty(true)]
        [Category("Agilent Extensions")]
        [DefaultValue(false)]
        [Description("true to show autoscale menu item")]
        public bool ShowAutoScaleMenuItem
        {
            get { return this._ShowAutoScaleMenuItem; }
            set { _ShowAutoScaleMenuItem = value; }
        }

        [Bindable(true)]
        [NotifyParentProperty(true)]
        [Category("Agilent Extensions")]
        [DefaultValue(false)]
        [Description("true to show Export CSV menu item")]
        public bool ShowExportCSVMenuItem
        {
            get { return this._ShowExportCSVMenuItem; }
            set { _ShowExportCSVMenuItem = value; }
        }

        /// <summary>
        /// Only controls the AutoScroll menu entry; scrolling itself depends on DoAutoScroll and a
        /// running timer.
        /// </summary>
        [Bindable(true)]
        [NotifyParentProperty(true)]
        [Category("Agilent Extensions")]
        [DefaultValue(false)]
        [Description("true to show autoscroll menu item and to enable autoscroll feature")]
        public bool ShowAutoScrollMenuItem
        {
            get { return this._ShowAutoScrollMenuItem; }
            set { _ShowAutoScrollMenuItem = value; }
        }

        /// <summary>
        /// Goes straight to the Forms timer's Interval, which counts milliseconds; the constructor
        /// sets 1000.
        /// </summary>
        [Bindable(true)]
        [NotifyParentProperty(true)]
        [Category("Agilent Extensions")]
        [DefaultValue(1000)]
        [Description("Defines the update rate in seconds")]
        public int AutoUpdatePeriod
        {
            get { return _autoUpdateTimer.Interval; }
            set
            {
                _autoUpdateTimer.Interval = value;
            }
        }

        /// <summary>
        /// The timer starts only at run time, never in the designer; false stops it.
        /// </summary>
        [Bindable(true)]
        [NotifyParentProperty(true)]
        [Category("Agilent Extensions")]
        [DefaultValue(false)]
        [Description("Enables the auto update of the graph control")]
        public bool EnableAutoUpdate
        {
            get { return _DoAutoUpdate; }
            set
            {
                _DoAutoUpdate = value;
                if (_DoAutoUpdate && !this.DesignMode)
                    _autoUpdateTimer.Start();
                else
                    _autoUpdateTimer.Stop();
            }
        }

        /// <summary>
        /// Only controls whether the single y-axis toggle is offered in the context menu.
        /// </summary>
        [Bindable(true)]
        [NotifyParentProperty(true)]
        [Category("Agilent Extensions")]
        [DefaultValue(false)]
        [Description("true to show Show only one y-axis menu item and enable switching of y-axis")]
        public bool ShowYAxisReductionMenuItem
        {
            get { return this._EnableSingleYAxisMode; }
            set { _EnableSingleYAxisMode = value; }
        }

        /// <summary>
        /// The setter only stores the flag; axis visibility and the active curve are updated by the
        /// menu toggle, not here.
        /// </summary>
        [Bindable(true)]
        [NotifyParentProperty(true)]
        [Category("Agilent Extensions")]
        [DefaultValue(false)]
        [Description("true to show only one y-axis the switching between the axes is done by clicking the legend of curve")]
        public bool SingleYAxisMode
        {
            get { return this._SingleYAxisMode; }
            set { _SingleYAxisMode = value; }
        }
        #endregion public properties 
        #region public methods

        /// <summary>
        /// </summary>
        public LanviMexControl()
        {
            // InitializeComponent runs first and subscribes the double-click and click handlers.
            InitializeComponent();

            // register self methods for various events
            this.MouseDownEvent +=
                new ZedGraphControl.ZedMouseEventHandler(this.MouseDownHandler);
            // Two MouseDown handlers run in registration order: drag detection first, then legend
            // and curve selection.
            this.MouseDownEvent +=
                new ZedGraphControl.ZedMouseEventHandler (this.SwitchSingleAxis_MouseDownEvent);
            this.MouseUpEvent +=
                new ZedGraphControl.ZedMouseEventHandler(this.MouseUpHandler);
            this.MouseMoveEvent +=
                new ZedGraphControl.ZedMouseEventHandler(this.MouseMoveHandler);
            // replace the wheel handling of the base control
            this.MouseWheel -= new MouseEventHandler(ZedGraphControl_MouseWheel);
            // The base wheel handler is unsubscribed just before, so only MouseWheelHandler zooms.
            this.MouseWheel += new MouseEventHandler(this.MouseWheelHandler);
            
            // Zoom events raised by the base control are routed through SendZoomEvent, so
            // subscribers receive them on both events of this class.
            base.ZoomEvent += LanviMexControl_ZoomEvent;

            // Create a new TextObj and save it for later use
            _InfoTextObj = new TextObj("",
                0.01f, 0.99f,
                CoordType.PaneFraction,
                AlignH.Left, AlignV.Bottom);
            _InfoTextObj.FontSpec.Size = 7.0f;
            _InfoTextObj.FontSpec.Fill.IsVisible = false;
            _InfoTextObj.FontSpec.Border.IsVisible = false;
            // Added to the pane's graphic objects so it is drawn with the pane; InfoText edits it
            // in place.
            this.GraphPane.GraphObjList.Add(_InfoTextObj);

            this.ContextMenuBuilder += new ZedGraphControl.ContextMenuBuilderEventHandler(LanviMexControl_ContextMenuBuilder);

            // Legend caption with and outline with size*2 as setting in the legend ctor
            this.GraphPane.Legend.Position = LegendPos.TopFlushLeft;
            this.GraphPane.Legend.Border.InflateFactor = 2f;
            // Cloned after the legend settings above, as the template for normal legend labels.
            _LegendFontSpec = this.GraphPane.Legend.FontSpec.Clone();

            _LegendFontSpec.Size = 9f;
            _LegendFontSpec.Angle = 0f;

            _LegendFontSpecActiveCurve = _LegendFontSpec.Clone();
            _LegendFontSpecActiveCurve.IsBold = true;
            _LegendFontSpecActiveCurve.IsUnderline = true;

            _autoUpdateTimer = new System.Windows.Forms.Timer();
            _autoUpdateTimer.Interval = 1000;
            _autoUpdateTimer.Tick += new System.EventHandler(OnAutoUpdateTimer_Tick);

            // Wheel zooms over the chart center on the pointer.
            IsZoomOnMouseCenter = true;

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The auto-update timer is not held in components, so it is stopped and disposed
            // separately, whatever the value of disposing.
            if (_autoUpdateTimer != null)
            {
                _autoUpdateTimer.Stop();
                _autoUpdateTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // LanviMexControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "LanviMexControl";
            DoubleClickEvent += new ZedGraphControl.ZedMouseEventHandler(this.DoubleClickEventAgilent);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.LanviMexControl_MouseClick);
            this.ResumeLayout(false);

        }
        #endregion

        #endregion public methods

        #region tempFunctions


        /// <summary>
        ///Mouse click handler
        /// </summary>
        private void LanviMexControl_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (_SingleYAxisMode)
            {
                object found;
                int indexfound = 0;
                GraphPane.FindNearestObject(new PointF(e.X, e.Y), this.CreateGraphics(), out found, out indexfound);

                if (found is LineItem)
                {
                    LineItem curve = found as LineItem;
                }
            }

        }

          #endregion tempFunctions

        /// <summary>
        /// The scaling modes for the y axes.
        /// </summary>
        public enum YAxisScaleMode : int
        {
            /// <summary>
            /// Off: AxisChange computes no y range and lets PickScale settle the current one.
            /// </summary>
            AutoScaleOff = 0,
            /// <summary>
            /// Lanes: each curve gets its own horizontal band of the plot.
            /// </summary>
            AutoScaleLanes = 1,
            /// <summary>
            /// Full: each y axis spans its own curve's data plus grace.
            /// </summary>
            AutoScaleFull = 2,
            /// <summary>
            /// Makes AxisChange use ZedGraph's own scaling instead of the custom modes.
            /// </summary>
            ZedGraphDefaultScaling = 3,
            /// <summary>
            /// Unified: all y axes share one range covering every curve.
            /// </summary>
            AutoScaleUnified = 4,
        }
    }
}
