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
    /// <summary>
    /// Values jump from 3 to 8, so stored or transmitted codes must keep these explicit
    /// numbers.
    /// </summary>
    PoweredOff = 8,
    SleepMode = 9,
    NotConnected = 10
  }
}
