namespace DeviceClasses
{
  /// <summary>
  /// Status / error summary of the spectrometer.
  /// </summary>
  public enum SpectrStatus
  {
    Idle = 0,
    WaitingForTrigger = 1,
    TakingSpectrum = 2,
    WaitingForTemperature = 3,
    PoweredOff = 8,
    SleepMode = 9,
    NotConnected = 10
  }
}
