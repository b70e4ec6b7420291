/*
 * Exposes an auto exposure switch and its float exposure time.
 */
namespace DeviceClasses
{
  public interface IAutoExposure
  {
    bool AutoExposure { get; set; }
    float AutoExposureTime { get; set; }
  }
}
