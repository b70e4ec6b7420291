/*
 * Draws scientific 2D plots inside a PictureBox. The caller adds layer objects to the Layers list.
 * Setters that change geometry, the axis limits, log mode or font clear transformValid, and so
 * does OnResize. OnPaint then calls updateTransform, which checks the setup, computes the linear
 * world-to-pixel factors and builds the tick arrays with getAxisTicks. Painting fills the canvas,
 * draws the grid and the visible layers by ZPosition, then the frame, ticks and labels in the
 * margins. Any exception during painting is caught and shown as red text.
 */
using System;

// Ignore Spelling: Aux

#region The GraphicsSurface Control

namespace AuxControls

{

  /// <summary>
  /// A custom GDI+ 2D graphics display control for scientific 2D plots.
  /// </summary>
  /// <remarks>
  /// Layers are painted in the order of their ZPosition. Layers of equal zPosition
  /// are painted in arbitrary order. Zero width and height diagrams are not permitted.
  /// It is strongly recommended that all classes that are exposed to the public are immutable to avoid race conditions.
  ///
  /// </remarks>

  public class Diagram : System.Windows.Forms.PictureBox
  {

    #region Public Classes

    /// <summary>
    /// Base of every layer kind. OnPaint draws a layer only when Visible is true and ZPosition lies
    /// between 0 and maxZPosition. A ZPosition outside that range is never drawn, except in the
    /// single-custom-layer case.
    /// </summary>
    public class LayerBaseClass
    {

      // id number for identification,

      public int ID;
      /// <summary>
      /// Checked in the z-ordered layer loop. A lone CustomGraphicsLayer is painted without looking
      /// at this flag.
      /// </summary>
      public bool Visible = true;
      // drawing order; layers with lower value are drawn below
      // other layers
      public int ZPosition = 1;
    }

    /// <summary>
    /// Auto draws connecting lines and adds point markers only when the curve has 20 points or
    /// fewer.
    /// </summary>
    public enum CurveStyle
    {
      Auto,
      Lines,
      Points,
      LinesAndPoints,
    }

    /// <summary>
    /// Point i joins DataX[i] and DataY[i]. The point count comes from DataX.Length, so DataY needs
    /// at least that many elements.
    /// </summary>
    public class SinglePrecDataLayer : LayerBaseClass
    {
      public CurveStyle Style;
      public System.Drawing.Color Color;
      public float[] DataX;
      public float[] DataY;

      /// <summary>
      /// The arrays are stored by reference, not copied. Changing their contents shows up on the
      /// next paint.
      /// </summary>
      public SinglePrecDataLayer(float[] dataX, float[] dataY, System.Drawing.Color color, CurveStyle style)
      {

        DataX = dataX;
        DataY = dataY;
        Color = color;
        Style = style;
      }
    }

    /// <summary>
    /// Values are cast to float before mapping, so precision beyond float is lost on screen.
    /// </summary>
    public class DoublePrecDataLayer : LayerBaseClass
    {
      public CurveStyle Style;
      public System.Drawing.Color Color;
      public double[] DataX;
      public double[] DataY;

      public DoublePrecDataLayer(double[] dataX, double[] dataY, System.Drawing.Color color, CurveStyle style)
      {

        DataX = dataX;
        DataY = dataY;
        Color = color;
        Style = style;
      }
    }

    /// <summary>
    /// Draws a band the full canvas height between two x values, clamped to MinX..MaxX and filled
    /// with SelectionColor.
    /// </summary>
    public class HorizontalSelectionLayer : LayerBaseClass
    {
      public double SelectionStart;
      public double SelectionEnd;

      public HorizontalSelectionLayer(double start, double end)
      {

        SelectionStart = start;
        SelectionEnd = end;
      }
    }

    /// <summary>
    /// Draws a line at data y = Position across the whole canvas width, in the layer's own color.
    /// </summary>
    public class HorizontalLineLayer : LayerBaseClass
    {
      public double Position;
      public System.Drawing.Color Color;

      public HorizontalLineLayer(double position, System.Drawing.Color color)
      {

        Position = position;
        Color = color;
      }
    }

    /// <summary>
    /// Draws a line at data x = Position over the whole canvas height.
    /// </summary>
    public class VerticalLineLayer : LayerBaseClass
    {
      public double Position;
      public System.Drawing.Color Color;

      public VerticalLineLayer(double position, System.Drawing.Color color)
      {

        Position = position;
        Color = color;
      }
    }

    /// <summary>
    /// Draws the same Text once per (DataX[i], DataY[i]) point, with the text's top-left corner at
    /// the mapped point. There is no constructor, so every field must be assigned before painting.
    /// </summary>
    public class DataLabelLayer : LayerBaseClass
    {
      public System.Drawing.Color Color;
      public float[] DataX;
      public float[] DataY;
      public string Text;
    }

    /// <summary>
    /// Places text relative to the canvas, not to data coordinates. Alignment picks one of nine
    /// positions.
    /// </summary>
    public class WindowLabelLayer : LayerBaseClass
    {
      public System.Drawing.Color Color;
      public System.Drawing.ContentAlignment Alignment;
      public float Line;
      public string Text;

      public WindowLabelLayer(string text, System.Drawing.ContentAlignment alignment, float line, System.Drawing.Color color)
      {

        Text = text;
        Alignment = alignment;
        Line = line;
        Color = color;
      }
    }

    /// <summary>Custom Draw Function</summary>
    /// <value>Anonymous function to be visualized in the plot.</value>
    public class CustomGraphicsLayer : LayerBaseClass
    {
      // custom draw, for other things...
      public System.Windows.Forms.PaintEventHandler CustomPaint;

      /// Initializes a CustomGraphicsLayer
      ///
      public CustomGraphicsLayer(System.Windows.Forms.PaintEventHandler customPaint)
      {

        // The handler receives this diagram as sender and a PaintEventArgs whose clip rectangle is
        // the canvas rectangle. It can map data with coordToCanvasX and coordToCanvasY.
        CustomPaint = customPaint;
      }
    }

    #endregion

    #region Private Fields

    /// <summary>
    /// The layer loop runs z-levels 0 through this value, so layers are painted in four passes.
    /// </summary>
    public const int maxZPosition = 3;

    /// <summary>
    /// Exposed directly through Layers. Adding or removing items does not repaint by itself; the
    /// caller must invalidate the control.
    /// </summary>
    private System.Collections.Generic.List<LayerBaseClass> layers = new System.Collections.Generic.List<LayerBaseClass>();

    /// <summary>
    /// Pixel margins between the control edge and the canvas frame. Tick labels and axis labels are
    /// drawn in the bottom and left margins.
    /// </summary>
    private int borderTop = 10;
    private int borderBottom = 40;
    private int borderLeft = 40;
    private int borderRight = 10;

    /// <summary>
    /// The limits need min &lt; max, and min &gt; 0 on a log axis. Otherwise updateTransform leaves
    /// the transform invalid and "Invalid diagram coordinates." is drawn whenever layers exist.
    /// </summary>
    private float minX = -1.0f;
    private float maxX = +1.0f;
    private float minY = -1.0f;
    private float maxY = +1.0f;

    /// <summary>
    /// Each color is paired with a brush or pen built from it. The property setters dispose the old
    /// GDI object and create a new one so the pair stays in step.
    /// </summary>
    private System.Drawing.Color diagramColor = System.Drawing.Color.White;
    private System.Drawing.Brush diagramBrush = new System.Drawing.SolidBrush(System.Drawing.Color.White);

    private System.Drawing.Color gridColor = System.Drawing.Color.LightGray;
    private System.Drawing.Pen gridPen = new System.Drawing.Pen(System.Drawing.Color.LightGray);

    private System.Drawing.Color selectionColor = System.Drawing.Color.FromArgb(212, 212, 212);
    private System.Drawing.Brush selectionBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(212, 212, 212));

    private string axisLabelX = "";
    private string axisLabelY = "";

    /// <summary>
    /// Multipliers of the decade size tried by getAxisTicks for linear tick spacing, from coarsest
    /// to finest in a 1-2-5 pattern.
    /// </summary>
    float[] axisStepDown = { 1.0f, 0.5f, 0.2f, 0.1f, 0.05f, 0.02f, 0.01f, 0.005f, 0.002f };

    #endregion

    /// <value>List of layers providing lines, curves, text and anonymous functions to </value>
    public System.Collections.Generic.List<LayerBaseClass> Layers { get { return this.layers; } }

    /// <summary>Top margin</summary>
    /// <value>Margin between the Canvas and the top of the control.</value>
    public int BorderTop { get { return this.borderTop; } set { this.borderTop = value; this.transformValid = false; this.Invalidate(); } }
    /// <summary>Bottom margin</summary>
    /// <value>Margin between the Canvas and the bottom of the control.</value>
    public int BorderBottom { get { return this.borderBottom; } set { this.borderBottom = value; this.transformValid = false; this.Invalidate(); } }
    /// <summary>Left margin</summary>
    /// <value>Margin between the Canvas and the left of the control.</value>
    public int BorderLeft { get { return this.borderLeft; } set { this.borderLeft = value; this.transformValid = false; this.Invalidate(); } }
    /// <summary>Right margin</summary>
    /// <value>Margin between the Canvas and the right of the control.</value>
    public int BorderRight { get { return this.borderRight; } set { this.borderRight = value; this.transformValid = false; this.Invalidate(); } }
    /// <summary>Minimal x value</summary>
    /// <value>
    /// Lower limit of the horizontal axis. Also the left limit or the diagram canvas.
    /// Initially set to <b><c>-1.0</c></b>;
    /// </value>
    public float MinX { get { return this.minX; } set { this.minX = value; this.transformValid = false; this.Invalidate(); } }
    /// <summary>Maximal x value</summary>
    /// <value>
    /// Upper limit of the horizontal axis. Also the right limit or the diagram canvas.
    /// Initially set to <b><c>1.0</c></b>;
    /// </value>
    public float MaxX { get { return this.maxX; } set { this.maxX = value; this.transformValid = false; this.Invalidate(); } }
    /// <summary>Minimal y value</summary>
    /// <value>
    /// Lower limit of the vertical axis. Also the bottom limit or the diagram canvas.
    /// Initially set to <b><c>-1.0</c></b>;
    /// </value>
    public float MinY { get { return this.minY; } set { this.minY = value; this.transformValid = false; this.Invalidate(); } }
    /// <summary>Maximal y value</summary>
    /// <value>
    /// Upper limit of the vertical axis. Also the top limit or the diagram canvas.
    /// Initially set to <b><c>1.0</c></b>;
    /// </value>
    public float MaxY { get { return this.maxY; } set { this.maxY = value; this.transformValid = false; this.Invalidate(); } }

    /// <summary>
    /// Changing either log flag clears transformValid, because ticks are built differently for log
    /// axes.
    /// </summary>
    private bool logX = false;
    private bool logY = false;

    /// <summary>Logarithmic horizontal mapping</summary>
    /// <value>Sets whether the horizontal data mapping is logarithmic or linear</value>
    public bool LogX { get { return this.logX; } set { this.logX = value; this.transformValid = false; this.Invalidate(); } }
    /// <summary>Logarithmic vertical mapping</summary>
    /// <value>Sets whether the vertical data mapping is logarithmic or linear</value>
    public bool LogY { get { return this.logY; } set { this.logY = value; this.transformValid = false; this.Invalidate(); } }

    /// <summary>
    /// The setter only invalidates; the grid reuses the existing tick arrays, so the transform
    /// stays valid.
    /// </summary>
    private bool showGrid = false;
    /// <summary>Displays a grid</summary>
    /// <value>Specifies whether to display a grid at certain axis divisons or not.
    /// </value>
    public bool ShowGrid { get { return this.showGrid; } set { this.showGrid = value; this.Invalidate(); } }

    /// <summary>Diagram background color</summary>
    /// <value>
    /// Background color of the canvas.
    /// </value>
    public System.Drawing.Color DiagramColor { get { return this.diagramColor; } set { this.diagramColor = value; this.diagramBrush.Dispose(); this.diagramBrush = new System.Drawing.SolidBrush(value); this.Invalidate(); } }

    /// <summary>
    /// Created by the ForeColor setter and used for the frame, ticks, tick labels, axis labels and
    /// the invalid-setup message.
    /// </summary>
    private System.Drawing.Pen axisPen;
    private System.Drawing.Brush axisBrush;

    /// <summary>Axis color</summary>
    /// <value>
    /// Color of the axis lines and tick labels.
    /// </value>
    [System.ComponentModel.Browsable(true)]
    public override System.Drawing.Color ForeColor
    {
      get
      {
        return base.ForeColor;
      }
      set
      {
        base.ForeColor = value;
        // The null-conditional calls matter on the first call from the constructor, when no pen or
        // brush exists yet.
        this.axisPen?.Dispose();
        this.axisBrush?.Dispose();
        this.axisPen = new System.Drawing.Pen(value);
        this.axisBrush = new System.Drawing.SolidBrush(value);
        this.Invalidate();
      }
    }

    /// <summary>Grid color</summary>
    /// <value>Color for grid lines.</value>
    [System.ComponentModel.Browsable(true)]
    public System.Drawing.Color GridColor { get { return this.gridColor; } set { this.gridColor = value; this.gridPen.Dispose(); this.gridPen = new System.Drawing.Pen(value); this.Invalidate(); } }

    /// <summary>Selections areas color</summary>
    /// <value>
    /// Vertically infinite area(s) around x selections.
    /// </value>
    [System.ComponentModel.Browsable(true)]
    public System.Drawing.Color SelectionColor { get { return this.selectionColor; } set { this.selectionColor = value; this.selectionBrush.Dispose(); this.selectionBrush = new System.Drawing.SolidBrush(value); this.Invalidate(); } }

    /// <summary>Ticks font</summary>
    /// <value>
    /// Initialized by Windows. Can be changed to another <see cref="Font"/>.
    /// </value>
    [System.ComponentModel.Browsable(true)]
    public override System.Drawing.Font Font { get { return base.Font; } set { base.Font = value; this.transformValid = false; this.Invalidate(); } }

    /// <summary>X axis label</summary>
    /// <value>
    /// Text next to the horizontal axis.
    /// </value>
    [System.ComponentModel.Browsable(true)]
    public string AxisLabelX { get { return this.axisLabelX; } set { this.axisLabelX = value; this.Invalidate(); } }
    /// <summary>Y axis label</summary>
    /// <value>
    /// Text next to the vertical axis.
    /// </value>
    [System.ComponentModel.Browsable(true)]
    public string AxisLabelY { get { return this.axisLabelY; } set { this.axisLabelY = value; this.Invalidate(); } }

    #region Constructor

    public Diagram()
    {

      // The self-assignment runs the overridden setter, which creates axisPen and axisBrush from
      // the inherited ForeColor before the first paint.
      this.ForeColor = this.ForeColor;

    }

    #endregion

    /// <summary>
    /// Becomes true only when updateTransform passes every check. While false, OnPaint retries
    /// updateTransform on each paint.
    /// </summary>
    private bool transformValid = false;

    /// <summary>
    /// Filled by updateTransform. offsetX and offsetY equal the left and top borders.
    /// </summary>
    private int offsetX, offsetY;
    /// <summary>
    /// The control size minus one. height1 is the y pixel returned for nonpositive values on a log
    /// y axis.
    /// </summary>
    int width1, height1;
    int canvasWidth, canvasHeight;
    private float[] axisTicksX;
    private float[] axisTicksY;
    private float dx, dy;
    /// <summary>
    /// Linear mapping: pixel x = x * m11 + dx and pixel y = y * m22 + dy. With Width 400, borders
    /// 40 and 10, and x from -1 to 1: m11 = 350 / 2 = 175 and dx = 40 + 175 = 215. So x = 0 maps to
    /// 215 and x = 1 maps to 390.
    /// </summary>
    private float m11, m22;
    /// <summary>
    /// Inner area of the diagram (canvas) with its borders (without width and height).
    /// </summary>
    private System.Drawing.Rectangle canvasArea;

    /// <summary>
    /// Canvas geometry is computed first, so canvasArea is valid even when a later check returns
    /// early. Each early return leaves transformValid false.
    /// </summary>
    private void updateTransform(System.Drawing.Graphics gr)
    {

      // canvas area
      this.offsetX = this.borderLeft;
      this.offsetY = this.borderTop;
      this.width1 = this.Width - 1;
      this.height1 = this.Height - 1;
      this.canvasWidth = this.Width - this.offsetX - this.borderRight;
      this.canvasHeight = this.Height - this.offsetY - this.borderBottom;
      // The interior of the frame, one pixel inside the rectangle drawn at offsetX, offsetY. It
      // excludes the frame line, so layer clipping keeps the frame visible.
      this.canvasArea = new System.Drawing.Rectangle(this.offsetX + 1, this.offsetY + 1, this.canvasWidth - 1, this.canvasHeight - 1);

      // check for valid diagram setup
      if (this.minX >= this.maxX)
        return;

      if (this.minY >= this.maxY)
        return;

      if (this.canvasWidth <= 0)
        return;

      if (this.canvasHeight <= 0)
        return;

      // Log10 is undefined for zero or negative limits, so a log axis needs a positive minimum.
      if (this.logX && this.minX <= 0)
        return;

      if (this.logY && this.minY <= 0)
        return;

      // transform Diagram coordinates to device coordinates
      this.m11 = (this.Width - this.borderLeft - this.borderRight) / (this.maxX - this.minX);
      // Negative because pixel y grows downward while data y grows upward.
      this.m22 = -(this.Height - this.borderTop - this.borderBottom) / (this.maxY - this.minY);
      this.dx = this.borderLeft - this.minX * this.m11;
      this.dy = this.Height - this.borderBottom - this.minY * this.m22;

      // Rejects scales that are not positive and finite, such as an infinite m11 when maxX - minX
      // is too small for float.
      if (this.m11 <= 0 || Single.IsInfinity(this.m11))
        return;

      if (this.m22 >= 0 || Single.IsInfinity(this.m22))
        return;

      // Calculate axis ticks
      System.Drawing.SizeF sz = gr.MeasureString("0.00E0", this.Font);
      // The minimum tick distance is the pixel width of a sample label, converted to world units.
      // A 40-pixel label with m11 = 175 gives about 0.23, which keeps labels from crowding.
      this.axisTicksX = this.getAxisTicks(sz.Width / this.m11, this.minX, this.maxX, this.logX);
      // Uses text height for the vertical axis and negates m22 to get a positive distance.
      this.axisTicksY = this.getAxisTicks(sz.Height / -this.m22, this.minY, this.maxY, this.logY);

      this.transformValid = true;
    }

    /// <param name="mindist">
    /// Distance in diagram (world) space
    /// </param>
    private float[] getAxisTicks(float mindist, float min, float max, bool log)
    {
      // On log axes, ticks sit at whole powers of ten and mindist is ignored.
      if (log)
      {
        if (min < 0)
          throw new System.ArgumentException("Axis must not be negative for logarithmic scale.");

        // The first decade exponent at or above min. For min 0.5, Log10 is about -0.3, so the
        // first tick is 10^0 = 1.
        int l1 = (int)System.Math.Ceiling(System.Math.Log10(min));
        // The count uses the floor of the log of max and the ceiling of min, so only whole decades
        // inside the range get ticks; for min 0.5 and max 2000 that is 1, 10, 100, 1000.
        int n_pts = (int)System.Math.Floor(System.Math.Log10(max)) - l1 + 1;
        // The array is empty when the range holds no whole power of ten, for example min 2 and max
        // 5.
        float[] buildticks = new float[n_pts];
        for (int i = 0; i < n_pts; i++)
          buildticks[i] = (float)System.Math.Pow(10, l1 + i);

        return buildticks;
      }
      else
      {
        // The smallest power of ten at or above the span. For a span of 2, Log10 gives about 0.3,
        // its ceiling is 1, and k1 = 10.
        float k1 = (float)System.Math.Pow(10.0, System.Math.Ceiling(System.Math.Log10(max - min)));
        var i = 1;
        // Moves to finer steps while the current step exceeds half the span, or while the next
        // finer step is still at least mindist and at least a twentieth of the span. For span 2,
        // k1 10 and mindist 0.23, it stops at i = 5, because 10 * 0.02 = 0.2 is below mindist. If
        // no stop occurs, i reaches the array length and the finest multiplier is used.
        while (i < this.axisStepDown.Length && ((k1 * this.axisStepDown[i - 1] > (max - min) / 2) || !(k1 * this.axisStepDown[i] < mindist || k1 * this.axisStepDown[i] < (max - min) / 20)))
          i++;

        // Continuing the example, the step is 10 * 0.05 = 0.5.
        k1 *= this.axisStepDown[i - 1];

        // The first multiple of the step at or above min. For min -1 and step 0.5 that is -1.
        float startpos = (float)System.Math.Ceiling(min / k1) * k1;
        // Counts the multiples from startpos up to max. From -1 to 1 with step 0.5 this gives 5
        // ticks: -1, -0.5, 0, 0.5, 1.
        var n_ticks = (int)((max - startpos) / k1) + 1;

        var ticks = new float[n_ticks];
        for (i = 0; i < n_ticks; i++)
          ticks[i] = startpos + i * k1;

        return ticks;
      }
    }

    /// <summary>
    /// Transforms diagram (world) coordinates to device (pixel) coordinates, horizontally.
    /// </summary>
    /// <param name="xd">Diagram only horizontal position</param>
    /// <returns>Horizontal device position.</returns>
    public float coordToCanvasX(float xd)
    {
      // The log mapping is computed directly from Log10 and ignores m11 and dx. For minX 1, maxX
      // 100, a 350-pixel canvas and left border 40, x = 10 is halfway and maps to 215. Nonpositive
      // values map to pixel 0, the control's left edge.
      if (this.logX)
      {
        if (xd <= 0)
          return 0f;
        else
          return (float)((System.Math.Log10(xd) - System.Math.Log10(this.minX)) / (System.Math.Log10(this.maxX) - System.Math.Log10(this.minX)) * (this.Width - this.borderLeft - this.borderRight) + this.borderLeft);
      }
      else
      {
        // Uses m11 and dx from updateTransform. Before the first successful transform these fields
        // are still zero.
        return xd * this.m11 + this.dx;
      }
    }

    /// <summary>
    /// Transforms diagram (world) coordinates to device (pixel) coordinates, vertically.
    /// </summary>
    /// <param name="yd">Diagram only vertical position</param>
    /// <returns>Vertical device position.</returns>
    public float coordToCanvasY(float yd)
    {
      // One minus the log fraction, because pixel y grows downward. Nonpositive values map to the
      // bottom pixel row.
      if (this.logY)
      {
        if (yd <= 0)
          return height1;
        else
          return (float)(((1.0 - (System.Math.Log10(yd) - System.Math.Log10(this.minY)) / (System.Math.Log10(this.maxY) - System.Math.Log10(this.minY))) * (this.Height - this.borderTop - this.borderBottom)) + this.borderTop);
      }
      else
      {
        // The linear case depends on m22 and dy from updateTransform.
        return yd * this.m22 + this.dy;
      }
    }

    /// <summary>
    /// Transforms device (pixel) coordinates to diagram (world) coordinates, horizontally.
    /// </summary>
    public float canvasToCoordX(float xc)
    {
      if (this.logX)
      {
        // Inverse of the log branch of coordToCanvasX. Pixel 215 in the example above is fraction
        // 0.5, which gives 10^(0.5 * 2 + 0) = 10.
        return (float)System.Math.Pow(10.0, (xc - this.borderLeft) / (this.Width - this.borderLeft - this.borderRight) * (System.Math.Log10(this.maxX) - System.Math.Log10(this.minX)) + System.Math.Log10(this.minX));
      }
      else
      {
        return (xc - this.dx) / this.m11;
      }
    }

    /// <summary>
    /// Transforms device (pixel) coordinates to diagram (world) coordinates, vertically.
    /// </summary>
    public float canvasToCoordY(float yc)
    {
      if (this.logY)
      {
        // Inverse of the log branch of coordToCanvasY, including the flip from pixel y to data y.
        return (float)System.Math.Pow(10.0, (1 - (yc - this.borderTop) / (this.Height - this.borderTop - this.borderBottom)) * (System.Math.Log10(this.maxY) - System.Math.Log10(this.minY)) + System.Math.Log10(this.minY));
      }
      else
      {
        return (yc - this.dy) / this.m22;
      }
    }

    protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
    {
      base.OnPaint(pe);

      System.Drawing.Graphics gr = pe.Graphics;
      // Saved so the error handler can restore the caller's clip after the layer or margin clip
      // was narrowed.
      System.Drawing.Region oldclip = gr.Clip;
      try
      {

        // The transform is recomputed lazily here, because measuring tick labels needs a Graphics
        // object.
        if (!this.transformValid)
        {
          this.updateTransform(gr);
        }

        // The part of the invalidated area that falls inside the canvas interior; layers are
        // clipped to it.
        System.Drawing.Rectangle areaCliped = pe.ClipRectangle;
        areaCliped.Intersect(this.canvasArea);

        // doOutside is true when the invalidated area reaches beyond the canvas interior, so the
        // frame, ticks and labels are redrawn. doInside is true when the area touches the
        // interior.
        bool doOutside = !this.canvasArea.Contains(pe.ClipRectangle);
        bool doInside = this.canvasArea.IntersectsWith(pe.ClipRectangle);

        if (doInside) // fill inside rectangle
          gr.FillRectangle(this.diagramBrush, this.offsetX, this.offsetY, this.canvasWidth, this.canvasHeight);

        // With exactly one layer that is a CustomGraphicsLayer, its handler runs without a
        // validity check, without the canvas clip, and regardless of Visible and ZPosition. No
        // grid, frame or axes are drawn in that case. With no layers at all, only the background
        // fill is painted.
        if (this.layers.Count == 1 && this.layers[0] is CustomGraphicsLayer)
          (this.layers[0] as CustomGraphicsLayer).CustomPaint(this, new System.Windows.Forms.PaintEventArgs(gr, new System.Drawing.Rectangle(this.borderLeft, this.borderTop, this.canvasWidth, this.canvasHeight)));

        else if (this.layers.Count > 0)
        {

          // Painting stops here, after the background fill, so neither layers nor axes are drawn
          // from an invalid setup.
          if (!this.transformValid)
          {
            gr.DrawString("Invalid diagram coordinates.", this.Font, axisBrush, this.borderLeft + 10, this.borderTop + 10);
            return;
          }

          // Inside
          if (doInside)
          {
            // Clipping to the canvas interior keeps curves and lines out of the margins.
            gr.SetClip(areaCliped);

            // draw grid first (foreground may cover it)
            if (this.showGrid)
            {
              // Draws one grid line per major tick. Grid lines come before the layers, so layers
              // cover them.
              for (int i1 = 0; i1 < axisTicksX.Length; i1++)
              {
                var xs = this.coordToCanvasX(axisTicksX[i1]);
                gr.DrawLine(this.gridPen, xs, this.borderTop, xs, this.Height - this.borderBottom);
              }
              for (int i1 = 0; i1 < axisTicksY.Length; i1++)
              {
                var ys = this.coordToCanvasY(axisTicksY[i1]);
                gr.DrawLine(this.gridPen, this.borderLeft, ys, this.Width - this.borderRight, ys);
              }
            }

            // now parse diagram layers:
            object lastDataX = null;
            // The point buffer and the last DataX reference persist across all data layers in this
            // paint call.
            System.Drawing.Point[] p = new System.Drawing.Point[0];
            // Outer loop over z-levels, inner loop over the list. Layers with equal ZPosition are
            // drawn in list order.
            for (int currentZPos = 0; currentZPos <= maxZPosition; currentZPos++)
            {
              for (int i1 = 0; i1 < Layers.Count; i1++)
              {
                if (Layers[i1].Visible && Layers[i1].ZPosition == currentZPos)
                  if (Layers[i1] is SinglePrecDataLayer)
                  {
                    SinglePrecDataLayer layer = Layers[i1] as SinglePrecDataLayer;

                    // X pixels are recomputed only when this layer's DataX is a different array
                    // object from the previous data layer's. Layers sharing one DataX array reuse
                    // the same X values.
                    if (lastDataX != layer.DataX)
                    {
                      // The buffer is reallocated only when the point count changes; otherwise it
                      // is overwritten in place.
                      if (p.Length != layer.DataX.Length)
                        p = new System.Drawing.Point[layer.DataX.Length];
                      for (int i = 0; i < p.Length; i++)
                        p[i].X = (int)(this.coordToCanvasX(layer.DataX[i]) + 0.5f);
                      lastDataX = layer.DataX;
                    }
                    for (int i = 0; i < p.Length; i++)
                      p[i].Y = (int)(this.coordToCanvasY(layer.DataY[i]) + 0.5f);

                    // Lines are drawn for the Lines, LinesAndPoints and Auto styles, with a pen
                    // created and disposed per layer.
                    if (layer.Style == CurveStyle.Lines || layer.Style == CurveStyle.LinesAndPoints || layer.Style == CurveStyle.Auto)
                      using (System.Drawing.Pen pen = new System.Drawing.Pen(layer.Color))
                        gr.DrawLines(pen, p);
                    // Markers are drawn for Points and LinesAndPoints, and for Auto only when the
                    // curve has at most 20 points.
                    if (layer.Style == CurveStyle.Points || layer.Style == CurveStyle.LinesAndPoints || (layer.Style == CurveStyle.Auto && p.Length <= 20))
                    {
                      using (System.Drawing.Brush br = new System.Drawing.SolidBrush(layer.Color))
                        for (var i = 0; i < p.Length; i++)
                        {
                          // A 5 by 5 square centered on the point, covering X-2 through X+2.
                          gr.FillRectangle(br, p[i].X - 2, p[i].Y - 2, 5, 5);
                        }
                    }
                  }
                  else if (Layers[i1] is DoublePrecDataLayer)
                  {
                    DoublePrecDataLayer layer = Layers[i1] as DoublePrecDataLayer;

                    if (lastDataX != layer.DataX)
                    {
                      if (p.Length != layer.DataX.Length)
                        p = new System.Drawing.Point[layer.DataX.Length];
                      for (int i = 0; i < p.Length; i++)
                        p[i].X = (int)(this.coordToCanvasX((float)layer.DataX[i]) + 0.5f);
                      lastDataX = layer.DataX;
                    }
                    for (int i = 0; i < p.Length; i++)
                      p[i].Y = (int)(this.coordToCanvasY((float)layer.DataY[i]) + 0.5f);

                    if (layer.Style == CurveStyle.Lines || layer.Style == CurveStyle.LinesAndPoints || layer.Style == CurveStyle.Auto)
                      using (System.Drawing.Pen pen = new System.Drawing.Pen(layer.Color))
                        gr.DrawLines(pen, p);
                    if (layer.Style == CurveStyle.Points || layer.Style == CurveStyle.LinesAndPoints || (layer.Style == CurveStyle.Auto && p.Length <= 20))
                    {
                      using (System.Drawing.Brush br = new System.Drawing.SolidBrush(layer.Color))
                        for (var i = 0; i < p.Length; i++)
                          gr.FillRectangle(br, p[i].X - 2, p[i].Y - 2, 5, 5);
                    }
                  }
                  else if (Layers[i1] is HorizontalSelectionLayer)
                  {
                    HorizontalSelectionLayer layer = Layers[i1] as HorizontalSelectionLayer;

                    // Clamping to the axis limits keeps the band inside the x range before
                    // mapping.
                    float x0 = (float)layer.SelectionStart;
                    float x1 = (float)layer.SelectionEnd;
                    if (x0 < this.minX)
                      x0 = this.minX;
                    if (x1 > this.maxX)
                      x1 = this.maxX;
                    x0 = this.coordToCanvasX(x0);
                    x1 = this.coordToCanvasX(x1);

                    // The band starts one pixel left of x0 and ends at x1. For x0 = 100 and x1 =
                    // 150 it covers 99 to 150, a width of 51.
                    gr.FillRectangle(this.selectionBrush, x0 - 1, this.offsetY, x1 - x0 + 1, this.canvasHeight);
                  }
                  else if (Layers[i1] is HorizontalLineLayer)
                  {
                    HorizontalLineLayer layer = Layers[i1] as HorizontalLineLayer;
                    // Out-of-range positions map outside the canvas and are removed by the canvas
                    // clip.
                    float ys = this.coordToCanvasY((float)layer.Position);
                    using (System.Drawing.Pen pen = new System.Drawing.Pen(layer.Color))
                      gr.DrawLine(pen, this.borderLeft, ys, this.Width - this.borderRight, ys);
                  }
                  else if (Layers[i1] is VerticalLineLayer)
                  {
                    VerticalLineLayer layer = Layers[i1] as VerticalLineLayer;
                    float xs = this.coordToCanvasX((float)layer.Position);
                    using (System.Drawing.Pen pen = new System.Drawing.Pen(layer.Color))
                      gr.DrawLine(pen, xs, this.borderTop, xs, this.Height - this.borderBottom);
                  }
                  else if (Layers[i1] is DataLabelLayer)
                  {
                    DataLabelLayer layer = Layers[i1] as DataLabelLayer;
                    // One brush serves all labels of the layer and is disposed after the loop.
                    using (System.Drawing.Brush br = new System.Drawing.SolidBrush(layer.Color))
                      for (int i = 0; i < layer.DataX.Length; i++)
                        gr.DrawString(layer.Text, this.Font, br, this.coordToCanvasX(layer.DataX[i]), this.coordToCanvasY(layer.DataY[i]));
                  }
                  else if (Layers[i1] is WindowLabelLayer)
                  {
                    WindowLabelLayer layer = Layers[i1] as WindowLabelLayer;

                    // Positions start at the canvas top-left corner and are offset below by
                    // alignment.
                    float x = this.borderLeft;
                    float y = this.borderTop;

                    System.Drawing.SizeF sz = gr.MeasureString(layer.Text, this.Font);
                    switch (layer.Alignment)
                    {
                      case System.Drawing.ContentAlignment.TopLeft:
                      case System.Drawing.ContentAlignment.MiddleLeft:
                      case System.Drawing.ContentAlignment.BottomLeft:
                        // Left alignments are inset from the canvas edge by one text height.
                        x += sz.Height;
                        break;
                      case System.Drawing.ContentAlignment.TopCenter:
                      case System.Drawing.ContentAlignment.MiddleCenter:
                      case System.Drawing.ContentAlignment.BottomCenter:
                        x += this.canvasWidth / 2 - sz.Width / 2;
                        break;
                      case System.Drawing.ContentAlignment.TopRight:
                      case System.Drawing.ContentAlignment.MiddleRight:
                      case System.Drawing.ContentAlignment.BottomRight:
                        // Right alignments end one text height inside the right canvas edge.
                        x += this.canvasWidth - sz.Height - sz.Width;
                        break;
                      default:
                        // Only the nine single ContentAlignment values are handled. Any other
                        // value throws, and the catch below displays the message.
                        throw new NotImplementedException();
                    }
                    // ContentAlignment values grow from the top row to the bottom row. Values at
                    // or above BottomLeft go two text heights above the canvas bottom, values at
                    // or above MiddleLeft are centered vertically, and top values sit one text
                    // height down.
                    if (layer.Alignment >= System.Drawing.ContentAlignment.BottomLeft)
                      y += this.canvasHeight - 2 * sz.Height;
                    else if (layer.Alignment >= System.Drawing.ContentAlignment.MiddleLeft)
                      y += this.canvasHeight / 2 - sz.Height / 2;
                    else
                      y += sz.Height;
                    // Line shifts the text by whole text heights from the position chosen above.
                    using (System.Drawing.Brush br = new System.Drawing.SolidBrush(layer.Color))
                      gr.DrawString(layer.Text, this.Font, br, x, y + layer.Line * sz.Height);
                  }
                  else if (Layers[i1] is CustomGraphicsLayer)
                    (Layers[i1] as CustomGraphicsLayer).CustomPaint(this, new System.Windows.Forms.PaintEventArgs(gr, new System.Drawing.Rectangle(this.borderLeft, this.borderTop, this.canvasWidth, this.canvasHeight)));
              }
            }
          }

          // Outside
          if (doOutside)
          {

            // Widening the clip to the whole invalidated rectangle allows the frame, ticks and
            // labels to be drawn in the margins.
            gr.SetClip(pe.ClipRectangle);

            float xd, yd, xs, ys;

            // Tick lengths and label gaps scale with DPI. At 96 DPI they are 2, 3 and 4 pixels; at
            // 192 DPI they are 4, 6 and 8.
            int tickMargin2 = (int)System.Math.Round(2 * gr.DpiX / 96);
            int tickMargin3 = (int)System.Math.Round(3 * gr.DpiX / 96);
            int tickMargin4 = (int)System.Math.Round(4 * gr.DpiX / 96);

            // draw the diagram frame
            gr.DrawRectangle(this.axisPen, this.offsetX, this.offsetY, this.canvasWidth, this.canvasHeight);

            string s;
            // Used to center y tick labels on their ticks and to place the x axis label one pixel
            // above the control bottom.
            float textHeight = gr.MeasureString("0", this.Font).Height;

            float span;

            // write x axix tickmarks
            if (this.logX)
            {
              // Minor log ticks start at the power of ten at or below minX and step by that unit
              // up to the first value at or above minX. For minX 0.3 the start is 0.1, and
              // stepping gives 0.3.
              xd = (float)System.Math.Pow(10.0, System.Math.Floor(System.Math.Log10(this.minX)));

              float step = xd;
              while (xd < this.minX)
                xd += step;

              while (xd <= this.maxX)
              {
                xs = this.coordToCanvasX(xd);
                gr.DrawLine(this.axisPen, xs, this.Height - this.borderBottom - tickMargin2, xs, this.Height - this.borderBottom);
                gr.DrawLine(this.axisPen, xs, this.borderTop, xs, this.borderTop + tickMargin2);
                xd += step;

                // Once the value reaches ten steps the next decade begins and the step grows
                // tenfold; the decades are labelled below, from axisTicksX.
                if (xd >= 10 * step)
                {
                  // The value is reset to the power of ten at or below it. After 0.9 + 0.1 the
                  // value becomes 1.0 and the step becomes 1.
                  xd = (float)System.Math.Pow(10.0, System.Math.Floor(System.Math.Log10(xd)));
                  step = xd;
                }
              }
            }

            // On log axes span is 0, so FormatFloatAxis never collapses a value to "0".
            span = this.logX ? 0 : this.maxX - this.minX;

            for (int i1 = 0; i1 < axisTicksX.Length; i1++)
            {
              xd = axisTicksX[i1];
              xs = this.coordToCanvasX(xd);

              // Major ticks are longer than the minor log ticks. Each label is centered under its
              // tick, a small margin below the canvas.
              gr.DrawLine(this.axisPen, xs, this.Height - this.borderBottom - tickMargin4, xs, this.Height - this.borderBottom);
              gr.DrawLine(this.axisPen, xs, this.borderTop, xs, this.borderTop + tickMargin4);
              s = this.FormatFloatAxis(xd, span);
              gr.DrawString(s,
                            this.Font,
                            this.axisBrush,
                            xs - gr.MeasureString(s, this.Font).Width / 2,
                            this.Height - this.borderBottom + tickMargin3);
            }

            // write x axis label
            gr.DrawString(this.axisLabelX,
                          this.Font,
                          this.axisBrush,
                          this.Width - this.borderRight - (this.canvasWidth + gr.MeasureString(this.axisLabelX, this.Font).Width) / 2,
                          this.Height - textHeight - 1);

            // write y axis tickmarks
            if (this.logY)
            {
              // Minor log ticks on the y axis, found the same way as on x: from the power of ten
              // at or below minY up to the first value at or above minY.
              yd = (float)System.Math.Pow(10.0, System.Math.Floor(System.Math.Log10(this.minY)));
              float step = yd;
              while (yd < this.minY)
                yd += step;

              while (yd <= this.maxY)
              {
                ys = this.coordToCanvasY(yd);
                gr.DrawLine(this.axisPen, this.borderLeft, ys, this.borderLeft + tickMargin2, ys);
                gr.DrawLine(this.axisPen, this.Width - this.borderRight - tickMargin2, ys, this.Width - this.borderRight, ys);
                yd += step;
                // For minY 1, the values 1 through 9 use step 1; at 10, which is at least 9.5
                // steps, the step becomes 10.
                if (yd >= 9.5f * step)
                  step = yd;

              }
            }

            // As on x, a zero span on log axes keeps FormatFloatAxis from printing "0".
            span = this.logY ? 0: this.maxY - this.minY;

            for (int i1 = 0; i1 < axisTicksY.Length; i1++)
            {
              yd = axisTicksY[i1];
              ys = this.coordToCanvasY(yd);

              // Ticks go on both the left and right canvas edges. The label is right-aligned
              // against the left tick margin and centered vertically on the tick.
              gr.DrawLine(this.axisPen, this.borderLeft, ys, this.borderLeft + tickMargin4, ys);
              gr.DrawLine(this.axisPen, this.Width - this.borderRight - tickMargin4, ys, this.Width - this.borderRight, ys);

              s = this.FormatFloatAxis(yd, span);
              gr.DrawString(s,
                            this.Font,
                            this.axisBrush,
                            this.borderLeft - tickMargin3 - gr.MeasureString(s, this.Font).Width,
                            ys - textHeight / 2);
            }

            // write y axis label
            gr.RotateTransform(270);
            // After rotating by 270 degrees, negative x runs down the control. This offset centers
            // the label on the canvas height, and y = 0 puts it at the control's left edge.
            gr.DrawString(this.axisLabelY,
                          this.Font,
                          this.axisBrush,
                          -gr.MeasureString(this.axisLabelY, this.Font).Width / 2 - this.canvasHeight / 2 - this.borderTop,
                          0);
            // Restores the identity transform so the next paint starts unrotated.
            gr.ResetTransform();
          }

        }

      }
      catch (System.Exception e)
      {
        // Restoring the original clip lets the error text show even if a narrower clip was active.
        // The handler covers exceptions from layers and custom paint handlers too.
        gr.Clip = oldclip;
        gr.DrawString("Cannot draw diagram: " + e.Message,
                      this.Font,
                      System.Drawing.Brushes.Red,
                      this.borderLeft + 10,
                      this.borderTop + 10);
      }

    }

    /// <summary>
    /// Marks the diagram surface as invalid and causes the diagram caches to be updated.
    /// </summary>
    /// <param name="e">
    /// An EventArgs object that contains the event data.
    /// </param>
    protected override void OnResize(System.EventArgs e)
    {

      base.OnResize(e);
      // The canvas size depends on the control size, so the transform and ticks must be rebuilt on
      // the next paint.
      this.transformValid = false;
      this.Invalidate();
    }

    /// <summary>
    /// Pretty Formating floats for axis display
    /// </summary>
    private string FormatFloatAxis(float f, float span)
    {
      // Values smaller than a millionth of the span show as "0". Values between 0.001 and 100000
      // use up to five decimals, so 0.25 prints as "0.25". Other values use scientific notation,
      // so 123456 prints as "1.23E5".
      if (System.Math.Abs(f * 1e6) < span)
        return "0";
      else if (System.Math.Abs(f) < 1e5 && System.Math.Abs(f) >= 1e-3)
        return f.ToString("0.#####");
      else
        return f.ToString("0.00E0");
    }

    protected override void ScaleControl(System.Drawing.SizeF factor, System.Windows.Forms.BoundsSpecified specified)
    {
      base.ScaleControl(factor, specified);
      // Each margin is scaled and rounded; with factor 1.5, a bottom border of 40 becomes 60. The
      // property setters used for top and bottom clear transformValid, so the left and right
      // values written straight to the fields are also used on the next transform.
      this.BorderBottom = (int)(this.BorderBottom * factor.Height + 0.5f);
      this.BorderTop = (int)(this.BorderTop * factor.Height + 0.5f);
      this.borderLeft = (int)(this.borderLeft * factor.Width + 0.5f);
      this.borderRight = (int)(this.borderRight * factor.Width + 0.5f);
    }
  }
}
#endregion
