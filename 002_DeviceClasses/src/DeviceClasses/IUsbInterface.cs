namespace DeviceClasses
{
  public interface IUsbInterface
  {
    string Product { get; }

    string Manufacturer { get; }

    string SerialNumber { get; }
  }
}
