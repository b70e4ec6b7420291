/*
 * Shows a made-up spectrum: fills 400 samples with two Gaussian peaks on a baseline, sets up a
 * Diagram with fixed ranges, grid, axis labels, a shaded band, the curve and a caption, then docks
 * it in a form and runs the message loop.
 */
namespace Example
{
  static class Program
  {
    [System.STAThread]
    static void Main()
    {
      float[] x = new float[400];
      float[] y = new float[400];
      for (int i = 0; i < x.Length; i++)
      {
        x[i] = 400 + i;
        // A peak of 1000 at 550 (width 30) plus one of 400 at 680 (width 15), lifted by 50: at x
        // 550 the second term is near zero, so y is about 1050, under MaxY 1200.
        y[i] = 1000 * (float)(System.Math.Exp(-System.Math.Pow((x[i] - 550) / 30, 2)) + 0.4 * System.Math.Exp(-System.Math.Pow((x[i] - 680) / 15, 2))) + 50;
      }

      AuxControls.Diagram diagram = new AuxControls.Diagram();
      diagram.Dock = System.Windows.Forms.DockStyle.Fill;
      diagram.MinX = 400;
      diagram.MaxX = 800;
      diagram.MinY = 0;
      diagram.MaxY = 1200;
      diagram.ShowGrid = true;
      diagram.AxisLabelX = "Wavelength [nm]";
      diagram.AxisLabelY = DeviceClasses.SpectrIntensityUnits.Counts.ToString();
      diagram.Layers.Add(new AuxControls.Diagram.HorizontalSelectionLayer(520, 580));
      diagram.Layers.Add(new AuxControls.Diagram.SinglePrecDataLayer(x, y, System.Drawing.Color.Blue, AuxControls.Diagram.CurveStyle.Auto));
      diagram.Layers.Add(new AuxControls.Diagram.WindowLabelLayer("Made-up spectrum", System.Drawing.ContentAlignment.TopRight, 0, System.Drawing.Color.Black));

      System.Windows.Forms.Form form = new System.Windows.Forms.Form();
      form.Text = "Diagram example";
      form.ClientSize = new System.Drawing.Size(640, 400);
      form.Controls.Add(diagram);
      System.Windows.Forms.Application.Run(form);
    }
  }
}
