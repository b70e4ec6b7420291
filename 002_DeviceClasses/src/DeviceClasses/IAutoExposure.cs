namespace DeviceClasses
{
  public interface IAutoExposure
  {
    bool AutoExposure { get; set; }
    float AutoExposureTime { get; set; }
  }
}
