namespace DeviceClasses
{
  /// <summary>
  /// Intensity units of the spectra.
  /// </summary>
  public enum SpectrIntensityUnits
  {
    Counts,
    CountsPerMs,
    Transmittance,
    Reflectance,
    Absorbance,
    Calibrated
  }
}
