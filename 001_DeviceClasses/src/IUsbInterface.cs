namespace DeviceClasses
{
    public interface IUsbInterface
    {
        /// <summary>
        /// Read-only USB identity strings reported by the connected device.
        /// </summary>
        public string Product { get; }
        public string Manufacturer { get; }
        public string SerialNumber { get; }
    }

}
