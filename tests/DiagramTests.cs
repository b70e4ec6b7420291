/*
 * Checks the Diagram control by drawing it into bitmaps: helpers build a diagram from axis ranges
 * and layers, render it, read pixels and find the bounding box of pixels that pass a colour test,
 * and each test compares these with positions worked out from the axis mapping. On the linear 0 to
 * 10 axes most tests use, one unit is 45 pixels across and 30 pixels up, so value y sits on row
 * 310 - 30 * y. The last test pins the integer values of SpectrStatus.
 */
namespace DeviceClasses.Tests
{
  /// <summary>
  /// Renders AuxControls.Diagram with DrawToBitmap and asserts on its pixels. Every diagram is
  /// 500x350 with the default borders, so the canvas spans x 40 to 490 and y 10 to 310.
  /// </summary>
  public class DiagramTests
  {
    /// <summary>
    /// Built with FromArgb and not taken as Color.Red and the like, because Color equality also
    /// compares whether a colour is a named one, so a named colour would not equal a pixel read
    /// back.
    /// </summary>
    static readonly System.Drawing.Color red = System.Drawing.Color.FromArgb(255, 0, 0);
    static readonly System.Drawing.Color blue = System.Drawing.Color.FromArgb(0, 0, 255);
    static readonly System.Drawing.Color black = System.Drawing.Color.FromArgb(0, 0, 0);
    static readonly System.Drawing.Color white = System.Drawing.Color.FromArgb(255, 255, 255);

    static AuxControls.Diagram diagram(float minX, float maxX, float minY, float maxY, params AuxControls.Diagram.LayerBaseClass[] layers)
    {
      AuxControls.Diagram d = new AuxControls.Diagram();
      d.Size = new System.Drawing.Size(500, 350);
      d.MinX = minX;
      d.MaxX = maxX;
      d.MinY = minY;
      d.MaxY = maxY;
      d.Layers.AddRange(layers);
      return d;
    }

    static System.Drawing.Bitmap render(AuxControls.Diagram d)
    {
      System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(d.Width, d.Height);
      d.DrawToBitmap(bmp, new System.Drawing.Rectangle(0, 0, d.Width, d.Height));
      return bmp;
    }

    static System.Drawing.Color at(System.Drawing.Bitmap bmp, int x, int y)
    {
      return System.Drawing.Color.FromArgb(bmp.GetPixel(x, y).ToArgb());
    }

    // Bounding box of the pixels in the area that the test accepts, e.g. the strokes of a text.
    static System.Drawing.Rectangle bounds(System.Drawing.Bitmap bmp, System.Drawing.Rectangle area, System.Func<System.Drawing.Color, bool> match)
    {
      int x0 = int.MaxValue, y0 = int.MaxValue, x1 = -1, y1 = -1;
      // Clipping the area to the bitmap keeps GetPixel inside it; a box reaching past x 500 is
      // scanned only up to the edge.
      area.Intersect(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height));
      for (int y = area.Top; y < area.Bottom; y++)
        for (int x = area.Left; x < area.Right; x++)
          if (match(bmp.GetPixel(x, y)))
          {
            x0 = System.Math.Min(x0, x);
            y0 = System.Math.Min(y0, y);
            x1 = System.Math.Max(x1, x);
            y1 = System.Math.Max(y1, y);
          }
      // Empty when x1 is still -1, i.e. nothing matched; otherwise right and bottom are exclusive,
      // so a single hit at (5, 7) gives a 1x1 rectangle at (5, 7).
      return x1 < 0 ? System.Drawing.Rectangle.Empty : System.Drawing.Rectangle.FromLTRB(x0, y0, x1 + 1, y1 + 1);
    }

    /// <summary>
    /// Black strokes and their darker anti-aliased edges pass; LightGray grid lines (sum 633) do
    /// not.
    /// </summary>
    static bool dark(System.Drawing.Color c) { return c.R + c.G + c.B < 300; }

    /// <summary>
    /// Passes red text and its anti-aliased fringe but not black, blue or grey.
    /// </summary>
    static bool reddish(System.Drawing.Color c) { return c.R > 150 && c.G < 120 && c.B < 120; }

    static System.Drawing.Rectangle area(int x, int y, int width, int height) { return new System.Drawing.Rectangle(x, y, width, height); }

    static AuxControls.Diagram.SinglePrecDataLayer line(float y, System.Drawing.Color color)
    {
      // Samples only at x 1, 5 and 9, so a pixel at x 3 is coloured only if segments between
      // samples are drawn.
      return new AuxControls.Diagram.SinglePrecDataLayer(new float[] { 1, 5, 9 }, new float[] { y, y, y }, color, AuxControls.Diagram.CurveStyle.Lines);
    }

    static System.Drawing.SizeF measure(string text, System.Drawing.Font font)
    {
      // A 1x1 bitmap supplies a Graphics to measure with; MeasureString pads its result, so the
      // tests accept drawn text a few pixels narrower than this width.
      using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(1, 1))
      using (System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(bmp))
        return gr.MeasureString(text, font);
    }

    [Xunit.Fact]
    public void CurvesOnLinearAxes()
    {
      double[] x21 = new double[21];
      double[] y21 = new double[21];
      for (int i = 0; i < 21; i++)
      {
        // Samples 0.45 units (about 20 pixels) apart from 0.5 to 9.5; with Auto this dense curve
        // is expected to get lines but no markers, unlike the three-sample Auto case.
        x21[i] = 0.5 + 0.45 * i;
        y21[i] = 5;
      }
      // Samples at x 1, 5, 9 lie on pixels 85, 265, 445 of row 160; x 3 (pixel 175) lies between them.
      var cases = new[]
      {
        new { Layer = (AuxControls.Diagram.LayerBaseClass)line(5, red), Line = true, Marks = false },
        new { Layer = (AuxControls.Diagram.LayerBaseClass)new AuxControls.Diagram.DoublePrecDataLayer(new double[] { 1, 5, 9 }, new double[] { 5, 5, 5 }, red, AuxControls.Diagram.CurveStyle.Points), Line = false, Marks = true },
        new { Layer = (AuxControls.Diagram.LayerBaseClass)new AuxControls.Diagram.SinglePrecDataLayer(new float[] { 1, 5, 9 }, new float[] { 5, 5, 5 }, red, AuxControls.Diagram.CurveStyle.Auto), Line = true, Marks = true },
        new { Layer = (AuxControls.Diagram.LayerBaseClass)new AuxControls.Diagram.DoublePrecDataLayer(x21, y21, red, AuxControls.Diagram.CurveStyle.Auto), Line = true, Marks = false },
      };
      foreach (var c in cases)
      {
        System.Drawing.Bitmap bmp = render(diagram(0, 10, 0, 10, c.Layer));
        Xunit.Assert.Equal(c.Line, at(bmp, 175, 160) == red);
        // A marker is a 5x5 square around a sample; sample 10 of the 21 lies on pixel 265 too.
        Xunit.Assert.Equal(c.Marks, at(bmp, 265, 162) == red);
      }

      // By default neither grid nor axis labels are drawn: pixel (130, 100), on the x 2 grid line
      // once the grid is on, stays white, and the strips below and left of the canvas hold nothing
      // dark.
      AuxControls.Diagram d = diagram(0, 10, 0, 10, cases[0].Layer);
      System.Drawing.Bitmap plain = render(d);
      Xunit.Assert.Equal(white, at(plain, 130, 100));
      Xunit.Assert.Equal(System.Drawing.Rectangle.Empty, bounds(plain, area(100, 330, 300, 20), dark));
      Xunit.Assert.Equal(System.Drawing.Rectangle.Empty, bounds(plain, area(0, 100, 14, 150), dark));
      d.ShowGrid = true;
      d.AxisLabelX = "Wavelength";
      d.AxisLabelY = SpectrIntensityUnits.Counts.ToString();
      System.Drawing.Bitmap full = render(d);
      // Grid lines stand on the ticks, one per unit at 40 + 45 * x.
      Xunit.Assert.Equal(System.Drawing.Color.LightGray.ToArgb(), full.GetPixel(130, 100).ToArgb());
      // LightGray is a named colour, so both sides are compared as ARGB integers.
      Xunit.Assert.Equal(System.Drawing.Color.LightGray.ToArgb(), full.GetPixel(40 + 45 * 7, 250).ToArgb());
      // The tick label "2" is centred under its tick.
      System.Drawing.Rectangle label = bounds(full, area(110, 312, 40, 16), dark);
      // Tick 2 lies at pixel 130; the label's centre may be off by up to 3 pixels.
      Xunit.Assert.InRange(label.Left + label.Width / 2f, 127, 133);
      // The x axis label is centred on the canvas middle, 265, and the y axis label, left of the
      // canvas, on row 160.
      System.Drawing.Rectangle labelX = bounds(full, area(40, 330, 450, 20), dark);
      Xunit.Assert.InRange(labelX.Left + labelX.Width / 2f, 255, 275);
      System.Drawing.Rectangle labelY = bounds(full, area(0, 10, 14, 300), dark);
      Xunit.Assert.InRange(labelY.Top + labelY.Height / 2f, 150, 170);
    }

    [Xunit.Fact]
    public void LogAxes()
    {
      // Three decades over 450 pixels give 150 pixels per decade on x, and y spans a factor of
      // 4000; e.g. the point (10, 10) lands on pixel (190, 202) and (100, 100) on (340, 118).
      AuxControls.Diagram d = diagram(1, 1000, 0.5f, 2000, new AuxControls.Diagram.SinglePrecDataLayer(new float[] { 10, 100 }, new float[] { 10, 100 }, red, AuxControls.Diagram.CurveStyle.Points));
      d.LogX = true;
      d.LogY = true;
      d.ShowGrid = true;
      System.Drawing.Bitmap bmp = render(d);

      // x maps to 40 + 150 * log10(x), y to 10 + 300 * (1 - log10(y / 0.5) / log10(4000)).
      foreach (float v in new float[] { 10, 100 })
        Xunit.Assert.Equal(red, at(bmp, (int)System.Math.Round(40 + 150 * System.Math.Log10(v)), (int)System.Math.Round(10 + 300 * (1 - System.Math.Log10(v / 0.5) / System.Math.Log10(4000)))));

      // Each decade is labelled centred on its own x; "1000" on the right edge is cut by the control.
      for (int k = 0; k < 3; k++)
      {
        System.Drawing.Rectangle label = bounds(bmp, area(40 + 150 * k - 30, 312, 60, 16), dark);
        Xunit.Assert.InRange(label.Left + label.Width / 2f, 40 + 150 * k - 3, 40 + 150 * k + 3);
      }
      Xunit.Assert.NotEqual(System.Drawing.Rectangle.Empty, bounds(bmp, area(470, 312, 30, 16), dark));

      // A short tick at each step between the decades, a long one on each decade.
      for (int k = 2; k < 10; k++)
      {
        // Minor steps 2 to 9 of the first decade, e.g. 2 at pixel 85 and 9 at 183.
        int x = (int)System.Math.Round(40 + 150 * System.Math.Log10(k));
        Xunit.Assert.Equal(black, at(bmp, x, 309));
        Xunit.Assert.Equal(black, at(bmp, x, 11));
        // Minor ticks are short, so three pixels in from the bottom frame stays white even with
        // the grid on.
        Xunit.Assert.Equal(white, at(bmp, x, 306));
      }
      // At the decade 10 (pixel 190) the tick reaches row 306 and a grid line runs through the
      // plot.
      Xunit.Assert.Equal(black, at(bmp, 190, 306));
      Xunit.Assert.Equal(System.Drawing.Color.LightGray.ToArgb(), bmp.GetPixel(190, 100).ToArgb());
    }

    [Xunit.Fact]
    public void SelectionBandIsClampedToTheAxisRange()
    {
      System.Drawing.Color selection = System.Drawing.Color.FromArgb(212, 212, 212);
      // Band 3 to 5 covers pixels 175 to 265, so 220 is inside and 160 and 280 are outside.
      System.Drawing.Bitmap bmp = render(diagram(0, 10, 0, 10, new AuxControls.Diagram.HorizontalSelectionLayer(3, 5)));
      Xunit.Assert.Equal(selection, at(bmp, 220, 100));
      Xunit.Assert.Equal(white, at(bmp, 160, 100));
      Xunit.Assert.Equal(white, at(bmp, 280, 100));

      // Bounds of 1e30 lie far outside 0 to 10, yet the bands fill only from the canvas edges to 1
      // (pixel 85) and from 9 (pixel 445), leaving the middle white.
      bmp = render(diagram(0, 10, 0, 10, new AuxControls.Diagram.HorizontalSelectionLayer(-1e30, 1), new AuxControls.Diagram.HorizontalSelectionLayer(9, 1e30)));
      Xunit.Assert.Equal(selection, at(bmp, 45, 105));
      Xunit.Assert.Equal(selection, at(bmp, 484, 105));
      Xunit.Assert.Equal(white, at(bmp, 265, 100));
    }

    [Xunit.Fact]
    public void CustomGraphicsLayer()
    {
      System.Drawing.Rectangle given = System.Drawing.Rectangle.Empty;
      AuxControls.Diagram alone = diagram(5, 5, 0, 10, new AuxControls.Diagram.CustomGraphicsLayer((sender, e) =>
      {
        given = e.ClipRectangle;
        e.Graphics.FillRectangle(System.Drawing.Brushes.Blue, e.ClipRectangle);
      }));
      // Alone it is painted over the canvas even when the coordinates are invalid.
      System.Drawing.Bitmap bmp = render(alone);
      // The layer receives the canvas, 40, 10, 450 x 300, as its clip rectangle and fills it to
      // its edges.
      Xunit.Assert.Equal(area(40, 10, 450, 300), given);
      Xunit.Assert.Equal(blue, at(bmp, 45, 15));
      Xunit.Assert.Equal(blue, at(bmp, 485, 305));

      AuxControls.Diagram.CustomGraphicsLayer square = new AuxControls.Diagram.CustomGraphicsLayer((sender, e) =>
      {
        AuxControls.Diagram s = (AuxControls.Diagram)sender;
        // The sender is the Diagram, so its mapping places a 10x10 square centred on data point
        // (5, 5), pixel (265, 160).
        e.Graphics.FillRectangle(System.Drawing.Brushes.Blue, s.coordToCanvasX(5) - 5, s.coordToCanvasY(5) - 5, 10, 10);
      });
      // A ZPosition above the line's default puts the square over the line at (265, 160), while
      // the line stays red elsewhere and the left frame edge stays black.
      square.ZPosition = 2;
      bmp = render(diagram(0, 10, 0, 10, square, line(5, red)));
      Xunit.Assert.Equal(blue, at(bmp, 265, 160));
      Xunit.Assert.Equal(red, at(bmp, 175, 160));
      Xunit.Assert.Equal(black, at(bmp, 40, 100));
    }

    [Xunit.Fact]
    public void LayerOrderAndVisibility()
    {
      AuxControls.Diagram.SinglePrecDataLayer lower = line(5, red);
      AuxControls.Diagram.SinglePrecDataLayer upper = line(5, blue);
      // Upper is added first but has the higher ZPosition, so it is drawn over lower; list order
      // does not decide.
      upper.ZPosition = 2;
      AuxControls.Diagram d = diagram(0, 10, 0, 10, upper, lower);
      Xunit.Assert.Equal(blue, at(render(d), 175, 160));
      lower.ZPosition = 3;
      Xunit.Assert.Equal(red, at(render(d), 175, 160));
      lower.ZPosition = 0;
      // A hidden layer is not drawn even when it is the upper one.
      upper.Visible = false;
      Xunit.Assert.Equal(red, at(render(d), 175, 160));
      // A ZPosition above maxZPosition keeps the layer from being drawn at all, so the pixel stays
      // white.
      lower.ZPosition = AuxControls.Diagram.maxZPosition + 1;
      Xunit.Assert.Equal(white, at(render(d), 175, 160));
    }

    [Xunit.Fact]
    public void PixelAndDataMappingUndoEachOther()
    {
      foreach (bool logX in new[] { false, true })
      {
        // One pass has a linear x from -2 to 8 with a logarithmic y, the other a logarithmic x
        // from 1 to 1000 with a linear y; y spans 0.5 to 2000 in both.
        AuxControls.Diagram d = diagram(logX ? 1 : -2, logX ? 1000 : 8, 0.5f, 2000);
        d.LogX = logX;
        d.LogY = !logX;
        render(d);
        // Range ends land on the canvas edges to two decimal places; y grows upward, so MinY maps
        // to the bottom row 310.
        Xunit.Assert.Equal(40, d.coordToCanvasX(d.MinX), 2);
        Xunit.Assert.Equal(490, d.coordToCanvasX(d.MaxX), 2);
        Xunit.Assert.Equal(310, d.coordToCanvasY(d.MinY), 2);
        Xunit.Assert.Equal(10, d.coordToCanvasY(d.MaxY), 2);
        // Pixel to data and back must return the same pixel on both axes, including a fractional
        // one.
        foreach (float c in new float[] { 40, 123.5f, 300 })
        {
          Xunit.Assert.Equal(c, d.coordToCanvasX(d.canvasToCoordX(c)), 2);
          Xunit.Assert.Equal(c, d.coordToCanvasY(d.canvasToCoordY(c)), 2);
        }
      }
    }

    [Xunit.Fact]
    public void BadSetupIsReportedInsteadOfPlotted()
    {
      // Two setups with no usable mapping: an empty x range, and a logarithmic y that starts at 0.
      AuxControls.Diagram sameX = diagram(5, 5, 0, 10, line(5, red));
      AuxControls.Diagram zeroLogY = diagram(0, 10, 0, 10, line(5, red));
      zeroLogY.LogY = true;
      float width = measure("Invalid diagram coordinates.", sameX.Font).Width;
      foreach (AuxControls.Diagram d in new[] { sameX, zeroLogY })
      {
        System.Drawing.Bitmap bmp = render(d);
        // One line of dark text just under the top border, about as wide as the measured message,
        // and nothing red or dark below it: no curve, frame or labels.
        Xunit.Assert.InRange(bounds(bmp, area(50, 20, 440, 20), dark).Width, width - 10, width);
        Xunit.Assert.Equal(System.Drawing.Rectangle.Empty, bounds(bmp, area(0, 40, 500, 310), c => reddish(c) || dark(c)));
      }

      // Two y values for three x values; drawing is expected to show the IndexOutOfRangeException
      // message in red after the given prefix, with no blue curve below.
      AuxControls.Diagram shortY = diagram(0, 10, 0, 10, new AuxControls.Diagram.SinglePrecDataLayer(new float[] { 1, 5, 9 }, new float[] { 5, 5 }, blue, AuxControls.Diagram.CurveStyle.Lines));
      System.Drawing.Bitmap shortBmp = render(shortY);
      width = measure("Cannot draw diagram: " + new System.IndexOutOfRangeException().Message, shortY.Font).Width;
      Xunit.Assert.InRange(bounds(shortBmp, area(50, 20, 450, 20), reddish).Width, width - 10, width);
      Xunit.Assert.Equal(System.Drawing.Rectangle.Empty, bounds(shortBmp, area(0, 40, 500, 310), c => c.B > 150 && c.R < 100));
    }

    [Xunit.Fact]
    public void FrameFollowsResizeAndScale()
    {
      AuxControls.Diagram d = diagram(0, 10, 0, 10, line(5, red));
      // At 600x400 the borders stay the same, so the canvas runs to x 590 and y 360 and the line
      // at y 5 lands on row 185, halfway down.
      d.Size = new System.Drawing.Size(600, 400);
      System.Drawing.Bitmap bmp = render(d);
      Xunit.Assert.Equal(black, at(bmp, 590, 100));
      Xunit.Assert.Equal(black, at(bmp, 300, 360));
      Xunit.Assert.Equal(red, at(bmp, 300, 185));

      // Scale doubles the size and the borders: the canvas spans x 80 to 1180 and y 20 to 720.
      d.Scale(new System.Drawing.SizeF(2, 2));
      bmp = render(d);
      Xunit.Assert.Equal(black, at(bmp, 80, 300));
      Xunit.Assert.Equal(black, at(bmp, 600, 20));
      Xunit.Assert.Equal(black, at(bmp, 1180, 300));
      Xunit.Assert.Equal(black, at(bmp, 600, 720));
      // Middle of the doubled canvas: 20 + 700 / 2 = 370.
      Xunit.Assert.Equal(red, at(bmp, 600, 370));
    }

    [Xunit.Fact]
    public void MarkerLines()
    {
      System.Drawing.Bitmap bmp = render(diagram(0, 10, 0, 10, new AuxControls.Diagram.HorizontalLineLayer(5, red), new AuxControls.Diagram.VerticalLineLayer(3, blue)));
      // The horizontal marker spans the canvas width, the vertical one (x 3, pixel 175) its
      // height.
      foreach (int x in new[] { 45, 100, 484 })
        Xunit.Assert.Equal(red, at(bmp, x, 160));
      foreach (int y in new[] { 20, 100, 300 })
        Xunit.Assert.Equal(blue, at(bmp, 175, y));

      AuxControls.Diagram d = diagram(1, 1000, 0.5f, 2000, new AuxControls.Diagram.HorizontalLineLayer(10, red), new AuxControls.Diagram.VerticalLineLayer(100, blue));
      d.LogX = true;
      d.LogY = true;
      bmp = render(d);
      // Value 10 on the 0.5 to 2000 log axis falls on row 202; value 100 on the log x axis on
      // pixel 340.
      int row = (int)System.Math.Round(10 + 300 * (1 - System.Math.Log10(20) / System.Math.Log10(4000)));
      Xunit.Assert.Equal(red, at(bmp, 100, row));
      Xunit.Assert.Equal(blue, at(bmp, 340, 100));
    }

    [Xunit.Fact]
    public void DataLabels()
    {
      AuxControls.Diagram.DataLabelLayer labels = new AuxControls.Diagram.DataLabelLayer();
      labels.Color = red;
      labels.DataX = new float[] { 2, 8 };
      labels.DataY = new float[] { 2, 8 };
      labels.Text = "peak";
      AuxControls.Diagram d = diagram(0, 10, 0, 10, labels);
      System.Drawing.Bitmap bmp = render(d);
      foreach (float v in labels.DataX)
      {
        // DataX equals DataY, so v serves both: 2 maps to (130, 250) and 8 to (400, 70).
        int x = (int)(40 + 45 * v), y = (int)(310 - 30 * v);
        System.Drawing.Rectangle text = bounds(bmp, area(x - 20, y - 20, 80, 40), reddish);
        // The text's top-left corner sits at the data point, give or take a few pixels of padding.
        Xunit.Assert.InRange(text.Left, x, x + 4);
        Xunit.Assert.InRange(text.Top, y, y + 6);
        Xunit.Assert.InRange(text.Width, measure("peak", d.Font).Width - 8, measure("peak", d.Font).Width);
      }
    }

    [Xunit.Fact]
    public void WindowLabels()
    {
      string text = "Top right label";
      foreach (System.Drawing.ContentAlignment alignment in System.Enum.GetValues(typeof(System.Drawing.ContentAlignment)))
        foreach (float lineNo in new float[] { 0, 1 })
        {
          AuxControls.Diagram d = diagram(0, 10, 0, 10, line(5, blue), new AuxControls.Diagram.WindowLabelLayer(text, alignment, lineNo, red));
          System.Drawing.Bitmap bmp = render(d);
          System.Drawing.SizeF sz = measure(text, d.Font);
          string name = alignment.ToString();
          // Where the text's box should start: one text height inside the canvas at the left, right,
          // top and bottom, or centred; Line moves it down by whole text heights.
          float x = name.EndsWith("Left") ? 40 + sz.Height : name.EndsWith("Right") ? 490 - sz.Height - sz.Width : 265 - sz.Width / 2;
          float y = (name.StartsWith("Top") ? 10 + sz.Height : name.StartsWith("Bottom") ? 310 - 2 * sz.Height : 160 - sz.Height / 2) + lineNo * sz.Height;
          System.Drawing.Rectangle b = bounds(bmp, area(0, 0, 500, 350), reddish);
          Xunit.Assert.True(area(41, 11, 449, 299).Contains(b), alignment + " " + b);
          Xunit.Assert.InRange(b.Left - x, 0, 4);
          Xunit.Assert.InRange(b.Top - y, 0, 5);
        }
    }

    [Xunit.Fact]
    public void SpectrStatusKeepsItsTransmittedCodes()
    {
      // GetValues returns the values sorted, so this fixes both the set of members and each
      // member's integer value.
      Xunit.Assert.Equal(new[] { 0, 1, 2, 3, 8, 9, 10 }, System.Array.ConvertAll((SpectrStatus[])System.Enum.GetValues(typeof(SpectrStatus)), v => (int)v));
    }
  }
}
