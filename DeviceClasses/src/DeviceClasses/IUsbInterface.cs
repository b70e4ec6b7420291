/*
 * Read-only product, manufacturer and serial number strings of a USB device.
 */
namespace DeviceClasses
{
  public interface IUsbInterface
  {
    string Product { get; }

    string Manufacturer { get; }

    string SerialNumber { get; }
  }
}
