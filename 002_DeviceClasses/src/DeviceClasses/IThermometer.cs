namespace DeviceClasses
{
  public interface IThermometer
  {
    float ActualTemperature { get; }
  }
}
