/*
 * A device that reports its current temperature as a float.
 */
namespace DeviceClasses
{
  public interface IThermometer
  {
    float ActualTemperature { get; }
  }
}
