namespace DeviceClasses
{
  public interface ICalibrationSpectra
  {
    bool SubtractDark { get; set; }
    SpectrIntensityUnits IntensityUnit { get; set; }

    void TakeDarkSpectrum();
    void TakeReferenceSpectrum();
  }
}
